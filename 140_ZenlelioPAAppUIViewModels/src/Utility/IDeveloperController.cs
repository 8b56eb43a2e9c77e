/*
 * Declares reading and writing a bool for each developer switch.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public interface IDeveloperController
    {
        void SetSwitch(DeveloperSwitch @switch, bool value);
        bool GetSwitch(DeveloperSwitch @switch);
    }
}
