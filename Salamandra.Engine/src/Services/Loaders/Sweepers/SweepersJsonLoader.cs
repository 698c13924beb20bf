/*
 * Loads sweeper lists through BaseJsonLoader. After loading, duplicate IDs are renumbered first,
 * and then UpdateAudioPathFriendlyName runs on every sweeper.
 */
using System.Collections.Generic;
using Salamandra.Engine.Domain.Sweepers;
using Newtonsoft.Json;

namespace Salamandra.Engine.Services.Loaders.Sweepers
{
    public class SweepersJsonLoader : BaseJsonLoader<List<SweeperAudio>>
    {
        public override void OnLoaded(List<SweeperAudio> data)
        {
            UpdateDuplicateIDs(data);
            UpdateFriendlyNames(data);
        }

        private void UpdateFriendlyNames(List<SweeperAudio> list)
        {
            foreach (var sweeper in list)
            {
                sweeper.UpdateAudioPathFriendlyName();
            }
        }
    }
}
