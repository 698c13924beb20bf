/*
 * Loads scheduled events through BaseJsonLoader. After loading, duplicate IDs are renumbered, and
 * then UpdateFriendlyName runs only on events whose friendly name is localizable.
 */
using System.Collections.Generic;
using System.Linq;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Loaders;

namespace Salamandra.Engine.Services.Playlists
{
    public class EventsJsonLoader : BaseJsonLoader<List<ScheduledEvent>>
    {
        private void UpdateFriendlyNames(List<ScheduledEvent> list)
        {
            foreach(var se in list.Where(x => x.IsFriendlyNameLocalizable()))
            {
                se.UpdateFriendlyName();
            }
        }

        public override void OnLoaded(List<ScheduledEvent> data)
        {
            UpdateDuplicateIDs(data);
            UpdateFriendlyNames(data);
        }
    }
}
