using System;
using System.Collections;
using System.ComponentModel;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Implements INotifyDataErrorInfo with all methods.
    /// </summary>
    public class ValidationErrorInfoModel : ValidationModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Stores the error state
        /// </summary>
        private bool m_hasErrors;

        /// <summary>
        /// Gets a value indicating whether the entity has validation errors.
        /// </summary>
        public bool HasErrors
        {
            get => m_hasErrors;
            private set
            {
                if (m_hasErrors != value)
                {
                    m_hasErrors = value;
                    OnHasErrorsChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// https://docs.microsoft.com/en-us/dotnet/api/system.componentmodel.inotifydataerrorinfo.errorschanged
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the validation errors for a specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for; or null or Empty to retrieve entity-level errors.</param>
        /// <returns>
        /// The validation errors for the property or entity.
        /// https://docs.microsoft.com/en-us/dotnet/api/system.componentmodel.inotifydataerrorinfo.geterrors
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            var message = GetMessage(propertyName);
            // Returns at most one error per property, because the model stores a single message
            // per name.
            return message is null ? Array.Empty<ValidationMessage>() : new ValidationMessage[1] { message };
        }

        protected override void OnMessageChanged(string propertyName)
        {
            base.OnMessageChanged(propertyName);
            // ErrorsChanged fires before HasErrors is recomputed, so handlers that read HasErrors
            // during this event may still see the old value.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

            // update errors
            HasErrors = HasMessages();
        }

        /// <summary>
        /// Raises the PropertyChanged event for the property named HasErrors
        /// </summary>
        protected virtual void OnHasErrorsChanged()
        {
            OnPropertyChanged(nameof(HasErrors));
        }

    }
}
