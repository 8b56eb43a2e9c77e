/*
 * Stores the user's legal permission decisions for two kinds, service connection and neural
 * network, in the registry and sends them to the remote end. IsGrantedAsync reads a stored
 * decision, and RequestPermissionAsync asks the user through the confirm window. SaveAsync first
 * writes the answer through TrySavePermissionToRegistry and then pushes it through
 * SaveRemotelyAsync, looping with a retry dialog until the send succeeds. Each registry access
 * opens its own session from the registry manager and disposes it when the call ends. The
 * remaining Try methods write single legal flags and report failure as false instead of throwing.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    using System;
    using System.Security.Principal;
    using System.Threading.Tasks;

    using NLog;

    using Shared;
    using Shared.Injection;
    using Shared.Navigation;

    using Toolkit.Common.Registry;

    using Zenlelio.PA.Shared.Resources;

    public class LegalPermissionManager : ILegalPermissionManager
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LegalPermissionManager));

        private readonly ILegalConfirmWindowService _legalConfirmWindowService;

        private readonly ILegalPermissionRemoteService _legalPermissionRemoteService;

        private readonly IRegistryManager _registryManager;

        private readonly IDialogService _dialogService;

        /// <summary>
        /// Creates the 60 second timers that SaveAsync polls between remote retries.
        /// </summary>
        private readonly ITimeoutTimerFactory _timeoutTimerFactory;

        public LegalPermissionManager([NotNull] ILegalConfirmWindowService legalConfirmWindowService, [NotNull] ILegalPermissionRemoteService legalPermissionRemoteService, [NotNull] IRegistryManager registryManager, IDialogService dialogService, [NotNull] ITimeoutTimerFactory timeoutTimerFactory)
        {
            _legalConfirmWindowService = legalConfirmWindowService ?? throw new ArgumentNullException(nameof(legalConfirmWindowService));
            _legalPermissionRemoteService = legalPermissionRemoteService ?? throw new ArgumentNullException(nameof(legalPermissionRemoteService));
            _registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _timeoutTimerFactory = timeoutTimerFactory ?? throw new ArgumentNullException(nameof(timeoutTimerFactory));
        }

        /// <summary>
        /// Reads the stored flag synchronously inside a registry session that is disposed before
        /// the call returns, and wraps the value in a completed task. Unknown is reported as false,
        /// and any value outside the enum throws ArgumentOutOfRangeException straight to the
        /// caller.
        /// </summary>
        public Task<bool?> IsGrantedAsync(LegalPermissionKind kind)
        {
            Log.Trace("Checking for legal information decision {Kind}", kind);
            using (var registrySession = _registryManager.StartSession())
            {
                switch (kind)
                {
                    case LegalPermissionKind.Unknown:
                        // Not needed
                        return Task.FromResult<bool?>(false);

                    case LegalPermissionKind.ServiceConnection:
                        return Task.FromResult<bool?>(registrySession.LegalPermissionConnection);

                    case LegalPermissionKind.NeuralNetwork:
                        return Task.FromResult<bool?>(registrySession.LegalPermissionNeuralNetwork);

                    default:
                        throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
                }
            }
        }

        /// <summary>
        /// Returns the confirm window's answer, which may itself be null. Any exception from the
        /// window is logged and also becomes null, so a failure reaches the caller the same way an
        /// undecided answer does.
        /// </summary>
        public async Task<bool?> RequestPermissionAsync(LegalPermissionKind kind)
        {
            try
            {
                var answer = await _legalConfirmWindowService.ConfirmAsync(kind, true);
                return answer;
            }
            catch (Exception baseException)
            {
                Log.Error(baseException, "Failed to get confirmation due to an exception");
            }

            return null;
        }

        /// <summary>
        /// Saves the decision to the registry and transmits it to the remote end, offering retries on failure.
        /// </summary>
        /// <param name="grant"> null is stored as not granted </param>
        public async Task SaveAsync(LegalPermissionKind kind, bool? grant)
        {
            try
            {
                Log.Trace("Saving decision {Grant} for {Kind}", grant, kind);
                // The return value only controls the debug log. A failed registry write is already
                // logged inside and does not stop the remote send below.
                if (TrySavePermissionToRegistry(kind, grant))
                {
                    Log.Debug("Saved registry successfully for {Grant} for kind {Kind}", grant, kind);
                }

                var saveSuccess = false;
                // Repeats until the remote end accepts the decision. The loop ends only on
                // success, on the user's refusal in the dialog, or on an exception.
                while (!saveSuccess)
                {
                    saveSuccess = await SaveRemotelyAsync(kind, grant);
                    if (!saveSuccess)
                    {
                        var result = await this._dialogService.DisplayCustomAsync(
                                         "Attention",
                                         "Your confirmation could not be saved - ZENLELIO Predictive Service Agent is not yet running.\n\nDo you want to retry?",
                                         Features.Notification.TrayIconState.Yellow,
                                         new MessageBoxCommand { Text = "Try again later", Destructive = true, Primary = false },
                                         new MessageBoxCommand { Text = "Retry", Destructive = false, Primary = true });
                        // A result of zero or less ends the loop by throwing. The general catch
                        // below logs that exception and rethrows it to the caller.
                        if (result <= 0)
                        {
                            Log.Error("User chose to try again later");
                            throw new Exception("User chose to try again later");
                        }

                        // A result of 1 waits 60 seconds before the next send. Any other positive
                        // result loops back and sends again at once.
                        if (result == 1)
                        {
                            Log.Info("Retrying to save grant. Sleeping 60 sec until next retry...");

                            var timer = this._timeoutTimerFactory.CreateTimer(
                                "RetryDialogTimer",
                                TimeSpan.FromSeconds(60),
                                new Exception("Timeout reached"));

                            timer.StartTimer();

                            // Polls the timer every 100 ms without blocking the calling thread, so
                            // the wait ends at most about 100 ms after the 60 seconds have passed.
                            while (!timer.IsTimeoutReached())
                            {
                                // Wait briefly before checking for the timeout again.
                                await Task.Delay(100);
                            }
                        }
                    }
                    else
                    {
                        Log.Info("Transmitted legal decision {Grant} for {Kind}", grant, kind);
                    }
                }
            }
            catch (TimeoutException tEx)
            {
                // SendAsync rethrows a TimeoutException, but here it is only logged. SaveAsync
                // then completes normally even though the remote end never received the decision.
                Log.Error(tEx, "Timeout occured while connecting to Platform");
            }
            catch (Exception baseException)
            {
                // Any other failure, including the user's choice to try later, is logged and
                // rethrown.
                Log.Error(baseException, "Failed to persist {Kind} with value {Grant}.", kind, grant);
                throw;
            }
        }

        /// <summary>
        /// Writes the flag in its own registry session and saves it. Any exception, from opening
        /// the session through Save, is logged and reported as false.
        /// </summary>
        public bool TrySaveLegalDocumentV2Accepted(bool value = true)
        {
            try
            {
                using (var registrySession = this._registryManager.StartSession())
                {
                    Log.Info($"Saved IsLegalDocumentV2Accepted to {value}.");
                    registrySession.IsLegalDocumentV2Accepted = value;
                    registrySession.Save();
                }
                return true;
            }
            catch (Exception baseException)
            {
                Log.Error(baseException, $"Failed to persist IsLegalDocumentV2Accepted to {value} in registry.");
                return false;
            }
        }

        /// <summary>
        /// Uses the same pattern for the accepted legal version number. The default 0, together
        /// with IsLegalDocumentV2Accepted being false, is what makes
        /// LegalPermissionRequestStateFactory.Create pick the initial request state.
        /// </summary>
        public bool TrySaveLegalAcceptedVersion(int value = 0)
        {
            try
            {
                using (var registrySession = this._registryManager.StartSession())
                {
                    registrySession.LegalDocumentAcceptedVersion = value;
                    registrySession.Save();

                    Log.Info($"Saved LegalDocumentAcceptedVersion to {value}.");
                }
                return true;
            }
            catch (Exception baseException)
            {
                Log.Error(baseException, $"Failed to persist LegalDocumentAcceptedVersion to {value} in registry.");
                return false;
            }
        }

        /// <summary>
        /// Uses the same pattern for the automatic update flag, which is false when the method is
        /// called without an argument.
        /// </summary>
        public bool TrySaveIsAutomaticSoftwareUpdateAllowed(bool value = false)
        {
            try
            {
                using (var registrySession = this._registryManager.StartSession())
                {
                    registrySession.IsAutomaticSoftwareUpdateAllowed = value;
                    registrySession.Save();

                    Log.Info($"Saved IsAutomaticSoftwareUpdateAllowed to {value}.");
                }
                return true;
            }
            catch (Exception baseException)
            {
                Log.Error(baseException, $"Failed to persist IsAutomaticSoftwareUpdateAllowed to {value} in registry.");
                return false;
            }
        }

        /// <summary>
        /// With LegalPermissionRemoteService behind the interface, most send failures come back as
        /// false, but a TimeoutException propagates out of this call.
        /// </summary>
        private async Task<bool> SaveRemotelyAsync(LegalPermissionKind kind, bool? grant)
        {
            return await _legalPermissionRemoteService.SendAsync(kind, grant);
        }

        /// <summary>
        /// A null grant is stored as false. For the two real kinds, the decision is written with
        /// the current Windows account name and a UTC timestamp and then saved. Unknown writes
        /// nothing but still reports true.
        /// </summary>
        public bool TrySavePermissionToRegistry(LegalPermissionKind kind, bool? grant)
        {
            try
            {
                using (var registrySession = this._registryManager.StartSession())
                {
                    switch (kind)
                    {
                        case LegalPermissionKind.Unknown:
                            // Not needed
                            return true;

                        case LegalPermissionKind.ServiceConnection:
                            registrySession.LegalPermissionConnection = grant.GetValueOrDefault();
                            registrySession.LegalPermissionConnectionDecisionUser = WindowsIdentity.GetCurrent().Name;
                            registrySession.LegalPermissionConnectionDecisionTimestamp = DateTime.UtcNow;
                            registrySession.Save();
                            break;

                        case LegalPermissionKind.NeuralNetwork:
                            registrySession.LegalPermissionNeuralNetwork = grant.GetValueOrDefault();
                            registrySession.LegalPermissionNeuralNetworkDecisionUser = WindowsIdentity.GetCurrent().Name;
                            registrySession.LegalPermissionNeuralNetworkDecisionTimestamp = DateTime.UtcNow;
                            registrySession.Save();
                            break;

                        default:
                            // This is thrown inside the try, so an unsupported kind is logged and
                            // returned as false instead of reaching the caller.
                            throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
                    }
                }
                return true;
            }
            catch (Exception baseException)
            {
                Log.Error(baseException, "Failed to persist {Grant} for {Kind} in registry.", grant, kind);
                return false;
            }
        }
    }
}
