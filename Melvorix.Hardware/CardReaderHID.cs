/*
 * Implements CardReader over the Windows PC/SC API in WINSCARD.DLL. The constructor opens a
 * system-scope context into _context and only logs when that fails, so later calls may run with an
 * unusable context. ConnectToCard opens a shared connection and records the card handle and
 * negotiated protocol. GetSerial needs both: it sends a fixed five-byte command through
 * SCardTransmit and formats the reply bytes that precede the status word. The finalizer
 * disconnects before releasing the context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Melvorix.Hardware
{
    public class CardReaderHID : CardReader
    {
        private const uint SCARD_SCOPE_SYSTEM = 2;
        private const int SCARD_AUTOALLOCATE = -1;

        private const int SCARD_S_SUCCESS = 0;

        /// <summary>
        /// Context handle from the constructor, shared by ListCardReaders and ConnectToCard and
        /// released in the finalizer.
        /// </summary>
        IntPtr _context;
        IntPtr _card;
        private bool _connected;
        private const Int32 SCARD_SHARE_EXCLUSIVE = 1;
        private const Int32 SCARD_SHARE_SHARED = 2;
        private const Int32 SCARD_PROTOCOL_T0 = 1;
        private const Int32 SCARD_PROTOCOL_T1 = 2;
        private const Int32 SCARD_LEAVE_CARD = 0;
        /// <summary>
        /// Active protocol reported by SCardConnectA. GetSerial copies it into the request header
        /// so the transmit uses the negotiated protocol.
        /// </summary>
        private UInt32 _protocol;

        public CardReaderHID()
            : base()
        {
          // Uses system scope, unlike CardReaderCastles, which opens a user-scope context.
          int rc = SCardEstablishContext(SCARD_SCOPE_SYSTEM, 0, 0, out _context);

          // Failure is logged only; no exception is thrown and the object is still built.
          if (rc < 0) 
          {
                Console.WriteLine("Card Reader: Could not establish context");
          } 
          Console.WriteLine("Card Reader: Established context");
        }

        [DllImport("WINSCARD.DLL", SetLastError = false)]
        internal static extern int SCardEstablishContext(
                UInt32 dwScope,
                int pvReserved1,
                int pvReserved2,
                out IntPtr phContext
                );

        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, SetLastError = false)]
        internal static extern int SCardListReadersA(
                IntPtr hContext, //SCARDCONTEXT
                byte[] mszGroups,
                byte[] mszReaders,
                out Int32 pcchReaders
            );

        /// <summary>
        /// Sequential layout matches the native header: the protocol first, then the header length.
        /// As a class, it is marshaled to native code as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SCARD_IO_REQUEST
        {
            internal UInt32 dwProtocol;
            internal UInt32 cbPciLength;

            public SCARD_IO_REQUEST()
            {
              dwProtocol = 0;
            }
        }

        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, SetLastError = false)]
        internal static extern int SCardDisconnect(
                IntPtr hCard,
                UInt32 dwDisposition
            );

        /// <summary>
        /// The reader name is marshaled as an ANSI string to match the A entry point.
        /// </summary>
        [DllImport("WINSCARD.DLL", CharSet = CharSet.Auto, SetLastError = false)]
        internal static extern int SCardConnectA(
                IntPtr hContext,
                [MarshalAs(UnmanagedType.LPStr)]String szReader,
                UInt32 dwShareMode,
                UInt32 dwPreferredProtocols,
                out IntPtr phCard,
                out UInt32 pdwActiveProtocol
            );

        [DllImport("WINSCARD.DLL", SetLastError = false)]
        internal static extern int SCardTransmit(
                IntPtr hCard,
                SCARD_IO_REQUEST pioSendPci,
                [In]
                byte[] pbSendBuffer,
                UInt32 cbSendLength,
                SCARD_IO_REQUEST pioRecvPci,
                [In, Out]
                byte[] pbRecvBuffer,
                ref UInt32 pcbRecvLength
            );

        [DllImport("WINSCARD.DLL", SetLastError = false)]
        private static extern int SCardReleaseContext(
                IntPtr phContext
                );

        public override List<String> ListCardReaders()
        {

            List<String> readers = new List<string>();

            //readers length returned from SCardListReaders
            Int32 pcchReaders = -1;

            // With a null buffer, the call only reports the required size in pcchReaders.
            Int32 result = SCardListReadersA(_context, null, null, out pcchReaders);

            if (result == 0)
            {

                Byte[] rawReaders = new Byte[pcchReaders];

                result = SCardListReadersA(_context, null, rawReaders, out pcchReaders);
                if ((result == 0) && (rawReaders != null) && (rawReaders.Length > 0))
                {
                    //convert to string
                    System.Text.ASCIIEncoding encode = new System.Text.ASCIIEncoding();
                    // Splits the NUL-separated multi-string, so "A\0B\0\0" yields ["A","B"].
                    string[] readerNames = encode.GetString(rawReaders).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < readerNames.Length; i++)
                    {
                        readers.Add(readerNames[i]);
                    }
                }
            }            
            // Empty when either native call fails or no names are present.
            return readers ;
        }



        public override void DisconnectFromCard()
        {
            if (_connected)
            {
                // The card is left in its current state rather than unpowered, and the return code
                // is ignored.
                SCardDisconnect(_card, SCARD_LEAVE_CARD);
            }
            // Cleared whether or not a connection existed.
            _connected = false;
        }


        public override bool ConnectToCard(string card)
        {
            // Any previous card handle is released before _card is overwritten.
            DisconnectFromCard();
            // Shared mode lets other programs keep using the reader, and T1 | T0 = 3 accepts
            // either protocol.
            int rc = SCardConnectA(_context, card, SCARD_SHARE_SHARED, (uint)(SCARD_PROTOCOL_T1 | SCARD_PROTOCOL_T0), out _card, out _protocol);
            if (rc == SCARD_S_SUCCESS)
            {
                _connected = true;
            }
            else
            {
                _connected = false;
            }
            // A failed connect still leaves _connected false, because the earlier disconnect
            // already cleared it.
            return _connected;
        }


        public override string GetSerial()
        {
            if (!_connected)
            {
                return null;
            }
            string result = null;
            SCARD_IO_REQUEST m_SendPci = new SCARD_IO_REQUEST();
            m_SendPci.dwProtocol = _protocol;
            // 8 is the size of the two UInt32 fields, 4 bytes each.
            m_SendPci.cbPciLength = 8;
            byte[] bytSendBuf = new byte[] { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
            // 256-byte receive buffer. bytRecBufLen goes in as its capacity and comes back as the
            // number of bytes received.
            byte[] bytRecBuf = new byte[256];
            UInt32 bytRecBufLen = 256;
            
            // The same header serves as both send and receive PCI, and 5 is the length of
            // bytSendBuf.
            Int32 rc = SCardTransmit(_card, m_SendPci, bytSendBuf, 5,m_SendPci, bytRecBuf, ref bytRecBufLen);

            // The reply ends with the status word, 90 00 when the card gave its serial.
            if ((rc == 0) && (bytRecBufLen > 2) && (bytRecBufLen < 1000) && bytRecBuf[bytRecBufLen - 2] == 0x90 && bytRecBuf[bytRecBufLen - 1] == 0x00)
            {
                // The check bytRecBufLen > 2 ensures at least one byte precedes the status word.
                // With 9 bytes received, indexes 7 and 8 hold 90 00 and the loop formats bytes 0
                // to 6.
                StringBuilder serial = new StringBuilder();
                // Every byte before the status word is formatted in the same "0x.. " form as CardReaderCastles.
                for (int j = 0; j < bytRecBufLen - 2; j++)
                {
                    serial.Append("0x" + bytRecBuf[j].ToString("X") + " ");
                }
                result = serial.ToString();
            }
            // Null when the transmit fails or the reply does not end in 90 00.
            return result;
        }

        /// <summary>
        /// Disconnects first, because the card handle depends on the context released next.
        /// </summary>
        ~CardReaderHID()
        {
            DisconnectFromCard();
            SCardReleaseContext(_context);
        }
    }
}
