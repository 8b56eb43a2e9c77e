using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Zenlelio.PA.Toolkit.Common.Utility
{
    /// <summary>
    /// Busy state of a view with a message. LoadSession() marks it loading until the returned
    /// session is disposed; nested sessions keep it loading until the last one ends.
    /// </summary>
    public class LoadState : INotifyPropertyChanged
    {
        private int _sessions;
        private string _message;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading => Volatile.Read(ref _sessions) > 0;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public IDisposable LoadSession()
        {
            Interlocked.Increment(ref _sessions);
            OnPropertyChanged(nameof(IsLoading));
            return new Session(this);
        }

        private void End()
        {
            if (Interlocked.Decrement(ref _sessions) == 0)
                Message = null;
            OnPropertyChanged(nameof(IsLoading));
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private sealed class Session : IDisposable
        {
            private LoadState _owner;

            public Session(LoadState owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _owner, null)?.End();
            }
        }
    }
}
