// Stand-in for Geckofx, a renderer: a browser control that keeps its history and raises the
// navigation events without drawing pages, the XPCOM services the engine calls, and a download
// that saves a URL to a file. Navigating to a .pdf address raises LauncherDialog.Download.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Gecko.Events;

namespace Gecko
{
    public interface nsISupports
    {
    }

    public interface nsIURI : nsISupports
    {
        string Spec { get; }
    }

    public interface nsICancelable : nsISupports
    {
        void Cancel();
    }

    public interface nsIWebProgressListener : nsISupports
    {
    }

    public interface nsICookieManager : nsISupports
    {
        void RemoveAll();
    }

    public interface nsIBrowserHistory : nsISupports
    {
        void RemoveAllPages();
    }

    public interface nsIMIMEInfo : nsISupports
    {
        void GetMIMETypeAttribute(nsACString type);
    }

    public interface nsIWebNavigation : nsISupports
    {
        void LoadURI(string uri, uint flags, nsIURI referrer, nsISupports postData, nsISupports headers);
    }

    public interface nsIDownload : nsICancelable, nsIWebProgressListener
    {
        short GetStateAttribute();
        int GetPercentCompleteAttribute();
    }

    public interface nsIDownloadManager : nsISupports
    {
        nsIDownload AddDownload(short type, nsIURI source, nsIURI target, nsAString name, nsIMIMEInfo mime, long startTime, nsISupports tempFile, nsICancelable cancelable, bool isPrivate);
    }

    public interface nsIWebBrowserPersist : nsICancelable
    {
        void SetPersistFlagsAttribute(uint flags);
        void SetProgressListenerAttribute(nsIWebProgressListener listener);
        void SaveURI(nsIURI source, nsISupports cacheKey, nsIURI referrer, nsISupports postData, string headers, nsISupports target, nsISupports context);
    }

    public class nsACString
    {
        internal string Value = "";

        public override string ToString() => Value;
    }

    public class nsAString
    {
        private readonly string _value;

        public nsAString(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public static class IOService
    {
        private class Uri : nsIURI
        {
            public string Spec { get; set; }
        }

        public static nsIURI CreateNsIUri(string spec) => new Uri { Spec = spec };
    }

    /// <summary>Preferences by name.</summary>
    public class GeckoPreferences
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static GeckoPreferences Default { get; } = new GeckoPreferences();

        public static GeckoPreferences User { get; } = new GeckoPreferences();

        public object this[string name]
        {
            get { return _values.TryGetValue(name, out var value) ? value : null; }
            set { _values[name] = value; }
        }
    }

    public static class Xpcom
    {
        public static string ProfileDirectory { get; set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only sets IsInitialized in this stub, unlike Geckofx, which loads the Gecko engine from
        /// binDirectory and starts XPCOM; Shutdown likewise only clears the flag.
        /// </summary>
        public static void Initialize(string binDirectory) => IsInitialized = true;

        public static void Shutdown() => IsInitialized = false;

        public static T QueryInterface<T>(object instance) => (T)instance;

        public static T GetService<T>(string contractId) => CreateInstance<T>(contractId);

        public static T CreateInstance<T>(string contractId)
        {
            switch (contractId)
            {
                case "@mozilla.org/cookiemanager;1": return (T)(object)new CookieManager();
                case "@mozilla.org/browser/nav-history-service;1": return (T)(object)new BrowserHistory();
                case "@mozilla.org/embedding/browser/nsWebBrowserPersist;1": return (T)(object)new WebBrowserPersist();
                case "@mozilla.org/download-manager;1": return (T)(object)new DownloadManager();
            }
            throw new ArgumentException("No such component: " + contractId);
        }

        private class CookieManager : nsICookieManager
        {
            /// <summary>
            /// Empty in this stub, unlike Gecko, where RemoveAll deletes every stored cookie.
            /// </summary>
            public void RemoveAll()
            {
            }
        }

        private class BrowserHistory : nsIBrowserHistory
        {
            /// <summary>
            /// Empty in this stub, unlike Gecko, where RemoveAllPages clears the browsing history.
            /// </summary>
            public void RemoveAllPages()
            {
            }
        }

        private class DownloadManager : nsIDownloadManager
        {
            /// <summary>
            /// Ignores every argument but cancelable in this stub, unlike Gecko's download manager,
            /// which records the download's source, target, name and MIME type.
            /// </summary>
            public nsIDownload AddDownload(short type, nsIURI source, nsIURI target, nsAString name, nsIMIMEInfo mime, long startTime, nsISupports tempFile, nsICancelable cancelable, bool isPrivate)
                => new Download(cancelable);
        }

        /// <summary>States: 0 downloading, 1 finished, 2 failed, 4 cancelled.</summary>
        internal class Download : nsIDownload
        {
            private readonly nsICancelable _persist;

            public Download(nsICancelable persist)
            {
                _persist = persist;
            }

            internal short State;
            internal int Percent;

            public void Cancel()
            {
                _persist?.Cancel();
                State = 4;
            }

            public short GetStateAttribute() => State;

            public int GetPercentCompleteAttribute() => Percent;
        }

        private class WebBrowserPersist : nsIWebBrowserPersist
        {
            private readonly WebClient _client = new WebClient();
            private Download _listener;

            public void SetPersistFlagsAttribute(uint flags)
            {
            }

            public void SetProgressListenerAttribute(nsIWebProgressListener listener) => _listener = listener as Download;

            /// <summary>
            /// Downloads with WebClient and ignores the referrer, post data and headers, which
            /// Gecko's saveURI sends with its request.
            /// </summary>
            public void SaveURI(nsIURI source, nsISupports cacheKey, nsIURI referrer, nsISupports postData, string headers, nsISupports target, nsISupports context)
            {
                _client.DownloadProgressChanged += (s, e) => { if (_listener != null) _listener.Percent = e.ProgressPercentage; };
                _client.DownloadFileCompleted += (s, e) =>
                {
                    if (_listener == null)
                        return;
                    _listener.State = e.Cancelled ? (short)4 : e.Error != null ? (short)2 : (short)1;
                    _listener.Percent = e.Error == null && !e.Cancelled ? 100 : _listener.Percent;
                };
                _client.DownloadFileAsync(new System.Uri(source.Spec), new System.Uri(((nsIURI)target).Spec).LocalPath);
            }

            public void Cancel() => _client.CancelAsync();
        }
    }

    /// <summary>Asks the embedding application what to do with content the browser does not show.</summary>
    public static class LauncherDialog
    {
        public static event EventHandler<LauncherDialogEvent> Download;

        internal static void RaiseDownload(LauncherDialogEvent e) => Download?.Invoke(null, e);
    }

    /// <summary>The browser control: navigation and history, without drawing.</summary>
    public class GeckoWebBrowser : Control, nsIWebNavigation
    {
        private readonly List<Uri> _history = new List<Uri>();
        private int _index = -1;

        public event EventHandler<GeckoNavigatingEventArgs> Navigating;
        public event EventHandler<GeckoNavigatedEventArgs> Navigated;
        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;
        /// <summary>A page asks for a new window; this renderer runs no page scripts, so none does.</summary>
        public event EventHandler<GeckoCreateWindowEventArgs> CreateWindow;

        public Uri Url => _index >= 0 ? _history[_index] : null;

        /// <summary>
        /// Gives the URL in this stub, unlike Geckofx, which gives the loaded page's title.
        /// </summary>
        public string DocumentTitle => Url?.ToString();

        public bool CanGoBack => _index > 0;

        public bool CanGoForward => _index < _history.Count - 1;

        /// <summary>
        /// Loads nothing and raises Navigated and DocumentCompleted at once, unlike Geckofx, which
        /// loads asynchronously; .pdf paths go to LauncherDialog.Download here, while Gecko decides
        /// by the served content type.
        /// </summary>
        public void Navigate(string url)
        {
            var uri = new Uri(url);
            var navigating = new GeckoNavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            if (uri.AbsolutePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                LauncherDialog.RaiseDownload(new LauncherDialogEvent(url, "application/pdf", this));
                return;
            }
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(uri);
            _index++;
            Show();
        }

        public void GoBack()
        {
            if (!CanGoBack)
                return;
            _index--;
            Show();
        }

        public void GoForward()
        {
            if (!CanGoForward)
                return;
            _index++;
            Show();
        }

        public void LoadURI(string uri, uint flags, nsIURI referrer, nsISupports postData, nsISupports headers) => Navigate(uri);

        private void Show()
        {
            Navigated?.Invoke(this, new GeckoNavigatedEventArgs(Url));
            DocumentCompleted?.Invoke(this, new GeckoDocumentCompletedEventArgs(Url));
        }
    }
}

namespace Gecko.Events
{
    public class GeckoNavigatingEventArgs : EventArgs
    {
        public GeckoNavigatingEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
        public bool Cancel { get; set; }
    }

    public class GeckoNavigatedEventArgs : EventArgs
    {
        public GeckoNavigatedEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
    }

    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
        public GeckoDocumentCompletedEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
    }

    public class GeckoCreateWindowEventArgs : EventArgs
    {
        public GeckoCreateWindowEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
        public bool Cancel { get; set; }
    }

    public class LauncherDialogEvent : EventArgs
    {
        private class MimeInfo : nsIMIMEInfo
        {
            public string Type;
            public void GetMIMETypeAttribute(nsACString type) => type.Value = Type;
        }

        public LauncherDialogEvent(string url, string mime, nsIWebNavigation navigation)
        {
            Url = url;
            Mime = new MimeInfo { Type = mime };
            WebNavigation = navigation;
        }

        public string Url { get; }
        public nsIMIMEInfo Mime { get; }
        public nsIWebNavigation WebNavigation { get; }
    }
}

namespace Gecko.Cache
{
    public static class ImageCache
    {
        /// <summary>
        /// Empty in this stub, unlike Geckofx, which clears Gecko's image cache.
        /// </summary>
        public static void ClearCache(bool chrome)
        {
        }
    }
}

namespace Gecko.Net
{
    public class CertOverrideEventArgs : EventArgs
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public object Certificate { get; set; }
    }

    /// <summary>Decides about certificates that fail validation; this renderer checks none.</summary>
    public class CertOverrideService
    {
        private static readonly CertOverrideService Service = new CertOverrideService();

        public event EventHandler<CertOverrideEventArgs> ValidityOverride;

        public static CertOverrideService GetService() => Service;

        /// <summary>
        /// Always false in this stub, unlike Gecko, which reports whether an override is stored.
        /// </summary>
        public bool HasMatchingOverride(Uri uri, object certificate) => false;
    }
}
