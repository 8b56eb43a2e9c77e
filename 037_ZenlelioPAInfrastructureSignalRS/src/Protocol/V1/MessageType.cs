/*
 * Kinds of V1 messages. Each Description is the slash path that TrayIconAPISerializer.Deserialize
 * turns into a namespace and class name; UNKNOWN has no path.
 */
using System.ComponentModel;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.V1;
public enum MessageType
{    
    [Description("v1/agent/connection/status")]
    STATUS_UPDATE,
    [Description("v1/agent/remotesession/request")]
    REMOTE_SESSION_REQUEST,
    [Description("v1/agent/remotesession/response")]
    REMOTE_SESSION_RESPONSE,
    [Description("v1/agent/currentsettings/request")]
    APPLICATION_CONFIGURATION_REQUEST,
    [Description("v1/agent/currentsettings/customerInformationRequest")]
    CustomerInformationRequest,
    [Description("v1/agent/legal/updateClientPermissions")]
    UpdateClientPermissions,
    UNKNOWN
};
