// Stands in for the subscription server (POST check, checkWithToken) on 127.0.0.1: answers "-" (not subscribed) unless a test sets an expiry.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInServers {
  public sealed partial class SubscriptionServer : IDisposable {
    readonly HttpListener listener = new HttpListener();
    public readonly string url;
    public long? expiryMillis; // since the epoch, UTC
    public readonly ConcurrentQueue<(string path, string form)> requests = new ConcurrentQueue<(string, string)>();

    public SubscriptionServer() {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      url = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
      probe.Stop();
      listener.Prefixes.Add(url);
      listener.Start();
      Task.Run(serve);
    }

    async Task serve() {
      while (true) {
        HttpListenerContext c;
        try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
        var path = c.Request.Url.AbsolutePath;
        using (var r = new StreamReader(c.Request.InputStream)) requests.Enqueue((path, r.ReadToEnd()));
        if (path != "/check" && path != "/checkWithToken") c.Response.StatusCode = 404;
        else c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(expiryMillis?.ToString() ?? "-"));
        c.Response.Close();
      }
    }

    public void Dispose() => listener.Close();
  }
}
