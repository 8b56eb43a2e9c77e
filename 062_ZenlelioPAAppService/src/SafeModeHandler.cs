/*
 * Runs the agent's safe mode. It first reports the agent as offline to the tray icon. It then
 * repeats a scan request on the given thing and an update check, two minutes apart, for up to 120
 * rounds, after which the process exits with code -1. Each step has its own try/catch, so a
 * failure is logged and the loop goes on. 120 rounds of two minutes is about four hours plus the
 * time the steps themselves take.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.PA.App.Service.Modules.Updater;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.App.Service
{
    using Microsoft.AspNet.SignalR;
    using NLog;

    public class SafeModeHandler : ISafeModeHandler
    {
        private static readonly NLog.ILogger Log = LogManager.GetLogger(nameof(SafeModeHandler));
        /// <summary>
        /// 120000 ms is two minutes.
        /// </summary>
        private static readonly TimeSpan WAITLOOP_SAFEMODE = TimeSpan.FromMilliseconds(120000);

        public async Task Handle(IZenlelioThingBase thing)
        {
            int safeModeCounter = 0;
            Log.Info("Agent is in safemode - checking for updates.");

            try
            {
                TrayIconHelper.SendDisconnectedStatus(Infrastructure.SignalR.Shared.Protocol.DisconnectionReason.OFFLINE);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured during sending status to tray icon at safemode.");
            }

            // The counter is raised before each round's work, so the loop runs exactly 120 rounds:
            // 1 through 120.
            while (safeModeCounter < 120)
            {
                safeModeCounter++;
                Log.Info($"Safemode Loop. Counter: '{safeModeCounter}'.");
                try
                {
                    thing.processScanRequest();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occured during sending processing scan request at safemode.");
                }

                try
                {
                    // The updater is resolved again each round from SignalR's global resolver.
                    IUpdater updater = GlobalHost.DependencyResolver.Resolve<IUpdater>();
                    updater.Update();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occured while handling safemode at checking for available updates.");
                }

                Log.Info($"Waiting: '{WAITLOOP_SAFEMODE.TotalSeconds}' sec.");
                await Task.Delay(WAITLOOP_SAFEMODE);
            }

            Log.Error($"Exiting application after '{safeModeCounter}' tries in safemode.");
            // Environment.Exit ends the process, so the task returned by Handle never completes
            // normally for its caller.
            Environment.Exit(-1);
        }
    }
}
