using Salamandra.Audio.Models.Enums;
using Salamandra.Audio.Models.Settings;

namespace Salamandra.Audio.Models.Streams.Actionables
{
    /// <summary>
    /// A stream without a fixed length: it plays for a number of seconds (StopOnTime) or, with 0 seconds,
    /// until stopped. Its end, fades and overlap run as timed actions from StartTime.
    /// </summary>
    public abstract class ActionableStream : PlayableStream, IActionable
    {
        private readonly double _seconds;

        protected ActionableStream(double seconds, BaseMixingInfo fileMixingInfo) : base(fileMixingInfo)
        {
            _seconds = seconds;
            StopType = seconds > 0 ? SoundStreamStopType.StopOnTime : SoundStreamStopType.None;
        }

        public ActionsContainer ActionsContainer { get; } = new();
        public bool HasStarted { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime => StartTime.AddSeconds(_seconds);
        public SoundStreamStopType StopType { get; }

        /// <summary>
        /// The seconds the stream is to play.
        /// </summary>
        public override double Length => _seconds;
    }
}
