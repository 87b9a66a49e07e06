using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hardware;
using PanaceaLib.Hardware;
using PanaceaLib.Hardware.Rfid;
using RfidReaders;
using Xunit;

namespace Tests
{
    /// <summary>The hardware managers and RFID readers as the host drives them.</summary>
    public class HostPartsTests
    {
        private static List<string> Record(IHardwareManager manager)
        {
            var events = new List<string>();
            manager.HandsetStateChanged += (s, e) => { lock (events) events.Add("handset " + e); };
            manager.LcdButtonChange += (s, e) => { lock (events) events.Add("lcd " + e); };
            return events;
        }

        private static List<string> Record(RfidReaderBase reader)
        {
            var events = new List<string>();
            reader.CardConnected += (s, id) => { lock (events) events.Add("on " + id); };
            reader.CardDisconnected += (s, id) => { lock (events) events.Add("off " + id); };
            return events;
        }

        private static bool Saw(List<string> events, params string[] expected) =>
            Devices.WaitFor(() => { lock (events) return events.SequenceEqual(expected); });
#if NETFRAMEWORK
        /// <summary>Init by model, the hook, the audio routing and the LED (buzzer) of a Melvorix terminal.</summary>
        private static string MelvorixScenario(string model)
        {
            Devices.SetPorts("220 00\n224 80\n");
            var manager = new Melvorix_();
            var events = Record(manager);
            manager.Init(model).Wait();
            // The first poll's event can come before Init has subscribed to it; the phone answers it
            // (PSTN on hook) either way. Each later change of the hook is routed by writes to 0x220,
            // and the next input waits for them.
            var log = Melvorix.Hardware.HardwareControl.SelectedBoard + ": " + Devices.WaitFor(() => (Devices.Port(0x220) & 0x80) != 0);
            System.Threading.Thread.Sleep(400);
            lock (events)
                events.Clear();
            // Lifted: the speakers play, the VoIP handset is off and the PSTN line goes off hook.
            Devices.SetPorts("220 85\n224 00\n");
            log += " " + Saw(events, "handset On") + " " + Devices.WaitFor(() => Devices.Port(0x220) == 0x03);
            Devices.SetPorts("220 03\n224 80\n");
            log += " " + Saw(events, "handset On", "handset Off") + " " + Devices.WaitFor(() => Devices.Port(0x220) == 0x85);
            manager.LedState = HardwareStatus.On;
            log += " " + Devices.Port(0x220).ToString("X2");
            manager.SimulateHandsetState(HardwareStatus.On);
            return log + " " + events.Last();
        }

        [Fact]
        public void MelvorixFollowsTheHookRoutesTheAudioAndDrivesTheBuzzer()
        {
            foreach (var model in new[] { "Arie2", "Arie1" })
            {
                var domain = AppDomain.CreateDomain(model, null, AppDomain.CurrentDomain.SetupInformation);
                domain.SetData("model", model);
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("log", MelvorixScenario((string)AppDomain.CurrentDomain.GetData("model"))));
                Assert.Equal((model == "Arie2" ? "Cedarview" : "Atom") + ": True True True True True 95 handset On", domain.GetData("log"));
                AppDomain.Unload(domain);
            }

            File.WriteAllText("keys.txt", "");
            var jao = new Melvorix_();
            var events = Record(jao);
            jao.Init("Jao18").Wait();
            File.AppendAllText("keys.txt", "F23\nA\nF24\n");
            Assert.True(Saw(events, "handset On", "handset Off"));
        }

        [Fact]
        public void OnyxPollsTheSdkAndWritesTheLedAndBacklight()
        {
            Devices.Write("be18x.txt", "hook=1\nlcdbutton=0\n");
            var onyx = new Onyx();
            var events = Record(onyx);
            onyx.Init("Onyx").Wait();
            Assert.True(Saw(events, "handset Off", "lcd Off"));
            Devices.Write("be18x.txt", "hook=0\nlcdbutton=1\n");
            Assert.True(Saw(events, "handset Off", "lcd Off", "handset On", "lcd On"));
            onyx.LedState = HardwareStatus.On;
            onyx.SetLcdBacklight(HardwareStatus.Off);
            Assert.Equal("hook=0\nlcdbutton=1\nled=1\nbacklight=0\n", Devices.Read("be18x.txt"));
            onyx.Stop();
            Devices.Write("be18x.txt", "hook=1\nlcdbutton=0\n");
            Assert.False(Devices.WaitFor(() => { lock (events) return events.Count > 4; }, 1000));
        }

        [Fact]
        public void PolledReadersReportEachCardOnceUntilStopped()
        {
            var readers = new Dictionary<RfidReaderBase, Tuple<string, string, string>>
            {
                { new Castles(), Tuple.Create("castles.txt", "CASTLES EZ710=04A1B2\nOther=0102\n", "CASTLES EZ710=\nOther=0102\n") },
                { new Rfideas(), Tuple.Create("pcprox.txt", "26 0A1B2C\n", "\n") },
            };
            foreach (var pair in readers)
            {
                var reader = pair.Key;
                var id = pair.Value.Item1 == "castles.txt" ? "04A1B2" : "0A1B2C";
                Devices.Write(pair.Value.Item1, pair.Value.Item3);
                var events = Record(reader);
                reader.Start();
                Devices.Write(pair.Value.Item1, pair.Value.Item2);
                Assert.True(Saw(events, "on " + id));
                Devices.Write(pair.Value.Item1, pair.Value.Item3);
                Assert.True(Saw(events, "on " + id, "off " + id));
                reader.Stop();
                System.Threading.Thread.Sleep(1200);
                Devices.Write(pair.Value.Item1, pair.Value.Item2);
                Assert.False(Devices.WaitFor(() => { lock (events) return events.Count > 2; }, 1500));
            }
        }
#else
        [Fact]
        public void DranovanAnswersTheHandsetFramesAndWritesTheLedFrames()
        {
            var line = Devices.Line("COM6");
            try
            {
                var dranovan = new Dranovan();
                var events = Record(dranovan);
                dranovan.Init("Dranovan").Wait();
                using (var peer = new FileStream("COM6.peer", FileMode.Open, FileAccess.ReadWrite))
                {
                    var reply = new byte[7];
                    peer.Write(new byte[] { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x5F, 0x0D, 0x00 });
                    peer.Flush();
                    Assert.Equal(7, peer.Read(reply, 0, 7));
                    Assert.Equal("1B420A81C0A80D", Convert.ToHexString(reply));
                    peer.Write(new byte[] { 0x1B, 0x42, 0x02 });
                    peer.Flush();
                    System.Threading.Thread.Sleep(300);
                    peer.Write(new byte[] { 0x01, 0x00, 0x60, 0x0D, 0x00 });
                    peer.Flush();
                    Assert.Equal(7, peer.ReadAsync(reply, 0, 7).WaitAsync(TimeSpan.FromSeconds(3)).Result);
                    Assert.Equal("1B420A8103EB0D", Convert.ToHexString(reply));
                    Assert.True(Saw(events, "handset On", "handset Off"));
                    dranovan.LedState = HardwareStatus.On;
                    Assert.Equal(7, peer.Read(reply, 0, 7));
                    Assert.Equal("1B42040000610D", Convert.ToHexString(reply));
                    dranovan.LedState = HardwareStatus.Off;
                    Assert.Equal(7, peer.Read(reply, 0, 7));
                    Assert.Equal("1B42040101630D", Convert.ToHexString(reply));
                }
                dranovan.Stop();
            }
            finally
            {
                line.Kill();
            }
        }

        [Fact]
        public void SerialReaderReportsTheTrimmedLine()
        {
            var line = Devices.Line("COM7");
            try
            {
                var reader = new Serial();
                var events = Record(reader);
                reader.Start();
                File.WriteAllText("COM7.peer", "0012345\r\n");
                Assert.True(Saw(events, "on 0012345"));
                File.WriteAllText("COM7.peer", "00678");
                System.Threading.Thread.Sleep(300);
                File.WriteAllText("COM7.peer", "90\r\n");
                Assert.True(Saw(events, "on 0012345", "on 0067890"));
                reader.Stop();
            }
            finally
            {
                line.Kill();
            }
        }
#endif
    }
}
