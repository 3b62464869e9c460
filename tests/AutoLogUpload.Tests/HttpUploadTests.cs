/*
 * Runs HTTP uploads against a WebDAV server with basic authentication and an optional proxy in
 * front of it. Both are real programs on loopback ports, shared by every test of the class. The
 * tests check the uploaded files and the sent list, that ticks into existing folders leave no
 * connections open, and that proxied requests pass through the proxy. They also check that a
 * refused login or an unreachable server records nothing and the module still stops.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Ixvera.Ctlrsvc.AutoLogUpload.Tests
{
    /// <summary>
    /// Debian's lighttpd as a WebDAV server with a plain user file, and tinyproxy in front of it,
    /// each on a free loopback port, shared by the HTTP tests.
    /// </summary>
    public sealed class WebDavServers : System.IDisposable
    {
        /// <summary>
        /// Writes the document root, a user file and a config that allows WebDAV writes and
        /// requires basic auth on every path. The access log goes to stderr, where LocalServer
        /// collects it for the refused-password test. -D keeps lighttpd in the foreground, so the
        /// process LocalServer kills is the server itself.
        /// </summary>
        public readonly LocalServer Dav = new LocalServer("/usr/sbin/lighttpd", (port, folder) =>
        {
            Directory.CreateDirectory(Path.Combine(folder, "root"));
            File.WriteAllText(Path.Combine(folder, "users"), "logs:secret\n");
            File.WriteAllText(Path.Combine(folder, "lighttpd.conf"),
                "server.document-root = \"" + folder + "/root\"\nserver.bind = \"127.0.0.1\"\nserver.port = " + port
                + "\nserver.modules = (\"mod_webdav\", \"mod_auth\", \"mod_authn_file\", \"mod_accesslog\")\naccesslog.filename = \"/dev/stderr\"\nwebdav.activate = \"enable\""
                + "\nwebdav.is-readonly = \"disable\"\nauth.backend = \"plain\"\nauth.backend.plain.userfile = \"" + folder + "/users\""
                + "\nauth.require = (\"/\" => (\"method\" => \"basic\", \"realm\" => \"logs\", \"require\" => \"valid-user\"))\n");
            return "-D -f " + folder + "/lighttpd.conf";
        });

        /// <summary>
        /// Only loopback clients are allowed. The Info log carries the request lines the proxy test
        /// looks for, and -d keeps tinyproxy in the foreground.
        /// </summary>
        public readonly LocalServer Proxy = new LocalServer("/usr/bin/tinyproxy", (port, folder) =>
        {
            File.WriteAllText(Path.Combine(folder, "tinyproxy.conf"), "Port " + port + "\nListen 127.0.0.1\nAllow 127.0.0.1\nLogLevel Info\n");
            return "-d -c " + folder + "/tinyproxy.conf";
        });

        /// <summary>
        /// HTTP upload is on at frequency 1 and FTP is off. The proxy's name and port are always
        /// written, so tests switch the proxy only through ProxyEnabled, written as True or False.
        /// </summary>
        public string Settings(string path, bool proxy = false, string password = "secret")
        {
            return "HttpLoggingUploadEnabled=true\nHttpHostname=127.0.0.1:" + Dav.Port + "\nHttpPath=" + path
                + "\nHttpUsername=logs\nHttpPassword=" + password + "\nAutoLogUploadHttpFrequency=1\nFtpLoggingUploadEnabled=false"
                + "\nProxyEnabled=" + proxy + "\nProxyName=127.0.0.1\nProxyHttpPort=" + Proxy.Port + "\n";
        }

        /// <summary>
        /// The root subfolder is the document root set in the lighttpd config.
        /// </summary>
        public string OnServer(string path)
        {
            return Path.Combine(Dav.Folder, "root", path);
        }

        public void Dispose()
        {
            Dav.Dispose();
            Proxy.Dispose();
        }
    }

    [Collection("Module")]
    public class HttpUploadTests : IClassFixture<WebDavServers>
    {
        private readonly WebDavServers _mServers;

        public HttpUploadTests(WebDavServers servers)
        {
            _mServers = servers;
        }

        [Fact]
        public void UploadsEachLogUnderThePathAndRecordsItAsSent()
        {
            using (HostRun run = new HostRun(_mServers.Settings("upload/logs"), "one.log", "two.log"))
            {
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredHttpLogsFromRem().Count == 2));
                // Unlike the FTP test, only the file names in the sent list are compared.
                Assert.Equal(new[] { "one.log", "two.log" }, run.Rem.GetTransferredHttpLogsFromRem().Select(Path.GetFileName).OrderBy(x => x));
                Assert.Empty(run.Rem.GetTransferredFtpLogsFromRem());
                Assert.Equal(new[] { "one.log", "two.log" },
                    Directory.GetFiles(_mServers.OnServer("upload/logs")).Select(Path.GetFileName).OrderBy(x => x));
                Assert.Equal("log one.log", File.ReadAllText(_mServers.OnServer("upload/logs/one.log")));
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
            }
        }

        [Fact]
        public void FoldersThatExistOnLaterTicksLeaveNoConnectionOpen()
        {
            using (HostRun run = new HostRun(_mServers.Settings("ticks/logs"), "tick0.log"))
            {
                // The first upload creates ticks/logs. The three later logs go into folders that
                // already exist, and the number of connections to the server must not grow over
                // those ticks.
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredHttpLogsFromRem().Count == 1));
                int before = OpenConnections(_mServers.Dav.Port);
                for (int i = 1; i <= 3; i++)
                {
                    HostRun.AddLog("tick" + i + ".log");
                    Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredHttpLogsFromRem().Count == i + 1));
                }
                int after = OpenConnections(_mServers.Dav.Port);
                Assert.True(after <= before, before + " before, then " + after);
            }
        }

        /// <summary>
        /// After the split, the fields are slot, local address, remote address and state. So this
        /// counts sockets whose remote port is the server's, as four upper-case hex digits (port
        /// 8080 gives 1F90), for every process on the machine.
        /// </summary>
        private static int OpenConnections(int port)
        {
            // established or closed by the server, on this machine's side: /proc/net/tcp's state 01 or 08
            return new[] { "/proc/net/tcp", "/proc/net/tcp6" }.SelectMany(File.ReadAllLines)
                .Select(line => line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                .Count(f => f[2].EndsWith(":" + port.ToString("X4")) && (f[3] == "01" || f[3] == "08"));
        }

        [Fact]
        public void UploadsThroughTheProxy()
        {
            using (HostRun run = new HostRun(_mServers.Settings("proxied", true), "proxied.log"))
            {
                // The proxy logs each request with its full URL. MKCOL for the folder, PUT of the
                // .temp file and MOVE from it show all three went through the proxy. The trailing
                // space stops a URL from matching a longer one.
                Assert.True(HostRun.WaitUntil(() => run.Rem.GetTransferredHttpLogsFromRem().Count == 1));
                Assert.Equal("log proxied.log", File.ReadAllText(_mServers.OnServer("proxied/proxied.log")));
                string url = "http://127.0.0.1:" + _mServers.Dav.Port + "/proxied";
                Assert.Contains("MKCOL " + url + " ", _mServers.Proxy.Output);
                Assert.Contains("PUT " + url + "/proxied.log.temp ", _mServers.Proxy.Output);
                Assert.Contains("MOVE " + url + "/proxied.log.temp ", _mServers.Proxy.Output);
            }
        }

        [Fact]
        public void WrongPasswordRecordsNothingAndStillStops()
        {
            using (HostRun run = new HostRun(_mServers.Settings("refused", false, "wrong"), "refused.log"))
            {
                // Waits for the access log to show the 401 on the .temp PUT, so stop is asked for
                // only after a refused attempt. The folder check shows no folder was created.
                Assert.True(HostRun.WaitUntil(() => _mServers.Dav.Output.Contains("\"PUT /refused/refused.log.temp HTTP/1.1\" 401")));
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
                Assert.Empty(run.Rem.GetTransferredHttpLogsFromRem());
                Assert.False(Directory.Exists(_mServers.OnServer("refused")));
            }
        }

        [Fact]
        public void UnreachableServerRecordsNothingAndStillStops()
        {
            // Points uploads at port 1 instead of the WebDAV server, leaving the proxy settings as
            // they are. The 1.5 seconds give ticks at frequency 1 time to try before stop.
            string settings = _mServers.Settings("unreachable").Replace("127.0.0.1:" + _mServers.Dav.Port, "127.0.0.1:1");
            using (HostRun run = new HostRun(settings, "unreachable.log"))
            {
                Thread.Sleep(1500);
                Assert.True(run.Module.RequestStop(HostRun.Timeout));
                Assert.Empty(run.Rem.GetTransferredHttpLogsFromRem());
            }
        }
    }
}
