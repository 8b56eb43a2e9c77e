using System;

namespace calnera
{
    public static partial class BrowserUI
    {
        /// <summary>Runs the function with the arguments on the UI thread and returns its result.</summary>
        public static TResult RunUI<T1, T2, TResult>(Func<T1, T2, TResult> function, T1 arg1, T2 arg2)
        {
            return RunUI(() => function(arg1, arg2));
        }
    }
}
