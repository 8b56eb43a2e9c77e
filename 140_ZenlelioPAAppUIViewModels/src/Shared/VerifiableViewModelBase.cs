/*
 * Adds INotifyDataErrorInfo support to view models by keeping error messages per property name.
 * UpdateErrors clears the store and lets the subclass refill it through AddError in
 * OnUpdateErrors. It then raises ErrorsChanged for each property that ValidationHelper reports, so
 * bindings re-read GetErrors and HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NLog;
using Zenlelio.PA.Toolkit.Common.Validation;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public abstract class VerifiableViewModelBase : ViewModelBase, IVerifiableModel, INotifyDataErrorInfo
    {
        
        private static readonly ILogger Log = LogManager.GetLogger(nameof(VerifiableViewModelBase));
        
        /// <summary>
        ///     Clears all existing errors and updates them from source.
        /// </summary>
        public void UpdateErrors()
        {
            // Any exception is logged and swallowed, so a failing OnUpdateErrors can leave errors
            // cleared or half rebuilt with no ErrorsChanged raised.
            try
            {
                Log.Debug("Clearing errors.");
                Errors.Clear();
                Log.Debug("Updating errors.");
                OnUpdateErrors();
                Log.Debug("Found {X} errors. {@Errors}", Errors.Count, Errors.Select(d => d.Key).ToArray());
                Log.Debug("Notifying error event listeners.");
                foreach (var property in ValidationHelper.GetValidationProperties(this))
                {
                    Log.Debug("Raising change on {Name}", property.Name);
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property.Name));
                }

                Log.Debug("Updating errors done.");
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occured while trying to update errors.");
            }
        }

        protected abstract void OnUpdateErrors();

        protected void AddError(string propertyName, string error)
        {
            // The first error for a name creates its collection; a repeated message is stored
            // again, not merged.
            Errors.GetOrAdd(propertyName, _ => new Collection<string>()).Add(error);
        }

        protected ConcurrentDictionary<string, Collection<string>> Errors { get; } =
            new ConcurrentDictionary<string, Collection<string>>();

        /// <summary>
        /// As an iterator, this method runs nothing, including the trace log, until the result is
        /// enumerated. A null name yields no errors, as does a name with none recorded.
        /// </summary>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            Log.Trace("Returning errors for Name {Name}", propertyName);
            if (propertyName == null)
            {
                yield break;
            }

            if (!Errors.TryGetValue(propertyName, out var propertyErrors))
            {
                yield break;
            }

            Log.Trace("Found errors for {Name}", propertyName);
            foreach (string error in propertyErrors)
            {
                yield return error;
            }
        }

        public bool HasErrors
        {
            get
            {
                Log.Trace("Checking value of HasErrors {Value}", Errors.Count > 0);
                // Counts names rather than messages, so a name holding an empty collection would
                // still count as an error.
                return Errors.Count > 0;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
