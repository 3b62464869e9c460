/*
 * Helpers standing in for the host. HostRun resets the log store, writes logs and a settings file,
 * sets Connector's mediators and takes the module through Init and Start; Dispose stops it and
 * clears the mediators, so the next run can set them again. LocalServer starts an outside server
 * program on a free loopback port and keeps its output. WaitUntil is the polling that both helpers
 * and the tests use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ixvera.Ctlrsvc.Host;
using Xunit;

namespace Ixvera.Ctlrsvc.AutoLogUpload.Tests
{
    /// <summary>
    /// Drives the module as the host stand-in does: hands Connector the host's Rem and Cos for a
    /// settings file, then Init and Start; Dispose stops the module and clears both mediators.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        /// <summary>
        /// Deleted and remade for every HostRun, so logs from one test never reach another. The
        /// sent lists hold paths in this folder.
        /// </summary>
        public const string LogStore = @"C:\Ixvera\repro\log\logstore";
        /// <summary>
        /// Bounds each WaitUntil and each Init, Start and Stop confirmation.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public readonly Rem Rem;
        public readonly AutoLogUpdateModule Module = new AutoLogUpdateModule();

        public HostRun(string settings, params string[] logs)
        {
            if (Directory.Exists(LogStore))
            {
                Directory.Delete(LogStore, true);
            }
            Directory.CreateDirectory(LogStore);
            // Logs are written before the mediators are set and the module starts, so the first
            // tick already finds them.
            foreach (string log in logs)
            {
                AddLog(log);
            }
            SettingsFile settingsFile = new SettingsFile(WriteSettings(settings));
            Rem = new Rem(settingsFile);
            Connector.getInstance().setRemMediator(Rem);
            Connector.getInstance().setCosMediator(new Cos(settingsFile));
            Assert.True(Module.RequestInit(Timeout));
            Assert.True(Module.RequestStart(Timeout));
        }

        /// <summary>
        /// Each call makes a new temp folder. Rem keeps its sent lists beside the settings file, so
        /// every run starts with empty lists.
        /// </summary>
        public static string WriteSettings(string settings)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "host.settings");
            File.WriteAllText(file, settings);
            return file;
        }

        /// <summary>
        /// Content is "log " plus the name, which the upload tests compare with the server copy. It
        /// returns the full path, the form the sent lists hold.
        /// </summary>
        public static string AddLog(string name)
        {
            string path = Path.Combine(LogStore, name);
            File.WriteAllText(path, "log " + name);
            return path;
        }

        /// <summary>
        /// Checks the condition, then sleeps 100 ms between checks. It returns false only once the
        /// 30-second deadline has passed with the condition still false, which is roughly 300
        /// checks; a condition that already holds returns true with no sleep.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            for (DateTime end = DateTime.Now + Timeout; !condition(); Thread.Sleep(100))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            // The stop result is not checked here; tests that need it assert it themselves.
            Module.RequestStop(Timeout);
            Connector.getInstance().clearRemMediator();
            Connector.getInstance().clearCosMediator();
        }
    }

    /// <summary>
    /// A real server program run on a free loopback port, in a temp folder, until disposed.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly Process _mProcess;
        private readonly StringBuilder _mOutput = new StringBuilder();

        public LocalServer(string program, Func<int, string, string> arguments)
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            // Port 0 lets the system pick a free port, which is read and released before the
            // program binds it. arguments gets that port and the temp folder and may write config
            // files there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ProcessStartInfo start = new ProcessStartInfo(program, arguments(Port, Folder))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _mProcess = new Process { StartInfo = start };
            // Both streams go into one buffer under a lock, because the events arrive on other
            // threads while tests read Output.
            _mProcess.OutputDataReceived += (sender, e) => { lock (_mOutput) { _mOutput.AppendLine(e.Data); } };
            _mProcess.ErrorDataReceived += (sender, e) => { lock (_mOutput) { _mOutput.AppendLine(e.Data); } };
            _mProcess.Start();
            _mProcess.BeginOutputReadLine();
            _mProcess.BeginErrorReadLine();
            // Start-up waits until a TCP connection to the port succeeds. On failure, the message
            // carries the program's output so far.
            Assert.True(HostRun.WaitUntil(Accepts), program + " did not start: " + Output);
        }

        public int Port { get; private set; }
        public string Folder { get; private set; }

        public string Output
        {
            get { lock (_mOutput) { return _mOutput.ToString(); } }
        }

        private bool Accepts()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Kill(true) ends the whole process tree. Waiting for exit comes before deleting the
        /// folder the server works in.
        /// </summary>
        public void Dispose()
        {
            _mProcess.Kill(true);
            _mProcess.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
