using System;

namespace BrowserControls
{
    /// <summary>
    /// A single message tagged with a severity. Both fields can be set, and Message may be null.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public StatusType Type { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Formats as "Type: Message", for example "Error: file missing". A null message leaves
            // the text after the colon empty.
            return String.Format("{0}: {1}", this.Type, this.Message);
        }

        /// <summary>
        /// Factory for Status objects of type Error
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static Status Error(string message)
        {
            // These factories only build the object. Adding it to a StatusList is up to the
            // caller.
            return new Status() { Type = StatusType.Error, Message = message };
        }

        /// <summary>
        /// Factory for Status objects of type Warning
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static Status Warning(string message)
        {
            return new Status() { Type = StatusType.Warning, Message = message };
        }

        /// <summary>
        /// Factory for Status objects of type Info
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static Status Info(string message)
        {
            return new Status() {Type=StatusType.Info, Message=message };
        }
    }
}
