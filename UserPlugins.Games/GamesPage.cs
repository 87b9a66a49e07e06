namespace UserPlugins.Games
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using UserPlugins.Games.Models;
    using PanaceaLib;
    using PanaceaLib.Controls;
    using PanaceaLib.Implementations.ServerCommunication;
    using PanaceaLib.Interfaces;
    using PanaceaLib.Services;

    /// <summary>
    /// Plugin registered with the host under the name "Games". Init and Execute have no work to do
    /// and complete at once.
    /// </summary>
    [FriendlyName("Games")]
    public class GamesPage : IPlugin, IDisposable
    {

        public IMainScreenButton MainButton { get; set; }



        public Task Init()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A Game whose GameType is exactly "Flash" opens in the web view, and one whose GameType is
        /// "External" runs its Url as a local program in an ExternalGame page. The comparison is
        /// ordinal and case-sensitive, and every other item or type returns silently.
        /// </summary>
        public void OpenItem(ServerItem item)
        {
            var game = item as Game;

            if (game == null)
            {
                return;
            }

            if (game.GameType == "Flash")
            {
                ((ServerCommunicator)Host.HospitalServer).PopularNotify("Games", "Game", game.Id);

                // The popularity notice is sent before the web view is raised. The view has no
                // navigation bar, is not browsable and closes on exit.
                Host.RaiseEvent("web", this, new Dictionary<string, object>
                {
                    { "show-nav-bar", false},
                    { "name", game.Name},
                    { "close-on-exit", true},
                    { "url", game.DataUrl.Url},
                    { "browsable", false},
                });
            }
            else if (game.GameType == "External")
            {
                Host.ShowPage(new UserPlugins.Games.Controls.ExternalGame(game));
            }

        }



        public Task Execute()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The list page keeps this instance so its item clicks come back to OpenItem. The page
        /// view is reported after the page is shown.
        /// </summary>
        public void Call()
        {
            Host.ShowPage(new GamesList(this));

            ((ServerCommunicator)Host.HospitalServer).PopularNotifyPage("Games");
        }


        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
