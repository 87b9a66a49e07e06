#if NET
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Melvorix.Hardware;
using Xunit;

namespace Tests
{
    /// <summary>The ATOM board's serial devices (scanner on COM3, magstripe on COM6) and the analog phone's port, over socat pty pairs.</summary>
    public class SerialDeviceTests : IDisposable
    {
        private readonly List<Process> _lines = new List<Process>();

        public SerialDeviceTests()
        {
            Devices.SetPorts("224 80\n");
            foreach (var name in new[] { "COM3", "COM6", "COM5" })
                _lines.Add(Devices.Line(name));
        }

        public void Dispose() => _lines.ForEach(p => p.Kill());

        private static byte[] ReadPeer(FileStream peer, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
                read += peer.Read(buffer, read, count - read);
            return buffer;
        }

        [Fact]
        public void SerialDevicesWriteTheirCommandsAndReceiveTheirData()
        {
            var messages = new List<string>();
            var scanner = HardwareControl.BarcodeScanner;
            scanner.DataReceived += (s, e) => { lock (messages) messages.Add(e.Data); };
            using (var peer = new FileStream("COM3.peer", FileMode.Open, FileAccess.ReadWrite))
            {
                scanner.Trigger();
                scanner.TransmitSettings();
                scanner.SoundGoodReadBeep();
                Assert.Equal("1B 51 0D 1B 5A 0D 1B 5A 33 0D 1B 42 0D", Convert.ToHexString(ReadPeer(peer, 13)).Aggregate("", (a, c) => a.Length % 3 == 2 ? a + " " + c : a + c));
                peer.Write(Encoding.ASCII.GetBytes("0123456789\r"));
                peer.Flush();
                Assert.True(Devices.WaitFor(() => { lock (messages) return messages.Contains("0123456789"); }));

                // The SE4400 path waits on RTS/CTS, which a pty does not carry: only its own messages show here.
                scanner.ScannerModel = ScannerModels.MotorolaSE4400;
                scanner.SoundGoodReadBeep();
                Assert.Contains("Currently selected scanner: MotorolaSE4400", messages);
                Assert.Contains("No internal beeper on Motorola SE4400.", messages);
            }

            var swipes = new List<string>();
            var magstripe = HardwareControl.MagStripeReader;
            magstripe.DataReceived += (s, e) => { lock (swipes) swipes.Add(e.Data); };
            magstripe.ReaderPort.Open();
            using (var peer = new FileStream("COM6.peer", FileMode.Open, FileAccess.ReadWrite))
            {
                magstripe.QueryReaderID();
                Assert.Equal(new byte[] { 0x02, 0x44, 0x0D }, ReadPeer(peer, 3));
                peer.Write(Encoding.ASCII.GetBytes("%B1234^DOE/J?\r\n;1234=99?\r"));
                peer.Flush();
                Assert.True(Devices.WaitFor(() => { lock (swipes) return swipes.Count == 2; }));
                Assert.Equal(new[] { "%B1234^DOE/J?", ";1234=99?" }, swipes);
            }
            magstripe.ReaderPort.Close();

            var phone = HardwareControl.AnalogPhone;
            phone.PhonePort.PortName = "COM5";
            phone.PhonePort.Open();
            using (var peer = new FileStream("COM5.peer", FileMode.Open, FileAccess.ReadWrite))
            {
                phone.StartDigitDialling('5');
                phone.StopDigitDialling();
                phone.StartDigitDialling('#');
                Assert.Equal(new byte[] { 0x0B, 0x21, 0x01 }, ReadPeer(peer, 3));
                Assert.Throws<InvalidOperationException>(() => phone.StartDigitDialling('A'));
            }
            phone.Flash(10);
            Assert.Equal(HandsetStates.OffHook, HardwareControl.PstnHookState);
            phone.PhonePort.Close();
        }
    }
}
#endif
