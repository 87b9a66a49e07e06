using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The device stand-ins' files, in the test output folder, which is made the current directory.</summary>
    internal static class Devices
    {
        static Devices()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Environment.SetEnvironmentVariable("DEVICE_STANDINS_DIR", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Writes a device file at once, so a poll never reads half of it.</summary>
        public static void Write(string file, string text)
        {
            File.WriteAllText(file + ".test", text);
            Assert.True(WaitFor(() =>
            {
                try
                {
                    if (File.Exists(file))
                        File.Replace(file + ".test", file, null);
                    else
                        File.Move(file + ".test", file);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }));
        }

        public static string Read(string file) => File.ReadAllText(file);

        /// <summary>
        /// Sets ports of the WinIo stand-in ("port value" lines, in hex) through the stand-in itself, so
        /// the board's own writes, which run in this process too, never overwrite them.
        /// </summary>
        public static void SetPorts(string lines)
        {
            foreach (var line in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(' ');
                Melvorix.Hardware.WinIoWrapper.SetPortVal(Convert.ToInt16(parts[0], 16), Convert.ToInt32(parts[1], 16), 1);
            }
        }

        /// <summary>The byte of one port of the WinIo stand-in.</summary>
        public static int Port(int port)
        {
            var value = 0;
            Melvorix.Hardware.WinIoWrapper.GetPortVal((short)port, ref value, 1);
            return value;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>A socat pty pair linked as name and name.peer in the current directory.</summary>
        public static Process Line(string name)
        {
            File.Delete(name);
            File.Delete(name + ".peer");
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={name} pty,raw,echo=0,link={name}.peer") { UseShellExecute = false });
            Assert.True(WaitFor(() => File.Exists(name) && File.Exists(name + ".peer")));
            return socat;
        }
    }
}
