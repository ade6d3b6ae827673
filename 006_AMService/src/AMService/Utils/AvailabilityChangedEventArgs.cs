/*
 * Event data carrying one flag that tells handlers whether something became available or
 * unavailable.
 */
using System;

namespace AMService.Utils
{
    public class AvailabilityChangedEventArgs : EventArgs
    {
        public bool Available { get; set; }

        public AvailabilityChangedEventArgs(bool isAvailable)
        {
            Available = isAvailable;
        }
    }
}
