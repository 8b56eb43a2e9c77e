/*
 * Adds to INotifyDataErrorInfo a call that updates the error state.
 */
using System.ComponentModel;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IVerifiableModel : INotifyDataErrorInfo
    {
        void UpdateErrors();
    }
}
