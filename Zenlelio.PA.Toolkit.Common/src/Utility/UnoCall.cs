using System;
using System.Threading;

namespace Zenlelio.PA.Toolkit.Common.Utility
{
    /// <summary>An action that RunOnce runs the first time only, whatever thread calls it.</summary>
    public class UnoCall
    {
        private readonly Action _action;
        private int _done;

        public UnoCall(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public bool HasRun => Volatile.Read(ref _done) == 1;

        /// <summary>Returns true when this call ran the action.</summary>
        public bool RunOnce()
        {
            if (Interlocked.Exchange(ref _done, 1) == 1) return false;
            _action();
            return true;
        }
    }
}
