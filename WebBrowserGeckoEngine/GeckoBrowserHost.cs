/*
 * Browser events are translated to the interface's events. IsNavigating runs from an uncancelled
 * Navigating until DocumentCompleted. The focus and fullscreen events accept handlers but never
 * raise them.
 */
using System;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media.Imaging;
using Gecko;
using PanaceaLib;
using PanaceaLib.WebBrowser.Integration;

namespace UserPlugins.WebBrowserGeckoEngine
{
    /// <summary>
    /// One tab of the Gecko engine: the Gecko browser in a WindowsFormsHost.
    /// </summary>
    public class GeckoBrowserHost : Grid, IBrowserHost, IDisposable
    {
        private readonly WindowsFormsHost _host = new WindowsFormsHost();
        private readonly GeckoWebBrowser _browser = new GeckoWebBrowser();

        public GeckoBrowserHost(string url = null)
        {
            _host.Child = _browser;
            Children.Add(_host);
            // Handlers decide through args.Cancel; a cancelled navigation leaves IsNavigating
            // false.
            _browser.Navigating += (s, e) =>
            {
                var args = new NavigatingEventArgsEx { Url = e.Uri.ToString() };
                Navigating?.Invoke(this, args);
                e.Cancel = args.Cancel;
                IsNavigating = !args.Cancel;
            };
            _browser.Navigated += (s, e) =>
            {
                // Reports the browser's current Url, not the event's URI.
                UrlChanged?.Invoke(this, Url);
            };
            _browser.DocumentCompleted += (s, e) =>
            {
                IsNavigating = false;
                // Navigated is raised from DocumentCompleted, once the page has loaded, not from
                // Gecko's Navigated.
                Navigated?.Invoke(this, e.Uri.ToString());
            };
            _browser.CreateWindow += (s, e) =>
            {
                // New windows are refused, and their URL goes to the owner through NewWindow.
                e.Cancel = true;
                NewWindow?.Invoke(this, e.Uri.ToString());
            };
            // Without a URL the tab starts on about:blank.
            _browser.Navigate(url ?? "about:blank");
        }

        public bool CanGoBack => _browser.CanGoBack;

        public bool CanGoForward => _browser.CanGoForward;

        public string Url => _browser.Url?.ToString();

        public string Title => _browser.DocumentTitle ?? "New Tab";

        public BitmapImage Thumbnail { get; private set; }

        public bool IsNavigating { get; private set; }

        public bool IsBusy => IsNavigating;

        public bool IsFullscreen { get; set; }

        public event EventHandler<string> UrlChanged;
        public event EventHandler<NavigatingEventArgsEx> Navigating;
        public event EventHandler<string> Navigated;
        public event EventHandler<string> NewWindow;
        /// <summary>
        /// The empty accessors drop every handler, so these events never fire.
        /// </summary>
        public event EventHandler<string> ElementFocus
        {
            add { }
            remove { }
        }

        public event EventHandler ElementLostFocus
        {
            add { }
            remove { }
        }

        public event EventHandler<bool> FullscreenChanged
        {
            add { }
            remove { }
        }

        public void Navigate(string url)
        {
            _browser.Navigate(url);
        }

        public void GoBack()
        {
            _browser.GoBack();
        }

        public void GoForward()
        {
            _browser.GoForward();
        }

        public void CreateThumbnail()
        {
            try
            {
                // Captures the host window at 800 by 600 and keeps it as a frozen PNG BitmapImage,
                // which other threads can then read.
                using (var bitmap = ControlSnapshot.Snapshot(_host.Handle, 800, 600))
                {
                    var ms = new System.IO.MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    // The previous image's stream is disposed before it is replaced; the new
                    // stream stays open as the new image's source.
                    Thumbnail?.StreamSource?.Dispose();
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    image.EndInit();
                    image.Freeze();
                    Thumbnail = image;
                }
            }
            catch
            {
                // ignored
            }
        }

        public void Dispose()
        {
            // Disposing the WindowsFormsHost is the only cleanup; the Gecko browser is its child.
            _host.Dispose();
        }
    }
}
