/*
 * Drives a serial-port device through the IHardwareManager interface. Init configures and opens
 * COM6 and attaches a receive handler that reads eight-byte frames, compares their hex text with
 * two fixed frames, writes a seven-byte reply and then records the handset state and raises
 * HandsetStateChanged. The LedState setter writes one of two seven-byte commands on the same port.
 * Init must run before LedState is set or Stop is called, because both use the port it creates.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using PanaceaLib;
using PanaceaLib.Hardware;

namespace Hardware
{
    public class Dranovan : IHardwareManager
    {
        private HardwareStatus _handsetState;
        private HardwareStatus _ledState;
        private SerialPort port;

        public Task Init(string model)
        {
            // The handler below is attached before Open, so it is already in place when the first
            // data arrives.
            port = new SerialPort("COM6");
            port.BaudRate = 9600;
            port.Parity = Parity.Even;
            port.DataBits = 8;
            port.Handshake = Handshake.RequestToSend;
            
            port.DataReceived += (sender, e) =>
            {
                // A frame that arrives in pieces is read once all eight bytes are buffered.
                if (port.BytesToRead < 8)
                    return;
                var frame = new byte[8];
                // Only eight bytes are taken per event. If sixteen arrive together, the second
                // frame stays buffered until another DataReceived event fires.
                port.Read(frame, 0, 8);
                StringBuilder hex = new StringBuilder();
                for (int i = 0; i < frame.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits, so 0x0D gives "0D" and a full
                    // frame gives a 16-character string that is compared as a whole.
                    hex.Append(frame[i].ToString("X2"));
                }

                // A frame matching neither string is consumed and dropped, with no reply and no
                // state change.
                if (hex.ToString() == "1B420200005F0D00")
                {
                    // The reply is written before the state is stored and the event is raised.
                    port.Write(new byte[] { 0x1B, 0x42, 0x0A, 0x81, 0xC0, 0xA8, 0x0D }, 0, 7);
                    _handsetState = HardwareStatus.On;
                    OnHandsetStateChanged();
                }
                else if (hex.ToString() == "1B42020100600D00")
                {
                    port.Write(new byte[] { 0x1B, 0x42, 0x0A, 0x81, 0x03, 0xEB, 0x0D }, 0, 7);
                    _handsetState = HardwareStatus.Off;
                    OnHandsetStateChanged();
                    
                }

            };
           
            port.ReadTimeout = 400;
            port.WriteTimeout = 400;
            try
            {
                port.Open();
            }
            catch (Exception e)
            { }
            return Task.CompletedTask;
        }

       

        public event EventHandler<HardwareStatus> HandsetStateChanged;

        public HardwareStatus LedState
        {
            get { return _ledState; }
            set
            {
                // Any value other than On takes the else branch and is recorded as Off.
                if (value == HardwareStatus.On)
                {
                    // The field is set before the write, so a write that throws still leaves
                    // _ledState changed.
                    _ledState = HardwareStatus.On;
                    try
                    {
                        port.Write(new byte[] { 0x1B, 0x42, 0x04, 0x00, 0x00, 0x61, 0x0D }, 0, 7);
                    }
                    catch (Exception e)
                    {
                    }
                }
                else
                {
                    _ledState = HardwareStatus.Off;
                    try
                    {
                        port.Write(new byte[] { 0x1B, 0x42, 0x04, 0x01, 0x01, 0x63, 0x0D }, 0, 7);
                    }
                    catch (Exception e)
                    {
                    }

                }
            }
        }

        public HardwareStatus HandsetState
        {
            get { return _handsetState; }
        }


        public void StartRinging()
        {
            
        }
        public void StopRinging()
        {
           
        }

        public void SetLcdBacklight(HardwareStatus status)
        {
            
        }

      

        private void OnHandsetStateChanged()
        {
            if (HandsetStateChanged != null)
            {
                // The sender is passed as null, so handlers must read the new state from the event
                // argument.
                HandsetStateChanged(null, _handsetState);
            }
        }


        public bool SpeakersDisabled { get; set; }

        public event EventHandler<HardwareStatus> LcdButtonChange
        {
            // Adding or removing a handler has no effect, so subscribers of this event are never
            // called.
            add { }
            remove { }
        }

        public event EventHandler<HardwareStatus> PowerButtonChange
        {
            add { }
            remove { }
        }

        public HardwareStatus BarcodeScannerState
        {
            get { return HardwareStatus.On; }
            set { }
        }

        public void Stop()
        {
            // Requires Init first; port is null until then.
            port.Close();
            port.Dispose();
        }

        public void SimulateHandsetState(PanaceaLib.Hardware.HardwareStatus status)
        {
        }
    }
}
