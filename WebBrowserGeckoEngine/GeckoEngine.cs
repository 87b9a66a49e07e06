using System.Threading.Tasks;
using PanaceaLib;
using PanaceaLib.Interfaces;

namespace WebBrowserGeckoEngine
{
    /// <summary>
    /// The engine plug-in the host loads: when the web browser asks for the "gecko" engine, it hands
    /// a GeckoBrowserManager back on "webBrowserEngine".
    /// </summary>
    public class GeckoEngine : IPlugin
    {
        public IMainScreenButton MainButton { get; set; }

        public Task Init()
        {
            Host.RegisterHandler("gecko", (sender, args) => Host.RaiseEvent("webBrowserEngine", new GeckoBrowserManager(), null));
            return Task.CompletedTask;
        }

        public Task Execute()
        {
            return Task.CompletedTask;
        }

        public void Call()
        {
        }

        public void OpenItem(ServerItem item)
        {
        }
    }
}
