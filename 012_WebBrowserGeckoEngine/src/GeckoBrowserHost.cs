using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media.Imaging;
using Gecko;
using PanaceaLib;
using PanaceaLib.Multilinguality;
using PanaceaLib.WebBrowser.Integration;
using UserPlugins.WebBrowserCef.Controls;
using WebBrowserGeckoEngine;

namespace UserPlugins.WebBrowserGeckoEngine
{
    /// <summary>
    /// One tab of the Gecko engine: the Gecko browser in a WindowsFormsHost. A page of a domain whose
    /// certificate was not trusted is shown only after the person agrees.
    /// </summary>
    public class GeckoBrowserHost : Grid, IBrowserHost, IDisposable
    {
        public static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register("CanGoBack", typeof(bool), typeof(GeckoBrowserHost), new PropertyMetadata(false));
        public static readonly DependencyProperty CanGoForwardProperty = DependencyProperty.Register("CanGoForward", typeof(bool), typeof(GeckoBrowserHost), new PropertyMetadata(false));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(GeckoBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(GeckoBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(BitmapImage), typeof(GeckoBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.Register("IsNavigating", typeof(bool), typeof(GeckoBrowserHost), new PropertyMetadata(false));

        private readonly WindowsFormsHost _host = new WindowsFormsHost();
        private readonly GeckoWebBrowser _browser = new GeckoWebBrowser();

        public GeckoBrowserHost(string url = null)
        {
            Title = "New Tab";
            Url = url ?? "about:blank";
            _host.Child = _browser;
            Children.Add(_host);
            _browser.Navigating += (s, e) =>
            {
                var args = new NavigatingEventArgsEx { Url = e.Uri.ToString() };
                Navigating?.Invoke(this, args);
                e.Cancel = args.Cancel;
                IsNavigating = !args.Cancel;
            };
            _browser.Navigated += (s, e) =>
            {
                Url = e.Uri.ToString();
                CanGoBack = _browser.CanGoBack;
                CanGoForward = _browser.CanGoForward;
                UrlChanged?.Invoke(this, Url);
                AskAboutUntrustedDomain(e.Uri);
            };
            _browser.DocumentCompleted += (s, e) =>
            {
                IsNavigating = false;
                Navigated?.Invoke(this, e.Uri.ToString());
            };
            _browser.DocumentTitleChanged += (s, e) => Title = _browser.DocumentTitle;
            _browser.CreateWindow += (s, e) =>
            {
                e.Cancel = true;
                NewWindow?.Invoke(this, e.Uri.ToString());
            };
            _browser.Navigate(Url);
        }

        /// <summary>
        /// GeckoBrowserManager lets pages of a domain with a certificate it could not trust load, and
        /// lists the domain; the person then chooses to stay or to go back.
        /// </summary>
        private async void AskAboutUntrustedDomain(Uri uri)
        {
            if (!GeckoBrowserManager.UntrustedDomains.Contains(uri.Host))
                return;
            var popup = new YesNoPopup { Text = new Translator("WebBrowserCef").Translate("The certificate of this site is not trusted. Do you want to continue?") };
            await Host.ThemeManager.ShowPopup(popup);
            if (popup.Result != true)
                GoBack();
        }

        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackProperty); }
            set { SetValue(CanGoBackProperty, value); }
        }

        public bool CanGoForward
        {
            get { return (bool)GetValue(CanGoForwardProperty); }
            set { SetValue(CanGoForwardProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public BitmapImage Thumbnail
        {
            get { return (BitmapImage)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        public bool IsNavigating
        {
            get { return (bool)GetValue(IsNavigatingProperty); }
            set { SetValue(IsNavigatingProperty, value); }
        }

        public bool IsBusy => IsNavigating;

        public bool IsFullscreen { get; set; }

        public event EventHandler<string> UrlChanged;
        public event EventHandler<NavigatingEventArgsEx> Navigating;
        public event EventHandler<string> Navigated;
        public event EventHandler<string> NewWindow;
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
                using (var bitmap = ControlSnapshot.Snapshot(_host.Handle, 800, 600))
                {
                    var ms = new System.IO.MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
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
            _host.Dispose();
        }
    }
}
