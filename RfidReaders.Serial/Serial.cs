using System;
using System.IO.Ports;

using PanaceaLib.Hardware.Rfid;
using PanaceaLib;

namespace RfidReaders
{
    public class Serial : RfidReaderBase
    {
        SerialPort port;
        /// <summary>
        /// Holds the tail of incoming text that has no line ending yet, across DataReceived calls.
        /// </summary>
        string received = "";
        public Serial()
        {
            port = new SerialPort("COM7");
            port.DataReceived += (sender, e) =>
            {
                // Runs on a SerialPort worker thread; ReadExisting returns only the bytes received
                // so far, so they are kept until the line ends.
                received += port.ReadExisting();
                int end;
                // Each CR or LF ends an id, so "AB12\r\nCD" yields "AB12", then an empty piece
                // that is skipped, and leaves "CD" waiting.
                while ((end = received.IndexOfAny(new char[] { '\r', '\n' })) >= 0)
                {
                    var id = received.Substring(0, end);
                    received = received.Substring(end + 1);
                    // Skips the empty piece that appears between CR and LF.
                    if (id.Length > 0)
                        OnCardConnected(id);
                }
            };
        }

        public override void Start()
        {
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                // A failed open is only logged, so the caller gets no exception and no cards
                // arrive.
                Logger.Debug(GetType().Name, "Failed to connect to serial port", null);
            }
        }

        public override void Stop()
        {
            port.Close();
            port.Dispose();
        }
    }
}
