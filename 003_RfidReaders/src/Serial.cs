using System;
using System.IO.Ports;

using PanaceaLib.Hardware.Rfid;
using PanaceaLib;

namespace RfidReaders
{
    public class Serial : RfidReaderBase
    {
        SerialPort sp;
        public Serial()
        {
            sp = new SerialPort("COM7");
            sp.DataReceived += (oo, ee) =>
            {
                // Runs on a SerialPort worker thread; ReadExisting returns only the bytes received
                // so far.
                var id = sp.ReadExisting();
                OnCardConnected(id.Trim(new char[] { '\r', '\n' }));
            };
        }

        public override void Start()
        {
            try
            {
                // An open failure is only logged, and no cards are reported afterwards.
                sp.Open();
            }
            catch (Exception)
            {
                Logger.Debug(GetType().Name, "Failed to connect to serial port", null);
            }
        }

        public override void Stop()
        {
            sp.Close();
            sp.Dispose();
        }
    }
}
