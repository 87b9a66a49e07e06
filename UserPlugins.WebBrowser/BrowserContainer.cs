/*
 * Builds the page in code: a bar over a TabControl whose tabs each hold an IBrowserHost. The
 * address box follows the selected tab, both when the selection changes and when that tab's URL
 * changes. The star button only hands the current page out through Favorite; the favourites list
 * itself is read from Link.Favorites.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.Multilinguality;
using PanaceaLib.WebBrowser.Integration;
using UserPlugins.WebBrowserCef.Controls;

namespace UserPlugins.WebBrowser
{
    /// <summary>
    /// The web browser page's tabs, each made by the page's engine (TabGenerator), with a bar for
    /// the address, back and forward, new and closed tabs, and the favourites.
    /// </summary>
    public class BrowserContainer : UserControl
    {
        /// <summary>
        /// A dependency property so the engine can be bound from XAML; CreateTab calls TabGenerator
        /// without a null check, so it has to be set first.
        /// </summary>
        public static readonly DependencyProperty TabGeneratorProperty =
            DependencyProperty.Register("TabGenerator", typeof(IBrowserManager), typeof(BrowserContainer), new PropertyMetadata(null));

        private readonly TabControl _tabs = new TabControl();
        private readonly TextBox _address = new TextBox { MinWidth = 300 };
        private readonly ComboBox _favorites = new ComboBox { MinWidth = 150 };

        public event EventHandler<IBrowserHost> TabCreated;

        public event EventHandler<IBrowserHost> TabClosed;

        /// <summary>Raised with the current page when the person asks to add or remove it as a favourite.</summary>
        public event EventHandler<Link> Favorite;

        public BrowserContainer()
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal };
            // Back and forward act on the selected tab and do nothing when no tab is open.
            bar.Children.Add(Button("<", () => GetCurrentTab()?.GoBack()));
            bar.Children.Add(Button(">", () => GetCurrentTab()?.GoForward()));
            bar.Children.Add(_address);
            bar.Children.Add(Button("Go", () => Open(_address.Text)));
            bar.Children.Add(Button("+", () => CreateTab("about:blank")));
            bar.Children.Add(Button("x", CloseCurrentTab));
            bar.Children.Add(Button("*", () =>
            {
                var tab = GetCurrentTab();
                // The page's URL serves as both the Link's Id and its DataUrl, so a later removal
                // by Id matches the same address.
                if (tab != null)
                    Favorite?.Invoke(this, new Link { Id = tab.Url, Name = tab.Title, DataUrl = tab.Url });
            }));
            bar.Children.Add(_favorites);
            // The list is rebuilt each time it drops down, so changes made to Link.Favorites
            // elsewhere show up.
            _favorites.DropDownOpened += (s, e) => RefreshCategories();
            _favorites.SelectionChanged += (s, e) =>
            {
                // Rebuilding ItemsSource can leave the selection null, which the type test skips.
                if (_favorites.SelectedItem is Link link)
                    Open(link.DataUrl);
            };
            _tabs.SelectionChanged += (s, e) => _address.Text = GetCurrentTab()?.Url;
            DockPanel.SetDock(bar, Dock.Top);
            Content = new DockPanel { Children = { bar, _tabs } };
        }

        public IBrowserManager TabGenerator
        {
            get { return (IBrowserManager)GetValue(TabGeneratorProperty); }
            set { SetValue(TabGeneratorProperty, value); }
        }

        /// <summary>The most tabs open at once.</summary>
        public int MaxTabs { get; set; } = 5;

        /// <summary>Lists the favourites again, after they were loaded or changed.</summary>
        public void RefreshCategories()
        {
            _favorites.ItemsSource = Link.Favorites?.OfType<Link>().ToList();
        }

        public IBrowserHost GetCurrentTab()
        {
            return (_tabs.SelectedItem as TabItem)?.Content as IBrowserHost;
        }

        /// <summary>
        /// With MaxTabs tabs open it shows a translated popup and returns null: with the default 5,
        /// a sixth tab is refused. Otherwise the new tab is selected and reported through
        /// TabCreated.
        /// </summary>
        public IBrowserHost CreateTab(string url)
        {
            if (_tabs.Items.Count >= MaxTabs)
            {
                Host.ThemeManager.ShowPopup(new NotificationControl { Text = new Translator("WebBrowser").Translate("Close a tab to open another one") });
                return null;
            }
            var host = TabGenerator.CreateTab(url);
            var tab = new TabItem { Header = host.Title, Content = host };
            // Each URL change updates the tab's header, and also the address box if this tab is
            // the selected one.
            host.UrlChanged += (s, e) =>
            {
                tab.Header = host.Title;
                if (host == GetCurrentTab())
                    _address.Text = e;
            };
            _tabs.Items.Add(tab);
            _tabs.SelectedItem = tab;
            TabCreated?.Invoke(this, host);
            return host;
        }

        private void Open(string url)
        {
            var tab = GetCurrentTab();
            if (tab == null)
                CreateTab(url);
            else
                tab.Navigate(url);
        }

        /// <summary>
        /// The tab is removed and reported through TabClosed before Dispose is called on its
        /// content.
        /// </summary>
        private void CloseCurrentTab()
        {
            var tab = _tabs.SelectedItem as TabItem;
            if (tab == null)
                return;
            _tabs.Items.Remove(tab);
            TabClosed?.Invoke(this, (IBrowserHost)tab.Content);
            (tab.Content as IDisposable)?.Dispose();
        }

        private static Button Button(string text, Action click)
        {
            var button = new Button { Content = text, MinWidth = 30 };
            button.Click += (s, e) => click();
            return button;
        }
    }
}
