using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// An HTTP server on a free loopback port that answers each request with the next reply (the
/// last one repeats) and records "METHOD path?query body" for each.
/// </summary>
class LoopbackServer : IDisposable
{
    public readonly string Url;
    public readonly List<string> Requests = new List<string>();
    readonly HttpListener listener = new HttpListener();

    public LoopbackServer(params string[] replies)
    {
        // The port comes from FreePort, which hands back a port the OS has just given out and
        // released.
        Url = "http://127.0.0.1:" + FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Requests)
                        Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                    // Requests.Count is read after the add, so request n gets reply n-1, capped at
                    // the last. With 3 replies the 5th request gets index min(5, 3) - 1 = 2.
                    byte[] data = Encoding.UTF8.GetBytes(replies[Math.Min(Requests.Count, replies.Length) - 1]);
                    ctx.Response.ContentLength64 = data.Length;
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public static int FreePort()
    {
        // Port 0 lets the OS choose an unused port. It is read back from the bound endpoint and
        // then released.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Dispose()
    {
        listener.Close();
    }
}
