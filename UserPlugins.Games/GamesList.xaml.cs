/*
 * Lists the server's game categories and their games. On load it fills the lazy tab control with
 * categories from games/get_categories/. Picking a category fetches games/get_games/{id}/ and
 * shows that category's games. Clicking a game asks the host to consume it, then hands it to the
 * owning GamesPage. Any failure in either request shows an ErrorPopup.
 */
namespace UserPlugins.Games
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using UserPlugins.Games.Models;
    using PanaceaLib;
    using PanaceaLib.Controls;

    /// <summary>
    /// Interaction logic for GamesList.xaml
    /// </summary>
    [Animatable]
    public partial class GamesList : PanaceaPage
    {
        /// <summary>
        /// Owner that opens a clicked game; null after the parameterless constructor, in which case
        /// clicks are ignored.
        /// </summary>
        private GamesPage _page;

        public GamesList()
        {
            InitializeComponent();
        }

        public GamesList(GamesPage page)
            : this()
        {
            this._page = page;
            this.Loaded += async (s, e) =>
            {
                try
                {
                    // Any failure in the request or along the Result chain lands in the catch.
                    lazy.CustomCategories = (await Host.HospitalServer.GetObject<GetGamesCategoriesResponse>("games/get_categories/")).Result.GamesCollection.GameCategories.Cast<ServerGroupItem>().ToList();
                }
                catch
                {
                    Host.ThemeManager.ShowPopup(new ErrorPopup());
                }
            };
        }

        /// <summary>
        /// Lists the games of the chosen category, by their priority in it.
        /// </summary>
        private async void LazyLoadingTabControl_OnCategoryRequested(object sender, ServerGroupItem e)
        {
            try
            {
                var response = await Host.HospitalServer.GetObject<GamesResponse>("games/get_games/" + e.Id + "/");
                // First picks the requested category by Id and throws, reaching the catch, if it
                // is absent.
                var category = response.Result.GamesCollection.Categories.First(c => c.Id == e.Id);
                // Ascending Priority: games with priorities 3, 1 and 2 are listed in the order 1,
                // 2, 3.
                lazy.SetItemsSource(new AsyncObservableCollection<ServerItem>(category.Games.OrderBy(g => g.Priority).Select(g => g.Game)), true);
            }
            catch
            {
                Host.ThemeManager.ShowPopup(new ErrorPopup());
            }
        }


        private void LazyLoadingTabControl_OnItemClick(object sender, EventArgs e)
        {
            if (this._page == null) { return; }

            // Anything that is not a Game becomes null here, and GamesPage.OpenItem returns early
            // on null.
            var game = sender as Game;

            Host.ConsumeItem("This Game requires service.", "Games", game, (serve) =>
            {
                this._page.OpenItem(game);
            });
            
            
        }
    }
}
