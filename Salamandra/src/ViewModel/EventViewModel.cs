using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Salamandra.Audio.Services;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Playlists;
using Salamandra.Strings;
using Salamandra.Windows.Commands;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the event window: one scheduled event created or edited on a copy. A valid
    /// confirm puts it into the events list and saves the events file.
    /// </summary>
    public class EventViewModel : INotifyPropertyChanged
    {
        private const string DateFormat = "yyyy/MM/dd";
        private const string TimeFormat = "HH:mm:ss";

        private readonly List<ScheduledEvent> _events;
        private readonly string _eventsFilename;

        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<bool>? CloseWindow;

        /// <summary>
        /// Shows a validation message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; }

        public ScheduledEvent ScheduledEvent { get; }

        public bool IsEditing { get; }

        /// <summary>
        /// The kinds of event that TrackBuilder turns into a track.
        /// </summary>
        public List<TrackScheduleType> TrackScheduleTypes { get; } = new List<TrackScheduleType>
        {
            TrackScheduleType.AudioFileTrack, TrackScheduleType.RandomFileTrack, TrackScheduleType.AudioWebTrack, TrackScheduleType.LineInTrack,
            TrackScheduleType.TimeAnnouncementTrack, TrackScheduleType.TemperatureAnnouncementTrack, TrackScheduleType.HumidityAnnouncementTrack,
            TrackScheduleType.StartPlaylistTrack, TrackScheduleType.StopPlaylistTrack, TrackScheduleType.OpenPlaylistTrack, TrackScheduleType.OpenScheduleTrack,
            TrackScheduleType.SystemProcessTrack, TrackScheduleType.ToggleSweepersTrackEnable, TrackScheduleType.ToggleSweepersTrackDisable,
            TrackScheduleType.ToggleSilenceDetectorTrackEnable, TrackScheduleType.ToggleSilenceDetectorTrackDisable
        };

        /// <summary>
        /// The special days of the any-month menus (every day type but the plain day).
        /// </summary>
        public List<ScheduledEventDayType> SpecialDayTypes { get; } =
            Enum.GetValues<ScheduledEventDayType>().Distinct().Where(x => x != default(ScheduledEventDayType)).ToList();

        public TrackScheduleType TrackScheduleType
        {
            get
            {
                return ScheduledEvent.TrackScheduleType;
            }
            set
            {
                if (ScheduledEvent.TrackScheduleType == value)
                    return;

                ScheduledEvent.TrackScheduleType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackScheduleType)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilenameEnabled)));
            }
        }

        /// <summary>
        /// True for the kinds whose track is made from the event's file name.
        /// </summary>
        public bool FilenameEnabled
        {
            get
            {
                var type = ScheduledEvent.TrackScheduleType;
                return type.RequiresPath() || type.RequiresData() || type == TrackScheduleType.AudioFileTrack || type == TrackScheduleType.AudioWebTrack ||
                    type == TrackScheduleType.OpenPlaylistTrack || type == TrackScheduleType.OpenScheduleTrack || type == TrackScheduleType.SystemProcessTrack;
            }
        }

        public ICommand ValidateAndCloseCommand { get; }
        public ICommand OpenFileDialogCommand { get; }

        /// <summary>
        /// Without an event to edit, a new one starts at the next full minute.
        /// </summary>
        public EventViewModel(List<ScheduledEvent> events, string eventsFilename, ScheduledEvent? scheduledEvent = null)
        {
            _events = events;
            _eventsFilename = eventsFilename;
            ShowWarning = text => MessageBox.Show(text, ViewsTexts.EventWindow_WindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

            IsEditing = scheduledEvent != null;
            if (scheduledEvent != null)
            {
                ScheduledEvent = scheduledEvent.DeepCopy();
            }
            else
            {
                var now = DateTime.Now;
                ScheduledEvent = new ScheduledEvent
                {
                    TrackScheduleType = TrackScheduleType.AudioFileTrack,
                    StartingDateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1),
                };
                ScheduledEvent.ExpirationDateTime = ScheduledEvent.StartingDateTime.AddDays(1);
            }

            ValidateAndCloseCommand = new RelayCommand(p => ValidateAndClose());
            OpenFileDialogCommand = new RelayCommand(p => OpenFileDialog());
        }

        public void Loading()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilenameEnabled)));
        }

        public void SetAnyStartingMonthDayType(ScheduledEventDayType dayType)
        {
            ScheduledEvent.StartingDayType = dayType;
            ScheduledEvent.UseAnyMonth = true;
            UpdateUseAnyMonth();
        }

        public void SetAnyExpiringMonthDayType(ScheduledEventDayType dayType)
        {
            ScheduledEvent.ExpiringDayType = dayType;
            ScheduledEvent.UseAnyMonth = true;
            UpdateUseAnyMonth();
        }

        /// <summary>
        /// Any month implies any year; without any month the special days go back to plain days.
        /// </summary>
        public void UpdateUseAnyMonth()
        {
            if (ScheduledEvent.UseAnyMonth)
            {
                ScheduledEvent.UseAnyYear = true;
            }
            else
            {
                ScheduledEvent.StartingDayType = default;
                ScheduledEvent.ExpiringDayType = default;
            }
        }

        public string StartingDateFormatString()
        {
            return GetDateFormatString(ScheduledEvent.StartingDayType);
        }

        public string ExpiringDateFormatString()
        {
            return GetDateFormatString(ScheduledEvent.ExpiringDayType);
        }

        /// <summary>
        /// The date part shrinks with the options: a special day shows its name, any month the day
        /// only, any year month and day, else the whole date.
        /// </summary>
        private string GetDateFormatString(ScheduledEventDayType dayType)
        {
            if (ScheduledEvent.UseAnyMonth && dayType != default)
                return $"'{(dayType.GetDescription() ?? dayType.ToString()).Replace("'", "")}' {TimeFormat}";

            if (ScheduledEvent.UseAnyMonth)
                return $"dd {TimeFormat}";

            if (ScheduledEvent.UseAnyYear)
                return $"MM/dd {TimeFormat}";

            return $"{DateFormat} {TimeFormat}";
        }

        private void OpenFileDialog()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
                ScheduledEvent.Filename = openFileDialog.FileName;
        }

        /// <summary>
        /// The first failed check shows its message and keeps the window open.
        /// </summary>
        public bool Validate()
        {
            var scheduledEvent = ScheduledEvent;

            if (FilenameEnabled && string.IsNullOrWhiteSpace(scheduledEvent.Filename))
                return Fail(ViewsTexts.EventWindow_Validation_MustSelectFile);

            if (scheduledEvent.TrackScheduleType == TrackScheduleType.AudioFileTrack &&
                !SoundEngine.SupportedAudioFormats.Any(x => scheduledEvent.Filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                return Fail(ViewsTexts.EventWindow_Validation_FileType);

            if (scheduledEvent.UseCustomFriendlyName && string.IsNullOrWhiteSpace(scheduledEvent.FriendlyName))
                return Fail(ViewsTexts.EventWindow_Validation_EmptyCustomEventName);

            if (scheduledEvent.UseExpirationDateTime && scheduledEvent.ExpirationDateTime <= scheduledEvent.StartingDateTime)
                return Fail(ViewsTexts.EventWindow_Validation_ExpirationAfterStarting);

            return true;
        }

        /// <summary>
        /// A new event takes the next free id; an edited one replaces the event with its id. The
        /// events file is saved before the window closes.
        /// </summary>
        public void Save()
        {
            if (!ScheduledEvent.UseCustomFriendlyName)
                ScheduledEvent.UpdateFriendlyName();

            int index = IsEditing ? _events.FindIndex(x => x.Id == ScheduledEvent.Id) : -1;
            if (index >= 0)
            {
                _events[index] = ScheduledEvent;
            }
            else
            {
                ScheduledEvent.Id = _events.Count == 0 ? 1 : _events.Max(x => x.Id) + 1;
                _events.Add(ScheduledEvent);
            }

            new EventsJsonLoader().Save(_eventsFilename, _events);
        }

        private void ValidateAndClose()
        {
            if (!Validate())
                return;

            Save();
            CloseWindow?.Invoke(true);
        }

        /// <summary>
        /// Points every event that plays oldPath at newPath (the names follow unless custom) and
        /// returns how many changed.
        /// </summary>
        public static int ReplaceEventFile(IEnumerable<ScheduledEvent> events, string oldPath, string newPath)
        {
            int count = 0;
            foreach (var scheduledEvent in events.Where(x => string.Equals(x.Filename, oldPath, StringComparison.OrdinalIgnoreCase)))
            {
                scheduledEvent.Filename = newPath;
                if (!scheduledEvent.UseCustomFriendlyName)
                    scheduledEvent.UpdateFriendlyName();
                count++;
            }

            return count;
        }

        private bool Fail(string message)
        {
            ShowWarning(message);
            return false;
        }
    }
}
