/*
 * Cedarview-based board that reports magstripe and barcode support. It maps button ids 0 to 7 to
 * volume, phone, menu, info, TV and channel buttons. Any other id, negative ones included, becomes
 * Unknown. Arie2 derives from this board and overrides all three members.
 */
namespace Melvorix.Hardware
{
    internal class Melvorix_Zivo2_Board : Melvorix_CedarView_Board
    {
        public override bool MagstripeReaderSupported()
        {
            return true;
        }

        public override bool BarcodeScannerSupported()
        {
            return true;
        }
        protected override HardwareButtons IdToHardwareButton(int id)
        {
            switch (id)
            {
                case 0: return HardwareButtons.VolumeDown;
                case 1: return HardwareButtons.VolumeUp;
                case 2: return HardwareButtons.Phone;
                case 3: return HardwareButtons.Menu;
                case 4: return HardwareButtons.Info;
                case 5: return HardwareButtons.TV;
                case 6: return HardwareButtons.ChannelDown;
                case 7: return HardwareButtons.ChannelUp;
            }
            return HardwareButtons.Unknown;
        }
    }
}
