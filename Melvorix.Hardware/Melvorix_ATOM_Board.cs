/*
 * Drives a board's discrete I/O through six consecutive byte-wide ports starting at 0x0220,
 * exposing each output bit as an On/Off, level or hook property and each input bit as a read-only
 * property. All port access goes through WinIoWrapper. Single-bit reads fetch one byte and test a
 * bit with HardwareControlHelper.GetBit. Single-bit writes read the byte first, change one bit
 * with SetBit and write the whole byte back, so the other seven bits keep their current values.
 * IO_PORT_3 is split into two nibbles, LCD brightness in the low four bits and buzzer tone in the
 * high four, and each is updated without disturbing the other. The constructor tries once to
 * create two serial devices and keeps null for any that fails, while GetGPIOInfo returns a fixed
 * table naming every bit for a GPIO view.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Melvorix.Hardware
{
    // ReSharper disable InconsistentNaming
    class Melvorix_ATOM_Board : IHardwareControl
    {
        /// <summary>
        /// Six consecutive port addresses holding one byte each; every read and write in this class
        /// passes a size of 1 to WinIoWrapper.
        /// </summary>
        protected const short IO_PORT_1 = 0x0220;
        protected const short IO_PORT_2 = 0x0221;
        protected const short IO_PORT_3 = 0x0222;
        protected const short IO_PORT_4 = 0x0223;
        protected const short IO_PORT_5 = 0x0224;
        protected const short IO_PORT_6 = 0x0225;

        /// <summary>
        /// Bit positions within the byte at IO_PORT_1, used by the audio routing, buzzer and PSTN
        /// hook properties.
        /// </summary>
        private enum IoPort1BitIndex
        {
            EXT_AUD = 0,
            SPEAKER = 1,
            HANDSET = 2,
            REM_HANDSET = 3,
            BUZZER = 4,
            BUZ_MUTE = 5,
            BUZ_LEVEL = 6,
            PSTN_HOOK = 7,
        }

        /// <summary>
        /// Bit positions within the byte at IO_PORT_2, used by the barcode scanner, IPS, LCD
        /// inverter and speaker override properties.
        /// </summary>
        private enum IoPort2BitIndex
        {
            BAR_SCAN = 0,
            REM_HANDSET_GPO1 = 1,
            IPS_MIC_MUTE = 2,
            IPS_ENABLE = 3,
            INVERTER = 4,
            GPO1 = 5,
            GPO2 = 6,
            SPK_OVR = 7,
        }

        /// <summary>
        /// Input bit positions within the byte at IO_PORT_5, read by PressedHardwareButtons and by
        /// the detection and hook properties.
        /// </summary>
        private enum IoPort5BitIndex
        {
            KEY_POWER = 0,
            KEY_DET = 1,
            ATTN = 2,
            IPS_DET = 3,
            MIC_JACK_SENSE = 4,
            AUD_JACK_SENSE = 5,
            REM_HANDSET_HOOK = 6,
            HANDSET_HOOK = 7,
        }

        /// <summary>
        /// Stays null when the constructor could not create the device, and is exposed as-is
        /// through BarcodeScannerDevice.
        /// </summary>
        private BarcodeScanner _barcodeScanner;
        private MagStripeReader _magStripeReader;

        /// <summary>
        /// Each device is created in its own try block, so a failure on one serial port does not
        /// stop the other from being created. Any exception leaves that field null, so callers of
        /// BarcodeScannerDevice and MagStripeReaderDevice must check for null.
        /// </summary>
        public Melvorix_ATOM_Board()
        {
            try
            {
                // COM3 at 9600 baud, no parity and 8 data bits, with stop bits left to the
                // SerialPort constructor's default.
                _barcodeScanner = new BarcodeScanner(new SerialPort("COM3", 9600, Parity.None, 8));
            }
            catch (Exception)
            {
                _barcodeScanner = null;
            }

            try
            {
                // COM6 at 19200 baud, no parity, 8 data bits and one stop bit.
                _magStripeReader = new MagStripeReader(new SerialPort("COM6", 19200, Parity.None, 8, StopBits.One));
            }
            catch (Exception)
            {
                _magStripeReader = null;
            }
        }

        /// <summary>
        /// Reads one byte from portAddress and returns the bit at bitIndex through value. On a
        /// failed read it returns false and value stays false, so a caller that ignores the return
        /// value sees false.
        /// </summary>
        private bool GetIoPortBitValue(short portAddress, int bitIndex, out bool value)
        {
            bool success = false;
            byte byteValue = 0;
            int readValue = 0;

            value = false;
            // The int is filled by a one-byte read, and only its low byte is used below.
            success = WinIoWrapper.GetPortVal(portAddress, ref readValue, 1);
            if (success)
            {
                byteValue = (byte)readValue;
                value = HardwareControlHelper.GetBit(byteValue, bitIndex);
            }
            return success;

        }

        /// <summary>
        /// Performs a read-modify-write of a single bit. Returns false if either the read or the
        /// write fails, and if the read fails nothing is written.
        /// </summary>
        private bool SetIoPortBitValue(short portAddress, int bitIndex, bool value)
        {
            bool success = false;
            int readValue = 0;
            byte readByteValue;
            byte newValue = 0;

            success = WinIoWrapper.GetPortVal(portAddress, ref readValue, 1);
            if (success)
            {
                readByteValue = (byte)readValue;
                newValue = HardwareControlHelper.SetBit(readByteValue, bitIndex, value);
                success = WinIoWrapper.SetPortVal(portAddress, newValue, 1);
            }

            return success;
        }

        /// <summary>
        /// Builds a new descriptor list on every call, with one entry per bit of the six ports
        /// listed from bit 7 down to bit 0. The port field counts from 0: port 0 entries carry the
        /// names and bit positions of IoPort1BitIndex, and port 4 entries those of IoPort5BitIndex.
        /// </summary>
        List<GPIOPortInfo> IHardwareControl.GetGPIOInfo()
        {
            var list = new List<GPIOPortInfo>();
            list.Add(new GPIOPortInfo() { port = 0, bit = 7, id = "PSTN_HOOK", red = true });
            list.Add(new GPIOPortInfo() { port = 0, bit = 6, id = "BUZ_LEVEL" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 5, id = "BUZ_MUTE" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 4, id = "BUZZER" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 3, id = "REM_HANDSET" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 2, id = "HANDSET" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 1, id = "SPEAKER" });
            list.Add(new GPIOPortInfo() { port = 0, bit = 0, id = "EXT_AUD" });

            // Port 1 entries line up with IoPort2BitIndex at bits 0 to 4 and 7.
            list.Add(new GPIOPortInfo() { port = 1, bit = 7, id = "SPK_OVR" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 6, id = "PWR_LED_STBY" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 5, id = "PWR_LED_GRN" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 4, id = "INVERTER" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 3, id = "IPS_ENABLE", red = true });
            list.Add(new GPIOPortInfo() { port = 1, bit = 2, id = "IPS_MIC_MUTE" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 1, id = "REM_HANDSET_GPO01" });
            list.Add(new GPIOPortInfo() { port = 1, bit = 0, id = "BAR_SCAN" });

            // Following the same zero-based numbering, port 2 describes the byte at IO_PORT_3 as
            // two nibbles: BuzzerTone uses bits 4 to 7 and LcdBrightness uses bits 0 to 3.
            list.Add(new GPIOPortInfo() { port = 2, bit = 7, id = "BUZ_RING_SEL_B3" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 6, id = "BUZ_RING_SEL_B2" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 5, id = "BUZ_RING_SEL_B1" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 4, id = "BUZ_RING_SEL_B0" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 3, id = "LCD_BRIGHT_B3" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 2, id = "LCD_BRIGHT_B2" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 1, id = "LCD_BRIGHT_B1" });
            list.Add(new GPIOPortInfo() { port = 2, bit = 0, id = "LCD_BRIGHT_B0" });

            // These ports have fixed IN/OUT attributes for IPS5D/6D (don't allow switching)
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 7, id = "KEY_CH+" });
            // Only bits 0 and 1 of this group line up with IdToHardwareButton's ids 0 and 1,
            // VolumeDown and VolumeUp.
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 6, id = "KEY_CH-" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 5, id = "KEY_TV" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 4, id = "KEY_INFO" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 3, id = "KEY_MENU" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 2, id = "KEY_PHONE" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 1, id = "KEY_VOL+" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 3, bit = 0, id = "KEY_VOL-" });

            // Port 4 lists the same input bits that IoPort5BitIndex names, including KEY_POWER at
            // bit 0, which PressedHardwareButtons reads.
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 7, id = "HANDSET_HOOK" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 6, id = "REM_HANDSET_HOOK" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 5, id = "AUD_JACK_SENSE" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 4, id = "MIC_JACK_SENSE" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 3, id = "IPS_DET", red = true });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 2, id = "ATTN" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 1, id = "KEY_ DET" });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 4, bit = 0, id = "KEY_POWER" });

            // Only the entries for ports 3 to 5 set canSwitch to false; entries for ports 0 to 2
            // leave it at GPIOPortInfo's default.
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "GPI4", port = 5, bit = 7 });
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "GPI3", port = 5, bit = 6 });
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "GPI2", port = 5, bit = 5 });
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "GPI1", port = 5, bit = 4 });
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "RESERVED", red = true, port = 5, bit = 3 });
            list.Add(new GPIOPortInfo() { canSwitch = false, id = "RESERVED", red = true, port = 5, bit = 2 });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 5, bit = 1, id = "RESERVED", red = true });
            list.Add(new GPIOPortInfo() { canSwitch = false, port = 5, bit = 0, id = "REM_HANDSET_GPI1" });
            return list;
        }
        /// <summary>
        /// Virtual, so a derived board class can report its own board type.
        /// </summary>
        public virtual Boards BoardName { get { return Boards.Atom; } }


        /// <summary>
        /// Returns null when the serial device could not be created in the constructor.
        /// </summary>
        public BarcodeScanner BarcodeScannerDevice { get { return _barcodeScanner; } }
        public MagStripeReader MagStripeReaderDevice { get { return _magStripeReader; } }

        #region Output Control

        /// <summary>
        /// Every PowerStates property below follows one pattern. The getter maps bit 1 to On, bit 0
        /// to Off and a failed port read to Unknown. The setter accepts only On or Off and throws
        /// InvalidOperationException for any other value, such as Unknown, before touching the
        /// port.
        /// </summary>
        public PowerStates ExternalAudioOutput
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.EXT_AUD, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                // The bool result of SetIoPortBitValue is discarded, so a failed read or write is
                // not reported to the caller.
                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.EXT_AUD, bitValue);
            }
        }

        /// <summary>
        /// Follows the same pattern on the SPEAKER bit (bit 1) of IO_PORT_1.
        /// </summary>
        public PowerStates InternalSpeakers
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.SPEAKER, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.SPEAKER, bitValue);
            }
        }

        /// <summary>
        /// Follows the same pattern on the HANDSET bit (bit 2) of IO_PORT_1.
        /// </summary>
        public PowerStates Handset
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.HANDSET, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.HANDSET, bitValue);
            }
        }

        /// <summary>
        /// Follows the same pattern on the BUZZER bit (bit 4) of IO_PORT_1; BuzzerMute,
        /// BuzzerVolume and BuzzerTone are separate bits or fields.
        /// </summary>
        public PowerStates Buzzer
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZZER, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZZER, bitValue);
            }
        }

        /// <summary>
        /// Reports the raw bit: On means the BUZ_MUTE bit (bit 5) is 1.
        /// </summary>
        public PowerStates BuzzerMute
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZ_MUTE, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZ_MUTE, bitValue);
            }
        }

        /// <summary>
        /// Uses the same mapping with LevelStates on bit 6: 1 is High, 0 is Low, and a failed read
        /// is Unknown. The setter throws for anything except High or Low.
        /// </summary>
        public LevelStates BuzzerVolume
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZ_LEVEL, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return LevelStates.Low;
                    }
                    return LevelStates.High;
                }
                return LevelStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case LevelStates.High:
                        bitValue = true;
                        break;
                    case LevelStates.Low:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.BUZ_LEVEL, bitValue);
            }
        }

        /// <summary>
        /// The hook sense is inverted relative to the power properties: bit 0 reads as OffHook and
        /// bit 1 as OnHook, and the setter writes 1 for OnHook and 0 for OffHook. For example, a
        /// port byte of 0x80 has bit 7 set, so it reads as OnHook.
        /// </summary>
        public HandsetStates PstnHook
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.PSTN_HOOK, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return HandsetStates.OffHook;
                    }
                    return HandsetStates.OnHook;
                }
                return HandsetStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case HandsetStates.OnHook:
                        bitValue = true;
                        break;
                    case HandsetStates.OffHook:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_1, (int)IoPort1BitIndex.PSTN_HOOK, bitValue);
            }
        }

        /// <summary>
        /// Switches bit 0 of IO_PORT_2. It is separate from BarcodeScannerDevice, which returns the
        /// serial device object.
        /// </summary>
        public PowerStates BarcodeScanner
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.BAR_SCAN, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.BAR_SCAN, bitValue);
            }
        }


        /// <summary>
        /// Follows the same On/Off pattern on bit 2 of IO_PORT_2.
        /// </summary>
        public PowerStates IpsMicMute
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.IPS_MIC_MUTE, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.IPS_MIC_MUTE, bitValue);
            }
        }

        /// <summary>
        /// Follows the same On/Off pattern on bit 3 of IO_PORT_2.
        /// </summary>
        public PowerStates IpsEnable
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.IPS_ENABLE, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.IPS_ENABLE, bitValue);
            }
        }

        /// <summary>
        /// Follows the same On/Off pattern on the INVERTER bit (bit 4) of IO_PORT_2.
        /// </summary>
        public PowerStates LcdInverter
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.INVERTER, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.INVERTER, bitValue);
            }
        }

        /// <summary>
        /// Follows the same On/Off pattern on bit 7 of IO_PORT_2.
        /// </summary>
        public PowerStates SpeakerOverride
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.SPK_OVR, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return PowerStates.Off;
                    }
                    return PowerStates.On;
                }
                return PowerStates.Unknown;
            }
            set
            {
                bool bitValue = false;

                switch (value)
                {
                    case PowerStates.On:
                        bitValue = true;
                        break;
                    case PowerStates.Off:
                        bitValue = false;
                        break;
                    default:
                        throw new InvalidOperationException("Cannot assign value other than ON/OFF");
                }

                SetIoPortBitValue(IO_PORT_2, (int)IoPort2BitIndex.SPK_OVR, bitValue);
            }
        }

        /// <summary>
        /// 15 is the largest value a four-bit field can hold, matching the low nibble that
        /// LcdBrightness uses.
        /// </summary>
        public virtual uint LcdMaxBrightness
        {
            get
            {
                return 15;
            }
        }

        /// <summary>
        /// Brightness is stored in the low nibble of IO_PORT_3 and the buzzer tone in the high
        /// nibble.
        /// </summary>
        public virtual int LcdBrightness
        {
            get
            {
                bool success = false;
                int readValue = 0;

                success = WinIoWrapper.GetPortVal(IO_PORT_3, ref readValue, 1);
                if (success)
                {
                    readValue &= 0x0F;
                }
                // If the read fails, readValue is still 0, so the getter returns 0 rather than a
                // distinct error value.
                return readValue;
            }
            set
            {
                // Out-of-range input is clamped, so -3 becomes 0 and 20 becomes 15.
                int val = value;
                if (value < 0)
                {
                    val = 0;
                }
                if (value > 15)
                {
                    val = 15;
                }
                bool success = false;
                int oldvalue = 0;
                // If the read fails, nothing is written and the call returns without reporting the
                // failure.
                success = WinIoWrapper.GetPortVal(IO_PORT_3, ref oldvalue, 1);
                if (success)
                {
                    // Keeps the high nibble (the buzzer tone) and replaces the low one. With the
                    // port at 0xA7 and a value of 3, 0xA7 & 0xF0 gives 0xA0, and 0xA0 | 3 gives
                    // 0xA3.
                    oldvalue &= 0xF0;
                    oldvalue |= val;
                    WinIoWrapper.SetPortVal(IO_PORT_3, oldvalue, 1);
                }
            }
        }
        /// <summary>
        /// The tone is stored in the high nibble of IO_PORT_3, the other half of the byte that
        /// LcdBrightness uses.
        /// </summary>
        public BuzzerTones BuzzerTone
        {
            get
            {
                bool success = false;
                int readValue = 0;
                success = WinIoWrapper.GetPortVal(IO_PORT_3, ref readValue, 1);
                if (success)
                {
                    // With a one-byte read, shifting right by four drops the brightness bits: 0xA3
                    // >> 4 gives 0x0A, which is 10.
                    readValue >>= 4;
                }
                // Converts the number to the enum by parsing its decimal string; Enum.Parse
                // accepts numeric strings even when no member has that value. A failed read leaves
                // readValue at 0, so tone 0 is returned.
                return (BuzzerTones)Enum.Parse(typeof(BuzzerTones), readValue.ToString());
            }
            set
            {
                // Clamped to the range 0 to 15 so that the shifted value fits in the high nibble.
                int val = (int)value;
                if (val < 0)
                {
                    val = 0;
                }
                if (val > 15)
                {
                    val = 15;
                }
                bool success = false;
                int oldvalue = 0;
                success = WinIoWrapper.GetPortVal(IO_PORT_3, ref oldvalue, 1);
                if (success)
                {
                    // Keeps the brightness nibble and places the tone above it. With the port at
                    // 0x3C and tone 5, 0x3C & 0x0F gives 0x0C, 5 << 4 gives 0x50, and the written
                    // byte is 0x5C.
                    oldvalue &= 0x0F;
                    val <<= 4;
                    oldvalue |= val;
                    WinIoWrapper.SetPortVal(IO_PORT_3, oldvalue, 1);
                }
            }
        }


        #endregion

        #region Capablities

        /// <summary>
        /// The capability flags are fixed to true here; they are virtual so a derived board class
        /// can override them.
        /// </summary>
        public virtual bool AnalogPhoneSupported()
        {
            return true;
        }

        public virtual bool MagstripeReaderSupported()
        {
            return true;
        }

        public virtual bool BarcodeScannerSupported()
        {
            return true;
        }

        #endregion



        #region Input Control

        /// <summary>
        /// Translates an id into a button, and any id without a mapping gives Unknown.
        /// PressedHardwareButtons passes the bit index of each set bit of IO_PORT_4, and the method
        /// is virtual so a derived board can remap its keys.
        /// </summary>
        protected virtual HardwareButtons IdToHardwareButton(int id)
        {
            if (id == 0) return HardwareButtons.VolumeDown;
            if (id == 1) return HardwareButtons.VolumeUp;
            if (id == 2) return HardwareButtons.Previous;
            if (id == 3) return HardwareButtons.Next;
            if (id == 4) return HardwareButtons.Stop;
            if (id == 5) return HardwareButtons.Play;
            if (id == 6) return HardwareButtons.ChannelDown;
            if (id == 7) return HardwareButtons.ChannelUp;
            if (id == 8) return HardwareButtons.Power;
            return HardwareButtons.Unknown;
        }

        /// <summary>
        /// Returns null, not an empty array, when no button is pressed or the first port read
        /// fails. Each set bit i of IO_PORT_4 adds IdToHardwareButton(i), so a byte of 0x03 yields
        /// VolumeDown and VolumeUp. The KEY_POWER bit of IO_PORT_5 then adds Power.
        /// </summary>
        public HardwareButtons[] PressedHardwareButtons
        {
            get
            {
                bool success = false;
                int port = 0;
                List<HardwareButtons> buttons = new List<HardwareButtons>();

                // Only this first read is wrapped; an exception from it is swallowed and treated
                // like a failed read, which gives null.
                try
                {
                    success = WinIoWrapper.GetPortVal(IO_PORT_4, ref port, 1);
                }
                catch (Exception)
                {
                }

                if (success)
                {
                    // All eight bits are tested, so several buttons pressed together are all
                    // reported, in ascending bit order.
                    for (int i = 0; i < 8; i++)
                    {
                        if (HardwareControlHelper.GetBit((byte)port, i))
                        {
                            buttons.Add(IdToHardwareButton(i));
                        }
                    }

                    // Build in power button
                    success = WinIoWrapper.GetPortVal(IO_PORT_5, ref port, 1);
                    // If this second read fails, the buttons already gathered from IO_PORT_4 are
                    // still returned.
                    if (success)
                    {
                        if (HardwareControlHelper.GetBit((byte)port, (int)IoPort5BitIndex.KEY_POWER))
                        {
                            buttons.Add(HardwareButtons.Power);
                        }
                    }

                    // An empty list falls through to the final return of null.
                    if (buttons.Count > 0)
                    {
                        return buttons.ToArray();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The success flag is ignored. Because GetIoPortBitValue leaves value false on a failed
        /// read, a failed read reports false, meaning not detected. The same holds for the three
        /// detection properties below.
        /// </summary>
        public bool HardwareButtonsDetected
        {
            get
            {
                bool value;
                GetIoPortBitValue(IO_PORT_5, (int)IoPort5BitIndex.KEY_DET, out value);
                return value;
            }
        }

        public bool SonitorIpsModuleDetected
        {
            get
            {
                bool value;
                GetIoPortBitValue(IO_PORT_5, (int)IoPort5BitIndex.IPS_DET, out value);
                return value;
            }
        }

        public bool ExternalMicrophoneAttached
        {
            get
            {
                bool value;
                GetIoPortBitValue(IO_PORT_5, (int)IoPort5BitIndex.MIC_JACK_SENSE, out value);
                return value;
            }
        }

        public bool HeadphoneAttached
        {
            get
            {
                bool value;
                GetIoPortBitValue(IO_PORT_5, (int)IoPort5BitIndex.AUD_JACK_SENSE, out value);
                return value;
            }
        }

        /// <summary>
        /// Read-only, with the same inverted sense as PstnHook: bit 0 is OffHook, bit 1 is OnHook,
        /// and a failed read gives Unknown.
        /// </summary>
        public HandsetStates HandsetHook
        {
            get
            {
                bool success = false;
                bool value;

                success = GetIoPortBitValue(IO_PORT_5, (int)IoPort5BitIndex.HANDSET_HOOK, out value);
                if (success)
                {
                    if (value == false)
                    {
                        return HandsetStates.OffHook;
                    }
                    return HandsetStates.OnHook;
                }
                return HandsetStates.Unknown;
            }
        }
    }
    #endregion
}
// ReSharper restore InconsistentNaming
