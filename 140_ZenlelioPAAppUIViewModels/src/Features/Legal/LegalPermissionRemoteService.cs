/*
 * Sends one legal decision to the remote end as the only entry of a LegalPermissions list. The
 * client is created fresh for each call by the tray icon API factory and disposed afterwards.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    using System;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using NLog;
    using Shared.Injection;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Shared.Resources;
    using Zenlelio.PA.TWX.Shared.Domain.Configuration;

    [RegisterAs(InjectionType.Singleton, typeof(ILegalPermissionRemoteService))]
    public class LegalPermissionRemoteService : ILegalPermissionRemoteService
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LegalPermissionRemoteService));

        private readonly ITrayIconApiClientFactory _trayIconApiClientFactory;

        public LegalPermissionRemoteService([NotNull] ITrayIconApiClientFactory trayIconApiClientFactory)
        {
            _trayIconApiClientFactory = trayIconApiClientFactory ?? throw new ArgumentNullException(nameof(trayIconApiClientFactory));
        }

        public async Task<bool> SendAsync(LegalPermissionKind kind, bool? grant)
        {
            try
            {
                // Unknown is never sent and counts as success, which matches the registry side,
                // where it is also skipped.
                if (kind == LegalPermissionKind.Unknown)
                {
                    return true;
                }

                using (var client = await _trayIconApiClientFactory.CreateAsync())
                {
                    var permissions = new LegalPermissions();
                    // The kind is sent by its enum name. A null grant is sent as false, stamped
                    // with the current UTC time and the Windows account name.
                    var permission = new LegalPermission(kind.ToString(), grant.GetValueOrDefault(), DateTime.UtcNow, WindowsIdentity.GetCurrent().Name);
                    permissions.Permissions.Add(permission);

                    return await client.SendAsync(permissions);
                }
            }
            catch (TimeoutException)
            {
                // Timeouts are rethrown rather than turned into false. This makes
                // LegalPermissionManager.SaveAsync leave its retry loop instead of offering
                // another retry.
                Log.Error("A timeout occured while sending permissions to remote end for {Kind} with value {Value}", kind, grant);
                throw;
            }
            catch (Exception baseException)
            {
                // Every other exception becomes false, which makes SaveAsync show its retry
                // dialog.
                Log.Error(baseException, "Failed to send permissions to remote end for {Kind} with value {Value}", kind, grant);
                return false;
            }
        }
    }
}
