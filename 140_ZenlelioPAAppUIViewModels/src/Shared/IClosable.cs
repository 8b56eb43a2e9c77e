using System;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    /// <summary>
    /// Follows messaging in the next fashion:
    /// 
    /// Outside --(Close/Hide/Cancel)---> Source ---> Outside
    /// 
    /// To request a closing, inhabitants should invoke the
    /// <see cref="M:Zenlelio.PA.App.UI.ViewModels.Shared.IClosable.Close" /> method.
    /// </summary>
    public interface IClosable
    {
        /// <summary>
        /// Emits when Close is invoked.
        /// </summary>
        IObservable<object> WhenCloseRequested { get; }

        void Close();
    }
}
