/*
 * Console probe of the hardware layer. It sets the terminal from the first argument and prints
 * what HardwareControl reports: the board, supported devices, GPIO pins, hardware lines, network
 * adapters, audio jack state and card reader serials. It then subscribes to the button, handset
 * and audio jack events and keeps the process alive for the watch time so those events can print.
 */
using System;
using System.Threading;
using Melvorix.Hardware;
using Melvorix.Hardware.Properties;

namespace MelvorixHardwareExample
{
    // Usage: MelvorixHardwareExample.exe [terminal] [seconds to watch the events, 30 by default]
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The terminal is set before any HardwareControl member is read. Enum.Parse throws for
            // a name that is not a Terminals member, and its match is case sensitive.
            if (args.Length > 0)
                Settings.Default.CurrentTerminal = (Terminals)Enum.Parse(typeof(Terminals), args[0]);
            // A second argument that is not a number makes int.Parse throw; an argument of 10
            // gives a watch of 10 000 ms.
            var seconds = args.Length > 1 ? int.Parse(args[1]) : 30;

            Console.WriteLine("Terminal: {0}, board: {1}", Settings.Default.CurrentTerminal, HardwareControl.SelectedBoard);
            Console.WriteLine("Analog phone: {0}, magstripe: {1}, barcode: {2}, capacitive buttons: {3}, LCD max: {4}",
                HardwareControl.AnalogPhoneSupported(), HardwareControl.MagstripeReaderSupported(),
                HardwareControl.BarcodeScannerSupported(), HardwareControl.CapacativeButtonsSupported, HardwareControl.LcdMaxBrightness);
            Console.WriteLine("GPIO:");
            foreach (var pin in HardwareControl.GetGPIOInfo())
                Console.WriteLine("  port {0} bit {1} {2}{3}{4}", pin.port, pin.bit, pin.id, pin.enabled ? "" : " disabled", pin.canSwitch ? "" : " fixed");
            Console.WriteLine("Hardware:");
            HardwareControl.HardwareInfo.ForEach(line => Console.WriteLine("  " + line));
            // NetworkAdapters can be null, so an empty list takes its place and the loop does
            // nothing.
            foreach (var adapter in HardwareControl.NetworkAdapters ?? new System.Collections.Generic.List<WmiHardwareInfo.NetworkAdapters>())
                Console.WriteLine("Adapter {0} {1}", adapter.Name, adapter.MacAddress);
            Console.WriteLine("Handset: {0}, headphone: {1}, microphone: {2}",
                HardwareControl.HandsetHookState, HardwareControl.HeadphoneAttached, HardwareControl.ExternalMicrophoneAttached);
            var reader = HardwareControl.CardReader;
            if (reader != null)
            {
                foreach (var name in reader.ListCardReaders())
                {
                    // GetSerial is called only after ConnectToCard succeeds, while
                    // DisconnectFromCard runs for every listed reader, whether or not it
                    // connected.
                    var serial = reader.ConnectToCard(name) ? reader.GetSerial() : null;
                    Console.WriteLine("Card reader {0}: {1}", name, serial ?? "no card");
                    reader.DisconnectFromCard();
                }
            }

            HardwareControl.HardwareButtonPressed += (s, e) => Console.WriteLine("HardwareButtonPressed: " + string.Join(", ", e.Buttons));
            HardwareControl.HandsetHookStateChanged += (s, e) => Console.WriteLine("HandsetHookStateChanged: " + e.CurrentState);
            HardwareControl.AudioJackSense += (s, e) => Console.WriteLine("AudioJackSense: headphone {0}, microphone {1}",
                HardwareControl.HeadphoneAttached, HardwareControl.ExternalMicrophoneAttached);
            // Main only sleeps here, and events print as they arrive in that time. The program
            // ends after seconds * 1000 ms, which is 30 000 ms by default.
            Thread.Sleep(seconds * 1000);
        }
    }
}
