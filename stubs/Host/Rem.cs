// Stand-in for the host's remote settings service (IRem): the settings come from the settings
// file, and each sent list is a plain text file beside it, one log name a line.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvera.Ctlrsvc.AutoLogUpload;

namespace Ixvera.Ctlrsvc.Host
{
    public class Rem : IRem
    {
        private readonly SettingsFile _mSettings;
        private readonly string _mFtpSentList;
        private readonly string _mHttpSentList;

        public Rem(SettingsFile settings)
        {
            _mSettings = settings;
            string folder = Path.GetDirectoryName(settings.Path);
            _mFtpSentList = Path.Combine(folder, "transferred-ftp.txt");
            _mHttpSentList = Path.Combine(folder, "transferred-http.txt");
        }

        public bool GetFtpLoggingUploadEnabledFromRem() { return _mSettings.GetBool("FtpLoggingUploadEnabled"); }
        public string GetFtpHostnameFromRem() { return _mSettings.Get("FtpHostname"); }
        public string GetFtpPathFromRem() { return _mSettings.Get("FtpPath"); }
        public string GetFtpUsernameFromRem() { return _mSettings.Get("FtpUsername"); }
        public string GetFtpPasswordFromRem() { return _mSettings.Get("FtpPassword"); }
        public bool GetHttpLoggingUploadEnabledFromRem() { return _mSettings.GetBool("HttpLoggingUploadEnabled"); }
        public string GetHttpHostnameFromRem() { return _mSettings.Get("HttpHostname"); }
        public string GetHttpPathFromRem() { return _mSettings.Get("HttpPath"); }
        public string GetHttpUsernameFromRem() { return _mSettings.Get("HttpUsername"); }
        public string GetHttpPasswordFromRem() { return _mSettings.Get("HttpPassword"); }
        public int GetAutoLogUploadFtpFrequencyFromRem() { return _mSettings.GetInt("AutoLogUploadFtpFrequency"); }
        public int GetAutoLogUploadHttpFrequencyFromRem() { return _mSettings.GetInt("AutoLogUploadHttpFrequency"); }

        public List<string> GetTransferredFtpLogsFromRem() { return ReadList(_mFtpSentList); }
        public List<string> GetTransferredHttpLogsFromRem() { return ReadList(_mHttpSentList); }
        public void SaveTransferredFtpLogsOnRem(List<string> transferredLogs) { File.AppendAllLines(_mFtpSentList, transferredLogs); }
        public void SaveTransferredHttpLogsOnRem(List<string> transferredLogs) { File.AppendAllLines(_mHttpSentList, transferredLogs); }
        public void RemoveTransferredFtpLogsFromRem(List<string> transferredLogsToRemove) { RemoveFromList(_mFtpSentList, transferredLogsToRemove); }
        public void RemoveTransferredHttpLogsFromRem(List<string> transferredLogsToRemove) { RemoveFromList(_mHttpSentList, transferredLogsToRemove); }

        private static List<string> ReadList(string path)
        {
            return File.Exists(path) ? File.ReadAllLines(path).Where(x => x.Length > 0).ToList() : new List<string>();
        }

        private static void RemoveFromList(string path, List<string> names)
        {
            File.WriteAllLines(path, ReadList(path).Where(x => !names.Contains(x)));
        }
    }
}
