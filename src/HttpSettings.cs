namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Http settings.
    /// </summary>
    public class HttpSettings : Settings {
        /// <summary>
        /// HttpClient casts its settings to this type, so HTTP uploads need an HttpSettings.
        /// </summary>
        public HttpSettings() { }
    }
}
