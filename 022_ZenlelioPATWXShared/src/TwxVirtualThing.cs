/*
 * Turns platform service calls into events for the rest of the agent. TwxVirtualThing is a
 * file-transfer thing that also carries an asset type. Its annotated services RescanLogFiles,
 * RequestRemoteServiceSession and RequestServiceLog each build a message or job and pass it
 * synchronously, on the calling thread, to every observer registered through the matching
 * Subscribe overload. TriggerAgentRestart schedules the same elevated stop and start of the agent
 * service used by Provisioner and then exits the process. Unsubscriber removes an observer from
 * the shared list it was added to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.metadata.annotations;
using com.quararex.types.primitives;
using NLog;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using com.quararex.types;

namespace Zenlelio.PA.TWX.Shared
{
    public class TwxVirtualThing : FileTransferVirtualThing, ITwxVirtualThing, IObservable<string>, IObservable<RemoteLogFilePackageJob>, IObservable<RemoteServiceRequestJob>
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(TwxVirtualThing));
        public AssetType AssetType { get; }
        /// <summary>
        /// Each event type has its own observer list; each Subscribe overload and its Unsubscriber
        /// work on exactly one of them.
        /// </summary>
        List<IObserver<string>> Observer = new List<IObserver<string>>();
        List<IObserver<RemoteServiceRequestJob>> ObserverRemoteServiceRequestJob = new List<IObserver<RemoteServiceRequestJob>>();
        List<IObserver<RemoteLogFilePackageJob>> ObserverRemoteLogFilePackageJob = new List<IObserver<RemoteLogFilePackageJob>>();
        public TwxVirtualThing(AssetType assetType, string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories) :
            base(name, description, identifier, client, virtualDirectories)
        {
            AssetType = assetType;
        }

        public IConnectedClientProxy getClientProxy()
        {
            // Each call wraps _client in a new proxy object.
            return new ConnectedClientProxy(_client);
        }

        String ITwxVirtualThing.SendFile(string sourcePath, string sourceFile, string targetRepo, string targetPath, string targetFile, uint timeout, bool async)
        {
            // The explicit interface member forwards to the class's public SendFile with the same
            // arguments.
            return this.SendFile(sourcePath, sourceFile, targetRepo, targetPath, targetFile, timeout, async);
        }

        public void setProperty(string name, com.quararex.types.properties.Property prop)
        {
            // Stores the property object directly in the _properties map, replacing any entry with
            // the same name.
            _properties[name] = prop;
        }

        [QuararexServiceDefinition(name = "RescanLogFiles", description = "Rescans all log files", aspects = new string[] {})]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "BOOLEAN", aspects = new string[] {})]
        public bool RescanLogFiles()
        {
            try
            {
                Log.Info("Rescan triggered by the platform. Forwarding event...");
                // Returns true even when no observers are registered; if one observer throws, the
                // remaining observers are skipped and false is returned.
                Observer.ForEach(item => item.OnNext("RescanLogFiles"));
                Log.Debug("Forwarding complete.");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occured in RescanLogFile: " + e.Message);
                return false;
            }
        }

        [QuararexServiceDefinition(name = "TriggerAgentRestart", description = "Restarts the Agent service", aspects = new string[] {})]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "NOTHING", aspects = new string[] {})]
        public void TriggerAgentRestart()
        {
            try
            {
                Log.Info("AgentRestart triggered by the platform. Exiting application...");
                // StartNew returns at once, so this catch only covers scheduling the task; errors
                // inside the restart do not reach it.
                Task.Factory.StartNew( () => {delayedAgentRestart().Wait();});
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while restarting Service: " + e.Message);
            }
        }

        private async Task delayedAgentRestart()
        {
            // By the time this 5 s delay ends, TriggerAgentRestart has already returned to the
            // platform.
            await Task.Delay(5000);

            using (Process process = new Process())
            {
                Log.Debug("Restarting service...");
                var tmp = Path.GetTempFileName();
                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                psi.UseShellExecute = true;
                // Shell execute with the "runas" verb asks for elevation; the output of the final
                // net start goes to the temporary file read below.
                psi.Verb = "runas";
                psi.Arguments = $"/C net stop ZenlelioPredictiveServiceAgent & timeout /T /10 /nobreak>nul & net start ZenlelioPredictiveServiceAgent > \"{tmp}\"";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = psi;
                try
                {
                    process.Start();
                    process.WaitForExit(30000);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    System.Threading.Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(tmp));
                    // The code treats native error 1223 as the user declining the UAC prompt; any
                    // other Win32 failure is logged with its message.
                    if (e.NativeErrorCode == 1223)
                    {
                        Log.Error(e, "User cancalled UAC");
                    }
                    else
                    {
                        Log.Error(e, "An error occured during starting the process. {Message}", e.Message);
                    }
                }
                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(tmp));
                Log.Debug("Process finished.");
                Log.Info("Termination process result code: {ExitCode}", process.ExitCode);
                System.Threading.Thread.Sleep(10000);
                    // After a 10 s pause the current process exits with code 1 on every path that
                    // reaches this line.
                    Environment.Exit(1);
            }
        }

        [QuararexServiceDefinition(name ="RequestRemoteServiceSession", description="Request remote service session")]
        [return: QuararexServiceResult(name ="result", description = "GUID generated to indentify Request and Response", baseType="GUID")]
        public GUIDPrimitive RequestRemoteServiceSession(
            [QuararexServiceParameter(name ="endCustomerLink", description = "Link for customer to open remote session", baseType = "HYPERLINK")] String endCustomerLink, 
            [QuararexServiceParameter(name ="timeout", description = "Customer Link for opening remote service session", baseType ="INTEGER")] Int32 timeout, 
            [QuararexServiceParameter(name ="user", description = "Requesting User name", baseType = "STRING")] String user
            )
        {
            try
            {
                // new Uri throws UriFormatException on a relative or malformed link; the catch
                // below logs it and rethrows it to the platform.
                Uri link = new Uri(endCustomerLink);
                // The Int32 timeout is widened to Int64 in the job without changing its value.
                RemoteServiceRequestJob job = new RemoteServiceRequestJob(link, timeout, user);
                Log.Info("Received new RemoteServiceRequest from platform from user {User}", user);
                Log.Debug("Requested service case: {Link}", endCustomerLink);
                ObserverRemoteServiceRequestJob.ForEach(item => item.OnNext(job));
                // The returned GUID is the job's id, so observers and the platform hold the same
                // identifier.
                return new GUIDPrimitive(job.id.ToString());
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occured while processing request for remote service job: {Message}", e.Message);
                throw;
            }

        }

        [QuararexServiceDefinition(name = "RequestServiceLog", description = "Request zipped service logfile package", aspects = new string[] {})]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "NOTHING", aspects = new string[] {})]
        public void RequestServiceLog([QuararexServiceParameter(name="listOfFiles", description = "List of files to zip", baseType = "INFOTABLE", aspects = new string[] {} )]com.quararex.types.InfoTable listOfFiles,
            [QuararexServiceParameter(name = "fromDate", description = "From Date to find files", baseType = "DATETIME")] DateTime fromDate,
             [QuararexServiceParameter(name = "toDate", description = "To Date to find files", baseType = "DATETIME" )] DateTime toDate,
            [QuararexServiceParameter(name = "targetFileNameSuffix", description = "Name of generated zip file", baseType = "STRING")] string targetFileNameSuffix)
        {
            // A null list, or a date left at its default (DateTime.MinValue), rejects the request
            // with ArgumentException before any observer is notified; the file name suffix is not
            // checked.
            if (listOfFiles == null)
            {
                throw new ArgumentException("File list from platform is missing.");
            }
            if (toDate == default(DateTime))
            {
                throw new ArgumentException("'To'-date was missing in request.");
            }
            if (fromDate == default(DateTime))
            {
                throw new ArgumentException("'From'-date was missing in request.");
            }

            Log.Info("A Remote logfile package job is being queued for execution.");
            // The job carries this thing's connected client and its _name to whichever observer
            // handles it.
            var job = new RemoteLogFilePackageJob(listOfFiles, fromDate, toDate, targetFileNameSuffix, getClient(), _name);
            ObserverRemoteLogFilePackageJob.ForEach(item => item.OnNext(job));
        }

        public IDisposable Subscribe(IObserver<String> observer)
        {
            
            // Adding the same observer twice has no effect, and both calls return an Unsubscriber
            // for it.
            if(!Observer.Contains(observer))
                Observer.Add(observer);
            return new Unsubscriber<String>(Observer, observer);
        }

        public IDisposable Subscribe(IObserver<RemoteServiceRequestJob> observer)
        {
            if (!ObserverRemoteServiceRequestJob.Contains(observer))
                ObserverRemoteServiceRequestJob.Add(observer);
            return new Unsubscriber<RemoteServiceRequestJob>(ObserverRemoteServiceRequestJob, observer);
        }

        public IDisposable Subscribe(IObserver<RemoteLogFilePackageJob> observer)
        {
            if (!ObserverRemoteLogFilePackageJob.Contains(observer))
                ObserverRemoteLogFilePackageJob.Add(observer);
            return new Unsubscriber<RemoteLogFilePackageJob>(ObserverRemoteLogFilePackageJob, observer);
        }
    }

    class Unsubscriber<T> : IDisposable
    {
        private List<IObserver<T>> _observers;
        private IObserver<T> _observer;

        internal Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
        {
            this._observers = observers;
            this._observer = observer;
        }

        public void Dispose()
        {
            // Disposing more than once, or after the observer was already removed, does nothing.
            if (_observers.Contains(_observer))
                _observers.Remove(_observer);
        }
    }
}
