/*
 * Drives card readers through the native CASMCARD.DLL calls, which take the same kinds of handles
 * and flags as PC/SC. The constructor opens a user-scope context and throws if that fails, so
 * every instance starts with phContext set. ListCardReaders and ConnectToCard use that context. A
 * successful ConnectToCard stores the card handle and reader name, which GetSerial then needs.
 * GetSerial reads the serial only on readers whose name contains "CASTLES". The finalizer
 * disconnects any card before releasing the context, because the card handle belongs to that
 * context.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace Melvorix.Hardware
{
    public class CardReaderCastles : CardReader
    {
        private const int SCARD_S_SUCCESS = 0;
        private const int SCARD_SCOPE_USER = 0;
        private const int SCARD_SCOPE_SYSTEM = 2;
        private const int SCARD_AUTOALLOCATE = -1;
        private const int SCARD_UNPOWER_CARD = 2;
        private const int SCARD_SHARE_EXCLUSIVE = 1;
        private const int SCARD_PROTOCOL_T0 = 1;
        private const int SCARD_PROTOCOL_T1 = 2;
        
        /// <summary>
        /// Set only by EstablishContext. ListCardReaders, ConnectToCard, GetSerial and
        /// ReleaseContext check it before passing phContext to native code.
        /// </summary>
        private bool IsContextEstablished;
        private IntPtr phContext;
        private IntPtr pdwActiveProtocol;
        /// <summary>
        /// Card handle from CasConnect. It is meaningful only while _connected is true, and
        /// DisconnectFromCard hands it to CasDisconnect.
        /// </summary>
        private IntPtr _card;
        private bool _connected;
        /// <summary>
        /// Set on each successful connect and not cleared on disconnect. GetSerial tests it for the
        /// "CASTLES" marker.
        /// </summary>
        private string _currentReader;


        [DllImport("CASMCARD.DLL", SetLastError = false)]
        static extern int CasEstablishContext(int dwScope,
            IntPtr pvReserved1,
            IntPtr pvReserved2,
            out IntPtr phContext);

        [DllImport("CASMCARD.DLL", SetLastError = false)]
        static extern int CasReleaseContext(IntPtr hContext);

        /// <summary>
        /// Called twice by ListCardReaders. With a null mszReaders it only reports the needed size
        /// in pcchReaders; with a buffer it fills in the names.
        /// </summary>
        [DllImport("CASMCARD.DLL", CharSet = CharSet.Ansi, SetLastError = false)]
        static extern int CasListReaders(
            IntPtr hContext, //SCARDCONTEXT
            byte[] mszGroups,
            byte[] mszReaders,
            out Int32 pcchReaders);

        [DllImport("CASMCARD.DLL", SetLastError = false)]
        static extern int CasConnect(IntPtr hContext,
            String szReader,
            Int32 dwShareMode,
            Int32 dwPreferredProtocols,
            out IntPtr phCard,
            out IntPtr pdwActiveProtocol);

        /// <summary>
        /// Writes up to cbCSNBufferSize serial bytes into pbCSNBuffer and reports how many it wrote
        /// through pcbCSNLength.
        /// </summary>
        [DllImport("CASMCARD.DLL", SetLastError = false)]
        static extern Int32 CasCLGetSN(IntPtr hCard,
            byte[] pbCSNBuffer,
            Int32 cbCSNBufferSize,
            out Int32 pcbCSNLength);


        [DllImport("CASMCARD.DLL", SetLastError = false)]
        static extern Int32 CasDisconnect(IntPtr hCard, Int32 dwDisposition);

        //readers length returned from CasListReaders
        private Int32 pcchReaders = -1;

        /// <summary>
        /// Throwing here means no instance ever exists without an established context.
        /// </summary>
        internal CardReaderCastles()
            : base()
        {

            //try and establish a context
            bool result = EstablishContext();
            if (!result)
            {
                throw new InvalidOperationException("Unable to establish card reader context.");
            }
        }

        /// <summary>
        /// Disconnect must come first, since the card handle is tied to the context that
        /// ReleaseContext closes.
        /// </summary>
        ~CardReaderCastles()
        {
            DisconnectFromCard();
            ReleaseContext();
        }

        private bool EstablishContext()
        {
            int result;
            // Opens the context in user scope; phContext is filled only when the call returns
            // success.
            result = CasEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out phContext);
            if (result == SCARD_S_SUCCESS)
            {
                IsContextEstablished = true;
                return true;
            }
            else
            {
                IsContextEstablished = false;
                return false;
            }
        }

        /// <summary>
        /// Returns false when no context was opened or the native release fails.
        /// IsContextEstablished is left as it was.
        /// </summary>
        private bool ReleaseContext()
        {
            if (IsContextEstablished)
            {
                int result = CasReleaseContext(phContext);
                if (result == SCARD_S_SUCCESS)
                {
                    return true;
                }
            }
            return false;
        }

        public override List<string> ListCardReaders()
        {
            
            List<String> readers = new List<string>();

            if (IsContextEstablished)
            {

                // The null buffer makes this a size query; the reader count comes back in
                // pcchReaders.
                Int32 result = CasListReaders(phContext, null, null, out pcchReaders);                

                if (result == 0)
                {

                    // The buffer is sized to the count from the first call, so the second call
                    // receives the whole list.
                    Byte[] rawReaders = new Byte[pcchReaders];

                    result = CasListReaders(phContext, null, rawReaders, out pcchReaders);

                    if (result == 0)
                    {
                        System.Console.WriteLine("List readerds result: " + result.ToString());
                        System.Console.WriteLine("Readers length: " + rawReaders.Length.ToString());
                        System.Console.WriteLine("Readers Structure Size: " + pcchReaders.ToString());
                    
                        if ((rawReaders != null) && (rawReaders.Length > 0))
                        {
                            //convert to string
                            System.Text.ASCIIEncoding encode = new System.Text.ASCIIEncoding();
                            // The names come back as NUL-separated strings ending in an extra NUL.
                            // For example, "A\0B\0\0" splits to ["A","B"] because
                            // RemoveEmptyEntries drops the empty pieces.
                            string[] readerNames = encode.GetString(rawReaders).Split(new char[] {'\0'}, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < readerNames.Length; i++)
                            {
                                readers.Add(readerNames[i]);
                            }

                            foreach (String readerName in readerNames)
                            {
                                System.Console.WriteLine("Readers: " + readerName);
                            }
                        }
                    }
                }                            
            }
            // The list is empty when there is no context or either native call fails.
            return readers;
        }

        private bool IsSupportedContactlessReader(string readerName)
        {

            // A case-sensitive match. GetSerial calls this only after checking _connected, so
            // _currentReader has already been set by a successful ConnectToCard.
            return readerName.Contains("CASTLES");

        }


        public override bool ConnectToCard(string readerName)
        {
            // Any previous card is dropped first, so its handle in _card is released before the
            // new connect overwrites it.
            DisconnectFromCard();

            if ((IsContextEstablished) && (readerName != ""))
            {
                // T0 | T1 is 1 | 2 = 3, which lets the reader settle on either protocol.
                Int32 protocols = (SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1);
                // Exclusive share mode keeps other users off the card until DisconnectFromCard.
                Int32 result = CasConnect(phContext, readerName, SCARD_SHARE_EXCLUSIVE, protocols, out _card, out pdwActiveProtocol);
                System.Console.WriteLine("Connect to card: " + result.ToString());
                if (result == 0)
                {
                    _currentReader = readerName;
                    _connected = true;
                    return true;
                }
            }

            return false;
        }


        public override string GetSerial()
        {

            // A 20-byte buffer whose full length is offered to CasCLGetSN.
            byte[] output = new byte[20];

            if (IsContextEstablished && _connected && IsSupportedContactlessReader(_currentReader))
            {

                Int32 serialLen;
                Int32 result = CasCLGetSN(_card, output, output.Length, out serialLen);


                if (result == 0)
                {

                    StringBuilder serial = new StringBuilder();
                    // Only the serialLen bytes actually written are formatted. Hex is unpadded, so
                    // bytes 0x04 and 0xA3 give "0x4 0xA3 ", with a trailing space.
                    for (int j = 0; j < serialLen; j++)
                    {
                        serial.Append("0x" + output[j].ToString("X") + " ");
                    }

                    return serial.ToString();
                }

                
            }
            // Null when there is no context, no connection, an unsupported reader, or a failed
            // serial read.
            return null;
         
        }

        public override void DisconnectFromCard()
        {
            if (_connected)
            {
                // The card is unpowered on disconnect and the return code is ignored. _card keeps
                // its old value, but _connected now guards it.
                CasDisconnect(_card, SCARD_UNPOWER_CARD);
                _connected = false;
            }
        }





    }
}
