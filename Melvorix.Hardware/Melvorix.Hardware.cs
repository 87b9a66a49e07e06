using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace Melvorix.Hardware
{
    /// <summary>
    /// The AnalogPhone class handles the port communication via the SerialPort class for the Analog Phone module.
    /// </summary>
    public class AnalogPhone
    {
        #region Properties

        private SerialPort _phonePort; // Contains the current COM-port for the phone hardware

        /// <summary>
        /// Contains the current COM-port for the phone hardware
        /// </summary>
        public SerialPort PhonePort
        {
            get
            {
                return _phonePort;
            }
        }

        /// <summary>
        /// Get/set on/off hook
        /// </summary>
        public bool? PhoneOnHook
        {
            get
            {
                return _onHook;
            }

            set
            {
                // The setter acts only on a change, so assigning the same value again raises no
                // event and leaves the timers as they are. The event fires before PstnHookState is
                // updated. Setting null raises the event but changes no hardware state or timer.
                if (_onHook != value)
                {
                    _onHook = value;

                    if (HookStatusChanged != null)
                    {                        
                        HookStatusChanged(this, EventArgs.Empty);
                    }

                    if ((_onHook != null) && (_onHook.Value == true))
                    {
                        // On hook
                        HardwareControl.PstnHookState = HandsetStates.OnHook;
                        // Keep-alive writes stop while the phone is on hook.
                        _keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    else if ((_onHook != null) && (_onHook.Value == false))
                    {
                        // Off hook
                        HardwareControl.PstnHookState = HandsetStates.OffHook;
                        // Going off hook silences a buzzer that is still ringing. The keep-alive
                        // byte is then sent at once and every 1000 ms after that.
                        StopBuzzer(null);
                        _keepAliveTimer.Change(0, 1000);
                    }
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Creates an AnalogPhone device object. Use this constructor only from within
        /// the Device manager.
        /// </summary>
        public AnalogPhone()
        {
            // The port is created without settings and is not opened here.
            _phonePort = new SerialPort();
            _phonePort.DataReceived += new SerialDataReceivedEventHandler(_phonePort_DataReceived);
            _phonePort.ErrorReceived += new SerialErrorReceivedEventHandler(_phonePort_ErrorReceived);
            _phonePort.PinChanged += new SerialPinChangedEventHandler(_phonePort_PinChanged);

            // Both timers start disabled and run only after Change is called.
            _ringStopTimer = new Timer(new TimerCallback(StopBuzzer), null, Timeout.Infinite, Timeout.Infinite);
            _keepAliveTimer = new Timer(new TimerCallback(KeepAlive), null, Timeout.Infinite, Timeout.Infinite);
            // Subscribing to a static event keeps this instance reachable for as long as the
            // handler stays attached.
            HardwareControl.HandsetHookStateChanged +=
                new EventHandler<HandsetHookStateChangedEventArgs>(HardwareControl_HandsetHookStateChanged);
        }

        ~AnalogPhone()
        {            
            try
            {
                // Any exception from Close is ignored during finalization.
                _phonePort.Close();
            }
            catch (Exception)
            {
            }
        }

        private void StopBuzzer(object data)
        {
            HardwareControl.BuzzerState = PowerStates.Off;
        }

        private void KeepAlive(object data)
        {
            // This runs on a timer thread and writes only while the port is open.
            if ((_phonePort != null) && (_phonePort.IsOpen == true))
            {
                byte[] buf = new byte[1] { 0x31 }; // Wake-up byte
                _phonePort.Write(buf, 0, 1);
            }
        }

        private void HardwareControl_HandsetHookStateChanged(object sender, HandsetHookStateChangedEventArgs e)
        {
            // Any handset state other than OffHook counts as on hook.
            if (HardwareControl.HandsetHookState == HandsetStates.OffHook)
            {
                PhoneOnHook = false;
            }
            else
            {
                PhoneOnHook = true;
            }
        }

        private void _phonePort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (e.EventType == SerialData.Chars)
            {
                int bytes = _phonePort.BytesToRead;
                for (int caret = 0; caret < bytes; caret++)
                {
                }
            }
        }

        private void _phonePort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        private void _phonePort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.Ring)
            {
                // Rings sound the buzzer only while on hook. Each ring edge restarts the 3000 ms
                // stop timer, so the buzzer stays on until 3 s after the last edge.
                if ((PhoneOnHook != null) && (PhoneOnHook.Value == true))
                {                    
                    _ringStopTimer.Change(RING_DURATION_MS, Timeout.Infinite);
                    HardwareControl.BuzzerState = PowerStates.On;
                }
            }
        }

        public void StartDigitDialling(char value)
        {
            byte[] data = new byte[1];
            switch (value)
            {
                case '0' : data[0] = (byte)KeypadParams.KEY_0; break;
                case '1' : data[0] = (byte)KeypadParams.KEY_1; break;
                case '2' : data[0] = (byte)KeypadParams.KEY_2; break;
                case '3' : data[0] = (byte)KeypadParams.KEY_3; break;
                case '4' : data[0] = (byte)KeypadParams.KEY_4; break;
                case '5' : data[0] = (byte)KeypadParams.KEY_5; break;
                case '6' : data[0] = (byte)KeypadParams.KEY_6; break;
                case '7' : data[0] = (byte)KeypadParams.KEY_7; break;
                case '8' : data[0] = (byte)KeypadParams.KEY_8; break;
                case '9' : data[0] = (byte)KeypadParams.KEY_9; break;
                case '*' : data[0] = (byte)KeypadParams.KEY_STAR; break;
                case '#' : data[0] = (byte)KeypadParams.KEY_HASH; break;

                // Characters other than 0-9, '*' and '#' throw, and nothing is written.
                default: throw new InvalidOperationException();
            }

            // Only the key code is sent. StopDigitDialling sends NO_KEY afterwards.
            _phonePort.Write(data, 0, 1);
        }

        public void StopDigitDialling()
        {
            byte[] data = new byte[1];
            data[0] = (byte)KeypadParams.NO_KEY;

            _phonePort.Write(data, 0, 1);
        }

        /// <summary>
        /// This blocks the calling thread for duration ms. It sets PstnHookState directly, so
        /// PhoneOnHook, the event and the timers are untouched. A duration of -1 sleeps forever,
        /// and other negative values make Thread.Sleep throw ArgumentOutOfRangeException.
        /// </summary>
        public void Flash(int duration)
        {
            HardwareControl.PstnHookState = HandsetStates.OnHook;
            Thread.Sleep(duration);
            HardwareControl.PstnHookState = HandsetStates.OffHook;
        }

        /// <summary>
        /// Each value is cast to a single byte before writing, so every value must stay within
        /// 0-255.
        /// </summary>
        enum KeypadParams
        {
            NO_KEY = 0x21,
            KEY_1 = 0x03,
            KEY_2 = 0x05,
            KEY_3 = 0x07,
            KEY_4 = 0x09,
            KEY_5 = 0x0B,
            KEY_6 = 0x0D,
            KEY_7 = 0x0F,
            KEY_8 = 0x11,
            KEY_9 = 0x13,
            KEY_0 = 0x15,
            KEY_STAR = 0x17,
            KEY_HASH = 0x01
        };

        public event EventHandler HookStatusChanged;
        bool? _onHook;
        Timer _ringStopTimer;
        Timer _keepAliveTimer;

        const int RING_DURATION_MS = 3000;
    }
}

namespace Melvorix.Hardware
{
    public class ErrorReceivedEventArgs : EventArgs
    {
        SerialError _error;

        public ErrorReceivedEventArgs(SerialError error)
        {
            _error = error;
        }

        public SerialError Error{
            get
            {
                return _error;
            }
        }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(string data)
	    {
            _data = data;
	    }

        public string Data{
            get
            {
                return _data;
            }
        }

        string _data;
    }

    /// <summary>
    /// The BarcodeScanner class handles the port communication via the SerialPort class for the barcode scanner module.
    /// </summary>
    public class BarcodeScanner
    {
        #region Public Events

        /// <summary>
        /// This event fires when serial data has been received by the scanner.
        /// </summary>
        public event System.EventHandler<DataReceivedEventArgs> DataReceived;
        /// <summary>
        /// This event fires when a serial error has occurred.
        /// </summary>
        public event System.EventHandler<ErrorReceivedEventArgs> ErrorReceived;
        #endregion

        /// <summary>
        /// The internal 'buffer' to save the incoming serial data 
        /// </summary>
        List<byte> m_dataBuffer = new List<byte>();

        /// <summary>
        /// Creates the barcode scanner object on the given serial port and initializes the port.
        /// If no port is given, an InvalidOperationException is thrown.
        /// </summary>
        /// <param name="scannerPort">the serial port the barcode scanner is connected to</param>
        internal BarcodeScanner(SerialPort scannerPort)
        {
            // Handlers are attached before the port is opened in InitScannerPort, so data arriving
            // right after Open is handled.
            if (scannerPort != null)
            {
                _scannerPort = scannerPort;
                _scannerPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_scannerPort_DataReceived);
                _scannerPort.ErrorReceived += new SerialErrorReceivedEventHandler(_scannerPort_ErrorReceived);

                InitScannerPort();
            }
            else
            {
                throw new InvalidOperationException("No valid COM port provided.");
            }
        }

        /// <summary>
        /// Dtor
        /// </summary>
        ~BarcodeScanner()
        {
            // PowerDown runs even when the port was not open.
            if ((_scannerPort != null) && (_scannerPort.IsOpen == true))
            {
                _scannerPort.Close();
                _scannerPort = null;
            }

            PowerDown();
        }

        #region Properties

        /// <summary>
        /// Returns the current scanner model (and initializes the internal SerialPort with the correct port settings)
        /// </summary>
        public ScannerModels ScannerModel
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;

                // For the SE4400, setting the model resends defaults and enable. The message below
                // is raised whether or not initialization succeeded.
                InitScannerPort();

                OnDataReceived(new DataReceivedEventArgs("Currently selected scanner: " + ScannerModel.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// Initializes .NET SerialPort class with the correct settings for the barcode decoder
        /// </summary>
        private void InitScannerPort()
        {
            
            // The port is always closed and reopened, so a model change starts from a freshly
            // opened port. Every exception here is caught, including the unknown-model throw and
            // Open failures. The constructor and the ScannerModel setter therefore never throw
            // from this call, and the port may be left open or closed.
            try
            {
                if (_scannerPort.IsOpen == true)
                {
                    _scannerPort.Close();
                }

                _scannerPort.Open();

                switch (ScannerModel)
                {
                    case ScannerModels.OpticonMDL2000 : // MDL 2000
                        // -1 means reads wait indefinitely. The 50 ms used for the SE4400 is what
                        // lets its receive loop end through TimeoutException.
                        _scannerPort.ReadTimeout = -1;
                        break;

                    case ScannerModels.MotorolaSE4400: // Motorola SE4400
                        _scannerPort.ReadTimeout = 50;

                        OnDataReceived(new DataReceivedEventArgs("Setting default parameters..."));
                        // Defaults are sent before the enable command. Each send can block for
                        // about 1 s, so this branch can take about 2 s.
                        SendMotorolaSE4400Command(MotorolaSE4400Commands.PARAM_DEFAULTS);
                        OnDataReceived(new DataReceivedEventArgs("Enabling scanner..."));
                        SendMotorolaSE4400Command(MotorolaSE4400Commands.SCAN_ENABLE);

                        break;
                    default:
                        throw new NotImplementedException("No valid barcode scanner selected.");
                }
                
            }
            catch (Exception)
            {                
            }            
        }

        /// <summary>
        /// Sends a command to the Motorola SE4400 reader. Handles the RTS/CTS handshake
        /// </summary>
        /// <param name="command"></param>
        private void SendMotorolaSE4400Command(byte[] command)
        {
            int i = 10;

            // With a null or closed port, nothing is written and no message is raised.
            if ((_scannerPort != null) && (_scannerPort.IsOpen == true))
            {
                _scannerPort.RtsEnable = true; 

                // The handshake makes two waits of up to 10 polls each, 50 ms apart, so each wait
                // lasts at most about 500 ms and one command can block the caller for about 1 s.
                // The counter is shared by both waits; it reaches 0 only when all ten polls failed.
                do
                {
                    Thread.Sleep(50);
                } while (_scannerPort.CtsHolding != true && --i > 0);

                // The command is written only if CTS came up while polls remained. Otherwise
                // nothing is sent, i stays 0, and the check below reports the error.
                if (i > 0)
                {
                    i = 10;
                    _scannerPort.Write(command, 0, command.Length);
                    
                    _scannerPort.RtsEnable = false;

                    do
                    {
                        Thread.Sleep(50);
                    } while (_scannerPort.CtsHolding == true && --i > 0);
                }
                
                // This single test covers both outcomes: CTS never rising before the write, or CTS
                // never dropping after it.
                if (i > 0)
                {
                    OnDataReceived(new DataReceivedEventArgs("Command sent to decoder."));
                }
                else
                {
                    OnDataReceived(new DataReceivedEventArgs("Error: Command cannot be sent, decoder is not responding."));
                }
            }
        }
        #region Feature Commands

        /// <summary>
        /// Triggers scan operation
        /// </summary>
        public void Trigger()
        {
            byte[] command;

            OnDataReceived(new DataReceivedEventArgs("Sending trigger command..."));

            switch (ScannerModel)
            {
                case ScannerModels.OpticonMDL2000: // MDL 2000
                    // Two three-byte frames are sent, Execute first and SingleTrigger second. The
                    // second reuses the same array with only the middle byte replaced.
                    command = new byte[3] { BeginCode, Execute, EndCode };
                    _scannerPort.Write(command, 0, command.Length);
                    command[1] = SingleTrigger;
                    _scannerPort.Write(command, 0, command.Length);
                    break;

                case ScannerModels.MotorolaSE4400: // Motorola SE4400
                    SendMotorolaSE4400Command(MotorolaSE4400Commands.START_SESSION);
                    break;
                default:
                    // This throw is not caught here, so callers of Trigger, TransmitSettings and
                    // the beep methods see NotImplementedException.
                    throw new NotImplementedException("No valid barcode scanner selected.");
            }
        }

        public void TransmitSettings()
        {
            byte[] command;
            OnDataReceived(new DataReceivedEventArgs("Requesting Settings/Capabilities..."));

            switch (ScannerModel)
            {
                case ScannerModels.OpticonMDL2000: // MDL 2000
                    // The middle value equals SingleTrigger. Only the extra Model byte and the
                    // four-byte length set this frame apart.
                    command = new byte[4] { BeginCode, RequestSettings, Model, EndCode };
                    _scannerPort.Write(command, 0, command.Length);
                    break;


                case ScannerModels.MotorolaSE4400: // Motorola SE4400
                    SendMotorolaSE4400Command(MotorolaSE4400Commands.CAPAB_REQUEST);
                    break;
                default:
                    throw new NotImplementedException("No valid barcode scanner selected.");
            }               
        }

        /// <summary>
        /// Sounds a good-read tone of the Opticon reader
        /// </summary>
        public void SoundGoodReadBeep()
        {
            byte[] command;
            switch (ScannerModel)
            {
                case ScannerModels.OpticonMDL2000: // MDL 2000
                    command = new byte[3] { BeginCode, GoodReadBeep, EndCode };
                    _scannerPort.Write(command, 0, command.Length);
                    break;


                case ScannerModels.MotorolaSE4400: // Motorola SE4400
                    OnDataReceived(new DataReceivedEventArgs("No internal beeper on Motorola SE4400."));
                    break;
                default:
                    throw new NotImplementedException("No valid barcode scanner selected.");
            }               
            
        }

        /// <summary>
        /// Sounds an error beep
        /// </summary>
        public void SoundErrorBeep()
        {
            byte[] command;
            switch (ScannerModel)
            {
                case ScannerModels.OpticonMDL2000: // MDL 2000
                    command = new byte[3] { BeginCode, ErrorBeep, EndCode };
                    _scannerPort.Write(command, 0, command.Length);
                    break;


                case ScannerModels.MotorolaSE4400: // Motorola SE4400
                    OnDataReceived(new DataReceivedEventArgs("No internal beeper on Motorola SE4400."));
                    break;
                default:
                    throw new NotImplementedException("No valid barcode scanner selected.");
            }               
            
        }
        #endregion

        #region Internal event handlers

        private void _scannerPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            OnErrorReceived(new ErrorReceivedEventArgs(e.EventType));
        }

        protected void OnErrorReceived(ErrorReceivedEventArgs e) {
            // The local copy keeps the handler from becoming null between the check and the call
            // if the last subscriber detaches.
            System.EventHandler<ErrorReceivedEventArgs> handler = ErrorReceived;

            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// This method handles the RX events of the .NET SerialPort object and passes the received
        /// data on to the DataReceived event, depending on the selected scanner model.
        /// </summary>
        /// <param name="sender">original sender</param>
        /// <param name="e">event args</param>
        private void _scannerPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The model is read on every receive event. There is no default branch, so data for
            // any other model is left unread.
            switch (ScannerModel)
            {
                case ScannerModels.OpticonMDL2000: // MDL2000
                    try
                    {
                        byte[] endBytes = { EndCode }; // Discard the CR code of the Opticon.
                        // ReadTo returns the text before CR and consumes the CR. With ReadTimeout
                        // -1 it waits until a CR arrives. Any exception ends the handler without
                        // raising DataReceived.
                        string data = _scannerPort.ReadTo(Encoding.ASCII.GetString(endBytes));
                        OnDataReceived(new DataReceivedEventArgs(data));
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    break;

                case ScannerModels.MotorolaSE4400: // SE4400
                    int intData = 0;

                    try
                    {
                        // The loop ends when RtsEnable is set or ReadByte returns -1, and the
                        // gathered bytes are then dropped without an event. With the 50 ms
                        // ReadTimeout, a pause in the stream raises TimeoutException instead, and
                        // the catch below treats the buffer as one whole reply.
                        do
                        {
                            // Collect all packets until the RTS signal on the reader goes off
                            intData = _scannerPort.ReadByte();
                            m_dataBuffer.Add((byte)intData);
                        } while (_scannerPort.RtsEnable != true && intData != -1);

                        m_dataBuffer.Clear();

                    }
                    catch (TimeoutException)
                    {
                        // A timeout with nothing read raises no event.
                        if (m_dataBuffer.Count > 0)
                        {
                            // End of packet received without breaking the loop first, so this must be the 
                            // ending.
                            bool matches = false;
                            // A reply counts as the ack only if it has exactly the same six bytes
                            // in the same order. A length mismatch skips the comparison.
                            if (m_dataBuffer.Count == MotorolaSE4400Commands.CMD_ACK.Length)
                            {
                                matches = true;
                                for (int i = 0; i < m_dataBuffer.Count; i++)
                                {
                                    if (m_dataBuffer[i] != MotorolaSE4400Commands.CMD_ACK[i])
                                    {
                                        matches = false;
                                        break;
                                    }
                                }
                            }

                            if (matches == true)
                            {
                                OnDataReceived(new DataReceivedEventArgs("Command completed successfully."));
                            }
                            else
                            {
                                // The non-ack reply is raised twice. The hex form has no zero
                                // padding, so bytes 0x04, 0xD0 give "4 D0 ". In the ASCII form,
                                // bytes above 0x7F become '?'.
                                StringBuilder sb = new StringBuilder();
                                foreach (byte b in m_dataBuffer)
                                {
                                    sb.Append(b.ToString("X") + " ");
                                }
                                string data = Encoding.ASCII.GetString(m_dataBuffer.ToArray(), 0, m_dataBuffer.Count);

                                OnDataReceived(new DataReceivedEventArgs("Data [HEX]: " + sb.ToString()));
                                OnDataReceived(new DataReceivedEventArgs("Data [ASCII]: " + data));
                            }

                            // Residual data needs to be discarded.
                            m_dataBuffer.Clear();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// This method fires the data received event on the calling thread.
        /// </summary>
        /// <param name="e">event args</param>
        protected void OnDataReceived(DataReceivedEventArgs e)
        {
            // When called from _scannerPort_DataReceived, handlers run on the SerialPort event
            // thread.
            System.EventHandler<DataReceivedEventArgs> handler = DataReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Turn on VCCL power for the barcode scanner module
        /// </summary>
        public void Wake()
        {
            HardwareControl.BarcodeScannerState = PowerStates.On;
        }

        /// <summary>
        /// Turn off VCCL power for the barcode scanner module
        /// </summary>
        public void PowerDown()
        {
            HardwareControl.BarcodeScannerState = PowerStates.Off;
        }
        #endregion


        #region Constants (Opticon Commands)

        private const byte BeginCode = 0x1B;
        private const byte EndCode = 0x0D;
        private const byte Execute = 0x51;
        private const byte SingleTrigger = 0x5A;
        private const byte RequestSettings = 0x5A;
        private const byte Model = 0x33;
        private const byte GoodReadBeep = 0x42;
        private const byte ErrorBeep = 0x45;
        #endregion

        #region Constants (SE4400 Commands)

        private static class MotorolaSE4400Commands
        {
            public static readonly byte[] START_SESSION = new byte[] { 0x04, 0xe4, 0x04, 0x00, 0xff, 0x14 };
            public static readonly byte[] STOP_SESSION = new byte[] { 0x04, 0xe5, 0x04, 0x00, 0xff, 0x13 };
            public static readonly byte[] CMD_ACK = new byte[] { 0x04, 0xd0, 0x00, 0x00, 0xff, 0x2C };
            public static readonly byte[] SCAN_ENABLE = new byte[] { 0x04, 0xe9, 0x04, 0x00, 0xff, 0x0F };
            public static readonly byte[] PARAM_DEFAULTS = new byte[] { 0x04, 0xC8, 0x04, 0x00, 0xff, 0x30 };
            public static readonly byte[] CAPAB_REQUEST = new byte[] { 0x04, 0xd3, 0x04, 0x00, 0xff, 0x25 };
        }
        #endregion

        #region Properties

        SerialPort _scannerPort; // Contains the current COM-port for the barcode scanner hardware
        ScannerModels _model;


        /// <summary>
        /// Contains the current COM-port for the barcode scanner hardware
        /// </summary>
        public SerialPort ScannerPort
        {
            get
            {
                return _scannerPort;
            }
        }

        /// <summary>
        /// Return the current barcode scanner module power state (VCCL power)
        /// </summary>
        public PowerStates PowerState
        {
            get
            {
                // The value is read from HardwareControl on every call and is not cached here.
                return HardwareControl.BarcodeScannerState;
            }
        }
        #endregion
    }
}
