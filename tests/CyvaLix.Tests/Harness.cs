using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyvaLix.Blacklist;
using CyvaLix.Example;

// The plugin and its hosts keep static state: one game at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaLix.Tests
{
    /// <summary>A new game folder, with the plugin started in this process as the host starts it.</summary>
    internal sealed class Game : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cyvalix-" + Guid.NewGuid().ToString("N"));
        private readonly StringBuilder _log = new StringBuilder();
        private TextWriter _console;
        private GameHost _host;

        /// <summary>cfg: lines for the .cfg file; the network list points at a closed port here unless set.</summary>
        public Game(string cfg = "")
        {
            Directory.CreateDirectory(ConfigDir);
            if (!cfg.Contains("NetworkUrl")) cfg = "[Network]\nNetworkUrl = http://127.0.0.1:1/blacklist.json\n" + cfg;
            File.WriteAllText(CfgPath, cfg);
            GameHost.FrameMilliseconds = 2;
        }

        public string ConfigDir { get { return Path.Combine(Dir, "BepInEx", "config"); } }
        public string CfgPath { get { return Path.Combine(ConfigDir, Plugin.GuidValue + ".cfg"); } }
        public string ListPath { get { return Path.Combine(ConfigDir, "summitwatch-blacklist.json"); } }
        public string CachePath { get { return Path.Combine(ConfigDir, "summitwatch-netcache.json"); } }
        public string Log { get { lock (_log) return _log.ToString(); } }

        public Game Start()
        {
            ForgetEarlierGames();
            _console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(new LogWriter(_log)));
            _host = new GameHost();
            _host.Start(Dir, false, false);
            // The downloads begun at start end before the test goes on, so their result toast
            // comes first.
            WaitForNoDownload();
            return this;
        }

        public void Stop()
        {
            if (_host == null) return;
            _host.Stop();
            _host = null;
            Console.SetOut(_console);
        }

        public void Restart() { Stop(); Start(); }

        /// <summary>Runs host commands and returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            int from = Log.Length;
            foreach (string line in lines)
            {
                Console.WriteLine("> " + line);
                _host.Execute(line);
            }
            return Log.Substring(from);
        }

        /// <summary>Runs frames until the condition holds (the network list downloads on a worker thread).</summary>
        public void WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException("condition not met; log:\n" + Log);
                Run("wait 0.1");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        // A plugin lives once per process in the game; here each test starts a new game, so what an
        // earlier game left in the plugin's statics is cleared first.
        private static void ForgetEarlierGames()
        {
            WaitForNoDownload();
            NetworkBlacklist.Entries.Clear();
            NetworkBlacklist.Pardons.Clear();
            NetworkBlacklist.Admins.Clear();
            NetworkBlacklist.Ready = false;
            NetworkBlacklist.Offline = false;
            NetworkBlacklist.LastResult = "";
            NetworkBlacklist.LastError = "";
            NetworkBlacklist.LastRefresh = DateTime.MinValue;
            ((IDictionary)typeof(AntiGriefDetector).GetField("_lastHit", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            typeof(AntiGriefDetector).GetField("_diagRpcCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }

        /// <summary>A sync asked for while a download runs is dropped, so tests wait for it to end.</summary>
        public static void WaitForNoDownload()
        {
            FieldInfo busy = typeof(NetworkBlacklist).GetField("_busy", BindingFlags.NonPublic | BindingFlags.Static);
            Stopwatch sw = Stopwatch.StartNew();
            while ((int)busy.GetValue(null) != 0 && sw.Elapsed < TimeSpan.FromSeconds(20)) Thread.Sleep(10);
        }

        private sealed class LogWriter : TextWriter
        {
            private readonly StringBuilder _sb;
            public LogWriter(StringBuilder sb) { _sb = sb; }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
            public override void Write(char value) { lock (_sb) _sb.Append(value); }
            public override void Write(string value) { lock (_sb) _sb.Append(value); }
        }
    }

    /// <summary>Serves a network blacklist body on 127.0.0.1.</summary>
    internal sealed class ListServer : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        public volatile string Body = "";
        public readonly string Url;

        public ListServer(string body)
        {
            Body = body;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/blacklist.json";
            _http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _http.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _http.GetContextAsync(); }
                catch (Exception) { return; }
                byte[] b = Encoding.UTF8.GetBytes(Body);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() { if (_http.IsListening) _http.Close(); }
    }

    /// <summary>The host example run as its own process, for games with the other plugins loaded.</summary>
    internal static class HostProcess
    {
        public static string Run(string gameDir, string args, params string[] lines)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" --game \"" + gameDir + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (Process p = Process.Start(psi))
            {
                Task<string> err = p.StandardError.ReadToEndAsync();
                p.StandardInput.Write(string.Join("\n", lines) + "\nquit\n");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(60000);
                return output + err.Result;
            }
        }
    }
}
