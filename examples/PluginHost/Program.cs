using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PanaceaLib;
using PanaceaLib.Interfaces;

namespace PluginHost
{
    // The host's part for the page plug-ins: creates them, puts them in Host.LoadedIPlugins, calls Init
    // and Execute, and shows the main window with a button per page plug-in that calls its Call.
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var app = new Application();
            // Resources the pages look up from the application.
            app.Resources["ColorError"] = Brushes.IndianRed;
            app.Resources["ColorInformation"] = Brushes.SteelBlue;
            app.Resources["TopBarHeight"] = new GridLength(60);
            app.Resources["BottomBarHeight"] = new GridLength(60);

            var plugins = new Dictionary<string, IPlugin>
            {
                { "Favorites", new UserPlugins.Favorites.FavoritesPage() },
                { "Games", new UserPlugins.Games.GamesPage() },
                { "TicTacToe", new UserPlugins.Games.Games.TicTacToe.TicTacToe() },
                { "Radio", new UserPlugins.Radio.RadioPage() },
                { "WebBrowser", new UserPlugins.WebBrowser.WebBrowserPage() },
                { "WebBrowserGeckoEngine", new WebBrowserGeckoEngine.GeckoEngine() },
            };
            var home = new WrapPanel();
            foreach (var plugin in plugins)
                Host.LoadedIPlugins[plugin.Key] = plugin.Value;
            // The engine plug-in has no page of its own.
            foreach (var plugin in plugins.Where(p => !(p.Value is WebBrowserGeckoEngine.GeckoEngine)))
            {
                var button = new Button { Content = plugin.Key, Margin = new Thickness(10), Padding = new Thickness(20) };
                button.Click += (s, e) => plugin.Value.Call();
                home.Children.Add(button);
            }
            var signOut = new Button { Content = "Sign out", Margin = new Thickness(10), Padding = new Thickness(20) };
            signOut.Click += (s, e) => Host.Logout();
            home.Children.Add(signOut);
            Host.HomePage = home;
            Host.Window.Title = "PluginHost";
            Host.GoHome();
            // Every plug-in's Init runs before any Execute, so handlers registered in Init (the Gecko
            // engine's "gecko") are there when another plug-in's Execute raises them.
            Host.Window.Loaded += async (s, e) =>
            {
                foreach (var step in new Func<IPlugin, System.Threading.Tasks.Task>[] { p => p.Init(), p => p.Execute() })
                {
                    foreach (var plugin in plugins.Values)
                    {
                        try
                        {
                            await step(plugin);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("{0}: {1}", plugin.GetType().Name, ex.Message);
                        }
                    }
                }
            };
            app.Run(Host.Window);
        }
    }
}
