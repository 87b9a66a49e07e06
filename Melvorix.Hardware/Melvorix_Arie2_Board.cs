/*
 * Board variant built on the Zivo2 board. It reports no magstripe reader, keeps barcode support
 * and remaps the button ids.
 */
namespace Melvorix.Hardware
{
    /// <summary>
    /// Aries 2 Board drivers
    /// </summary>
    class Melvorix_Arie2_Board : Melvorix_Zivo2_Board
    {

        public override bool MagstripeReaderSupported()
        {
            return false;
        }

        public override bool BarcodeScannerSupported()
        {
            return true;
        }

        /// <summary>
        /// Ids 0, 1, 6 and 7 map as on Zivo2, while 2 to 5 map to Back, Forward, Stop and PlayPause
        /// instead of Phone, Menu, Info and TV. Every other id, negative ones included, gives
        /// Unknown.
        /// </summary>
        protected override HardwareButtons IdToHardwareButton(int id)
        {
            switch (id)
            {
                case 0: return HardwareButtons.VolumeDown;
                case 1: return HardwareButtons.VolumeUp;
                case 2: return HardwareButtons.Back;
                case 3: return HardwareButtons.Forward;
                case 4: return HardwareButtons.Stop;
                case 5: return HardwareButtons.PlayPause;
                case 6: return HardwareButtons.ChannelDown;
                case 7: return HardwareButtons.ChannelUp;
            }
            return HardwareButtons.Unknown;
        }


    }
}
