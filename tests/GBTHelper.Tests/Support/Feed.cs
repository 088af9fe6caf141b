/*
 * Serves a fake update feed over HTTP on the loopback address from a background thread. Tests
 * steer it through the static fields: Down makes it answer 503, and a null Version makes it answer
 * an HTML page instead of JSON. Otherwise it returns JSON naming Version. Any path ending in .exe
 * returns the bytes of the Setup assembly, and the JSON carries that file's size and SHA-256 so a
 * download can be checked against it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GBTHelper.Tests
{
    /// <summary>The update feed the tests serve on 127.0.0.1: update.json and the installer this project builds.</summary>
    internal static class Feed
    {
        public static readonly string Url;
        /// <summary>What update.json says: a version, or null for a malformed feed.</summary>
        public static volatile string Version = "1.1.0";
        public static volatile bool Down;
        public static readonly string Installer = typeof(GBTHelper.Setup.Engine).Assembly.Location;

        static Feed()
        {
            // Listening on port 0 lets the OS pick a free port, which is read and then released
            // for HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = listener.GetContext();
                    // Exceptions are swallowed so that one bad request cannot end the loop, and
                    // the response is closed either way.
                    try { Answer(c); } catch { }
                    try { c.Response.Close(); } catch { }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        private static void Answer(HttpListenerContext c)
        {
            byte[] body;
            // No body is written, so the client sees only the 503 status.
            if (Down) { c.Response.StatusCode = 503; return; }
            if (c.Request.Url.AbsolutePath.EndsWith(".exe", StringComparison.Ordinal)) body = File.ReadAllBytes(Installer);
            else if (Version == null) body = Encoding.UTF8.GetBytes("<html>not a feed</html>");
            else body = Encoding.UTF8.GetBytes("{\"version\":\"" + Version + "\",\"force\":false,\"notes\":[\"修正若干问题\"],\"files\":[{\"url\":\"" + Url
                + "GBTHelperSetup.exe\",\"size\":" + new FileInfo(Installer).Length + ",\"sha256\":\"" + GBTHelper.Setup.Text.Sha256(Installer) + "\"}]}");
            // Both the .exe and the feed answers get their body and length written here.
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
