/*
 * Runs each browser tab in its own sub process and talks to it over two named pipes. CreateTab
 * starts WebBrowser.SubProcess.exe, waits until it connects both pipes, records the process and
 * wraps the pipes and process in a multi-process host. When a sub process exits, Process_Exited
 * drops it from the list and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Windows.Controls;
using PanaceaLib;
using PanaceaLib.WebBrowser;
using PanaceaLib.WebBrowser.Integration;
using UserPlugins.WebBrowser.Controls;
using InternetExplorerMultiProcessBrowserHost = UserPlugins.WebBrowser.BrowserEngine.UserPlugins.WebBrowserCef.BrowserEngine.InternetExplorerMultiProcessBrowserHost;

namespace UserPlugins.WebBrowser.BrowserEngine
{
    public class InternetExplorerMultiProcessManager : IBrowserManager
    {
        public void ClearCookies()
        {
            ClearCacheHelper.ClearCache();

            DeleteSession.ClearSession();
        }

        private readonly List<Process> _processes = new List<Process>();

        public IBrowserHost CreateTab(string url = null)
        {
            // Both servers exist before the process starts so the child can connect to them;
            // MaxAllowedServerInstances lets each tab open its own pair under the same two names.
            var pipeIn = new NamedPipeServerStream("PanaceaWebBrowserSync", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances) {ReadMode = PipeTransmissionMode.Byte};
            var pipeOut = new NamedPipeServerStream("PanaceaWebBrowserAsync", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            pipeOut.ReadMode = PipeTransmissionMode.Byte;

            var process = new Process();
            var startInfo =
                new ProcessStartInfo(Host.GetPluginDirectory("WebBrowser") + "SubProcess\\WebBrowser.SubProcess.exe");
                
            process.StartInfo = startInfo;
            process.Start();
            process.WaitForInputIdle();

            // Blocks the caller until the sub process has connected to both pipes.
            pipeIn.WaitForConnection();
            pipeOut.WaitForConnection();

            // Exited runs on a pool thread, so the list is locked.
            lock (_processes)
                _processes.Add(process);
            // Without EnableRaisingEvents, Exited would not fire.
            process.EnableRaisingEvents = true;
            process.Exited += Process_Exited;

            var host = new InternetExplorerMultiProcessBrowserHost(pipeIn,pipeOut,process);
            // With no url the tab is returned without a navigation.
            if(url != null)
                host.Navigate(url);
            return host;
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            lock (_processes)
                _processes.Remove(sender as Process);
            (sender as Process).Dispose();
        }
    }
}
