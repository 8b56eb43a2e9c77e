using System;
using System.Collections.Generic;
using System.Linq;

namespace BrowserControls
{
    /// <summary>
    /// List of status messages.
    /// </summary>
    public class StatusList : List<Status>
    {
        /// <summary>
        /// Adds a new status message to the list.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        /// <returns>The status instance.</returns>
        public Status Add(StatusType type, string message)
        {
            // Returns the new instance so callers can still change it after it is in the list.
            Status res = new Status() { Type = type, Message = message };
            base.Add(res);
            return res;
        }

        /// <summary>
        /// Adds a new status message to the list.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The status instance.</returns>
        public Status AddInfo(string message)
        {
            return this.Add(StatusType.Info, message);
        }

        /// <summary>
        /// Adds a new status message to the list.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The status instance.</returns>
        public Status AddWarning(string message)
        {
            return this.Add(StatusType.Warning, message);
        }

        /// <summary>
        /// Adds a new status message to the list.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The status instance.</returns>
        public Status AddError(string message)
        {
            return this.Add(StatusType.Error, message);
        }

        /// <summary>
        /// Gets the status elements that have the type <see cref="BrowserControls.StatusType.Info"/>.
        /// </summary>
        /// <value>The infos.</value>
        public IEnumerable<Status> Infos { get { return this.Where(x => x.Type == StatusType.Info); } }

        /// <summary>
        /// Gets the status list elements that have the type <see cref="BrowserControls.StatusType.Warning"/>.
        /// </summary>
        /// <value>The warnings.</value>
        public IEnumerable<Status> Warnings { get { return this.Where(x=>x.Type == StatusType.Warning); } }

        /// <summary>
        /// Gets the status list elements that have the type <see cref="BrowserControls.StatusType.Error"/>.
        /// </summary>
        /// <value>The errors.</value>
        public IEnumerable<Status> Errors { get { return this.Where(x => x.Type == StatusType.Error); } }

        /// <summary>
        /// Gets the most severe status log element.
        /// </summary>
        /// <value>The list item or null if the list is empty.</value>
        public Status Worst
        {
            get
            {
                // An empty list gives null, not an exception.
                if (this.Count == 0)
                {
                    return null;
                }
                else
                {
                    // Relies on StatusType being ordered so the most severe value is the highest,
                    // for example Error after Warning after Info. Reordering the enum changes this
                    // result. OrderByDescending is stable, so among equal types the first added
                    // wins.
                    return this.OrderByDescending(x => x.Type).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this list contains any error status items.
        /// </summary>
        /// <value><c>true</c> if this instance has error items; otherwise, <c>false</c>.</value>
        public bool HasError
        {
            get
            {
                // Scans the whole list on each call.
                return this.Any(x => x.Type == StatusType.Error);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the status list is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }
    }

}
