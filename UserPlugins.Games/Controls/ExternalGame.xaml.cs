/*
 * Embeds a local program's main window in the host window and shows it as a page. When the page
 * loads, LaunchChildProcess starts the file named by the game's data URL and waits for it to go
 * idle. It then moves the program's main window under the WPF main window, strips its caption and
 * sizing border, and places it over this control. Every measure pass calls ResizeEmbeddedApp again
 * to keep the two aligned. A background thread waits for the program to exit, then on the UI
 * thread disposes it, clears _process and navigates back; if the file is missing, the page
 * navigates back at once.
 */
namespace UserPlugins.Games.Controls
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using UserPlugins.Games.Models;
    using PanaceaLib;
    using PanaceaLib.Controls;


    public partial class ExternalGame : PanaceaPage
    {
        /// <summary>
        /// When true, ResizeEmbeddedApp moves the embedded window down by TopBarHeight and shrinks
        /// it by both the top and bottom bar heights.
        /// </summary>
        private bool fullscreen;
        /// <summary>
        /// Set in LaunchChildProcess and cleared by Waiter on the UI thread; ResizeEmbeddedApp does
        /// nothing while it is null.
        /// </summary>
        Process _process;
        /// <summary>
        /// SetWindowPos flags that keep the current Z order and leave the window inactive.
        /// </summary>
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOACTIVATE = 0x0010;
        /// <summary>
        /// Index that GetWindowLong and SetWindowLong use to reach the window style bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bits for the title bar and the sizing border, both cleared after the program
        /// starts.
        /// </summary>
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_THICKFRAME = 0x00040000;
        private const string patran = "patran";

        [DllImport("user32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr HWNDChild, IntPtr HWNDNewParent);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32")]
        private static extern bool SetWindowPos(IntPtr hWnd,
                                                IntPtr hWndInsertAfter,
                                                int X,
                                                int Y,
                                                int cx,
                                                int cy,
                                                int uFlags);
        public ExternalGame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Launch waits for Loaded so the control is already in layout when ResizeEmbeddedApp first
        /// reads ActualWidth and ActualHeight.
        /// </summary>
        public ExternalGame(Game game, bool fullscreen=false)
            : this()
        {
            this.fullscreen = fullscreen;

            this.Loaded += (s, e) =>
            {
                LaunchChildProcess(game.DataUrl.Url);
            };
            

            

        }

        /// <summary>
        /// The url is a local file path, and its folder becomes the working directory:
        /// C:\Games\a.exe gives C:\Games. The last backslash is used, or else the last slash. A
        /// path with neither keeps the default working directory.
        /// </summary>
        private void LaunchChildProcess(String url)
        {
            if(System.IO.File.Exists(url))
            {
                this._process = new Process();
                this._process.StartInfo.FileName = url;
                this._process.StartInfo.UseShellExecute = false;
                this._process.StartInfo.CreateNoWindow = true;
                if (url.Contains("\\"))
                {
                    this._process.StartInfo.WorkingDirectory = url.Substring(0, url.LastIndexOf("\\"));
                }
                else if (url.Contains("/"))
                {
                    this._process.StartInfo.WorkingDirectory = url.Substring(0, url.LastIndexOf("/"));
                }

                this._process.Start();
                // Blocks the UI thread until the program is idle, so its main window normally
                // exists before MainWindowHandle is read.
                this._process.WaitForInputIdle();

                WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
                // Once the main window is the parent, the coordinates later passed to SetWindowPos
                // are measured from that window.
                SetParent(this._process.MainWindowHandle, helper.Handle);

                int style = GetWindowLong(this._process.MainWindowHandle, GWL_STYLE);

                style = style & ~WS_CAPTION & ~WS_THICKFRAME; // removes the caption and resizing handle
                SetWindowLong(this._process.MainWindowHandle, GWL_STYLE, style);
                this.ResizeEmbeddedApp();

                // WaitForExit blocks, so Waiter runs on its own thread and the UI stays
                // responsive.
                var waiter = new Thread(Waiter);
                waiter.Start();
            }
            else
            {
                // Missing file: return to the previous page instead of showing an empty one.
                PanaceaLib.Host.GoBack();
            }
        }

        /// <summary>
        /// Dispose, the null assignment and GoBack go through Dispatcher.Invoke, so _process is
        /// cleared on the same thread where ResizeEmbeddedApp and the Unloaded handler read it.
        /// </summary>
        private void Waiter()
        {
            this._process.WaitForExit();
            
            this.Dispatcher.Invoke(() =>
                {
                    this._process.Dispose();
                    this._process = null;
                    Host.GoBack();
                });
            
        }


        /// <summary>
        /// Sizes and positions the embedded process window to fit this control.
        /// </summary>
        private void ResizeEmbeddedApp()
        {
            if (this._process == null)
                return;

            // Example: with ActualHeight 800, TopBarHeight 60 and BottomBarHeight 40 in
            // fullscreen, height becomes 700 and top 60. Left is this control's X offset within
            // the main window.
            int height = (int)this.ActualHeight;
            int top = 0;
            int left = Convert.ToInt32(this.TranslatePoint(new Point(0, 0), Application.Current.MainWindow).X);
            if (fullscreen)
            {
                height -= Convert.ToInt32(((GridLength)this.FindResource("TopBarHeight")).Value) + Convert.ToInt32(((GridLength)this.FindResource("BottomBarHeight")).Value);
                top = Convert.ToInt32(((GridLength)this.FindResource("TopBarHeight")).Value);
            }

            SetWindowPos(this._process.MainWindowHandle, IntPtr.Zero,
                       left, top,
                       (int)this.ActualWidth,
                       height,
                       SWP_NOZORDER | SWP_NOACTIVATE);
        }


        // Track size (DesiredSize) changes on layout pass (of parent user control)
        protected override Size MeasureOverride(Size availableSize)
        {
            // Repositioning on every measure pass keeps the embedded window matched to this
            // control's size and place.
            Size size = base.MeasureOverride(availableSize);
            this.ResizeEmbeddedApp();
            return size;
        }

        /// <summary>
        /// Kills the program if it still runs when the page leaves; Waiter's WaitForExit then
        /// returns and finishes cleanup.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if(_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
        }
    }
}
