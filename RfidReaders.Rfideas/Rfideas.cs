/*
 * Polls a USB RFID reader through pcProxDLLAPI on a long-running background task and turns its
 * reads into the base class's card-connected and card-disconnected events. The static constructor
 * first copies pcProxAPI.dll from the RfidReaders\Rfideas subfolder into the program path if it is
 * absent there. Start launches the loop, and Stop cancels the shared token that the loop checks
 * around each wait.
 */
namespace RfidReaders
{
    using PanaceaLib;
    using PanaceaLib.Hardware.Rfid;
    using System;
    using System.IO;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Threading.Tasks;

    public class Rfideas : RfidReaderBase
    {
        /// <summary>
        /// Any copy failure is swallowed, leaving the file absent without an error.
        /// </summary>
        static Rfideas()
        {
            if (!File.Exists(Utils.Path() + "pcProxAPI.dll"))
            {
                try
                {
                    File.Copy(Utils.Path() + @"RfidReaders\Rfideas\pcProxAPI.dll", Utils.Path() + "pcProxAPI.dll");
                }
                catch
                {
                }
            }
        }

        public bool HasStarted { get; set; } = false;

        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Device polling worker thread.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override void Start()
        {
            Task.Factory.StartNew(async () =>
            {
                // Pause between cycles. Each failed connect adds 250 ms while it is below 10000,
                // so it climbs 550, 800, … and stops at 10050 after 38 misses. A successful
                // connect resets it to 550.
                int sleep = 550;
                string id = "";
                // Null means no card is present, so OnCardConnected fires once per new id rather
                // than on every poll.
                string prevUniqueId = null;
                while (true)
                {
                    try
                    {
                        if (pcProxDLLAPI.usbConnect() > 0)
                        {
                            sleep = 550;
                            cts.Token.ThrowIfCancellationRequested();
                            await Task.Delay(sleep);
                            cts.Token.ThrowIfCancellationRequested();
                            int length;
                            // The count is divided by 8 to get the number of bytes read, so 26
                            // gives 3 bytes (6 hex characters) and any remainder is dropped.
                            if ((length = pcProxDLLAPI.getActiveID(255)) > 0)
                            {
                                id = "";
                                for (short i = 0; i < length / 8; i++)
                                {
                                    id += pcProxDLLAPI.getActiveID_byte(i).ToString("X2");
                                }

                                // A different card read with no empty poll in between raises only
                                // a connect, with no disconnect for the old id.
                                if (id != prevUniqueId)
                                {
                                   OnCardConnected(id);
                                }

                                prevUniqueId = id;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(prevUniqueId))
                                {
                                    OnCardDisconnected(prevUniqueId);
                                }

                                prevUniqueId = null;
                            }
                        }
                        else
                        {
                            if (sleep < 10000)
                            {
                                sleep += 250;
                            }
                        }

                        // Runs on every cycle, even when the connect failed.
                        pcProxDLLAPI.USBDisconnect();
        
                        cts.Token.ThrowIfCancellationRequested();
                        // The delays don't take the token, so Stop takes effect only after the
                        // current wait of up to sleep ms.
                        await Task.Delay(sleep);
                        cts.Token.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch 
                    { 
                        // Other errors retry immediately, with no delay before the next connect.
                        pcProxDLLAPI.USBDisconnect();
                    }
                }

            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public override void Stop()
        {
            cts.Cancel();
        }
    }
}
