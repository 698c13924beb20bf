/*
 * Loads cartwall groups from JSON. After loading, it passes the group list to UpdateDuplicateIDs
 * and then passes each group's Audios list to it one list at a time.
 */
using Salamandra.Engine.Domain.Cartwall;
using Serilog;
using System.Collections.Generic;

namespace Salamandra.Engine.Services.Loaders.Cartwall
{
    public class CartwallJsonLoader : BaseJsonLoader<List<CartwallGroup>>
    {
        #region Overrides

        public override void OnLoaded(List<CartwallGroup> data)
        {
            // update duplicate ids
            UpdateDuplicateIDs(data);

            foreach (var item in data)
            {
                UpdateDuplicateIDs(item.Audios);
            }
        }

        #endregion
    }
}
