// Stand-in for the host library's web-browser integration: the engine and tab contracts, the
// plug-in page base, and the IE helpers (cache, session, window snapshot).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PanaceaLib.Interfaces;

namespace PanaceaLib.WebBrowser.Integration
{
    /// <summary>A browser engine: makes tabs.</summary>
    public interface IBrowserManager
    {
        void ClearCookies();
        IBrowserHost CreateTab(string url = null);
    }

    /// <summary>One browser tab.</summary>
    public interface IBrowserHost
    {
        event EventHandler<string> UrlChanged;
        event EventHandler<NavigatingEventArgsEx> Navigating;
        event EventHandler<string> Navigated;
        event EventHandler<string> NewWindow;
        event EventHandler<string> ElementFocus;
        event EventHandler ElementLostFocus;
        event EventHandler<bool> FullscreenChanged;
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        string Url { get; }
        string Title { get; }
        BitmapImage Thumbnail { get; }
        bool IsNavigating { get; }
        bool IsBusy { get; }
        bool IsFullscreen { get; set; }
        void Navigate(string url);
        void GoBack();
        void GoForward();
        void CreateThumbnail();
    }

    public class NavigatingEventArgsEx : EventArgs
    {
        public string Url { get; set; }
        public bool Cancel { get; set; }
    }

    public class BeforeNavigateEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public static class ControlSnapshot
    {
        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

        /// <summary>Draws the window into a bitmap of the given size.</summary>
        public static Bitmap Snapshot(IntPtr handle, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                var hdc = graphics.GetHdc();
                PrintWindow(handle, hdc, 0);
                graphics.ReleaseHdc(hdc);
            }
            return bitmap;
        }
    }
}

namespace PanaceaLib.WebBrowser
{
    /// <summary>Empties the Internet Explorer cache.</summary>
    public static class ClearCacheHelper
    {
        public static void ClearCache()
        {
            System.Diagnostics.Process.Start("RunDll32.exe", "InetCpl.cpl,ClearMyTracksByProcess 8")?.WaitForExit();
        }
    }

    /// <summary>Ends the Internet Explorer session, so its session cookies go.</summary>
    public static class DeleteSession
    {
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static void ClearSession()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
    }
}

namespace PanaceaLib.Implementations
{
    /// <summary>A page plug-in that is itself a page.</summary>
    public class PluginUserControl : UserControl, IPlugin
    {
        /// <summary>The host's start arguments, "name=value" on its command line.</summary>
        public NameValueCollection StartupArgs { get; } = new NameValueCollection();

        public PluginUserControl()
        {
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                var pair = arg.TrimStart('/', '-').Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    StartupArgs[pair[0]] = pair[1];
            }
        }

        public IMainScreenButton MainButton { get; set; }

        public virtual Task Init() => Task.CompletedTask;

        public virtual Task Execute() => Task.CompletedTask;

        public virtual void Call() => Host.ShowPage(this);

        public virtual void OpenItem(ServerItem item)
        {
        }
    }
}

namespace PanaceaLib
{
    /// <summary>The favourites of one plug-in, as the server lists them.</summary>
    [DataContract]
    public class PluginFavorites<T>
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "items")]
        public List<T> Items { get; set; }
    }

    /// <summary>The colour of a plug-in's main-screen button.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BackgroundColorAttribute : Attribute
    {
        public BackgroundColorAttribute(byte r, byte g, byte b)
        {
        }
    }

    public static partial class Utils
    {
        public static string Serialize<T>(T value) => new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(value);

        public static T Deserialize<T>(string json) => new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<T>(json);
    }
}

namespace PanaceaLib.Interfaces
{
    /// <summary>A popup that closes itself, after setting its result.</summary>
    public interface IPopupResult
    {
        event EventHandler Close;
    }
}
