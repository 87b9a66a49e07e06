/*
 * Cedarview-based board that reports no magstripe reader and no barcode scanner, and maps every
 * button id to Unknown.
 */
namespace Melvorix.Hardware
{
    internal class Melvorix_Luci_Board : Melvorix_CedarView_Board
    {
        public override bool MagstripeReaderSupported()
        {
            return false;
        }

        public override bool BarcodeScannerSupported()
        {
            return false;
        }

        protected override HardwareButtons IdToHardwareButton(int id)
        {
            return HardwareButtons.Unknown;
        }
    }
}
