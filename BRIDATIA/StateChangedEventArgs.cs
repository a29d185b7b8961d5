using System;

namespace BRIDATIA
{
    /// <summary>
    ///  Arguments for StateChanged event.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public HandsetStateType State;      // New state of the handset
    }
}
