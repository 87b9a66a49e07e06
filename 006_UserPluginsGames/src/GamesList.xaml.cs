namespace UserPlugins.Games
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using UserPlugins.Games.Models;
    using PanaceaLib;
    using PanaceaLib.Controls;
    using PanaceaLib.Data;

    /// <summary>
    /// Interaction logic for GamesList.xaml
    /// </summary>
    [Animatable]
    public partial class GamesList : PanaceaPage
    {
        /// <summary>
        /// Null when the parameterless constructor is used, and clicks are then ignored.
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
        }


        /// <summary>
        /// The clicked item arrives as sender, not in the event args. A non-Game sender becomes
        /// null, which OpenItem ignores. The game opens only if Host.ConsumeItem invokes the
        /// callback.
        /// </summary>
        private void LazyLoadingTabControl_OnItemClick(object sender, EventArgs e)
        {
            if (this._page == null) { return; }

            var game = sender as Game;

            Host.ConsumeItem("This Game requires service.", "Games", game, (serve) =>
            {
                this._page.OpenItem(game);
            });
            
            
        }
    }
}
