using System;

namespace Salamandra.ViewModel.Events
{
    /// <summary>
    /// The voice-over window's position when it closed (null when the window gave none).
    /// </summary>
    public class VoiceOverPlayerClosingEventArgs : EventArgs
    {
        public double? Top { get; set; }
        public double? Left { get; set; }

        public VoiceOverPlayerClosingEventArgs(double? top, double? left)
        {
            Top = top;
            Left = left;
        }
    }
}
