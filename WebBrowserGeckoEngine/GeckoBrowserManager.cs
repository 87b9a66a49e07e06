/*
 * Sets up the Gecko engine once per process and serves it to the host as browser tabs. The static
 * constructor creates the profile folder, starts XPCOM, writes preferences, hooks certificate
 * checks and starts a local PDF server on port 8182. Each instance then clears cookies, caches and
 * history, and handles downloads and logouts. PDF downloads are saved to one fixed temp file under
 * pdfjs/tmp, polled until done and opened in the pdf.js viewer through that local server. Logout
 * deletes the files in that temp folder, and the certificate handler fills the shared
 * UntrustedDomains list.
 */
using System.Windows.Controls;
using Gecko;
using Gecko.Events;
using Gecko.Cache;
using Gecko.Net;
using System.Windows;
using PanaceaLib;
using System.IO;
using PanaceaLib.WebBrowser.Integration;
using System.Collections.Generic;
using System;
using System.Windows.Forms.Integration;
using System.Threading.Tasks;
using UserPlugins.WebBrowserGeckoEngine;
using PanaceaLib.Multilinguality;
using System.Windows.Interop;

namespace WebBrowserGeckoEngine
{
    public class GeckoBrowserManager : IBrowserManager
    {
        /// <summary>
        /// Only one download is tracked per manager: starting a new one cancels the previous one,
        /// and the polling loop reads state and progress from this field.
        /// </summary>
        private nsIDownload download;

        /// <summary>
        /// Runs once, before the first instance is built, so XPCOM is already up when the instance
        /// constructor calls ClearCookies.
        /// </summary>
        static GeckoBrowserManager()
        {
            InitializeGecko();
        }

        public GeckoBrowserManager()
        {
            ClearCookies();
            // Each manager adds its own handler to these events, so every live manager reacts to
            // the same download or logout.
            LauncherDialog.Download += LauncherDialog_Download;
            Host.UserLoggedOut += Host_UserLoggedOut;
        }

        private void Host_UserLoggedOut(object sender, User e)
        {
            //Clean temporary downloads
            string tmpFolder = Path.Combine(Host.GetPluginDirectory("WebBrowserGeckoEngine"), "pdfjs", "tmp");
            // A missing folder means no PDF was saved yet, so there is nothing to delete.
            if (!Directory.Exists(tmpFolder)) return;
            foreach (string file in Directory.GetFiles(tmpFolder))
            {
                // A failed delete is ignored so the remaining files are still tried.
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// Filled by the certificate handler with no duplicate check, so a host that fails more
        /// than once appears more than once.
        /// </summary>
        public static List<string> UntrustedDomains { get; private set; }

        public IBrowserHost CreateTab(string url = null)
        {
            return new GeckoBrowserHost(url);
        }
        /// <summary>
        /// Held for the whole process; its port must match the viewer URL in
        /// LauncherDialog_Download.
        /// </summary>
        private static PdfHTTPServer _pdfServer;

        private static void InitializeGecko()
        {
            UntrustedDomains = new List<string>();

            // Utils.Path() is joined by plain concatenation, so it must end with a separator:
            // "C:\app\" gives "C:\app\telverix-plugins\WebBrowserGeckoEngine\UserData".
            string profileDirectory = Utils.Path() + "telverix-plugins\\" + Path.Combine("WebBrowserGeckoEngine", "UserData");
            if (!Directory.Exists(profileDirectory)) { Directory.CreateDirectory(profileDirectory); }
            Xpcom.ProfileDirectory = profileDirectory;
            // XPCOM must be running before any preference or service below is touched, which is
            // why initialization comes first.
            Xpcom.Initialize(Utils.Path() + "telverix-plugins\\" + Path.Combine("WebBrowserGeckoEngine", "xulrunner"));

            // Set useragent
            string userAgent = "Mozilla/5.0 (Windows NT 6.1; rv:46.0) Gecko/20100101 Firefox/46.0";
            // Default-branch values are overridden by any User-branch value of the same name,
            // which is how Gecko preferences resolve.
            GeckoPreferences.Default["general.useragent.override"] = userAgent;

            // Full screen
            GeckoPreferences.Default["extensions.blocklist.enabled"] = false;
            GeckoPreferences.Default["full-screen-api.approval-required"] = false;
            GeckoPreferences.Default["full-screen-api.allow-trusted-requests-only"] = false;
            GeckoPreferences.Default["full-screen-api.ignore-widgets"] = true;
            GeckoPreferences.Default["full-screen-api.enabled"] = true;
            GeckoPreferences.Default["browser.fullscreen.autohide"] = true;
            GeckoPreferences.Default["full-screen-api.content-only"] = false;
            GeckoPreferences.Default["full-screen-api.pointer-lock.enabled"] = true;

            // Filebrowse
            GeckoPreferences.Default["ui.allow_platform_file_picker"] = false;
            GeckoPreferences.Default["filepicker.xul"] = false;
            GeckoPreferences.Default["dom.fileHandle.enabled"] = false;

            // Other
            GeckoPreferences.Default["toolkit.telemetry.archive.enabled"] = false;
            GeckoPreferences.Default["toolkit.telemetry.enabled"] = false;
            GeckoPreferences.Default["toolkit.telemetry.unified"] = false;
            GeckoPreferences.Default["browser.xul.error_pages.enabled"] = true;

            // User
            GeckoPreferences.User["security.enable_ssl2"] = true;
            GeckoPreferences.User["security.default_personal_cert"] = "Ask Never";
            GeckoPreferences.User["security.warn_entering_weak"] = false;
            GeckoPreferences.User["security.warn_viewing_mixed"] = false;
            GeckoPreferences.User["dom.disable_open_during_load"] = true;
            GeckoPreferences.User["dom.popup_maximum"] = 0;
            GeckoPreferences.User["geo.enabled"] = false;
            GeckoPreferences.User["browser.safebrowsing.enabled"] = false;
            GeckoPreferences.User["browser.safebrowsing.malware.enabled"] = false;
            GeckoPreferences.User["network.http.pipelining"] = true;
            GeckoPreferences.User["network.http.proxy.pipelining"] = true;
            GeckoPreferences.User["security.dialog_enable_delay"] = 0;

            // Downloads
            GeckoPreferences.User["browser.display.show_image_placeholders"] = false;
            // Value is in seconds, so a page script may run 30 seconds before Gecko offers to stop
            // it.
            GeckoPreferences.User["dom.max_script_run_time"] = 30;
            GeckoPreferences.User["network.protocol-handler.external.mailto"] = false;
            // Turning off the default and each listed scheme keeps such links from being passed to
            // outside applications.
            GeckoPreferences.User["network.protocol-handler.external-default"] = false;
            GeckoPreferences.User["network.protocol-handler.external.afp"] = false;
            GeckoPreferences.User["network.protocol-handler.external.data"] = false;
            GeckoPreferences.User["network.protocol-handler.external.disk"] = false;
            GeckoPreferences.User["network.protocol-handler.external.disks"] = false;
            GeckoPreferences.User["network.protocol-handler.external.hcp"] = false;
            GeckoPreferences.User["network.protocol-handler.external.ile"] = false;
            GeckoPreferences.User["network.protocol-handler.external.le"] = false;
            GeckoPreferences.User["network.protocol-handler.external.moz-icon"] = false;
            GeckoPreferences.User["network.protocol-handler.external.ms-help"] = false;
            GeckoPreferences.User["network.protocol-handler.external.ms-windows-store"] = false;
            GeckoPreferences.User["network.protocol-handler.external.news"] = false;
            GeckoPreferences.User["network.protocol-handler.external.nntp"] = false;
            GeckoPreferences.User["network.protocol-handler.external.ps"] = false;
            GeckoPreferences.User["network.protocol-handler.external.shell"] = false;
            GeckoPreferences.User["network.protocol-handler.external.snews"] = false;
            GeckoPreferences.User["network.protocol-handler.external.tps"] = false;
            GeckoPreferences.User["network.protocol-handler.external.ttp"] = false;
            GeckoPreferences.User["network.protocol-handler.external.vbscript"] = false;
            GeckoPreferences.User["network.protocol-handler.external.vnd.ms.radio"] = false;

            // Pdf
            GeckoPreferences.User["plugin.disable_full_page_plugin_for_types"] = "application/pdf";

            CertOverrideService.GetService().ValidityOverride += CertOverrideService_ValidityOverride;

            _pdfServer = new PdfHTTPServer(System.IO.Path.Combine(Host.GetPluginDirectory("WebBrowserGeckoEngine"), "pdfjs"), 8182);

            // The IsInitialized check keeps Shutdown from running when XPCOM never started.
            Application.Current.Exit += ((sender, args) =>
            {
                if (Xpcom.IsInitialized)
                {
                    Xpcom.Shutdown();
                }
            });
        }

        /// <summary>
        /// Public, so the host can call it again at any time; it relies on XPCOM being started by
        /// the static constructor.
        /// </summary>
        public void ClearCookies()
        {
            // Clear the cookies
            var cookieManager = Xpcom.QueryInterface<nsICookieManager>(
                    Xpcom.GetService<nsICookieManager>("@mozilla.org/cookiemanager;1")
                );
            cookieManager.RemoveAll();
            // clear image cache
            ImageCache.ClearCache(true);
            // Called once with true and once with false so both variants of the image cache are
            // cleared.
            ImageCache.ClearCache(false);

            //Clear History
            var history = Xpcom.QueryInterface<nsIBrowserHistory>(
                    Xpcom.GetService<nsIBrowserHistory>("@mozilla.org/browser/nav-history-service;1")
                );
            history.RemoveAllPages();

        }

        private static void CertOverrideService_ValidityOverride(object sender, CertOverrideEventArgs e)
        {
            if (CertOverrideService.GetService().HasMatchingOverride(new Uri("https://" + e.Host + ":" + e.Port),
                e.Certificate))
            {
                return;
            }

            // The certificate is not overridden, so Gecko refuses the page; the domain is listed.
            UntrustedDomains.Add(e.Host);
        }


        /// <summary>
        /// Very rudimentary download implementation
        /// </summary>
        private async void LauncherDialog_Download(object sender, LauncherDialogEvent e)
        {
            // The whole download, including the polling, runs inside DoWhileBusy and is awaited to
            // its end.
            await Host.Window.DoWhileBusy(async () =>
            {
                try
                {
                    nsACString mimeType = new nsACString();
                    e.Mime.GetMIMETypeAttribute(mimeType);
                    // Any type other than application/pdf is refused with a toast and nothing is
                    // saved.
                    if (mimeType.ToString() != @"application/pdf")
                    {
                        Host.ThemeManager.Toast(new Translator("WebBrowserCef").Translate("File downloads are not allowed."), 5000);
                        return;
                    }
                    System.Console.WriteLine(mimeType);
                    var sourceUri = IOService.CreateNsIUri(e.Url);

                    string tmpFolder = Path.Combine(Host.GetPluginDirectory("WebBrowserGeckoEngine"), "pdfjs", "tmp");
                    if (!Directory.Exists(tmpFolder))
                    {
                        Directory.CreateDirectory(tmpFolder);
                    }


                    // The name is fixed, so each PDF replaces the last; the old file is deleted
                    // first so the new save starts from nothing.
                    string savePath = Path.Combine(Host.GetPluginDirectory("WebBrowserGeckoEngine"), "pdfjs", "tmp") + "/tmpbrowser.pdf";
                    System.Console.WriteLine(savePath);
                    if(File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }
                    var destinationUri = IOService.CreateNsIUri(new Uri(savePath).AbsoluteUri);

                    var fileName = new nsAString(Path.GetFileName(savePath));
                    var persist = Xpcom.CreateInstance<nsIWebBrowserPersist>("@mozilla.org/embedding/browser/nsWebBrowserPersist;1");
                    var downloadManager = Xpcom.CreateInstance<nsIDownloadManager>("@mozilla.org/download-manager;1");
                    // Both downloads would write the same file, so the earlier one is cancelled
                    // before a new one is added.
                    if (download != null)
                    {
                        download.Cancel();
                        download = null;
                    }
                    // The persist object is passed as the cancelable part of the download record.
                    download = downloadManager.AddDownload(0, sourceUri, destinationUri, fileName, e.Mime, 0, null, persist as nsICancelable, false);

                    if (download != null)
                    {
                        persist.SetPersistFlagsAttribute(0x4022);
                        // The download record listens to the persist's progress, so its state and
                        // percentage follow the actual save.
                        persist.SetProgressListenerAttribute(download);
                        persist.SaveURI(sourceUri, null, null, null, null, destinationUri as nsISupports, null);
                    }
                    // Written inside the dispatcher callback and read by the loop condition
                    // through the shared closure.
                    bool cancelled = false;
                    Host.ThemeManager.Toast(new Translator("WebBrowserCef").Translate("Download started"), 5000);
                    // Polls every 250 ms off the UI thread, while the reads of the Gecko download
                    // object happen on the dispatcher thread through Invoke.
                    await Task.Run(async () =>
                    {
                        int progress = 0;
                        while (progress < 100 && !cancelled)
                        {
                            await Task.Delay(250);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                var state = download.GetStateAttribute();
                                // States 0, 5 and 7 keep the loop going, 1 ends it as finished,
                                // and any other value logs it and ends it as cancelled.
                                switch(state)
                                {
                                    case 0:
                                    case 5:
                                    case 7:
                                        break;
                                    case 1:
                                        // Finished, also when the server gave no length and the percentage stays -1.
                                        progress = 100;
                                        return;
                                    default:
                                        Host.Logger.Error(this, "download cancelled" + state);
                                        cancelled = true;
                                        return;
                                }
                                

                                // The loop also stops once this reaches 100, even before state 1
                                // is seen.
                                progress = download.GetPercentCompleteAttribute();
                            });
                        }
                    });
                    // A cancelled download shows no viewer and no finish toast.
                    if (!cancelled)
                    {
                        await Task.Delay(250);
                        // Opens in the page that started the download; the file path
                        // /tmp/tmpbrowser.pdf matches the file saved under pdfjs/tmp inside the
                        // folder given to the server on port 8182.
                        e.WebNavigation.LoadURI(@"http://localhost:8182/web/viewer.html?file=http://localhost:8182/tmp/tmpbrowser.pdf", 0, null, null, null);
                        Host.ThemeManager.Toast(new Translator("WebBrowserCef").Translate("Download finished"), 5000);
                    }
                }
                catch(Exception error)
                {
                    // Any failure inside the download is only logged by its message, and the user
                    // gets no toast.
                    Host.Logger.Error(this, error.Message);
                }
            });
        }

    }
}
