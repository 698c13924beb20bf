namespace Salamandra.Audio.Models.Streams.Actionables
{
    /// <summary>
    /// Actions queued for a time. They may be added from any thread.
    /// </summary>
    public class ActionsContainer
    {
        private readonly List<(DateTime Time, Action Action)> _actions = new();

        public bool HasActions
        {
            get { lock (_actions) return _actions.Count > 0; }
        }

        public void AddTimeAction(DateTime time, Action action)
        {
            lock (_actions)
                _actions.Add((time, action));
        }

        /// <summary>
        /// Removes and returns, earliest first, the actions due at now.
        /// </summary>
        public IEnumerable<Action> GetActionsToRun(DateTime now)
        {
            lock (_actions)
            {
                var due = _actions.Where(x => x.Time <= now).OrderBy(x => x.Time).Select(x => x.Action).ToList();
                _actions.RemoveAll(x => x.Time <= now);
                return due;
            }
        }
    }
}
