/*
 * Plugin entry point: Call opens a new FavoritesList page once a user is logged in. Dispose and
 * OpenItem do nothing, while Init and Execute return already completed tasks.
 */
namespace UserPlugins.Favorites
{
    public class FavoritesPage : PanaceaLib.Interfaces.IPlugin, System.IDisposable
    {
        /// <summary>
        /// Gets or sets the Main Menu Button for this instance
        /// </summary>
        public PanaceaLib.Interfaces.IMainScreenButton MainButton { get; set; }

        /// <summary>
        /// Invokes Main functionality
        /// </summary>
        public void Call()
        {
            if (PanaceaLib.Host.User.ID == null)
            {
                // After login, the callback runs Call again, which then opens the page.
                PanaceaLib.Host.RequestLogin(new PanaceaLib.Multilinguality.Translator("Favorites").Translate("You must create an account to view favorites"), () => { Call(); }, null);
                return;
            }

            PanaceaLib.Host.ShowPage(new FavoritesList());
        }

        public void Dispose()
        {
            // Method intentionally left empty.
        }

        public System.Threading.Tasks.Task Execute()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task Init()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void OpenItem(PanaceaLib.ServerItem item)
        {
        }
    }
}
