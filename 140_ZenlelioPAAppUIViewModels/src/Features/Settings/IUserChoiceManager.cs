/*
 * Declares one settable user choice flag and a Save call.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public interface IUserChoiceManager
    {
        bool SkipCustomerInformationCompletion { get; set; }

        void Save();
    }
}
