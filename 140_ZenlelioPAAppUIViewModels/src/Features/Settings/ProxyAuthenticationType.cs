/*
 * The converter pairs these by name, not by position: Custom with BASIC and System with NTLM.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public enum ProxyAuthenticationType
    {
        None,
        System,
        Custom
    }
}
