// STAND-IN for the licence server, used by the tests only: it refuses every key.
// An HttpListener on the 127.0.0.1 address that it is given answers every request
// with {"valid": false} and keeps the keys that reached it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace VideoTrimmerWPF.Stubs;

public sealed class LicenseServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public ConcurrentQueue<string> Keys { get; } = new();

    /// <param name="url">A prefix such as http://127.0.0.1:PORT/</param>
    public LicenseServer(string url)
    {
        _listener.Prefixes.Add(url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }
            using (var reader = new StreamReader(ctx.Request.InputStream))
                Keys.Enqueue(HttpUtility.ParseQueryString(await reader.ReadToEndAsync())["key"] ?? "");
            byte[] body = Encoding.UTF8.GetBytes("{\"valid\": false}");
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
