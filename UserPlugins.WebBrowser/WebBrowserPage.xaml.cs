/*
 * Gates the web browser behind a consumed service unless the plugin is free, picks a tab engine
 * from server settings, keeps the user's favorite links in step with login state, and filters each
 * tab's navigation against domain block and allow lists. Execute fills the static Settings and
 * sets TabGenerator, either directly or through the "webBrowserEngine" handler that an engine
 * raised by name can answer. Init wires login events and a "web" handler that opens a URL in its
 * own page. Tab_Navigating reads Settings, so filtering starts only after Execute has stored them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PanaceaLib;
using PanaceaLib.Interfaces;
using PanaceaLib.Multilinguality;
using PanaceaLib.Services;
using static PanaceaLib.Utils;
using PanaceaLib.WebBrowser.Integration;
using UserPlugins.WebBrowser.Controls;
using UserPlugins.WebBrowserCef.Models;

namespace UserPlugins.WebBrowser
{
    [FriendlyName("Web Browser")]
    [BackgroundColor(218, 218, 218)]
    public partial class WebBrowserPage : IHasFavorites
    {
        /// <summary>
        /// Watches the service bought in Call or OpenItem; when it expires, the page leaves only if
        /// it is still the one showing.
        /// </summary>
        private readonly ServiceMonitor _monitor;

        public WebBrowserPage()
        {
            Favorites = new List<ServerItem>();
            _monitor = new ServiceMonitor();
            _monitor.ServiceExpired += _monitor_ServiceExpired;
            InitializeComponent();
        }

        private void _monitor_ServiceExpired(object sender, Service e)
        {
            if (Host.CurrentPage == this)
            {
                Host.GoHome();
            }
        }
        

        /// <summary>
        /// A free plugin shows at once; otherwise the page shows from the ConsumeItem callback,
        /// which BeginInvoke runs on this page's dispatcher.
        /// </summary>
        public override void Call()
        {
            if (Host.IsPluginFree("WebBrowser"))
            {
                Host.ShowPage(this);
                return;
            }
            Host.ConsumeItem("Web requires service.", "WebBrowser", new ServerItem(), service =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // With a null service the page still opens, but nothing is monitored, so no
                    // expiry will send it home.
                    if (service != null)
                        _monitor.Monitor(service, new ServerItem());
                    Host.ShowPage(this);
                }));
            });
        }

        /// <summary>
        /// Starts null; the end of Execute sets a multi-process manager if nothing else has set it.
        /// </summary>
        public static readonly DependencyProperty TabGeneratorProperty =
            DependencyProperty.Register("TabGenerator", typeof (IBrowserManager), typeof (WebBrowserPage),
                new PropertyMetadata(null));

        public IBrowserManager TabGenerator
        {
            get { return (IBrowserManager) GetValue(TabGeneratorProperty); }
            set { SetValue(TabGeneratorProperty, value); }
        }

        public static bool WildcardMatch(string pattern, string input)
            => new Regex('^' + Regex.Escape(pattern)
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".") + '$').Match(input).Success;

        /// <summary>
        /// Static, so all instances share it; null until Execute gets a server reply.
        /// </summary>
        internal static GetSettingsResponse Settings;
        public override async Task Execute()
        {
            // Registered before any engine event is raised, so a manager sent back as the sender
            // becomes TabGenerator on the UI thread.
            Host.RegisterHandler("webBrowserEngine", (sender, args) =>
            {
                Dispatcher.Invoke(() =>
                {
                    var manager = sender as IBrowserManager;

                    if (manager != null)
                        TabGenerator = manager;
                });
            });
            
            try
            {
                var response = await Host.HospitalServer.GetObject<GetSettingsResponse>("web/get_browser_settings/");
                
                // A limit of zero or below leaves MaxTabs as it was.
                if(response.Result.TabLimit > 0)
                    Container.MaxTabs = response.Result.TabLimit;

                Settings = response.Result;
                // A "WebEngine" startup argument overrides the engine named by the server.
                if (StartupArgs.AllKeys.Contains("WebEngine"))
                {
                    Settings.BrowserEngine = StartupArgs["WebEngine"];
                }

                // Only "ieSp" builds a manager here; the other names are raised as events, and an
                // unknown name sets nothing.
                switch (Settings.BrowserEngine)
                {
                    case "cefWpf":
                        Host.RaiseEvent("cefWpf", this, null);
                        break;
                    case "cefForms":
                        Host.RaiseEvent("cefForms", this, null);
                        break;
                    case "gecko":
                        Host.RaiseEvent("gecko", this, null);
                        break;
                    case "ieSp":
                        TabGenerator = new BrowserEngine.InternetExplorerBrowserManager();
                        break;
                }
            }
            catch
            {
                
            }
            // Reached even after a swallowed exception, so a failed settings request or an engine
            // that never answered still gets a manager.
            if(TabGenerator == null)
                TabGenerator = new BrowserEngine.InternetExplorerMultiProcessManager();
        }

        private List<ServerItem> _favorites;
        /// <summary>
        /// Favorites is reset to empty first, so a failed or unsuccessful request leaves an empty
        /// list rather than the previous user's links. Only the group named "WebBrowser" is used.
        /// </summary>
        public async Task GetFavorites()
        {
            Favorites = new List<ServerItem>();
            try
            {
                Container.RefreshCategories();
                var response = await Host.HospitalServer.GetObject<List<PluginFavorites<Link>>>("get_favorites/");
                if (!response.Success)
                    return;
                if (response.Result.Any(o => o.Name == "WebBrowser"))
                {
                    Favorites = response.Result.First(o => o.Name == "WebBrowser").Items.Cast<ServerItem>().ToList();
                }
            }
            catch
            {
                
            }

        }

        public override async Task Init()
        {
            // On logout the previous user's favorites are dropped and the categories redrawn.
            Host.UserLoggedOut += (sender, user) =>
            {
                Favorites = new List<ServerItem>();
                Container.RefreshCategories();
            };
            Host.UserLoggedIn += Host_UserLoggedIn;
            // A user already logged in at startup does not raise UserLoggedIn, so favorites are
            // loaded here.
            if (Host.User.ID != null)
                await GetFavorites();
            // Opens the URL from the "url" argument in a new tab shown in its own page rather than
            // in this one. Any exception, such as a missing key, is swallowed and nothing opens.
            Host.RegisterHandler("web", (sender, args) =>
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var url = args["url"].ToString();
                        var tab = TabGenerator.CreateTab(url);
                        Host.ShowPage(new BrowserFromApiCall(tab, url), false);
                        tab.Navigate(url);
                    }
                    catch
                    {
                        
                    }
                });
            });
            
        }

        private async void Host_UserLoggedIn(object sender, User e)
        {
            await GetFavorites();
        }
        /// <summary>
        /// The setter also stores the same list in Link.Favorites, so both always refer to one
        /// list.
        /// </summary>
        public List<ServerItem> Favorites
        {
            get { return _favorites; }
            set
            {
                _favorites = value;
                Link.Favorites = value;
            }
        }

        /// <summary>
        /// The item must be a Link. It reuses the current tab, or creates one when none exists, and
        /// goes through the same service gating as Call.
        /// </summary>
        public override void OpenItem(ServerItem item)
        {
            Action act = () =>
            {
                string url = ((Link)item).DataUrl;
                var tab = Container.GetCurrentTab();
                if (tab == null)
                {
                    Container.CreateTab(url);
                }
                else
                {
                    tab.Navigate(url);
                }
                Host.ShowPage(this);
            };
            if (Host.IsPluginFree("WebBrowser"))
            {
                act();
                return;
            }
            Host.ConsumeItem("Web requires service.", "WebBrowser", new ServerItem(), service =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (service != null)
                        _monitor.Monitor(service, new ServerItem());
                    act();
                }));
            });
        }

        /// <summary>
        /// Paired with BrowserContainer_TabClosed, which unsubscribes, so closed tabs stop being
        /// filtered.
        /// </summary>
        private void BrowserContainer_TabCreated(object sender, IBrowserHost e)
        {
            e.Navigating += Tab_Navigating;
            
        }

        private void Tab_Navigating(object sender, NavigatingEventArgsEx e)
        {
            try
            {
                // Without settings or a blacklist, every navigation is allowed.
                if (Settings?.BlackList == null)
                    return;
                // uri stays null when the URL is not absolute. If the blacklist is then empty, the
                // whitelist host lookup throws, the catch swallows it, and navigation goes on.
                Uri uri;
                var parsed = Uri.TryCreate(e.Url, UriKind.Absolute, out uri);
                // A parsed URL is blocked when its host matches a blacklist pattern. A URL that
                // does not parse, such as "page.html", is blocked whenever the blacklist has any
                // entry.
                if (parsed
                    ? Settings.BlackList.Any(s => WildcardMatch(s, uri.Host))
                    : Settings.BlackList.Any())
                {
                    e.Cancel = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Host.ThemeManager.Toast(new Translator("WebBrowser")
                            .Translate("This domain is blocked"), 5000);
                    }));
                }
                // A whitelist with entries lets only its hosts load.
                else if (Settings.WhiteList.Any() && !Settings.WhiteList.Any(s => WildcardMatch(s, uri.Host)))
                {
                    // Whitelist refusals are silent, unlike blacklist ones.
                    e.Cancel = true;
                }
            }
            catch
            {
                
            }
            

        }

        private void BrowserContainer_TabClosed(object sender, IBrowserHost e)
        {
            e.Navigating -= Tab_Navigating;

        }

        /// <summary>
        /// Toggles favorite status by Id: anonymous users are asked to log in and come back to this
        /// page. Otherwise the server is told to remove or add the link, and the link is updated
        /// before a toast confirms it.
        /// </summary>
        private void BrowserContainer_OnFavorite(object sender, Link e)
        {
            try
            {
                if (Host.User.ID == null)
                {
                    Host.RequestLogin(new Translator("WebBrowser").Translate("You need an account to add favorites"), () =>
                        {
                            Host.ShowPage(this);
                        });
                    return;
                }
                if (Favorites.Any(favorite => favorite.Id == e.Id))
                {
                    Host.HospitalServer.FavoriteRemove("WebBrowser", e.Id);
                    e.RemoveFromFavorites();
                    Host.ThemeManager.Toast(new Translator("WebBrowser").Translate("This web page has been removed from your favorites"), 5000);
                }
                else
                {
                    Host.HospitalServer.FavoriteNotify("WebBrowser", e.Id);
                    e.AddToFavorites();
                    Host.ThemeManager.Toast(new Translator("WebBrowser").Translate("This web page has been added to your favorites"), 5000);
                }
            }
            catch
            {
                
            }
            
            
        }
    }
}
