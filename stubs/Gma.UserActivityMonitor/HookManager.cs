// Stand-in for the global keyboard hook: raises KeyDown for each key name (System.Windows.Forms.Keys,
// e.g. F23) that a person appends, one per line, to the device file keys.txt.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    public static class HookManager
    {
        private static KeyEventHandler _keyDown;
        private static Thread _watcher;
        private static readonly string FilePath = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_STANDINS_DIR") ?? Directory.GetCurrentDirectory(), "keys.txt");

        public static event KeyEventHandler KeyDown
        {
            add
            {
                _keyDown += value;
                if (_watcher == null)
                {
                    var seen = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Length : 0;
                    _watcher = new Thread(() => Watch(seen)) { IsBackground = true };
                    _watcher.Start();
                }
            }
            // Removing the last handler leaves the watcher thread running, unlike the library,
            // which removes its keyboard hook once no handlers remain.
            remove { _keyDown -= value; }
        }

        private static void Watch(int seen)
        {
            while (true)
            {
                Thread.Sleep(100);
                var lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0];
                for (; seen < lines.Length; seen++)
                {
                    Keys key;
                    if (Enum.TryParse(lines[seen].Trim(), out key))
                        _keyDown?.Invoke(null, new KeyEventArgs(key));
                }
                if (lines.Length < seen)
                    seen = lines.Length;
            }
        }
    }
}
