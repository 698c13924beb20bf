using System;
using System.Threading;

namespace Salamandra.Engine.Utils
{
    public static class EventsUtils
    {
        /// <summary>
        /// Raises the event on the given synchronization context. Without a context, or when
        /// already on it, the handlers are called directly; otherwise they are posted.
        /// </summary>
        public static void InvokeEvent(object sender, SynchronizationContext? syncContext, EventHandler? handler, EventArgs e)
        {
            if (handler == null) { return; }

            if (syncContext == null || syncContext == SynchronizationContext.Current)
            {
                handler(sender, e);
            }
            else
            {
                syncContext.Post((s) => { handler(sender, e); }, null);
            }
        }
    }
}
