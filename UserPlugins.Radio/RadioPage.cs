using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PanaceaLib;
using PanaceaLib.Interfaces;
using UserPlugins.Radio.Models;

namespace UserPlugins.Radio
{
    /// <summary>
    /// The radio plug-in: categories from the server's radio settings, a directory browser page, and
    /// the user's favourite stations, which are stored through "set_cookie".
    /// </summary>
    [FriendlyName("Radio")]
    public class RadioPage : IPlugin, IHasFavorites, IUpdatesFavorites, IDisposable
    {
        /// <summary>
        /// The favourite stations, shared by every RadioItem.
        /// </summary>
        public static List<ServerItem> RadioFavorites { get; } = new List<ServerItem>();

        public List<ServerItem> Favorites => RadioFavorites;

        public List<ServerGroupItem> Categories { get; private set; } = new List<ServerGroupItem>();

        public IMainScreenButton MainButton { get; set; }

        public async Task Init()
        {
            var response = await Host.HospitalServer.GetObject<RadioGetSettingsResponse>("radio/get_settings/");
            if (response.Success && response.Result.Buttons != null)
                Categories = response.Result.Buttons.Cast<ServerGroupItem>().ToList();
        }

        public Task Execute()
        {
            return Task.CompletedTask;
        }

        public void Call()
        {
            Host.ShowPage(new RadioList(this, new WebClientEx()));
        }

        /// <summary>
        /// Plays the station through the host's media player.
        /// </summary>
        public void OpenItem(ServerItem item)
        {
            var station = item as RadioItem;
            if (station?.Url != null)
                Host.MediaPlayer.Play(this, station.Url);
        }

        public void UpdateFavorites()
        {
            Host.WebSocketCommunicator.Emit("set_cookie", new { Key = "Radio", Value = Host.User.ID, Shared = Favorites });
        }

        public void Dispose()
        {
        }
    }
}
