using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Holds at most one message per property name. A null name is stored under the empty string,
    /// so null and "" address the same entry.
    /// </summary>
    public class ValidationModel : PropertyChangedModel, IValidationModel
    {
        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event PropertyChangedEventHandler MessageChanged;

        /// <summary>
        /// Store the message.
        /// Do not use null as key, use string.empty instead. Null as key is reserved to identify the model in general, not a specific property;
        /// </summary>
        private readonly Dictionary<string, ValidationMessage> m_messages = new();

        /// <summary>
        /// Gets the message for a specified property
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for</param>
        /// <returns>The validation error for the property or null if not existent</returns>
        public ValidationMessage GetMessage(string propertyName)
        {
            if (propertyName is null)
            {
                propertyName = string.Empty;
            }

            if (m_messages.TryGetValue(propertyName, out ValidationMessage result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Set or removes a message
        /// </summary>
        /// <param name="message">The message to set of null to clear</param>
        /// <param name="propertyName">The name of the property to set the message for</param>
        public void SetMessage(ValidationMessage message, [CallerMemberName] string propertyName = null)
        {
            if (propertyName is null)
            {
                propertyName = string.Empty;
            }

            bool somethingChanged = false;

            // test if the given message is similiar to null and delete the entry if this is true.
            if (message is null)
            {
                // Clearing a property that has no message changes nothing and raises no event.
                somethingChanged = m_messages.Remove(propertyName);
            }
            else
            {
                // compare the existing message with the given message
                if (m_messages.TryGetValue(propertyName, out ValidationMessage existingMessage))
                {
                    // Value equality on the record means setting an identical message again raises
                    // no event.
                    if (message != existingMessage)
                    {
                        m_messages[propertyName] = message;
                        somethingChanged = true;
                    }
                }
                else
                {
                    m_messages[propertyName] = message;
                    somethingChanged = true;
                }
            }

            // if changes were performed, fire the error changed event
            if (somethingChanged)
            {
                OnMessageChanged(propertyName);
            }
        }

        /// <summary>
        /// Deletes all Messages
        /// </summary>
        public void ClearAllMessages()
        {
            // keep all keys
            string[] keys = m_messages.Keys.ToArray();

            // clear all messages
            m_messages.Clear();

            // raise changed event for all kinds of properties
            foreach (var key in keys)
            {
                OnMessageChanged(key);
            }
        }

        /// <summary>
        /// Indicates if at least on message is available
        /// </summary>
        public bool HasMessages()
        {
            return m_messages.Count > 0;
        }

        /// <summary>
        /// Sets a new error state for the given property
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="propertyName">The property the message belongs to</param>
        public void SetError(string message, [CallerMemberName] string propertyName = null)
        {
            SetMessage(ValidationMessage.Error(message), propertyName);
        }

        /// <summary>
        /// Sets a new warning state for the given property
        /// </summary>
        /// <param name="message">The warning message</param>
        /// <param name="propertyName">The property the message belongs to</param>
        public void SetWarning(string message, [CallerMemberName] string propertyName = null)
        {
            SetMessage(ValidationMessage.Warning(message), propertyName);
        }

        /// <summary>
        /// Sets a new info state for the given property
        /// </summary>
        /// <param name="message">The info message</param>
        /// <param name="propertyName">The property the message belongs to</param>
        public void SetInfo(string message, [CallerMemberName] string propertyName = null)
        {
            SetMessage(ValidationMessage.Info(message), propertyName);
        }

        /// <summary>
        /// Clears all messages for a given property
        /// </summary>
        /// <param name="propertyName">The property to clear</param>
        public void ClearMessage([CallerMemberName] string propertyName = null)
        {
            SetMessage(null, propertyName);
        }

        /// <summary>
        /// Called when a new message is added
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for; or null or Empty to retrieve entity-level errors.</param>
        protected virtual void OnMessageChanged(string propertyName)
        {
            // Events for the model itself use the empty string as the property name, never null.
            MessageChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
