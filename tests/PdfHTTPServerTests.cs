#if NETFRAMEWORK
using System.IO;
using System.Net;
using UserPlugins.WebBrowserGeckoEngine;
using Xunit;

namespace Tests
{
    public class PdfHTTPServerTests
    {
        [Fact]
        public void ServesTheViewerAndTheDownloadedPdfAndNothingElse()
        {
            // The viewer the build puts in pdfjs/ beside the engine, as GeckoBrowserManager serves it.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(PdfHTTPServer).Assembly.Location), "pdfjs");
            Directory.CreateDirectory(Path.Combine(folder, "tmp"));
            File.WriteAllText(Path.Combine(folder, "tmp", "tmpbrowser.pdf"), "%PDF-1.4 test");
            using (new PdfHTTPServer(folder, 8183))
            using (var client = new WebClient())
            {
                Assert.Equal("%PDF-1.4 test", client.DownloadString("http://localhost:8183/tmp/tmpbrowser.pdf"));
                Assert.Equal("application/pdf", client.ResponseHeaders["Content-Type"]);
                Assert.Contains("pdf.viewer.js", client.DownloadString("http://localhost:8183/web/viewer.html"));
                Assert.Equal("text/html", client.ResponseHeaders["Content-Type"]);
                client.DownloadString("http://localhost:8183/build/pdf.worker.js");
                Assert.Equal("application/javascript", client.ResponseHeaders["Content-Type"]);
                var missing = Assert.Throws<WebException>(() => client.DownloadString("http://localhost:8183/tmp/other.pdf"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
        }
    }
}
#endif
