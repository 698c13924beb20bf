using System.ComponentModel;

namespace Salamandra.Common.Services
{
    /// <summary>
    /// Cached PropertyChangedEventArgs of the properties that raise their change by hand.
    /// </summary>
    public static class PropertyChangedArgsCache
    {
        /// <summary>
        /// One shared instance per name means no new event args on each change. Each name comes
        /// from nameof of its own field, so a field must be named exactly like the property it
        /// announces, or bindings stop updating.
        /// </summary>
        public static readonly PropertyChangedEventArgs AudiosDirectory = new(nameof(AudiosDirectory));
        public static readonly PropertyChangedEventArgs Filename = new(nameof(Filename));
        public static readonly PropertyChangedEventArgs FilenameType = new(nameof(FilenameType));
        public static readonly PropertyChangedEventArgs Filenames = new(nameof(Filenames));
        public static readonly PropertyChangedEventArgs HasReachedEnd = new(nameof(HasReachedEnd));
        public static readonly PropertyChangedEventArgs HourFormatType = new(nameof(HourFormatType));
        public static readonly PropertyChangedEventArgs Humidity = new(nameof(Humidity));
        public static readonly PropertyChangedEventArgs InputDeviceType = new(nameof(InputDeviceType));
        public static readonly PropertyChangedEventArgs IsDuplicate = new(nameof(IsDuplicate));
        public static readonly PropertyChangedEventArgs SongTags = new(nameof(SongTags));
        public static readonly PropertyChangedEventArgs StartDateTime = new(nameof(StartDateTime));
        public static readonly PropertyChangedEventArgs TargetState = new(nameof(TargetState));
        public static readonly PropertyChangedEventArgs Temperature = new(nameof(Temperature));
    }
}
