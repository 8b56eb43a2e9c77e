/*
 * Declares the developer switches, of which SkipActivation is the only one.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    public enum DeveloperSwitch
    {
        SkipActivation
    }
}
