/*
 * Code-behind for a page that browses a station directory. GetListFromUrl fetches an XML document
 * through the shared WebClientEx and turns its Dir entries into Category folders and its Station
 * entries into RadioItems. It also pushes each URL onto _path: a category from the tab row resets
 * the path, while folder clicks and searches add to it. The Back button pops entries and reloads.
 * A favourites view shows the plugin's Favorites instead of a directory and is flagged by
 * _visitedFavorites. The Back/Favorites/Show Player button row is rebuilt to match the path depth.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using PanaceaLib;
using PanaceaLib.Controls;
using PanaceaLib.Multilinguality;
using UserPlugins.Radio.Models;

// ReSharper disable PossibleNullReferenceException

namespace UserPlugins.Radio
{
    [Animatable]
    public partial class RadioList : PanaceaPage
    {
        /// <summary>
        /// The button items are compared by reference in Lazy_OnButtonClicked. Their only content
        /// is a translated caption.
        /// </summary>
        private ServerItem _backItem;
        private ServerItem _favoritesItem;
        private ServerItem _showPlayerItem;
        private RadioPage _plugin;
        /// <summary>
        /// URLs loaded since the last category request, oldest first. The last entry is the list on
        /// screen unless _visitedFavorites is set.
        /// </summary>
        private readonly List<string> _path = new List<string>();
        /// <summary>
        /// True while favourites are shown, so Back reloads the top of _path instead of the level
        /// above it.
        /// </summary>
        private bool _visitedFavorites;
        private readonly WebClientEx _client;
        /// <summary>
        /// Cancelled and replaced at the start of each GetListFromUrl call.
        /// </summary>
        private CancellationTokenSource cts;
        private bool _loaded;
        /// <summary>
        /// Creates its own client. The plugin constructor chains here and then replaces that client
        /// with the one it is given.
        /// </summary>
        public RadioList()
        {
            InitializeComponent();
            _client = new WebClientEx();
        }

        public RadioList(RadioPage plugin, WebClientEx client) : this()
        {
            _plugin = plugin;

            _client = client;

            _favoritesItem = new ServerItem { CustomName = new TranslatableObject("Favorites", new Translator("Radio")) };
            _backItem = new ServerItem { CustomName = new TranslatableObject("Back", new Translator("Radio")) };
            _showPlayerItem = new ServerItem { CustomName = new TranslatableObject("Show Player", new Translator("Radio")) };

            // The first row has no Back button because nothing has been loaded yet.
            lazy.CustomButtons = new ObservableCollection<ServerItem> { _favoritesItem, _showPlayerItem };
            lazy.CustomCategories = plugin.Categories;
        }

        private Translator _translator = new Translator("Radio");

        /// <summary>
        /// Clears the list, then loads a directory XML document as categories followed by stations.
        /// A failure is passed on to the caller, and the progress bar is hidden either way.
        /// </summary>
        private async Task<AsyncObservableCollection<ServerItem>> GetListFromUrl(string url)
        {
            cts?.Cancel();
            cts = new CancellationTokenSource();
            // Shows an empty list at once, so the previous list is not visible while the fetch
            // runs.
            lazy.SetItemsSource(new AsyncObservableCollection<ServerItem>(), false);

            Progressbar.Visibility = Visibility.Visible;
            try
            {
                // The URL is pushed before the fetch, so it stays on _path even if the load then
                // fails.
                _path.Add(url);
                // The list shown from here on is on _path, not the favourites.
                _visitedFavorites = false;

                var doc = await _client.Fetch(url);

                // A null document becomes an exception, so it reaches the caller's catch block the
                // same way a fetch failure does.
                if (doc == null)
                    throw new Exception("Document is null");

                // Directory entries, sorted by title. The query is deferred and only runs when the
                // collection below is filled, which is still inside this try.
                var res = from el in doc.Element("ListOfItems")?.Elements("Item")
                          where el.Elements("ItemType").First().Value == "Dir"
                          orderby el.Element("Title")?.Value
                          select el;
                IEnumerable<RadioItem> items;
                // Each folder keeps its next-level URL, its title is cut to 70 characters, and the
                // list is capped at 100 folders.
                var dirItems = (from dir in res
                                select new Category()
                                {
                                    Name = dir.Element("Title")?.Value?.Truncate(70),
                                    Url = dir.Element("UrlDir")?.Value,
                                    ImgThumbnail = new Thumbnail { Image = "pack://application:,,,/UserPlugins.Radio;component/resources/images/folder.png" }
                                }).Take(100);

                // Stations keep document order and are capped at 150.
                var stations = (from el in doc.Element("ListOfItems")?.Elements("Item")
                                where el.Elements("ItemType").First().Value == "Station"
                                select el).Take(150).ToList();

                // Select is lazy, so each RadioItem is built while the collection is filled. A
                // Relia value of 3 gives a Rating of 6, and a missing Relia gives 0.
                items = stations.Select(dir =>
                {
                    var radioItem = new RadioItem()
                    {
                        Name = dir.Element("StationName")?.Value.Truncate(20),
                        Rating = double.Parse(dir.Element("Relia")?.Value ?? "0") * 2,
                        Id = dir.Element("StationId")?.Value,
                        Url = dir.Element("StationUrl")?.Value,
                        Description = dir.Element("StationDesc")?.Value?.Truncate(50),
                        ImgThumbnail = new Thumbnail { Image = "pack://application:,,,/UserPlugins.Radio;component/resources/images/radio.png" }
                    };

                    // LogoPl takes precedence over Logo. With neither present, the bundled radio
                    // icon stays.
                    if (dir.Element("LogoPl") != null && !string.IsNullOrEmpty(dir.Element("LogoPl")?.Value))
                        radioItem.ImgThumbnail.Image = dir.Element("LogoPl")?.Value;
                    else if (dir.Element("Logo") != null && !string.IsNullOrEmpty(dir.Element("Logo")?.Value))
                        radioItem.ImgThumbnail.Image = dir.Element("Logo")?.Value;

                    return radioItem;
                });

                // Folders come first, then stations. For example, 3 folders and 5 stations give 8
                // items, with the folders at indexes 0 to 2.
                var collection =
                    new AsyncObservableCollection<ServerItem>(dirItems.Cast<ServerItem>().Concat(items));

                // Back appears once more than one URL is on the path and is dropped at the top
                // level. For example, [A] has no Back, and [A, B] does. The row is replaced only
                // when Back's presence has to change.
                if (_path.Count > 1 && !lazy.CustomButtons.Contains(_backItem))
                    lazy.CustomButtons = new ObservableCollection<ServerItem>
                    {
                        _backItem,
                        _favoritesItem,
                        _showPlayerItem
                    };
                else if (_path.Count <= 1 && lazy.CustomButtons.Contains(_backItem))
                    lazy.CustomButtons = new ObservableCollection<ServerItem>
                    {
                        _favoritesItem,
                        _showPlayerItem
                    };

                return collection;
            }
            finally
            {
                // Hides the bar after every load attempt, whether it succeeded or threw.
                Progressbar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own subtree is searched, and the
        /// first match found in that order is returned. Returns null if nothing matches or depObj
        /// is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                if (child is T found)
                {
                    return found;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null) return childOfChild;
            }

            return null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first Loaded event sets the flag. Later ones return early.
            if (_loaded)
                return;
            _loaded = true;
        }

        private void FavoriteButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Marked handled so the click does not bubble further up the tree.
            e.Handled = true;

            try
            {
                // Users without an ID are asked to log in. The callback that goes with the request
                // shows this page again.
                if (Host.User.ID == null)
                {
                    Host.RequestLogin(_translator.Translate("You need an account to add favorites"), () =>
                    {
                        Host.ShowPage(this, true);
                    });
                    return;
                }
                var station = ((Button)sender).Tag as RadioItem;

                // Toggles the station: an Id already in the plugin's Favorites is removed, and any
                // other station is added.
                if (_plugin.Favorites.Any(favorite => favorite.Id == station.Id))
                {
                    station.RemoveFromFavorites();
                    Host.ThemeManager.Toast(_translator.Translate("This radio station station has been removed from your favorites"));
                }
                else
                {
                    station.AddToFavorites();
                    Host.ThemeManager.Toast(_translator.Translate("This radio station station has been added to your favorites"));
                }

                // Sends the whole favourites list, with the user ID, under the key "Radio" after
                // each toggle.
                Host.WebSocketCommunicator.Emit("set_cookie",
                    new { Key = "Radio", Value = Host.User.ID, Shared = _plugin.Favorites });
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A folder click goes one level deeper and pushes its URL onto _path. Any other item is
        /// cast to RadioItem and passed to the plugin to open.
        /// </summary>
        private async void LazyLoadingTabControl_OnItemClick(object sender, EventArgs e)
        {
            if (sender is Category category)
            {
                lazy.SetItemsSource(new AsyncObservableCollection<ServerItem>(), true);

                try
                {
                    lazy.SetItemsSource(await GetListFromUrl(category.Url), true);
                }
                catch
                {
                    Host.ThemeManager.ShowPopup(new ErrorPopup());
                }
            }
            else
            {
                _plugin.OpenItem((RadioItem)sender);
            }
        }

        /// <summary>
        /// A category from the tab row starts a fresh path, so Back cannot go above it.
        /// </summary>
        private async void LazyLoadingTabControl_OnCategoryRequested(object sender, ServerGroupItem e)
        {
            var category = (Category)e;
            _path.Clear();
            try
            {
                lazy.SetItemsSource(await GetListFromUrl(category.Url), true);
            }
            catch
            {
                Host.ThemeManager.ShowPopup(new ErrorPopup());
            }
        }

        private async void Lazy_OnSearch(object sender, string e)
        {
            // Runs inside the host's busy wrapper with the query URL-escaped. The results page is
            // pushed onto _path like a folder, so Back from the results returns to the previous
            // list.
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    lazy.SetItemsSource(await GetListFromUrl(
                        $@"http://fenrariademo.vtuner.com/setupapp/fenrariademo/asp/browsexml/search.asp?sSearchtype=2&search={Uri.EscapeDataString(e)}"), true);
                }
                catch
                {
                    Host.ThemeManager.ShowPopup(new ErrorPopup());
                }
            });
        }

        private async void Lazy_OnButtonClicked(object sender, ServerItem e)
        {
            if (e == _backItem)
            {
                // Leaving favourites: the top URL is the list that was left, so it is popped and
                // reloaded, and GetListFromUrl pushes it again. For example, [A, B] ends as [A,
                // B].
                if (_visitedFavorites && _path.Count > 0)
                {
                    var url = _path[_path.Count - 1];
                    _path.RemoveAt(_path.Count - 1);
                    // Load failures on Back are caught and ignored, so no popup is shown.
                    try
                    {
                        _visitedFavorites = false;
                        lazy.SetItemsSource(await GetListFromUrl(url), false);
                        if (_path.Count <= 1 && lazy.CustomButtons.Contains(_backItem))
                            lazy.CustomButtons.Remove(_backItem);
                    }
                    catch
                    {
                    }
                    return;
                }
                else if (_path.Count > 1)
                {
                    var url = _path[_path.Count - 2];
                    _path.RemoveAt(_path.Count - 1);
                    _path.RemoveAt(_path.Count - 1);
                    try
                    {
                        lazy.SetItemsSource(await GetListFromUrl(url), false);
                        if (_path.Count <= 1 && lazy.CustomButtons.Contains(_backItem))
                            lazy.CustomButtons.Remove(_backItem);
                    }
                    catch
                    {
                    }
                    return;
                }
            }
            else if (e == _showPlayerItem)
            {
                // Notify is called only when the player's owner is exactly a RadioPage and
                // something is playing. Otherwise a toast asks the user to pick a station.
                if (Host.MediaPlayer.CurrentOwner != null && Host.MediaPlayer.CurrentOwner.GetType() == typeof(RadioPage) &&
                    Host.MediaPlayer.IsPlaying)
                    Host.MediaPlayer.Notify();
                else
                    Host.ThemeManager.Toast(_translator.Translate("Please select a radio station"));
                return;
            }
            else if (e == _favoritesItem)
            {
                // Back is always offered from favourites. The flag makes that Back reload the top
                // of _path rather than the level above it.
                _visitedFavorites = true;
                lazy.CustomButtons = new ObservableCollection<ServerItem> { _backItem, _favoritesItem, _showPlayerItem };
                lazy.SetItemsSource(new AsyncObservableCollection<ServerItem>(_plugin.Favorites), true);
            }
        }
    }
}
