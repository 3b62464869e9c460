namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Ftp settings.
    /// </summary>
    public class FtpSettings : Settings {
        /// <summary>
        /// FtpClient casts its settings to this type, so FTP uploads need an FtpSettings.
        /// </summary>
        public FtpSettings() { }
    }
}
