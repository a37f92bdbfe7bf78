using System;
using System.Collections.Generic;

namespace DI.Classes
{
    /// <summary>
    /// Notes the steps of a call, when enabled, for the log.
    /// </summary>
    [Serializable]
    public class Trace
    {
        private readonly bool _enabled;
        private readonly List<string> _notes = new List<string>();

        /// <summary>
        /// A trace that notes its steps only when <paramref name="enabled"/>.
        /// </summary>
        public Trace(bool enabled)
        {
            _enabled = enabled;
        }

        /// <summary>
        /// The id of the query this trace belongs to.
        /// </summary>
        public string QueryId { get; set; }

        /// <summary>
        /// Notes one step, with the time it was taken.
        /// </summary>
        public void Note(string step)
        {
            if (_enabled)
                _notes.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + step);
        }

        /// <summary>
        /// The notes as text, one a line, headed by the QueryId when <paramref name="withQueryId"/>.
        /// </summary>
        public string toLogEntry(bool withQueryId)
        {
            string notes = string.Join(Environment.NewLine, _notes);
            return withQueryId ? "QueryId: " + QueryId + Environment.NewLine + notes : notes;
        }
    }
}
