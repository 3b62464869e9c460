/*
 * Runs the module against a real FTP server on loopback. It checks what is uploaded, what is
 * recorded as sent through Rem, and how later ticks, deleted logs, a refused login, a stop during
 * a transfer and disabled uploads are handled; it also checks FtpClient's cancel flag alone. xUnit
 * creates FtpServer once for the class, so each test writes under its own server folder. The
 * Module collection keeps these tests from overlapping with others that share Connector and the
 * log store.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Ixvera.Ctlrsvc.AutoLogUpload.Tests
{
    /// <summary>
    /// Debian's pyftpdlib FTP server on a free loopback port, shared by the FTP tests.
    /// </summary>
    public sealed class FtpServer : System.IDisposable
    {
        /// <summary>
        /// Serves the temp folder with write access to one user, whose password is the default that
        /// Settings writes.
        /// </summary>
        public readonly LocalServer Server = new LocalServer("/usr/bin/python3",
            (port, folder) => "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + folder + " -w -u logs -P secret");

        /// <summary>
        /// Builds settings text with FTP upload on, unless enabled is false, and HTTP upload off.
        /// The hostname carries the server's port after a colon. enabled is written as True or
        /// False, which SettingsFile.GetBool reads without regard to case.
        /// </summary>
        public string Settings(string path, int frequency = 60, string password = "secret", bool enabled = true)
        {
            return "FtpLoggingUploadEnabled=" + enabled + "\nFtpHostname=127.0.0.1:" + Server.Port + "\nFtpPath=" + path
                + "\nFtpUsername=logs\nFtpPassword=" + password + "\nAutoLogUploadFtpFrequency=" + frequency
                + "\nHttpLoggingUploadEnabled=false\n";
        }

        /// <summary>
        /// Maps a path from the settings to its folder on disk, so tests can inspect uploaded files
        /// directly.
        /// </summary>
        public string OnServer(string path)
        {
            return Path.Combine(Server.Folder, path);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [Collection("Module")]
    public class FtpUploadTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _mFtp;

        public FtpUploadTests(FtpServer ftp)
        {
            _mFtp = ftp;
        }

        [Fact]
        public void UploadsEachLogUnderThePathAndRecordsItAsSent()
        {
            // The sent list holds full log-store paths, while the server holds only file names
            // under the configured path, subfolders included. The content check shows the bytes
            // arrived intact.
            using (HostRun run = new HostRun(_mFtp.Settings("upload/logs"), "one.log", "two.log"))
            {
                string one = Path.Combine(HostRun.LogStore, "one.log");
                string two = Path.Combine(HostRun.LogStore, "two.log");
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredFtpLogsFromRem().Count == 2));
                Assert.Equal(new[] { one, two }, run.Rem.GetTransferredFtpLogsFromRem().OrderBy(x => x));
                Assert.Empty(run.Rem.GetTransferredHttpLogsFromRem());
                Assert.Equal(new[] { "one.log", "two.log" },
                    Directory.GetFiles(_mFtp.OnServer("upload/logs")).Select(Path.GetFileName).OrderBy(x => x));
                Assert.Equal("log two.log", File.ReadAllText(_mFtp.OnServer("upload/logs/two.log")));
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
            }
        }

        [Fact]
        public void SendsOnEachTickOnlyWhatIsNotYetSent()
        {
            // Frequency 1 makes ticks come quickly. first.log is deleted on the server after it is
            // recorded, so its absence later shows that no tick sends a recorded log again, while
            // the new second.log is still sent.
            using (HostRun run = new HostRun(_mFtp.Settings("schedule", 1), "first.log"))
            {
                Assert.True(HostRun.WaitUntil(() => File.Exists(_mFtp.OnServer("schedule/first.log"))));
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredFtpLogsFromRem().Count == 1));
                File.Delete(_mFtp.OnServer("schedule/first.log"));

                string second = HostRun.AddLog("second.log");
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredFtpLogsFromRem().Contains(second)));
                Assert.True(File.Exists(_mFtp.OnServer("schedule/second.log")));
                Assert.False(File.Exists(_mFtp.OnServer("schedule/first.log")));
                Assert.Equal(2, run.Rem.GetTransferredFtpLogsFromRem().Count);
            }
        }

        [Fact]
        public void ForgetsSentLogsThatAreGoneFromTheStore()
        {
            // Once deleted.log leaves the log store, a later tick drops it from the sent list and
            // only kept.log's full path remains.
            using (HostRun run = new HostRun(_mFtp.Settings("forget", 1), "kept.log", "deleted.log"))
            {
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredFtpLogsFromRem().Count == 2));
                File.Delete(Path.Combine(HostRun.LogStore, "deleted.log"));
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredFtpLogsFromRem().Count == 1));
                Assert.Equal(Path.Combine(HostRun.LogStore, "kept.log"), run.Rem.GetTransferredFtpLogsFromRem()[0]);
            }
        }

        [Fact]
        public void WrongPasswordRecordsNothingAndStillStops()
        {
            using (HostRun run = new HostRun(_mFtp.Settings("refused", 60, "wrong"), "refused.log"))
            {
                // Waiting for the server to log the failed login makes sure an attempt happened
                // before stop is asked for. The folder check shows nothing was created.
                Assert.True(HostRun.WaitUntil(() => _mFtp.Server.Output.Contains("USER 'logs' failed login.")));
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
                Assert.Empty(run.Rem.GetTransferredFtpLogsFromRem());
                Assert.False(Directory.Exists(_mFtp.OnServer("refused")));
            }
        }

        [Fact]
        public void StopDuringAnUploadCancelsItAndIsConfirmedAfterIt()
        {
            List<string> logs = new List<string>();
            // 300 logs keep the upload running long enough for stop to arrive mid-transfer. Server
            // files and sent list must match by name, so nothing finished goes unrecorded and
            // nothing recorded is missing; the *.log filter leaves out a file left under another
            // name.
            for (int i = 0; i < 300; i++)
            {
                logs.Add("many" + i + ".log");
            }
            using (HostRun run = new HostRun(_mFtp.Settings("cancel"), logs.ToArray()))
            {
                Assert.True(HostRun.WaitUntil(() => Directory.Exists(_mFtp.OnServer("cancel"))
                    && Directory.GetFiles(_mFtp.OnServer("cancel")).Length > 0));
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
                Assert.Equal(Directory.GetFiles(_mFtp.OnServer("cancel"), "*.log").Select(Path.GetFileName).OrderBy(x => x),
                    run.Rem.GetTransferredFtpLogsFromRem().Select(Path.GetFileName).OrderBy(x => x));
            }
        }

        [Fact]
        public void BothKindsDisabledUploadNothingAndStopAtOnce()
        {
            // HTTP is already off, so both kinds are disabled. The 1.5 seconds span several ticks
            // at frequency 1. A zero time-out means Stop must confirm inside the RequestStop call
            // itself.
            string settings = _mFtp.Settings("disabled", 1, "secret", false);
            using (HostRun run = new HostRun(settings, "idle.log"))
            {
                Thread.Sleep(1500);
                Assert.True(run.Module.RequestStop(System.TimeSpan.Zero));
                Assert.False(Directory.Exists(_mFtp.OnServer("disabled")));
                Assert.Empty(run.Rem.GetTransferredFtpLogsFromRem());
            }
        }

        [Fact]
        public void CancelledClientSendsNothingAndClearsCancel()
        {
            // A client whose Cancel is already set returns no names, resets Cancel and Uploading
            // to false, and leaves no .temp copy of the file on the server.
            FtpClient client = new FtpClient { Cancel = true };
            FtpSettings settings = new FtpSettings { Hostname = "ftp://127.0.0.1:" + _mFtp.Server.Port, ServerPath = "", Username = "logs", Password = "secret" };

            Assert.Empty(client.UploadFiles(settings, new List<string> { "never.log" }));
            Assert.False(client.Cancel);
            Assert.False(client.Uploading);
            Assert.False(File.Exists(_mFtp.OnServer("never.log.temp")));
        }
    }
}
