using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PanaceaLib;
using PanaceaLib.Hardware.Rfid;
using Melvorix.Hardware;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;

namespace RfidReaders
{
    public class Castles : RfidReaderBase
    {
        protected readonly CardReader rfidCardReader;
        
        /// <summary>
        /// Copies the native library beside the program before any call into it has to load it. If
        /// the copy fails, the file already there is used.
        /// </summary>
        static Castles()
        {
            // kopyala dll
            if (!System.IO.File.Exists(Utils.Path() + "casmcard.dll"))
            {
                try
                {
                    System.IO.File.Copy(Utils.Path() + "RfidReaders\\Castles\\casmcard.dll", Utils.Path() + "casmcard.dll");
                }
                catch { } // Existing dependency file should be used.
            }
        }

        public Castles()
        {
            try
            {
                // If the context cannot be established, rfidCardReader stays null and Start
                // returns without polling.
                rfidCardReader = new CardReaderCastles();
            }
            catch { }
        }
        
        /// <summary>
        /// One source per instance. After Stop, a later Start exits at its first check.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        public override void Start()
        {
            // continually cycle through the list of card readers and update
            // based on the status of each.
            if (rfidCardReader == null) return;
            
            List<string> allReaders = null;
            string uniqueId = null;
            Dictionary<string, string> cardHistory = new Dictionary<string, string>();
            
            
            int sleep = 250;

            Task.Factory.StartNew(
            async () =>
            {
                while (true)
                {
                    try
                    {
                        // Cancellation is checked before and after the delay so Stop takes effect
                        // without another poll. The delay itself takes no token, so Stop can wait
                        // up to the current sleep, at most 10 seconds.
                        cts.Token.ThrowIfCancellationRequested();

                        await Task.Delay(sleep);
                        cts.Token.ThrowIfCancellationRequested();

                        allReaders = rfidCardReader.ListCardReaders() ?? new List<string>();

                        // Sleep longer if there is nothing attached to the computer. Otherwise, keep the sleep to the minimum
                        if (allReaders.Count == 0 && sleep < 10000)
                            sleep += 250;
                        else if (allReaders.Count > 0)
                            sleep = 250;

                        // go through the list of readers and check for a card for each
                        foreach (string reader in allReaders)
                        {
                            try
                            {
                                // connect to the card and get its serial number.
                                //   if that fails, either there is no card or the card
                                //   is having issues being recognized
                                if (rfidCardReader.ConnectToCard(reader))
                                {
                                    try
                                    {
                                        uniqueId = rfidCardReader.GetSerial();
                                        rfidCardReader.DisconnectFromCard();
                                        // A card whose serial cannot be read is not reported.
                                        if (uniqueId == null)
                                            continue;
                                        // A connect event fires only when the serial differs from
                                        // the one last recorded for this reader. A card left on
                                        // the reader is reported once, not on every poll.
                                        if (cardHistory.ContainsKey(reader))
                                        {
                                            if (cardHistory[reader] != uniqueId)
                                                OnCardConnected(uniqueId);
                                        }
                                        else
                                            OnCardConnected(uniqueId);
                                    }
                                    catch
                                    {
                                    }

                                    // History is written after every connect that gave a serial, and
                                    // when reading the serial threw. In that case uniqueId still
                                    // holds the value from the previous read.
                                    if (cardHistory.ContainsKey(reader))
                                        cardHistory[reader] = uniqueId;
                                    else
                                        cardHistory.Add(reader, uniqueId);
                                }
                                else
                                {
                                    // Previous card is no longer on the reader. Send one disconnect.
                                    if (cardHistory.ContainsKey(reader))
                                    {
                                        OnCardDisconnected(cardHistory[reader]);
                                        cardHistory.Remove(reader);
                                    }
                                }
                            }
                            catch (Exception) { }

                            // Checked per reader so Stop does not wait for the whole list to be
                            // polled.
                            cts.Token.ThrowIfCancellationRequested();

                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is the only way out of the loop. Every other exception is
                        // swallowed and polling continues.
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }, 
            cts.Token, 
            TaskCreationOptions.LongRunning, 
            TaskScheduler.Default);
        }

        public override void Stop()
        {
            cts.Cancel();
        }
        
        /// <summary>
        /// This class communicates with the card readers through the external casmcard.dll library.
        /// 
        /// On initialization, this class establishes the "context" used by the library
        /// and fails if it cannot be established.
        /// </summary>
        public class CardReaderCastles : CardReader
        {
            const Int32 SCARD_AUTOALLOCATE = -1;
            private const Int32 SCARD_PROTOCOL_T0 = 0x00000001;
            private const Int32 SCARD_PROTOCOL_T1 = 0x00000002;
            private const Int32 SCARD_S_SUCCESS = 0;

            private const Int32 SCARD_SCOPE_SYSTEM = 2;
            private const Int32 SCARD_SCOPE_USER = 0;
            private const Int32 SCARD_SHARE_EXCLUSIVE = 0x00000001;

            /// Values for dwDisposition 
            private const Int32 SCARD_UNPOWER_CARD = 0x0002;

            /// External methods accessed from the external casmcard.dll file
            [DllImport("CASMCARD.DLL")]
            private static extern Int32 CasCLGetSN(IntPtr hCard, byte[] pbCSNBuffer, Int32 cbCSNBufferSize, out Int32 pcbCSNLength);
            
            [DllImport("CASMCARD.DLL")]
            private static extern Int32 CasConnect(IntPtr hContext, string szReader, Int32 dwShareMode, Int32 dwPreferredProtocols, out IntPtr phCard, out IntPtr pdwActiveProtocol);

            [DllImport("CASMCARD.DLL")]
            private static extern Int32 CasDisconnect(IntPtr hCard, Int32 dwDisposition);

            [DllImport("CASMCARD.DLL")]
            private static extern Int32 CasEstablishContext(Int32 dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

            [DllImport("CASMCARD.DLL", CharSet = CharSet.Ansi)]
            private static extern Int32 CasListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, out Int32 pcchReaders);

            [DllImport("CASMCARD.DLL")]
            private static extern Int32 CasReleaseContext(IntPtr hContext);
            private bool IsContextEstablished = false;
            private IntPtr _card;
            private bool _connected;
            private string _currentReader;


            int pcchReaders = -1;
            IntPtr pdwActiveProtocol;
            IntPtr phContext;
            internal CardReaderCastles()
            {
                
                if (!EstablishContext())
                    throw new InvalidOperationException("Unable to establish card reader context.");
            }

            /// <summary>
            /// This method takes the reader name and tries to connect to it
            /// </summary>
            public override bool ConnectToCard(string readerName)
            {
                // Closes any previous card handle first, so at most one card is open at a time.
                this.DisconnectFromCard();
                if (!IsContextEstablished || readerName == "") return false;

                Int32 preferredProtocols = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
                // Exclusive share mode, accepting T0 or T1 (mask 3).
                if (CasConnect(phContext, readerName, SCARD_SHARE_EXCLUSIVE, preferredProtocols, out _card, out pdwActiveProtocol) == SCARD_S_SUCCESS)
                {
                    _currentReader = readerName;
                    _connected = true;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// This method disconnects from the reader if it is connected
            /// </summary>
            public override void DisconnectFromCard()
            {
                if (_connected)
                {
                    // The card is unpowered on release.
                    CasDisconnect(_card, SCARD_UNPOWER_CARD);
                    _connected = false;
                }
            }

            /// <summary>
            /// This method establishes the context for the card readers
            /// </summary>
            private bool EstablishContext()
            {
                if (CasEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out phContext) == SCARD_S_SUCCESS)
                {
                    this.IsContextEstablished = true;
                    return true;
                }

                this.IsContextEstablished = false;
                return false;
            }

            /// <summary>
            /// This method releases the context for the card readers
            /// </summary>
            ~CardReaderCastles()
            {
                // The finalizer is the only place the native card handle and context are released.
                this.DisconnectFromCard();
                this.ReleaseContext();
            }

            public override string GetSerial()
            {
                Int32 actualLength;
                byte[] serialBuffer = new byte[20];

                // Only readers whose name contains "CASTLES" are read, and the match is
                // case-sensitive. Others return null.
                if (!IsContextEstablished || !_connected || IsSupportedContactlessReader(_currentReader) == false) return null;
                if (CasCLGetSN(_card, serialBuffer, serialBuffer.Length, out actualLength) != SCARD_S_SUCCESS) return null;

                StringBuilder serial = new StringBuilder();
                // Two hex digits per byte, using only actualLength bytes of the 20-byte buffer.
                // For example, bytes 04 A1 give "04A1".
                for (Int32 i = 0; i < actualLength; i++)
                    serial.Append(serialBuffer[i].ToString("X2"));

                return serial.ToString();
            }

            private bool IsSupportedContactlessReader(string readerName)
            {
                return readerName.Contains("CASTLES");
            }
            
            public override List<string> ListCardReaders()
            {
                List<string> readerList = new List<string>();

                // Two-call pattern: the first call with no buffer returns the required length, and
                // the second fills a buffer of that size.
                if (this.IsContextEstablished && CasListReaders(phContext, null, null, out pcchReaders) == SCARD_S_SUCCESS)
                {
                    byte[] rawReaders = new byte[pcchReaders];
                    Int32 result = CasListReaders(phContext, null, rawReaders, out pcchReaders);
                    if (result != SCARD_S_SUCCESS)
                    {
                        return readerList;
                    }

                    if (rawReaders == null || rawReaders.Length == 0) return readerList;
                    System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
                    // The list is NUL-separated names ending in an extra NUL. RemoveEmptyEntries
                    // drops the terminators, so "A\0B\0\0" yields A and B.
                    string[] readers = enc.GetString(rawReaders).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < readers.Length; i++) readerList.Add(readers[i]);
                }
                return readerList;
            }

            /// <summary>
            /// This method releases the context established with the card reader library.
            /// </summary>
            private bool ReleaseContext()
            {
                // Makes no native call and returns false when no context was established.
                return this.IsContextEstablished && CasReleaseContext(phContext) == SCARD_S_SUCCESS;
            }
        }
    }
}
