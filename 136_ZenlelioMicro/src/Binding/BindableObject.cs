using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenlelio.Micro
{
    /// <summary>Raises property changes to subscribers that the source does not keep alive.</summary>
    public interface INotifyOnlyWeakPropertyChanged
    {
        event PropertyChangedEventHandler WeakPropertyChanged;
    }

    /// <summary>Raises property changes both as plain and as weak events.</summary>
    public interface INotifyWeakPropertyChanged : INotifyOnlyWeakPropertyChanged, INotifyPropertyChanged
    {
    }

    /// <summary>
    /// Base of the bindable objects: raises <see cref="INotifyPropertyChanged.PropertyChanged"/> and
    /// <see cref="WeakPropertyChanged"/>; while the events are frozen, the changed names are collected and
    /// raised once when the events are thawed.
    /// </summary>
    public abstract class BindableObject : INotifyWeakPropertyChanged
    {
        private readonly List<(WeakReference Target, System.Reflection.MethodInfo Method)> weakHandlers = new List<(WeakReference, System.Reflection.MethodInfo)>();

        private int freezeCount;

        private List<string> pendingNames;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Holds its handlers through weak references.</summary>
        public event PropertyChangedEventHandler WeakPropertyChanged
        {
            add
            {
                lock (this.weakHandlers)
                {
                    foreach (PropertyChangedEventHandler single in value.GetInvocationList())
                    {
                        this.weakHandlers.Add((single.Target == null ? null : new WeakReference(single.Target), single.Method));
                    }
                }
            }

            remove
            {
                lock (this.weakHandlers)
                {
                    foreach (PropertyChangedEventHandler single in value.GetInvocationList())
                    {
                        int index = this.weakHandlers.FindIndex(w => w.Method == single.Method && (w.Target == null ? single.Target == null : ReferenceEquals(w.Target.Target, single.Target)));
                        if (index >= 0)
                        {
                            this.weakHandlers.RemoveAt(index);
                        }
                    }
                }
            }
        }

        /// <summary>True once <see cref="SetModified"/> was called.</summary>
        public bool IsModified { get; private set; }

        /// <summary>Marks the object as changed.</summary>
        public void SetModified()
        {
            if (!IsModified)
            {
                IsModified = true;
                OnPropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>True while <see cref="FreezeEvents"/> holds the events back.</summary>
        public bool AreEventsFrozen => this.freezeCount > 0;

        /// <summary>Holds the change events back (true) or releases them (false); calls nest.</summary>
        public void FreezeEvents(bool freeze)
        {
            this.FreezeEventsCore(freeze);
        }

        protected virtual void FreezeEventsCore(bool freeze)
        {
            if (freeze)
            {
                this.freezeCount++;
                return;
            }

            if (this.freezeCount == 0)
            {
                return;
            }

            this.freezeCount--;
            if (this.freezeCount == 0 && this.pendingNames != null)
            {
                var names = this.pendingNames;
                this.pendingNames = null;
                foreach (var name in names)
                {
                    this.OnPropertyChanged(new PropertyChangedEventArgs(name));
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnThisPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.freezeCount > 0)
            {
                this.pendingNames ??= new List<string>();
                if (!this.pendingNames.Contains(e.PropertyName))
                {
                    this.pendingNames.Add(e.PropertyName);
                }

                return;
            }

            this.PropertyChanged?.Invoke(this, e);

            var calls = new List<(object Target, System.Reflection.MethodInfo Method)>();
            lock (this.weakHandlers)
            {
                this.weakHandlers.RemoveAll(w => w.Target != null && !w.Target.IsAlive);
                foreach (var w in this.weakHandlers)
                {
                    calls.Add((w.Target?.Target, w.Method));
                }
            }

            foreach (var call in calls)
            {
                if (call.Target != null || call.Method.IsStatic)
                {
                    call.Method.Invoke(call.Target, new object[] { this, e });
                }
            }
        }
    }
}
