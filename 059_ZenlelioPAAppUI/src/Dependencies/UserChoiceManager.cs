/*
 * Holds the choice to skip completing customer information. The constructor copies it from
 * UserChoices.Default, and Save writes it back and calls Save there. Later changes to the store
 * are not picked up by an existing instance.
 */
using Zenlelio.PA.App.UI.Resources;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class UserChoiceManager : IUserChoiceManager
    {
        public UserChoiceManager()
        {
            SkipCustomerInformationCompletion = UserChoices.Default.SkipCustomerInformationCompletion;
        }
        
        public bool SkipCustomerInformationCompletion { get; set; }

        public void Save()
        {
            UserChoices.Default.SkipCustomerInformationCompletion = SkipCustomerInformationCompletion;
            UserChoices.Default.Save();
        }
    }
}
