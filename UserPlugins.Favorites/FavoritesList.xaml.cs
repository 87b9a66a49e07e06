/*
 * Gathers favorites from every loaded plugin implementing IHasFavorites into one list, with one
 * category per such plugin. Loading builds the categories with translated names. Picking a
 * category fills the list from that plugin's Favorites, and a search fills it from all of them.
 * Opening and removing send an item to the plugin whose Favorites contains it, falling back to the
 * selected category.
 */
using System.Linq;

namespace UserPlugins.Favorites
{
    /// <summary>
    /// Interaction logic for FavoritesList.xaml
    /// </summary>
    public partial class FavoritesList : PanaceaLib.Controls.PanaceaPage
    {
        /// <summary>
        /// Last group raised by CategoryRequested; it is null until one is requested and serves
        /// only as the fallback owner when opening an item.
        /// </summary>
        private PanaceaLib.ServerGroupItem selectedCategory;

        public FavoritesList()
        {
            this.InitializeComponent();
        }

        private void lst_CategoryRequested(object sender, PanaceaLib.ServerGroupItem e)
        {
            selectedCategory = e;
            // Shows the requested plugin's Favorites; e.Id is a plugin key, as set when the
            // categories were built.
            lst.SetItemsSource(new PanaceaLib.AsyncObservableCollection<PanaceaLib.ServerItem>((PanaceaLib.Host.LoadedIPlugins[e.Id] as PanaceaLib.Interfaces.IHasFavorites).Favorites), false); 
        }

        /// <summary>
        /// The key of the plugin whose favorites hold the item, or null. A search result can belong
        /// to another plugin than the selected group.
        /// </summary>
        private static string OwnerOf(PanaceaLib.ServerItem item)
        {
            // Takes the first plugin, in dictionary order, whose Favorites contains the item; with
            // no match, FirstOrDefault returns a default pair whose string Key is null.
            return PanaceaLib.Host.LoadedIPlugins.FirstOrDefault(p => (p.Value as PanaceaLib.Interfaces.IHasFavorites)?.Favorites.Contains(item) == true).Key;
        }

        private void lst_ItemClick(object sender, System.EventArgs e)
        {
            // The owning plugin opens the item, so a search hit from another plugin opens in its
            // own plugin.
            PanaceaLib.Host.LoadedIPlugins[OwnerOf(sender as PanaceaLib.ServerItem) ?? selectedCategory.Id].OpenItem(sender as PanaceaLib.ServerItem);
        }

        private void PluginUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Favorites belong to a user, so without a logged-in user the page goes home before
            // building any category.
            if (PanaceaLib.Host.User.ID == null)
            {
                PanaceaLib.Host.GoHome();
                return;
            }

            System.Collections.Generic.List<PanaceaLib.ServerGroupItem> categories = new System.Collections.Generic.List<PanaceaLib.ServerGroupItem>();
            foreach (var plugin in PanaceaLib.Host.LoadedIPlugins)
            {
                try
                {
                    // The name is the plugin type's FriendlyNameAttribute Name, inherited ones
                    // included, or else the key; e.g. a plugin keyed "Radio" without the attribute
                    // shows as "Radio".
                    var name = plugin.Value.GetType().GetCustomAttributes(typeof(PanaceaLib.FriendlyNameAttribute), true).Length > 0 ? ((PanaceaLib.FriendlyNameAttribute)plugin.Value.GetType().GetCustomAttributes(typeof(PanaceaLib.FriendlyNameAttribute), true)[0]).Name : plugin.Key;
                    
                    // Shape is "name" -> language key -> text, filled only for languages whose
                    // table for this plugin has an entry with Id equal to the name.
                    var translations = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>();
                    if (plugin.Value is PanaceaLib.Interfaces.IHasFavorites)
                    {
                        foreach (var language in PanaceaLib.Utils.Dictionary.translations)
                        {
                            foreach (var translation in language.Value.Where(t => t.Key == plugin.Key))
                            {
                                var pluginTranslations = language.Value.First(t => t.Key == plugin.Key);
                                if (pluginTranslations.Value.Any(tr => tr.Id == name))
                                {
                                    if (!translations.ContainsKey("name"))
                                    {
                                        translations.Add("name", new System.Collections.Generic.Dictionary<string, object>());
                                    }

                                    translations["name"].Add(language.Key, pluginTranslations.Value.First(v => v.Id == name).Trans);
                                }
                            }
                        }

                        var category = new PanaceaLib.ServerGroupItem()
                        {
                            Name = name,
                            Id = plugin.Key,
                            Translations = translations,
                        };

                        categories.Add(category);
                    }
                }
                catch
                {
                    // If reading the name or translations throws, the plugin is still listed under
                    // its key, without the favorites check or translations.
                    categories.Add(new PanaceaLib.ServerGroupItem() { Name = plugin.Key, Id = plugin.Key });
                }
            }

            if (categories.Count > 0)
            {
                categories[0].IsChecked = true;
            }
            lst.CustomCategories = categories;
        }

        private void RemoveButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Removing needs a logged-in user; after login, the callback shows this same page
                // again.
                if (PanaceaLib.Host.User.ID == null)
                {
                    PanaceaLib.Host.RequestLogin(new PanaceaLib.Multilinguality.Translator("WebBrowser").Translate("You need an account to add favorites"), () => { PanaceaLib.Host.ShowPage(this); }, null);
                    return;
                }
                
                if (lst.SelectedCategory == null)
                {
                    return;
                }

                // Starts from the selected category's plugin; below, this is replaced by the
                // item's owner when one is found.
                string pluginid = lst.SelectedCategory.Id;

                PanaceaLib.Interfaces.IHasFavorites favoritesPlugin = PanaceaLib.Host.LoadedIPlugins[pluginid] as PanaceaLib.Interfaces.IHasFavorites;
                if (favoritesPlugin == null)
                {
                    return;
                }

                PanaceaLib.ServerItem item = (sender as System.Windows.FrameworkElement)?.Tag as PanaceaLib.ServerItem;
                if (item == null)
                {
                    return;
                }

                // A search result may live in another plugin's Favorites, so its owner is looked
                // up and that plugin is used for the removal.
                pluginid = OwnerOf(item) ?? pluginid;
                favoritesPlugin = PanaceaLib.Host.LoadedIPlugins[pluginid] as PanaceaLib.Interfaces.IHasFavorites;
                
                favoritesPlugin.Favorites.Remove(item);
                // Plugins implementing IUpdatesFavorites persist the change themselves; for the
                // others, it goes through the server communicator by plugin key and item Id.
                if (favoritesPlugin is PanaceaLib.Interfaces.IUpdatesFavorites updater)
                {
                    updater.UpdateFavorites();
                }
                else
                {
                    ((PanaceaLib.Implementations.ServerCommunication.ServerCommunicator)PanaceaLib.Host.HospitalServer).FavoriteRemove(pluginid, item.Id);
                }
                
                PanaceaLib.Host.ThemeManager.Toast(new PanaceaLib.Multilinguality.Translator("Favorites").Translate("This item has been removed from your favorites"));
                // Marks the routed click handled so it stops bubbling to parent elements.
                e.Handled = true;
                // Reloads the selected category's favorites, so the list shows that category again
                // even after a search.
                lst.SetItemsSource(new PanaceaLib.AsyncObservableCollection<PanaceaLib.ServerItem>((PanaceaLib.Host.LoadedIPlugins[lst.SelectedCategory.Id] as PanaceaLib.Interfaces.IHasFavorites)?.Favorites), false); 
            }
            catch
            {
            }
        }

        private void Lst_OnSearch(object sender, string e)
        {
            // Case-insensitive substring match over every favorites plugin's items; e.g. "mov"
            // matches "Movie Night". Results are merged in plugin order.
            lst.SetItemsSource(new PanaceaLib.AsyncObservableCollection<PanaceaLib.ServerItem>(PanaceaLib.Host.LoadedIPlugins.Where(p => p.Value is PanaceaLib.Interfaces.IHasFavorites).SelectMany(p => ((PanaceaLib.Interfaces.IHasFavorites)p.Value).Favorites.Where(f => f.Name.ToLower().Contains(e.ToLower())))), false);
        }
    }
}
