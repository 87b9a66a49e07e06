namespace Melvorix.Hardware
{
    /// <summary>
    /// Represents the supported Melvorix terminal types.
    /// </summary>
    public enum Terminals
    {
        /// <summary>
        /// Arie
        /// </summary>
        Arie = 0,
        /// <summary>
        /// Obie
        /// </summary>
        Obie = 1,
        /// <summary>
        /// Jima
        /// </summary>
        Jima = 2,
        /// <summary>
        /// Zivo
        /// </summary>
        Zivo = 3,
        /// <summary>
        /// Legacy
        /// </summary>
        Legacy = 4,
        /// <summary>
        /// Arie2
        /// </summary>
        Arie2 = 5,
        /// <summary>
        /// Zivo2
        /// </summary>
        Zivo2 = 6,
        /// <summary>
        /// Luci
        /// </summary>
        Luci = 7,
        /// <summary>
        /// Unknown terminal type.
        /// </summary>
        Unknown = 8
    }

    /// <summary>
    /// Represents the supported Melvorix terminal board/firmware versions.
    /// </summary>
    public enum Boards
    {
        /// <summary>
        /// Legacy ACPI style board.
        /// </summary>
        Atom = 0,
        /// <summary>
        /// Has no description. HardwareControl.SelectedBoard reports whichever Boards value the
        /// loaded board returns.
        /// </summary>
        Cedarview = 1,
        /// <summary>
        /// Legacy non ACPI style board, found on Jima.
        /// </summary>
        Legacy = 2,
    }

    /// <summary>
    /// Represents the possible barcode scanner models.
    /// </summary>
    public enum ScannerModels
    {
        /// <summary>
        /// Opticon MDL2000
        /// </summary>
        OpticonMDL2000 = 0,
        /// <summary>
        /// Motorola SE4400
        /// </summary>
        MotorolaSE4400 = 1
    }

    /// <summary>
    /// Represents the discrete hardware buttons of Melvorix terminals.
    /// </summary>
    /// <remarks><para>Button variations between platforms</para>
    /// <para>The below list shows what hardware buttons are available on the different platforms.</para>
    /// <code>
    /// Button Variations
    /// 
    /// VolumeUp
    /// Atom V0.35.[Ob, Ar, Ji]
    /// 
    /// </code>
    /// </remarks>
    public enum HardwareButtons
    {
        /// <summary>
        /// Volume Down
        /// </summary>
        VolumeDown = 0x00,
        /// <summary>
        /// Volume Up
        /// </summary>
        VolumeUp = 0x01,
        /// <summary>
        /// Previous Button
        /// </summary>
        Previous = 0x02,
        /// <summary>
        /// Next Button
        /// </summary>
        Next = 0x03,
        /// <summary>
        /// Stop Button
        /// </summary>
        Stop = 0x04,
        /// <summary>
        /// Play Button
        /// </summary>
        Play = 0x05,
        /// <summary>
        /// Channel Down
        /// </summary>
        ChannelDown = 0x06,
        /// <summary>
        /// Channel Up
        /// </summary>
        ChannelUp = 0x07,
        /// <summary>
        /// Power
        /// </summary>
        Power = 0x08,
        /// <summary>
        /// Phone
        /// </summary>
        Phone = 0x09,
        /// <summary>
        /// Menu
        /// </summary>
        Menu = 0x0A,
        /// <summary>
        /// Info
        /// </summary>
        Info = 0x0B,
        /// <summary>
        /// Forward
        /// </summary>
        Forward = 0x0E,
        /// <summary>
        /// Play/Pause
        /// </summary>
        PlayPause = 0x0F,
        /// <summary>
        /// Contextual button number 1
        /// </summary>
        Button0 = 0x10,
        /// <summary>
        /// Contextual button number 2
        /// </summary>
        Button1 = 0x11,
        /// <summary>
        /// Contextual button number 3
        /// </summary>
        Button2 = 0x12,
        /// <summary>
        /// Contextual button number 4
        /// </summary>
        Button3 = 0x13,
        /// <summary>
        /// Contextual button number 5
        /// </summary>
        Button4 = 0x14,
        /// <summary>
        /// Contextual button number 6
        /// </summary>
        Button5 = 0x15,
        /// <summary>
        /// Contextual button number 7
        /// </summary>
        Button6 = 0x16,
         /// <summary>
        /// Contextual button number 8
        /// </summary>
        Button7 = 0x17,
        /// <summary>
        /// Contextual button number 9
        /// </summary>
        Button8 = 0x18,

        /// <summary>
        /// NOT USED
        /// </summary>
        Back = 0x0D,
        /// <summary>
        /// NOT USED
        /// </summary>
        TV = 0x0C,

        /// <summary>
        /// Unknown hardware button.
        /// </summary>
        Unknown = 99
    }

    /// <summary>
    /// Represents the possible states of the doors and latch.
    /// </summary>
    public enum DoorStates
    {
        /// <summary>
        /// Each door must be physically closed in order to latch.
        /// </summary>
        Latched = 0x00,
        /// <summary>
        /// Each door is not physically closed.
        /// </summary>
        Unlatched = 0x01,
        /// <summary>
        /// The door's latch is unlocked. The doors must still be physically closed for it to latch.
        /// </summary>
        Unlocked = 0x02,
        /// <summary>
        /// The state of the door cannot be determined.
        /// </summary>
        Unknown = 0x03
    }

    /// <summary>
    /// Represents the three doors on the main server bay.
    /// </summary>
    public enum DoorType
    {
        /// <summary>
        /// Left door.
        /// </summary>
        Left = 0x00,
        /// <summary>
        /// Middle door.
        /// </summary>
        Middle = 0x01,
        /// <summary>
        /// Right door.
        /// </summary>
        Right = 0x02,
        /// <summary>
        /// Used when supplying no door type.
        /// </summary>
        Undefined = 0x03
    }

    /// <summary>
    /// Represents the two handset states.
    /// </summary>
    public enum HandsetStates
    {
        /// <summary>
        /// Represents the handset on-hook state.
        /// </summary>
        OnHook = 0x00,
        /// <summary>
        /// Represents the handset off-hook state.
        /// </summary>
        OffHook = 0x01,
        /// <summary>
        /// Represents an unknown handset state.
        /// </summary>
        Unknown = 0x02
    }

    /// <summary>
    /// Represents a states of on and off.
    /// </summary>
    public enum PowerStates
    {
        /// <summary>
        /// On state.
        /// </summary>
        On = 0x00,          // Default state of hardware indicates on state.
        /// <summary>
        /// Off state.
        /// </summary>
        Off = 0x01,         // Default state of hardware indicates off state.
        /// <summary>
        /// Unknown state.
        /// </summary>
        Unknown = 0x02
    }

    /// <summary>
    /// Represents a level state.
    /// </summary>
    public enum LevelStates
    {
        /// <summary>
        /// Logical high, used in combination with potentiometers etc, transmits +5 volt on selector changes
        /// </summary>
        High = 0x00,
        /// <summary>
        /// Logical low, used in combination with potentiometers etc, transmits +5 volt on selector changes
        /// </summary>
        Low = 0x01,
        /// <summary>
        /// Not connected.
        /// </summary>
        Unknown = 0x02
    }

    /// <summary>
    /// Represents a buzzer tone.
    /// </summary>
    public enum BuzzerTones
    {
        /// <summary>
        /// UK Ring Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        UK = 0x00,
        /// <summary>
        /// USA 1 Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        USA_1 = 0x01,
        /// <summary>
        /// USA 2 Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        USA_2 = 0x02,
        /// <summary>
        /// Continuous Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        Continuous = 0x03,
        /// <summary>
        /// Attention Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        Attention = 0x04,
        /// <summary>
        /// Warning Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        Warning = 0x05,
        /// <summary>
        /// Swedish Ring Buzzer Tone (Rev 0.35 Atom Boards Only)
        /// </summary>
        Swedish = 0x06
    }
}
