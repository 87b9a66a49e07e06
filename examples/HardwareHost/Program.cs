/*
 * Loads the class named in the arguments from the Hardware.* and RfidReaders.* DLLs beside the
 * executable and prints its events. A manager is initialised with the model and driven from stdin;
 * a reader is started and then only waits. Both stop the device on quit or end of input.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PanaceaLib.Hardware;
using PanaceaLib.Hardware.Rfid;

namespace HardwareHost
{
    // The host's part for hardware managers and RFID readers.
    // Usage: HardwareHost hardware <Class> <model>   (Melvorix_, Dranovan, Onyx)
    //        HardwareHost rfid <Class>               (Serial, Rfideas, Castles)
    // Commands on stdin: led on|off, backlight on|off, simulate on|off, quit.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: HardwareHost hardware <Class> <model> | rfid <Class>");
                return 1;
            }
            // The class is matched by exact Name among all exported types of those assemblies;
            // First throws if none matches.
            var type = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .Where(f => Path.GetFileName(f).StartsWith("Hardware.") || Path.GetFileName(f).StartsWith("RfidReaders."))
                .SelectMany(f => Assembly.LoadFrom(f).GetExportedTypes())
                .First(t => t.Name == args[1]);
            Action stop;
            // Any first argument other than rfid selects hardware mode.
            if (args[0] == "rfid")
            {
                var reader = (RfidReaderBase)Activator.CreateInstance(type);
                reader.CardConnected += (s, id) => Console.WriteLine("CardConnected " + id);
                reader.CardDisconnected += (s, id) => Console.WriteLine("CardDisconnected " + id);
                reader.Start();
                stop = reader.Stop;
            }
            else
            {
                var manager = (IHardwareManager)Activator.CreateInstance(type);
                manager.HandsetStateChanged += (s, state) => Console.WriteLine("HandsetStateChanged " + state);
                manager.LcdButtonChange += (s, state) => Console.WriteLine("LcdButtonChange " + state);
                manager.PowerButtonChange += (s, state) => Console.WriteLine("PowerButtonChange " + state);
                // A missing model is passed as an empty string; Wait blocks until Init finishes.
                manager.Init(args.Length > 2 ? args[2] : "").Wait();
                Console.WriteLine("Initialized " + type.Name);
                stop = manager.Stop;
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    var words = line.Split(' ');
                    // Only a second word of on gives On: "led", "led off" and "led foo" all give
                    // Off.
                    var status = words.Length > 1 && words[1] == "on" ? HardwareStatus.On : HardwareStatus.Off;
                    switch (words[0])
                    {
                        case "led": manager.LedState = status; break;
                        case "backlight": manager.SetLcdBacklight(status); break;
                        case "simulate": manager.SimulateHandsetState(status); break;
                    }
                    // The state line is printed after every input line, unknown commands included.
                    Console.WriteLine("LedState {0}, HandsetState {1}", manager.LedState, manager.HandsetState);
                }
                stop();
                return 0;
            }
            Console.WriteLine("Started " + type.Name);
            // The reader reports through its events until quit or end of input.
            while (Console.ReadLine() is string command && command != "quit")
            {
            }
            stop();
            return 0;
        }
    }
}
