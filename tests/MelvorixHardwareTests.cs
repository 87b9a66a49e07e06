#if NETFRAMEWORK
using System;
using System.Collections.Generic;
using System.Linq;
using Melvorix.Hardware;
using Melvorix.Hardware.Properties;
using Xunit;

namespace Tests
{
    public class MelvorixHardwareTests
    {
        public MelvorixHardwareTests()
        {
            Devices.SetPorts("223 00\n224 80\n");
            // Two polls, so that a handset a former test left lifted is seen put back, and the
            // phone's write that follows lands before this test's own.
            System.Threading.Thread.Sleep(500);
        }

        [Fact]
        public void TheTerminalSettingChoosesTheBoardAndItsCapabilities()
        {
            var expected = new Dictionary<Terminals, string>
            {
                { Terminals.Unknown, "Atom True True True" },
                { Terminals.Arie, "Atom True True True" },
                { Terminals.Arie2, "Cedarview False False True" },
                { Terminals.Zivo2, "Cedarview False True True" },
                { Terminals.Luci, "Cedarview False False False" },
            };
            foreach (var pair in expected)
            {
                // HardwareControl picks its board once per AppDomain, as a host process does.
                var domain = AppDomain.CreateDomain(pair.Key.ToString(), null, AppDomain.CurrentDomain.SetupInformation);
                domain.SetData("terminal", pair.Key);
                domain.DoCallBack(() =>
                {
                    Settings.Default.CurrentTerminal = (Terminals)AppDomain.CurrentDomain.GetData("terminal");
                    AppDomain.CurrentDomain.SetData("board", string.Join(" ", HardwareControl.SelectedBoard,
                        HardwareControl.AnalogPhoneSupported(), HardwareControl.MagstripeReaderSupported(), HardwareControl.BarcodeScannerSupported()));
                });
                Assert.Equal(pair.Value, domain.GetData("board"));
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void EachBoardMapsItsButtonsAndListsItsGpioTable()
        {
            var boards = new IHardwareControl[] { new Melvorix_ATOM_Board(), new Melvorix_Zivo2_Board(), new Melvorix_Arie2_Board(), new Melvorix_Luci_Board() };
            Devices.SetPorts("223 24\n224 81\n");
            Assert.Equal(new[] { "Previous Play Power", "Phone TV Power", "Back PlayPause Power", "Unknown Unknown Power" },
                boards.Select(b => string.Join(" ", b.PressedHardwareButtons)));
            Devices.SetPorts("223 00\n224 80\n");
            Assert.All(boards, b => Assert.Null(b.PressedHardwareButtons));

            Assert.Equal(new[] { "PSTN_HOOK", "RESERVED", "RESERVED", "RESERVED" }, boards.Select(b => b.GetGPIOInfo()[0].id));
            Assert.All(boards, b => Assert.Equal(48, b.GetGPIOInfo().Count));
            Assert.Equal(2, boards[3].GetGPIOInfo().Count(p => p.port == 5 && p.enabled));
        }

        [Fact]
        public void EachOutputSetsOrClearsItsOwnBitAndKeepsTheOthers()
        {
            var outputs = new List<Tuple<Action<bool>, int, int>>
            {
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.ExternalSpeakerState = on ? PowerStates.On : PowerStates.Off, 0x220, 0),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.InternalSpeakerState = on ? PowerStates.On : PowerStates.Off, 0x220, 1),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.VoipHandsetState = on ? PowerStates.On : PowerStates.Off, 0x220, 2),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.BuzzerState = on ? PowerStates.On : PowerStates.Off, 0x220, 4),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.BuzzerMute = on ? PowerStates.On : PowerStates.Off, 0x220, 5),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.BuzzerVolume = on ? LevelStates.High : LevelStates.Low, 0x220, 6),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.PstnHookState = on ? HandsetStates.OnHook : HandsetStates.OffHook, 0x220, 7),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.BarcodeScannerState = on ? PowerStates.On : PowerStates.Off, 0x221, 0),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.IpsMicMute = on ? PowerStates.On : PowerStates.Off, 0x221, 2),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.IpsEnable = on ? PowerStates.On : PowerStates.Off, 0x221, 3),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.LcdInverterState = on ? PowerStates.On : PowerStates.Off, 0x221, 4),
                Tuple.Create<Action<bool>, int, int>(on => HardwareControl.SpeakerOverrideState = on ? PowerStates.On : PowerStates.Off, 0x221, 7),
            };
            foreach (var output in outputs)
            {
                Devices.SetPorts("220 5a\n221 5a\n224 80\n");
                output.Item1(true);
                Assert.Equal(0x5A | 1 << output.Item3, Devices.Port(output.Item2));
                output.Item1(false);
                Assert.Equal(0x5A & ~(1 << output.Item3), Devices.Port(output.Item2));
            }
            Assert.Throws<InvalidOperationException>(() => HardwareControl.BuzzerState = PowerStates.Unknown);

            Devices.SetPorts("222 a7\n224 80\n");
            HardwareControl.LcdBrightness = 20;
            Assert.Equal(0xAF, Devices.Port(0x222));
            HardwareControl.BuzzerTone = BuzzerTones.Warning;
            Assert.Equal(0x5F, Devices.Port(0x222));
            Assert.Equal(15, HardwareControl.LcdBrightness);
            Assert.Equal(BuzzerTones.Warning, HardwareControl.BuzzerTone);
        }

        [Fact]
        public void InputsArePolledIntoEvents()
        {
            var events = new List<string>();
            EventHandler<HardwareButtonPressedEventArgs> button = (s, e) => { lock (events) events.Add(string.Join(" ", e.Buttons)); };
            EventHandler<HandsetHookStateChangedEventArgs> hook = (s, e) => { lock (events) events.Add(e.CurrentState.ToString()); };
            EventHandler jack = (s, e) => { lock (events) events.Add("jack " + HardwareControl.HeadphoneAttached + " " + HardwareControl.ExternalMicrophoneAttached); };
            Assert.True(Devices.WaitFor(() => HardwareControl.HandsetHookState == HandsetStates.OnHook));
            HardwareControl.HardwareButtonPressed += button;
            HardwareControl.HandsetHookStateChanged += hook;
            HardwareControl.AudioJackSense += jack;
            try
            {
                Devices.SetPorts("223 02\n224 00\n");
                Assert.True(Devices.WaitFor(() => { lock (events) return events.Contains("VolumeUp") && events.Contains("OffHook"); }));
                Assert.True(Devices.WaitFor(() => HardwareControl.PstnHookState == HandsetStates.OffHook));
                Devices.SetPorts("223 00\n224 a0\n");
                Assert.True(Devices.WaitFor(() => { lock (events) return events.Contains("OnHook") && events.Contains("jack True False"); }));
                // The analog phone follows the handset: back on hook sets the PSTN hook bit.
                Assert.True(Devices.WaitFor(() => HardwareControl.AnalogPhone.PhoneOnHook == true && HardwareControl.PstnHookState == HandsetStates.OnHook));
            }
            finally
            {
                HardwareControl.HardwareButtonPressed -= button;
                HardwareControl.HandsetHookStateChanged -= hook;
                HardwareControl.AudioJackSense -= jack;
            }
        }

        [Fact]
        public void CardReadersListConnectAndReadTheSerial()
        {
            Devices.Write("castles.txt", "CASTLES EZ710=04A1B2\nOther=0102\nEmpty CASTLES=\n");
            var castles = HardwareControl.CardReader;
            Assert.IsType<CardReaderCastles>(castles);
            Assert.Equal(new[] { "CASTLES EZ710", "Other", "Empty CASTLES" }, castles.ListCardReaders());
            Assert.True(castles.ConnectToCard("CASTLES EZ710"));
            Assert.Equal("0x4 0xA1 0xB2 ", castles.GetSerial());
            Assert.True(castles.ConnectToCard("Other"));
            Assert.Null(castles.GetSerial());
            Assert.False(castles.ConnectToCard("Empty CASTLES"));
            Assert.False(castles.ConnectToCard(""));

            Devices.Write("winscard.txt", "HID OMNIKEY 5427=0A0B0C0D\n");
            var hid = new CardReaderHID();
            Assert.Equal(new[] { "HID OMNIKEY 5427" }, hid.ListCardReaders());
            Assert.True(hid.ConnectToCard("HID OMNIKEY 5427"));
            Assert.Equal("0xA 0xB 0xC 0xD ", hid.GetSerial());
            Devices.Write("winscard.txt", "HID OMNIKEY 5427=\n");
            Assert.Null(hid.GetSerial());
            hid.DisconnectFromCard();
        }

        [Fact]
        public void HardwareInformationComesFromTheWmiStandIn()
        {
            Assert.Contains("Operating System:", HardwareControl.HardwareInfo);
            Assert.Contains(HardwareControl.HardwareInfo, line => line.StartsWith("\t") && line.EndsWith(" MB of RAM in "));
            var adapters = System.IO.Directory.GetDirectories("/sys/class/net").Select(System.IO.Path.GetFileName).Where(n => n != "lo");
            Assert.Subset(new HashSet<string>(adapters), new HashSet<string>(HardwareControl.NetworkAdapters.Select(a => a.Name)));
        }
    }
}
#endif
