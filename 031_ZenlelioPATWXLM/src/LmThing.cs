/*
 * Turns a device's XML log files into platform property updates and file uploads. The constructor
 * picks property rules by asset type: a built-in XPath table for one type, or rules read from a
 * property definition file for the rest. It then creates watchers on the configured log
 * directories. Log events are read from where the last read stopped; status messages are matched
 * against the XPath table and error messages become an ErrorMessage property. Session start and
 * uptime records are tracked across calls through currentZenSession. For the ZDT asset type, a
 * persistent job queue also sends files from the exchange folder through platform file transfer,
 * using a single background worker with retries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Server.Hubs;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain;
using Zenlelio.PA.TWX.Shared.Domain.Helpers;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Extensions;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Workarounds;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;

using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.properties;

namespace Zenlelio.PA.TWX.LM
{
    /// <summary>
    /// Connected thing for log-monitored assets. It also receives RemoteLogFilePackageJob items,
    /// because the constructor subscribes it to the base thing and OnNext hands each one to the
    /// base handler.
    /// </summary>
    public class LmThing : ZenlelioThingBase, IObserver<RemoteLogFilePackageJob>
    {
        /// <summary>
        /// CreateEventHandlers assigns the three watcher fields once per log directory, so after it
        /// runs they point to the watchers created for the last directory.
        /// </summary>
        private FileSystemWatcher logFileArchiveWatcher;
        private FileSystemWatcher logFileWatcher;
        /// <summary>
        /// Watches *.xlog* files, which are queued through QueueCensoredLogFile rather than the
        /// history upload path.
        /// </summary>
        private FileSystemWatcher zmiWatcher;
        /// <summary>
        /// Session opened by a start record that has not yet been closed by a matching uptime
        /// record. It persists between ParseZenSessionInformation calls and is null before the
        /// first start and after a session closes.
        /// </summary>
        protected ZenSession currentZenSession;

        /// <summary>
        /// True from the moment a worker is claimed until it has drained the queue. It is read and
        /// written only while workerLock is held.
        /// </summary>
        private bool queueWorking;
        /// <summary>
        /// Assigned only in the constructor's ZDT branch. For other asset types it stays null, and
        /// none of the queue paths (PostJob subscription, worker start, storage cleanup) are wired
        /// up for them.
        /// </summary>
        protected readonly ApplicationQueue<ZDTSettings> applicationQueues;

        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("LmThing");

        /// <summary>
        /// Maps a platform property name to the XPath that selects its value in a status document.
        /// ParseXML looks entries up by property name, so keys must match the property names
        /// defined on the platform.
        /// </summary>
        protected readonly Dictionary<string, string> xPaths = new Dictionary<string, string>();
        /// <summary>
        /// Filled alongside xPaths. ParseNode chooses the conversion from the platform property
        /// definition's base type, not from this map.
        /// </summary>
        protected readonly Dictionary<string, DataTypes> dataTypes = new Dictionary<string, DataTypes>();

        /// <summary>
        /// One-minute pause, taken only after a send attempt throws and the job still has retries
        /// left.
        /// </summary>
        private const int WAIT_BEFORE_NEXT_RETRY = 60000;
        /// <summary>
        /// Five minutes in milliseconds. It serves as the file transfer timeout, as the longest
        /// wait for a transfer state event, and as the per-job timeout of censored history uploads.
        /// </summary>
        private const uint REMOTE_SERVICE_SEND_FILE_TIMEOUT = 300000;
        /// <summary>
        /// Guards queueWorking, so that concurrent PostJob calls and a finishing worker agree on
        /// whether a worker is running.
        /// </summary>
        private readonly object workerLock = new object();

        /// <summary>
        /// Fills xPaths and dataTypes with the fixed rule set used instead of a property definition
        /// file. Dictionary.Add throws on a duplicate key, so this must run once per instance,
        /// before any log is parsed.
        /// </summary>
        private void AddPropertyDefinitionsForSmartzoom5()
        {
            //STAND
            xPaths.Add("Stand_SerialNumber", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/SerialNumber");
            xPaths.Add("Stand_FirmwareVersion", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/FirmwareVersion");
            xPaths.Add("Stand_SampleProtection", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/SampleProtection");
            xPaths.Add("Stand_StatusBCB", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/StatusBCB");
            xPaths.Add("Stand_StatusBCBMessage", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/StatusBCBMessage");
            xPaths.Add("Stand_OperatingHours", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/OperatingHours");
            xPaths.Add("Stand_TravelAxisTableX", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/TravelAxisTableX");
            xPaths.Add("Stand_TravelAxisTableY", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/TravelAxisTableY");
            xPaths.Add("Stand_TravelAxisTableZ", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/TravelAxisTableZ");
            xPaths.Add("Stand_TravelAxisColumnZ",@"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/TravelAxisColumnZ");
            xPaths.Add("Stand_Temperature", @"//Status/ServiceHistory/Components/Component [@ComponentName='Stand']/StatisticsInfoCurrent/Temperature");

            //CONTROLLER
            xPaths.Add("Controller_SerialNumber", @"//Status/ServiceHistory/Components/Component [@ComponentName='Controller']/SerialNumber");
            xPaths.Add("Controller_FirmwareVersion", @"//Status/ServiceHistory/Components/Component [@ComponentName='Controller']/FirmwareVersion");

            //PC
            xPaths.Add("PC_SerialNumber", @"//Status/ServiceHistory/Components/Component [@ComponentName='PC']/SerialNumber");
            xPaths.Add("PC_USBController", @"//Status/ServiceHistory/Components/Component [@ComponentName='PC']/USBController");

            //SOFTWARE
            xPaths.Add("Software_Version", @"//Status/ServiceHistory/Components/Component [@ComponentName='Software']/Version");
            // ProductVersion and Software_Version select the same element, so both properties
            // receive the same text from each status document.
            xPaths.Add("ProductVersion", @"//Status/ServiceHistory/Components/Component [@ComponentName='Software']/Version");
            xPaths.Add("Software_MCRVersion", @"//Status/ServiceHistory/Components/Component [@ComponentName='Software']/MCRVersion");

            //OBJECTIVE
            xPaths.Add("Objective_SerialNumber", @"//Status/ServiceHistory/Components/Component [@ComponentName='Objective']/SerialNumber");

            //OPTICAL ENGINE
            xPaths.Add("OpticalEngine_SerialNumber", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/SerialNumber");
            xPaths.Add("OpticalEngine_FirmwareVersionMCB", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/FirmwareVersionMCB");
            xPaths.Add("OpticalEngine_FirmwareVersionMPB", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/FirmwareVersionMPB");
            xPaths.Add("OpticalEngine_StatusMCB", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/StatusMCB");
            xPaths.Add("OpticalEngine_StatusMCBMessage", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/StatusMCBMessage");
            xPaths.Add("OpticalEngine_StatusMPB", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/StatusMPB");
            xPaths.Add("OpticalEngine_StatusMPBMessage", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/StatusMPBMessage");
            xPaths.Add("OpticalEngine_OperatingHours", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/OperatingHours");
            xPaths.Add("OpticalEngine_OperatingHoursCoaxial", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/OperatingHoursCoaxial");
            xPaths.Add("OpticalEngine_TravelZoom1", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/TravelZoom1");
            xPaths.Add("OpticalEngine_TravelZoom2", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/TravelZoom2");
            xPaths.Add("OpticalEngine_TravelZoomIris", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/TravelZoomIris");
            xPaths.Add("OpticalEngine_TravelZoomIllumination", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/TravelZoomIllumination");
            xPaths.Add("OpticalEngine_Temperature", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/Temperature");
            xPaths.Add("OpticalEngine_ErrorsConnection", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsConnection");
            xPaths.Add("OpticalEngine_ErrorsEncoderZoom1", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsEncoderZoom1");
            xPaths.Add("OpticalEngine_ErrorsEncoderZoom2", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsEncoderZoom2");
            xPaths.Add("OpticalEngine_ErrorsMetaData", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsMetaData");
            xPaths.Add("OpticalEngine_ErrorsResetPipe", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsResetPipe");
            xPaths.Add("OpticalEngine_ErrorsResetDevice", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsResetDevice");
            xPaths.Add("OpticalEngine_ErrorsFrame6s", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame6s");
            xPaths.Add("OpticalEngine_ErrorsFrame3s", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame3s");
            xPaths.Add("OpticalEngine_ErrorsFrame1s", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame1s");
            xPaths.Add("OpticalEngine_ErrorsFrame500ms", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame500ms");
            xPaths.Add("OpticalEngine_ErrorsFrame150ms", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame150ms");
            xPaths.Add("OpticalEngine_ErrorsFrame75ms", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/ErrorsFrame75ms");
            xPaths.Add("OpticalEngine_OnlineTime", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/OnlineTime");
            xPaths.Add("OpticalEngine_OfflineTime", @"//Status/ServiceHistory/Components/Component [@ComponentName='Optical Engine']/StatisticsInfoCurrent/OfflineTime");

            //STAND
            dataTypes.Add("Stand_SerialNumber", DataTypes.String);
            // Each key here mirrors a key added to xPaths above.
            dataTypes.Add("Stand_FirmwareVersion", DataTypes.String);
            dataTypes.Add("Stand_SampleProtection", DataTypes.Bool);
            dataTypes.Add("Stand_StatusBCB", DataTypes.String);
            dataTypes.Add("Stand_StatusBCBMessage", DataTypes.String);
            dataTypes.Add("Stand_OperatingHours", DataTypes.Bool);
            dataTypes.Add("Stand_TravelAxisTableX", DataTypes.Integer);
            dataTypes.Add("Stand_TravelAxisTableY", DataTypes.Integer);
            dataTypes.Add("Stand_TravelAxisTableZ", DataTypes.Integer);
            dataTypes.Add("Stand_TravelAxisColumnZ", DataTypes.Integer);
            dataTypes.Add("Stand_Temperature", DataTypes.Integer);

            //CONTROLLER
            dataTypes.Add("Controller_SerialNumber", DataTypes.String);
            dataTypes.Add("Controller_FirmwareVersion", DataTypes.String);

            //PC
            dataTypes.Add("PC_SerialNumber", DataTypes.String);
            dataTypes.Add("PC_USBController", DataTypes.String);

            //SOFTWARE
            dataTypes.Add("Software_Version", DataTypes.String);
            dataTypes.Add("ProductVersion", DataTypes.String);
            dataTypes.Add("Software_MCRVersion", DataTypes.String);

            //OBJECTIVE
            dataTypes.Add("Objective_SerialNumber", DataTypes.String);

            //OPTICAL ENGINE
            dataTypes.Add("OpticalEngine_SerialNumber", DataTypes.String);
            dataTypes.Add("OpticalEngine_FirmwareVersionMCB", DataTypes.String);
            dataTypes.Add("OpticalEngine_FirmwareVersionMPB", DataTypes.String);
            dataTypes.Add("OpticalEngine_StatusMCB", DataTypes.String);
            dataTypes.Add("OpticalEngine_StatusMCBMessage", DataTypes.String);
            dataTypes.Add("OpticalEngine_StatusMPB", DataTypes.String);
            dataTypes.Add("OpticalEngine_StatusMPBMessage", DataTypes.String);
            dataTypes.Add("OpticalEngine_OperatingHours", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_OperatingHoursCoaxial", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_TravelZoom1", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_TravelZoom2", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_TravelZoomIris", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_TravelZoomIllumination", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_Temperature", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_ErrorsConnection", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsEncoderZoom1", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsEncoderZoom2", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsMetaData", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsResetPipe", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsResetDevice", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame6s", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame3s", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame1s", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame500ms", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame150ms", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_ErrorsFrame75ms", DataTypes.Bool);
            dataTypes.Add("OpticalEngine_OnlineTime", DataTypes.Integer);
            dataTypes.Add("OpticalEngine_OfflineTime", DataTypes.Integer);
        }

        /// <summary>
        /// Builds an XPath from a Status element in a property definition file by following only
        /// the first child at each level. Each visited element adds one path step, plus a predicate
        /// when it carries both attribute-name and attribute-value. For example, Status &gt;
        /// ServiceHistory &gt; Components &gt; Component(attribute-name ComponentName,
        /// attribute-value Stand) &gt; SerialNumber gives the same string as the Stand_SerialNumber
        /// entry in the built-in table.
        /// </summary>
        protected override string GetXPathFromXMLNode(XmlNode node)
        {
            string xpath = @"//" + node.Name;

            // An empty Status element yields an empty string, which ParsePropertyDefinitionFile
            // treats as "no rule".
            if (!node.HasChildNodes)
            {
                return string.Empty;
            }

            // Sibling elements after the first child are never visited, so each Status element
            // describes exactly one path. A text child counts as a child node, so the leaf element
            // is expected to be empty.
            XmlNode currentNode = node.ChildNodes[0];
            while (currentNode.HasChildNodes)
            {
                xpath += @"/" + currentNode.Name;

                // The predicate is added only when both attribute values are non-empty. Otherwise
                // the element becomes a plain step.
                if (currentNode.Attributes.Count > 0)
                {
                    string attributeName = currentNode.Attributes["attribute-name"].Value;
                    string attributeValue = currentNode.Attributes["attribute-value"].Value;

                    if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
                    {
                        xpath += @" [@" + attributeName + "='" + attributeValue + "']";
                    }
                }

                currentNode = currentNode.ChildNodes[0];
            }

            // The loop stops at the first element without children, and that element becomes the
            // final step of the path.
            xpath += @"/" + currentNode.Name;

            if (currentNode.Attributes.Count > 0)
            {
                string attributeName = currentNode.Attributes["attribute-name"].Value;
                string attributeValue = currentNode.Attributes["attribute-value"].Value;

                if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
                {
                    xpath += @" [@" + attributeName + "='" + attributeValue + "']";
                }
            }

            return xpath;
        }

        /// <summary>
        /// Reads each Action element that has a create-dataitem key and a dataitem-type, records
        /// the type, and records the XPath built from its Status element. Rules are stored by
        /// indexer, so a key that appears twice keeps the later definition.
        /// </summary>
        protected override void ParsePropertyDefinitionFile(string propertDefinitionFile)
        {
            try
            {
                string filePath = GetPropertyDefinitionFilePath(propertDefinitionFile);

                // An empty path from GetPropertyDefinitionFilePath means the file was not found.
                // The exception is logged by the catch below and rethrown, which makes the
                // constructor fail.
                if (string.IsNullOrEmpty(filePath))
                {
                    Log.Info("Property Definition File not found!");
                    throw new FileNotFoundException($"Property Definition {propertDefinitionFile} File not found!");
                }

                Log.Info("Parse Property Definition File: " + filePath);
                var doc = new XmlDocument();
                doc.Load(filePath);

                // GetElementsByTagName finds Action elements at any depth, not only direct
                // children of the root.
                var actionElements = doc.GetElementsByTagName("Action");

                foreach (XmlElement actionElement in actionElements)
                {
                    if (actionElement.HasAttributes)
                    {
                        string key = actionElement.GetAttribute("create-dataitem");
                        if (!string.IsNullOrEmpty(key))
                        {
                            string type = actionElement.GetAttribute("dataitem-type");

                            if (!string.IsNullOrEmpty(type))
                            {
                                // A dataitem-type of "string", in any letter case, maps to String.
                                // Every other non-empty value, such as "double", maps to Integer.
                                DataTypes dataType = DataTypes.Integer;

                                if (string.Compare(type, "string", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    dataType = DataTypes.String;
                                }

                                // The type is stored even when no XPath can be built below, so
                                // dataTypes can hold keys that xPaths lacks.
                                dataTypes[key] = dataType;
                                string newXPath = string.Empty;

                                // Only the first Status descendant of the Action is used. An
                                // Action without one gets a type but no path.
                                XmlNode statusNode = actionElement.GetElementsByTagName("Status")[0];

                                if (statusNode != null)
                                {
                                    newXPath = GetXPathFromXMLNode(statusNode);
                                    if (!string.IsNullOrEmpty(newXPath))
                                    {
                                        xPaths[key] = newXPath;
                                        Log.Trace($"Added Property definition for '{key}' with path: '{newXPath}'");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error while parsing PropertyDefinitionFile '{propertDefinitionFile}' {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Picks the rule source from the type string: the built-in table for SmartZoom5, otherwise
        /// the "LM" log directory section and the given definition file. ZDT assets also get the
        /// upload queue. The branch is decided by the type argument, not by the assetType passed to
        /// the base.
        /// </summary>
        public LmThing(AssetType assetType, string name, string description, string identifier, string type, string propertyDefinitionFile, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
            : base(assetType, name, description, identifier, client, virtualDirectories)
        {
            if (AssetTypeHelper.FromString(type) == AssetType.SmartZoom5)
            {
                // The type string itself names the section read from the log history settings.
                LogFileDirectories = GetLogFileDirectories(type);

                AddPropertyDefinitionsForSmartzoom5();
            }
            else
            {
                LogFileDirectories = GetLogFileDirectories("LM");

                ParsePropertyDefinitionFile(propertyDefinitionFile);
            }

            // Steps in this branch depend on their order. The queue must exist before
            // CleanupStorage reads its jobs and before the worker starts. The ZDTExchange virtual
            // directory must be registered before TrySendFile builds paths beginning with
            // \ZDTExchange.
            if (AssetTypeHelper.FromString(type) == AssetType.ZDT)
            {
                string applicationPath = @"C:\ProgramData\Carl Zenlelio\ZDTExchange";
                // Jobs are kept in jobs.json inside the exchange folder. CleanupStorage and the
                // worker therefore see jobs left over from a previous run.
                JobPersistenceManager<ZDTSettings> jobPersistence = new JobPersistenceManager<ZDTSettings>(Path.Combine(applicationPath, "jobs.json"));
                applicationQueues = new ApplicationQueue<ZDTSettings>(jobPersistence);
                // Runs before the worker starts, so stale files are removed while queued job files
                // are kept.
                CleanupStorage();

                // Rebroadcasts every transfer event. The worker attaches its own handler
                // separately for its retry logic.
                _baseThing.FileTransferStateChanged += BaseThingOnFileTransferStateChanged;
                _baseThing.AddVirtualDirectory("ZDTExchange", @"C:\ProgramData\Carl Zenlelio\ZDTExchange");

                // Each enqueue response from the hub becomes a job through PostJob.
                ObservableExtensions.Subscribe(ZDTCommunicationHub.WhenEnqueueJobResponseArrived, PostJob); //create job and add to list
                TryStartQueueWorker();

            }

            // Runs for every asset type, so remote log package requests reach OnNext whether or
            // not the upload queue exists.
            _baseThing.Subscribe((IObserver<RemoteLogFilePackageJob>)this);
        }

        /// <summary>
        /// Accepts a job only if its file resolves to a path inside the exchange folder. It then
        /// makes sure a worker is running, since the worker exits once the queue is empty.
        /// </summary>
        protected void PostJob(ZDTSettings settings)
        {
            if (settings == null || !IsInsideExchangeFolder(settings.FilePath))
            {
                Log.Warn("Rejected upload job with file path outside of the exchange folder: {FilePath}", settings?.FilePath);
                return;
            }
            applicationQueues.Enqueue(settings);
            TryStartQueueWorker();
        }
        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test. For example,
        /// "&lt;exchange&gt;\app1\f.zip" passes, while "&lt;exchange&gt;\..\other.txt" resolves to
        /// the parent folder and fails. Null, empty or malformed paths, which make GetFullPath
        /// throw, return false.
        /// </summary>
        private static bool IsInsideExchangeFolder(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            try
            {
                // The trailing backslash stops a sibling folder such as "ZDTExchange2" from
                // matching the prefix.
                string basePath = Path.GetFullPath(@"C:\ProgramData\Carl Zenlelio\ZDTExchange").TrimEnd('\\') + "\\";
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Claims the worker flag under the lock so that at most one worker runs. A caller that
        /// finds the flag already set returns and leaves its job to the running worker.
        /// </summary>
        private void TryStartQueueWorker()
        {
            lock (workerLock)
            {
                if (queueWorking) return;
                queueWorking = true;
            }
            // The worker blocks on sleeps and waits, so it runs on a pool thread rather than on
            // the caller's thread.
            Task.Run(() =>
            {// Run queue tasks in the background
                StartQueueWorker();
            });
        }
        /// <summary>
        /// Drains the queue one job at a time. It peeks at the head job, waits until the thing is
        /// bound, and sends the file until the job's retry count reaches zero. Only then is the job
        /// removed and its local file deleted. A transfer state handler, filtered to the current
        /// transfer id, ends each wait early and zeroes the retry count on success or remote
        /// cancel.
        /// </summary>
        private void StartQueueWorker()
        {
            ManualResetEvent mre = new ManualResetEvent(false);
            ZDTSettings job = null; // start with no job
            string currentJobId = null;

            EventHandler<FileTransferEventArgs> onFileTransferStateChanged = (sender, e) =>
            {
                // Events for other transfers, and any event arriving before the first job is
                // taken, are ignored.
                if (!e.TransferId.Equals(currentJobId) || job == null) return;
                // A validated completion zeroes the retries, so the do/while below ends and the
                // finally removes the job.
                if (e.IsComplete && e.State.Equals("VALIDATED")) // Job done
                {
                    Log.Trace("Finished file transfer: " + job.FilePath);
                    job.RetryCount = 0;
                }
                else if (e.State.Equals("CANCELED"))
                {
                    Log.Warn("File transfer: " + job.FilePath + " was canceled remotely. Aborting retries.");
                    job.RetryCount = 0;
                }
                else if (e.State.Equals("ERROR"))
                {
                    Log.Warn($"File transfer: {job.FilePath} had an error. Retrycount: {job.RetryCount}");
                }
                // Any state event for the current transfer releases the wait, not only a final
                // one.
                mre.Set();
            };
            // Attached once per worker run and detached after the queue drains, so handlers do not
            // pile up across runs.
            _baseThing.FileTransferStateChanged += onFileTransferStateChanged;

            while (applicationQueues.Count() > 0) // get job from queue and send via file transfer
            {
                Log.Trace("Upload Job starting");

                // The job stays at the head of the persisted queue while it is being sent. A
                // restart during a transfer therefore finds it again.
                job = applicationQueues.Peek(); // don't remove job from the head of list just take data

                // Jobs loaded from jobs.json bypass PostJob's path check, so the path is checked
                // again here. Rejected jobs are dropped without deleting their file.
                if (!IsInsideExchangeFolder(job.FilePath))
                {
                    Log.Warn("Skipping upload job with file path outside of the exchange folder: {FilePath}", job.FilePath);
                    applicationQueues.Dequeue();
                    continue;
                }

                // Blocks the worker until the thing is bound, checking every five seconds, with no
                // upper limit.
                while (!isBound()) // if the agent is not bound you can't send anything.
                {
                    Log.Trace("Wait 5sec until thing is bound until processing que or check again.");
                    Thread.Sleep(5000);
                }


                // The count is decremented before each attempt, so the loop body always runs at
                // least once. For example, a job with RetryCount 3 that keeps reporting ERROR is
                // sent with the count at 2, 1 and 0, then removed. A job with RetryCount 0 gets a
                // single attempt.
                do // send every job until retry count is 0
                {
                    Log.Trace("Trying to transfer file: " + job.FilePath);
                    try
                    {
                        job.RetryCount--;
                        mre.Reset();
                        // The returned transfer id is what the handler compares against. Events
                        // carry this id.
                        currentJobId = TrySendFile(job);
                        // Returns when the handler signals or after five minutes. A timeout counts
                        // as a used attempt.
                        mre.WaitOne(TimeSpan.FromMilliseconds(REMOTE_SERVICE_SEND_FILE_TIMEOUT));
                    }
                    catch (Exception e)
                    {
                        // Covers failures from GetFileTarget and SendFile. The attempt already
                        // spent its retry through the decrement above.
                        Log.Error(e, "Filed to transfer file: {Message}", e.Message);
                        if (job.RetryCount <= 0)
                            break; // no more retries, continue with next job

                        Log.Debug("Queue thread is sleeping for {WAIT_BEFORE_NEXT_RETRY} msec", WAIT_BEFORE_NEXT_RETRY);
                        Thread.Sleep(WAIT_BEFORE_NEXT_RETRY);
                    }
                    finally
                    {
                        // Also runs when the catch breaks out. A job is therefore removed, and its
                        // file deleted, once its retries are used up, whether it succeeded, was
                        // canceled or kept failing.
                        if (job.RetryCount <= 0)
                        {
                            applicationQueues.Dequeue(); // remove job from job list
                            DeleteFileIfExists(job.FilePath);
                        }

                    }

                } while (job.RetryCount > 0);

            }
            // Detached before the flag is cleared, so a new worker started below does not share
            // this handler.
            _baseThing.FileTransferStateChanged -= onFileTransferStateChanged;
            // Clearing the flag under the lock lets a later PostJob or the check below start a
            // fresh worker.
            lock (workerLock)
            {
                queueWorking = false;
            }
            // A job posted while the flag was still set would otherwise stay queued.
            if (applicationQueues.Count() > 0)
                TryStartQueueWorker();

            // Removes exchange files older than five minutes that no queued job references.
            CleanupStorage();
            Log.Trace("Queue finished all upload jobs");
        }
        /// <summary>
        /// Logs each transfer event and passes it to the shared broadcaster instance, whatever
        /// worker state exists.
        /// </summary>
        private void BaseThingOnFileTransferStateChanged(object sender, FileTransferEventArgs fte)
        {
            Log.Debug("FileTransferEvent received. Details Id: {TransferId}, IsComplete: {IsComplete}, State: {State}, Message: {Message}.", fte.TransferId, fte.IsComplete, fte.State, fte.Message);
            FileTransmissionBroadcaster.Instance.Notify(fte);
        }

        #region JobQueueRegion
        /// <summary>
        /// Asks the server for the file's target, then sends the file from the ZDTExchange virtual
        /// directory. The local directory is converted to a virtual one. For a file at
        /// "&lt;exchange&gt;\app1\sub\f.zip", the directory "&lt;exchange&gt;\app1\sub" loses the
        /// base prefix ("\app1\sub"), is trimmed to "app1\sub", is joined to
        /// "ZDTExchange\app1\sub", and with the leading slash turned into a backslash becomes
        /// "\ZDTExchange\app1\sub".
        /// </summary>
        private string TrySendFile(ZDTSettings job)
        {
            FileTarget fileTarget = GetFileTarget(job);
            // The job path has already passed IsInsideExchangeFolder, so the directory starts with
            // the base path and the Substring stays in range. A file directly in the exchange root
            // gives an empty remainder and ends up as "\ZDTExchange".
            var directory = new FileInfo(job.FilePath).DirectoryName.Substring("C:\\ProgramData\\Carl Zenlelio\\ZDTExchange".Length);
            // Removes the separator left behind after stripping the base path.
            directory = directory.TrimStart('\\');
            directory = "/" + Path.Combine("ZDTExchange", directory);
            directory = directory.Replace("/", "\\");
            var fileName = Path.GetFileName(job.FilePath);

            // The returned transfer id lets the worker's handler match state events to this
            // attempt.
            return _baseThing.SendFile(directory, fileName, fileTarget.TargetRepository, fileTarget.TargetPath, fileTarget.TargetFile, REMOTE_SERVICE_SEND_FILE_TIMEOUT, true);
        }
        /// <summary>
        /// Calls the remote GetFileTarget service on this thing with the application id and the
        /// file path relative to that application's folder. The target file, path and repository
        /// are taken from the first returned row. Any failure, including an empty result, is logged
        /// and thrown again as a plain Exception for the worker's retry logic.
        /// </summary>
        private FileTarget GetFileTarget(ZDTSettings settings)
        {
            try
            {
                Log.Debug("Trying to get a list of remote properties from server [GetRemoteProperties]...");
                var localStorageInfo = System.IO.Path.Combine(@"C:\ProgramData\Carl Zenlelio\ZDTExchange", settings.ApplicationId);
                // For ApplicationId "app1" and a file "<exchange>\app1\sub\f.zip", the folder
                // prefix is removed and the leading separator trimmed, which gives "sub\f.zip".
                var relativeFilePath = settings.FilePath.Replace(localStorageInfo, string.Empty).TrimStart(new[] { '\\', '/' });

                var param = new ValueCollection();
                param.Add("applicationID", new StringPrimitive(settings.ApplicationId));
                param.Add("relativeFilePath", new StringPrimitive(relativeFilePath));

                var fileTransferInfos = _baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "GetFileTarget", param, 300000).toJSON()["rows"];
                var fileTargetName = fileTransferInfos.First["targetFile"].ToString();
                var fileTargetPath = fileTransferInfos.First["targetPath"].ToString();
                var fileTargetRepository = fileTransferInfos.First["targetRepository"].ToString();

                return new FileTarget(fileTargetName, fileTargetPath, fileTargetRepository);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error invoking GetFileTarget for ThingName: {NameForIdentifier} - Error: {Message}", NameForIdentifier, e.Message);
                throw new Exception("Error invoking GetFileTarget for ThingName");
            }
        }

        #endregion JobQueueRegion

        /// <summary>
        /// Adds nothing to the base initialization.
        /// </summary>
        public override void InitializeThing()
        {
            base.InitializeThing();
        }

        /// <summary>
        /// Runs a log scan with false as its argument before the base device scan.
        /// </summary>
        public override void scanDevice()
        {
            base.ScanLogs(false);
            base.scanDevice();
        }
        /// <summary>
        /// Reads the log history settings JSON and, for the given type, joins each existing install
        /// directory with each configured log directory name. Only combinations that exist on disk
        /// are kept, keyed by log directory name. A "config" entry pointing next to the executing
        /// assembly is added afterwards. Errors while reading the settings are logged and rethrown.
        /// Errors while adding config are only logged.
        /// </summary>
        public static Dictionary<string, string> GetLogFileDirectories(string type = "LM")
        {
            string data = (string)GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>().ReadLogHistoryFile();
            Dictionary<string, string> logDirs = new Dictionary<string, string>();
            try
            {
                //json 에서 LogFileSettings에서 지정된 type에 대해서 폴더리스트를 가져옴
                var dataJson = JsonConvert.DeserializeObject<dynamic>(data);

                // The settings are indexed as LogFileSettings → type → InstallDirectory and
                // LogDirectories. An unknown type fails here and reaches the catch.
                foreach (dynamic dir in dataJson["LogFileSettings"][type]["InstallDirectory"])
                {
                    //폴더에서 가져온 경로가 없을경우 continue
                    if (!Directory.Exists((string)dir))
                        continue;
                    foreach (dynamic log in dataJson["LogFileSettings"][type]["LogDirectories"])
                    {
                        string logDirName = (string)log;
                        //경로 + "\" + 로그폴더          
                        string logDirPath = (string)dir + "\\" + logDirName;

                        // Collapses the doubled separator that appears when an install directory
                        // already ends in a backslash. For example, "D:\App\" plus "Logs" becomes
                        // "D:\App\Logs".
                        logDirPath = logDirPath.Replace("\\\\", "\\");
                        if (Directory.Exists(logDirPath))
                        {
                            // When a log directory name exists under several install directories,
                            // the last one found wins.
                            logDirs[logDirName] = logDirPath;
                            Log.Info("Added log directory: " + logDirPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get log directories: " + e.Message);
                throw;
            }

            try
            {
                string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Path.Combine with a single argument returns it unchanged, so the value is the
                // folder path plus "\config".
                logDirs["config"] = Path.Combine(folderPath + @"\config");       //Dir: ex) AgentSDK/config
            }
            catch (Exception e)
            {
                Log.Error("Failed to set virtual config path: " + e.Message);
            }

            return logDirs;
        }
        /// <summary>
        /// Deletes files in the exchange folder's subdirectories whose creation time is more than
        /// five minutes before now. Files referenced by a queued job and jobs.json are kept. The
        /// five-minute margin leaves recently written files alone even if they are not queued yet.
        /// </summary>
        private void CleanupStorage()
        {
            Log.Trace("Cleaning Storage.");

            var allJobs = applicationQueues.GetAllJobs();
            var directoryPath = @"C:\ProgramData\Carl Zenlelio\ZDTExchange";
            var stack = new List<string>();

            var checkTime = DateTime.Now;
            foreach (string file in GetAllFilesInDirectoryOlderThen(directoryPath, stack, checkTime.AddMinutes(-5)))
            {
                // Job paths may use forward slashes, so they are normalized before comparison. The
                // comparison is exact and case-sensitive.
                if (allJobs.Any(i => i.FilePath.Replace("/", "\\") == file)) //file is in list should not be deleted from disk 
                    continue;
                if (file == Path.Combine(@"C:\ProgramData\Carl Zenlelio\ZDTExchange", "jobs.json"))
                    continue;

                // Errors during deletion are logged by DeleteFileIfExists and do not stop the
                // loop.
                DeleteFileIfExists(file);
            }
            Log.Trace("Cleaning Storage finished.");
        }
        /// <summary>
        /// Deletes the file if present. Failures are logged and swallowed, so callers continue with
        /// the next job or file.
        /// </summary>
        private void DeleteFileIfExists(string filePath)
        {
            // remove file from disk
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Log.Debug("Deleted uploaded file {File}", filePath);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to remove logfile after upload: {Message}", e.Message);
            }
        }
        /// <summary>
        /// Collects files depth-first from every subdirectory below mainDirectory into the same
        /// list it returns. Files lying directly in mainDirectory are not collected. An exception
        /// at one level is logged, and the files gathered so far are returned.
        /// </summary>
        private IList<string> GetAllFilesInDirectoryOlderThen(string mainDirectory, IList<string> files, DateTime time)
        {
            try
            {
                var subDirs = Directory.GetDirectories(mainDirectory);

                foreach (var subdir in subDirs)
                {
                    foreach (var file in Directory.GetFiles(subdir))
                    {
                        // Files created at or after the cut-off time are skipped. Only older files
                        // are collected.
                        if (File.GetCreationTime(file) >= time)
                            continue;
                        files.Add(file);
                    }

                    // Passes the shared list down, so the whole tree builds a single result.
                    files = GetAllFilesInDirectoryOlderThen(subdir, files, time);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to read file: {Message}", e.Message);
            }
            return files;
        }

        /// <summary>
        /// For each existing log directory, creates three watchers on file names: new *.xml files
        /// get their parse history reset, and rotated *.xml.* archives and *.xlog* files are queued
        /// for upload with a validity of LogScanTimeInterval minutes. Failure to create a watcher
        /// is logged per directory, and the remaining directories are still handled.
        /// </summary>
        protected override void CreateEventHandlers()
        {
            foreach (var logDir in LogFileDirectories.Values)
            {
                if (Directory.Exists(logDir))
                {
                    try
                    {
                        // Create a new FileSystemWatcher and set its properties.
                        logFileWatcher = new FileSystemWatcher();
                        logFileWatcher.Path = logDir;
                        logFileWatcher.NotifyFilter = NotifyFilters.FileName;
                        logFileWatcher.Filter = "*.xml";
                        // A newly created log file starts with a recorded read position of 0, so
                        // parsing begins at its start.
                        logFileWatcher.Created += (s, e) =>
                                {
                                    logHistoryManager.UpdateLogFileParseHistory(e.FullPath, 0);
                                };

                        logFileWatcher.EnableRaisingEvents = true;

                        // Rotated archives, such as a name ending in ".xml.1", match this filter.
                        // Both creation and renaming into such a name queue an upload.
                        logFileArchiveWatcher = new FileSystemWatcher
                        {
                            Path = logDir,
                            NotifyFilter = NotifyFilters.FileName,
                            Filter = "*.xml.*"
                        };
                        logFileArchiveWatcher.Created += (s, e) => QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                        logFileArchiveWatcher.Renamed += (s, e) => QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));

                        logFileArchiveWatcher.EnableRaisingEvents = true;

                        // Renames are included because a file may appear under this pattern only
                        // after being renamed.
                        zmiWatcher = new FileSystemWatcher
                        {
                            Path = logDir,
                            NotifyFilter = NotifyFilters.FileName,
                            Filter = "*.xlog*"
                        };
                        zmiWatcher.Created += (s, e) => QueueCensoredLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                        zmiWatcher.Renamed += (s, e) => QueueCensoredLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                        zmiWatcher.EnableRaisingEvents = true;

                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to create FileSystemWatcher: " + ex.Message);
                    }
                }
                else
                {
                    // Missing directories are skipped with a warning and get no watchers.
                    Log.Warn("Directory does not exist: {}. No file watchers created for this directory.", logDir);
                }
            }
        }

        /// <summary>
        /// Lists *.xml and *.xlog* files in every given directory and maps each full path to a
        /// state whose read position is the file's current length. A file matched twice, for
        /// example when a directory is listed twice, ends up as a single entry.
        /// </summary>
        protected override Dictionary<string, LastFileState> GetLogPaths(List<string> logDirs)
        {
            Dictionary<string, LastFileState> filesToBeUploaded = new Dictionary<string, LastFileState>();
            List<FileInfo> allFiles = new List<FileInfo>();

            foreach (string logDir in logDirs)
            {
                DirectoryInfo dir = new DirectoryInfo(logDir);
                // GetFiles throws for a directory that does not exist, and nothing here catches
                // it.
                allFiles.AddRange(dir.GetFiles("*.xml").ToList());
                allFiles.AddRange(dir.GetFiles("*.xlog*").ToList());
            }

            foreach (FileInfo file in allFiles)
            {
                LastFileState fileState = null;
                if (!filesToBeUploaded.Keys.Contains(file.FullName))
                {
                    fileState = new LastFileState();
                    filesToBeUploaded[file.FullName] = fileState;
                }
                else
                {
                    fileState = filesToBeUploaded[file.FullName];
                }

                fileState.LastFileReadPosition = file.Length;
            }

            return filesToBeUploaded;
        }

        /// <summary>
        /// Every file passed in is parsed. Nothing is filtered by name or content.
        /// </summary>
        protected override bool CheckIfFileToBeParsed(string filePath)
        {
            return true;
        }

        /// <summary>
        /// Reads log4j/log4net XML events from startPosition onward and returns the position after
        /// the last complete element read. Error-level events with a message update the
        /// ErrorMessage property, and all other events with a message go to ParseXML. Nodes that
        /// fail to parse are logged and skipped. A read failure, such as a half-written trailing
        /// element, ends the pass with the position of the last complete element.
        /// </summary>
        protected override long ParseLogFile(string path, long startPosition)
        {
            long filePosition = startPosition;

            XmlDocument xmlDocument = new XmlDocument();

            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);

            // Registering both prefixes with an empty namespace lets prefixed names like
            // log4j:event be read without namespace declarations in the fragment.
            ns.AddNamespace("log4j", String.Empty);
            ns.AddNamespace("log4net", String.Empty);

            XmlParserContext context = new XmlParserContext(null,
                                                                ns,
                                                                null,
                                                                XmlSpace.None);

            Encoding encoding = Encoding.UTF8;
            // Fragment conformance lets the reader accept many top-level event elements with no
            // single root. A null resolver and ignored DTDs mean nothing is fetched or expanded
            // from the log content.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                CheckCharacters = false,
                XmlResolver = null,
                DtdProcessing = DtdProcessing.Ignore
            };

            // A missing file leaves the position unchanged, so it is retried at the same point
            // later.
            if (!File.Exists(path))
            {
                Log.Trace("File '" + path + "'doesn't exist ");
                return filePosition;
            }

            // ReadWrite sharing lets the file be read while the logging process still has it open
            // for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A file no longer than the saved position returns its own length. For example, a
                // start of 5000 with a truncated length of 1200 returns 1200, so the next read
                // starts from 1200.
                if (stream.Length <= startPosition)
                {
                    return stream.Length;
                }

                using (StreamReader streamReader = new StreamReader(stream, encoding))
                {
                    streamReader.SetPosition(startPosition);
                    XmlReader reader = XmlReader.Create(streamReader, settings, context);
                    try
                    {
                        // The first Read positions the reader on the first node. After that,
                        // non-element nodes are stepped over one at a time.
                        reader.Read();
                        while (!reader.EOF)
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                            {
                                reader.Read();
                                continue;
                            }

                            // ReadFrom consumes the whole element and moves the reader past it, so
                            // the loop does not call Read again after an element.
                            XElement el = XNode.ReadFrom(reader) as XElement;
                            // Recorded before the content is inspected, so an element that fails
                            // to parse is still treated as read and is not parsed again next time.
                            filePosition = streamReader.GetPosition();
                            try
                            {
                                // The comparison uses the local name, so prefixed log4j:event and
                                // plain event elements are both accepted.
                                if (el == null || !el.Name.LocalName.Equals("event", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    Log.Trace("Ignoring node, because it is not an event node");
                                    continue;
                                }

                                XElement messageNode = el.Element("message");
                                if (messageNode == null)
                                {
                                    Log.Trace("Ignoring node, because it is not an message node within an event node");
                                    continue;
                                }

                                if (el.HasAttributes)
                                {
                                    Log.Trace("Analyzing node...");
                                    string logLevel = el.Attribute("level")?.Value;
                                    if (logLevel != null && logLevel.Equals("ERROR", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        DateTime timestamp;
                                        // An unparseable or missing timestamp leaves
                                        // DateTime.MinValue, which is then converted to UTC.
                                        DateTime.TryParse(el.Attribute("timestamp")?.Value, out timestamp);

                                        string errorMessageString = messageNode.Value;
                                        // The embedded XML starts at the first "<Message>". When
                                        // there is none, IndexOf returns -1, Substring throws, and
                                        // the node is skipped by the catch below.
                                        errorMessageString = errorMessageString
                                            .Substring(errorMessageString.IndexOf("<Message>", StringComparison.CurrentCultureIgnoreCase))
                                            .Trim();

                                        var errorMessageXml = new XmlDocument();
                                        errorMessageXml.LoadXml(errorMessageString);
                                        ParseErrorMessage(errorMessageXml, timestamp.ToUniversalTime());

                                        continue;
                                    }
                                }

                                // Non-error events and events without attributes are treated as
                                // status messages starting at "<Status>".
                                var xmlDoc = new XmlDocument();
                                string statusString = messageNode.Value;
                                statusString = statusString
                                    .Substring(statusString.IndexOf("<Status>", StringComparison.CurrentCultureIgnoreCase))
                                    .Trim();

                                xmlDoc.LoadXml(statusString);
                                Log.Trace("Parsing node...");
                                ParseXML(xmlDoc);
                            }
                            catch (Exception e)
                            {
                                Log.Trace("Could not parse node: " + e.Message);
                            }
                        }
                    }
                    catch (Exception e3)
                    {
                        Log.Trace("Could not parse xml: " + e3.Message);
                    }
                }
            }

            // The returned position is where the next call resumes.
            return filePosition;
        }

        /// <summary>
        /// Sets ErrorMessage from the trimmed text of the first Message element, stamped with the
        /// event time, and pushes subscribed properties with a 15000 ms timeout. An empty message
        /// or a document without Message elements changes nothing.
        /// </summary>
        protected void ParseErrorMessage(XmlDocument xml, DateTime dateTime)
        {
            try
            {
                XmlNodeList errorMessageNodeList = xml.GetElementsByTagName("Message");

                if (errorMessageNodeList.Count == 0)
                {
                    return;
                }

                string errorMessage = errorMessageNodeList[0].InnerText;
                errorMessage = errorMessage.Trim();

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    setProperty("ErrorMessage", new StringPrimitive(errorMessage), dateTime, true);
                    base._baseThing.updateSubscribedProperties(15000);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to parse errorMessage in \"" + xml.ToString() + "\": " + e.Message);
            }
        }

        /// <summary>
        /// Processes one status document. Session records come first. Then the document timestamp
        /// is found, and every platform property with a rule is matched against the document.
        /// Properties are pushed once at the end if any matching node was found. A bad timestamp or
        /// any other failure outside the per-property loop discards the whole document after
        /// logging.
        /// </summary>
        protected void ParseXML(XmlDocument xml)
        {
            try
            {
                bool propertyUpdatePending = false;

                // Session handling runs even for documents without a service history section.
                ParseZenSessionInformation(xml);

                // Documents with a HealthStatus section instead of ServiceHistory also take their
                // timestamp from DateTimeUTC.
                XmlNodeList serviceHistoryNodeList = xml.GetElementsByTagName("ServiceHistory");
                if (serviceHistoryNodeList.Count == 0)
                {
                    serviceHistoryNodeList = xml.GetElementsByTagName("HealthStatus");
                }

                // Without a service section or a DateTimeUTC element, properties are stamped with
                // the current UTC time.
                DateTime dateTimeUtc = DateTime.UtcNow;

                if (serviceHistoryNodeList.Count != 0)
                {
                    XmlNodeList dateTimeNodeList = xml.GetElementsByTagName("DateTimeUTC");
                    if (dateTimeNodeList.Count != 0)
                    {
                        try
                        {
                            // SmartZoom5 writes a month-first, 12-hour timestamp. Other types use
                            // year-month-day with a 24-hour time and a trailing Z.
                            if (AssetType.SmartZoom5.Equals(_baseThing.AssetType))
                            {
                                dateTimeUtc = DateTime.ParseExact(dateTimeNodeList.Item(0)?.InnerText, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                dateTimeUtc = DateTime.ParseExact(dateTimeNodeList.Item(0)?.InnerText, "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture);
                            }
                        }
                        catch (FormatException e)
                        {
                            Log.Error(e, "Cannot parse datetime '{0}' - Error: {1}", dateTimeNodeList.Item(0)?.InnerText, e.Message);
                            // The rethrown FormatException is caught by the outer catch, so no
                            // property from this document is set.
                            throw e;
                        }
                    }
                }

                // Only properties defined on the platform are visited. Rules in xPaths whose key
                // is not a platform property are never evaluated.
                foreach (KeyValuePair<string, Property> keyValuePair in GetBaseThing().getProperties())
                {
                    KeyValuePair<string, string> node;
                    if (xPaths.ContainsKey(keyValuePair.Key))
                    {
                        node = new KeyValuePair<string, string>(keyValuePair.Key, xPaths[keyValuePair.Key]);
                    }
                    else
                    {
                        Log.Trace("No parse rule for {PropertyKey} found.", keyValuePair.Key);
                        continue;
                    }

                    try
                    {
                        // The flag accumulates with OR, so a single matching node among many
                        // properties is enough to trigger the push.
                        propertyUpdatePending |= ParseNode(node, xml, dateTimeUtc);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to parse node \"" + node.Value + "\": " + e.Message);
                    }
                }

                // Pushing once per document, rather than once per property, keeps it to a single
                // update call.
                if (propertyUpdatePending)
                {
                    base._baseThing.updateSubscribedProperties(15000);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse xml \"" + xml?.ToString() + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// Tracks application sessions from start info and uptime info records. With no open
        /// session, a start record opens one. An uptime record with the open session's process id
        /// closes it and publishes its duration and table. A record with a different process id
        /// reports the open session as not ended regularly and replaces it. A second start with the
        /// same process id raises a warning.
        /// </summary>
        protected void ParseZenSessionInformation(XmlDocument xmlDocument)
        {
            try
            {
                var node = xmlDocument.SelectSingleNode(@"//Status/TWXAppStartInfo");
                var nodeUptime = xmlDocument.SelectSingleNode(@"//Status/TWXUptimeInfo");

                // Documents with neither record leave the session state unchanged. The finally
                // block still pushes properties.
                if (node != null || nodeUptime != null)
                {
                    ZenSession newSession = new ZenSession(xmlDocument);
                    if (currentZenSession != null)
                    {
                        // Only an uptime record closes a session. Duration and end time come from
                        // the new record and are published at its end time.
                        if (newSession.ProcessId == currentZenSession.ProcessId && newSession.Type == ZenSession.ZenSessionType.TWXUptimeInfo)
                        {
                            currentZenSession = null;
                            setProperty("ZenSessionDuration", new NumberPrimitive(newSession.Duration.Value), newSession.EndDateTime.Value, true);
                            setProperty("ZenSession", newSession.GetZenSessionInfoTableWithEntry(), newSession.EndDateTime.Value, true);
                        }
                        else if (newSession.ProcessId != currentZenSession.ProcessId)
                        {
                            // The unfinished session is published at its own start time before
                            // being replaced.
                            setProperty("ZenSession", currentZenSession.GetZenSessionInfoTableWithEntry(), currentZenSession.StartDateTime, true);
                            string message = "ZEN Session: Session didn't end regulary!";
                            setProperty("ErrorMessage", new StringPrimitive(message), currentZenSession.StartDateTime, true);
                            currentZenSession = newSession;
                        }
                        else
                        {
                            // ProcessId is the same 
                            string message = "ZEN Session: started two times with same process id!";
                            // The open session is kept as it is. Only a warning is published.
                            setProperty("WarningMessage", new StringPrimitive(message), currentZenSession.StartDateTime, true);
                        }
                    }
                    else
                    {
                        if (currentZenSession == null && newSession.Type == ZenSession.ZenSessionType.TWXUptimeInfo)
                        {
                            // An uptime record with no open session ends up as a WarningMessage
                            // through the catch below and does not change currentZenSession.
                            throw new ArgumentException("No ZenSession Start before End found");
                        }
                        currentZenSession = newSession;
                    }
                }
            }
            catch (Exception e)
            {
                string str = "Failed to parse ZEN Session information: " + e.Message;
                Log.Error(str);
                // Errors are stamped with local time here, while other properties use the document
                // or event time.
                setProperty("WarningMessage", new StringPrimitive(str), DateTime.Now, true);
            }
            finally
            {
                // Pushes with a 1000 ms timeout after every call, whether or not anything changed.
                base._baseThing.updateSubscribedProperties(1000);
            }
        }

        /// <summary>
        /// Evaluates one property's XPath and, when it selects a node with non-empty text, converts
        /// that text by the platform property's base type and sets the property at dateTimeUtc. It
        /// returns true once a node was found, except when an integer or number fails to parse.
        /// Text that is missing or empty, or that belongs to an unsupported type or a property
        /// absent from the platform, sets nothing.
        /// </summary>
        private bool ParseNode(KeyValuePair<string, string> node, XmlDocument xmlDocument, DateTime dateTimeUtc)
        {
            bool propertyUpdatePending = false;

            XmlNode parsedNode = xmlDocument.SelectSingleNode(node.Value);

            // SelectSingleNode returns the first match only, so repeated components use their
            // first occurrence.
            if (parsedNode != null && !string.IsNullOrEmpty(parsedNode.InnerText))
            {

                // Set before conversion, so properties of unsupported base types still report a
                // pending update.
                propertyUpdatePending = true;
                DataTypes dataType;
                dataTypes.TryGetValue(node.Key, out dataType);

                Property currentProperty = getProperty(node.Key);

                if (currentProperty != null)
                {
                    BaseTypes baseType = currentProperty.getPropertyDefinition().getBaseType();

                    if (BaseTypes.STRING.Equals(baseType))
                    {
                        setProperty(node.Key, new StringPrimitive(parsedNode.InnerText), dateTimeUtc, true);
                    }
                    else if (BaseTypes.INTEGER.Equals(baseType))
                    {
                        int intOut;
                        // NumberStyles.Any with the invariant culture accepts grouping and a
                        // decimal point. "1,234" gives 1234 and "12.0" gives 12, but "12.5" fails,
                        // because an int cannot hold a non-zero fraction.
                        if (int.TryParse(parsedNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out intOut))
                        {
                            setProperty(node.Key, new IntegerPrimitive(intOut), dateTimeUtc, true);
                        }
                        else
                        {
                            Log.Info($"Failed to parse '{node.Key}'");
                            return false;
                        }
                    }
                    else if (BaseTypes.NUMBER.Equals(baseType))
                    {
                        double doubleOut;
                        // Decimal points are read with the invariant culture, so "3.5" gives 3.5
                        // regardless of the machine's locale.
                        if (double.TryParse(parsedNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleOut))
                        {
                            setProperty(node.Key, new NumberPrimitive(doubleOut), dateTimeUtc, true);
                        }
                        else
                        {
                            Log.Info($"Failed to parse '{node.Key}'");
                            return false;
                        }
                    }
                    else
                    {
                        // Base types other than STRING, INTEGER and NUMBER are logged and skipped.
                        Log.Error($"Ignoring {{NodeKey}} as it is not defined how to Parse {{DataTypeTwx}} for platform.", node.Key, baseType.ToString());
                    }
                }
                else
                {
                    Log.Trace("Ignoring {NodeKey} as it is not defined on platform.", node.Key);
                }
            }

            return propertyUpdatePending;  // Return whether an updateSubscribedProperties is needed.
        }

        /// <summary>
        /// Makes a censored copy of a rotated log file in the upload queue directory and queues it
        /// as a low-priority archived upload. Both success and error delete the copy. Nothing is
        /// queued when the queue has no capacity left or an identical identifier is already queued.
        /// If queuing throws, the copy is deleted after a delay.
        /// </summary>
        protected override void QueueCensoredHistoryLogFile(string originalUncensoredFilePath, TimeSpan validUntilPeriod)
        {
            IFileUploadQueue fileUploadQueue = GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>();
            FileInfo fileInfo = new FileInfo(originalUncensoredFilePath);
            string dirName = new DirectoryInfo(fileInfo.DirectoryName).Name;
            // The identifier combines the thing name, the parent folder name and a UTC timestamp
            // with the file name minus its last extension. For "Logs\app.xml.3" on thing "T1" this
            // gives "/T1/Archive/Logs/" followed by the timestamp and "app.xml". Because the
            // timestamp has one-second resolution, the duplicate check only catches the same file
            // queued within the same second.
            string identifier = Path.Combine("/" + NameForIdentifier + "/Archive/" + dirName + "/", $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss_}" + Path.GetFileNameWithoutExtension(fileInfo.Name));

            if (fileUploadQueue.CapacityLeft() > 0 && !fileUploadQueue.IsJobAlreadyInQueue("PREDICTIVE_SERVICE_ARCHIVED", identifier))
            {
                // The censored copy is created only after the capacity and duplicate checks pass,
                // so skipped files leave no copy behind.
                FileInfo censoredFile = new FileInfo(LogfileFilterHelper.CreateCensoredFileFromSourceFile(originalUncensoredFilePath, fileUploadQueue.GetQueueDirectory())); // Now final upload file.

                // Add to Queue for Uploading
                try
                {
                    DateTime validUntil = DateTime.Now.Add(validUntilPeriod);
                    // The size recorded for the job is the original file's length, not the
                    // censored copy's.
                    long fileSize = fileInfo.Length;
                    List<PostStep> errorSteps = new List<PostStep>() { PostStep.DELETE };
                    List<PostStep> successSteps = new List<PostStep>() { PostStep.DELETE };

                    ICensoredJob censoredJob = new CensoredJob("PREDICTIVE_SERVICE_ARCHIVED", censoredFile.FullName, originalUncensoredFilePath, identifier, validUntil, TimeSpan.FromMilliseconds(REMOTE_SERVICE_SEND_FILE_TIMEOUT), 10, Priority.Low, fileSize, DateTime.Now, successSteps, errorSteps);

                    fileUploadQueue.QueueFile(censoredJob);

                }
                catch (Exception ex1)
                {
                    Log.Error(ex1, "Failed to queue zipped logfile {Path}. Deleting censored file...", originalUncensoredFilePath);

                    // The copy is removed through delayed deletion rather than at once.
                    LogfileFilterHelper.delayedDelete(censoredFile.FullName, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);
                }
            }
            else
            {
                Log.Warn("Capacity of queue exhausted or already queued file for " + identifier + ". Skipping upload of file " + originalUncensoredFilePath);
            }
        }

        /// <summary>
        /// Kind decides the conversion: Utc values are returned as they are, and Local or
        /// Unspecified values are shifted from local time to UTC.
        /// </summary>
        protected override DateTime GetDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        /// <summary>
        /// Called for each remote log package job the base thing publishes, and hands it straight
        /// to the shared handler.
        /// </summary>
        public void OnNext(RemoteLogFilePackageJob job)
        {
            HandleRemoteLogFilePackageJob(job);
        }
    }
}
