/*
 * An event argument with no data of its own, adding nothing to EventArgs.
 */
using System;

namespace Salamandra.Services.Players.Events
{
    public class JumpingToNextTrackEventArgs : EventArgs
    {
    }
}
