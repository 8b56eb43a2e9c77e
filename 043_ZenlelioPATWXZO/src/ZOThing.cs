/*
 * Turns log output and a property definition file into platform property updates, and queues
 * censored copies of archived logs for upload. The constructor resolves the log directories and
 * reads the definition file into xPaths and dataTypes, which map each dataitem name to an XPath
 * and a type. File watchers and scans feed log files to ParseLogFile, which resumes at a stored
 * position and reads event elements one at a time. It sends ERROR events to ParseErrorMessage and
 * other events to ParseXML. ParseXML tracks session start and end in currentZenSession, then uses
 * ParseNode to set each platform property that has an XPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using NLog;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.Extensions;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.ZO
{
	public class ZOThing : ZenlelioThingBase, IObserver<RemoteLogFilePackageJob>
	{
		private static readonly ILogger Log = LogManager.GetLogger("ZOThing");

		/// <summary>
		/// Maps a dataitem name to the XPath built from its Status template.
		/// ParsePropertyDefinitionFile fills it, and ParseXML reads it to choose which platform
		/// properties it tries to parse.
		/// </summary>
		protected readonly Dictionary<string, string> xPaths = new Dictionary<string, string>();
		/// <summary>
		/// Maps a dataitem name to Integer, or to String when dataitem-type is "string". ParseNode
		/// converts values by the platform property's own base type, not by this map.
		/// </summary>
		protected readonly Dictionary<string, DataTypes> dataTypes = new Dictionary<string, DataTypes>();

		/// <summary>
		/// Each of these three fields is reassigned for every directory in CreateEventHandlers, so
		/// each ends up holding the watcher made for the last directory in that loop.
		/// </summary>
		private FileSystemWatcher logFileArchiveWatcher;
		private FileSystemWatcher logFileWatcher;
		private FileSystemWatcher zmiWatcher;

		/// <summary>
		/// The session whose start has been seen but whose end has not; null when no session is
		/// open.
		/// </summary>
		protected ZenSession currentZenSession;

		/// <summary>
		/// 5 * 60 * 1000 = 300000 ms, used as the upload timeout for queued archive jobs.
		/// </summary>
		private const UInt32 REMOTE_SERVICE_SEND_FILE_TIMEOUT = 5 * 60 * 1000; // 5min in ms
	
		protected override string GetXPathFromXMLNode(XmlNode node)
		{
			var xPath = "//" + node.Name;

			if (node.HasChildNodes == false)
			{
				// An empty string tells ParsePropertyDefinitionFile to store no XPath for this
				// dataitem.
				return string.Empty;
			}

			// Sibling elements are ignored; only the first child of each level becomes part of the
			// path.
			var item = node.ChildNodes[0];
			while (item.HasChildNodes)
			{
				xPath += "/" + item.Name;

				if (item.Attributes.Count > 0)
				{
					var attributeName = item.Attributes["attribute-name"].Value;
					var attributeValue = item.Attributes["attribute-value"].Value;
					if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
					{
						xPath += " [@" + attributeName + "='" + attributeValue + "']";
					}
				}

				item = item.ChildNodes[0];
			}

			// The loop stops before the leaf, so the leaf node is appended here along with its
			// attribute predicate.
			xPath += "/" + item.Name;

			if (item.Attributes.Count > 0)
			{
				var attributeName = item.Attributes["attribute-name"].Value;
				var attributeValue = item.Attributes["attribute-value"].Value;
				if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
				{
					xPath += " [@" + attributeName + "='" + attributeValue + "']";
				}
			}

			return xPath;
		}

		/// <summary>
		/// Reads every Action element that has both create-dataitem and dataitem-type set, and
		/// records its type and an XPath built from its first Status descendant. A later Action
		/// with the same name overwrites the earlier entry. Any exception is logged and rethrown,
		/// so a bad or missing file makes the constructor fail.
		/// </summary>
		protected override void ParsePropertyDefinitionFile(string propertDefinitionFile)
		{
			try
			{
				var customPath = GetPropertyDefinitionFilePath(propertDefinitionFile);
				if (string.IsNullOrEmpty(customPath))
				{
					Log.Info("Property Definition File not found!");
					// This is caught by the handler below, logged a second time and rethrown to
					// the caller.
					throw new FileNotFoundException($"Property Definition {propertDefinitionFile} File not found!");
				}

				Log.Info("Parse Property Definition File: " + customPath);

				var document = new XmlDocument();
				document.Load(customPath);
				var actionNodes = document.GetElementsByTagName("Action");
				foreach (XmlElement actionNode in actionNodes)
				{
					if (actionNode.HasAttributes)
					{
						var name = actionNode.GetAttribute("create-dataitem");
						if (!string.IsNullOrEmpty(name))
						{
							// try to add xPath 
							var dataitemType = actionNode.GetAttribute("dataitem-type");
							if (!string.IsNullOrEmpty(dataitemType))
							{
								// Any dataitem-type other than "string", such as "double", is
								// recorded as Integer.
								var dataType = DataTypes.Integer; // Integer
								if (string.Compare(dataitemType, "string", StringComparison.InvariantCultureIgnoreCase) == 0)
								{ // String
									dataType = DataTypes.String;
								}

								// The type is stored even when no Status node exists or no XPath
								// can be built, so dataTypes can hold names that xPaths lacks.
								dataTypes[name] = dataType;

								var path = string.Empty;
								// The indexer returns null on an empty node list, which the next
								// check handles.
								var statusNode = actionNode.GetElementsByTagName("Status")[0];
								if (statusNode != null)
								{
									path = GetXPathFromXMLNode(statusNode);
									if (!string.IsNullOrEmpty(path))
									{
										xPaths[name] = path;
										Log.Trace("Added Property definition for '" + name + "' with path: '" + path + "'");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while parsing PropertyDefinitionFile '" + propertDefinitionFile + "' " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// The order matters: directories are resolved first, then the definition file is parsed,
		/// and only after both succeed is this object subscribed for RemoteLogFilePackageJob
		/// notifications.
		/// </summary>
		public ZOThing(AssetType assetType, string name, string description, string identifier, string type, string propertyDefinitionFile, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
			: base(assetType, name, description, identifier, client, virtualDirectories)
		{
			// CreateEventHandlers later reads LogFileDirectories to decide which folders get
			// watchers.
			LogFileDirectories = GetLogFileDirectories();

			ParsePropertyDefinitionFile(propertyDefinitionFile);

			_baseThing.Subscribe((IObserver<RemoteLogFilePackageJob>)this);
		}

		public override void InitializeThing()
		{
			base.InitializeThing();
		}

		public override void scanDevice()
		{
			// Scans the logs before the base device scan runs.
			ScanLogs(false);
			base.scanDevice();
		}

		/// <summary>
		/// Reads the log history JSON and, for each install directory that exists, adds each
		/// LogDirectories component that exists beneath it, keyed by the component name. A later
		/// install directory overwrites an earlier one for the same component. A "config" entry
		/// under the executable's folder is then added, and it replaces any component that is also
		/// named config.
		/// </summary>
		public static Dictionary<string, string> GetLogFileDirectories(string type = "ZO")
		{
			var jsonSettings = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>().ReadLogHistoryFile();

			var directories = new Dictionary<string, string>();
			try
			{
				dynamic logHistory = JsonConvert.DeserializeObject(jsonSettings);
				foreach (string installDirectory in logHistory["LogFileSettings"][type]["InstallDirectory"])
				{
					if (Directory.Exists(installDirectory))
					{
						foreach (string component in logHistory["LogFileSettings"][type]["LogDirectories"])
						{
							var fullPath = installDirectory + "\\" + component;
							// Collapses doubled separators; for example install "C:\App\" with
							// component "Logs" gives "C:\App\\Logs", which becomes "C:\App\Logs".
							fullPath = fullPath.Replace(@"\\", @"\");
							if (Directory.Exists(fullPath))
							{
								directories[component] = fullPath;
								Log.Info("Added log directory: " + fullPath);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed to get log directories: " + e.Message);
				// JSON or settings errors propagate to the caller, which for the constructor
				// aborts construction.
				throw;
			}

			try
			{
				var executableFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// With a single argument Path.Combine returns the concatenated string unchanged.
				directories["config"] = Path.Combine(executableFilePath + @"\config");
			}
			catch (Exception e)
			{
				// A failure here is only logged, so the directories found above are still
				// returned.
				Log.Error("Failed to set virtual config path: " + e.Message);
			}

			return directories;
		}

		private void DeleteFileIfExists(string filePath)
		{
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
				Log.Error(e,"Failed to remove logfile after upload: {Message}", e.Message);
			}
		}

		/// <summary>
		/// For each existing directory, three watchers react to file name changes. New *.xml files
		/// reset their parse position to zero. Created or renamed *.xml.* archives are queued
		/// through QueueCensoredHistoryLogFile, and *.xlog* files through QueueCensoredLogFile,
		/// each valid for LogScanTimeInterval minutes.
		/// </summary>
		protected override void CreateEventHandlers()
		{

			foreach (var directory in LogFileDirectories.Values)
			{
				if (Directory.Exists(directory))
				{
					try
					{
						logFileWatcher = new FileSystemWatcher { Path = directory, NotifyFilter = NotifyFilters.FileName, Filter = "*.xml" };
						logFileWatcher.Created +=
							(s, e) =>
							{
								// Position 0 makes the next scan read a newly created log from its
								// start.
								logHistoryManager.UpdateLogFileParseHistory(e.FullPath, 0);
							};
						logFileWatcher.EnableRaisingEvents = true;

						logFileArchiveWatcher = new FileSystemWatcher { Path = directory, NotifyFilter = NotifyFilters.FileName, Filter = "*.xml.*" };
						logFileArchiveWatcher.Created +=
							(s, e) =>
							{
								QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
							};
						logFileArchiveWatcher.Renamed +=
							(s, e) =>
							{
								QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
							};
						logFileArchiveWatcher.EnableRaisingEvents = true;

						zmiWatcher = new FileSystemWatcher { Path = directory, NotifyFilter = NotifyFilters.FileName, Filter = "*.xlog*" };
						zmiWatcher.Created +=
							(s, e) =>
							{
								QueueCensoredLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
							};
						zmiWatcher.Renamed +=
							(s, e) =>
							{
								QueueCensoredLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
							};
						zmiWatcher.EnableRaisingEvents = true;
					}
					catch (Exception e)
					{
						// A failure in one directory is logged and the loop continues with the
						// remaining directories.
						Log.Error("Failed to create FileSystemWatcher: " + e.Message);
					}
				}
				else
				{
					Log.Warn("Directory does not exist: {}. No file watchers created for this directory.", directory);
				}
			}
		}

		/// <summary>
		/// Returns one state per *.xml and *.xlog* file, with the read position set to the file's
		/// current length. A scan starting from these states therefore skips content that already
		/// exists and reads only what is appended later.
		/// </summary>
		protected override Dictionary<string, LastFileState> GetLogPaths(List<string> logDirs)
		{
			var lastScanPaths = new Dictionary<string, LastFileState>();

			var fi = new List<FileInfo>();
			foreach (var dir in logDirs)
			{
				var d = new DirectoryInfo(dir);

				fi.AddRange(d.GetFiles("*.xml").ToList());
				fi.AddRange(d.GetFiles("*.xlog*").ToList());
			}

			foreach (var file in fi)
			{
				LastFileState lastFileState;
				// A file matched by both patterns, or a directory listed twice, still yields a
				// single entry.
				if (!lastScanPaths.Keys.Contains(file.FullName))
				{
					lastFileState = new LastFileState();
					lastScanPaths[file.FullName] = lastFileState;
				}
				else
					lastFileState = lastScanPaths[file.FullName];

				lastFileState.LastFileReadPosition = file.Length;
			}

			return lastScanPaths;
		}

		protected override bool CheckIfFileToBeParsed(string filePath)
		{
			// Every file is accepted for parsing.
			return true;	
		}

		/// <summary>
		/// Reads the file from startPosition as a stream of XML fragments and returns the position
		/// after the last element read, which the caller passes back in on the next scan. The log4j
		/// and log4net prefixes are bound to an empty namespace so prefixed elements parse without
		/// declarations. Comparing on LocalName lets log4j:event match "event".
		/// </summary>
		protected override long ParseLogFile(string path, long startPosition)
		{

			var lastFileReadPosition = startPosition;
			var xmlDocument = new XmlDocument();
			var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);

			namespaceManager.AddNamespace("log4j", string.Empty);
			namespaceManager.AddNamespace("log4net", string.Empty);

			var xml = new XmlParserContext(null, namespaceManager, null, XmlSpace.None);
			var enc = Encoding.UTF8;
			var settings = new XmlReaderSettings
			{
				ConformanceLevel = ConformanceLevel.Fragment,
				CheckCharacters = false,
				XmlResolver = null,
				DtdProcessing = DtdProcessing.Ignore
			};

			if (!File.Exists(path))
			{
				Log.Trace("File '" + path + "'doesn't exist ");
				return lastFileReadPosition;
			}

			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// When no data lies beyond startPosition, including a file truncated below it, the
				// file length is returned, which moves the resume point to the new end.
				if (fs.Length <= startPosition)
				{
					return fs.Length;
				}

				using (var streamReader = new StreamReader(fs, enc))
				{
					streamReader.SetPosition(startPosition);
					var xmlReader = XmlReader.Create(streamReader, settings, xml);

					try
					{ //DTP 17403
						// Non-element nodes are skipped one Read at a time. XNode.ReadFrom
						// consumes a whole element and advances the reader itself, so no extra
						// Read follows it.
						xmlReader.Read();
						while (!xmlReader.EOF)
						{
							if (xmlReader.NodeType != XmlNodeType.Element)
							{
								xmlReader.Read();
								continue;
							}

							var node = XNode.ReadFrom(xmlReader) as XElement;

							// The position is advanced before the content checks, so ignored or
							// failing elements are not read again on the next scan.
							lastFileReadPosition = streamReader.GetPosition();

							try
							{
								if ((node == null) || (!node.Name.LocalName.Equals("event", StringComparison.CurrentCultureIgnoreCase)))
								{
									Log.Trace("Ignoring node, because it is not an event node");
									continue;
								}

								// XMl events contain a body with xml log messages..
								// xmlns="http://jakarta.apache.org/log4j/" <== LOG4J for EmbeddedLinux webServices
								// xmlns="http://www.w3.org/2001/XMLSchema-instance" <== Serilog Chart.log
								XElement message = node.Element("message");
								if (message == null)
								{
									Log.Trace("Ignoring node, because it is not an message node within an event node");
									continue;
								}

								if (node.HasAttributes)
								{
									Log.Trace("Analyzing node...");
									var level = node.Attribute("level")?.Value;
									// For ERROR events, a timestamp that cannot be parsed leaves
									// the default DateTime value, which is then converted to UTC.
									if ((level != null) && (level.Equals("ERROR", StringComparison.CurrentCultureIgnoreCase)))
									{
										var timestamp = new DateTime();
										DateTime.TryParse(node.Attribute("timestamp")?.Value, out timestamp);

										var errorMessage = message.Value;

										// Strip everything before the <Message> root node to prevent a System.Xml.XmlException.
										errorMessage = errorMessage.Substring(errorMessage.IndexOf("<Message>", StringComparison.CurrentCultureIgnoreCase)).Trim();

										var messageDoc = new XmlDocument();
										// If the text contains no <Message>, IndexOf returns -1
										// and Substring throws; the inner catch logs it and moves
										// on to the next element.
										messageDoc.LoadXml(errorMessage);
										ParseErrorMessage(messageDoc, timestamp.ToUniversalTime());
										continue;
									}
								}

								var xmlDoc = new XmlDocument();
								var status = message.Value;

								// Strip all xml nodes before the root node " <?xml version="1.0" encoding="utf-8"?>" to prevent a System.Xml.XmlException: Root element is missing.
								status = status.Substring(status.IndexOf("<Status>", StringComparison.CurrentCultureIgnoreCase)).Trim();
								// Non-error events are loaded from their <Status> element onward
								// and handed to ParseXML.
								xmlDoc.LoadXml(status);

								Log.Trace("Parsing node...");
								ParseXML(xmlDoc);
							}
							catch (Exception e)
							{ //DTP 17403
								Log.Trace("Could not parse node: " + e.Message);
							}
						} 
					} //DTP 17403
					catch (Exception e)
					{ //DTP 17403
						// A malformed fragment ends the loop. The returned position is the one
						// after the last complete element, so reading resumes there on the next
						// scan.
						Log.Trace("Could not parse xml: " + e.Message);
					}
				} 
			}

			return lastFileReadPosition;
		}

		/// <summary>
		/// Sets ErrorMessage from the trimmed text of the first Message element and pushes
		/// subscribed property updates. Empty text or a missing element changes nothing.
		/// </summary>
		protected void ParseErrorMessage(XmlDocument xml, DateTime dateTime)
		{
			try
			{
				var messageNode = xml.GetElementsByTagName("Message");
				if (messageNode.Count == 0)
				{
					return;
				}

				var errorMessage = messageNode[0].InnerText.Trim();
				if (!string.IsNullOrEmpty(errorMessage))
				{
					setProperty("ErrorMessage", new StringPrimitive(errorMessage), dateTime);
					_baseThing.updateSubscribedProperties(15000);
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed to parse errorMessage in \"" + xml + "\": " + e.Message);
			}
		}

		/// <summary>
		/// Session information is processed first. The timestamp is read from DateTimeUTC only when
		/// a ServiceHistory or HealthStatus element exists, and the current UTC time is used
		/// otherwise. Every platform property with an XPath is then tried, and updates are pushed
		/// only if at least one node matched.
		/// </summary>
		protected void ParseXML(XmlDocument xml)
		{
			try
			{
				var parsedNode = false;

				//DTP 17403
				ParseZenSessionInformation(xml);

				var serviceHistoryNode = xml.GetElementsByTagName("ServiceHistory");
				if (serviceHistoryNode.Count == 0)
				{
					// IoM V4.1
					serviceHistoryNode = xml.GetElementsByTagName("HealthStatus");
				}

				var dateTime = DateTime.UtcNow;
				if (serviceHistoryNode.Count != 0)
				{
					var dateTimeUtcNodes = xml.GetElementsByTagName("DateTimeUTC");
					if (dateTimeUtcNodes.Count != 0)
					{
						try
						{
							dateTime = DateTime.ParseExact(dateTimeUtcNodes.Item(0)?.InnerText, "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture);
						}
						catch (FormatException e)
						{
							Log.Error(e, "Cannot parse datetime '{0}' - Error: {1}", dateTimeUtcNodes.Item(0)?.InnerText, e.Message);
							// Rethrowing sends control to the outer catch, so a bad timestamp
							// skips every property in this document.
							throw;
						}
					}
				}

				foreach (var p in GetBaseThing().getProperties())
				{
					KeyValuePair<string, string> node;
					if (xPaths.ContainsKey(p.Key))
						node = new KeyValuePair<string, string>(p.Key, xPaths[p.Key]);
					else
					{
						Log.Trace("No parse rule for {PropertyKey} found.", p.Key);
						continue;
					}

					try
					{
						// The |= operator keeps the flag true once any property has matched.
						parsedNode |= ParseNode(node, xml, dateTime);
					}
					catch (Exception e)
					{
						Log.Error("Failed to parse node \"" + node.Value + "\": " + e.Message);
					}
				}

				if (parsedNode)
				{
					_baseThing.updateSubscribedProperties(15000);
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed to parse xml \"" + xml + "\": " + e.Message);
			}
		}

		/// <summary>
		/// Tracks the process session state. Suppose a start entry for process 100 arrives with no
		/// session open; it becomes current. An uptime entry for process 100 then closes it and
		/// records its duration and table at its end time. A second uptime entry for process 100
		/// now finds no session open and throws, which ends up as WarningMessage. A different
		/// process id while a session is open records the old session at its start time, sets
		/// ErrorMessage and makes the new entry current, even if that entry is an uptime one. The
		/// finally block pushes updates even when the document has no session nodes.
		/// </summary>
		protected void ParseZenSessionInformation(XmlDocument xmlDocument)
		{
			try
			{
				//--TWXAppStartInfo--
				var twxAppStartInfoNode = xmlDocument.SelectSingleNode("//Status/TWXAppStartInfo");
				var twxUptimeInfoNode = xmlDocument.SelectSingleNode("//Status/TWXUptimeInfo");

				if ((twxAppStartInfoNode != null) || (twxUptimeInfoNode != null))
				{
					var entry = new ZenSession(xmlDocument);
					if (currentZenSession != null)
					{
						// With the same id and an entry that is not an uptime one, the last branch
						// sets WarnMessage and keeps the existing session.
						if ((entry.ProcessId == currentZenSession.ProcessId) && (entry.Type == ZenSession.ZenSessionType.TWXUptimeInfo))
						{
							//-- PROCESS closed --
							currentZenSession = null;
							setProperty("ZenSessionDuration", new NumberPrimitive(entry.Duration.Value), (DateTime)entry.EndDateTime.Value);
							setProperty("ZenSession", entry.GetZenSessionInfoTableWithEntry(), (DateTime)entry.EndDateTime.Value);
						}
						else if (entry.ProcessId != currentZenSession.ProcessId)
						{
							//-- Next START process, So no end received for last process --
							// complete old record
							setProperty("ZenSession", currentZenSession.GetZenSessionInfoTableWithEntry(), currentZenSession.StartDateTime);

							// Error
							string msg = "ZEN Session: Session didn't end regulary!";
							setProperty("ErrorMessage", new StringPrimitive(msg), currentZenSession.StartDateTime);

							// Process currenct entry
							currentZenSession = entry;
						}
						else
						{
							// Problem, ProcessId exists already, Session started 2 times with same ProcessId??
							string msg = "ZEN Session: started two times with same process id!";
							setProperty("WarnMessage", new StringPrimitive(msg), currentZenSession.StartDateTime);
						}
					}
					else
					{
						//-- No known Session -> Process started or Process got restarted without service --
						if ((currentZenSession == null) && (entry.Type == ZenSession.ZenSessionType.TWXUptimeInfo))
						{
							throw new ArgumentException("No ZenSession Start before End found");
						}
						currentZenSession = entry;
					}
				}
			}
			catch (Exception e)
			{
				string msg = "Failed to parse ZEN Session information: " + e.Message;
				Log.Error(msg);
				setProperty("WarningMessage", new StringPrimitive(msg), DateTime.Now);
			}
			finally
			{
				_baseThing.updateSubscribedProperties(1000);
			}
		}

		/// <summary>
		/// Returns true whenever the XPath finds a node with text, even when the property is not
		/// defined on the platform or its type is unsupported. It returns false when there is no
		/// match or when numeric parsing fails.
		/// </summary>
		private bool ParseNode(KeyValuePair<string, string> node, XmlDocument xmlDocument, DateTime dateTimeUtc)
		{
			var val = false;
			var statusNode = xmlDocument.SelectSingleNode(node.Value);
			if ((statusNode != null) && (!string.IsNullOrEmpty(statusNode.InnerText)))
			{
				val = true;
				dataTypes.TryGetValue(node.Key, out DataTypes expectedTwxDataType);

				var property = getProperty(node.Key);
			
				if (property != null)
				{
					var baseType = property.getPropertyDefinition().getBaseType();

					if (BaseTypes.STRING.Equals(baseType))
					{
						setProperty(node.Key, new StringPrimitive(statusNode.InnerText), dateTimeUtc);
					}
					else if (BaseTypes.INTEGER.Equals(baseType))
					{
						// NumberStyles.Any allows separators and a decimal point. "1,000" parses
						// as 1000 and "12.0" as 12, while "12.5" fails and the method returns
						// false.
						if (int.TryParse(statusNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out int integer))
						{
							setProperty(node.Key, new IntegerPrimitive(integer), dateTimeUtc);
						}
						else
						{
							Log.Info("Failed to parse '" + node.Key + "'");
							return false;
						}
					}
					else if (BaseTypes.NUMBER.Equals(baseType))
					{
						if (double.TryParse(statusNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out double numdval))
						{
							setProperty(node.Key, new NumberPrimitive(numdval), dateTimeUtc);
						}
						else
						{
							Log.Info("Failed to parse '" + node.Key + "'");
							return false;
						}
					}
					else
					{
						Log.Error("Ignoring {NodeKey} as it is not defined how to Parse {DataTypeTwx} for platform.", node.Key, baseType.ToString());
					}
				}
				else
				{
					Log.Trace("Ignoring {NodeKey} as it is not defined on platform.", node.Key);
				}
			}

			return val;
		}

		/// <summary>
		/// Builds an upload target of the form /NameForIdentifier/Archive/parent-folder/UTC
		/// timestamp_name. For example, C:\Logs\Svc\app.xml.3 gives
		/// "/&lt;id&gt;/Archive/Svc/yyyy-MM-dd_HH-mm-ss_app.xml", since only the last extension is
		/// dropped. A job is queued only if capacity remains and no job with the same id and target
		/// exists. Because the target holds the current second, the duplicate check matches only a
		/// job queued within that same second.
		/// </summary>
		protected override void QueueCensoredHistoryLogFile(
			string originalUncensoredFilePath, TimeSpan validUntilPeriod)
		{

			var fileUploader = GlobalHost.DependencyResolver.Resolve<IFileUploadQueue>();

			var originalUncensoredFile = new FileInfo(originalUncensoredFilePath);

			var serviceInformation = new DirectoryInfo(originalUncensoredFile.DirectoryName).Name;

			var fileOriginUri = Path.Combine("/" + NameForIdentifier + "/Archive/" + serviceInformation + "/", $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss_}" + Path.GetFileNameWithoutExtension(originalUncensoredFile.Name));

			if (fileUploader.CapacityLeft() > 0 && !fileUploader.IsJobAlreadyInQueue("PREDICTIVE_SERVICE_ARCHIVED", fileOriginUri))
			{
				// The censored copy is written into the queue directory before queueing, which is
				// why the catch below must remove it.
				var censoredFile = new FileInfo(LogfileFilterHelper.CreateCensoredFileFromSourceFile(originalUncensoredFilePath, fileUploader.GetQueueDirectory()));

				try
				{

					// The deadline is computed from local time plus the given period, and DELETE
					// post-steps are attached both on request and on completion.
					var validUntil = DateTime.Now.Add(validUntilPeriod);

					var originalFileSize = originalUncensoredFile.Length;
					var requestList = new List<PostStep>() { PostStep.DELETE };
					var requestCompletedList = new List<PostStep>() { PostStep.DELETE };

					var job = new CensoredJob(
						applicationId: "PREDICTIVE_SERVICE_ARCHIVED",
						filePath: censoredFile.FullName,
						originalFile: originalUncensoredFilePath,
						targetFilePath: fileOriginUri,
						validUntil: validUntil,
						uploadTimeout: TimeSpan.FromMilliseconds(REMOTE_SERVICE_SEND_FILE_TIMEOUT),
						retryCount: 10,
						priority: Priority.High,
						originalFileSize,
						DateTime.Now,
						requestList,
						requestCompletedList);

					fileUploader.QueueFile(job);

				}
				catch (Exception e)
				{

					Log.Error(e, "Failed to queue logfile {Path}. Deleting censored file...", originalUncensoredFilePath);
					// The censored copy is deleted after a delay so that the failed job does not
					// leave it behind in the queue directory.
					LogfileFilterHelper.delayedDelete(censoredFile.FullName, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);
				}
			}
			else
			{
				Log.Warn("Capacity of queue exhausted or already queued file for " + fileOriginUri + ". Skipping upload of file " + originalUncensoredFilePath);
			}
		}

		/// <summary>
		/// A value whose kind is Utc is returned unchanged, while Unspecified or Local values are
		/// treated as local time and converted.
		/// </summary>
		protected override DateTime GetDateTime(DateTime dateTime)
		{
			// IoM time is UTC
			return dateTime.ToUniversalTime();
		}

		#region IObserver members

		/// <summary>
		/// Called through the subscription made in the constructor, and hands each job to the base
		/// class handler.
		/// </summary>
		public void OnNext(RemoteLogFilePackageJob job)
		{
			HandleRemoteLogFilePackageJob(job);
		}

		#endregion
	}
}
