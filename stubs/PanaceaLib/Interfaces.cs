// Stand-in for the host library's plug-in contracts.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PanaceaLib.Interfaces
{
    /// <summary>A page plug-in: the host calls Init and Execute at start, Call from its main button.</summary>
    public interface IPlugin
    {
        IMainScreenButton MainButton { get; set; }
        Task Init();
        Task Execute();
        void Call();
        void OpenItem(ServerItem item);
    }

    /// <summary>The host's main-screen button of a plug-in.</summary>
    public interface IMainScreenButton
    {
    }

    /// <summary>A plug-in whose favourites the Favorites page lists.</summary>
    public interface IHasFavorites
    {
        List<ServerItem> Favorites { get; }
    }

    /// <summary>A plug-in that stores its favourites itself after the Favorites page changes them.</summary>
    public interface IUpdatesFavorites
    {
        void UpdateFavorites();
    }
}
