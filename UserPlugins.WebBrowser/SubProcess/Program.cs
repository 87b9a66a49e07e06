/*
 * The UI thread sends the browser's events through Send, while a background thread reads commands
 * and marshals them onto the form. Queries get a reply carrying the query's Id; commands get none.
 * When the host closes the command pipe, the loop ends, the form closes and Application.Run
 * returns.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using PanaceaLib;
using Message = UserPlugins.WebBrowser.BrowserEngine.UserPlugins.WebBrowserCef.BrowserEngine.Message;

namespace UserPlugins.WebBrowser.SubProcess
{
    /// <summary>
    /// One browser tab in its own process. It connects to the host's two pipes: on
    /// PanaceaWebBrowserSync it sends the browser's events (and waits for the answer to Navigating),
    /// on PanaceaWebBrowserAsync it runs the host's commands and answers its property queries.
    /// </summary>
    internal static class Program
    {
        private static WebBrowserForm _form;
        private static StreamWriter _eventWriter;
        private static StreamReader _eventReader;
        private static StreamWriter _commandWriter;
        private static StreamReader _commandReader;

        [STAThread]
        private static void Main()
        {
            // Connect waits until the host has created each pipe, so the host has to be listening
            // on both.
            var events = new NamedPipeClientStream(".", "PanaceaWebBrowserSync", PipeDirection.InOut);
            var commands = new NamedPipeClientStream(".", "PanaceaWebBrowserAsync", PipeDirection.InOut);
            events.Connect();
            commands.Connect();
            _eventWriter = new StreamWriter(events) { AutoFlush = true };
            _eventReader = new StreamReader(events);
            _commandWriter = new StreamWriter(commands) { AutoFlush = true };
            _commandReader = new StreamReader(commands);

            _form = new WebBrowserForm();
            // The command thread starts only once the form has loaded, so Invoke and BeginInvoke
            // have a window handle to target; IsBackground keeps it from holding the process open.
            _form.Load += (s, e) => new Thread(RunCommands) { IsBackground = true }.Start();
            Application.Run(_form);
        }

        /// <summary>
        /// Sends an event; for Navigating it returns the host's answer, whether to cancel.
        /// </summary>
        internal static bool Send(string method, params object[] args)
        {
            // The lock stops writes from different callers from interleaving, and keeps a
            // Navigating request and the reply read after it together.
            lock (_eventWriter)
            {
                _eventWriter.WriteLine(Utils.Serialize(new Message { Id = System.Diagnostics.Process.GetCurrentProcess().Id, Method = method, Args = args }));
                if (method != "Navigating")
                    return false;
                var answer = Utils.Deserialize<Message>(_eventReader.ReadLine());
                // Only a reply whose first argument is the boolean true cancels; an empty reply or
                // one without a boolean lets the navigation go on.
                return answer?.Args != null && answer.Args.Length > 0 && answer.Args[0] is bool cancel && cancel;
            }
        }

        private static void RunCommands()
        {
            string line;
            // ReadLine returns null once the host closes the pipe, which ends the loop.
            while ((line = _commandReader.ReadLine()) != null)
            {
                var message = Utils.Deserialize<Message>(line);
                if (message == null)
                    continue;
                // A Property marks a query: Invoke runs the getter on the UI thread and waits, and
                // the value goes back with the query's Id.
                if (message.Property != null)
                {
                    var value = _form.Invoke(new Func<object>(() => _form.GetProperty(message.Property)));
                    _commandWriter.WriteLine(Utils.Serialize(new Message { Id = message.Id, Args = new[] { value } }));
                }
                else if (message.Method != null)
                {
                    // Commands are queued on the UI thread without waiting; missing Args become an
                    // empty array so Run can test Length.
                    _form.BeginInvoke(new Action(() => _form.Run(message.Method, message.Args ?? new object[0])));
                }
            }
            _form.BeginInvoke(new Action(_form.Close));
        }
    }

    internal class WebBrowserForm : Form
    {
        private readonly System.Windows.Forms.WebBrowser _browser = new System.Windows.Forms.WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };

        public WebBrowserForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            Controls.Add(_browser);
            // The UI thread waits inside Send for the host's answer before the navigation goes on
            // or is cancelled.
            _browser.Navigating += (s, e) => e.Cancel = Program.Send("Navigating", e.Url.ToString());
            // Frames navigate and complete too: only the top document is the page.
            _browser.Navigated += (s, e) =>
            {
                if (e.Url != _browser.Url)
                    return;
                Program.Send("Navigated", e.Url.ToString());
                Program.Send("UrlChanged", e.Url.ToString());
            };
            _browser.DocumentCompleted += (s, e) =>
            {
                if (e.Url != _browser.Url)
                    return;
                Program.Send("DocumentCompleted", e.Url.ToString());
                // Focus handlers are attached to each completed top document; only INPUT and
                // TEXTAREA report GotFocus, while any focus loss reports LostFocus.
                _browser.Document.Focusing += (o, a) =>
                {
                    var element = _browser.Document.ActiveElement;
                    if (element != null && (element.TagName == "INPUT" || element.TagName == "TEXTAREA"))
                        Program.Send("GotFocus", element.TagName);
                };
                _browser.Document.LosingFocus += (o, a) => Program.Send("LostFocus");
            };
            _browser.DocumentTitleChanged += (s, e) => Program.Send("TitleChanged", _browser.DocumentTitle);
            // Progress goes out as a percentage, and as 0 while the maximum is not positive: 512
            // of 1024 gives 50.
            _browser.ProgressChanged += (s, e) => Program.Send("ProgressChanged", e.MaximumProgress > 0 ? (int)(100 * e.CurrentProgress / e.MaximumProgress) : 0);
            // A new window stays in this tab's host: the host decides where the link opens.
            _browser.NewWindow += (s, e) =>
            {
                e.Cancel = true;
                Program.Send("NewWindow", _browser.StatusText);
            };
        }

        /// <summary>
        /// Only CanGoBack and CanGoForward are known; any other name yields null, which is sent
        /// back as the reply's value.
        /// </summary>
        public object GetProperty(string name)
        {
            switch (name)
            {
                case "CanGoBack": return _browser.CanGoBack;
                case "CanGoForward": return _browser.CanGoForward;
                default: return null;
            }
        }

        public void Run(string method, object[] args)
        {
            switch (method)
            {
                case "Navigate":
                    // Four or more arguments use the full overload: URL, target frame name, a post
                    // body string sent as UTF-8 bytes, and extra headers.
                    if (args.Length >= 4)
                        _browser.Navigate((string)args[0], (string)args[1], System.Text.Encoding.UTF8.GetBytes((string)args[2]), (string)args[3]);
                    else
                        _browser.Navigate((string)args[0]);
                    break;
                case "GoBack":
                    // The optional first argument counts the steps, 1 by default, and the loop
                    // stops at the start of history: 3 with one page behind goes back once.
                    for (var i = args.Length > 0 ? Convert.ToInt32(args[0]) : 1; i > 0 && _browser.CanGoBack; i--)
                        _browser.GoBack();
                    break;
                case "GoForward":
                    _browser.GoForward();
                    break;
            }
        }
    }
}
