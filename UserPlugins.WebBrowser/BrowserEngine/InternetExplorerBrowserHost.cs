/*
 * Wraps a Windows Forms WebBrowser in a WPF Grid through a WindowsFormsHost and exposes it as an
 * IBrowserHost. The constructor creates the browser, wires its events and starts the first
 * navigation. The handlers then copy the title, history flags and URL into dependency properties
 * that WPF can bind to, and raise UrlChanged and Navigated for the top-level document only.
 * Navigate, GoBack and GoForward pass straight to the browser, and CreateThumbnail turns a
 * snapshot of the host window into a frozen BitmapImage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PanaceaLib;
using PanaceaLib.WebBrowser.Integration;

namespace UserPlugins.WebBrowser.BrowserEngine
{
    /// <summary>
    /// Derives from Grid so the tab can be placed directly into a WPF panel; its only child is
    /// formsHost.
    /// </summary>
    public class InternetExplorerBrowserHost : Grid, IBrowserHost, IDisposable
    {
        /// <summary>
        /// These mirror browser state for WPF bindings; CanGoBack and CanGoForward stay false until
        /// the browser raises its matching Changed events.
        /// </summary>
        public static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register("CanGoBack", typeof (bool), typeof (InternetExplorerBrowserHost), new PropertyMetadata(false));
        public static readonly DependencyProperty CanGoForwardProperty = DependencyProperty.Register("CanGoForward", typeof (bool), typeof (InternetExplorerBrowserHost), new PropertyMetadata(false));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(InternetExplorerBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(InternetExplorerBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(BitmapImage), typeof(InternetExplorerBrowserHost), new PropertyMetadata(null));
        public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.Register("IsNavigating", typeof(bool), typeof(InternetExplorerBrowserHost), new PropertyMetadata(false));

        /// <summary>
        /// Bridges the Windows Forms browser into the WPF tree; CreateThumbnail captures its window
        /// handle and Dispose releases it.
        /// </summary>
        private WindowsFormsHost formsHost;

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

        public System.Windows.Forms.WebBrowser Browser { get; set; }

        public InternetExplorerBrowserHost(string url = null)
        {
            // A null url becomes about:blank, so Url and the first Navigate call always get a
            // value.
            if(url == null)
                url = "about:blank";
	        // Title keeps this placeholder until the loaded page raises DocumentTitleChanged.
	        Title = "New Tab";
	        Url = url;
	        // Script errors are suppressed so pages with broken scripts do not show error dialogs.
	        Browser = new System.Windows.Forms.WebBrowser()
	        {
		        ScriptErrorsSuppressed = true
	        };
	        formsHost = new WindowsFormsHost();
	        formsHost.Child = Browser;
	        Browser.DocumentTitleChanged += Browser_DocumentTitleChanged;
	        Browser.CanGoBackChanged += Browser_CanGoBackChanged;
	        Browser.CanGoForwardChanged += Browser_CanGoForwardChanged;
	        Browser.DocumentCompleted +=delegate(object sender, WebBrowserDocumentCompletedEventArgs e)
	        {
		        // The top document's URL is reported and IsBusy is cleared; frames are skipped, as
		        // in Navigated. IsBusy stays true from the top-level Navigated until then.
		        if(e.Url?.ToString() != Browser.Url?.ToString())
			        return;
		        this.Navigated?.Invoke(this,e.Url.ToString());
				IsBusy = false;
	        };
	        Browser.Navigated += delegate (object sender, WebBrowserNavigatedEventArgs e)
	        {
		        // Navigated also fires for frames; comparing with Browser.Url keeps only the
		        // top-level page, so an iframe loading a different address returns here.
		        if(e.Url?.ToString() != Browser.Url?.ToString())
			        return;
		        Url = Browser.Url?.ToString();
		        UrlChanged?.Invoke(this, Browser.Url.ToString());
				IsBusy = true;
	        };
			
			Children.Add(formsHost);
            // The constructor returns before the page loads; results arrive later through the
            // handlers wired above.
            Browser.Navigate(url);
        }

        private void Browser_DocumentTitleChanged(object sender, EventArgs e)
        {
            Title = Browser.DocumentTitle;
        }

        private void Browser_CanGoForwardChanged(object sender, EventArgs e)
        {
            CanGoForward = Browser.CanGoForward;
        }

        private void Browser_CanGoBackChanged(object sender, EventArgs e)
        {
            CanGoBack = Browser.CanGoBack;
        }

        public event EventHandler<string> UrlChanged;
        public event EventHandler<NavigatingEventArgsEx> Navigating
        {
            add { }
            remove { }
        }

        public event EventHandler<string> Navigated;
        public event EventHandler<string> NewWindow
        {
            add { }
            remove { }
        }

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

        /// <summary>
        /// Plain flags: IsBusy is toggled only by the two navigation handlers, and IsFullscreen is
        /// never changed by this class.
        /// </summary>
        public bool IsBusy { get; set; }
        public bool IsFullscreen { get; set; }

        public void Navigate(string url)
        {
            Browser.Navigate(url);
        }

        public void CreateThumbnail()
        {
	        // Any exception in capture or encoding is swallowed, so a failed call simply ends
	        // without raising.
	        try
	        {
		        // Asks ControlSnapshot for an 800 by 600 bitmap of the host window and encodes it
		        // as PNG into a memory stream rewound to the start for decoding.
		        using (var bitmap = ControlSnapshot.Snapshot(formsHost.Handle,800, 600))
		        {
			        var ms = new System.IO.MemoryStream();
			        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
			        ms.Position = 0;

			        // ReSharper disable once PossibleNullReferenceException
			        Thumbnail?.StreamSource?.Dispose();
			        // The previous thumbnail's stream is released before it is replaced; ms itself
			        // is not disposed because the new image keeps it as StreamSource. Freezing
			        // lets the image be used from other threads.
			        var img = new BitmapImage();
			        img.BeginInit();
			        img.StreamSource = ms;
			        img.EndInit();
			        img.Freeze();
			        Thumbnail = img;
		        }
	        }
            catch
            {
                // ignored
            }
        }

        public void Dispose()
        {
            // Releases the WindowsFormsHost whose Child is Browser.
            formsHost.Dispose();
        }

        public void GoBack()
        {
            Browser.GoBack();
        }

        public void GoForward()
        {
            Browser.GoForward();
        }
    }
}
