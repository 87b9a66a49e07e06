using System.Collections.Generic;

namespace Melvorix.Hardware
{
    /// <summary>
    /// Defines a standard control for what Melvorix terminal type is loaded
    /// </summary>
    internal interface IHardwareControl
    {
        /// <summary>
        /// The name of the board loaded.
        /// </summary>
        Boards BoardName { get; }

        /// <summary>
        /// Retrieves information about the GPIO ports on the current platform.
        /// </summary>
        List<GPIOPortInfo> GetGPIOInfo();

        /// <summary>
        /// Represents if the current platform has support for analog phone support.
        /// </summary>
        /// <returns></returns>
        bool AnalogPhoneSupported();

        /// <summary>
        /// Represents if the current platform has support for a magnetic stripe reader support.
        /// </summary>
        /// <returns></returns>
        bool MagstripeReaderSupported();

        /// <summary>
        /// Represents if the current platform has support for a barcode scanner.
        /// </summary>
        /// <returns></returns>
        bool BarcodeScannerSupported();

        /// <summary>
        /// Gets the barcode scanner.
        /// </summary>
        BarcodeScanner BarcodeScannerDevice { get; }

        /// <summary>
        /// Gets the magnetic stripe reader.
        /// </summary>
        MagStripeReader MagStripeReaderDevice { get; }

        /// <summary>
        /// Sets and gets the External Speaker state; passing <see cref="PowerStates.On"/> will discreetly disable the use of the External Speakers.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        PowerStates ExternalAudioOutput { get; set; }

        /// <summary>
        /// Sets and gets the internal speaker state; passing <see cref="PowerStates.On"/> will discreetly disable the use of the external speakers.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        PowerStates InternalSpeakers { get; set; }

        /// <summary>
        /// If supported, this state will switch the audio output between the VoIP application and Pstn application.  <see cref="PowerStates.On"/> 
        /// will switch the output to the VoIP application.  <see cref="PowerStates.Off"/> will switch the output to the Pstn application.
        /// The initial values is <see cref="PowerStates.Off"/>.
        /// </summary>
        PowerStates Handset { get; set; }

        /// <summary>
        /// Sets and gets the ringner buzzer state; passing <see cref="PowerStates.On"/> will activate the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        PowerStates Buzzer { get; set; }

        /// <summary>
        /// Sets and gets the ringner buzzer mute state; passing <see cref="PowerStates.On"/> will activate the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="PowerStates" />
        /// </value>
        PowerStates BuzzerMute { get; set; }

        /// <summary>
        /// Sets and gets the ringner buzzer volume state; passing <see cref="LevelStates.High"/> will increase the volume of the buzzer.  
        /// Passing <see cref="LevelStates.Low"/> will lower the volume of the buzzer.  
        /// This control is meant to prevent external audio players from being used; and not as a replacement for the audio settings menu.  
        /// PowerStates.Off is the the initial value.
        /// </summary>
        /// <value>
        ///     <see cref="LevelStates" />
        /// </value>
        LevelStates BuzzerVolume { get; set; }

        /// <summary>
        /// Gets or sets the current state — if possible — the pstn hook.
        /// </summary>
        HandsetStates PstnHook { get; set; }

        /// <summary>
        /// If supported, turns the embedded barcode scanner on or off.
        /// </summary>
        PowerStates BarcodeScanner { get; set; }

        /// <summary>
        /// If supported, represents the state of the Sonitor IPS module microphone.
        /// </summary>
        PowerStates IpsMicMute { get; set; }

        /// <summary>
        /// If supported, represents the state of the Sonitor IPS audio/visual input.
        /// </summary>
        PowerStates IpsEnable { get; set; }

        /// <summary>
        /// Represents the LCD inverter state. <see cref="PowerStates.On"/><see cref="PowerStates.Off"/>
        /// </summary>
        PowerStates LcdInverter { get; set; }

        /// <summary>
        /// Represents the state of the speaker override on the current platform.
        /// See the max/mix board implementation notes for a detailed explanation of behavior.
        /// </summary>
        PowerStates SpeakerOverride { get; set; }

        /// <summary>
        /// Sets or gets the current LCD brightness.
        /// The initial value may vary based on the implementation and applications may need to set the value accordingly to revert.
        /// </summary>
        int LcdBrightness { get; set; }

        /// <summary>
        /// Gets the maximum LCD brightness value for the current platform.
        /// </summary>
        uint LcdMaxBrightness { get; }

        /// <summary>
        /// Sets or gets the hardware tone to be played on the buzzer.
        /// </summary>
        /// <value>
        ///     <see cref="BuzzerTones" />
        /// </value>
        BuzzerTones BuzzerTone { get; set; }

        /// <summary>
        /// Retrieves an array of the currently pressed hardware buttons.
        /// </summary>
        HardwareButtons[] PressedHardwareButtons { get; }

        /// <summary>
        /// Retrieves if there are buttons currently pressed.
        /// Only the buttons on the hand set are polled for.
        /// </summary>
        bool HardwareButtonsDetected { get; }

        /// <summary>
        /// Represents whether the Sonitor module is detected as plugged in or not.
        /// </summary>
        bool SonitorIpsModuleDetected { get; }

        /// <summary>
        /// Represents whether the external microphone is detected as plugged in or not.
        /// </summary>
        bool ExternalMicrophoneAttached { get; }

        /// <summary>
        /// Represents whether the headphone is detected as plugged in or not.
        /// </summary>
        bool HeadphoneAttached { get; }

        /// <summary>
        /// Retrieves the current discrete state of the VoIP handset.
        /// </summary>
        HandsetStates HandsetHook { get; }
    }
}
