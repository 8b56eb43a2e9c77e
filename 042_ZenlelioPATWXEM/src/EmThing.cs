/*
 * Watches an asset's log directories and turns matching log lines into typed thing properties,
 * using regex definitions built from defaults plus an XML property definition file. The
 * constructor does three things in order: it resolves the log directories, fills the definition
 * dictionaries, and subscribes to remote log package jobs. ParseLine then reads those dictionaries
 * for every line: start patterns locate a value, optional end patterns close it, and dataTypes and
 * converterDefines decide how the value is stored. CreateEventHandlers adds file watchers that
 * reset parse progress for new .log files. The same watchers queue censored copies of other log,
 * zip and pdf files for upload through QueueCensoredHistoryLogFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using com.quararex.types.primitives;
using NLog;
using com.quararex.communications.client.things;
using System.Reflection;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.EM
{
    /// <summary>
    /// Log-parsing thing for EM-style assets; it also observes RemoteLogFilePackageJob
    /// notifications from the base thing.
    /// </summary>
    public class EmThing : ZenlelioThingBase, IObserver<RemoteLogFilePackageJob>
    {
        private static readonly NLog.ILogger Log = LogManager.GetLogger("EmThing");
        /// <summary>
        /// Shared converter, used in ParseLine only when a property has a "convert" attribute in
        /// the definition file.
        /// </summary>
        private static readonly IUnitConverter Converter = new UnitConverter();

        /// <summary>
        /// Start patterns whose match is itself part of the value; ParseLine's second loop reads
        /// them.
        /// </summary>
        protected readonly Dictionary<string, string> moveStartBeforeDefines = new Dictionary<string, string>();
        /// <summary>
        /// Start patterns placed just before the value; the first loop of ParseLine splits each
        /// line on these.
        /// </summary>
        protected readonly Dictionary<string, string> moveStartAfterDefines = new Dictionary<string, string>();
        /// <summary>
        /// End patterns keyed by data item; ParseLine appends one to either kind of start pattern
        /// with the same key, so the value stops at the first end match.
        /// </summary>
        protected readonly Dictionary<string, string> moveEndBeforeDefines = new Dictionary<string, string>();
        /// <summary>
        /// Filled from MoveEndAfter elements of the definition file.
        /// </summary>
        protected readonly Dictionary<string, string> moveEndAfterDefines = new Dictionary<string, string>();
        /// <summary>
        /// Maps a data item to the conversion name passed to Converter.Convert.
        /// </summary>
        protected readonly Dictionary<string, string> converterDefines = new Dictionary<string, string>();
        /// <summary>
        /// Type of each data item; ParseLine indexes it directly for every start key. A key missing
        /// here would throw and end processing of that line.
        /// </summary>
        protected readonly Dictionary<string, DataTypes> dataTypes = new Dictionary<string, DataTypes>();

        /// <summary>
        /// Keeps every watcher created in CreateEventHandlers referenced by this thing.
        /// </summary>
        private List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        /// <summary>
        /// Scans the log directories of the asset type's description key ("EM" for EM), reads the
        /// property definition file and registers for remote log package jobs.
        /// </summary>
        public EmThing(AssetType assetType, string name, string description, string identifier, string propertyDefinitionFile, com.quararex.communications.client.ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
            : base(assetType, name, description, identifier, client, virtualDirectories)
        {
            // The resulting key selects the LogFileSettings entry in the log history JSON.
            // GetLogFileDirectories rethrows JSON errors, so a bad or missing entry makes this
            // constructor fail.
            LogFileDirectories = GetLogFileDirectories(assetType == AssetType.EM ? "EM" : assetType.GetDescriptionValue());

            // Runs after the base constructor; on a missing or invalid file only the built-in
            // defaults remain.
            ParsePropertyDefinitionFile(propertyDefinitionFile);

            // The cast picks the IObserver<RemoteLogFilePackageJob> subscription, so jobs arrive
            // through OnNext.
            _baseThing.Subscribe((IObserver<RemoteLogFilePackageJob>)this);
        }

        /// <summary>
        /// Defaults are written first, so an XML action with the same create-dataitem name
        /// overwrites a default pattern and type.
        /// </summary>
        protected override void ParsePropertyDefinitionFile(string propertDefinitionFile)
        {
            // default definitions, extended by the property definition file

            moveStartAfterDefines["SW_Firmware_Version"] = @"L-REM Bios[\s*\w.]*Firmware";
            // These defaults are all start-after patterns without end patterns, so the value is
            // whatever follows the match on the line.
            moveStartAfterDefines["HW_Firmware_Version"] = @"Stage Hardware Version";
            moveStartAfterDefines["Capella_Firmware_Version"] = @"Capella firmware version:";
            moveStartAfterDefines["Capella_Interface_Version"] = @"Capella interface version:";
            moveStartAfterDefines["Capella_Software_Version"] = @"Capella software version:";
            moveStartAfterDefines["GIS_Main_Firmware_Version"] = @"GIS Main Firmware Version";
            moveStartAfterDefines["GIS_Channel_Firmware_Version"] = @"GIS Channel Firmware Version";
            moveStartAfterDefines["GIS_Board_Hardware_Version"] = @"GIS Board Hardware Version";

            // Each default key gets a String type, which satisfies ParseLine's direct dataTypes
            // lookup.
            dataTypes["SW_Firmware_Version"] = DataTypes.String;
            dataTypes["HW_Firmware_Version"] = DataTypes.String;
            dataTypes["Capella_Firmware_Version"] = DataTypes.String;
            dataTypes["Capella_Interface_Version"] = DataTypes.String;
            dataTypes["Capella_Software_Version"] = DataTypes.String;
            dataTypes["GIS_Main_Firmware_Version"] = DataTypes.String;
            dataTypes["GIS_Channel_Firmware_Version"] = DataTypes.String;
            dataTypes["GIS_Board_Hardware_Version"] = DataTypes.String;

            try
            {
                // try to parse xml definition file
                string file = GetPropertyDefinitionFilePath(propertDefinitionFile);
                // An empty path leaves only the defaults and skips the XML part.
                if (string.IsNullOrEmpty(file))
                {
                    Log.Info("Property Definition File not found!");
                    return;
                }
                Log.Info("Parse Property Definition File: " + file);
                 // The text after the first "<ScanTasks>" becomes temp[1]. For
                 // "<Configuration><A/><ScanTasks><Action/></ScanTasks></Configuration>", temp[1]
                 // is "<Action/></ScanTasks></Configuration>".
                 var temp = File.ReadAllText(file).Split(new[] { "<ScanTasks>" }, StringSplitOptions.None);
                if (temp.Length < 2)
                {
                    Log.Error($"PropertyDefinitionfile '{propertDefinitionFile}' doesn't contain xml tag <ScanTasks>");
                    return;
                }
                // Putting the opening tag back and removing "</Configuration>" leaves a
                // single-rooted fragment. An unmatched closing tag would make LoadXml throw.
                var tempScanTasks = "<ScanTasks>" + temp[1];
                tempScanTasks = tempScanTasks.Replace("</Configuration>", "");

                var propertyDefinitionFileXml = new XmlDocument();
                propertyDefinitionFileXml.LoadXml(tempScanTasks);

                // GetElementsByTagName searches all descendants, so Action elements are found at
                // any nesting depth.
                var actionNodes = propertyDefinitionFileXml.GetElementsByTagName("Action");
                foreach (XmlElement element in actionNodes)
                {
                    if (!element.HasAttributes)
                        continue;

                    // Only actions with both a create-dataitem name and a dataitem-type are
                    // registered.
                    string createDataitem = element.GetAttribute("create-dataitem");
                    if (string.IsNullOrEmpty(createDataitem))
                        continue;

                    string dataItemType = element.GetAttribute("dataitem-type");
                    if (string.IsNullOrEmpty(dataItemType))
                        continue;

                    // The converter is recorded whenever present, even if no search pattern is
                    // registered later for this item.
                    string convert = element.GetAttribute("convert");
                    if (!string.IsNullOrEmpty(convert))
                    {
                        converterDefines[createDataitem] = convert;
                    }
                    // Any type other than "string" or "integer" (case-insensitive) becomes Float;
                    // "double" or "bool" both give Float.
                    DataTypes dataType = DataTypes.Float;
                    if (string.Compare(dataItemType, "string", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        dataType = DataTypes.String;
                    }
                    else if (string.Compare(dataItemType, "integer", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        dataType = DataTypes.Integer;
                    }

                    // Stored before the patterns are read, so a later continue still leaves the
                    // type and converter registered.
                    dataTypes[createDataitem] = dataType;

                    // regex search defined for MoveStartAfter?
                    var moveStartAfterNode = element.GetElementsByTagName("MoveStartAfter")[0];
                    // Only the first MoveStartAfter descendant of the action is used.
                    if (moveStartAfterNode != null)
                    {
                        string startAfterPattern = moveStartAfterNode.Attributes["search"]?.Value;
                        // A tag without a usable search attribute skips the rest of this action,
                        // so its MoveStartBefore and end definitions are not read.
                        if (string.IsNullOrEmpty(startAfterPattern))
                            continue;

                        moveStartAfterDefines[createDataitem] = startAfterPattern;
                        Log.Debug($"Added moveStartAfter regex definition for '{createDataitem}' with search regex: '{startAfterPattern}'");
                    }

                    // regex search defined for MoveStartBefore?
                    var moveStartBeforeNode = element.GetElementsByTagName("MoveStartBefore")[0];
                    if (moveStartBeforeNode != null)
                    {
                        string startBeforePattern = moveStartBeforeNode.Attributes["search"]?.Value;
                        // Same skip as for MoveStartAfter: later tags of this action are not read.
                        if (string.IsNullOrEmpty(startBeforePattern))
                            continue;

                        moveStartBeforeDefines[createDataitem] = startBeforePattern;
                        Log.Debug($"Added moveStartBefore regex definition for '{createDataitem}' with search regex: '{startBeforePattern}'");
                    }


                    // regex search defined for MoveEndBefore?
                    var moveEndBeforeNode = element.GetElementsByTagName("MoveEndBefore")[0];
                    if (moveEndBeforeNode != null)
                    {
                        string endBeforePattern = moveEndBeforeNode.Attributes["search"]?.Value;
                        // Same skip: MoveEndAfter of this action is not read.
                        if (string.IsNullOrEmpty(endBeforePattern))
                            continue;

                        moveEndBeforeDefines[createDataitem] = endBeforePattern;
                        Log.Debug($"Added moveEndBefore regex definition for '{createDataitem}' with search regex: '{endBeforePattern}'");
                    }

                    // regex search defined for MoveEndAfter?
                    var moveEndAfterNode = element.GetElementsByTagName("MoveEndAfter")[0];
                    if (moveEndAfterNode != null)
                    {
                        string endAfterPattern = moveEndAfterNode.Attributes["search"]?.Value;
                        // Last tag of the action, so this continue only moves on to the next
                        // action.
                        if (string.IsNullOrEmpty(endAfterPattern))
                            continue;

                        moveEndAfterDefines[createDataitem] = endAfterPattern;
                        Log.Debug($"Added moveEndBefore regex definition for '{createDataitem}' with search regex: '{endAfterPattern}'");
                    }
                }
            }
            catch (Exception e)
            {
                // Read or XML errors are logged, not thrown. Definitions registered before the
                // error stay in the dictionaries.
                Log.Error($"Error while parsing PropertyDefinitionFile '{propertDefinitionFile}' " + e.Message);
            }
        }

        public override void InitializeThing()
        {
            base.InitializeThing();
        }

        public override void scanDevice()
        {
            // Runs the log scan before the base device scan.
            ScanLogs(false);

            base.scanDevice();
        }

        /// <summary>
        /// Builds a map from log subdirectory name to full path by combining every existing install
        /// directory with every configured subdirectory. Keys are the subdirectory names, so with
        /// installs "C:\A" and "C:\B" both holding "Logs", the entry ends as "C:\B\Logs".
        /// </summary>
        public static Dictionary<string, string> GetLogFileDirectories(string type)
        {
            // Reads the installation directories from the log history file and appends the log file directories (subdirectories) to them
            string json = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>().ReadLogHistoryFile();
            Dictionary<string, string> logFileDirectories = new Dictionary<string, string>();

            try
            {
                // Dynamic access means a missing LogFileSettings entry or field throws at runtime;
                // the catch below logs it and rethrows.
                dynamic root = JsonConvert.DeserializeObject(json);

                // search for log file paths, which are defined using "LogFileSettings" tag in the JSON log history file
                foreach (string dbInstallation in root.LogFileSettings[type].InstallDirectory)
                {
                    string instPath = dbInstallation;
                    if (!Directory.Exists(instPath))
                        continue;

                    foreach (string logDir in root.LogFileSettings[type].LogDirectories)
                    {
                        // The Replace collapses a doubled separator when the install path already
                        // ends with one: "C:\Inst\" plus "\Logs" gives "C:\Inst\\Logs", which
                        // becomes "C:\Inst\Logs".
                        string logPath = instPath + "\\" + logDir;
                        logPath = logPath.Replace("\\\\", "\\");
                        if (Directory.Exists(logPath))
                        {
                            logFileDirectories[logDir] = logPath;
                            Log.Info("Added log directory: " + logPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get log directories: " + ex.Message);
                // Rethrown, so callers such as the constructor see the failure.
                throw;
            }

            // Add the configuration directory as virtual log directory
            try
            {
                string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Added without an existence check and overwrites a log directory also named
                // "config". CreateEventHandlers skips it if it does not exist.
                logFileDirectories["config"] = Path.Combine(startupPath + "\\config");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set virtual config path: " + ex.Message);
            }

            return logFileDirectories;
        }

        /// <summary>
        /// Creates watchers for each directory that exists. They react only to file name events
        /// (create and rename), not to content changes.
        /// </summary>
        protected override void CreateEventHandlers()
        {
            foreach (string dir in LogFileDirectories.Values)
            {
                // Missing directories are logged and skipped; the other directories still get
                // watchers.
                if (!Directory.Exists(dir)) {
                    Log.Warn("Directory does not exist: {}. No file watchers created for this directory.", dir);
                    continue;
                }

                try
                {
                    // New logfile created:
                    // Flag file for historic parsing with ParseProgress=0, so that
                    // log file parsing starts again for that file.
                    FileSystemWatcher watcher_new_files = new FileSystemWatcher();
                    watcher_new_files.Path = dir;
                    watcher_new_files.NotifyFilter = NotifyFilters.FileName;
                    watcher_new_files.Filter = "*.log";
                    // A new .log file gets parse progress 0 in the log history, so its parsing
                    // starts from the beginning.
                    watcher_new_files.Created += new FileSystemEventHandler((s, e) => {
                        logHistoryManager.UpdateLogFileParseHistory(e.FullPath, 0);
                    });
                    watcher_new_files.EnableRaisingEvents = true;
                    watchers.Add(watcher_new_files);

                    // New Zip file created:
                    // Just queue for upload
                    if (AssetType.DB.Equals(_baseThing.AssetType))
                    {
                        // Only DB assets watch zip files; each new zip is queued with a validity
                        // of LogScanTimeInterval minutes.
                        FileSystemWatcher watcher_new_zip_files = new FileSystemWatcher(path: dir)
                        {
                            NotifyFilter = NotifyFilters.FileName,
                            Filter = "*.zip"
                        };
                        watcher_new_zip_files.Created += new FileSystemEventHandler((s, e) => {
                            QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                        });
                        watcher_new_zip_files.EnableRaisingEvents = true;
                        watchers.Add(watcher_new_zip_files);
                    }

                    // New Logfile with .logX ending or rename file ending with .logX
                    // Some logfiles might have another file ending than ".log"
                    // Save those files to be queued for upload after a while,
                    // when they do not overwritten and possibly renamed multiple
                    // times before the time period has elapsed.
                    FileSystemWatcher watcher_new_logX_files = new FileSystemWatcher()
                    {
                        Path = dir,
                        NotifyFilter = NotifyFilters.FileName,
                        Filter = "*.log*"
                    };
                    // "*.log*" also matches plain ".log" files, which the first watcher handles,
                    // so those return here. "app.log1" is queued, "app.log" is not.
                    watcher_new_logX_files.Created += new FileSystemEventHandler((s, e) => {
                        if (string.Equals(System.IO.Path.GetExtension(e.FullPath), ".log", StringComparison.OrdinalIgnoreCase))
                            return;
                        QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                    });
                    // On rename the new name decides. Renaming "app.log" to "app.log.1" gives
                    // extension ".1", so the file is queued; renaming to "x.log" is ignored.
                    watcher_new_logX_files.Renamed += new RenamedEventHandler((s,e) => {
                        if (string.Equals(System.IO.Path.GetExtension(e.FullPath), ".log", StringComparison.OrdinalIgnoreCase))
                            return;
                        QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                    });
                    watcher_new_logX_files.EnableRaisingEvents = true;
                    watchers.Add(watcher_new_logX_files);

                    // New Logfile as Adobe PDF:
                    // Save those files to be queued for upload after a while,
                    // when they do not overwritten and possibly renamed multiple
                    // times before the time period has elapsed.
                    FileSystemWatcher watcher_new_pdf_files = new FileSystemWatcher()
                    {
                        Path = dir,
                        NotifyFilter = NotifyFilters.FileName,
                        Filter = "*.pdf"
                    };
                    // Every new pdf is queued with the same validity period as the other files.
                    watcher_new_pdf_files.Created += new FileSystemEventHandler((s, e) => {
                        QueueCensoredHistoryLogFile(e.FullPath, TimeSpan.FromMinutes(LogScanTimeInterval));
                    });
                    watcher_new_pdf_files.EnableRaisingEvents = true;
                    watchers.Add(watcher_new_pdf_files);


                }
                catch(Exception ex)
                {
                    // An exception leaves watchers created earlier for this directory in place and
                    // continues with the next directory.
                    Log.Error("Failed to create FileSystemWatcher: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Every file offered is parsed; no filtering happens here.
        /// </summary>
        protected override bool CheckIfFileToBeParsed(string filePath)
        {
            return true;
        }

        /// <summary>
        /// Applies every start-after definition, then every start-before definition, to one line
        /// and sets a property for each match. An exception from any definition stops the rest of
        /// the line but keeps properties already set.
        /// </summary>
        protected override void ParseLine(string line)
        {
            try
            {   // special case for regex, if there would be \n \r \n\r, would not match the regex; rempalce it with a single whitespace
                // Each whitespace run becomes one space, so "a\r\n b" becomes "a b". A
                // whitespace-only line becomes " " and continues past the empty check.
                Regex rxNewlines = new Regex(@"\s+");
                line = rxNewlines.Replace(line, " ");

                if (string.IsNullOrEmpty(line))
                    return;

                // moveStartAfter regex
                foreach (var kvp in moveStartAfterDefines)
                {
                    // With an end pattern the search becomes start + lazy group + end, so a match
                    // needs the end text after the start. For "Pressure:" and "mbar" the regex is
                    // "Pressure:(?<value>.*?)mbar".
                    string searchRegex = kvp.Value;

                    // if defined, check if line contains a moveEndBefore pattern
                    string moveEndPattern = string.Empty;
                    // When the key is missing, TryGetValue sets moveEndPattern to null, which the
                    // later IsNullOrEmpty check treats as no end pattern.
                    if (moveEndBeforeDefines.TryGetValue(kvp.Key, out moveEndPattern))
                    {
                        searchRegex += @"(?<value>.*?)" + moveEndPattern;
                    }


                    // search with the regex
                    var exp = new Regex(searchRegex, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                    // The match only decides whether to act; the value itself comes from splitting
                    // on the bare start pattern below.
                    if (exp.IsMatch(line))
                    { // matched -> set QuaraRex property

                        // logfile timestamp
                        DateTime timestamp = GetDateTimeFromLine(line);

                        // DataType
                        var convertToDatatype = dataTypes[kvp.Key];

                        // Conversion: is there a defined conversion for this property? then convert it....
                        var converter = converterDefines.Keys.Contains(kvp.Key) ? converterDefines[kvp.Key] : null;

                        // value
                        var tempSplit = Regex.Split(line, kvp.Value, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                        if (tempSplit.Length == 0)
                            break;

                        // With ExplicitCapture, unnamed groups in the pattern are not inserted
                        // into the split result, so index 1 is the text after the first start
                        // match. "Capella firmware version: 1.2.3" gives " 1.2.3".
                        string value = tempSplit[1];
                        string isFinishedMetric = null;

                        // check if line has been finished - kind of special case as this Quararex property type is given as string
                        if (!string.IsNullOrEmpty(moveEndPattern)
                            && Regex.IsMatch(value, moveEndPattern))
                        {
                            tempSplit = Regex.Split(value, moveEndPattern);
                            value = tempSplit[0];
                            isFinishedMetric = tempSplit[1];
                        }

                        // cleanup
                        value = value
                            .Trim()
                            .Trim(':') // remove preceeding ":" - sometimes the logfile entry is resembled by ":<whitespace><property value>" and we don't want the ":" to be part of the property value
                            .Trim('=') // remove preceeding "=" - sometimes the logfile entry is resembled by ":<whitespace>=<property value>" and we don't want the ":" to be part of the property value
                            .Trim();

                        // set outcome as property value to the Quararex property
                        if (convertToDatatype == DataTypes.String)
                        {
                            // Each stored property is followed by
                            // updateSubscribedProperties(1000), once per match.
                            setProperty(kvp.Key, new StringPrimitive(value), timestamp);
                            _baseThing.updateSubscribedProperties(1000);
                        }
                        else if(convertToDatatype == DataTypes.Float 
                                || convertToDatatype == DataTypes.Integer)
                        {
                            double dOut;
                            // With a converter, a NotImplementedException skips only this
                            // definition. Other exceptions reach the outer catch and end the whole
                            // line.
                            if (!string.IsNullOrEmpty(converter))
                            {
                                try
                                {
                                    dOut = Converter.Convert(value, converter);
                                }
                                catch (NotImplementedException ntImplEx)
                                {
                                    Log.Warn("Matching line lead to conversion error: ", ntImplEx);
                                    continue;
                                }
                            }
                            else
                            {
                                // When parsing fails, dOut stays 0 and is still stored.
                                // NumberStyles.Any accepts group separators, so "1,234.5" becomes
                                // 1234.5.
                                if (!Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out dOut))
                                {
                                    Log.Info("Could not parse property '"+ kvp.Key  +"' value to number: " + value);
                                }

                                // Scaling applies only without a converter: a value of 2 with
                                // remainder "Torr" is stored as 2.66644.
                                if (!string.IsNullOrEmpty(isFinishedMetric) && isFinishedMetric.Equals("Torr"))
                                    dOut *= 1.33322;
                            }

                            if (convertToDatatype == DataTypes.Float)
                            {
                                setProperty(kvp.Key, new NumberPrimitive(dOut), timestamp);
                                _baseThing.updateSubscribedProperties(1000);
                            }
                            else if (convertToDatatype == DataTypes.Integer)
                            {
                                // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes
                                // -2.
                                setProperty(kvp.Key, new IntegerPrimitive((int)dOut), timestamp);
                                _baseThing.updateSubscribedProperties(1000);
                            }
                        }
                        else
                        {
                            // not yet implemented because parser does not know this type, or unused
                            throw new NotImplementedException($"The DataType {convertToDatatype} is not implemented.");
                        }
                    }
                }


                // moveStartBeforeDefine regex
                foreach (var kvp in moveStartBeforeDefines)
                {
                    string searchRegex = kvp.Value;

                    // if defined, check if line contains a moveEndBefore pattern
                    string moveEndPattern = string.Empty;
                    if (moveEndBeforeDefines.TryGetValue(kvp.Key, out moveEndPattern))
                    {
                        searchRegex += @"(?<value>.*?)" + moveEndPattern;
                    }


                    // search with the regex
                    var matches = Regex.Match(line, searchRegex, RegexOptions.IgnoreCase );
                    // Unlike the first loop, no ExplicitCapture is used and the value comes from
                    // the match rather than a split.
                    if (matches.Success)
                    { // matched -> set QuaraRex property

                        // logfile timestamp
                        DateTime timestamp = GetDateTimeFromLine(line);

                        // DataType
                        var convertToDatatype = dataTypes[kvp.Key];

                        // value
                        var tempSplit = Regex.Split(line, kvp.Value);
                        if (tempSplit.Length == 0)
                            break;

                        string value = matches.Value;

                        // Keeps the text before the first end match, dropping the end text and
                        // anything after it.
                        if (!string.IsNullOrEmpty(moveEndPattern))
                            value = Regex.Split(value, moveEndPattern)[0];

                        // cleanup
                        value = value
                            .Trim()
                            .Trim(':') // remove preceeding ":" - sometimes the logfile entry is resembled by ":<whitespace><property value>" and we don't want the ":" to be part of the property value
                            .Trim('=') // remove preceeding "=" - sometimes the logfile entry is resembled by ":<whitespace>=<property value>" and we don't want the ":" to be part of the property value
                            .Trim();

                        // set outcome as property value to the Quararex property
                        if (convertToDatatype == DataTypes.String)
                        {
                            setProperty(kvp.Key, new StringPrimitive(value), timestamp);
                            _baseThing.updateSubscribedProperties(1000);
                        }
                        else
                        {
                            double doubleValue;
                            // No converter and no Torr scaling in this loop; a failed parse stores
                            // 0.
                            if (!Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                            {
                                Log.Info("Could not parse property '" + kvp.Key + "' value to number: " + value);
                            }


                            if (convertToDatatype == DataTypes.Float)
                            {
                                setProperty(kvp.Key, new NumberPrimitive(doubleValue), timestamp);
                                _baseThing.updateSubscribedProperties(1000);
                            }
                            else if (convertToDatatype == DataTypes.Integer)
                            {
                                setProperty(kvp.Key, new IntegerPrimitive((int)doubleValue), timestamp);
                                _baseThing.updateSubscribedProperties(1000);
                            }
                            else
                            {
                                // not yet implemented because parser does not know this type, or unused
                                throw new NotImplementedException($"The dataType {convertToDatatype} is not implemented");
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Properties set earlier for this line stay set.
                Log.Error("Failed to parse line \"" + line + "\": " + e.Message);
            }
        }

        /// <summary>
        /// Reads the first two space-separated tokens as "HH:mm:ss dd-MM-yyyy", the time followed
        /// by day-month-year. On any failure it falls back to the current local time.
        /// </summary>
        protected DateTime GetDateTimeFromLine(string line)
        {
            string[] split = line.Split(' ');

            // If no time and date is given, fallback to current timestamp
            if (split.Length < 2)
            {
                // One token or fewer means no date part, so the current time is used.
                return DateTime.Now;
            }

            string datetime = split[0] + " " + split[1];
            string pattern = "HH:mm:ss dd-MM-yyyy";

            try
            {
                // ParseExact returns Kind Unspecified, which ToUniversalTime in GetDateTime treats
                // as local time.
                return DateTime.ParseExact(datetime, pattern, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Log.Warn("Error parsing date time from line: '" + line + "' - Using current timestamp");
                return DateTime.Now;
            }
        }

        protected override void QueueCensoredHistoryLogFile(string originalUncensoredFilePath, TimeSpan validUntilPeriod)
        {
            // Archive file to be uploaded for later download
            // The archive file might be a logfile, or a zip file containig logfiles.

            var fileUploadQueue = GlobalHost.DependencyResolver.Resolve<Shared.FileUploadQueueModule.IFileUploadQueue>();

            var uncensoredFile = new FileInfo(originalUncensoredFilePath);
            var dirName = new DirectoryInfo(uncensoredFile.DirectoryName).Name;
            string dest_file = System.IO.Path.Combine("/" + NameForIdentifier + "/Archive/" + dirName + "/",
                            $"{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss_}" + uncensoredFile.Name);

            // The destination carries a timestamp down to the second, so the duplicate check only
            // matches the same file queued within the same second.
            if (fileUploadQueue.CapacityLeft() > 0 && !fileUploadQueue.IsJobAlreadyInQueue("PREDICTIVE_SERVICE_ARCHIVED", dest_file))
            {
                // create censored file (filtered log file without confidential information)
                var censoredFile = new FileInfo(LogfileFilterHelper.CreateCensoredFileFromSourceFile(originalUncensoredFilePath, fileUploadQueue.GetQueueDirectory()));

                try
                {
                    // Expiry is the current local time plus the period, which callers set to
                    // LogScanTimeInterval minutes.
                    var expirationDateTime = DateTime.Now.Add(validUntilPeriod);
                    long expirationSize = uncensoredFile.Length; // we might edit the file itself(e.g.zipping), so don't look at the size at deletion time
                    var blobPostSteps = new List<PostStep> { PostStep.DELETE };
                    var logPostSteps = new List<PostStep> { PostStep.DELETE };

                    // Both post-step lists contain only DELETE.
                    var job = new CensoredJob("PREDICTIVE_SERVICE_ARCHIVED", censoredFile.FullName, originalUncensoredFilePath, dest_file, expirationDateTime, TimeSpan.FromSeconds(300), 10, Priority.Low, expirationSize, DateTime.Now, blobPostSteps, logPostSteps);
                    fileUploadQueue.QueueFile(job);
                }
                catch (Exception ex)
                {
                    // The censored copy would otherwise stay in the queue directory, so it is
                    // deleted with a 10-second delay (10000 ms).
                    Log.Error(ex, "Failed to queue zipped logfile {Path}. Deleting censored file...", originalUncensoredFilePath);
                    // upload job could not have been queued, and we do not need file anymore, cleanup censored file
                    LogfileFilterHelper.delayedDelete(censoredFile.FullName, TimeSpan.FromSeconds(10).TotalMilliseconds, 100);
                }
            }
            else
            {
                // Nothing is created when the queue is full or the job exists, so no cleanup is
                // needed.
                Log.Warn("Capacity of queue exhausted or already queued file for " + dest_file + ". Skipping upload of file " + originalUncensoredFilePath);
                return;
            }
        }

        /// <summary>
        /// Parsed timestamps have Kind Unspecified and DateTime.Now has Kind Local; ToUniversalTime
        /// treats both as local. At UTC+2, 10:00 becomes 08:00.
        /// </summary>
        protected override DateTime GetDateTime(DateTime dateTime)
        {
            // has been already parsed as local time, convert to UTC0 by request of user
            if (SendPropertyValuesInUTC0)
                return (dateTime.ToUniversalTime());
            else // parse as is
                return dateTime;
        }

        /// <summary>
        /// Called by the base thing for each job after the constructor's subscription; the base
        /// handler does the work.
        /// </summary>
        public void OnNext(RemoteLogFilePackageJob job)
        {
            HandleRemoteLogFilePackageJob(job);
        }
    }
}
