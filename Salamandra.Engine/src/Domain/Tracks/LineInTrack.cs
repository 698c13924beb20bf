/*
 * Represents an audio input as a track with the fixed file name .linein and the LineInOne device
 * by default. InputDeviceType notifies only when it changes, and HasTrackFinished is always true.
 */
using Salamandra.Common.Services;
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// Track to control player audio inputs.
    /// </summary>
    public class LineInTrack : SingleFileTrack
    {
        private InputDeviceType _inputDeviceType;


        public InputDeviceType InputDeviceType
        {
            get { return _inputDeviceType; }
            set
            {
                if (_inputDeviceType == value) return;

                _inputDeviceType = value;
                OnPropertyChanged(PropertyChangedArgsCache.InputDeviceType);
            }
        }

        public override bool HasTrackFinished { get { return true; } }

        public LineInTrack()
        {
            Filename = ".linein";
            InputDeviceType = InputDeviceType.LineInOne;
        }
    }
}
