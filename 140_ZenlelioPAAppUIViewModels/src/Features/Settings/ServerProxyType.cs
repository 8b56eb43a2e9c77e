/*
 * ServerProxyTypeConverter maps None, System and Custom to NOPROXY, SYSTEMPROXY and PROXY.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public enum ServerProxyType
    {
        None,
        System,
        Custom
    }
}
