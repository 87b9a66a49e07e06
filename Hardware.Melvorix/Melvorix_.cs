/*
 * Adapts one terminal family's hardware to IHardwareManager, choosing behaviour from the model
 * string given to Init. For "Jao18" it deletes the WinIo files next to the executable and reads
 * handset lift and replace from the global F23 and F24 keys. For other models it copies those
 * files from the assembly folder and subscribes to HardwareControl hook and audio-jack events,
 * which update the handset state and re-route audio. Handset changes from any source set
 * _handsetState and raise HandsetStateChanged. Ringing, backlight, button events and Stop are
 * no-ops.
 */
using Melvorix.Hardware;
using Gma.UserActivityMonitor;
using PanaceaLib.Hardware;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Terminals = Melvorix.Hardware.Terminals;
using PowerState = Melvorix.Hardware.PowerStates;
using HandsetStates = Melvorix.Hardware.HandsetStates;

namespace Hardware
{
    public class Melvorix_ : IHardwareManager
    {
        /// <summary>
        /// Set by Init and read by the LedState setter. Before Init it is null, which is not
        /// "Jao18", so the setter already drives the buzzer.
        /// </summary>
        private string _model;

        /// <summary>
        /// CodeBase is a URI, so its path is unescaped before the directory is taken. That turns
        /// escapes such as %20 back into spaces.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Always reports On. Assignments are accepted and discarded.
        /// </summary>
        public HardwareStatus BarcodeScannerState
        {
            get { return HardwareStatus.On; }
            set { }
        }

        private HardwareStatus _ledState;
        public HardwareStatus LedState
        {
            get
            {
                return _ledState;
            }

            // On models other than "Jao18" the value goes to the buzzer, and any value other than
            // On counts as Off. On "Jao18" the assignment is ignored and the getter keeps its old
            // value.
            set
            {
                if (_model != "Jao18")
                {
                    if (value == HardwareStatus.On)
                    {
                        _ledState = HardwareStatus.On;
                        HardwareControl.BuzzerState = PowerState.On;
                    }
                    else
                    {
                        _ledState = HardwareStatus.Off;
                        HardwareControl.BuzzerState = PowerState.Off;
                    }
                }
            }
        }

        /// <summary>
        /// Read only by EnableProperAudioDevices, in the no-headphone, on-hook case. Changing it
        /// re-routes nothing until the next hook or jack event.
        /// </summary>
        public bool SpeakersDisabled { get; set; }

        private HardwareStatus _handsetState;

        public HardwareStatus HandsetState
        {
            get
            {
                return _handsetState;
            }
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. A model other than the three
        /// listed gets file staging and _model but no event wiring.
        /// </summary>
        public Task Init(string model)
        {
            try
            {
                var path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                if (model != "Jao18")
                {

                    // Each file is copied only when missing, so an existing copy next to the
                    // executable is never overwritten.
                    if (!File.Exists(path + @"\WinIo.sys"))
                    {
                        File.Copy(AssemblyDirectory + @"\WinIo.sys", path + @"\WinIo.sys");
                    }

                    if (!File.Exists(path + @"\WinIo.dll"))
                    {
                        File.Copy(AssemblyDirectory + @"\WinIo.dll", path + @"\WinIo.dll");
                    }

                    if (!File.Exists(path + @"\WINIO.VXD"))
                    {
                        File.Copy(AssemblyDirectory + @"\WINIO.VXD", path + @"\WINIO.VXD");
                    }
                }
                else
                {
                    if (File.Exists(path + @"\WinIo.sys"))
                    {
                        File.Delete(path + @"\WinIo.sys");
                    }

                    if (File.Exists(path + @"\WinIo.dll"))
                    {
                        File.Delete(path + @"\WinIo.dll");
                    }

                    if (File.Exists(path + @"\WINIO.VXD"))
                    {
                        File.Delete(path + @"\WINIO.VXD");
                    }
                }
            }
            catch (Exception ex )
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            
            _model = model;
            switch (model)
            {
                case "Arie1":
                    Melvorix.Hardware.Properties.Settings.Default.CurrentTerminal = Terminals.Arie;
                    InitCommonMelvorix();
                    break;
                case "Arie2":
                    Melvorix.Hardware.Properties.Settings.Default.CurrentTerminal = Terminals.Arie2;
                    InitCommonMelvorix();
                    break;
                case "Jao18":
                    InitJao18();
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses a global keyboard hook. Marking F23 and F24 handled stops those keys from reaching
        /// other windows, while every other key passes through untouched.
        /// </summary>
        private void InitJao18()
        {
            HookManager.KeyDown += (sender, e) =>
            {
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.F23:
                        _handsetState = HardwareStatus.On;
                        OnHandsetStateChanged();
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.F24:
                        _handsetState = HardwareStatus.Off;
                        OnHandsetStateChanged();
                        e.Handled = true;
                        break;
                }
            };
        }

        private void InitCommonMelvorix()
        {
            try
            {

                // OffHook maps to On and OnHook to Off. Any other reported state leaves
                // _handsetState as it was, yet the event is still raised and audio re-routed.
                Melvorix.Hardware.HardwareControl.HandsetHookStateChanged += delegate (object o, Melvorix.Hardware.HandsetHookStateChangedEventArgs e)
                {
                    if (e.CurrentState == HandsetStates.OffHook)
                    {
                        _handsetState = HardwareStatus.On;
                    }
                    else if (e.CurrentState == HandsetStates.OnHook)
                    {
                        _handsetState = HardwareStatus.Off;
                    }
                    OnHandsetStateChanged();
                    EnableProperAudioDevices();

                };
                Melvorix.Hardware.HardwareControl.BuzzerMute = PowerState.Off;
                // Audio routing is only applied from these two handlers, so nothing is routed at
                // start-up until the first hook or jack event.
                Melvorix.Hardware.HardwareControl.AudioJackSense += delegate (object o, EventArgs e)
                {
                    EnableProperAudioDevices();
                };
            }
            catch { }
        }

        /// <summary>
        /// Reads the hook state straight from HardwareControl rather than from _handsetState. For
        /// example, with no headphone, OnHook and SpeakersDisabled false, it sets internal speaker
        /// Off, VoIP handset On and external speaker On.
        /// </summary>
        private void EnableProperAudioDevices()
        {
            try
            {
                if (Melvorix.Hardware.HardwareControl.HeadphoneAttached)
                {
                    if (Melvorix.Hardware.HardwareControl.HandsetHookState == HandsetStates.OnHook)
                    {
                        Melvorix.Hardware.HardwareControl.ExternalSpeakerState = PowerState.Off;
                        Melvorix.Hardware.HardwareControl.VoipHandsetState = PowerState.On;
                        Melvorix.Hardware.HardwareControl.InternalSpeakerState = PowerState.On;
                    }
                    else
                    {
                        // In this off-hook branch the VoIP handset state is left as it was.
                        Melvorix.Hardware.HardwareControl.ExternalSpeakerState = PowerState.On;
                        Melvorix.Hardware.HardwareControl.InternalSpeakerState = PowerState.On;
                    }
                }
                else
                {
                    if (Melvorix.Hardware.HardwareControl.HandsetHookState == HandsetStates.OnHook)
                    {
                        if (!SpeakersDisabled)
                        {
                            Melvorix.Hardware.HardwareControl.InternalSpeakerState = PowerState.Off;
                            Melvorix.Hardware.HardwareControl.VoipHandsetState = PowerState.On;
                        }
                        else
                        {
                            Melvorix.Hardware.HardwareControl.VoipHandsetState = PowerState.Off;
                            Melvorix.Hardware.HardwareControl.InternalSpeakerState = PowerState.On;
                        }



                        // Applied in both SpeakersDisabled branches above.
                        Melvorix.Hardware.HardwareControl.ExternalSpeakerState = PowerState.On;
                    }
                    else
                    {
                        Melvorix.Hardware.HardwareControl.VoipHandsetState = PowerState.Off;
                        Melvorix.Hardware.HardwareControl.ExternalSpeakerState = PowerState.On;
                        Melvorix.Hardware.HardwareControl.InternalSpeakerState = PowerState.On;
                    }
                }
            }
            catch { }
        }

        public event EventHandler<HardwareStatus> HandsetStateChanged;

        /// <summary>
        /// Passes a null sender and the current _handsetState to subscribers. Nothing happens when
        /// there are none.
        /// </summary>
        private void OnHandsetStateChanged()
        {
            if (HandsetStateChanged != null)
                HandsetStateChanged.Invoke(null, _handsetState);
        }

        public void StartRinging()
        {
           
        }

        public void SetLcdBacklight(HardwareStatus status)
        {
        }

        public void StopRinging()
        {
            
        }

        /// <summary>
        /// Subscriptions are dropped, so these events are never raised.
        /// </summary>
        public event EventHandler<HardwareStatus> LcdButtonChange { add { } remove { } }
        public event EventHandler<HardwareStatus> PowerButtonChange { add { } remove { } }

        public void Stop() { }

        /// <summary>
        /// Updates the state and notifies subscribers only. Audio routing and hardware are not
        /// touched.
        /// </summary>
        public void SimulateHandsetState(HardwareStatus status)
        {
            _handsetState = status;
            OnHandsetStateChanged();
        }
    }
}
