/*
 * Event data holding the array of pressed HardwareButtons given to the constructor; Buttons
 * returns that same array, not a copy.
 */
using System;

namespace Melvorix.Hardware
{
    public class HardwareButtonPressedEventArgs : EventArgs
    {
        HardwareButtons[] _pressedButton;

        public HardwareButtonPressedEventArgs(HardwareButtons[] pressedButton)
        {
            _pressedButton = pressedButton;
        }

        public HardwareButtons[] Buttons
        {
            get { return _pressedButton; }
        }
    }
}
