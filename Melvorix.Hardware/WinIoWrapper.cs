using System;
using System.Runtime.InteropServices;

namespace Melvorix.Hardware
{
    /// <summary>
    /// Represents a wrapper class for the WinIo hardware driver.
    /// </summary>
    public static class WinIoWrapper
    {
        #region Private Members

        /// <summary>
        /// Initializes the user mode portion of raw port and physical memory access.
        /// </summary>
        /// <returns></returns>
        [DllImport("WinIo.dll")]
        private static extern bool InitializeWinIo();

        /// <summary>
        /// Uninitializes the user mode portion of raw port and physical memory access and frees any associated resources.
        /// </summary>
        [DllImport("WinIo.dll")]
        private static extern void ShutdownWinIo();

        #endregion

        #region Public Members

        /// <summary>
        /// Read a raw port value. 
        /// </summary>
        /// <param name="wPortAddr">Specifies which port to read. </param>
        /// <param name="pdwPortVal">Recieves the port value being read.</param>
        /// <param name="bSize">Specifies the size of the port. 1 to read an eight-bit port, 2 a 16-bit port, and 4 a 32-bit port. </param>
        /// <returns></returns>
        [DllImport("WinIo.dll")]
        public static extern bool GetPortVal(Int16 wPortAddr, ref Int32 pdwPortVal, byte bSize);

        /// <summary>
        /// Write a raw port value. 
        /// </summary>
        /// <param name="wPortAddr">Specifies which port to write.</param>
        /// <param name="dwPortVal">Specifies the value that will be written to the specified port.</param>
        /// <param name="bSize">Specifies the size of the port. 1 to write an eight-bit port, 2 a 16-bit port, and 4 a 32-bit port. </param>
        /// <returns></returns>
        [DllImport("WinIo.dll")]
        public static extern bool SetPortVal(Int16 wPortAddr, Int32 dwPortVal, byte bSize);

        #endregion

        /// <summary>
        /// Static constructor to load WinIO.
        /// </summary>
        static WinIoWrapper()
        {
            // Runs on first use of any member. If the driver cannot be initialized, the exception
            // surfaces as TypeInitializationException, and every later call in the AppDomain fails
            // the same way.
            bool ok = InitializeWinIo();

            // Fail if the driver could not be found.
            if (!ok)
            {
                throw new InvalidOperationException("Unable to initialize I/O drvier.");
            }

            // Subscribe to the process exit event.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
        }

        // 
        // Unitializes the WinIO driver.
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Registered only after a successful InitializeWinIo, so shutdown is never called for
            // a driver that did not start.
            ShutdownWinIo();
        }
    }
}
