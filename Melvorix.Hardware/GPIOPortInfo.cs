/*
 * Holds one GPIO port's settings as plain public fields; the constructor fills the defaults of
 * port 0, bit 0, enabled, switchable, not red and id "UNKNOWN".
 */
namespace Melvorix.Hardware
{
    /// <summary>
    /// Represents a GPIO port info on a given platform.
    /// </summary>
    public class GPIOPortInfo
    {
        #region Public Members

        public bool enabled;
        public int port;
        public int bit;
        public string id;
        public bool red;
        public bool canSwitch;

        #endregion

        public GPIOPortInfo()
        {
            this.port = 0x00;
            this.bit = 0x00;
            this.enabled = true;
            this.id = "UNKNOWN";
            this.red = false;
            this.canSwitch = true;
        }
    }
}
