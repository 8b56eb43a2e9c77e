/*
 * Base for view models that report property changes both through PropertyChanged and as an
 * observable stream of property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Zenlelio.PA.App.UI.ViewModels.Properties;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public IObservable<string> WhenPropertyChanged => _whenPropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            _whenPropertyChanged.OnNext(propertyName);
        }

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value and raises both notifications directly, not through
        /// OnPropertyChanged, so an override of OnPropertyChanged does not see these changes.
        /// </summary>
        protected virtual bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            _whenPropertyChanged.OnNext(propertyName);
            return true;
        }

        private ISubject<string> _whenPropertyChanged = new Subject<string>();
    }
}
