/*
 * Creates single-process tabs: each CreateTab returns a new InternetExplorerBrowserHost in this
 * process, and ClearCookies clears the cache and then the session through two helpers.
 */
using UserPlugins.WebBrowser.Controls;
using PanaceaLib.WebBrowser;
using PanaceaLib.WebBrowser.Integration;

namespace UserPlugins.WebBrowser.BrowserEngine
{
    public class InternetExplorerBrowserManager : IBrowserManager
    {
        public void ClearCookies()
        {
            ClearCacheHelper.ClearCache();

            DeleteSession.ClearSession();
        }

        public IBrowserHost CreateTab(string url = null)
        {
            return new InternetExplorerBrowserHost(url);
        }
    }
}
