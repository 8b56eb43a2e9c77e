using System;

namespace calnera
{
    public static partial class BrowserUI
    {
        /// <summary>Runs the function with the argument on the UI thread and returns its result.</summary>
        public static TResult RunUI<T, TResult>(Func<T, TResult> function, T arg)
        {
            return RunUI(() => function(arg));
        }
    }
}
