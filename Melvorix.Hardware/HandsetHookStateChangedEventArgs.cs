/*
 * Event data holding one HandsetStates value, fixed in the constructor and exposed read-only
 * through CurrentState.
 */
using System;

namespace Melvorix.Hardware
{
    public class HandsetHookStateChangedEventArgs : EventArgs
    {
        private HandsetStates _currentState;

        public HandsetHookStateChangedEventArgs(HandsetStates state)
        {
            _currentState = state;
        }

        public HandsetStates CurrentState
        {
            get { return _currentState; }
        }
    }
}
