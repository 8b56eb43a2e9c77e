/*
 * Tray icon message carrying a CustomerInformation value. It has no parameterless constructor, so
 * Json.NET fills Value through the constructor.
 */
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.CurrentSettings;
public class CustomerInformationRequest : AbstractTrayIconMessage
{
    public CustomerInformationRequest(CustomerInformation value)
    {
        Value = value;
    }

    public CustomerInformation Value { get; set; }
}
