/*
 * Keeps the cart wall as an observable list of groups, loads and saves it through a JSON loader,
 * and turns a cart into a playable voice-over. Each load or swap replaces the whole Groups
 * collection instead of editing it. The setter then raises PropertyChanged so bound views pick up
 * the new list. Assigning the same instance again raises nothing.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services.Loaders.Cartwall;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Salamandra.Engine.Services
{
    public class CartwallManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Lists the file extensions taken as cartwall files, and .scar is the only one.
        /// </summary>
        public static string[] SupportedCartwallFormats = new string[] { ".scar" };


        public event PropertyChangedEventHandler PropertyChanged;
        public const int MaxAudiosInGroup = 20;
        public const string CartIdPrefix = "cart_";

        WpfObservableRangeCollection<CartwallGroup> _groups;
        public WpfObservableRangeCollection<CartwallGroup> Groups { get => _groups; set { if (Equals(_groups, value)) return; _groups = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Groups))); } }

        public CartwallManager()
        {
            this.Groups = new WpfObservableRangeCollection<CartwallGroup>();
        }

        public void SaveToFile(string filename)
        {
            var loader = new CartwallJsonLoader();

            try
            {
                // Saves a list built from the current groups, and any loader exception reaches the
                // caller unchanged.
                loader.Save(filename, Groups.ToList());
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void LoadFromFile(string filename)
        {
            var loader = new CartwallJsonLoader();

            try
            {
                var groups = loader.Load(filename);
                this.Groups = new WpfObservableRangeCollection<CartwallGroup>(groups);
            }
            catch (Exception)
            {
                // On a failed load the wall is left empty rather than keeping the old groups, and
                // the error is then rethrown.
                this.Groups = new WpfObservableRangeCollection<CartwallGroup>();
                throw;
            }
        }

        public void SwapGroups(List<CartwallGroup> groups)
        {
            // Replaces the whole wall in one step, so listeners see a single Groups change.
            this.Groups = new WpfObservableRangeCollection<CartwallGroup>(groups);
        }

        /// <summary>
        /// The voice-over that plays a cart; its id ("cart_group_audio") lets a cart be found while it plays.
        /// </summary>
        public VoiceOverAudio CreateVoiceOverAudio(CartwallGroup group, CartwallAudio audio)
        {
            return new VoiceOverAudio(new AudioFileTrack { Filename = audio.Filename, FriendlyName = audio.Name }, audio.Volume)
            {
                // For example, group 3 with audio 7 gives the id "cart_3_7".
                Id = $"{CartIdPrefix}{group.Id}_{audio.Id}",
                EnableTalkOver = audio.EnableTalkOver,
                WaitTalkOverEndToStart = audio.WaitTalkOverEndToStart,
                UseTalkOverEndPos = audio.UseTalkOverEndPos,
                TalkOverEndPos = audio.TalkOverEndPos,
                EnableLoopMode = audio.EnableLoopMode
            };
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // When no one has subscribed, the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
