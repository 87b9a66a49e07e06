using System;
using System.Text;
using System.IO.Ports;


namespace Melvorix.Hardware
{
    /// <summary>
    /// Represents an embedded magnetic stripe reader.
    /// </summary>
    public class MagStripeReader
    {

        /// <summary>
        /// Occurs when data is received over the serial port.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Occurs when an error is received over the serial port.
        /// </summary>
        public event EventHandler<ErrorReceivedEventArgs> ErrorReceived;

        private SerialPort _readerPort;
        /// <summary>
        /// Holds characters across DataReceived calls, since one swipe can arrive in several
        /// chunks. It is replaced after each record is raised.
        /// </summary>
        private StringBuilder _readBuffer = new StringBuilder();

        /// <summary>
        /// Creates a new magnetic stripe reader object.
        /// </summary>
        /// <param name="readerPort">The <see cref="SerialPort"/> containing the magnetic stripe reader.</param>
        internal MagStripeReader(SerialPort readerPort)
        {
            if (readerPort != null)
            {
                _readerPort = readerPort;

                // Handlers are attached before the test open, so they are already in place
                // whenever the caller opens the port.
                _readerPort.DataReceived += new SerialDataReceivedEventHandler(_readerPort_DataReceived);
                _readerPort.ErrorReceived += new SerialErrorReceivedEventHandler(_readerPort_ErrorReceived);

                try
                {
                    // Open then Close only proves the port can be opened, and the port is left
                    // closed. The caller must open ReaderPort before swipes or QueryReaderID
                    // replies can arrive. Any open failure propagates, and no reader is created.
                    _readerPort.Open();
                    _readerPort.Close();
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("No valid COM port provided.");
            }
        }

        /// <summary>
        /// The finalizer only closes a port that is still open; it does not detach the event
        /// handlers.
        /// </summary>
        ~MagStripeReader()
        {
            // close port if user missed it
            if (_readerPort != null && _readerPort.IsOpen == true)
            {
                _readerPort.Close();
                _readerPort = null;
            }
        }

        // 
        // Used to check for errors over the serial port.
        void _readerPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            OnErrorReceived
             (new ErrorReceivedEventArgs(e.EventType));
        }

        //
        // Used to check for incoming data over the serial port.
        void _readerPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on a SerialPort worker thread, so DataReceived handlers run there too.
            string data = _readerPort.ReadExisting();

            foreach (char c in data)
            {
                // See if we got a control character indicating end of scan data
                if (Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.Control)
                {
                    // Any control character ends a record and is dropped. Runs of control
                    // characters raise nothing extra: "ABC\r\nDEF\r\n" gives two records, "ABC"
                    // and "DEF".
                    if (_readBuffer.Length > 0)
                    {
                        OnDataReceived(new DataReceivedEventArgs(_readBuffer.ToString()));
                        _readBuffer = new System.Text.StringBuilder();
                    }
                }
                else
                {
                    _readBuffer.Append(c);
                }
            }
        }

        /// <summary>
        /// Raises the error received event.
        /// </summary>
        /// <param name="e">Provides the base for the class <see cref="ErrorReceivedEventArgs"/></param>
        protected void OnErrorReceived(ErrorReceivedEventArgs e)
        {
            EventHandler<ErrorReceivedEventArgs> handler = ErrorReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the data received event.
        /// </summary>
        /// <param name="e"><see cref="DataReceivedEventArgs"/> that contains magnetic stripe reader data.</param>
        protected void OnDataReceived(DataReceivedEventArgs e)
        {
            EventHandler<DataReceivedEventArgs> handler = DataReceived;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Gets the serial port of the reader.
        /// </summary>
        public SerialPort ReaderPort
        {
            get
            {
                return _readerPort;
            }
        }

        /// <summary>
        /// Sends the asynchronous command to the reader for product ID.  No response will be generated if the serial port is not open.
        /// </summary>
        public void QueryReaderID()
        {
            if (_readerPort != null && _readerPort.IsOpen == true)
            {
                // Sent only while the port is open. Any reply comes back through DataReceived and
                // is split on control characters like swipe data.
                byte[] data = { 0x02, 0x44, 0x0D };

                _readerPort.Write(data, 0, data.Length);
            }
        }
    }
}
