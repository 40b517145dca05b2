// Stand-in for UnityEngine.Networking: UnityWebRequest Get and Head over real HTTP (HttpClient) on
// a background task, into memory or streamed into a file; a URL that is a plain local path reads
// that file. Progress, headers and errors are read from the main thread while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private readonly MemoryStream buffer = new MemoryStream();

        public string text
        {
            get
            {
                lock (buffer)
                {
                    return Encoding.UTF8.GetString(buffer.ToArray());
                }
            }
        }

        internal virtual void Open()
        {
        }

        internal virtual void Receive(byte[] data, int count)
        {
            lock (buffer)
            {
                buffer.Write(data, 0, count);
            }
        }

        internal virtual void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Data never reaches the base buffer, so reading text from this handler gives an empty string;
    /// Unity's file handler does not support text access and throws.
    /// </summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private readonly bool append;
        private FileStream stream;

        public DownloadHandlerFile(string path)
            : this(path, false)
        {
        }

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path;
            this.append = append;
        }

        internal override void Open()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

        internal override void Receive(byte[] data, int count)
        {
            stream.Write(data, 0, count);
            stream.Flush();
        }

        internal override void Close()
        {
            stream?.Dispose();
            stream = null;
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone
        {
            get { return request.isDone; }
        }
    }

    public sealed class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly HttpMethod method;
        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private long received;
        private long expected = -1;
        private volatile bool done;
        private volatile string failure;

        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }

        private UnityWebRequest(string url, HttpMethod method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get) { downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Head);
        }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return failure; }
        }

        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public ulong downloadedBytes
        {
            get { return (ulong)Interlocked.Read(ref received); }
        }

        public float downloadProgress
        {
            get
            {
                long total = Interlocked.Read(ref expected);
                return done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            lock (responseHeaders)
            {
                return responseHeaders.TryGetValue(name, out string value) ? value : null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Unity refuses to send the same request a second time; this stub starts another
            // transfer on every call.
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Run()
        {
            try
            {
                downloadHandler?.Open();
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                {
                    await RunHttp(uri);
                }
                else
                {
                    RunFile(Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : url);
                }
            }
            catch (OperationCanceledException)
            {
                // A timeout from the shared HttpClient, 100 seconds by default, also arrives as a
                // cancellation and is reported as aborted; Unity's requests have no timeout unless
                // one is set.
                failure = "Request aborted";
            }
            catch (Exception e)
            {
                isNetworkError = true;
                failure = e.Message;
            }
            finally
            {
                downloadHandler?.Close();
                done = true;
            }
        }

        private async Task RunHttp(Uri uri)
        {
            HttpRequestMessage message = new HttpRequestMessage(method, uri);
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
            {
                lock (responseHeaders)
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                }
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                {
                    failure = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    // Unity still reads an error response's body into the download handler, but
                    // this stops before the body, so text stays empty and a file handler leaves
                    // its file as Open created or truncated it.
                    return;
                }
                Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);
                if (method == HttpMethod.Get)
                {
                    using (Stream body = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        await Copy(body);
                    }
                }
            }
        }

        private void RunFile(string path)
        {
            using (FileStream file = File.OpenRead(path))
            {
                Interlocked.Exchange(ref expected, file.Length);
                responseCode = 200;
                Copy(file).GetAwaiter().GetResult();
            }
        }

        private async Task Copy(Stream body)
        {
            byte[] chunk = new byte[64 * 1024];
            int count;
            while ((count = await body.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
            {
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(chunk, count);
                }
                Interlocked.Add(ref received, count);
            }
        }

        public void Abort()
        {
            if (!done)
            {
                cancel.Cancel();
                failure = "Request aborted";
            }
        }

        public void Dispose()
        {
            Abort();
        }
    }
}
