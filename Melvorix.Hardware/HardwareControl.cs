using System;
using System.Collections.Generic;
using System.Threading;
using Melvorix.Hardware.Properties;

namespace Melvorix.Hardware
{
    /// <summary>
    /// Static front end over one board object that is chosen when the type loads. An exception in
    /// the static constructor outside the two guarded blocks (board creation, WMI queries) surfaces
    /// as TypeInitializationException on first use. After that, the whole class stays unusable for
    /// the AppDomain.
    /// </summary>
    public static class HardwareControl
    {
        /// <summary>
        /// Subscribe to this event to be notified of embeded hardware button events.
        /// </summary>
        public static event EventHandler<HardwareButtonPressedEventArgs> HardwareButtonPressed;

        /// <summary>
        /// Raised from the polling timer on a thread-pool thread, with a null sender. Handlers that
        /// touch UI must marshal to their own thread.
        /// </summary>
        public static event EventHandler<HandsetHookStateChangedEventArgs> HandsetHookStateChanged;

        /// <summary>
        /// Raised on the first poll and then once per change of either jack, with EventArgs.Empty.
        /// Handlers read HeadphoneAttached and ExternalMicrophoneAttached to get the new states.
        /// </summary>
        public static event EventHandler AudioJackSense;

        /// <summary>
        /// Kept in a static field so the timer stays reachable. An unreferenced
        /// System.Threading.Timer can be collected, and polling would stop.
        /// </summary>
        private static Timer _hwStatusTimer;
        private static IHardwareControl _currentBoard;
        private static CardReader _cardReader;
        /// <summary>
        /// Starts as Unknown so the first poll raises HandsetHookStateChanged with the board's
        /// actual hook state, unless the board itself reports Unknown.
        /// </summary>
        private static HandsetStates _currentHandsetState;
        /// <summary>
        /// Null start values make the first poll raise AudioJackSense, because a lifted comparison
        /// of null with true or false is always unequal.
        /// </summary>
        private static Nullable<bool> _currentAudioJackSenseState;
        private static Nullable<bool> _currentMicJackSenseState;
        private static WmiHardwareInfo _hwInfo;
        private static AnalogPhone _analogPhone;

        /// <summary>
        /// Represents if the current platform has analog phone support.
        /// </summary>
        /// <returns></returns>
        public static bool AnalogPhoneSupported()
        {
            return _currentBoard.AnalogPhoneSupported();
        }

        /// <summary>
        /// Represents if the current platform has support for a magnetic stripe reader support.
        /// </summary>
        /// <returns></returns>
        public static bool MagstripeReaderSupported()
        {
            return _currentBoard.MagstripeReaderSupported();
        }

        /// <summary>
        /// Represents if the current platform has support for a barcode scanner.
        /// </summary>
        /// <returns></returns>
        public static bool BarcodeScannerSupported()
        {
            return _currentBoard.BarcodeScannerSupported();
        }

        /// <summary>
        /// Retrieves information about the GPIO ports on the current platform.
        /// </summary>
        public static List<GPIOPortInfo> GetGPIOInfo()
        {
            return _currentBoard.GetGPIOInfo();
        }

        /// <summary>
        /// Returns if the current platform has capacitive buttons.
        /// </summary>
        public static bool CapacativeButtonsSupported
        {
            get
            {
                // No current platform has capacitive buttons.
                return false;
            }
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        static HardwareControl()
        {
            _currentHandsetState = HandsetStates.Unknown;
            _currentAudioJackSenseState = null;
            _currentMicJackSenseState = null;

            // The setting defaults to Unknown. An unset terminal, like Arie, Obie, Jima, Zivo and
            // Legacy, gets the ATOM board.
            if (Settings.Default.CurrentTerminal ==
                 Terminals.Arie2)
            {
                _currentBoard = new Melvorix_Arie2_Board();
            }
            else if (
                          Settings.Default.CurrentTerminal ==
                                Terminals.Zivo2)
            {
                _currentBoard = new Melvorix_Zivo2_Board();
            }
            else if (Settings.Default.CurrentTerminal ==
                          Terminals.Luci)
            {
                _currentBoard = new Melvorix_Luci_Board();
            }
            else        // in all other cases we use the atom board
            {
                _currentBoard = new Melvorix_ATOM_Board();
            }

            TimerCallback callback = new TimerCallback(HardwareStatusCallback);
            // Fires at once and then every 200 ms. The callback touches this class's statics, so a
            // tick that arrives before this constructor returns waits for type initialization to
            // finish. Ticks are serialized: if a poll plus its handlers takes over 200 ms, the
            // next one waits for it.
            _hwStatusTimer = new Timer(callback, null, 0, 200);

            // Luci, Arie2 and Zivo2 use the HID reader; every other terminal uses the Castles
            // reader. A failing reader constructor leaves CardReader null instead of stopping type
            // load, so callers must check for null.
            try
            {
                if (Settings.Default.CurrentTerminal ==
                 Terminals.Luci ||
                 Settings.Default.CurrentTerminal == Terminals.Arie2 ||Settings.Default.CurrentTerminal == Terminals.Zivo2)
                {
                    _cardReader = new CardReaderHID();
                }
                else
                {
                    _cardReader = new CardReaderCastles();
                }
             
            }
            catch (Exception)
            {
                _cardReader = null;
            }

            try
            {
                // Same rule as the card reader: if construction throws, AnalogPhone returns null.
                _analogPhone = new AnalogPhone();
            }
            catch (Exception)
            {
                _analogPhone = null;
            }

            // Hardware details are queried once here. Later changes are not reflected in
            // HardwareInfo or NetworkAdapters.
            _hwInfo = new WmiHardwareInfo();
        }

        /// <summary>
        /// Returns a value that represents the maximum LCD brightness for the current platform.
        /// </summary>
        public static uint LcdMaxBrightness
        {
            get
            {
                return _currentBoard.LcdMaxBrightness;
            }
        }

        /// <summary>
        /// Returns a value that represents the current loaded board.
        /// </summary>
        public static Boards SelectedBoard
        {
            get
            {
                return _currentBoard.BoardName;
            }
        }

        /// <summary>
        /// Gets the current analog phone.
        /// </summary>
        public static AnalogPhone AnalogPhone
        {
            get
            {
                return _analogPhone;
            }
        }

        /// <summary>
        /// Gets a list of the current platform hardware information.
        /// </summary>
        public static List<string> HardwareInfo
        {
            get
            {
                // Returns the cached list itself, so a caller that edits it changes what every
                // later caller sees.
                return _hwInfo.HardWareInfo;
            }
        }

        /// <summary>
        /// Gets the current platform list of network adapters.
        /// </summary>
        public static List<WmiHardwareInfo.NetworkAdapters> NetworkAdapters
        {
            get
            {
                // Returns null, not an empty list, when no adapter was found.
                return _hwInfo.NetworkAdaptersInfo;
            }
        }

        /// <summary>
        /// Gets the card reader object.
        /// </summary>
        public static CardReader CardReader
        {
            get
            {
                return _cardReader;
            }
        }

        /// <summary>
        /// Gets the barcode scanner object.
        /// </summary>
        public static BarcodeScanner BarcodeScanner
        {
            get
            {
                return _currentBoard.BarcodeScannerDevice;
            }
        }

        /// <summary>
        /// Gets the magnetic stripe reader object.
        /// </summary>
        public static MagStripeReader MagStripeReader
        {
            get
            {
                return _currentBoard.MagStripeReaderDevice;
            }
        }

        #region Private Members

        // This timer callback is used to check hardware button pressed states
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void HardwareStatusCallback(object data)
        {
            // Null means nothing is pressed. A non-null array raises the event on every tick, so a
            // held button repeats about five times a second.
            HardwareButtons[] pressedHardwareButtons = _currentBoard.PressedHardwareButtons;

            if (pressedHardwareButtons != null)
            {
                // A hardware button has been pressed, raise the event
                OnHardwareButtonPressed(new HardwareButtonPressedEventArgs(pressedHardwareButtons));
            }

            // Reads the hook once; that value is compared, stored and reported.
            var handsetHook = _currentBoard.HandsetHook;
            if (_currentHandsetState != handsetHook)
            {
                _currentHandsetState = handsetHook;
                OnHandsetStateChanged(new HandsetHookStateChangedEventArgs(_currentHandsetState));
            }

            // test for a change in jack sense states
            if (_currentAudioJackSenseState != _currentBoard.HeadphoneAttached
                 || _currentMicJackSenseState != _currentBoard.ExternalMicrophoneAttached)
            {
                // Both jack states are refreshed together so that one event covers a change on
                // either jack.
                _currentAudioJackSenseState = _currentBoard.HeadphoneAttached;
                _currentMicJackSenseState = _currentBoard.ExternalMicrophoneAttached;
                OnAudioJackSense();
            }
        }

        /// <summary>
        /// All three raisers pass a null sender, since the events are static.
        /// </summary>
        private static void OnHardwareButtonPressed(HardwareButtonPressedEventArgs e)
        {
            var handler = HardwareButtonPressed;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        private static void OnHandsetStateChanged(HandsetHookStateChangedEventArgs e)
        {
            var handler = HandsetHookStateChanged;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        private static void OnAudioJackSense()
        {
            var handler = AudioJackSense;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Get/Set Members
        /// <summary>
        /// Sets and gets the external speaker state; passing <see cref="PowerStates.On"/> will discreetly disable the use of the external speakers.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates.On" />
        /// </value>
        public static PowerStates ExternalSpeakerState
        {
            // PowerStates.On is 0, so a default or uninitialized PowerStates value means On, not
            // Off.
            get { return _currentBoard.ExternalAudioOutput; }
            set { _currentBoard.ExternalAudioOutput = value; }
        }

        /// <summary>
        /// Sets and gets the internal speaker state; passing <see cref="PowerStates.On"/> will discreetly disable the use of the external speakers.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        public static PowerStates InternalSpeakerState
        {
            get { return _currentBoard.InternalSpeakers; }
            set { _currentBoard.InternalSpeakers = value; }
        }

        /// <summary>
        /// If supported, this state will switch the audio output between the VoIP application and Pstn application.  <see cref="PowerStates.On"/> 
        /// will switch the output to the VoIP application.  <see cref="PowerStates.Off"/> will switch the output to the Pstn application.
        /// The initial values is <see cref="PowerStates.Off"/>.
        /// </summary>
        public static PowerStates VoipHandsetState
        {
            get { return _currentBoard.Handset; }
            set { _currentBoard.Handset = value; }
        }

        /// <summary>
        /// Sets and gets the ringner buzzer state; passing <see cref="PowerStates.On"/> will activate the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        public static PowerStates BuzzerState
        {
            get { return _currentBoard.Buzzer; }
            set { _currentBoard.Buzzer = value; }
        }

        /// <summary>
        /// Sets and gets the ringner buzzer mute state; passing <see cref="PowerStates.On"/> will activate the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        public static PowerStates BuzzerMute
        {
            get { return _currentBoard.BuzzerMute; }
            set { _currentBoard.BuzzerMute = value; }
        }

        /// <summary>
        /// Sets and gets the ringner buzzer volume state; passing <see cref="LevelStates.High"/> will increase the volume of the buzzer.  
        /// Passing <see cref="LevelStates.Low"/> will lower the volume of the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="LevelStates" />
        /// </value>
        public static LevelStates BuzzerVolume
        {
            // LevelStates.High is 0, so default(LevelStates) is High.
            get { return _currentBoard.BuzzerVolume; }
            set { _currentBoard.BuzzerVolume = value; }
        }


        public static HandsetStates PstnHookState
        {
            get { return _currentBoard.PstnHook; }
            set { _currentBoard.PstnHook = value; }
        }

        /// <summary>
        /// If supported, turns the embedded barcode scanner on or off.
        /// </summary>
        public static PowerStates BarcodeScannerState
        {
            get { return _currentBoard.BarcodeScanner; }
            set { _currentBoard.BarcodeScanner = value; }
        }

        /// <summary>
        /// If supported, represents the state of the Sonitor IPS module microphone.
        /// </summary>
        public static PowerStates IpsMicMute
        {
            get { return _currentBoard.IpsMicMute; }
            set { _currentBoard.IpsMicMute = value; }
        }

        /// <summary>
        /// If supported, represents the state of the Sonitor IPS audio/visual input.
        /// </summary>
        public static PowerStates IpsEnable
        {
            get { return _currentBoard.IpsEnable; }
            set { _currentBoard.IpsEnable = value; }
        }

        /// <summary>
        /// Represents the state of the LCD inverter.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        public static PowerStates LcdInverterState
        {
            get { return _currentBoard.LcdInverter; }
            set { _currentBoard.LcdInverter = value; }
        }

        /// <summary>
        /// Represents the state of the speaker override on the current platform.
        /// See the max/mix board implementation notes for a detailed explanation of behavior.
        /// </summary>
        public static PowerStates SpeakerOverrideState
        {
            get
            {
                return _currentBoard.SpeakerOverride;
            }
            set
            {
                _currentBoard.SpeakerOverride = value;
            }
        }

        //
        // Sets or gets the LCD brightness.
        public static int LcdBrightness
        {
            get { return _currentBoard.LcdBrightness; }
            set { _currentBoard.LcdBrightness = value; }
        }

        /// <summary>
        /// Sets or gets the hardware tone to be played on the buzzer.
        /// </summary>
        /// <value>
        ///     <see cref="BuzzerTones" />
        /// </value>
        public static BuzzerTones BuzzerTone
        {
            get { return _currentBoard.BuzzerTone; }
            set { _currentBoard.BuzzerTone = value; }
        }

        /// <summary>
        /// Returns an array of the currently pressed hardware buttons.  Returns null if no hardware button is currently pressed.
        /// </summary>
        public static HardwareButtons[] PressedHardwareButtons
        {
            get { return _currentBoard.PressedHardwareButtons; }
        }

        /// <summary>
        /// Represents whether hardware buttons are currently detected having been pressed.  Returns false if not.
        /// </summary>
        public static bool HardwareButtonsDetected
        {
            get { return _currentBoard.HardwareButtonsDetected; }
        }

        /// <summary>
        /// Represents whether the Sonitor module is detected as plugged in or not.
        /// </summary>
        public static bool SonitorIpsModuleDetected
        {
            get { return _currentBoard.SonitorIpsModuleDetected; }
        }

        /// <summary>
        /// Represents whether the external microphone is detected as plugged in or not.
        /// </summary>
        public static bool ExternalMicrophoneAttached
        {
            get { return _currentBoard.ExternalMicrophoneAttached; }
        }

        /// <summary>
        /// Represents whether the headphone is detected as plugged in or not.
        /// </summary>
        public static bool HeadphoneAttached
        {
            get { return _currentBoard.HeadphoneAttached; }
        }

        /// <summary>
        /// Returns the current discrete state of the VoIP handset.
        /// </summary>
        public static HandsetStates HandsetHookState
        {
            // Reads the board directly, so until the next tick it can differ from the state last
            // reported by HandsetHookStateChanged.
            get { return _currentBoard.HandsetHook; }
        }

        #endregion
    }
}
