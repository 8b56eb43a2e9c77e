using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Implements the <see cref="INotifyDataErrorInfo"/> interface.
    /// </summary>
    public class DataErrorInfoModel : PropertyChangedModel, INotifyDataErrorInfo
    {
        /// <summary>Helper class to manage all current validation errors</summary>
        private readonly Dictionary<string, ICollection> m_validationErrors = new Dictionary<string, ICollection>();

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Indicates if the class has errors.
        /// </summary>
        public bool HasErrors => m_validationErrors.Count > 0;
        
        /// <summary>
        /// Gets the first error and null if no error exist. Errors from all properties are combined.
        /// </summary>
        public string FirstError => GetAllErrors().Cast<string>().FirstOrDefault();

        /// <summary>
        /// Raises the ErrorsChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnErrorsChanged(string propertyName)
        {
            // Uses the stored collection objects themselves rather than copies.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the PropertyChanged event for HasErrors.
        /// </summary>
        protected virtual void OnHasErrorsChanged()
        {
            OnPropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Gets the validation errors for a specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for; or null or Empty to retrieve entity-level errors.</param>
        /// <returns>
        /// The validation errors for the property or entity.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null name returns no errors, so entity-level errors are never reported through
            // this call.
            if (propertyName is null)
            {
                return Array.Empty<string>();
            }

            if (m_validationErrors.TryGetValue(propertyName, out ICollection errorsForProperty))
            {
                return errorsForProperty;
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Returns an enumerable collection of error messages for all propserties, that have error messages
        /// </summary>
        /// <returns></returns>
        public IEnumerable GetAllErrors()
        {
            return m_validationErrors.Values.SelectMany(coll => coll.Cast<object>());
        }

        /// <summary>Set error for a property</summary>
        /// <param name="propertyName">The parameter for which the error should be added</param>
        /// <param name="error">Additional Error information</param>
        protected void SetError(string propertyName, string error)
        {
            // The old HasErrors and FirstError values are taken before the change, so each
            // notification is raised only when its value actually differs.
            bool hadErrors = HasErrors;
            string oldFirstError = FirstError;

            // add/update all errors for the given property
            m_validationErrors[propertyName] = new List<string> { error };

            if (hadErrors != HasErrors)
            {
                OnHasErrorsChanged();
            }

            if (oldFirstError != FirstError)
            {
                OnPropertyChanged(nameof(FirstError));
            }

            OnErrorsChanged(propertyName);
        }

        protected void SetErrors(string propertyName, ICollection errors)
        {
            bool hadErrors = HasErrors;
            string oldFirstError = FirstError;

            // add/update all errors for the given property
            m_validationErrors[propertyName] = errors;

            if (hadErrors != HasErrors)
            {
                OnHasErrorsChanged();
            }

            if (oldFirstError != FirstError)
            {
                OnPropertyChanged(nameof(FirstError));
            }

            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Clears all errors for a given property
        /// </summary>
        /// <param name="propertyName">The property the error should be deleted for</param>
        protected void ClearErrors(string propertyName)
        {
            bool hadErrors = HasErrors;
            string oldFirstError = FirstError;

            // remove errors if there are any
            if (m_validationErrors.Remove(propertyName))
            {
                // just raise the event if there were errors. Cannot be changed otherwise.
                OnErrorsChanged(propertyName);
            }

            if (hadErrors != HasErrors)
            {
                OnHasErrorsChanged();
            }

            if (oldFirstError != FirstError)
            {
                OnPropertyChanged(nameof(FirstError));
            }
        }

        /// <summary>
        /// Clears all validation errors for all property
        /// </summary>
        protected void ClearAllErrors()
        {
            // test if there are any errors before clearing 
            if (HasErrors)
            {
                // remove all errors
                List<string> clearedProperties = m_validationErrors.Keys.ToList();
                m_validationErrors.Clear();
                OnHasErrorsChanged();
                OnPropertyChanged(nameof(FirstError));
                foreach (string clearedProperty in clearedProperties)
                {
                    OnErrorsChanged(clearedProperty);
                }
            }
        }

    }
}
