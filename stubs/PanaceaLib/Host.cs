// Stand-in for the host application's facade: pages shown in one main window under a Back button,
// plug-ins by name, handlers registered and raised by name, a plain sign-in by user id, and the
// purchase check, which answers unpaid.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PanaceaLib.Controls;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Interfaces;

namespace PanaceaLib
{
    public class User
    {
        public string ID { get; set; }
    }

    public static class Host
    {
        private static readonly Dictionary<string, List<Action<object, Dictionary<string, object>>>> Handlers = new Dictionary<string, List<Action<object, Dictionary<string, object>>>>();
        private static readonly Stack<object> History = new Stack<object>();
        private static HostWindow _window;

        public static Dictionary<string, IPlugin> LoadedIPlugins { get; } = new Dictionary<string, IPlugin>();

        public static User User { get; private set; } = new User();

        public static event EventHandler<User> UserLoggedIn;

        public static event EventHandler<User> UserLoggedOut;

        public static ServerCommunicator HospitalServer { get; set; } = ServerCommunicator.FromSettings();

        public static ThemeManager ThemeManager { get; } = new ThemeManager();

        public static MediaPlayer MediaPlayer { get; } = new MediaPlayer();

        public static WebSocketCommunicator WebSocketCommunicator { get; } = new WebSocketCommunicator();

        /// <summary>The main window, in which every page is shown.</summary>
        public static HostWindow Window => _window ?? (_window = new HostWindow());

        /// <summary>The page GoHome returns to.</summary>
        public static object HomePage { get; set; }

        /// <summary>Raised before GoBack leaves the current page; a handler may cancel it.</summary>
        public static event EventHandler<WebBrowser.Integration.BeforeNavigateEventArgs> Back;

        public static object CurrentPage => Window.Page.Content;

        public static Logger Logger { get; } = new Logger();

        /// <summary>The folder the plug-in's assembly was loaded from, ending with a separator.</summary>
        public static string GetPluginDirectory(string plugin)
        {
            IPlugin loaded;
            return LoadedIPlugins.TryGetValue(plugin, out loaded)
                ? System.IO.Path.GetDirectoryName(loaded.GetType().Assembly.Location) + System.IO.Path.DirectorySeparatorChar
                : Utils.Path();
        }

        public static void ShowPage(object page, bool addToHistory = true)
        {
            if (addToHistory && Window.Page.Content != null)
                History.Push(Window.Page.Content);
            Window.Page.Content = page;
        }

        public static void GoBack()
        {
            var args = new WebBrowser.Integration.BeforeNavigateEventArgs();
            Back?.Invoke(null, args);
            if (args.Cancel)
                return;
            if (History.Count > 0)
                Window.Page.Content = History.Pop();
            else
                GoHome();
        }

        public static void GoHome()
        {
            History.Clear();
            Window.Page.Content = HomePage;
        }

        /// <summary>Asks for a user id; a person who gives one is signed in and onLogin runs.</summary>
        public static void RequestLogin(string message, Action onLogin, Action onCancel = null)
        {
            var id = new TextBox();
            var ok = new Button { Content = "OK", IsDefault = true };
            var dialog = new Window
            {
                Title = "Sign in",
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new StackPanel { Children = { new TextBlock { Text = message }, new TextBlock { Text = "User id:" }, id, ok } }
            };
            ok.Click += (s, e) => dialog.DialogResult = true;
            if (dialog.ShowDialog() == true && id.Text != "")
            {
                User = new User { ID = id.Text };
                UserLoggedIn?.Invoke(null, User);
                onLogin?.Invoke();
            }
            else
            {
                onCancel?.Invoke();
            }
        }

        public static void Logout()
        {
            var user = User;
            User = new User();
            UserLoggedOut?.Invoke(null, user);
        }

        /// <summary>The purchase check: nothing is paid for here, so the call-back never runs.</summary>
        public static void ConsumeItem(string message, string plugin, ServerItem item, Action<Services.Service> onServed)
        {
            ThemeManager.Toast(message);
        }

        public static bool IsPluginFree(string plugin)
        {
            return false;
        }

        public static void RegisterHandler(string name, Action<object, Dictionary<string, object>> handler)
        {
            if (!Handlers.ContainsKey(name))
                Handlers[name] = new List<Action<object, Dictionary<string, object>>>();
            Handlers[name].Add(handler);
        }

        public static void RaiseEvent(string name, object sender, Dictionary<string, object> args)
        {
            if (Handlers.ContainsKey(name))
                foreach (var handler in Handlers[name].ToArray())
                    handler(sender, args);
        }
    }

    public class HostWindow : Window
    {
        /// <summary>Holds the current page, under a Back button that calls Host.GoBack.</summary>
        public ContentControl Page { get; } = new ContentControl();

        public HostWindow()
        {
            var back = new Button { Content = "Back" };
            back.Click += (s, e) => Host.GoBack();
            DockPanel.SetDock(back, Dock.Top);
            Content = new DockPanel { Children = { back, Page } };
        }

        public async Task DoWhileBusy(Func<Task> action)
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                await action();
            }
            finally
            {
                Cursor = null;
            }
        }
    }

    public class ThemeManager
    {
        public void Toast(string message, int milliseconds = 3000)
        {
            MessageBox.Show(message);
        }

        /// <summary>Shows the popup until it closes itself (IPopupResult) or the person closes it.</summary>
        public Task ShowPopup(object popup)
        {
            var done = new TaskCompletionSource<bool>();
            var window = new Window { Content = popup, SizeToContent = SizeToContent.WidthAndHeight, Owner = Host.Window };
            var result = popup as IPopupResult;
            if (result != null)
                result.Close += (s, e) => window.Close();
            window.Closed += (s, e) => done.TrySetResult(true);
            window.Show();
            return done.Task;
        }

        public void ShowKeyboard()
        {
            try
            {
                System.Diagnostics.Process.Start("osk.exe");
            }
            catch
            {
            }
        }

        public void HideKeyboard()
        {
            foreach (var keyboard in System.Diagnostics.Process.GetProcessesByName("osk"))
                keyboard.Kill();
        }
    }

    /// <summary>The host's media player: plays a stream for the plug-in that owns it.</summary>
    public class MediaPlayer
    {
        private readonly System.Windows.Media.MediaPlayer _player = new System.Windows.Media.MediaPlayer();

        public object CurrentOwner { get; private set; }

        public bool IsPlaying { get; private set; }

        public void Play(object owner, string url)
        {
            CurrentOwner = owner;
            _player.Open(new Uri(url));
            _player.Play();
            IsPlaying = true;
        }

        /// <summary>Shows what is playing.</summary>
        public void Notify()
        {
            Host.ThemeManager.Toast("Playing " + _player.Source);
        }
    }

    /// <summary>The host's socket to the terminal server: a plain stand-in that prints what is emitted.</summary>
    public class WebSocketCommunicator
    {
        public void Emit(string name, object data)
        {
            Console.WriteLine("emit {0}: {1}", name, data);
        }
    }
}
