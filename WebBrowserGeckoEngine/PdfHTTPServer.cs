/*
 * The constructor starts the listener and a loop that handles requests one at a time. Each path is
 * unescaped and resolved under the folder, and the file is sent with a content type chosen by its
 * extension. Dispose closes the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UserPlugins.WebBrowserGeckoEngine
{
    /// <summary>
    /// Serves the files of a folder over HTTP on localhost, so the PDF viewer in that folder
    /// (web/viewer.html) can open a downloaded file (tmp/...). A missing file gives 404.
    /// </summary>
    public class PdfHTTPServer : IDisposable
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();

        public PdfHTTPServer(string folder, int port)
        {
            // Made absolute so the StartsWith check compares full paths.
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once the listener is closed this throws, and any failure here ends serving.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    // For example, /web/viewer.html becomes the folder's web\viewer.html, and %20
                    // in the URL becomes a space.
                    var path = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                    if (!path.StartsWith(_folder) || !File.Exists(path))
                    {
                        response.StatusCode = 404;
                        // continue still leaves the using block, so Dispose sends the 404
                        // response.
                        continue;
                    }
                    response.ContentType = ContentType(Path.GetExtension(path));
                    var bytes = File.ReadAllBytes(path);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Matching ignores case; unknown extensions and files without one get
        /// application/octet-stream.
        /// </summary>
        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".html": return "text/html";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".pdf": return "application/pdf";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".cur": return "image/x-icon";
                case ".properties": return "text/plain";
                default: return "application/octet-stream";
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
