/*
 * Collects statuses in two separate lists, warnings and errors, each keeping insertion order.
 * Every Add form routes by type. The read accessors return read-only views, and GetWorst prefers
 * errors over warnings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace dynamics.model
{
    public class StatusList
    {
        public void Add(Status status)
        {
            // A Type value other than Warning or Error, possible through a cast, matches no case
            // and is not stored.
            switch (status.Type)
            {
                case StatusType.Warning: m_warnings.Add(status);
                    break;
                case StatusType.Error: m_errors.Add(status);
                    break;
            }
        }
        /// <summary>
        /// Appends the other list's entries after the existing ones. The Status objects are shared
        /// between both lists, not copied.
        /// </summary>
        public void AddAll(StatusList statusList)
        {
            m_warnings.AddRange(statusList.m_warnings);
            m_errors.AddRange(statusList.m_errors);
        }
        public Status Add(StatusType type, string message)
        {
            Status status = new Status(type, message);
            Add(status);
            return status;
        }
        public Status AddWarning(string message)
        {
            Status status = new Status(StatusType.Warning, message);
            Add(status);
            return status;
        }
        public Status AddError(string message)
        {
            Status status = new Status(StatusType.Error, message);
            Add(status);
            return status;
        }
        public void Clear()
        {
            m_errors.Clear();
            m_warnings.Clear();
        }

        /// <summary>
        /// Each call wraps the live list in a new read-only view, so later additions also appear in
        /// a view obtained earlier.
        /// </summary>
        public ReadOnlyCollection<Status> Warnings { get { return new ReadOnlyCollection<Status>(m_warnings); } }
        public ReadOnlyCollection<Status> Errors { get { return new ReadOnlyCollection<Status>(m_errors); } }
        /// <summary>
        /// Returns the latest error if any exist, else the latest warning, else null. For example,
        /// with two errors and one warning, the second error added is returned.
        /// </summary>
        public Status GetWorst()
        {
            if (m_errors.Count > 0)
            {
                return m_errors[m_errors.Count - 1];
            }
            if (m_warnings.Count > 0)
            {
                return m_warnings[m_warnings.Count - 1];
            }
            return null;
        }
        public bool HasError()
        {
            return m_errors.Count > 0;
        }
        public bool IsEmpty
        {
            get
            {
                return (0 == m_errors.Count) && (0 == m_warnings.Count);
            }
        }

        private List<Status> m_warnings = new List<Status>();
        private List<Status> m_errors = new List<Status>();
    }
}
