/*
 * Bridges a native SDK for handset and LCD hardware to the hardware-manager interface by polling
 * it rather than receiving callbacks. Init opens the SDK, keeps the returned handle, and starts a
 * 200 ms timer that reads the hook and LCD-button states. Whenever a reading differs from the last
 * one, it updates the cached status and raises the matching event. The backlight and LED setters
 * call the SDK directly with the same handle, so Init must run before them. Stop ends polling and
 * then closes the SDK.
 */
namespace Hardware
{
    using PanaceaLib.Hardware;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Timers;
    using PanaceaLib;

    public class Onyx : IHardwareManager
    {
        [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool SetDllDirectory(string lpPathName);
        [DllImport("be18x_sdk.dll", EntryPoint="onyxSdkClose")]
        private static extern IntPtr onyxSdkClose();
        [DllImport("be18x_sdk.dll", EntryPoint="onyxGetHookEn")]
        private static extern bool onyxGetHookEn(IntPtr ptr);
        [DllImport("be18x_sdk.dll", EntryPoint="onyxGetLCDOnOffButton")]
        private static extern bool onyxGetLCDOnOffButton(IntPtr ptr);
        [DllImport("be18x_sdk.dll", EntryPoint="onyxSdkOpen")]
        private static extern IntPtr onyxSdkOpen();
        [DllImport("be18x_sdk.dll", EntryPoint="onyxSetLCDBacklight")]
        private static extern bool onyxSetLCDBacklight(IntPtr ptr, bool sw);
        [DllImport("be18x_sdk.dll", EntryPoint="onyxSetPhoneLED")]
        private static extern bool onyxSetPhoneLED(IntPtr ptr, bool sw);
        [DllImport("kernel32.dll", EntryPoint="LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("pmdll.dll", EntryPoint="LoadPhyMemDriver")]
        public static extern bool LoadPhyMemDriver();

        public event EventHandler<HardwareStatus> HandsetStateChanged;

        public event EventHandler<HardwareStatus> LcdButtonChange;

        /// <summary>
        /// The accessors are empty, so handlers are never stored and this event is never raised.
        /// </summary>
        public event EventHandler<HardwareStatus> PowerButtonChange
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Only Off turns the backlight off; every other status value turns it on.
        /// </summary>
        public void SetLcdBacklight(HardwareStatus status)
        {
            if (status == HardwareStatus.Off)
            {
                onyxSetLCDBacklight(this.sdkHandle, false);
            }
            else
            {
                onyxSetLCDBacklight(this.sdkHandle, true);
            }
        }

        public void StartRinging()
        {
        }

        public void StopRinging()
        {
        }

        /// <summary>
        /// The timer is stopped before the SDK is closed, so that no new polling tick starts after
        /// the close call.
        /// </summary>
        public void Stop()
        {
            this.pollTimer.Stop();
            onyxSdkClose();
        }

        public Task Init(string model)
        {
            try
            {
                string directoryName = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                // The file is copied next to the process executable only if it is missing there.
                // Any copy failure is swallowed, so opening the SDK is still attempted.
                if (!File.Exists(directoryName + @"\phymem.sys"))
                {
                    File.Copy(AssemblyDirectory + @"\phymem.sys", directoryName + @"\phymem.sys");
                }
            }
            catch
            {
            }
            try
            {
                this.sdkHandle = onyxSdkOpen();
                // A zero handle means the open failed, so the timer is never started and neither
                // event is ever raised.
                if (IntPtr.Zero != this.sdkHandle)
                {
                    this.pollTimer.Interval = 200.0;
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so events are
                    // raised there and not on the caller's thread. At a 200 ms interval, a state
                    // change is detected about five times a second at most.
                    this.pollTimer.Elapsed += (sender, e) =>
                    {
                        bool hookEn = onyxGetHookEn(this.sdkHandle);
                        if (hookEn != this.prevHookState)
                        {
                            this.prevHookState = hookEn;
                            try
                            {
                                // The mapping is inverted: a false hook reading means the handset
                                // is On, and a true reading means it is Off.
                                if (!this.prevHookState)
                                {
                                    this._handsetState = HardwareStatus.On;
                                }
                                else
                                {
                                    this._handsetState = HardwareStatus.Off;
                                }
                                this.OnHandsetStateChanged();
                            }
                            catch
                            {
                            }
                        }
                        // prevLcdState starts as null, so the first tick always sees a change and
                        // raises LcdButtonChange with the current button state.
                        bool pressed = onyxGetLCDOnOffButton(this.sdkHandle);
                        if (pressed != this.prevLcdState)
                        {
                            this.prevLcdState = pressed;
                            if (this.prevLcdState == true)
                            {
                                this._lcdButtonState = HardwareStatus.On;
                            }
                            else if (this.prevLcdState == false)
                            {
                                this._lcdButtonState = HardwareStatus.Off;
                            }
                            this.OnLcdButtonPress();
                        }
                    };
                    this.pollTimer.Start();
                }
            }
            catch (Exception exception)
            {
                Logger.Debug(null, "Could not init Onyx " + exception.Message, null);
            }
            // All the work above runs synchronously, so the task is already complete when it is
            // returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The sender is passed as null, so handlers can use only the status argument.
        /// </summary>
        private void OnHandsetStateChanged()
        {
            if (this.HandsetStateChanged != null)
            {
                this.HandsetStateChanged(null, this._handsetState);
            }
        }

        private void OnLcdButtonPress()
        {
            if (this.LcdButtonChange != null)
            {
                this.LcdButtonChange(null, this._lcdButtonState);
            }
        }

        public void SimulateHandsetState(HardwareStatus status)
        {
        }

        /// <summary>
        /// CodeBase is a file URI. The path is unescaped so that, for example, %20 becomes a space
        /// before the directory is taken.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder builder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(builder.Path));
            }
        }

        /// <summary>
        /// This property always reports Off, and the setter ignores whatever is assigned.
        /// </summary>
        public HardwareStatus BarcodeScannerState
        {
            get
            {
                return HardwareStatus.Off;
            }
            set
            {
            }
        }

        public HardwareStatus HandsetState
        {
            get
            {
                return this._handsetState;
            }
        }

        /// <summary>
        /// The stored value is the requested status, whatever the SDK call returns. This means the
        /// getter reflects the last request, not a value read back from the hardware.
        /// </summary>
        public PanaceaLib.Hardware.HardwareStatus LedState
        {
            get
            {
                return this._ledState;
            }
            set
            {
                if (value == HardwareStatus.Off)
                {
                    onyxSetPhoneLED(this.sdkHandle, false);
                }
                else
                {
                    onyxSetPhoneLED(this.sdkHandle, true);
                }
                this._ledState = value;
            }
        }

        public bool SpeakersDisabled { get; set; }

        /// <summary>
        /// Init and Stop share this timer. Its Elapsed handler is added each time Init runs with a
        /// valid handle.
        /// </summary>
        private readonly Timer pollTimer = new Timer();
        private HardwareStatus _handsetState = HardwareStatus.Off;
        private HardwareStatus _ledState = HardwareStatus.Off;
        private HardwareStatus _lcdButtonState = HardwareStatus.Off;
        /// <summary>
        /// This starts as false, so the first tick raises HandsetStateChanged only if the hook
        /// reads true.
        /// </summary>
        private bool prevHookState;
        private bool? prevLcdState;
        private IntPtr sdkHandle;
    }
}
