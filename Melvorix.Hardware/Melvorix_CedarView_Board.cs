/*
 * Cedarview board built on the ATOM board. Through IHardwareControl it publishes a GPIO table of
 * 48 pin descriptors, covering bits 7 down to 0 on each of ports 0 to 5. It also reports no analog
 * phone, maps every button id to Unknown and names itself Cedarview. Luci and Zivo2 derive from it
 * and override the peripheral and button mapping, while Arie2 builds on Zivo2.
 */
using System.Collections.Generic;

namespace Melvorix.Hardware
{
        internal class Melvorix_CedarView_Board : Melvorix_ATOM_Board, IHardwareControl
        {

            /// <summary>
            /// An explicit interface member, so it is reachable only through an IHardwareControl
            /// reference. Each call builds a new list, and each trailing mask is 1 shifted left by
            /// the bit number; bit 5, for example, gives 0x20.
            /// </summary>
            List<GPIOPortInfo> IHardwareControl.GetGPIOInfo()
            {
                List<GPIOPortInfo> pins = new List<GPIOPortInfo>();
                //APU0
                pins.Add(new GPIOPortInfo() { port = 0, bit = 7, id = "RESERVED", red = true });  // 0x80
                // Ports 0 to 2 set no canSwitch value, unlike every entry on ports 3 to 5, which
                // sets it to false.
                pins.Add(new GPIOPortInfo() { port = 0, bit = 6, id = "BUZ_LEVEL" });       // 0x40
                pins.Add(new GPIOPortInfo() { port = 0, bit = 5, id = "BUZ_MUTE" });        // 0x20
                pins.Add(new GPIOPortInfo() { port = 0, bit = 4, id = "BUZZER" });          // 0x10
                pins.Add(new GPIOPortInfo() { port = 0, bit = 3, id = "REM_HANDSET" });     // 0x08
                pins.Add(new GPIOPortInfo() { port = 0, bit = 2, id = "HANDSET" });         // 0x04
                pins.Add(new GPIOPortInfo() { port = 0, bit = 1, id = "SPEAKER" });         // 0x02
                pins.Add(new GPIOPortInfo() { port = 0, bit = 0, id = "EXT_AUD" });         // 0x01

                //APU1
                pins.Add(new GPIOPortInfo() { port = 1, bit = 7, id = "SPK_OVR" });         // 0x80
                pins.Add(new GPIOPortInfo() { port = 1, bit = 6, id = "GPIO2" });           // 0x40
                pins.Add(new GPIOPortInfo() { port = 1, bit = 5, id = "PWR_LED_GRN" });    // 0x20
                pins.Add(new GPIOPortInfo() { port = 1, bit = 4, id = "INVERTER" });        // 0x10
                pins.Add(new GPIOPortInfo() { port = 1, bit = 3, id = "RESERVED" });        // 0x08
                pins.Add(new GPIOPortInfo() { port = 1, bit = 2, id = "IPS_MIC_MUTE" });   // 0x04
                pins.Add(new GPIOPortInfo() { port = 1, bit = 1, id = "REM_HANDSET_GPO01" });// 0x02
                pins.Add(new GPIOPortInfo() { port = 1, bit = 0, id = "BAR_SCAN" });        // 0x01

                //APU2
                pins.Add(new GPIOPortInfo() { port = 2, bit = 7, id = "BUZ_RING_SEL_B3" }); // 0x80
                // Port 2 gives ring-select and brightness four bits each, listed from the high bit
                // B3 down to B0.
                pins.Add(new GPIOPortInfo() { port = 2, bit = 6, id = "BUZ_RING_SEL_B2" }); // 0x40
                pins.Add(new GPIOPortInfo() { port = 2, bit = 5, id = "BUZ_RING_SEL_B1" }); // 0x20
                pins.Add(new GPIOPortInfo() { port = 2, bit = 4, id = "BUZ_RING_SEL_B0" }); // 0x10
                pins.Add(new GPIOPortInfo() { port = 2, bit = 3, id = "LCD_BRIGHT_B3" });   // 0x08
                pins.Add(new GPIOPortInfo() { port = 2, bit = 2, id = "LCD_BRIGHT_B2" });   // 0x04
                pins.Add(new GPIOPortInfo() { port = 2, bit = 1, id = "LCD_BRIGHT_B1" });   // 0x02
                pins.Add(new GPIOPortInfo() { port = 2, bit = 0, id = "LCD_BRIGHT_B0" });   // 0x01

                //APU3
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 7, id = "KEY_CH+" });         // 0x80
                // Every port 3 entry sets canSwitch to false.
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 6, id = "KEY_CH-" });         // 0x40
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 5, id = "KEY_TV" });          // 0x20
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 4, id = "KEY_INFO" });        // 0x10
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 3, id = "KEY_MENU" });        // 0x08
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 2, id = "KEY_PHONE" });       // 0x04
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 1, id = "KEY_VOL+" });        // 0x02
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 0, id = "KEY_VOL-" });        // 0x01

                //APU4
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 7, id = "HANDSET_HOOK" });         // 0x80
                // Port 4 entries also set canSwitch to false. Their ids are used as written,
                // including "KEY_ DET".
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 6, id = "REM_HANDSET_HOOK" });     // 0x40
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 5, id = "AUD_JACK_SENSE" });       // 0x20
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 4, id = "MIC_JACK_SENSE" });        // 0x10
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 3, id = "RESERVED" });              // 0x08
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 2, id = "ATTN" });                  // 0x04
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 1, id = "KEY_ DET" });              // 0x02
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 0, id = "KEY_POWER" });             // 0x01

                //APU5
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 7, red = true });  // 0x80
                // Bits 7 to 2 of port 5 set enabled to false and carry no id. Bit 7 is also marked
                // red.
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 6 });    // 0x40
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 5 });   // 0x20
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 4 });  // 0x10
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 3 });  // 0x08
                pins.Add(new GPIOPortInfo() { canSwitch = false, enabled = false, port = 5, bit = 2 });  // 0x04
                // This entry, port 5 bit 7 and port 0 bit 7 are the only three entries in the
                // table marked red.
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 5, bit = 1, id = "RESERVED", red = true });         // 0x02
                pins.Add(new GPIOPortInfo() { canSwitch = false, port = 5, bit = 0, id = "REM_HANDSET_GPI1" });    // 0x01

                // The list order is port 0 to 5, and within each port bit 7 down to bit 0.
                return pins;
            }


            public override bool AnalogPhoneSupported()
            {
                // This false holds for every board deriving from this one, since none of them
                // overrides it.
                return false;  // analog phone removed on Ceder View and above
            }

            /// <summary>
            /// Every id gives Unknown here. Zivo2 overrides this with a real mapping and Arie2
            /// remaps it again, while Luci overrides it to return Unknown as well.
            /// </summary>
            protected override HardwareButtons IdToHardwareButton(int id)
            {
                return HardwareButtons.Unknown;
            }

            public override Boards BoardName
            {
                get
                {
                    // The derived boards do not override this, so they also report Cedarview.
                    return Boards.Cedarview;
                }
            }
        }
}
