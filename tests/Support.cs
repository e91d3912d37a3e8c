/*
 * Shared test support: fresh folders and AppData, a static file server with byte ranges, and the
 * upload stand-in from stubs/ started on a free port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class Support
    {
        public static string NewDir()
        {
            // A GUID in N format, 32 hex digits without dashes, keeps every folder distinct.
            var dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Points AppData (Mono: XDG_CONFIG_HOME) at a fresh folder; returns its DsCloudProduct1.0 folder.</summary>
        public static string NewAppData()
        {
            var dir = NewDir();
            // Changing a process-wide variable per test only works because tests run one at a
            // time, as the assembly attribute above requires.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            return Path.Combine(dir, "DsCloudProduct1.0");
        }

        public static string RepoRoot()
        {
            // BaseDirectory ends with a separator, and GetDirectoryName would return the same
            // folder for that form, so the slash is trimmed before each step up. If no ancestor
            // holds EduOffice.slnx, the walk reaches the root, GetDirectoryName returns null and
            // Path.Combine throws.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EduOffice.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped before returning so
            // that the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Write(string path, string text)
        {
            // Creates any missing parent folders first; returning the path lets calls nest, as in
            // Md5(Write(...)).
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static string Md5(string path)
        {
            // Returns uppercase hex without dashes, 32 characters long, the form the tests use for
            // expected hashes and sidecars.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "");
        }
    }

    /// <summary>Serves the files under Root on a free port, honouring a Range header.</summary>
    internal sealed class StaticServer : IDisposable
    {
        public readonly string Root = Support.NewDir();
        public readonly string Url;
        /// <summary>
        /// Set by the server thread on every request, 404s included, and null when no Range header
        /// came; tests read it after their request has finished.
        /// </summary>
        public string LastRange;
        private readonly HttpListener _listener = new HttpListener();

        public StaticServer()
        {
            Url = "http://127.0.0.1:" + Support.FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Runs as a background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends the loop.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // The leading slash is trimmed because Path.Combine would drop Root when the
                // second part is rooted.
                var path = Path.Combine(Root, context.Request.Url.AbsolutePath.TrimStart('/'));
                LastRange = context.Request.Headers["Range"];
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                var data = File.ReadAllBytes(path);
                // Expects the form bytes=N-: Substring(6) drops bytes= and TrimEnd drops the dash.
                // So bytes=4- on a 10-byte file starts at 4, answers 206 and writes 6 bytes, while
                // no header means 200 with the whole file.
                var start = LastRange == null ? 0 : int.Parse(LastRange.Substring(6).TrimEnd('-'));
                context.Response.StatusCode = start == 0 ? 200 : 206;
                context.Response.OutputStream.Write(data, start, data.Length - start);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>Runs stubs/upload_server.py on a free port; the bucket host is reached through it as proxy.</summary>
    internal sealed class UploadServer : IDisposable
    {
        public readonly string Storage = Support.NewDir();
        public readonly string BaseUrl;
        private readonly Process _process;

        public UploadServer()
        {
            var port = Support.FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            // Runs the script directly, without a shell, with the port and storage folder as
            // arguments.
            _process = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Support.RepoRoot(), "stubs", "upload_server.py"), port, Storage))
                { UseShellExecute = false });
            // Replaces the process-wide default proxy for every later WebRequest until something
            // sets it again.
            WebRequest.DefaultWebProxy = new WebProxy(BaseUrl);
            // Waits for the port to accept a connection, up to 100 tries 100 ms apart, about 10
            // seconds in all; if it never does, the constructor returns anyway.
            for (var i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            _process.Kill();
        }
    }
}
