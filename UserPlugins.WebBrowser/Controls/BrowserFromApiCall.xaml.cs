/*
 * Shows a browser tab that stays hidden until its first Navigated event and is confined to one
 * site. Navigation and new-window requests are allowed only for BaseUrl itself, its host or a
 * whitelisted host; all others are cancelled. Element focus shows and hides the on-screen
 * keyboard, and while the view is loaded the app's Back action steps back through the browser
 * history first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using PanaceaLib;
using PanaceaLib.WebBrowser.Integration;

namespace UserPlugins.WebBrowser.Controls
{
    /// <summary>
    /// Interaction logic for BrowserFromApiCall.xaml
    /// </summary>
    public partial class BrowserFromApiCall
    {
        public BrowserFromApiCall()
        {
            InitializeComponent();

        }

        public string BaseUrl { get; set; }

        public IBrowserHost BrowserHost { get; set; }

        /// <summary>
        /// Chains to this() so InitializeComponent creates the Host panel before the tab is added;
        /// the tab must be a UIElement.
        /// </summary>
        public BrowserFromApiCall(IBrowserHost tab, string url):this()
        {
            BrowserHost = tab;
            BaseUrl = url;
            tab.Navigated += Tab_Navigated;
            tab.Navigating += Tab_Navigating;
            tab.NewWindow += Tab_NewWindow;
            tab.ElementFocus += Tab_ElementFocus;
            tab.ElementLostFocus += Tab_ElementLostFocus;

          
            Host.Children.Add(tab as UIElement);
            Host.Visibility = Visibility.Hidden;
        }

        private void Tab_ElementLostFocus(object sender, EventArgs e)
        {
            PanaceaLib.Host.ThemeManager.HideKeyboard();
        }

        private void Tab_ElementFocus(object sender, string e)
        {
            PanaceaLib.Host.ThemeManager.ShowKeyboard();
        }

        private void Tab_Navigated(object sender, string e)
        {
            Host.Visibility = Visibility.Visible;
        }

        private void Tab_NewWindow(object sender, string e)
        {
            // New windows open in this tab, but only after passing the same filter as Navigating.
            var navArgs = new NavigatingEventArgsEx()
            {
                Url = e
            };
            Tab_Navigating(BrowserHost, navArgs);

            if (navArgs.Cancel)
                return;

            BrowserHost.Navigate(e);
        }

        private void Tab_Navigating(object sender, NavigatingEventArgsEx e)
        {
            try
            {
                if(BaseUrl == null)
                    return;

                // Check if navigating to original base URL
                if (BaseUrl == e.Url)
                    return;

                var thisHost = new Uri(BaseUrl);

                var navigatingToHost = new Uri(e.Url);

                if(navigatingToHost.Host == thisHost.Host)
                    return;

                // Check if navigating to whitelisted domain
                if (WebBrowserPage.Settings.WhiteList.Any(s => WebBrowserPage.WildcardMatch(s, new Uri(e.Url).Host)))
                    return;


                e.Cancel = true;
            }
            catch
            {
                e.Cancel = true;
            }
          
        }

        private void BrowserFromApiCall_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Paired with OnLoaded so the Back handler is attached only while this view is loaded;
            // the tab is disposed together with the view.
            PanaceaLib.Host.Back -= Host_BeforeNavigate;
            ((IDisposable)BrowserHost)?.Dispose();
        }

        private void BrowserFromApiCall_OnLoaded(object sender, RoutedEventArgs e)
        {
            PanaceaLib.Host.Back += Host_BeforeNavigate;
        }

        private void Host_BeforeNavigate(object sender, BeforeNavigateEventArgs e)
        {
            // Consumes the app's Back only when the browser has history; otherwise the app
            // navigates away as usual.
            if (BrowserHost.CanGoBack)
            {
                BrowserHost.GoBack();
                e.Cancel = true;
            }
        }
    }
}
