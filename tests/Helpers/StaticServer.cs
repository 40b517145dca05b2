// A static web server on 127.0.0.1 for the tests: serves a folder's files to HEAD and GET, and
// honours "Range: bytes=N-" with 206 Partial Content.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// Listens on a free loopback port from construction until Dispose, answering each request on its
/// own pool task.
/// </summary>
public sealed class StaticServer : IDisposable
{
    public readonly string Root;
    public readonly int Port;
    private readonly HttpListener listener = new HttpListener();

    public StaticServer(string root)
    {
        Root = root;
        // Port 0 makes the OS choose a free port. The probe is stopped so the HttpListener can
        // take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        // The accept loop runs on the thread pool and is not awaited, so the constructor returns
        // at once.
        Task.Run(Serve);
    }

    public string Url(string path)
    {
        return "http://127.0.0.1:" + Port + "/" + path;
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                // Once Dispose stops the listener, GetContextAsync throws and the loop ends here.
                return;
            }
            // Each request is answered on its own task, so a slow transfer does not hold up the
            // next accept.
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            // The unescaped request path is joined to Root; for example,
            // "/Static/ISVRProjects/Beta.unitypackage" maps to that file under Root.
            string path = Path.Combine(Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            long from = 0;
            string range = context.Request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
            {
                // Only an open-ended range is handled, and N is clamped to the length. For
                // example, "bytes=2000-" on a 5000-byte file gives "bytes 2000-4999/5000" and a
                // 3000-byte body.
                from = Math.Min(long.Parse(range.Substring(6, range.Length - 7)), data.Length);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
            }
            // HEAD gets the same length as GET but no body.
            response.ContentLength64 = data.Length - from;
            if (context.Request.HttpMethod == "GET")
            {
                response.OutputStream.Write(data, (int)from, (int)(data.Length - from));
            }
        }
        catch (Exception)
        {
            // Any failure here, such as a range number that does not parse, sets status 500.
            response.StatusCode = 500;
        }
        finally
        {
            try
            {
                // Close ends the response; errors from closing are swallowed so the handler task
                // does not throw.
                response.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
