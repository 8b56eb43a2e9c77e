using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using com.quararex.common.exceptions;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.common.utils;
using com.quararex.common;
using com.quararex.communications.common;
using com.quararex.types.primitives;
using log4net;

namespace com.quararex.communications.client.things.filetransfer
{
    /// <summary>
    /// Virtual thing that owns named virtual directories and routes file transfer state events to
    /// the instance whose binding name matches the source or target repository.
    /// </summary>
    public class FileTransferVirtualThing : VirtualThing
    {
        #region Variables

        private static readonly ILog LOG = LogManager.GetLogger(typeof(FileTransferVirtualThing));

        /// <summary>
        /// Whether or not the file transfer manager has been created in core api.
        /// </summary>
        public static bool IsCreated = false;

        public static bool IsInitialized
        {
            get
            {
                // Asks the native file manager on every read, so it reflects Create and Delete
                // done from any caller.
                if (TwApiWrapper.twFileManager_IsEnabled() == 0)
                    return false;
                else
                    return true;
            }
        }
        private static FileTransferInfo _fileTransferConfigInfo;

        private readonly Dictionary<string, string> _vDirs = new Dictionary<string, string>();
        private readonly object _vDirsLock = new object();

        #endregion

        #region Events

        private static event EventHandler<FileTransferEventArgs> _fileTransferStateChangedStatic;
        /// <summary>
        /// Kept in a static readonly field so the delegate handed to native code stays referenced
        /// and is not collected while the native side can still call it.
        /// </summary>
        private static readonly TwApiWrapper.TwWFileTransferDelegate OnFileTransferStateChangedFromCoreApi = (fileRcvd, sourceRepository, sourcePath, sourceFile, sourceChecksum, targetRepository, targetPath, targetFile, targetChecksum, startTime, endTime, duration, state, isComplete, size, transferId, user, message, userdata) =>
        {
            string dirInfo = Convert.ToBoolean(fileRcvd) ? "Transfer was received." : "Transfer was sent.";

            LOG.InfoFormat("FileTransferManager - {0}" +
                            " | thingName:{1}" +
                            " | transferId: {2}" +
                            " | sourcePath: {3}" +
                            " | sourceFile: {4}" +
                            " | sourceChecksum: {5}" +
                            " | targetRepository: {6}" +
                            " | targetPath: {7}" +
                            " | targetFile: {8}" +
                            " | targetChecksum: {9}" +
                            " | startTime: {10}" +
                            " | endTime: {11}" +
                            " | duration: {12}" +
                            " | state: {13}" +
                            " | isComplete: {14}" +
                            " | size: {15}" +
                            " | user: {16}" +
                            " | message: {17} ", dirInfo, sourceRepository, transferId, sourcePath, sourceFile, sourceChecksum, targetRepository, targetPath, targetFile, targetChecksum, startTime, endTime, duration, state, Convert.ToBoolean(isComplete), size, user, message);

            // Copying to a local first avoids a race with unsubscribes between the null check and
            // the call.
            var fileTransferFileTransferEv = _fileTransferStateChangedStatic;
            if (fileTransferFileTransferEv != null)
            {
                // Sender is null because one native callback serves all instances; each instance
                // filters by repository.
                fileTransferFileTransferEv(null,
                                           new FileTransferEventArgs(fileRcvd, sourceRepository, sourcePath,sourceFile,
                                                                     sourceChecksum, targetRepository, targetPath,
                                                                     targetFile, targetChecksum, startTime, endTime,
                                                                     duration, state, isComplete, size, transferId,
                                                                     user, message));
            }
        };

        private static event EventHandler<FileTransferEventArgs> FileTransferStateChangedStatic
        {
            add { _fileTransferStateChangedStatic += value; }
            remove { _fileTransferStateChangedStatic -= value; }
        }

        private void OnFileTransferStateChangedStatic(object sender, FileTransferEventArgs args)
        {
            // Ignores transfers for other things, since every instance receives every native
            // event.
            if (args.SourceRepository != getBindingName() && args.TargetRepository != getBindingName())
            {
                return;
            }

            var fileTransferFileTransferEv = _fileTransferStateChangedInstance;
            if (fileTransferFileTransferEv != null)
            {
                fileTransferFileTransferEv(this, args);
            }
        }

        private event EventHandler<FileTransferEventArgs> _fileTransferStateChangedInstance;
        public event EventHandler<FileTransferEventArgs> FileTransferStateChanged
        {
            add { _fileTransferStateChangedInstance += value; }
            remove { _fileTransferStateChangedInstance -= value; }
        }

        #endregion

        #region Constructor/Destructor

        public FileTransferVirtualThing(string name, string description, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
            : base(name, description, client)
        {
            if(name == null)
            {
                throw new ArgumentException("name cannot be null.", "name");
            }

            if(client == null)
            {
                throw new ArgumentException("client cannot be null.", "client");
            }

            // Runs before directories are added because AddVirtualDirectory throws while the
            // manager is not enabled.
            InitializeFileTransferManager(client.getClientConfigurator().FileTransferInfo);

            if(virtualDirectories != null)
            {
                foreach(KeyValuePair<string, string> kvp in virtualDirectories)
                {
                    AddVirtualDirectory(kvp.Key, kvp.Value);
                }
            }

            // Subscribing to a static event keeps this instance reachable, so the finalizer cannot
            // run while subscribed.
            FileTransferStateChangedStatic += OnFileTransferStateChangedStatic;
            
            LOG.InfoFormat("Creating new {0}", ToString());

            initializeFromAnnotations();
        }

        public FileTransferVirtualThing(string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
            : this(name, description, client, virtualDirectories)
        {
            // The identifier is set only after the full base construction, including annotation
            // setup.
            setIdentifier(identifier);
        }

        ~FileTransferVirtualThing()
        {
            FileTransferStateChangedStatic -= OnFileTransferStateChangedStatic;

            if(_vDirs == null) return;
            foreach(string vdirName in new List<string>(_vDirs.Keys))
            {
                RemoveVirtualDirectory(vdirName);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the File Transfer Manager using the config settings provided. Can only initialize once.
        /// </summary>
        /// <param name="configInfo">File Transfer Configuration Info</param>
        public static void InitializeFileTransferManager(FileTransferInfo configInfo)
        {
            // A second call with different settings is ignored once the native manager is enabled.
            if (IsInitialized) return;

            // Null config falls back to default FileTransferInfo values.
            FileTransferInfo configSettings = configInfo ?? new FileTransferInfo();

            int retval = TwApiWrapper.twWFileManager_Create(configSettings.BlockSize, configSettings.MaxFileSize, configSettings.MD5BlockSize, configSettings.Timeout, configSettings.StagingDir, OnFileTransferStateChangedFromCoreApi);
            if (retval != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(retval, "Error initializing the FileManager.", LOG, "twWFileManager_Create returned {0}.", retval);
            }

            // Stored only after a successful Create, so ConfigureExistingFileTransferManager and
            // getStagingPath see only applied settings.
            _fileTransferConfigInfo = configSettings;
        }

        public static void ConfigureExistingFileTransferManager()
        {
            // Re-registers the same static callback, then reapplies the stored sizes and timeout
            // when any were saved.
            TwApiWrapper.twWFileManager_RegisterCallback(OnFileTransferStateChangedFromCoreApi);

            if (_fileTransferConfigInfo != null)
            {
                TwApiWrapper.twWFileManager_Configure(_fileTransferConfigInfo.BlockSize,
                                                   _fileTransferConfigInfo.MaxFileSize,
                                                   _fileTransferConfigInfo.MD5BlockSize,
                                                   _fileTransferConfigInfo.Timeout);
            }
        }

        public static void ShutdownFileTransferManager()
        {
            TwApiWrapper.twWFileManager_Delete();
        }
        /// <summary>
        /// Registers an absolute path with the File Transfer Manager using a key so that the file can be accessed by other devices.
        /// </summary>
        /// <param name="dirName">an arbitrary name for the virtual directory.</param>
        /// <param name="path">must be an absolute path.</param>
        public void AddVirtualDirectory(string dirName, string path)
        {
            AddVirtualDirectory(dirName, path, true);
        }

        /// <summary>
        /// addToVDirs is false when rebinding entries already in _vDirs, which would otherwise
        /// throw on the duplicate key.
        /// </summary>
        private void AddVirtualDirectory(string dirName, string path, bool addToVDirs)
        {
            if (!IsInitialized)
            {
                throw new ApplicationException("FileTransferManager has not been initialized.");
            }

            if(String.IsNullOrEmpty(dirName) || String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Argument cannot be null");
            }

            // A missing path only warns; registration still goes ahead.
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                LOG.WarnFormat("Invalid Path for virtual directory [{0}]. Path does not exist [{1}]", dirName, path);
            }

            // Names and paths are passed as NUL-terminated UTF-8 bytes converted from the UTF-16 string bytes.
            int retval = TwApiWrapper.twFileManager_AddVirtualDir(getBindingName(), Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(dirName + "\0")), Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(path + "\0")));
            if (retval != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(retval, "Error registering virtual directory with the FileManager.", LOG, "twFileManager_AddVirtualDir returned {0}. ThingName: {1} DirName: {2} Path: {3}", retval, getBindingName(), dirName, path);
            }

            if (addToVDirs)
            {
                lock (_vDirsLock)
                    _vDirs.Add(dirName, path);
            }
        }

        public void BindVirtualDirectories()
        {
            // Re-registers every stored directory with the native manager without changing _vDirs.
            foreach (var vDir in _vDirs)
            {
                AddVirtualDirectory(vDir.Key, vDir.Value, false);
            }
        }

        /// <summary>
        /// Removes a registered virtual directory from the File Transfer Manager.
        /// </summary>
        /// <param name="dirName">The name of the key that was previously registered.</param>
        public void RemoveVirtualDirectory(string dirName)
        {
            if(String.IsNullOrEmpty(dirName))
            {
                return;
            }

            // When the manager is not enabled, only the local entry is dropped.
            if (IsInitialized)
            {
                int retval = TwApiWrapper.twFileManager_RemoveVirtualDir(getBindingName(), dirName);
                if (retval != (int)TwApiStatus.TW_OK)
                {
                    throw new TwApiException(retval, "Error removing (unregistering) virtual directory from the FileManager.", LOG, "twFileManager_RemoveVirtualDir returned {0}. ThingName: {1} DirName: {2}", retval, getBindingName(), dirName);
                }
            }
            // Skipped if the native removal fails, because the exception leaves before this point.
            lock (_vDirsLock)
                _vDirs.Remove(dirName);
        }

        /// <summary>
        /// Transfers a file from the thing to a different virtual directory.
        /// </summary>
        /// <param name="sourcePath">The path of the source, relative to the directory keyed by sourceRepo.</param>
        /// <param name="sourceFile">The name of the source file relative to the absolute path.</param>
        /// <param name="targetRepo">The destination virtual directories key.</param>
        /// <param name="targetPath">The path of the destination file relative to the directory keyed by targetRepo.</param>
        /// <param name="targetFile">The name of the destination file relative to the absolute path. If null the destination file will be given the same name as the source.</param>
        /// <param name="timeout">Number of milliseconds before transfer expires, specify null to use the timeout specified in the FileTransferInfo class.</param>
        /// <param name="async">Specify true to transfer file asynchronously, or false to transfer synchronously.</param>
        /// <returns>The unique identifier for this transfer.</returns>
        public string SendFile(string sourcePath, string sourceFile, string targetRepo, string targetPath, string targetFile, uint timeout, bool async)
        {
            if (!IsInitialized)
            {
                throw new ApplicationException("FileTransferManager has not been initialized.");
            }
            string transferId = null;

            // The native call fills transferId through the ref argument; async is passed as byte 1
            // or 0.
            int retval = TwApiWrapper.twWFileManager_SendFile(getBindingName(), sourcePath, sourceFile, targetRepo, targetPath, targetFile, timeout, Convert.ToByte(async), ref transferId);
            if (retval != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(retval, "Error sending file to Platform.", LOG, "twWFileManager_SendFile returned {0}. ThingName: {1} SourcePath: {2} SourceFile: {3}", retval, getBindingName(), sourcePath, sourceFile);
            }
            return transferId;
        }

        public string GetFile(string sourceRepo, string sourcePath, string sourceFile, string targetPath, string targetFile, uint timeout, bool async)
        {
            if (!IsInitialized)
            {
                throw new ApplicationException("FileTransferManager has not been initialized.");
            }

            string transferId = null;

            // This thing is the target repository, so the file lands under its virtual
            // directories.
            int retval = TwApiWrapper.twWFileManager_GetFile(sourceRepo, sourcePath, sourceFile, getBindingName(), targetPath, targetFile, timeout, Convert.ToByte(async), ref transferId);
            if (retval != (int)TwApiStatus.TW_OK)
            {
                throw new TwApiException(retval, "Error getting file from Platform.", LOG, "twWFileManager_GetFile returned {0}. ThingName: {1} SourceRepository: {2} SourcePath: {3} SourceFile: {4}", retval, getBindingName(), sourceRepo, sourcePath, sourceFile);
            }
            return transferId;
        }

        /// <summary>
        /// Checks the timeout interval against the lastModified of all non-complete transfers.
        /// Sets stalled transfers to incomplete, sends event.
        /// </summary>
        public void CheckStalledTransfers()
        {
            if (!IsInitialized)
            {
                throw new ApplicationException("FileTransferManager has not been initialized.");
            }
            TwApiWrapper.twFileManager_CheckStalledTransfers();
        }

        /// <summary>
        /// Returns a list of repo names and paths that are currently registered with the File Transfer Manager. 
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> ListVirtualDirs()
        {
            // Returns a snapshot copy; later adds or removes do not change the returned list.
            return _vDirs.ToList();
        }

        /// <summary>
        /// Returns the absolute path to a given virtual path. Empty string for Invalid paths.
        /// </summary>
        /// <example>
        /// AddVirtualDirectory("key", "c:\foo");
        /// getVirtualPath("key/foo") → "c:\foo\foo";
        /// getVirtualPath("") → "";
        /// getVirtualPath(null) → "";
        /// getVirtualPath("foo/foo") → "";
        /// </example>
        /// <param name="path">The virtual path: "key/subpath/file"</param>
        /// <returns>path translated to a absolute path</returns>
        public string getVirtualPath(string path)
        {
            var absolutePath = "";
            if (string.IsNullOrEmpty(path))
            {
                return absolutePath;
            }
            // Empty segments are dropped, so "key//a/" resolves like "key/a".
            var subdirs = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (subdirs.Length > 0)
            {
                string virtPath = subdirs[0];
                
                // was the first token a virtual path key?
                if (_vDirs.ContainsKey(virtPath))
                {
                    var extensionPath = "";
                    string absPath = _vDirs[virtPath];

                    if (subdirs.Length > 1)
                    {
                        for (int index = 1; index < subdirs.Length; index++)
                        {
                            // Example: "key/a/b" with key mapped to c:\foo gives c:\foo\a\b.
                            extensionPath = Path.Combine(extensionPath, subdirs[index]);
                        }
                        absPath = Path.Combine(absPath, extensionPath);
                    }
                    absolutePath = absPath;
                }
            }
            return absolutePath;
        }

        /// <summary>
        /// Returns the staging path for the file transfer manager.
        /// </summary>
        /// <returns>The staging path.</returns>
        public string getStagingPath()
        {
            if(_fileTransferConfigInfo != null)
            {
                return _fileTransferConfigInfo.StagingDir;
            }

            return null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Helpers return the default when the name is absent; an existing value of another type
        /// throws InvalidCastException, except getIntegerParam.
        /// </summary>
        protected String getStringParam(ValueCollection parameters, String name, String defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                result = (String)parameters.getValue(name);
            }

            return result;
        }

        protected int getIntegerParam(ValueCollection parameters, String name, int defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                var value = parameters.getValue(name);

                try
                {
                    // Any failed conversion, such as a non-numeric string or overflow, silently
                    // keeps the default.
                    result = (int)Convert.ChangeType(value, typeof(int));
                }
                catch(Exception)
                {
                    //nothing to do
                }
            }
            return result;
        }

        protected Double getDoubleParam(ValueCollection parameters, String name, Double defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                result = (Double)parameters.getValue(name);
            }

            return result;
        }

        protected Byte[] getBlobParam(ValueCollection parameters, String name, Byte[] defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                result = (Byte[])parameters.getValue(name);
            }

            return result;
        }

        protected bool getBooleanParam(ValueCollection parameters, String name, Boolean defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                result = (Boolean)parameters.getValue(name);
            }

            return result;
        }

        protected InfoTable getInfoTableParam(ValueCollection parameters, String name, InfoTable defaultValue)
        {
            var result = defaultValue;
            if (parameters.ContainsKey(name))
            {
                result = (InfoTable)parameters.getValue(name);
            }

            return result;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Validates the provided path and throws an InvalidRequestException.
        /// </summary>
        /// <param name="path">the path to validate</param>
        protected void validatePath(string path)
        {
            //validate that the path is not null and take care of some obvious security holes
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidRequestException("No Path Was Specified", RESTAPIConstants.StatusCode.STATUS_NOT_ACCEPTABLE);
            }
            // Rejects any "..", even inside a file name such as "a..b".
            if (path.IndexOf("..") >= 0)
            {
                throw new InvalidRequestException("No Relative Paths Are permitted", RESTAPIConstants.StatusCode.STATUS_NOT_ACCEPTABLE);
            }
        }
        
        /// <summary>
        /// Validates the provided path and throws an InvalidRequestException if the file is not found.
        /// </summary>
        /// <param name="path">the path to validate</param>
        protected void checkFileExists(string path)
        {
            //make sure the file or file location exists
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                throw new InvalidRequestException("File Does Not Exist", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
            }
        }
        #endregion

        public override string ToString()
        {
            var outStr = new ObjectToString(this);
            outStr.append("name", getName());

            foreach (var dir in _vDirs)
            {
                outStr.append(dir.Key, dir.Value);
            }

            // Null when the manager was never created through InitializeFileTransferManager in
            // this process.
            outStr.append("stagingPath", getStagingPath());

            return outStr.ToString();
        }

    }
}
