using System;
using calnera.eve;

namespace calnera.eveviewer.viewer
{
    /// <summary>
    /// Event arguments that carry a single settable camera properties value.
    /// </summary>
    class LinkedViewChangedEventArgs : EventArgs
    {
        public CameraProperties CameraProperties { get; set; }
    }
}
