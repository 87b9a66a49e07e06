using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using PanaceaLib;
using PanaceaLib.WebBrowser.Integration;
using Timer = System.Windows.Forms.Timer;

namespace UserPlugins.WebBrowser.BrowserEngine.UserPlugins.WebBrowserCef.BrowserEngine
{
    /// <summary>
    /// Hosts the main window of a separate browser process as a child of this WPF element. The "in"
    /// pipe carries events from that process, plus this host's answers to Navigating. The "out"
    /// pipe carries commands and property queries, and replies to the queries are read
    /// synchronously.
    /// </summary>
    public class InternetExplorerMultiProcessBrowserHost : System.Windows.Interop.HwndHost, IBrowserHost, IDisposable
    {
        private NamedPipeServerStream _streamIn;
        private NamedPipeServerStream _streamOut;
        private readonly StreamWriter _writerIn;
        private readonly StreamReader _readerIn;
        private readonly StreamWriter _writerOut;
        private readonly StreamReader _readerOut;

        public Process Process { get; private set; }

        public InternetExplorerMultiProcessBrowserHost(NamedPipeServerStream streamIn, NamedPipeServerStream streamOut, Process process)
        {
            // Placeholder values shown until the first events arrive from the browser process.
            Title = "New Tab";
            Url = "about:blank";
            Loaded += BrowserTab_Loaded;

            Process = process;

            this._streamIn = streamIn;
            this._streamOut = streamOut;
            // AutoFlush sends each WriteLine at once. Without it, a message could stay buffered
            // while the other side waits for it.
            _writerIn = new StreamWriter(_streamIn) {AutoFlush = true};
            _readerIn = new StreamReader(_streamIn);
            _writerOut = new StreamWriter(_streamOut) { AutoFlush = true };
            _readerOut = new StreamReader(_streamOut);
            Margin = new System.Windows.Thickness(0);

            // The event loop runs on a pool thread until the in pipe disconnects or a message
            // deserializes to null. An exception skips only the message that caused it.
            Task.Run(async () =>
            {
                while (_streamIn.IsConnected)
                {
                    try
                    {
                        var message = await ReadIn();
                        if (message == null) return;
                        Console.WriteLine(message.Method);
                        switch (message.Method)
                        {
                            case "ProgressChanged":
                                // An empty argument list is replaced with a single 0.
                                if (!message.Args.Any())
                                {
                                    message.Args = new object[] {0};
                                }
                                BeginInvoke(() => OnProgressChanged(Convert.ToInt32(message.Args[0])));
                                break;
                            case "UrlChanged":
                                // Raises with the host's current Url; any arguments in the message
                                // are not used.
                                BeginInvoke(() => OnUrlChanged(Url));
                                break;
                            // Handled on the reader thread, not the dispatcher, so Navigating
                            // handlers run off the UI thread. The reply has to be written after
                            // the handlers run, because it carries their Cancel decision.
                            case "Navigating":
                                var args = new NavigatingEventArgsEx()
                                {
                                    Url = message.Args[0].ToString()
                                };
                                Console.WriteLine("Navigating");
                                // The answer is written even when a handler throws, since the
                                // browser process waits for it.
                                try
                                {
                                    OnNavigating(args);
                                }
                                finally
                                {
                                    _writerIn.WriteLine(Utils.Serialize(new Message()
                                    {
                                        Args = new object[]
                                        {
                                            args.Cancel
                                        }
                                    }));
                                }
                                // A cancelled navigation leaves Url and IsNavigating unchanged.
                                if (!args.Cancel)
                                {
                                    BeginInvoke(() =>
                                    {
                                        IsNavigating = true;
                                        Url = args.Url;
                                        OnUrlChanged(Url);
                                    });
                                }
                                break;
                            case "Navigated":
                                // OnNavigated makes blocking round trips on the out pipe, so the
                                // UI thread waits for those replies.
                                BeginInvoke(() => OnNavigated(message.Args[0].ToString()));
                                break;
                            case "DocumentCompleted":
                                BeginInvoke(() => OnDocumentCompleted(message.Args[0].ToString()));
                                break;
                            case "TitleChanged":
                                BeginInvoke(() => OnTitleChanged(message.Args[0].ToString()));
                                break;
                            case "NewWindow":
                                BeginInvoke(() => OnNewWindow(message.Args[0].ToString()));
                                break;
                            case "GotFocus":
                                BeginInvoke(() => OnGotFocus(message.Args[0].ToString()));
                                break;
                            case "LostFocus":
                                BeginInvoke(OnLostFocus);
                                break;
                            case "Fullscreen":
                                // Args[0] must be a bool. A failed cast is swallowed by the
                                // BeginInvoke wrapper, and no event is raised.
                                BeginInvoke(() => FullscreenChanged?.Invoke(this, (bool)message.Args[0]));
                                break;
                        }
                    }
                    catch
                    {
                        // Term trap, ignore this message
                    }
                }
            });
        }

        private void Invoke(Action act) 
        {
            // Runs synchronously on the UI thread at Background priority.
            Dispatcher.Invoke(act.Invoke, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Queues the action at Background priority and swallows its exceptions, so one bad message
        /// cannot break the dispatcher. Actions at the same priority run in the order they were
        /// queued.
        /// </summary>
        private void BeginInvoke(Action act)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                try
                {
                    act.Invoke();
                }
                catch{
                    // Term trap
                }; }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void WriteIn(Message msg)
        {
            // Unlike WriteOut, write failures propagate to the caller.
            _writerIn.WriteLine(Utils.Serialize(msg));
        }

        private async Task<Message> ReadIn()
        {
            // ReadLineAsync yields null once the stream has ended.
            var line = await _readerIn.ReadLineAsync();
            return Utils.Deserialize<Message>(line);
        }

        private void WriteOut(Message msg)
        {
            // A failed write is swallowed, and the caller still goes on to read a reply.
            try
            {
                _writerOut.WriteLine(Utils.Serialize(msg));
            }
            catch
            {
                // Term trap
            }
        }
        /// <summary>
        /// Blocks the calling thread until a line arrives or the pipe closes. A closed pipe or any
        /// exception returns null.
        /// </summary>
        private Message ReadOut()
        {
            try
            {
                var result = _readerOut.ReadLine();

                while (result == null && _streamOut.IsConnected)
                {
                    result = _readerOut.ReadLine();
                }
                return Utils.Deserialize<Message>(result);
            }
            catch
            {
                // Term trap
                return null;
            }
        }

        private void BrowserTab_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
       
        public bool CanGoBack
        {
            get { return (bool)GetValue(CanGoBackProperty); }
            set { SetValue(CanGoBackProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanGoBack.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty CanGoBackProperty =
            System.Windows.DependencyProperty.Register("CanGoBack", typeof(bool), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(false));

        public bool CanGoForward
        {
            get { return (bool)GetValue(CanGoForwardProperty); }
            set { SetValue(CanGoForwardProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanGoForward.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty CanGoForwardProperty =
            System.Windows.DependencyProperty.Register("CanGoForward", typeof(bool), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(false));

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Url.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty UrlProperty =
            System.Windows.DependencyProperty.Register("Url", typeof(string), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty TitleProperty =
            System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(null));

        public System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get { return (System.Windows.Media.Imaging.BitmapImage)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Thumbnail.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty ThumbnailProperty =
            System.Windows.DependencyProperty.Register("Thumbnail", typeof(BitmapImage), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(null));

        public bool IsNavigating
        {
            get { return (bool)GetValue(IsNavigatingProperty); }
            set { SetValue(IsNavigatingProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsNavigating.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty IsNavigatingProperty =
            System.Windows.DependencyProperty.Register("IsNavigating", typeof(bool), typeof(InternetExplorerMultiProcessBrowserHost), new System.Windows.PropertyMetadata(false));
        public event EventHandler<int> ProgressChanged;
        public event EventHandler<string> UrlChanged;
        public event EventHandler<NavigatingEventArgsEx> Navigating;
        public event EventHandler<string> Navigated;
        public event EventHandler<string> DocumentCompleted;
        public event EventHandler<string> TitleChanged;
        public event EventHandler<string> NewWindow;
        public event EventHandler<string> ElementFocus;
        public event EventHandler ElementLostFocus;
        public event EventHandler<bool> FullscreenChanged;

        #region public methods

        protected void OnProgressChanged(int p)
        { ProgressChanged?.Invoke(this, p); }

        protected void OnTitleChanged(string p)
        {
            Title = p;
            TitleChanged?.Invoke(this, p);
        }

        protected void OnGotFocus(string p)
        { ElementFocus?.Invoke(this, p); }

        protected void OnLostFocus()
        { ElementLostFocus?.Invoke(this, new EventArgs()); }

        protected void OnNewWindow(string p)
        { NewWindow?.Invoke(this, p); }

        protected void OnUrlChanged(string p)
        { UrlChanged?.Invoke(this, p); }
        protected void OnNavigating(NavigatingEventArgsEx p)
        { Navigating?.Invoke(this, p); }

        protected void OnNavigated(string p)
        {

            // Two sequential request/reply exchanges. Each blocks until the browser process
            // answers.
            CanGoBack = GetProperty<bool>("CanGoBack");
            CanGoForward = GetProperty<bool>("CanGoForward");
            Url = p;
            OnUrlChanged(Url);
            IsNavigating = false;
            Navigated?.Invoke(this, p);
        }
        protected void OnDocumentCompleted(string p)
        { DocumentCompleted?.Invoke(this, p); }

        /// <summary>
        /// Request/reply over the out pipe, with Id carrying the browser process id. Args[0] of the
        /// reply must convert to T through Convert.ChangeType. If ReadOut returns null, the
        /// dereference throws; when called from OnNavigated, the BeginInvoke wrapper catches it.
        /// </summary>
        protected T GetProperty<T>(string name)
        {
            WriteOut(new Message()
            {
                Id = Process.Id, 
                Property = name
            });
            Console.WriteLine("wroteprop");
            var result = ReadOut();
            Console.WriteLine("readprop");

            return (T)Convert.ChangeType(result.Args[0], typeof(T));
        }

        /// <summary>
        /// Fire and forget: no reply is read.
        /// </summary>
        protected void ExecuteFunc(string name, params object[] args)
        {
            WriteOut(new Message()
            {
                Id = Process.Id,
                Method = name,
                Args = args
            });
        }
        #endregion

        #region IBrowserHost

        public bool IsBusy => false;
        
        public bool IsFullscreen { get; set; }

        public void GoBack(int times = 1)
        {
            ExecuteFunc("GoBack", times);
        }

        public void GoForward()
        {
            ExecuteFunc("GoForward");
        }

        public void Navigate(string url)
        {
            ExecuteFunc("Navigate", url);
        }

        /// <summary>
        /// Navigates to the url first, then repeats the navigation two seconds later with the post
        /// data. postdata must not be null; it is only read after the delay. Content-Length is the
        /// character count, e.g. "a=1&amp;b=2" gives 7.
        /// </summary>
        public async void Navigate(string url, string postdata)
        {
            ExecuteFunc("Navigate", url);
            await Task.Delay(2000);
            ExecuteFunc("Navigate",url,"", postdata, "Content-Type: application/x-www-form-urlencoded\r\nContent-Length: "+postdata.Length);
        }

        protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The interface form always goes back exactly one step.
        /// </summary>
        void IBrowserHost.GoBack()
        {
            GoBack(1);
        }

        void IBrowserHost.GoForward()
        {
            GoForward();
        }
        /// <summary>
        /// Special hWndInsertAfter values for SetWindowPos.
        /// </summary>
        public static class HWND
        {
            public static IntPtr
                NoTopMost = new IntPtr(-2),//HWND_NOTOPMOST =-2
                TopMost = new IntPtr(-1),//HWND_TOPMOST = -1
                Top = new IntPtr(0),//HWND_TOP = 0
                Bottom = new IntPtr(1);//HWND_BOTTOM = 1
        }

        /// <summary>
        /// DRAWFRAME/FRAMECHANGED and NOOWNERZORDER/NOREPOSITION are aliases that share a value.
        /// </summary>
        public static class SWP
        {
            public static readonly int
            NOSIZE = 0x0001,
            NOMOVE = 0x0002,
            NOZORDER = 0x0004,
            NOREDRAW = 0x0008,
            NOACTIVATE = 0x0010,
            DRAWFRAME = 0x0020,
            FRAMECHANGED = 0x0020,
            SHOWWINDOW = 0x0040,
            HIDEWINDOW = 0x0080,
            NOCOPYBITS = 0x0100,
            NOOWNERZORDER = 0x0200,
            NOREPOSITION = 0x0200,
            NOSENDCHANGING = 0x0400,
            DEFERERASE = 0x2000,
            ASYNCWINDOWPOS = 0x4000;
        }

        [Flags()]
        private enum SetWindowPosFlags : uint
        {
            /// <summary>If the calling thread and the thread that owns the window are attached to different input queues, the system posts the request to the thread that owns the window. This prevents the calling thread from blocking its execution while other threads process the request.</summary>
            /// <remarks>SWP_ASYNCWINDOWPOS</remarks>
            AsynchronousWindowPosition = 0x4000,
            /// <summary>Prevents generation of the WM_SYNCPAINT message.</summary>
            /// <remarks>SWP_DEFERERASE</remarks>
            DeferErase = 0x2000,
            /// <summary>Draws a frame (defined in the window's class description) around the window.</summary>
            /// <remarks>SWP_DRAWFRAME</remarks>
            DrawFrame = 0x0020,
            /// <summary>Applies new frame styles set using the SetWindowLong function. Sends a WM_NCCALCSIZE message to the window, even if the window's size is not being changed. If this flag is not specified, WM_NCCALCSIZE is sent only when the window's size is being changed.</summary>
            /// <remarks>SWP_FRAMECHANGED</remarks>
            FrameChanged = 0x0020,
            /// <summary>Hides the window.</summary>
            /// <remarks>SWP_HIDEWINDOW</remarks>
            HideWindow = 0x0080,
            /// <summary>Does not activate the window. If this flag is not set, the window is activated and moved to the top of either the topmost or non-topmost group (depending on the setting of the hWndInsertAfter parameter).</summary>
            /// <remarks>SWP_NOACTIVATE</remarks>
            DoNotActivate = 0x0010,
            /// <summary>Discards the entire contents of the client area. If this flag is not specified, the valid contents of the client area are saved and copied back into the client area after the window is sized or positioned.</summary>
            /// <remarks>SWP_NOCOPYBITS</remarks>
            DoNotCopyBits = 0x0100,
            /// <summary>Retains the current position (ignores X and Y parameters).</summary>
            /// <remarks>SWP_NOMOVE</remarks>
            IgnoreMove = 0x0002,
            /// <summary>Does not change the owner window's position in the Z order.</summary>
            /// <remarks>SWP_NOOWNERZORDER</remarks>
            DoNotChangeOwnerZOrder = 0x0200,
            /// <summary>Does not redraw changes. If this flag is set, no repainting of any kind occurs. This applies to the client area, the nonclient area (including the title bar and scroll bars), and any part of the parent window uncovered as a result of the window being moved. When this flag is set, the application must explicitly invalidate or redraw any parts of the window and parent window that need redrawing.</summary>
            /// <remarks>SWP_NOREDRAW</remarks>
            DoNotRedraw = 0x0008,
            /// <summary>Same as the SWP_NOOWNERZORDER flag.</summary>
            /// <remarks>SWP_NOREPOSITION</remarks>
            DoNotReposition = 0x0200,
            /// <summary>Prevents the window from receiving the WM_WINDOWPOSCHANGING message.</summary>
            /// <remarks>SWP_NOSENDCHANGING</remarks>
            DoNotSendChangingEvent = 0x0400,
            /// <summary>Retains the current size (ignores the cx and cy parameters).</summary>
            /// <remarks>SWP_NOSIZE</remarks>
            IgnoreResize = 0x0001,
            /// <summary>Retains the current Z order (ignores the hWndInsertAfter parameter).</summary>
            /// <remarks>SWP_NOZORDER</remarks>
            IgnoreZOrder = 0x0004,
            /// <summary>Displays the window.</summary>
            /// <remarks>SWP_SHOWWINDOW</remarks>
            ShowWindow = 0x0040,
        }

        /// <summary>
        /// Index of the window style for Get/SetWindowLong.
        /// </summary>
        const int GWL_STYLE = (-16);
        const UInt32 WS_CHILD = 0x40000000;
        const UInt32 WS_POPUP = 0x80000000;
        [DllImport("User32", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true, EntryPoint = "SetParent")]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);
        [DllImport("user32.dll")]
        private static extern Int32 SetWindowLong(IntPtr hWnd, int nIndex, UInt32 dwNewLong);
        [DllImport("user32.dll", SetLastError = true)]
        static extern UInt32 GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("User32")]
        static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        [DllImport("User32")]
        static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, bool fAttach);

        /// <summary>
        /// Left empty, so the embedded window is not destroyed here; it belongs to the browser
        /// process.
        /// </summary>
        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
        }
        /// <summary>
        /// Blocks the UI thread until the browser process has a main window. Refresh is needed
        /// because Process caches MainWindowHandle. If the process exits first, a zero handle is
        /// returned.
        /// </summary>
        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            Process.WaitForInputIdle();

            while (! Process.HasExited && Process.MainWindowHandle == IntPtr.Zero)
            {
                Process.Refresh();
                System.Threading.Thread.Sleep(1);
            }

            if (Process.HasExited)
            {
                return new System.Runtime.InteropServices.HandleRef(this, IntPtr.Zero);
            }
            // Swaps the popup style for the child style before reparenting, e.g. 0x80CF0000
            // becomes 0x40CF0000.
            var style = GetWindowLong(Process.MainWindowHandle, GWL_STYLE);
            style &= ~WS_POPUP;
            style |= WS_CHILD;

            SetWindowLong(Process.MainWindowHandle, GWL_STYLE, style);
            SetParent(Process.MainWindowHandle, hwndParent.Handle);

            return new System.Runtime.InteropServices.HandleRef(this, Process.MainWindowHandle);
        }

        private readonly object _lock = new object();

        /// <summary>
        /// Must run on the UI thread, because it sets a dependency property. Any failure is
        /// swallowed and the previous thumbnail is kept.
        /// </summary>
        public void CreateThumbnail()
        {
            try
            {
                using (var bitmap = ControlSnapshot.Snapshot(Handle, 800, 600))
                {
                    // Not disposed here, because the BitmapImage keeps it as StreamSource. It is
                    // disposed when a newer thumbnail replaces it.
                    var ms = new MemoryStream();
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    Thumbnail?.StreamSource?.Dispose();
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = ms;
                    bitmapImage.EndInit();
                    // Freezing makes the image usable from other threads.
                    bitmapImage.Freeze();
                    this.Thumbnail = bitmapImage;
                }
            }
            catch
            {
                //Term trap
            }
        }
        /// <summary>
        /// Closing the pipes ends the event loop. The browser process itself is not stopped here.
        /// </summary>
        public void Dispose()
        {
            _streamIn.Close();
            _streamIn.Dispose();
            _streamOut.Close();
            _streamOut.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
