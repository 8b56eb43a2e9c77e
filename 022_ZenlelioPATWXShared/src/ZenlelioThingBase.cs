/*
 * Wraps a platform-connected virtual thing for a device agent: it binds the thing by resolving its
 * platform name, pulls property definitions and values, pushes permissions and machine facts, and
 * scans local log files so new lines are parsed and censored copies are queued for upload.
 * InitializeThing must run before most other members, because every later platform call addresses
 * the thing by NameForIdentifier, which only that method fills in. Writes made through this
 * class's setProperty family reach the wrapped thing only for names registered with enabled set to
 * true in propertyEnabledStates. Per-file read and upload positions live in the log history
 * manager, and ScanLogs advances them. The code-first constructor starts a loop that runs queued
 * log-package jobs one at a time; subclasses supply line parsing, file selection, time conversion
 * and event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Zenlelio.PA.Infrastructure.SignalR.Server.Hubs;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.Extensions;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Modules;
using Zenlelio.PA.TWX.Shared.Modules.LogExport;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.metadata;
using com.quararex.messagestore;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.properties;
using com.quararex.types.primitives.structs;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using ILogger = NLog.ILogger;

namespace Zenlelio.PA.TWX.Shared
{
	/// <summary>
	/// Observes the wrapped thing twice. String commands arrive at OnNext(string) and remote
	/// service request jobs arrive at OnNext(RemoteServiceRequestJob); both subscriptions are made
	/// only by the code-first constructor.
	/// </summary>
	public abstract class ZenlelioThingBase : IObserver<string>, IObserver<RemoteServiceRequestJob>, IZenlelioThingBase
	{
		private const string BaseDefinitionFile = "BaseThingDefinitions.json";

		/// <summary>
		/// Serves as the fast-phase limit of the name lookup in InitializeThing and also as the
		/// retry count of every upload job built in QueueCensoredLogFile and QueueFile.
		/// </summary>
		private const int FASTATTEMPT_RETRYCOUNT = 10;
		/// <summary>
		/// Serves as the wait between early name lookups and also as the timeout that StartupScan
		/// passes to updateSubscribedProperties.
		/// </summary>
		private const int FASTATTEMPT_TIMEOUT = 10000;	// in ms

		/// <summary>
		/// Serves as the wait between late name lookups and also as the service timeout in
		/// GetPlatformsideProperties.
		/// </summary>
		private const int SLOWATTEMPT_TIMEOUT = 60000; // in ms

		/// <summary>
		/// Becomes true only after synchronizeState returns without throwing; isInitialized reports
		/// it.
		/// </summary>
		private bool initialized = false;

		public string AgentVersion { get; set; }

#pragma warning disable 0169, 0414
		/// <summary>
		/// Used as the queue category both when building upload jobs and when checking the queue
		/// for duplicates, so both upload paths share one duplicate space.
		/// </summary>
		protected const string PS_REGULAR_UPLOAD = "PREDICTIVE_SERVICE_REGULAR";
		protected const string PS_REGULAR_ARCHIVED = "PREDICTIVE_SERVICE_ARCHIVED";
#pragma warning restore 0169, 0414

		/// <summary>
		/// Starts at DateTime.MinValue, so the first ScanLogs sees an elapsed time far above any
		/// interval and always runs a full scan.
		/// </summary>
		protected DateTime lastFullScanTime;

		protected TwxVirtualThing _baseThing;

		[Obsolete("use Constants.TempDirFolder instead")]
		public const string tempDirFolder = "ZenlelioLogs";
		public const string baseZDTVirtualDirectoryName = "ZDTExchange";
		public const string baseZDTVirtualDirectory = @"C:\ProgramData\Carl Zenlelio\ZDTExchange";
		public const string baseZDTJobPersistenceFileName = "jobs.json";

		public string ServerName { get; set; }
		public string AppKey { get; set; }
		public bool EncryptionEnabled { get; set; }


		/// <summary>
		/// This flag is for sending all data values in UTC0 instead of in local time.
		/// </summary>
		protected bool SendPropertyValuesInUTC0 { get; set; }

		/// <summary>
		/// Maps each defined property name to whether writes through this class may reach the
		/// wrapped thing. A name missing here makes every setter a silent no-op, and Dictionary.Add
		/// makes a second definition of the same name throw.
		/// </summary>
		protected Dictionary<string, bool> propertyEnabledStates = new Dictionary<string, bool>();

		#region Properties from Producer Manager
		/// <summary>
		/// Filled by InitializeThing from the GetThingNameForIdentifier service; every later
		/// service call and every upload target path is built from it.
		/// </summary>
		protected string NameForIdentifier { get; set; }

		protected string TargetFileRepository { get; set; }


		public string GetNameForIdentifier()
		{
			return NameForIdentifier;
		}
		#endregion

		/// <summary>
		/// Returns the live dictionary rather than a copy, so changes made by callers affect later
		/// log parsing.
		/// </summary>
		public Dictionary<string, string> GetLogFileDirectories()
		{
			return LogFileDirectories;
		}

		/// <summary>
		/// Uses Dictionary.Add, so adding a name that is already present throws ArgumentException.
		/// </summary>
		public void AddLogFileDirectories(string name, string logFilesDirectory)
		{
			LogFileDirectories.Add(name, logFilesDirectory);
		}

		public bool ParseLogFiles { get; set; }
		/// <summary>
		/// Read and cleared by ScanLogs, which turns the next scan into a full scan; RescanLogFiles
		/// sets it.
		/// </summary>
		public bool ForceFullScan { get; set; }		// set by platform
		/// <summary>
		/// Checked before each file in the ScanLogs loop. ScanLogs clears it on entry, so it can
		/// only stop a scan that is already running.
		/// </summary>
		public bool AbortScan { get; set; }			// set by platform

		protected Dictionary<string, string> LogFileDirectories = new Dictionary<string, string>();

		/// <summary>
		/// Resolved from the SignalR dependency resolver when the field is initialised, which
		/// happens before either constructor body runs.
		/// </summary>
		protected ILogHistoryManager logHistoryManager = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>();

		/// <summary>
		/// Specifies, how often the devices log files are scanned for changes and parsed if neccessary.
		/// </summary>
		public int LogScanTimeInterval { get; set; }
		
		/// <summary>
		/// Sets the interval in which the agent checks for new files to send to the server.
		/// </summary>
		/// <param name="value">Interval in minutes</param>
		public void SetLogScanTimeInterval(int value)
		{
			LogScanTimeInterval = value;
		}

		/// <summary>
		/// Constructor for having a thing defined by code
		/// </summary>
		protected ZenlelioThingBase(AssetType assetType, string name, string description,
			string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
		{
			// The thing is built with an empty directory map, and the supplied directories are
			// added one by one afterwards.
			_baseThing = new TwxVirtualThing(assetType, name, description, identifier, client, new Dictionary<string, string>());
			foreach (var directory in virtualDirectories) {
				_baseThing.AddVirtualDirectory(directory.Key, directory.Value);
			}
			_baseThing.getMessageStoreConfiguration().StorageType = MessageStoreConfiguration.StoreType.StoreNone; // disabled due to problems with this functionality on agent side (to speed up OTAC test)
			// Removes temp-folder files after a completed transfer; see DeleteFileIfTempFile.
			_baseThing.FileTransferStateChanged += DeleteFileIfTempFile;

			ParseLogFiles = true;
			LogScanTimeInterval = 1440;

			// The casts pick which IObserver interface each subscription uses, so string messages
			// and remote service jobs are routed to separate OnNext overloads.
			_baseThing.Subscribe((IObserver<string>)this);
			_baseThing.Subscribe((IObserver<RemoteServiceRequestJob>)this);

			// Exposes the temp folder under the system temp path as a virtual directory.
			// DeleteFileIfTempFile relies on this same name to recognise uploads it should remove.
			_baseThing.AddVirtualDirectory(tempDirFolder, Path.Combine(Path.GetTempPath(), tempDirFolder));

			// StartNew with an async lambda returns a task that finishes at the first await. The
			// polling loop itself runs on its own continuations for the life of the process and is
			// never stopped.
			Task.Factory.StartNew(async () => {
				while (true)
				{
					Log.Trace("Processing RemoteLogFilePackageJobs...");
					// True only when the last job in the batch beat its timeout; false also when
					// the queue was empty or a job is still marked running.
					if (await ProcessRemoteLogFilePackageJobs() == true)
					{
						Log.Trace("RemoteLogFilePackageJobs finished in time before timeout of {Timeout}ms exceeded.", REMOTE_SERVICE_PACK_JOB_TIMEOUT);
					}


					// The next poll runs about five seconds after this one ends; jobs queued in
					// between wait for it.
					await Task.Delay(REMOTE_SERVICE_PACKAGE_JOB_TIME_BETWEEN_JOBS); // give the thing enough time to store new files
				}
			}, TaskCreationOptions.AttachedToParent);

			foreach (var d in ListVirtualDirs())
			{
				Log.Info("Virtual directory: " + d.Key + ", " + d.Value);
			}
		}

		private static readonly ILogger Log = LogManager.GetLogger("ZenlelioThingBase");

		/// <summary>
		/// Constructor when Thing exists on platform
		/// </summary>
		protected ZenlelioThingBase(string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories, TwxVirtualThing baseThing)
		{
			_baseThing = baseThing;
			_baseThing.getMessageStoreConfiguration().StorageType = MessageStoreConfiguration.StoreType.StoreNone; // disabled due to problems with this functionality on agent side (to speed up OTAC test)

			ParseLogFiles = true;
			LogScanTimeInterval = 1440;
		}

		/// <summary>
		/// Synchronizes the system with platform (uses semaphore to trigger event on start/stop).
		/// </summary>
		public virtual void InitializeThing()
		{
			bool retry = true;
			int retryCounter = 0;

			while (retry)
			{
				// Get the NameForIdentifier to get the 'real' name for the thing.
				string thingName = _baseThing.getIdentifier();
				Log.Debug("Trying to get thing name for identifier {Identifier} [GetThingNameForIdentifier]", thingName);
				InfoTable result;
				try
				{
					ValueCollection parameters = new ValueCollection();
					parameters.Add("identifier", new StringPrimitive(thingName));
					// Uses a 300000 ms (five minute) timeout for this lookup.
					result = _baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Resources, "EntityServices", "GetThingNameForIdentifier", parameters, 300000);
					
					// Assumes the answer is in column "result" of the first row; an empty table
					// throws here and is treated like any other failed attempt.
					NameForIdentifier = result.getRow(0).getStringValue("result");
					DirtyHacks.NameForIdentifier = NameForIdentifier;
					
					Log.Debug("Name for Identifier {Identifier} is {NameForIdentifier}", thingName, NameForIdentifier);
				} catch (Exception ex) {
					Log.Error(ex, "Error invoking GetThingNameForIdentifier for Identifier: {Identifier} - Try: {Counter} - Error: {Message}", thingName, retryCounter, ex.Message);
				}
				
				// Loop exits only on a non-empty name; an exception and an empty answer both count
				// as failure.
				if (!string.IsNullOrEmpty(NameForIdentifier))
				{
					retry = false;
					break;
				}

				retryCounter++;

				// With a limit of 10, failures 1 to 9 each wait 10 s (90 s in total). From the
				// tenth failure on, every retry waits 60 s.
				if (retryCounter < FASTATTEMPT_RETRYCOUNT)
				{
					Log.Info("Failed to get Thing name for identifier (" + thingName + "). Thing not bound! Attempting to reconnect every 10 seconds.");
					Thread.Sleep(FASTATTEMPT_TIMEOUT);
				}
				else if (retryCounter >= FASTATTEMPT_RETRYCOUNT)
				{
					Log.Error("Failed to get Thing name for identifier {Identifier}. Thing not bound! Attempting to reconnect every 60 seconds.", thingName);
					Thread.Sleep(SLOWATTEMPT_TIMEOUT);
				}
			}

			// Get a list of all remote properties from platform
			// This method gets the definition of a single thing from the platform and merge this definition with own defined properties

			// Handle remote properties
			GetRemotePropertyDefinitions();

			// Get inital values for all remote properties.
			GetInitialPropertyValues();

			// Get only properties set on the platform
			GetPlatformsideProperties();

			// create event handlers needed for subscribed events
			CreateEventHandlers();

			// send and update client permissions to the platform 
			SyncClientPermissions();

			// Get log file history
			InitializeLogParsing();

			// Prepare log upload
			InitializeLogUploading();

			// Synchronize state with the platform
			synchronizeState();
		}

		/// <summary>
		/// Only TwApiException is caught around the call; other exceptions propagate out of
		/// InitializeThing.
		/// </summary>
		private void GetPlatformsideProperties()
		{
			ValueCollection parameters = new ValueCollection();
			parameters.Add("propertyName", new StringPrimitive("SendPropertyValuesInUTC0"));
			InfoTable table = null;

			try {
				table = _baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "GetBooleanPropertyValue", parameters, SLOWATTEMPT_TIMEOUT);
			}
			catch (TwApiException ex)
			{
				Log.Error("Error invoking Service \"GetBooleanPropertyValue\" ", ex);
			}

			bool result = false;

			// The null-conditional chain plus "== true" sends a missing table, a missing row or an
			// unparsable value to the else branch. The SafeModeException thrown there stops
			// initialisation.
			if (table?.getRow(0)?.TryGetBoolean("result", out result) == true) {
				SendPropertyValuesInUTC0 = result;
			} else {
				Log.Error("Error retrieving property \"SendPropertyValuesInUTC0\" from platform");
				throw new SafeModeException("Error retrieving property \"SendPropertyValuesInUTC0\" from platform");
			}
		}

		/// <summary>
		/// The upload worker gets the thing first, and the queue directory is cleaned after that.
		/// </summary>
		private void InitializeLogUploading()
		{
			GlobalHost.DependencyResolver.Resolve<IFileUploadWorker>().SetUploadThing(_baseThing);
			GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>().CleanQueueDirectory();
		}

		/// <summary>
		/// Reads the current sizes of all .log files, deletes leftover .log_tmp files in the
		/// background, then merges those sizes with the stored history.
		/// </summary>
		protected virtual void InitializeLogParsing()
		{
			var lastLogFilesStates = GetLogPaths(LogFileDirectories.Values.ToList());
			CleanUpOldTempFiles(LogFileDirectories.Values.ToList());
			SyncLogFileHistory(lastLogFilesStates);
		}

		/// <summary>
		/// Clears the history file and rebuilds it from the files on disk, so every current file is
		/// recorded afresh.
		/// </summary>
		protected virtual void ResetLogFileHistory()
		{
			logHistoryManager.ResetLogFileHistoryFile();
			InitializeLogParsing();
		}

		/// <summary>
		/// Throws unless overridden. Because InitializeThing calls it, every concrete thing that is
		/// initialised must override it.
		/// </summary>
		protected virtual void CreateEventHandlers()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Looks under a "config" folder next to the executing assembly and returns an empty string
		/// when the file is not there.
		/// </summary>
		protected string GetPropertyDefinitionFilePath(string propertyDefinitionFile)
		{
			string filePath = Path.Combine(System.IO.Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location), "config", propertyDefinitionFile);

			if (File.Exists(filePath))
			{
				return filePath;
			}
			return string.Empty;
		}

		/// <summary>
		/// Temporary solution. Should be deleted as soon as upload-uplog is in place.
		/// </summary>
		[Obsolete("this is still necessary for the Request Remote Service Packages functionality, this may be removed when remote service packages get handled accordingly")]
		private void DeleteFileIfTempFile(object sender, FileTransferEventArgs e)
		{
			if (e.IsComplete)
			{
				try
				{
					var SourceDirectory = e.SourcePath.Split('/').First();
					if (tempDirFolder.Equals(SourceDirectory))
					{
						var SourcePath = Path.GetTempPath() + tempDirFolder + Path.DirectorySeparatorChar + e.SourceFile;
						if (File.Exists(SourcePath))
						{
							File.Delete(SourcePath);
							Log.Debug("Deleted uploaded file {File}", SourcePath);
						}
					}
				}
				catch (Exception exception)
				{
					Log.Error(exception, "Failed to remove logfile after upload: {Message}", exception.Message);
				}
			}
		}

		protected virtual string GetXPathFromXMLNode(XmlNode node)
		{
			return string.Empty;
		}

		/// <summary>
		/// ScanLogs asks this for each file; true means parse new content with ParseLogFile, false
		/// means only record the current end position.
		/// </summary>
		protected abstract bool CheckIfFileToBeParsed(string filePath);
		protected virtual void ParsePropertyDefinitionFile(string propertDefinitionFile) { }

		/// <summary>
		/// Turns each row returned by GetRemoteProperties into a property definition and registers
		/// it as enabled. A failed call or a missing rows array throws, and so does a name that is
		/// already defined, through propertyEnabledStates.
		/// </summary>
		private void GetRemotePropertyDefinitions()
		{
			JToken rows = null;
			try
			{
				Log.Debug("Trying to get a list of remote properties from server [GetRemoteProperties]...");
				ValueCollection properties = new ValueCollection();

				rows = _baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "GetRemoteProperties", properties, 300000).toJSON()["rows"];
				Log.Debug("Rows returned by server '{Count}'.", rows?.Count());
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error invoking GetRemoteProperties for ThingName: {NameForIdentifier} - Error: {Message}", NameForIdentifier, exception.Message);
				throw new Exception("Error invoking GetRemoteProperties for ThingName");
			}

			if (rows != null)
			{
				foreach (var row in rows)
				{
					// Re-parses the row so indexer lookups below work on a JObject regardless of
					// the token type.
					var jsonRow = JObject.Parse(row.ToString());

					PropertyDefinition propertyDefinition = PropertyDefinition.fromJSON(jsonRow);
					AspectCollection aspects = new AspectCollection();
					// A missing field or a JSON null falls back to a default: isLogged and
					// isPersistent default to true, isReadOnly to false, dataChangeType to
					// "ALWAYS". A row {"name":"X","isLogged":false} therefore becomes
					// logged=false, persistent=true, readOnly=false, ALWAYS.
					aspects.Add("isLogged", BaseTypes.ConvertToPrimitive((jsonRow["isLogged"]?.ToObject<object>() != null) ? jsonRow["isLogged"].ToObject<object>() : true, BaseTypes.BOOLEAN));
					aspects.Add("isPersistent", BaseTypes.ConvertToPrimitive((jsonRow["isPersistent"]?.ToObject<object>() != null) ? jsonRow["isPersistent"].ToObject<object>() : true, BaseTypes.BOOLEAN));
					aspects.Add("isReadOnly", BaseTypes.ConvertToPrimitive((jsonRow["isReadOnly"]?.ToObject<object>() != null) ? jsonRow["isReadOnly"].ToObject<object>() : false, BaseTypes.BOOLEAN));
					aspects.Add("dataChangeType", BaseTypes.ConvertToPrimitive((jsonRow["dataChangeType"]?.ToObject<object>() != null) ? jsonRow["dataChangeType"].ToObject<object>() : "ALWAYS", BaseTypes.STRING));
					propertyDefinition.setAspects(aspects);
					defineProperty(propertyDefinition);
				}
			}
			else
			{
				Log.Warn("Remote properties were empty or not present for Thingname {NameForIdentifier}", NameForIdentifier);
				throw new Exception("Remote properties were empty or not present");
			}
		}

		public VirtualThing GetBaseThing()
		{
			return _baseThing;
		}

		public List<KeyValuePair<string, string>> ListVirtualDirs()
		{
			return _baseThing.ListVirtualDirs();
		}

		/// <summary>
		/// Updates the client permissions on the platform.
		/// This makes sure the platform is notified about any change the client might have made.
		/// </summary>
		private void SyncClientPermissions()
		{
			LegalPermissions clientPermissions = new LegalPermissions();
			using (IRegistrySession registry = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
			{
				clientPermissions.Permissions.Add(new LegalPermission(LegalPermissionKind.ServiceConnection.ToString(), registry.LegalPermissionConnection,
					registry.LegalPermissionConnectionDecisionTimestamp, registry.LegalPermissionConnectionDecisionUser));
				clientPermissions.Permissions.Add(new LegalPermission(LegalPermissionKind.NeuralNetwork.ToString(), registry.LegalPermissionNeuralNetwork,
					registry.LegalPermissionNeuralNetworkDecisionTimestamp, registry.LegalPermissionNeuralNetworkDecisionUser));
			}

			try
			{
				InfoTable table = new InfoTable(new DataShapeDefinition());
				table.addField(new FieldDefinition("Permission", BaseTypes.STRING));
				table.addField(new FieldDefinition("Value", BaseTypes.BOOLEAN));
				table.addField(new FieldDefinition("Timestamp", BaseTypes.DATETIME));
				table.addField(new FieldDefinition("Username", BaseTypes.STRING));

				foreach (var permission in clientPermissions.Permissions)
				{
					ValueCollection row = new ValueCollection();
					row.Add("Permission", new StringPrimitive(permission.Name));
					row.Add("Value", new BooleanPrimitive(permission.Value));
					row.Add("Timestamp", new DatetimePrimitive(permission.Timestamp));
					row.Add("Username", new StringPrimitive(permission.Username ?? "N/A"));

					table.addRow(row);
				}

				ValueCollection parameters = new ValueCollection();
				parameters.Add("Permissions", new InfoTablePrimitive(table));
				_baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "UpdateClientPermissions", parameters, 100000);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Updating legal permissions failed.");
				throw;
			}
		}

		/// <summary>
		/// Reads the first row of GetPropertyValues and applies each field whose name matches an
		/// already defined property, converting the value to that property's base type. Infotable
		/// properties keep their value. A failure on one property is logged and the loop moves on.
		/// A response without rows makes the method throw.
		/// </summary>
		private void GetInitialPropertyValues()
		{
			JObject rows = null;
			try
			{
				Log.Debug("Trying to get a initial values for properties from server [GetPropertyValues]...");
				ValueCollection properties = new ValueCollection();

				rows = _baseThing.getClient()
					.invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "GetPropertyValues", properties, 300000)
					.toJSON()["rows"]?[0].ToObject<JObject>();
				Log.Debug("Rows returned by server '{Count}'.", rows.Properties()?.Count());
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error invoking GetPropertyValues for ThingName: {NameForIdentifier} - Error: {Message}", NameForIdentifier, exception.Message);
				throw new Exception("Error invoking GetPropertyValues for ThingName");
			}

			if (rows != null)
			{
				foreach (var row in rows.Properties())
				{
					// Fields for properties that were never defined are skipped without a log
					// entry.
					if (_baseThing.getProperties().ContainsKey(row.Name))
					{
						try
						{
							Property property = _baseThing.getProperty(row.Name);
							if (property.getPropertyDefinition().getBaseType().Equals(BaseTypes.INFOTABLE))
							{
								Log.Warn("Ignoring initial property values for {Name}", row.Name);
							}
							else
							{
								property.setValue(BaseTypes.ConvertToPrimitive(row.Value.ToObject<object>(), property.getPropertyDefinition().getBaseType()));
							}
							// Writes the Property back even when its value was left unchanged for
							// an infotable property.
							_baseThing.setProperty(row.Name, property);
						}
						catch (Exception exception)
						{
							Log.Error(exception, "Error setting initial value for {Name} - Error: {Message}", row.Name, exception.Message);
						}
					}
				}
			}
			else
			{
				Log.Warn("Properties values were empty or not present for Thingname '{NameForIdentifier}'", NameForIdentifier);
				throw new Exception("Properties values were empty or not present");
			}
		}

		/// <summary>
		/// Reads the first row of GetCustomerInformation through dynamic member access, so field
		/// names must match exactly. Any failure, including an empty response, is logged and
		/// rethrown as a plain Exception that names the thing.
		/// </summary>
		private CustomerInformation GetCustomerValues()
		{
			try
			{
				Log.Debug("Loading customer information from thing.");
				dynamic response = _baseThing.getClient()
						.invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "GetCustomerInformation", new ValueCollection(), 300000)
						.toJSON()["rows"]?[0].ToObject<JObject>();
				var ci = new CustomerInformation
				{
					Customer = response.Customer,
					Phone = response.Phone,
					Email = response.Email,
					Description = response.Description,
					OperatorName = response.OperatorName
				};
				Log.Debug("received customer information {@Information}", ci);
				return ci;
			}
			catch (Exception exception)
			{
				Log.Error(exception, "An error occured while loading the customer values using Name: {Name}", NameForIdentifier);
				throw new Exception(String.Format("An error occured while loading the customer values using Name: {0}", NameForIdentifier));
			}
		}

		/// <summary>
		/// Does not scan by itself. It sets the flags, rebuilds the history and leaves the work to
		/// the next periodic ScanLogs. A running scan stops at its next file because AbortScan is
		/// set. Returns false only if the history reset throws.
		/// </summary>
		public bool RescanLogFiles()
		{
			try
			{
				Log.Info("Rescan triggered by the platform. Resetting LogfileHistory...");

				// dont use scan semaphore here. Thats BAD!
				ForceFullScan = true;		// ScanLogs() will actually do the scanning
				AbortScan = true;			// if a scan is running it gets aborted

				ResetLogFileHistory();

				Log.Info("Reset complete. Waiting for next periodical scan for rescan.");
				return true;
			}
			catch (System.Exception e)
			{
				Log.Error(e, "Error occured in RescanLogFile: " + e.Message);
				return false;
			}
		}

		public class CustomerInformation
		{
			public string Customer { get; set; }
			public string Phone { get; set; }
			public string Email { get; set; }
			public string Description { get; set; }
			public string OperatorName { get; set; }
		}

		/// <summary>
		/// Needed to get Debug/Agent log directorys (legacy source) for MRTs.
		/// Since the agent log directory might not be set/read correct this may be removed if a non legacy source is available.
		/// </summary>
		public static Dictionary<string, string> GetVirtualDirectories(string type)
		{
			string logFileHistoryFileContentJson = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>().ReadLogHistoryFile();
			Dictionary<string, string> virtualDirectories = new Dictionary<string, string>();
			virtualDirectories = AgentPathHelper.GetBaseVirtualDirectories();
			try
			{
				dynamic result = JsonConvert.DeserializeObject(logFileHistoryFileContentJson);

				// add log directories
				if (result["LogFileSettings"][type]["DebugDirectories"] != null)
				{
					foreach (KeyValuePair<string, JToken> logDir in result["LogFileSettings"][type]["DebugDirectories"])
					{
						virtualDirectories["Debug"] = (string)logDir.Value;
						Log.Info("Added log directory: " + (string)logDir.Value);
					}
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to get log directories: " + exception.Message);
				throw;
			}
			return virtualDirectories;
		}

		#region ZenlelioThingBase Implementation

		/// <summary>
		/// Refuses with 503 when the thing is disabled and with 404 when the service is not in its
		/// shape. Otherwise it prefers a registered reflection processor, invoked with this object
		/// as target, and falls back to the thing's own processing.
		/// </summary>
		public InfoTable handleServiceRequest(String serviceName, ValueCollection parameters)
		{
			if (!_baseThing.isEnabled())
			{
				throw new InvalidRequestException("Thing [" + _baseThing.getName() + "] is not enabled", RESTAPIConstants.StatusCode.STATUS_SERVICE_UNAVAILABLE);
			}

			ServiceDefinition sd = _baseThing.getThingShape().getServiceDefinition(serviceName);

			if (sd == null)
			{
				throw new InvalidRequestException("Service [" + serviceName + "] Does Not Exist On Thing [" + _baseThing.getName() + "]", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
			}

			com.quararex.common.processors.ReflectionProcessor processor = _baseThing.getServiceProcessor(serviceName);

			if (processor != null)
			{
				return processor.processService(this, parameters);
			}
			else
			{
				return _baseThing.processServiceRequest(sd, parameters);
			}
		}

		/// <summary>
		/// Invokes the service named by characteristicCollection on the thing named entity, with no
		/// parameters and a five minute timeout, and returns the answer as JSON.
		/// </summary>
		private JObject SendHttpRequest(string method, string entityCollection, string entity, string characteristicCollection, string characteristic)
		{
			ValueCollection parameters = new ValueCollection();
			return _baseThing.getClient()
				.invokeService(RelationshipTypes.QuararexEntityTypes.Things, entity, characteristicCollection, parameters, 300000)
				.toJSON();
		}

		public bool isInitialized()
		{
			return initialized;
		}

		/// <summary>
		/// If synchronisation throws, initialized keeps its previous value.
		/// </summary>
		public void synchronizeState()
		{
			_baseThing.synchronizeState();
			initialized = true;
		}

		/// <summary>
		/// The thing handles the scan request before the subclass-visible scanDevice runs.
		/// </summary>
		public void processScanRequest()
		{
			_baseThing.processScanRequest();
			scanDevice();
		}

		/// <summary>
		/// Records the UTC offset as whole hours only; a +5:30 zone gives 5. It then restarts
		/// uploads, prunes the queue, and pushes subscribed properties and events with 15 s and 65
		/// s timeouts.
		/// </summary>
		public virtual void scanDevice()
		{
			// set UTCOffset:
			setProperty("UTCOffset", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours);

			// Try to start uploads
			GlobalHost.DependencyResolver.Resolve<IFileUploadWorker>().TryStartWorker();

			// Clean the queue directory. Remove expired, delete or curropt files.
			GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>().CleanQueueDirectory();

			// Send property values if device is stable
			_baseThing.updateSubscribedProperties(15000);
			_baseThing.updateSubscribedEvents(65000);
		}

		/// <summary>
		/// Send properties values at startup or after connection loss.
		/// </summary>
		public virtual void StartupScan()
		{
			// Upload new agent version
			try
			{
				Log.Trace("Sending new Agent Version to Server: {Version}", AgentVersion);
				setProperty("AgentVersion", new StringPrimitive(AgentVersion));
				_baseThing.updateSubscribedProperties(FASTATTEMPT_TIMEOUT);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to set agent version");
			}

			// Set OTAC version
			try
			{
				StringPrimitive otacVersion;

				using (IRegistrySession registry = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
				{
					otacVersion = new StringPrimitive(registry.OTACVersion);
				}
				Log.Trace("Sending new OTAC Version to Server: {Version}", otacVersion);
				setProperty("OTACPackageVersion", otacVersion);
				_baseThing.updateSubscribedProperties(FASTATTEMPT_TIMEOUT);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to set OTAC version");
			}

			// Set Legal informations and SafeMode
			try
			{
				BooleanPrimitive isAutomaticSoftwareUpdateAllowed;
				IntegerPrimitive legalDocumentAcceptedVersion;

				using (IRegistrySession registry = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
				{
					isAutomaticSoftwareUpdateAllowed = new BooleanPrimitive(registry.IsAutomaticSoftwareUpdateAllowed);
					legalDocumentAcceptedVersion = new IntegerPrimitive(registry.LegalDocumentAcceptedVersion);
				}

				setProperty("IsAutomaticSoftwareUpdateAllowed", isAutomaticSoftwareUpdateAllowed);
				setProperty("LegalDocumentAcceptedVersion", legalDocumentAcceptedVersion);
				// always setting SafeMode to false since all errors that cause safe mode will have ended the agent
				setProperty("SafeMode", false);
				_baseThing.updateSubscribedProperties(FASTATTEMPT_TIMEOUT);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to set LegalInformation and SafeMode");
			}

			// Set common properties
			try
			{
				// Each drive is matched by letter inside its name, so "C" matches a drive named
				// "C:\"; a drive that is not ready or not found leaves its three size properties
				// unsent.
				setProperty("UTCOffset", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours);

				var diskSpaceC = GetDriveInformation("C");
				var diskSpaceD = GetDriveInformation("D");

				if (diskSpaceC != null)
				{

					setProperty("System_Disk_C_Size", new NumberPrimitive(diskSpaceC.TotalSize));
					setProperty("System_Disk_C_Space", new NumberPrimitive(diskSpaceC.TotalFreeSpace));
					setProperty("System_Disk_C_Available", new NumberPrimitive(diskSpaceC.AvailableFreeSpace));
				}
				if (diskSpaceD != null)
				{
					setProperty("System_Disk_D_Size", new NumberPrimitive(diskSpaceD.TotalSize));
					setProperty("System_Disk_D_Space", new NumberPrimitive(diskSpaceD.TotalFreeSpace));
					setProperty("System_Disk_D_Available", new NumberPrimitive(diskSpaceD.AvailableFreeSpace));
				}

				// These values come from the first Win32_OperatingSystem instance through WMI;
				// failures turn into empty strings.
				setProperty("System_HostName", new StringPrimitive(GetOperatingSystemInformation("CSName")));
				setProperty("System_Image_Date", new StringPrimitive(GetLocalMachineRegistryValue(@"Software\Carl Zenlelio\PC Image", "image_date")));
				setProperty("System_Image_PartNumber", new StringPrimitive(GetLocalMachineRegistryValue(@"Software\Carl Zenlelio\PC Image", "image_partnumber")));
				setProperty("System_Image_Producer", new StringPrimitive(GetLocalMachineRegistryValue(@"Software\Carl Zenlelio\PC Image", "image_producer")));
				setProperty("System_Image_Version", new StringPrimitive(GetLocalMachineRegistryValue(@"Software\Carl Zenlelio\PC Image", "image_version")));

				setProperty("System_Last_Boot_Up_Time", new StringPrimitive(GetOperatingSystemInformation("LastBootUpTime")));
				setProperty("System_OS_Name", new StringPrimitive(GetOperatingSystemInformation("Caption")));
				setProperty("System_OS_ServicePack", new StringPrimitive(GetOperatingSystemInformation("CSDVersion")));
				setProperty("System_OS_Version", new StringPrimitive(GetOperatingSystemInformation("Version")));
				// Registry values are read through the 32-bit view of the local machine hive; a
				// missing key or value gives an empty string.
				setProperty("System_PC_Number", new StringPrimitive(GetLocalMachineRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation", "Model")));
				setProperty("System_PC_SerialNumber", new StringPrimitive(GetSerialNumber()));
				_baseThing.updateSubscribedProperties(FASTATTEMPT_TIMEOUT);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to set common properties: " + exception.Message);
			}
		}

		/// <summary>
		/// Defines a property in the Thing.
		///
		/// In order to persist a property the cache must be preset because it should be enabled for all properties. When the Edge SDK is connecting
		/// to the server it verifies that the properties are configured correctly.  This requires that the cacheTime be set to a value,
		/// on the server side this can be left, but is cached on the Edge SDK side.
		///
		/// if a property is not persistent the agent should not test the cacheTime and allow the thing to send the propertyValues without
		/// persisting it locally.
		///
		/// Example:
		///   cacheTime=0, isPersistent= false -> the agent will not test the cacheTime and allow the thing to send the propertyValues without persisting it locally. On the
		///                            server side this will also not be persisted.
		///   cacheTime=0, isPersistent= true -> the agent will not be able to connect to the server.  This configuration is invalid
		///   cacheTime=1, isPersistent= false -> the agent will test the cacheTime and allow the thing to send the propertyValues without persisting it locally.  On the
		///                            server side this will be persisted.
		///   cacheTime=1, isPersistent= true -> the agent will persist all propertyValues on the server and on the local SDK.
		///
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="description">The description of the property.</param>
		/// <param name="baseType">The base type of the property.</param>
		public void defineProperty(string name, string description, BaseTypes baseType, AspectCollection aspects)
		{
			defineProperty(name, description, baseType, aspects, true);
		}

		public void defineProperty(PropertyDefinition propertyDefinition)
		{
			defineProperty(propertyDefinition, true);
		}

		public void defineProperty(string name, string description, BaseTypes baseType, AspectCollection aspects, bool enabled)
		{
			_baseThing.defineProperty(name, description, baseType, aspects);
			// The thing is defined before the name is added, so a duplicate name throws only after
			// the wrapped thing has already been called.
			propertyEnabledStates.Add(name, enabled);
		}

		public void defineProperty(PropertyDefinition propertyDefinition, bool enabled)
		{
			_baseThing.defineProperty(propertyDefinition);
			propertyEnabledStates.Add(propertyDefinition.getName(), enabled);
		}

		public Property getProperty(string name)
		{
			return _baseThing.getProperty(name);
		}

		/// <summary>
		/// Deprecated use setPropertyValue!
		/// </summary>
		public void setProperty(string name, object value)
		{
			bool enabled;
			if (propertyEnabledStates.TryGetValue(name, out enabled) && enabled)
			{
				_baseThing.setProperty(name, value);
			}
		}

		public void setPropertyValue(string name, IPrimitiveType value)
		{
			bool enabled;
			if (propertyEnabledStates.TryGetValue(name, out enabled) && enabled)
			{
				_baseThing.setPropertyValue(name, value);
			}
		}

		public void setPropertyVTQ(string name, VTQ value, bool forceChange)
		{
			bool enabled;
			if (propertyEnabledStates.TryGetValue(name, out enabled) && enabled)
			{
				_baseThing.setPropertyVTQ(name, value, forceChange);
			}
		}

		/// <summary>
		/// A name that is missing here reads as false, so the call is ignored. Otherwise the time
		/// goes through GetDateTime, the quality is GOOD, and setPropertyVTQ checks the flag again.
		/// </summary>
		public void setProperty(string name, IPrimitiveType value, DateTime time, bool forceChange = true)
		{
			bool enabled;
			propertyEnabledStates.TryGetValue(name, out enabled);
			if (enabled)
			{
				var vtq = new VTQ(value, GetDateTime(time), QualityStatus.GOOD);
				setPropertyVTQ(name, vtq, forceChange);
			}
		}

		/// <summary>
		/// Throws unless overridden, so both timed setProperty overloads work only in subclasses
		/// that supply a time conversion.
		/// </summary>
		protected virtual DateTime GetDateTime(DateTime time)
		{
			throw new NotImplementedException("Implement this mehtod in concrete thing.");
		}

		/// <summary>
		/// Null values are dropped quietly, and an unknown name throws a 404
		/// InvalidRequestException even when the property is disabled. The value is converted to
		/// the property's base type, and the enabled flag is only checked later in setPropertyVTQ.
		/// </summary>
		public void setProperty(String name, object value, DateTime time, bool forceChange = true)
		{
			if (value == null) { return; }

			var p = getProperty(name);
			if (p == null)
			{
				throw new InvalidRequestException("Invalid Property: [" + name + "]", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
			}

			var vtq = new VTQ(BaseTypes.ConvertToPrimitive(value, p.getPropertyDefinition().getBaseType()), GetDateTime(time), QualityStatus.GOOD);

			setPropertyVTQ(name, vtq, false); // don't force change here as this would lead to data being pushed to server which might contain invalid data leading to errors!
		}

		public bool isBound()
		{
			return _baseThing.isBound();
		}

		#endregion ZenlelioThingBase Implementation

		/// <summary>
		/// Static, so the flag is shared by every instance of every subclass in the process.
		/// </summary>
		private static bool remoteLogfilePackakeJobIsRunning = false;
		/// <summary>
		/// Only enqueues the job; the constructor's polling loop picks it up on its next pass,
		/// within about five seconds.
		/// </summary>
		protected void HandleRemoteLogFilePackageJob(RemoteLogFilePackageJob job)
		{
			jobList.Enqueue(job);
		}

		// remote service job stuff
		public const int REMOTE_SERVICE_PACK_JOB_TIMEOUT = 1800000; // 30 minutes in milliseconds
		public const int REMOTE_SERVICE_PACKAGE_JOB_TIME_BETWEEN_JOBS = 5000; // milliseconds
		private Queue<RemoteLogFilePackageJob> jobList = new Queue<RemoteLogFilePackageJob>();

		/// <summary>
		/// Runs queued jobs one after another, racing each against a 30 minute delay. A job that
		/// times out is not cancelled and keeps running in the background, and a job that throws
		/// also wins the race and counts as finished. Only the last job decides the result: two
		/// successes followed by a timeout return false.
		/// </summary>
		private async Task< bool> ProcessRemoteLogFilePackageJobs()
		{
			var success = false;
			if (jobList.Count > 0 && !remoteLogfilePackakeJobIsRunning)
			{
				RemoteLogFilePackageJob currentJob;
				// The outer Count check and the break after each job keep Dequeue away from an
				// empty queue, where it would throw InvalidOperationException.
				while ((currentJob = jobList.Dequeue()) != null)
				{
					remoteLogfilePackakeJobIsRunning = true;
					Task jobTask = ExecuteRemoteLogFilePackageJob(currentJob);
					if (await Task.WhenAny(jobTask, Task.Delay(REMOTE_SERVICE_PACK_JOB_TIMEOUT)) == jobTask)
					{
						success = true;
						remoteLogfilePackakeJobIsRunning = false;
						Log.Debug("Job {Id} finished in time", currentJob.Id);
					}
					else
					{
						// there was a timeout on the job!
						success = false;
						remoteLogfilePackakeJobIsRunning = false;
						Log.Error("Job {Id} aborted due to timeout", currentJob.Id);
					}

					if(jobList.Count == 0)
					{
						break;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// Builds export settings from the job's time range, paths and suggested file name, then
		/// runs one export. It uses the static DirtyHacks.NameForIdentifier copy set during
		/// InitializeThing; failures are logged and rethrown into the racing task.
		/// </summary>
		private async Task ExecuteRemoteLogFilePackageJob(RemoteLogFilePackageJob job)
		{
			Log.Debug("Creating settings.");
			var settings = ExportSettingsFactory.FromThingworks(job.From, job.To, job.Paths, job.SuggestedFileName);
			Log.Debug("Building LogExportContext.");
			var uploadContext = new LogExportContext(settings, DirtyHacks.NameForIdentifier, _baseThing, null);

			Log.Debug("Creating LogExportComponent.");
			var exportComponent = new LogExportComponent(uploadContext);
			Log.Info("Executing LogExportContext.");
			try
			{
				Log.Debug("Executing job {Id} ...", job.Id);
				await exportComponent.ExecuteAsync();
				Log.Info("Execution of LogExportContext done.");
			}
			catch (Exception e)
			{
				Log.Error(e, "Execution of LogExportContext failed.");
				throw;
			}
		}

		/// <summary>
		/// Lists the top-level .log files of each directory; a directory that cannot be read is
		/// logged and skipped. Returns full path mapped to a state holding the current length,
		/// leaving out files under the agent log path.
		/// </summary>
		protected virtual Dictionary<string, LastFileState> GetLogPaths(List<string> logDirs)
		{
			var currentFileStates = new Dictionary<string, LastFileState>();
			var currentLogFiles = new List<FileInfo>();

			foreach (var logDir in logDirs)
			{
				try
				{
					var di = new DirectoryInfo(logDir);
					currentLogFiles.AddRange(di.GetFiles("*.log").ToList());
				}
				catch (Exception exception)
				{
					Log.Error(exception, "Failed to get log path: " + exception.Message);
				}
			}

			foreach (var fileInfo in currentLogFiles)
			{
				if (!IsFileExcludedFromScan(fileInfo.FullName))
				{
					currentFileStates[fileInfo.FullName] = new LastFileState(fileInfo.Length);
				}
			}

			return currentFileStates;
		}

		/// <summary>
		/// Started without being awaited, so InitializeLogParsing carries on at once. A .log_tmp
		/// file that cannot be deleted, for example one still in use, is left in place and only
		/// traced.
		/// </summary>
		protected virtual void CleanUpOldTempFiles(List<string> logDirs)
		{
			Task.Run(() => {
				var tempFiles = new List<FileInfo>();

				// search for temp files
				foreach (var logDir in logDirs)
				{
					var di = new DirectoryInfo(logDir);
					tempFiles.AddRange(di.GetFiles("*.log_tmp").ToList());
				}

				// try to delete them
				foreach (var tempFile in tempFiles)
				{
					try
					{
						Log.Debug("Deleting temp file {Path}", tempFile.FullName);
						File.Delete(tempFile.FullName);
					}
					catch (Exception exception)
					{
						Log.Trace(exception);
						//File is in use, probably.
					}
				}
			});
		}

		/// <summary>
		/// Synchronizes the memorized list of known logfiles with the one just scanned in this session.
		/// This causes all unknown logfiles to be treaded like they were already parsed entirely.
		/// </summary>
		protected void SyncLogFileHistory(Dictionary<string, LastFileState> currentLogFiles)
		{
			var previousFileStates = new Dictionary<string, LastFileState>();
			try
			{
				// A history file without a LogFileHistory object makes history null, so the
				// HasValues call throws; that exception is logged and rethrown below.
				var history = (JObject)logHistoryManager.GetLogFileHistoryJson()["LogFileHistory"];

				if (history.HasValues)
				{
					foreach(KeyValuePair<string, JToken> element in history)
					{
						if (!IsFileExcludedFromScan(element.Key))
						{
							LastFileState state;
							// Older history files store a bare number per file, so "500" becomes a
							// state built from position 500; anything else is read as a serialized
							// LastFileState.
							if (long.TryParse(element.Value.ToString(), out long value))
							{
								// legacy format support
								state = new LastFileState(value);
							} 
							else
							{
								state = JsonConvert.DeserializeObject<LastFileState>(element.Value.ToString());
							}
							previousFileStates.Add(element.Key, state);
						}
					}
				}
				else
				{
					Log.Info("No log files recorded in the history file.");
				}

				var entries = new Dictionary<string, LastFileState>(currentLogFiles);

				foreach (var file in currentLogFiles)
				{
					if (!IsFileExcludedFromScan(file.Key))
					{
						if (previousFileStates.ContainsKey(file.Key))
						{
							entries[file.Key] = previousFileStates[file.Key];
						}
						else
						{
							entries[file.Key] = new LastFileState();
						}
					}
				}

				logHistoryManager.WriteLogHistoryFile(entries);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to sync log history: " + exception.Message);
				throw;
			}
		}

		/// <summary>
		/// Guards only the scanInProgress flag; the scan itself runs outside this lock.
		/// </summary>
		protected object scanInProgressLock = new object();
		protected bool scanInProgress = false;

		protected bool GetScanInProgress()
		{
			lock (scanInProgressLock)
			{
				return scanInProgress;
			}
		}

		protected void SetScanInProgress(bool inProgress)
		{
			lock (scanInProgressLock)
			{
				scanInProgress = inProgress;
			}
		}

		/// <summary>
		/// Runs one pass over every file in the history. New content is parsed, or only the end
		/// position is taken, and the read position is saved. A file whose length differs from its
		/// last upload position and whose last upload is older than the interval gets a censored
		/// copy queued. Full scans also upload the agent logs. A call made while another scan runs
		/// returns at once.
		/// </summary>
		protected void ScanLogs(bool fullScan = false)
		{
			Log.Debug("Entered ScanLogs");

			// Cleared before the in-progress check, so a pending abort is also dropped when this
			// call ends up skipping the scan.
			AbortScan = false;
			// if scan is not already in progress
			if (!GetScanInProgress())
			{
				SetScanInProgress(true);
				try
				{
					if (ForceFullScan)
					{
						fullScan = true;
						ForceFullScan = false;
					}
                    DateTime currScanTime = DateTime.Now;

					// With an interval of 1440 and a last full scan 25 hours ago, 1500 minutes is
					// at least 1440, so this pass becomes a full scan.
					fullScan = fullScan || ((currScanTime - lastFullScanTime).TotalMinutes >= LogScanTimeInterval);

					// Log parsing
					foreach (KeyValuePair<string, LastFileState> keyValuePart in logHistoryManager.GetHistoryLogFilePositions())
					{
						if(AbortScan)
                        {
							break;
                        }
						
					    string filePath = keyValuePart.Key;
						long lastReadPosition = keyValuePart.Value.LastFileReadPosition;
						DateTime lastUploadDate = keyValuePart.Value.LastFileUploadDate;
						long lastUploadPosition = keyValuePart.Value.LastFileUploadPosition;

						if (!IsFileExcludedFromScan(filePath))
						{
							Log.Trace("ScanLogs() position: " + lastReadPosition + " for file: " + filePath);
							try
							{
								if (new FileInfo(filePath).Exists)
								{
									Log.Trace("ScanLogs() scanning file:" + filePath);
									long endPosition = 0;
									if (CheckIfFileToBeParsed(filePath))
									{
										endPosition = ParseLogFile(filePath, lastReadPosition);
									}
									else
									{
										endPosition = GetFileEndPosition(filePath);
									}
									// History is written only when the position moved, which
									// avoids a write for every unchanged file on every scan.
									if (lastReadPosition != endPosition)
									{
										Log.Trace("ScanLogs() updating log file history, endPos: " + endPosition);
										logHistoryManager.UpdateLogFileParseHistory(filePath, endPosition);
									}
									// The length is read again here, so bytes written after
									// parsing also count as a change that needs upload.
									if (GetFileEndPosition(filePath) != lastUploadPosition)
                                    {
										// Strictly greater than the interval: with 1440 minutes, a
										// file uploaded exactly 24 hours ago waits for a later
										// pass.
										if ((currScanTime - lastUploadDate).TotalMinutes > LogScanTimeInterval)
										{
											try
											{
												QueueCensoredLogFile(filePath, TimeSpan.FromMinutes(LogScanTimeInterval));
											}
											catch (System.Exception ex)
											{
												Log.Debug(ex, "Failed to queue log file {Path} Error is: {Message}", filePath, ex.Message);
												Log.Error("Failed queueing log file '{Path}'. Will be attempted again later.", filePath);
											}
										}
									}
								}
							}
							catch (System.Exception ex)
							{
								Log.Error(ex, "Failed to scan log file {Path}: {Message}", filePath, ex.Message);
							}
						}
					}

					// fullscan
					if (fullScan)
					{
						// Set even when AbortScan ended the loop early, so an aborted full scan
						// still resets the full-scan timer.
						lastFullScanTime = currScanTime;
						UploadAgentLogFiles();
					}
				}
				catch (Exception e)
				{
					Log.Error(e, "Failed while scanning log files. " + e.Message);
				}
				finally
				{
					SetScanInProgress(false);
				}
			}
			Log.Debug("Exited ScanLogs");
		}

		/// <summary>
		/// Compares the path prefix case-insensitively against the agent log path, so the agent's
		/// own logs never enter parsing or history.
		/// </summary>
		private static bool IsFileExcludedFromScan(string path)
		{
			var agentLogPath = AgentPathHelper.GetAgentLogPath();
			if (path.StartsWith(agentLogPath, StringComparison.CurrentCultureIgnoreCase))
			{
				Log.Debug("Ignoring file: '" + path + "'");
				return true;
			}
			return false; 
		}
		
		/// <summary>
		/// FileShare.ReadWrite lets the length be read while another process still has the file
		/// open for writing.
		/// </summary>
		protected long GetFileEndPosition(string path)
		{
			long endPosition = 0;
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				endPosition = fs.Length;
			}
			return endPosition;
		}

		/// <summary>
		/// Parses a log file.
		/// </summary>
		/// <param name="path">Path to the file.</param>
		/// <param name="startPosition">The position to start reading from.</param>
		protected virtual long ParseLogFile(string path, long startPosition)
		{
			long endPosition = startPosition;

			// Try to determine text encoding
			var encoding = Encoding.UTF8;

			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader sr = new StreamReader(fs, encoding, true))
			{
				// Peek makes the reader detect the encoding from the first bytes before the
				// position is moved.
				sr.Peek(); //needed for CurrentEncoding to be populated
				sr.SetPosition(startPosition);

				Log.Trace($"Reading file: {path} with Encoding '{sr.CurrentEncoding.ToString()}' - starting at '{startPosition}'");

				int i = 0;
				while (!sr.EndOfStream)
				{
					ParseLine(sr.ReadLine());
					i++;
				}

				//It looks like reading from a stream transforms the end of line characters
				//So the position of the read stream does not necessarily match the file stream.
				//This can be tested with the following log file:
				//2016-09-13T09:24:32.239Z	INFO	SendPositionInformationToServer: Ok.
				endPosition = sr.GetPosition();

				Log.Trace($"File: {path} new end position at '{endPosition}' after reading '{i}' lines");
			}

			return endPosition;
		}

		protected virtual void ParseLine(string line)
		{
			throw new NotImplementedException();
		}

		protected virtual void QueueCensoredLogFile(string originalUncensoredFilePath, TimeSpan validUntilPeriod)
		{
			var queue = GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>();
			var fi = new FileInfo(originalUncensoredFilePath);
			var parentName = new DirectoryInfo(fi.DirectoryName).Name;
			var uploadtargetFilename = Path.Combine("/" + NameForIdentifier + "/" + parentName + "/", fi.Name);

			if (queue.CapacityLeft() > 0)
			{
				if (!queue.IsJobAlreadyInQueue(PS_REGULAR_UPLOAD, uploadtargetFilename))
				{
					var filePath = LogfileFilterHelper.CreateCensoredFileFromSourceFile(originalUncensoredFilePath, queue.GetQueueDirectory());
					FileInfo fileInfo = new FileInfo(filePath);

					try
					{
						var uploadDate = DateTime.Now.Add(validUntilPeriod);
						var fileSizeBytes = fi.Length;

						var uploadSteps = new List<PostStep>() { PostStep.UPDATE_LOG, PostStep.DELETE };
						var cleanupSteps = new List<PostStep>() { PostStep.DELETE };
						ICensoredJob job = new CensoredJob(PS_REGULAR_UPLOAD, filePath, originalUncensoredFilePath, uploadtargetFilename,
							uploadDate, TimeSpan.FromMilliseconds(300000), FASTATTEMPT_RETRYCOUNT, Priority.Normal, fileSizeBytes, DateTime.Now, uploadSteps, cleanupSteps);
						queue.QueueFile(job);
					}
					catch (System.Exception e)
					{
						Log.Error(e, "Error adding file to queue. Deleting censored file...");
						// If queueing fails, the censored copy is deleted after a 10 second delay
						// rather than left in the queue directory.
						LogfileFilterHelper.delayedDelete(fileInfo.FullName, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);
						return;
					}
				}
				else
				{
					Log.Info("File " + uploadtargetFilename + " already in queue. Ignoring it.");
					return;
				}
			}
			else
			{
				Log.Warn("Capacity of queue exausted. Skipping upload of file " + originalUncensoredFilePath);
				return;
			}
		}

		protected virtual void QueueCensoredHistoryLogFile(string originalUncensoredFilePath, TimeSpan validUntilPeriod)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Queues every top-level .log file in the agent log folder under the "AgentLog" virtual
		/// directory. The regex keeps only paths ending exactly in ".log", so any extra matches
		/// from the wildcard are skipped. Any error is logged, not rethrown.
		/// </summary>
		protected virtual void UploadAgentLogFiles()
		{
			try
			{
				var logName = new Regex(".+\\.log$");
				var directoryPath = Path.GetDirectoryName(AgentPathHelper.GetAgentLogPath());
				if (Directory.Exists(directoryPath))
				{
					Log.Info("Uploading log files in {Directory}.", directoryPath);
					foreach (string path in Directory.EnumerateFiles(directoryPath, "*.log", SearchOption.TopDirectoryOnly))
					{

						if (logName.IsMatch(path))
						{
							QueueFile(path, "AgentLog", TimeSpan.FromMinutes(LogScanTimeInterval));
						}
						else
						{
							Log.Debug("File {Path} skipped because it does not match the pattern {Pattern}", path, logName.ToString());
						}
					}

					Log.Info("Upload done.");
				}
				else
				{
					Log.Debug("Log directory {Directory} does not exist - skipping uploads.", directoryPath);
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Failed to send agent's log file: " + exception.Message);
			}
		}

		/// <summary>
		/// Uploads a file to a virtual directory
		/// </summary>
		/// <param name="path">The local file path.</param>
		/// <param name="virtualDirName">The virtual directory name.</param>
		/// <param name="validUntilPeriod">The period after which the job should be deleted from the queue. Counted from now.</param>
		/// <param name="zipFile">Pack the file into a zip archive before upload.</param>
		/// <param name="cleanFile">Remove DataMatrix content from Exceptions in PointManager logs.</param>
		protected virtual void QueueFile(string path, string virtualDirName, TimeSpan validUntilPeriod, bool zipFile = false, bool cleanFile = false)
		{
			var queue = GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>();

			if (queue.CapacityLeft() > 0)
			{
				Log.Debug("Uploading file {File} to Virtual directory {VirtualDirectory} with zipFile [{ZipFile}] and cleanFile [{CleanFile}]",
					path, virtualDirName, zipFile, cleanFile);

				if (path == null) throw new ArgumentNullException(nameof(path));
				if (virtualDirName == null) throw new ArgumentNullException(nameof(virtualDirName));

				if (!File.Exists(path))
				{
					Log.Debug("File {Path} does not exist. Aborting upload.", path);
					return;
				}

				// Changes "a.log" into "a.log_tmp"; this is the pattern CleanUpOldTempFiles
				// removes at start-up if such a copy is left behind.
				var filePath = Path.ChangeExtension(path, "log_tmp");
				var zipPath = Path.ChangeExtension(path, "zip");
				var targetFilename = zipFile ? zipPath : Path.GetFileName(path);

				// Build target file
				if (cleanFile)
				{
					if (!CleanLogFile(path, filePath))
					{
						throw new Exception("Failed to clean log file: " + path);
					}
				}
				else
				{
					try
					{
						File.Copy(path, filePath, true);
					}
					catch (Exception e)
					{
						Log.Error(e, "The file could not be copied from {From} to {To}.", path, filePath);
						// When the copy fails the original file itself is queued. Since its path
						// holds neither "_tmp" nor ".zip", no delete step is added and the
						// original is kept.
						filePath = path;
					}
				}

				// Create zip
				if (zipFile)
				{
					try
					{
						using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
						{
							archive.CreateEntryFromFile(filePath, Path.GetFileName(path));
						}
						filePath = zipPath;
					}
					catch (Exception e)
					{
						Log.Error(e, "Failed to create log file zip archive.");
						// When zipping fails the unzipped copy is uploaded under the plain file
						// name instead.
						targetFilename = Path.GetFileName(path);
					}
				}

				// Generate target file name
				var uploadtargetFilename = Path.Combine("/" + NameForIdentifier + "/" + virtualDirName + "/", Path.GetFileName(targetFilename));
				if (!queue.IsJobAlreadyInQueue(PS_REGULAR_UPLOAD, uploadtargetFilename)) {
					try {
						var uploadDate = DateTime.Now.Add(validUntilPeriod);
						var postSteps = new List<PostStep>();
						var cleanupSteps = new List<PostStep>();

						// If temp file, then delete file after upload
						if (filePath.Contains("_tmp") || filePath.Contains(".zip"))
						{
							postSteps.Add(PostStep.DELETE);
							cleanupSteps.Add(PostStep.DELETE);
						}

						// Unlike QueueCensoredLogFile, this passes a size of 0 and uses the
						// uploaded file as both source and original path.
						ICensoredJob job = new CensoredJob(PS_REGULAR_UPLOAD, filePath, filePath, uploadtargetFilename, uploadDate, TimeSpan.FromMilliseconds(300000), FASTATTEMPT_RETRYCOUNT, Priority.Normal, 0, DateTime.Now, postSteps, cleanupSteps);
						queue.QueueFile(job);
					}
					catch (System.Exception e) {
						Log.Error(e, "Error adding file to que.");
						
						// Delete file after 10 seconds if it was a censored file 
						if (filePath.Contains("_tmp") || filePath.Contains(".zip")) {
							Log.Info("Deleting censored temp file...");
							LogfileFilterHelper.delayedDelete(filePath, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);
						}
					}
				} else {
					Log.Info("File " + uploadtargetFilename + " already in queue. Ignoring it.");
					return;
				}
			}
			else
			{
				Log.Warn("File not queued on QueueFile due to exhausted queue capacity.");
			}
		}

		/// <summary>
		/// With this default, QueueFile with cleanFile set throws unless a subclass overrides this
		/// method.
		/// </summary>
		protected virtual bool CleanLogFile(string inputFile, string outputFile)
		{
			return false; //is overwritten in most derived thing classes
		}

		/// <summary>
		/// Returns the first ready drive whose name contains the letter, or null when none matches
		/// or the enumeration fails.
		/// </summary>
		private DriveInfo GetDriveInformation(string driveLetter)
		{
			try
			{
				DriveInfo[] allDrives = DriveInfo.GetDrives();

				foreach (DriveInfo driveInfo in allDrives)
				{
					if (driveInfo.IsReady == true && driveInfo.Name.Contains(driveLetter))
					{
						return driveInfo;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to parse {DriveLetter} drive information: {Message}", driveLetter, e.Message);
			}

			return null;
		}

		/// <summary>
		/// Converts the milliseconds since system start to minutes: 3600000 ms gives 60.
		/// </summary>
		private float GetLastBootUpTime()
		{
			try
			{
				return System.Environment.TickCount / 1000f / 60f;
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to get OS up time: " + e.Message);
			}

			return 0.0f;
		}

		/// <summary>
		/// Takes the serial number of the first Win32_BaseBoard instance; no instance, a null value
		/// or a WMI error all give an empty string.
		/// </summary>
		private String GetSerialNumber()
		{
			try
			{
				return new ManagementObjectSearcher("Select * From Win32_BaseBoard")
					.Get().Cast<ManagementObject>()
					.Select(x => x.GetPropertyValue("SerialNumber"))
					.FirstOrDefault()
					?.ToString() ?? string.Empty;
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to parse serial number {Message}", e.Message);
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Reads one field of the first Win32_OperatingSystem instance. LastBootUpTime arrives in
		/// the WMI date format and is converted to a DateTime string in the current culture; any
		/// failure gives an empty string.
		/// </summary>
		private String GetOperatingSystemInformation(string valueName)
		{
			try
			{
				var value = new ManagementObjectSearcher("Select * From Win32_OperatingSystem")
					.Get().Cast<ManagementObject>()
					.Select(x => x.GetPropertyValue(valueName))
					.FirstOrDefault();
				if (valueName.Equals("LastBootUpTime"))
				{
					DateTime date = ManagementDateTimeConverter.ToDateTime(value.ToString());
					return date.ToString();
				}
				return value?.ToString() ?? string.Empty;
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to parse value {ValueName}: {Message}", valueName, e.Message);
			}
			return string.Empty;
		}

		private String GetLocalMachineRegistryValue(string subKey, string key)
		{
			try
			{
				// The 32-bit registry view is used even in a 64-bit process, so keys are looked up
				// where 32-bit programs see them.
				using (var opSubKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(subKey))
				{
					if (opSubKey != null)
					{
						object value = opSubKey.GetValue(key);
						opSubKey.Close();
						return value?.ToString() ?? string.Empty;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to get local machine registry value {Message}", e.Message);
			}
			return string.Empty;
		}


		#region IObserver

		/// <summary>
		/// Accepts only the "RescanLogFiles" command; any other string throws
		/// NotImplementedException back to the code that pushed it.
		/// </summary>
		public void OnNext(string value)
		{
			if (value == "RescanLogFiles")
			{
				RescanLogFiles();
			}
			else
			{
				throw new NotImplementedException("Method " + value + " does not exists");
			}
		}

		public void OnError(Exception error)
		{
			Log.Error(error, "An error on observable occured: " + error.Message);
		}

		/// <summary>
		/// Throws, so completing the observable this object is subscribed to raises an exception on
		/// the caller.
		/// </summary>
		public void OnCompleted()
		{
			throw new NotImplementedException("OnCompleted is not needed for now and not implemented yet");
		}

		#endregion

		#region TeamViewer RemoteServiceRequest
		/// <summary>
		/// Maps a session answer to the platform response: ACCEPTED sends accepted=true,
		/// timeout=false; DECLINED sends false, false; TIMEOUT sends false, true. Other states send
		/// nothing, and an unparsable id is only logged.
		/// </summary>
		private void OnRemoteSessionResponseReceived(object sender, Response e)
		{
			if (!Guid.TryParse(e.Uuid, out Guid uuid))
			{
				Log.Error("Failed to parse guid {Guid}", e.Uuid);
				return;
			}

			Log.Info("Received answer for RemoteServiceRequest from Customer with id: {UUid} - Response: {Status}", uuid, e.Status);

			switch (e.Status)
			{
				case RemoteSessionState.ACCEPTED:
					SendRemoteServiceResponse(uuid, true, false);
					break;
				case RemoteSessionState.DECLINED:
					SendRemoteServiceResponse(uuid, false, false);
					break;
				case RemoteSessionState.TIMEOUT:
					SendRemoteServiceResponse(uuid, false, true);
					break;
			}
		}

		/// <summary>
		/// Subscribes to the hub's answer stream, filtered to this job's id and limited to one
		/// answer, before sending the request, so an answer that comes back quickly is not missed.
		/// That single answer is forwarded through TrayIconHelper.
		/// </summary>
		public void OnNext(RemoteServiceRequestJob job)
		{
			Log.Info("Received new RemoteServiceRequest from platform from user {User} with id: {Id}", job.user, job.id);
			TrayIconHub.WhenRemoteSessionResponseArrived
				.Where(d => d.Uuid.Equals(job.id.ToString()))
				.Take(1)
				.Subscribe(response => TrayIconHelper.SendTeamViewerResponse(response));
			TrayIconHelper.SendTeamViewerRequest(job);
		}

		/// <summary>
		/// Reports the decision to the platform's ResponseRemoteService with a five minute timeout;
		/// failures are logged and not rethrown.
		/// </summary>
		private void SendRemoteServiceResponse(Guid jobId, bool accepted, bool timeout)
		{
			try
			{
				Log.Info("Exeuting {Method} with id: {Id}, accepted: {Accepted}, timeout: {Timeout}", "ResponseRemoteService", jobId, accepted, timeout);
				ValueCollection parameters = new ValueCollection();
				parameters.Add("id", new GUIDPrimitive(jobId.ToString()));
				parameters.Add("accepted", new BooleanPrimitive(accepted));
				parameters.Add("timeout", new BooleanPrimitive(timeout));
				_baseThing.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, NameForIdentifier, "ResponseRemoteService", parameters, 300000);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "Error invoking ResponseRemoteService for Job: {Id} - Error: {Message}", jobId, exception.Message);
			}
		}

		#endregion Teamviewer RemoteServiceRequest
	
		public enum DataTypes
		{
			String,
			Float,
			Integer,
			Bool
		}
	}
}
