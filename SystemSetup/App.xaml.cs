/*
 * Runs at startup and picks one of two paths. Without the /automatic argument it shows the Menu
 * window. With it, a machine named IMAGE only gets the rename dialog. Any other machine without
 * internet first imports the saved Wi-Fi profiles from the wifi folder with netsh. It then shows
 * the Networks dialog again and again until a ping succeeds, and finally launches the updater. Any
 * exception during this also launches the updater, and the app always ends with an explicit
 * Shutdown.
 */
using PanaceaLib;
using PanaceaSupportSystem.Windows;
using ServiceStack.Text;
using SystemSetup.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SystemSetup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public static string Serialize<T>(T obj) => JsonSerializer.SerializeToString(obj);

        public static T Deserialize<T>(string json) => JsonSerializer.DeserializeFromString<T>(json);

        private async void App_OnStartup(object sender, StartupEventArgs args)
        {
            // Without this, the default close-on-last-window mode would end the app when the first
            // dialog closes, before the Wi-Fi loop or the updater launch could run.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try
            {
                await OnLoaded(args);
            }
            catch
            {
                // Any failure along the automatic or menu path, such as netsh not starting, falls
                // back to launching the updater.
                StartUpdater();
            }

            Shutdown();
        }

        private async Task OnLoaded(StartupEventArgs args)
        {
            if (args.Args.Contains("/automatic"))
            {
                if (Environment.MachineName.Equals("IMAGE"))
                {
                    var changeComputerName = new ChangeComputerName();
                    ShowKeyboard();
                    changeComputerName.ShowDialog();
                    HideKeyboard();
                    // The updater is skipped on this path; the rename dialog itself may restart
                    // the machine.
                    return;
                }

                // Set only when showing the Networks dialog throws, so the loop below can end
                // without internet access.
                bool toBreak = false;

                if (!await NetworkOperations.InternetAccess())
                {
                    var path = Path.Combine(Common.Path(), "wifi");
                    if (Directory.Exists(path))
                    {
                        foreach (var file in Directory.GetFiles(path))
                        {
                            // Each file here was written by the Networks window after a successful
                            // connection, and is imported one at a time, waiting for netsh to
                            // exit.
                            ProcessStartInfo processStartInfo = new ProcessStartInfo("netsh", $"wlan add profile filename=\"{file}\"");
                            processStartInfo.CreateNoWindow = true;
                            processStartInfo.UseShellExecute = false;
                            using (Process process = Process.Start(processStartInfo))
                            {
                                process.WaitForExit();
                            }
                        }

                        // Pauses 6 seconds before the loop below checks access again, so a newly
                        // added profile has a chance to connect.
                        await Task.Delay(6000);
                    }
                }

                while (!await NetworkOperations.InternetAccess() && !toBreak)
                {
                    try
                    {
                        var networks = new Networks();
                        ShowKeyboard();
                        networks.ShowDialog();
                        HideKeyboard();
                        await Task.Delay(6000);
                    }
                    catch
                    {
                        toBreak = true;
                    }
                }

                // Reached whether or not internet access was obtained.
                StartUpdater();
            }
            else
            {
                new Menu().ShowDialog();
            }

            Shutdown();
        }

        private void StartUpdater()
        {
            // Combining with ..\..\ resolves the updater executable two directory levels above
            // Common.Path().
            Process.Start(Path.Combine(Path.GetDirectoryName(Path.Combine(Common.Path(), @"..\..\")), "TELVERIX.Updater.exe"));
        }

        /// <summary>
        /// Stops the on-screen keyboard started by ShowKeyboard, and every running touch keyboard
        /// (TabTip) process.
        /// </summary>
        private static void HideKeyboard()
        {
            var osks = Process.GetProcessesByName("osk.exe").FirstOrDefault();
            if (osks != null) osks.Kill();
            osks = Process.GetProcessesByName("osk").FirstOrDefault();
            if (osks != null) osks.Kill();

            foreach (var tabTip in Process.GetProcessesByName("TabTip"))
                tabTip.Kill();
        }

        private static void ShowKeyboard()
        {
            if (!Debugger.IsAttached)
            {
                // From a 32-bit process on 64-bit Windows, sysnative reaches the real System32
                // folder; otherwise osk.exe is resolved through the normal search path.
                if (File.Exists(@"c:\WINDOWS\sysnative\osk.exe"))
                    Process.Start(@"c:\WINDOWS\sysnative\osk.exe");
                else
                    Process.Start("osk.exe");
            }
        }
    }
}
