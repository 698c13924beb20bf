namespace Salamandra.Engine.Domain.Tracks.Processes
{
    /// <summary>
    /// Executes an executable file.
    /// </summary>
    public class ExecutableFileTrack : SystemProcessTrack
    {
        /// <summary>
        /// Adds no members, so all behaviour comes from SystemProcessTrack.
        /// </summary>
        public ExecutableFileTrack()
        {

        }
    }
}
