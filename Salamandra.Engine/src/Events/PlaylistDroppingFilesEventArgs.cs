/*
 * Event data with no members; only the type itself tells handlers which event occurred.
 */
using System;

namespace Salamandra.Engine.Events
{
    public class PlaylistDroppingFilesEventArgs : EventArgs
    {
    }
}
