/*
 * Exposes analysis pipelines and operations to Python scripting by wrapping internal objects in
 * thin classes whose private fields stay hidden from scripts. AnalysisScriptingPlugin hands the
 * scripting host the extension and scripting types. PyDocumentExtension's static functions take a
 * Document as their first argument, reach its pipelines through DocumentPipelines and the
 * document's experiment adapter, and return PyPipeline wrappers. PyOperation and
 * PyOperationDescriptor wrap an OperationAdapter and an OperationDescriptor. PyOperationRegistry
 * turns integer category constants into OperationCategory filters over the shared extension
 * registry. PipelineRunnerProxy lets a caller block on an AsyncPipelineRunner until it reports
 * completion.
 */
using System;
using calnera.analysis.core;
using TeltaTec.Scripting;
using System.Collections.Generic;
using calnera.analysisui.documents;
using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysis.core.common;
using System.IO;
using calnera.analysisui;
using System.Linq;
using calnera.analysis;

namespace calnera.browser.analysis.scripting
{
    /// <summary>
    /// Plugin entry point that reports the scripting types of this module to the host; it keeps no
    /// state of its own.
    /// </summary>
    public class AnalysisScriptingPlugin : runtime.IPlugin, IScriptingPlugin
    {
        /// <summary>
        /// These two classes add functions to existing script-side types: PyDocumentExtension
        /// declares itself as calnera_core.Document.
        /// </summary>
        public System.Type[] GetScriptingExtensions()
        {
            return new System.Type[] { typeof(PyDocumentExtension), typeof(PyViewerExtension) };
        }

        /// <summary>
        /// Every type listed here becomes visible to scripts; a new wrapper class must be added to
        /// this array to be reachable.
        /// </summary>
        public System.Type[] GetScriptingTypes()
        {
            return new System.Type[] { typeof(AssemblyDescriptorForScripting),
                                       typeof(PyModule_calnera_analysis),
                                       typeof(PyOperation), typeof(PyOperationDescriptor), typeof(PyOperationRegistry),
                                       typeof(PyPipeline), typeof(PyPackageFunctions) };
        }

        /// <summary>
        /// The extensionPointId is ignored: the plugin itself is returned for every extension
        /// point.
        /// </summary>
        public object getExtensionObject(String extensionPointId)
        {
            // all Python operations are hidden in this module implementation
            return this;
        }
    }

    /// <summary>
    /// Assembly-level scripting settings: no embedded Python files, no type-to-dataclass mappings
    /// and no known abstract types, each signalled by null.
    /// </summary>
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    class AssemblyDescriptorForScripting : IScriptingAssemblyDescriptor
    {
        public string LocationOfEmbeddedPyFiles
        {
            get { return null; }
        }

        public MappedDotNetTypeToPythonDataClass[] Mappings
        {
            get { return null; }
        }

        public ScriptingTypeWhiteListEntry[] ObjectWhiteList
        {
            get
            {
                // The two entries name the only PyOperation methods whose parameter or return
                // value is a plain object, the values documented as "any"; they are matched by
                // full type name plus method name.
                return new ScriptingTypeWhiteListEntry[]
                {new ScriptingTypeWhiteListEntry(typeof(PyOperation).FullName,"set_property_value"), new ScriptingTypeWhiteListEntry(typeof(PyOperation).FullName,"get_property_value")};
            }
        }

        public Type[] KnownAbstractTypes
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Turns the event-based AsyncPipelineRunner into a blocking call; a new proxy with its own
    /// wait handle is created for each run.
    /// </summary>
    internal class PipelineRunnerProxy
    {
        // Attribute
        private System.Threading.ManualResetEvent waitHandle;

        // Constructor
        private PipelineRunnerProxy()
        {
            // Starts unsignalled, so WaitOne in RunAndWait blocks until pipelineCompleted sets it;
            // being manual-reset, it stays set once signalled.
            waitHandle = new System.Threading.ManualResetEvent(false);
        }

        // Methods
        public static void RunAndWait(analysisui.jobs.AsyncPipelineRunner runner, bool runSingleStep, System.Threading.CancellationToken token)
        {
            // A token that is already cancelled returns at once, before subscribing or starting,
            // so nothing is waited on.
            if (token.IsCancellationRequested) { return; }

            PipelineRunnerProxy proxy = new PipelineRunnerProxy();
            // Subscribing before the run starts ensures a run that finishes quickly still signals
            // the handle before WaitOne.
            runner.RunAsyncCompleted += proxy.pipelineCompleted;
            // From here on, cancelling the token calls CancelAsync on the runner.
            token.Register(runner.CancelAsync);

            // Single-step mode runs only the next step of the pipeline; otherwise all steps are
            // requested with RunAll.
            if (runSingleStep)
            {
                runner.RunNextAsync();
            }
            else
            {
                runner.RunAsync(analysisui.jobs.AsyncPipelineRunner.RunAll);
            }

            // A cancellation requested while the run was being started also triggers a cancel
            // request on the runner.
            if (token.IsCancellationRequested)
            {
                runner.CancelAsync();
            }

            // No timeout is given, so the call returns only once the runner raises
            // RunAsyncCompleted.
            proxy.waitHandle.WaitOne();
        }

        // Event Methods
        private void pipelineCompleted(object Sender, analysisui.jobs.RunAsyncEventArgs args)
        {
            // Releases the thread blocked in RunAndWait; the event arguments are not inspected, so
            // success and cancellation look the same to the caller.
            waitHandle.Set();
        }
    }

    /// <summary>
    /// Document extension for scripting document objects (see calnera.Document)
    /// </summary>
    [ScriptingType("calnera_core.Document")]
    public class PyDocumentExtension
    {
        /// <summary>
        /// Kept only for existing scripts; it behaves exactly like create_pipeline.
        /// </summary>
        [ScriptingDoc(@"Creates and activates a new pipeline for this document. The new pipeline gets created, added to the document, activated for the document, and is then returned.

:param name: Name of the pipeline to add
:return: The newly created, activated, empty pipeline")]
        [ScriptingDeprecated("This function is deprecated and will be removed. Use create_pipeline instead!")]
        public static PyPipeline add_pipeline(Document doc, string name)
        {
            return create_pipeline(doc, name);
        }

        [ScriptingDoc(@"Creates and activates a new pipeline for this document. The new pipeline gets created, added to the document, activated for the document, and is then returned.

:param name: Name of the pipeline to add
:return: The newly created, activated, empty pipeline")]
        public static PyPipeline create_pipeline(Document doc, string name)
        {
            // A null result from AddNewPipeline becomes an exception so scripts never get a
            // wrapper around nothing.
            var pipeline = DocumentPipelines.GetInstance(doc).AddNewPipeline(name);
            if (pipeline == null) { throw new Exception("Error while adding a new pipeline."); }

            IExperimentAdapter adapter = PipelineService.GetExperimentAdapter(doc);
            // Without an experiment adapter the pipeline is still added to the document but not
            // opened; with one, Wait blocks until opening has finished before returning.
            if (adapter != null) { adapter.OpenPipelineAsync(pipeline, true).Wait(); }

            return new PyPipeline(pipeline, doc);
        }

        [ScriptingDoc(@"Retrieves the active pipeline of this document. If no pipeline is active in the document, the method returns None.

:return: The active pipeline or None")]
        public static PyPipeline get_active_pipeline(Document doc)
        {
            IExperimentAdapter adapter = PipelineService.GetExperimentAdapter(doc);
            // Covers both a document with no adapter and an adapter with no open experiment;
            // either way the script receives None.
            if (adapter?.Experiment == null) { return null; }

            // The active pipeline is taken from the adapter's experiment, not from
            // DocumentPipelines.ActivePipeline as delete_pipeline uses.
            return new PyPipeline(adapter.Experiment.PipelineDescriptor, doc);
        }

        [ScriptingDoc(@"Deletes a pipeline from the document.

:param pipeline: The pipeline to be deleted. It must not be the active pipeline of the document")]
        public static void delete_pipeline(Document doc, PyPipeline pipeline)
        {
            PipelineDescriptor internalPipeline = pipeline.PipelineDescriptor;
            // Checks run in this order: wrapper validity, then the active-pipeline rule, then the
            // delete itself, each failing with its own message.
            if (internalPipeline == null) { throw new Exception("Passed parameter is not a valid pipeline object"); }
            if (DocumentPipelines.GetInstance(doc).ActivePipeline == internalPipeline) { throw new Exception("Active pipeline cannot be deleted. Please switch to another pipeline first."); }
            if (!DocumentPipelines.GetInstance(doc).DeletePipeline(internalPipeline)) { throw new Exception("Error while deleting pipeline"); }
            // Aggregation results are removed only after the pipeline itself was deleted
            // successfully.
            PipelineActions.DeleteAggregationResults(internalPipeline, doc);
        }

        [ScriptingDoc(@"Retrieves a pipeline by its name. A document can contain more than one pipeline with the same name. In this case the first pipeline found is returned. If no pipeline with the specified name is found, the method returns None.

:param name: Name of the pipeline to retrieve
:return: The pipeline with the requested name or None")]
        public static PyPipeline get_pipeline(Document doc, string name)
        {
            // Linear scan in document order; string equality is ordinal and case-sensitive, so
            // "Seg" does not match "seg", and the first of several equal names wins.
            foreach (var pipeline in DocumentPipelines.GetDocumentPipelines(doc))
            {
                if (pipeline.Name == name) { return new PyPipeline(pipeline, doc); }
            }
            return null;
        }

        [ScriptingDoc(@"Retrieves a pipeline by its ID. The pipeline's ID is unique for a document. If no pipeline for the given ID is found, the method returns None.

:param id: The ID of the pipeline to retrieve
:return: The requested pipeline or None")]
        public static PyPipeline get_pipeline_by_id(Document doc, string id)
        {
            long idVal;
            // The ID arrives as a string and is parsed as a long; "42" matches PipelineId 42,
            // while "abc" or an out-of-range value returns None instead of raising.
            if (!long.TryParse(id, out idVal)) { return null; }
            foreach (var pipeline in DocumentPipelines.GetDocumentPipelines(doc))
            {
                if (pipeline.PipelineId == idVal) { return new PyPipeline(pipeline, doc); }
            }
            return null;
        }

        [ScriptingDoc(@"Returns the number of pipelines in this document. A document can contain any number of pipelines.

:return: Number of pipelines in this document")]
        public static int get_pipeline_count(Document doc)
        {
            // Counts every pipeline in the document, active or not.
            return DocumentPipelines.GetDocumentPipelines(doc).Count;
        }

        [ScriptingDoc(@"Returns the pipelines in this document. The list contains the active pipeline as well as inactive pipelines.

:return: List of all pipelines in this document")]
        public static PyPipeline[] get_pipelines(Document doc)
        {
            IEnumerable<PipelineDescriptor> pipelines = DocumentPipelines.GetDocumentPipelines(doc);
            List<PyPipeline> pipelineList = new List<PyPipeline>();
            // A fresh PyPipeline wrapper is built for each pipeline on every call.
            foreach (var pipeline in pipelines) { pipelineList.Add(new PyPipeline(pipeline, doc)); }
            return pipelineList.ToArray();
        }

        [ScriptingDoc(@"Imports a pipeline from a file and activates it for this document. See set_active_pipeline() for notes about active and non active pipelines.

:param filename: A path and filename of the pipeline to import. You can use either '/' or '\\' as the path separator.
:param target_folder: A path to a valid directory to extract a .zpipeline prior to import. Required only in case of importing a .zpipeline.
:param overwrite: A boolean value deciding to either overwrite files if a subfolder with the same name as .zpipeline already exists in the target_folder. Required only in case of importing a .zpipeline. By default it's true.
:return: The newly imported pipeline")]
        public static PyPipeline import_pipeline(Document doc,
            string filename, string target_folder = null, bool overwrite = true)
        {
            // A missing file is rejected before any format check or import is attempted.
            if (!File.Exists(filename)) { throw new Exception("Could not import pipeline = file doesn't exist."); }

            // Only a valid zipped pipeline needs an existing target folder for extraction; plain
            // pipeline files skip this check and may pass a null folder.
            if (PipelineZip.IsValid(filename, calnera.Browser.ErrorHandler))
            {
                if (string.IsNullOrEmpty(target_folder) || !Directory.Exists(target_folder)) { throw new Exception("A .zpipeline contains additional files and must be unpacked prior to import. Provide a valid target folder."); }
            }

            // target_folder and overwrite are passed on for every file type; a null result from
            // AddFromFile becomes an exception.
            PipelineDescriptor pipeline = PipelineActions.AddFromFile(filename, doc, target_folder, overwrite, null);
            if (pipeline == null) { throw new Exception("Error while importing pipeline."); }
            return new PyPipeline(pipeline, doc);
        }

        [ScriptingDoc(@"Activates the given pipeline for this document. Any other pipeline will, as a result, become inactive.

:param new_pipeline: The pipeline to set as active.")]
        public static void set_active_pipeline(Document doc, PyPipeline new_pipeline)
        {
            IExperimentAdapter adapter = PipelineService.GetExperimentAdapter(doc);
            // Unlike create_pipeline, which skips activation without an adapter, this function
            // raises an error when no adapter exists.
            if (adapter == null) { throw new Exception("No analysis ui available for this document."); }
            // Wait makes the call synchronous, so the pipeline is open when the script continues.
            adapter.OpenPipelineAsync(new_pipeline.PipelineDescriptor, true).Wait();
        }
    }

    /// <summary>
    /// Scripting interface for operations of an analysis pipeline
    /// </summary>
    [ScriptingType("calnera_analysis.Operation")]
    [ScriptingDoc(@"Represents an operation in an analysis pipeline.
It provides access to an operation descriptor, id, name, and properties.")]
    public class PyOperation
    {
        /// <summary>
        /// Wrapped adapter; every getter and setter below reads or writes through it.
        /// </summary>
        private OperationAdapter operation;  // opaque! Hidden in case of Python scripting
        /// <summary>
        /// Built once in the constructor, so repeated get_descriptor calls return the same wrapper
        /// instance.
        /// </summary>
        private PyOperationDescriptor descriptor;

        /// <summary>
        /// ScriptingIgnore on the getter keeps the internal adapter available to other .NET code
        /// but out of the Python API.
        /// </summary>
        public OperationAdapter Operation {
            [ScriptingIgnore]
            get { return operation; }
        }

        [ScriptingIgnore]
        public PyOperation(OperationAdapter operation)
        {
            this.operation = operation;
            // Dereferences the adapter at once, so a wrapper can only be built from a non-null
            // adapter.
            this.descriptor = new PyOperationDescriptor(operation.OperationDescriptor);
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var op = obj as PyOperation;
            // Equality is by reference on the wrapped adapter, so two wrappers created for the
            // same operation compare equal.
            return op != null && operation == op.operation;
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            // Uses the identity hash so the hash matches the reference equality above even if
            // OperationAdapter overrides GetHashCode.
            return operation != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(operation) : 0;
        }

        [ScriptingDoc(@"Returns the operation's descriptor.

:return: The descriptor of this operation.")]
        public PyOperationDescriptor get_descriptor()
        {
            return this.descriptor;
        }

        [ScriptingDoc(@"Returns the operation's identifier.

:return: Operation ID, identifying this operation in its pipeline.")]
        public string get_id()
        {
            return operation.Identifier;
        }

        [ScriptingDoc(@"Returns the operation's name.

:return: Name of the operation in its pipeline.")]
        public string get_name()
        {
            return operation.Name;
        }

        [ScriptingDoc(@"Sets the operation's name.

:param name: New name for this operation in its pipeline.")]
        public void set_name(string name)
        {
            // Empty or whitespace-only names such as "  " are ignored silently, leaving the
            // current name unchanged.
            if (string.IsNullOrWhiteSpace(name)) { return; }
            operation.Name = name;
        }

        [ScriptingDoc(@"Returns the names of all properties of this operation.

:return: List of property names for this operation. Returns None if the properties cannot be changed via scripting.")]
        public String[] get_property_names()
        {
            // Returns None rather than an empty list when the operation offers no scripting
            // support.
            if (operation?.ScriptingSupport == null) { return null; }
            var result = new List<String>();
            // The support object fills the supplied list with the property names of the underlying
            // operation.
            operation.ScriptingSupport.EnumerateProperties(operation.Operation, result);
            return result.ToArray();
        }

        [ScriptingDoc(@"Returns the value of an operation's property.

:param property_name: Name of property to query.
:return: any;Value of the property. Can be None if the property does not exist or cannot be read. The type of the value depends on the property that is queried. It can be a string, int, float or a list of these.")]
        public object get_property_value(string property_name)
        {
            // Like get_property_names, this returns None when ScriptingSupport is absent.
            if (operation.ScriptingSupport == null || !operation.ScriptingSupport.CanReadProperty(operation.Operation,property_name))
                return null;
            // The raw value is read only after CanReadProperty has confirmed the property exists
            // and is readable.
            object prpValue = operation.ScriptingSupport.GetPropertyValue(operation.Operation, property_name);
            // Converts the .NET value into its Python-side representation before returning it.
            return TypeConverter.ConvertToPython(prpValue);
        }


        [ScriptingDoc(@"Sets a value of an operation's property. A call to this is ignored when the operation is currently executed or if the property does not exist or cannot be written.

:param property_name: Name of the property to change.
:param property_value: any; New property value. The type of the value depends on the property to be set. It can be a string, int, float or a list of these.")]
        public void set_property_value(string property_name, object property_value)
        {
            // Each refusal is silent: a running operation, no scripting support, or a property
            // that cannot be written all leave the operation unchanged.
            if (operation.IsExecuted || operation.ScriptingSupport == null || !operation.ScriptingSupport.CanWritePropeprty(operation.Operation, property_name))
                return;
            
            // The declared property type drives the conversion, so a Python value is coerced to
            // what the property expects before it is set.
            var propType = operation.ScriptingSupport.GetPropertyType(operation.Operation,property_name);
            property_value = TypeConverter.ConvertFromPython(propType, property_value);
            operation.ScriptingSupport.SetPropertyValue(operation.Operation, property_name, property_value);
        }
    }

    /// <summary>
    /// Scripting interface for operation descriptors of an analysis pipeline
    /// </summary>
    [ScriptingType("calnera_analysis.OperationDescriptor")]
    [ScriptingDoc(@"Represents an operation descriptor which holds information such as an operation's id, name, and the category it belongs to.")]
    public class PyOperationDescriptor
    {
        /// <summary>
        /// Wrapped registry descriptor; all members read from it, and none change it.
        /// </summary>
        private OperationDescriptor descriptor;  // opaque! Hidden in case of Python scripting

        /// <summary>
        /// Hidden from scripts by ScriptingIgnore on the getter, like PyOperation.Operation.
        /// </summary>
        public OperationDescriptor Descriptor {
            [ScriptingIgnore]
            get { return descriptor; }
        }

        [ScriptingIgnore]
        public PyOperationDescriptor(OperationDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var desc = obj as PyOperationDescriptor;
            // Delegates to the descriptor's own Equals, so separate wrappers built by the registry
            // for the same descriptor compare equal.
            return desc != null && desc.descriptor.Equals(descriptor);
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            // Hash follows the wrapped descriptor to stay consistent with Equals; a null
            // descriptor hashes to 0.
            return descriptor?.GetHashCode() ?? 0;
        }

        [ScriptingDoc(@"Returns the operation category for this operation descriptor.

:return: The category identifier of the underlying descriptor. It's one of the calnera_analysis.OperationRegistry.OPERATIONCATEGORY_? constants.")]
        public int get_category()
        {
            // -1 for a missing descriptor or category is the same value as OPERATIONCATEGORY_ALL.
            if (descriptor?.Category == null) { return -1; }
            // The category's zero-based OrderedIndex is shifted by one, so index 0 yields 1 and
            // index 4 yields 5.
            return descriptor.Category.OrderedIndex + 1;    // @see enum OperationCategory
        }

        [ScriptingDoc(@"Returns the ID for this operation descriptor.

:return: Identifier string for the descriptor. It identifies the underlying actual descriptor in the internal registry.")]
        public string get_id()
        {
            return descriptor.Identifier;
        }

        [ScriptingDoc(@"Returns the name of this operation descriptor.

:return: Name of the underlying descriptor. Note that this cannot be changed.")]
        public string get_name()
        {
            // Deprecated operations get a suffix, so a descriptor named "Threshold" reports
            // "Threshold (Deprecated)".
            if (descriptor.IsDeprecatedOperation) { return descriptor.Name + " (Deprecated)"; }
            return descriptor.Name;
        }
    }

    /// <summary>
    /// Scripting interface for the operation registry
    /// </summary>
    [ScriptingType("calnera_analysis.OperationRegistry")]
    [ScriptingDoc(@"This class gives access to the operation descriptors which are registered in the application.

To get started, create a new instance and use it to query for descriptors.")]
    public class PyOperationRegistry
    {
        [ScriptingDoc(@"Category for all operations")]
        public const int OPERATIONCATEGORY_ALL = -1;
        [ScriptingDoc(@"Category for 'selection' operations")]
        public const int OPERATIONCATEGORY_SELECTION = 1;
        [ScriptingDoc(@"Category for 'image processing' operations")]
        public const int OPERATIONCATEGORY_VOXEL = 2;
        [ScriptingDoc(@"Category for 'voxel result' operations")]
        public const int OPERATIONCATEGORY_VOXELRESULT = 3;
        [ScriptingDoc(@"Category for 'create objects' operations")]
        public const int OPERATIONCATEGORY_CREATEOBJECTS = 4;
        /// <summary>
        /// Shares the value 4 with OPERATIONCATEGORY_CREATEOBJECTS, so both select the same filter
        /// and cannot be told apart.
        /// </summary>
        [ScriptingDoc(@"Category for 'segmentation' operations. Using this value points to 'Create objects' category and only exists for backward compatibility")]
        public const int OPERATIONCATEGORY_SEGMENTATION = 4;   // Category = CreateObjects
        [ScriptingDoc(@"Category for 'use objects' operations")]
        public const int OPERATIONCATEGORY_OBJECT = 5;
        /// <summary>
        /// Shares the value 5 with OPERATIONCATEGORY_OBJECT.
        /// </summary>
        [ScriptingDoc(@"Category for 'use segment' operations. Using this value points to 'Use objects' category and only exists for backward compatibility")]
        public const int OPERATIONCATEGORY_VOLUME = 5;         // Category = UseObject
        /// <summary>
        /// Has its own value 6, yet InternalGetUserOperations maps it to the same ObjectOperations
        /// filter as 5.
        /// </summary>
        [ScriptingDoc(@"Category for 'use tracks & groups' operations. Using this value points to 'Use objects' category and only exists for backward compatibility")]
        public const int OPERATIONCATEGORY_TRACK = 6;          // Category = UseObject
        /// <summary>
        /// Store is 8 and export 7, so these constants are not in the order they are declared.
        /// </summary>
        [ScriptingDoc(@"Category for 'store' operations")]
        public const int OPERATIONCATEGORY_STORE = 8;
        [ScriptingDoc(@"Category for 'export' operations")]
        public const int OPERATIONCATEGORY_EXPORT = 7;
        /// <summary>
        /// No switch case handles 9, so querying with it returns an empty list.
        /// </summary>
        [ScriptingDoc("Not used - undefined category of operations")]
        public const int OPERATIONCATEGORY_UNDEFINED = 9;

        [ScriptingDoc(@"Creates a new instance.
Note that all calnera_analysis.OperationRegistry instances will access the same internal registry data, will behave the same and don't hold or store data on their own.")]
        public PyOperationRegistry()
        {
        }

        [ScriptingDoc(@"Queries the registry of operation descriptors and returns the IDs of all found descriptors that match the specified category. Using the category calnera_analysis.OperationRegistry.OPERATIONCATEGORY_ALL will return the IDs of all descriptors.

:param operation_category: Optional category to filter the operation descriptors for. Use one of the calnera_analysis.OperationRegistry.OPERATIONCATEGORY_? constants. Default is OPERATIONCATEGORY_ALL
:return: List of operation descriptor IDs that match the filter criterion.")]
        public string[] get_operation_ids (int operation_category = OPERATIONCATEGORY_ALL)
        {
            // Same filter as get_operations, but only the identifiers are returned.
            return InternalGetUserOperations(operation_category).Select(op => op.Identifier).ToArray();
        }

        [ScriptingDoc(@"Queries the registry of operation descriptors and returns all found descriptors that match the specified category. Using the category calnera_analysis.OperationRegistry.OPERATIONCATEGORY_ALL will return all descriptors.

:param operation_category: Optional category to filter the operation descriptors for. Use one of the calnera_analysis.OperationRegistry.OPERATIONCATEGORY_? constants. Default is OPERATIONCATEGORY_ALL
:return: List of operation descriptors that match the filter criterion. Note that new operation descriptor objects are created and returned here for each call. All operation descriptors for the same ID will behave the same though.")]
        public PyOperationDescriptor[] get_operations(int operation_category = OPERATIONCATEGORY_ALL)
        {
            // A new wrapper is created per descriptor on every call; equality goes through the
            // wrapped descriptor, not the wrapper.
            return InternalGetUserOperations(operation_category).Select(op => new PyOperationDescriptor(op)).ToArray();
        }

        [ScriptingDoc(@"Return the operation descriptor object for an operation descriptor ID. An error is thrown if no descriptor is registered for the ID.

:param operation_id: Valid operation descriptor ID
:return: Operation descriptor object for the ID. Note that a new operation descriptor (scripting) object is created and returned here for each call. All operation descriptors for the same ID will behave the same though.")]
        public PyOperationDescriptor get_operation_descriptor(string operation_id)
        {
            // Looks up the ID directly in the registry, without the IsUserOperation filter the
            // list queries apply.
            return new PyOperationDescriptor(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operation_id));
        }

        private IEnumerable<OperationDescriptor> InternalGetUserOperations(int categoryId)
        {
            // Null means no category filter; it stays null only for OPERATIONCATEGORY_ALL.
            OperationCategory category = null;
            switch (categoryId)
            {
                case OPERATIONCATEGORY_ALL:
                    category = null; // no filter!
                    break;
                case OPERATIONCATEGORY_SELECTION:
                    category = OperationCategory.Selection;
                    break;
                case OPERATIONCATEGORY_VOXEL:
                    category = OperationCategory.VoxelOperations;
                    break;
                case OPERATIONCATEGORY_VOXELRESULT:
                    category = OperationCategory.VoxelResult;
                    break;
                case OPERATIONCATEGORY_CREATEOBJECTS:
                    category = OperationCategory.CreateObjectsOperations;
                    break;
                case OPERATIONCATEGORY_OBJECT:
                // Both 5 and 6 land here; 4 needs a single label because duplicate constant values
                // cannot appear as separate case labels.
                case OPERATIONCATEGORY_TRACK:
                    category = OperationCategory.ObjectOperations;
                    break;
                case OPERATIONCATEGORY_EXPORT:
                    category = OperationCategory.ExportOperations;
                    break;
                case OPERATIONCATEGORY_STORE:
                    category = OperationCategory.StoreOperations;
                    break;
                default:
                    // Unknown values such as 0 or 9 yield an empty sequence instead of an error.
                    return Enumerable.Empty<OperationDescriptor>();
            }

            AnalysisExtensionRegistry extensions = AnalysisCore.AnalysisExtensionRegistry;
            // With no category the full operation list is used; otherwise the registry filters by
            // category.
            IEnumerable<OperationDescriptor> ops = category != null ? extensions.GetOperations(category) : extensions.Operations;
            // Only operations flagged as user operations are offered to scripts, in all
            // categories.
            return ops.Where(op => op.IsUserOperation);
        }
    }

    /// <summary>
    ///  Provides access to various scripting functions in the "calnera_analysis" package.
    /// </summary>
    [ScriptingModule("calnera_analysis")]
    public static class PyPackageFunctions
    {
        /// <summary>
        /// Deprecated wrapper that only forwards to PyViewerExtension.open_analysis.
        /// </summary>
        [ScriptingDoc(@"Opens the analysis panel in the specified viewer.

:param viewer: The viewer for which to open the analysis panel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera.Viewer.open_analysis() instead.")]
        public static void open_analysisui(calnera.browser.scripting.PyViewer viewer)
        { PyViewerExtension.open_analysis(viewer); }

        /// <summary>
        /// Deprecated wrapper that only forwards to PyViewerExtension.close_analysis.
        /// </summary>
        [ScriptingDoc(@"Closes the analysis panel in the specified viewer.

:param viewer: The viewer for which to close the analysis panel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera.Viewer.close_analysis() instead.")]
        public static void close_analysisui(calnera.browser.scripting.PyViewer viewer)
        { PyViewerExtension.close_analysis(viewer); }

        [TeltaTec.Scripting.ScriptingDoc(@"Retrieves the analysis module's operation registry object.

:return: An operation registry object")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use the calnera_analysis.OperationRegistry constructor instead.")]
        public static PyOperationRegistry get_operation_registry()
        { return new PyOperationRegistry();  }
    }
}
