/*
 * Copies the objects that arrive on the single "Objects" input port into a target object store,
 * renaming objects and tags through a StoreObjectTransform and giving each copy a time-based store
 * tag. CreateOutputStorages fixes the execution time and store tag before Run. Run picks either
 * the input document's own store or an SQLite file as the target, opens command sets on source and
 * target, and hands them to RunCore. RunCore resolves the input tag names, copies objects, stored
 * features and persistent features, optionally meshes segments, adds style rules and tag data, and
 * returns the document's store command unless KeepOnUndo is set. All user settings live in one
 * StoreObjectSettings value that is saved and loaded as JSON.
 */
#pragma warning disable 1591
namespace calnera.analysisoperations.store {
    using System;
    using Newtonsoft.Json;
    using calnera.analysis;
    using calnera.analysis.core;
    using System.Collections.Generic;
    // using calnera.Common.Base; (no such namespace; nothing of it is used)
    using System.Linq;
    // using calnera.analysis.utilities; (no such namespace; nothing of it is used)
    using System.Xml;
    using calnera.ImageAbstraction;
    using calnera.analysis.preferences;
    using calnera.analysis.design;
    using calnera.objectstore;
    using calnera.objectstore.features;
    using calnera.analysisoperations.util;
    
    
    [OperationAttribute("calnera.analysis.store.StoreObjects", Name= "Store Objects", IsRequired= true, AllowMultiple= false, IsUserOperation = false, CategoryId = "operation.category.store", HelpId=1031)]
    public class StoreObjectOperation : Operation, IObjectStoreOperation {
        /// <summary>
        /// Every property setter writes straight into the fields of this struct, and
        /// LoadJsonSettings replaces it as a whole.
        /// </summary>
        private StoreObjectSettings m_settings;

        /// <summary>
        /// Set in CreateOutputStorages and passed to the transform as CurrentTime, so the $d and $D
        /// placeholders and the store tag refer to the same moment.
        /// </summary>
        private DateTime m_lastExecutionTime;

        /// <summary>
        /// Read once at construction and may be null; meshing is skipped when it is null.
        /// </summary>
        private readonly calnera.analysis.IAnalysisMeshing m_meshing = AnalysisCore.Meshing;

        /// <summary>
        /// Built with the sortable "s" format, which has whole seconds, so two runs within the same
        /// second produce the same store tag.
        /// </summary>
        private string m_storeTag;

        public StoreObjectOperation(OperationDescriptor descriptor) : 
                base(descriptor) {
            // Patterns start as "$n" and the boolean options come from the user's analysis
            // preferences.
            this.m_settings = StoreObjectSettings.CreateDefault();
            InputPort port = base.CreateInputPort("Objects", StorageType.Object);
            // The port may stay unconnected; in that case StoresObjects is false and Run finishes
            // at once with Ok.
            port.MustBeConnected = false;
        }
        
        public bool StoresObjects {
            get {
                // True only when the primary port carries at least one object tag; a null tag
                // array counts as nothing to store.
                return (GetPrimaryInputPort().ObjectTags != null) && GetPrimaryInputPort().ObjectTags.Any();
            }
        }

        public string GetStoreTag() {
            return m_storeTag;
        }

        [calnera.analysis.design.ScriptableAttribute()]
        public calnera.analysis.core.InputId[] Inputs {
            get {
                return GetPrimaryInputPort().ObjectTags;
            }
            set {
                // Reconnecting is skipped when the new ids match the current ones in any order, so
                // reordering the same inputs does not change the connection.
                if (InputId.AreEqualIgnoreOrder(value, Inputs))
                    return;
                GetPrimaryInputPort().SetConnection(value, true);
            }
        }
        
        [calnera.analysis.design.ScriptableAttribute()]
        public string NamePattern {
            get {
                return m_settings.NamePattern;
            }
            set {
                if ((m_settings.NamePattern != value)) {
                    m_settings.NamePattern = value;
                    OnPropertyChanged("NamePattern");
                }
            }
        }
        
        [calnera.analysis.design.ScriptableAttribute()]
        public string TagPattern {
            get {
                return m_settings.TagPattern;
            }
            set {
                if ((m_settings.TagPattern != value)) {
                    m_settings.TagPattern = value;
                    OnPropertyChanged("TagPattern");
                }
            }
        }
        
        public string[] TagsToAdd {
            get {
                return m_settings.TagsToAdd;
            }
            set {
                // Arrays are compared by reference, so assigning a new array with the same
                // contents still counts as a change and raises PropertyChanged.
                if ((m_settings.TagsToAdd != value)) 
                {
                    // An empty array is stored as null, so settings, JSON and the null checks in
                    // RunCore and the transform all see a single form for "no tags".
                    if (value == null || value.Length == 0)
                    {
                        m_settings.TagsToAdd = null;
                    }
                    else
                    {
                        m_settings.TagsToAdd = value;
                    }
                    OnPropertyChanged("TagsToAdd");
                }
            }
        }

        [ScriptableAttribute(Name = "TagsToAdd")]
        public string TagsToAddAsString
        {
            get
            {
                var tags = m_settings.TagsToAdd;
                if (tags == null)
                {
                    return string.Empty;
                }

                // Joined with ", " so the setter can split the text on commas and trim each piece
                // to read it back.
                return string.Join(", ",tags);
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    TagsToAdd = null;
                    return;
                }

                // A piece made only of spaces survives RemoveEmptyEntries and is dropped after
                // Trim.
                var tags = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tags.Length; i++) {
                    tags[i] = tags[i].Trim();
                }

                // For example, " a, ,b" splits into " a", " " and "b", is trimmed to "a", "" and
                // "b", and ends as the two tags "a" and "b".
                TagsToAdd = Array.FindAll(tags, t => t.Length > 0);
            }
        }

        public string[] TagsToDelete {
            get {
                return m_settings.TagsToDelete;
            }
            set {
                // As with TagsToAdd, the comparison is by reference and an empty array is
                // normalized to null.
                if ((m_settings.TagsToDelete != value)) 
                {
                    if(value == null || value.Length == 0)
                    {
                        m_settings.TagsToDelete = null;
                    }
                    else
                    {
                        m_settings.TagsToDelete = value;
                    }
                    OnPropertyChanged("TagsToDelete");
                }
            }
        }

        [ScriptableAttribute(Name = "TagsToDelete")]
        public string TagsToDeleteAsString
        {
            get
            {
                var tags = m_settings.TagsToDelete;
                if (tags == null)
                {
                    return string.Empty;
                }

                return string.Join(", ", tags);
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    TagsToDelete = null;
                    return;
                }

                var tags = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tags.Length; i++)
                {
                    tags[i] = tags[i].Trim();
                }

                // Uses the same splitting and trimming as TagsToAddAsString, so " x , ,y" becomes
                // the two entries "x" and "y".
                TagsToDelete = Array.FindAll(tags, t => t.Length > 0);
            }
        }
        
        [calnera.analysis.design.ScriptableAttribute()]
        public bool PreserveAllTags {
            get {
                return m_settings.PreserveAllTags;
            }
            set {
                if ((this.PreserveAllTags != value)) {
                    m_settings.PreserveAllTags = value;
                    OnPropertyChanged("PreserveAllTags");
                }
            }
        }
        
        [calnera.analysis.design.ScriptableAttribute()]
        public bool MeshSegments {
            get {
                return m_settings.MeshSegments;
            }
            set {
                if ((this.MeshSegments != value)) {
                    m_settings.MeshSegments = value;
                    OnPropertyChanged("MeshSegments");
                }
            }
        }
        
        [calnera.analysis.design.ScriptableAttribute()]
        public bool KeepOnUndo {
            get {
                return m_settings.KeepOnUndo;
            }
            set {
                if ((m_settings.KeepOnUndo != value)) {
                    m_settings.KeepOnUndo = value;
                    OnPropertyChanged("KeepOnUndo");
                }
            }
        }

        [ScriptableAttribute()]
        public string ObjectFilePath {
            get {
                return m_settings.ObjectFilePath;
            }
            set {
                if (m_settings.ObjectFilePath != value) {
                    m_settings.ObjectFilePath = value;
                    OnPropertyChanged("ObjectFilePath");
                }
            }
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through IObjectStoreOperation; Run reads
        /// it only when ObjectFilePath is set, to choose the scope inside the file.
        /// </summary>
        long? IObjectStoreOperation.ObjectScopeId {
            get {
                return m_settings.ObjectScopeId;
            }
            set {
                if (m_settings.ObjectScopeId != value) {
                    m_settings.ObjectScopeId = value;
                    OnPropertyChanged("ObjectScopeId");
                }
            }
        }
        
        public override void CreateOutputStorages() {
            // Uses local time, and Run depends on this having been called first; without it the
            // transform would get the default DateTime and a null store tag.
            m_lastExecutionTime = DateTime.Now;
            m_storeTag = $"Stored: {m_lastExecutionTime:s}";
            base.CreateOutputStorages();
        }
        
        public override OperationResult Run(IProgressMonitor monitor) {
            // With nothing connected there is nothing to copy, so the monitor is closed and Ok is
            // returned without touching any store.
            if (!StoresObjects) {
                monitor.Done();
                return OperationResult.Ok();
            }

            var objectStorage = GetInputStorage<ObjectStorage>(0);
            // The source and target factories for the same document are requested with different
            // flag values.
            var sourceFactory = AnalysisCore.Site.GetObjectStoreFactory(objectStorage.Document, true);
            var sourceScope = objectStorage.ScopeID;

            // capture these two objects here. Else an exception is thrown when we free them
            IObjectStoreFactory targetFactory;
            IDocument targetDocument;
            ScopeID targetScope;

            // With no file path, objects are stored back into the input's own document and scope.
            if (string.IsNullOrEmpty(m_settings.ObjectFilePath))
            {
                targetDocument = objectStorage.Document;
                targetFactory = AnalysisCore.Site.GetObjectStoreFactory(objectStorage.Document, false);
                targetScope = objectStorage.ScopeID;
            }
            else
            {
                // A null target document turns off every document step later on: meshing, the
                // added and style events, and the undo command.
                targetDocument = null;
                targetFactory = calnera.objectstore.sqlite.ObjectStoreFactory.FromSQLiteFile(m_settings.ObjectFilePath);
                // When no scope id is set for the file, the source scope id is reused in the file.
                targetScope = m_settings.ObjectScopeId.HasValue ? 
                    new ScopeID(m_settings.ObjectScopeId.Value) 
                    : objectStorage.ScopeID;
            }

            try
            {
                // The using declarations dispose both command sets when the try block ends, which
                // is before the finally closes the file factory.
                using var sourceCommands = sourceFactory.CreateCommands();
                using var targetCommands = targetFactory.CreateCommands();
                return RunCore(sourceCommands, sourceScope, targetDocument, targetFactory, targetCommands, targetScope, monitor);
            } finally {
                // Only a factory opened from a file is closed and disposed here; the document's
                // factory is left open.
                if (!string.IsNullOrEmpty(m_settings.ObjectFilePath)) {
                    targetFactory.Close(true, null);
                    targetFactory?.Dispose();
                }
            }
        }

        private OperationResult RunCore(IObjectStoreCommands sourceCommands, ScopeID sourceScope, IDocument targetDocument, IObjectStoreFactory targetFactory, IObjectStoreCommands targetCommands, ScopeID targetScope, IProgressMonitor monitor) {
            var source = sourceCommands.Store;
            var target = targetCommands.Store;

            // Maps each connected tag id to the output port that produces it.
            var resolved = StorageFactory.ResolveObjectOutputPorts(GetPrimaryInputPort(), GetPrimaryInputPort().ObjectTags);

            // Looks up each tag's name in the producing port's extent by id; First throws if the
            // extent holds no tag with that id.
            var inputIds = resolved
                .Select(kvp => kvp.Value.Extent.ObjectTags.First(tag => tag.Id == kvp.Key.Id).Name)
                .ToArray();

            var modelCount = resolved.Values.Sum(port => (port.Storage as ObjectStorage).Count);

            // Returns Ok before anything is copied when no input tag names were resolved.
            if (inputIds.Length == 0) {
                return OperationResult.Ok();
            }

            string[] tagsToDelete = new string[] { };
            // TagsToDelete entries are matched against the tags of the source scope and expanded
            // to concrete names, because the transform compares exact names only.
            if (m_settings.TagsToDelete != null) 
            {
                tagsToDelete = calnera.analysisoperations.util.ObjectStoreRegexHelper.GetTagsMatching(source, m_settings.TagsToDelete, sourceScope)
                    .Select(tag => tag.Name)
                    .ToArray();
            }
            string scopeStringId = string.Empty;
            string scopeName = string.Empty;
            string documentName = string.Empty;
            
            // Image set id, image name and file path come from the pipeline's selection operation
            // and fill the $s, $S and $f placeholders; without one they stay empty strings.
            var scopeId = Compatibility.GetSelectionOperation(Pipeline);
            if (scopeId != null)
            {
                scopeStringId = scopeId.ImageSetId;
                documentName = scopeId.FilePath; 
                var dataDoc = AnalysisCore.Site.GetDocumentForFile(documentName, true);
                if (dataDoc != null)
                {
                    // The document lock is held only while the image name is read.
                    using (AnalysisCore.Site.AcquireDocumentLock(dataDoc, nameof(StoreObjectOperation)))
                    {
                        var imageScope = dataDoc.ImageContainer.GetImage(scopeStringId);
                        if (imageScope != null)
                        {
                            scopeName = imageScope.Name;
                        }
                    }
                }
            }

            // The same transform instance renames the copied objects and later the style-rule
            // tags, so both use the same tag renaming.
            var transform = new StoreObjectTransform(new StoreObjectTransformSettings
                {
                    ApproximateModelsCount = modelCount,
                    CurrentTime = m_lastExecutionTime,
                    DocumentName = documentName,
                    NamePattern = m_settings.NamePattern,
                    ScopeStringId= scopeStringId,
                    ScopeName = scopeName,
                    StoreTag = m_storeTag,
                    TagPattern = m_settings.TagPattern,
                    TagsToAdd = m_settings.TagsToAdd,
                    TagsToDelete = tagsToDelete }, targetScope);


            long[] newIds;
            // The three helpers are nested, so they are disposed in reverse order once copying and
            // meshing are done.
            using (var objectCopyHelper = new CopyAnalysisObjectHelper(target, targetCommands, transform))
            {
                var storedFeatureCopyHelper = new CopyStoredFeaturesHelper(source, targetFactory, target, targetDocument, false);
                using (storedFeatureCopyHelper)
                {
                    var persistentFeatureCopyHelper = new CopyPersistentFeaturesHelper(source, target);
                    using (persistentFeatureCopyHelper)
                    {
                        var input = GetInputStorage<ObjectStorage>(0);
                        // Meshing needs the option turned on, a meshing service, a document target
                        // and an input with more than one slice in Z.
                        bool shouldMeshSegments = m_settings.MeshSegments && m_meshing != null && targetDocument != null && input.Extent.CroppedBounds.SizeZ > 1;
                        // For example, with stored features and meshing but no persistent features
                        // the task has 2 + 1 + 1 = 4 steps.
                        int numberOfSteps = 2; // Copy + Mark
                        if (storedFeatureCopyHelper.HasFeatures) numberOfSteps++;
                        if (persistentFeatureCopyHelper.HasFeatures) numberOfSteps++;
                        if (shouldMeshSegments) numberOfSteps++;

                        monitor.BeginTask(numberOfSteps);

                        monitor.Task = "Copy Objects";
                        var subtaskMonitor = new SubProgressMonitor(monitor, 1);
                        // Objects must be copied first, because both feature helpers read the
                        // OriginalToCopyMap that this copy fills.
                        objectCopyHelper.CopyFrom(source, sourceScope, inputIds, null, subtaskMonitor);

                        if (storedFeatureCopyHelper.HasFeatures)
                        {
                            monitor.Task = "Copy Stored Features";
                            storedFeatureCopyHelper.CopyFeatures(objectCopyHelper.OriginalToCopyMap, new SubProgressMonitor(monitor, 1));
                        }

                        if (persistentFeatureCopyHelper.HasFeatures)
                        {
                            monitor.Task = "Copy Persistent Features";
                            persistentFeatureCopyHelper.CopyFeatures(objectCopyHelper.OriginalToCopyMap, new SubProgressMonitor(monitor, 1));
                        }

                        if (shouldMeshSegments && m_meshing != null)
                        {
                            monitor.Task = "Mesh Segments";
                            var createdIds = objectCopyHelper.GetCreatedIds();
                            // Meshing goes into targetDocument, so it is skipped when storing to a
                            // file.
                            m_meshing.Publish(targetDocument, false, createdIds, AnalysisMeshQuality.Medium, new SubProgressMonitor(monitor, 1.9));
                        }

                        // Read only after all steps, once every object has been created in the
                        // target.
                        newIds = objectCopyHelper.GetCreatedIds();
                    }
                }
            }

            StyleRule[] objectStyles = null;

            // raise the changed event with mesh, else we wouldn't see the styles in the visualization
            if (newIds.Length > 0)
            {
                // The added event, the style event and the store command apply only when the
                // target is a document, not a file.
                if (targetDocument != null)
                {
                    AnalysisCore.Site.RaiseObjectsAdded(targetDocument, newIds, false);
                }

                // Update object styles
                objectStyles = CreateOperationStyleRules(sourceCommands, sourceScope, targetCommands, targetScope, transform).ToArray();

                if (targetDocument != null)
                {
                    AnalysisCore.Site.RaiseObjectStyleRuleChanged(targetDocument, false);
                }
            }

            IAnalysisCommand result = null;
            if (targetDocument != null) {
                result = AnalysisCore.Site.StoreObjects(targetDocument, newIds, objectStyles);
            }

            // Tag data is copied last, after objects and style rules are already in the target.
            UpdateTags(source, sourceScope, targetCommands, targetScope);
            monitor.Done();
            // No command is returned when the target is a file or KeepOnUndo is set, so undoing
            // the pipeline does not remove the stored objects.
            return result == null || m_settings.KeepOnUndo ? OperationResult.Ok() : OperationResult.Ok(result);
        }

        private void UpdateTags(IObjectStore sourceStore, ScopeID sourceScope, IObjectStoreCommands targetCommands, ScopeID targetScope)
        {
            // get the output tag identifiers
            var outputTags = StorageFactory.GetObjectTagIdentifiers(GetPrimaryInputPort(), Inputs).Where(t=>t != null);
            // Tag data is written through a persistent-feature command wrapper over the target
            // commands.
            var commands = new DefaultPersistentFeatureCommands(targetCommands); 

            // Opens a separate command set on the source store; it is disposed when the method
            // returns.
            using var sourceCommands = sourceStore.CreateCommands();
            foreach (var outputTag in outputTags)
            {
                var sourceTag = sourceCommands.GetTag(outputTag.Name, sourceScope);
                // The target tag is searched under the source tag's own name, so only target tags
                // with the unrenamed name get their data updated.
                var targetTag = sourceTag != null ? targetCommands.FindTag(sourceTag.Name, targetScope) : null;
                if (targetTag != null)
                {
                    commands.UpdateTagData(targetTag.Value, new TagData(sourceTag.Data));
                }
            }
        }

        /// <summary>
        /// Iterator method: nothing runs until RunCore calls ToArray, and each rule is inserted
        /// into the target only while the sequence is enumerated.
        /// </summary>
        private IEnumerable<StyleRule> CreateOperationStyleRules(IObjectStoreCommands sourceCommands, ScopeID sourceScope, IObjectStoreCommands targetCommands, ScopeID targetScope, StoreObjectTransform objectTransform)
        {
            // get the output tag identifiers
            var outputTags = Pipeline.Items.Select(adapter => adapter.Operation)
                .SelectMany(op => op.OutputPorts)
                .Where(port => port.StorageType != StorageType.Undefined && port.Extent?.ObjectTags != null)
                .SelectMany(port => port.Extent.ObjectTags);

            // Any runs the query once, and the foreach below runs it again.
            if (!outputTags.Any())
            {
                yield break;
            }

            var styleRules = sourceCommands.GetScopeStyleRules(sourceScope).ToArray();

            foreach (var tag in outputTags) 
            {
                // Tags on the deletion list come back empty and get no style rule.
                var newName = objectTransform.TransformTag(tag.Name);
                if (string.IsNullOrEmpty(newName)) {
                    continue;
                }
                var targetTag = targetCommands.FindTag(newName, targetScope);
                if (!targetTag.HasValue) {
                    continue;
                }
                // The style is taken from the first source rule whose tag has the original,
                // unrenamed name.
                var style = styleRules.FirstOrDefault(style => style.Tag != null && style.Tag.Name == tag.Name)?.Style;
                if (!string.IsNullOrEmpty(style))
                {
                    var styleRule = targetCommands.InsertStyleRule(targetTag.Value, targetScope, style);
                    yield return styleRule;
                }
            }
        }
        
        /// <summary>
        /// Errors block the run, while warnings only report; the base result is returned first if
        /// it is already an error.
        /// </summary>
        public override OperationResult Configure() {
            OperationResult baseResult = base.Configure();
            if (baseResult.IsError) {
                return baseResult;
            }

            if (string.IsNullOrWhiteSpace(this.TagPattern))
            {
                return OperationResult.Error("Tag rename pattern is empty.");
            }

            // Each renamed tag needs the original name in it, so for example "$n_copy" passes and
            // "copy" fails.
            if (!TagPattern.Contains("$n"))
            {
                return OperationResult.Error("Tag rename pattern has to contain $n.");
            }

            // Only the first warning found is returned, so a pipeline without a store operation
            // hides an empty name pattern.
            var result = PipelineValidation.ValidatePipeline(Pipeline);
            if (!result.HasStoreOperation) {
                return OperationResult.Warning("Generated segments will not be stored.");
            }
            if (string.IsNullOrWhiteSpace(this.NamePattern)) {  
                return OperationResult.Warning("Name pattern is empty.");
            }
            return baseResult;
        }
        
        public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor) {
            base.Reset(revertChanges, saveChanges, monitor);
        }
        
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
            // Settings missing from the JSON are filled from CreateDefault.
            this.m_settings = LoadJsonSettings(json, errorHandler, StoreObjectSettings.CreateDefault);
        }
        
        public override void SaveSettings(XmlElement element, SerializationContext context) {
            // Writes the whole settings struct as JSON into the element's text, the form
            // LoadJsonSettings reads back.
            element.InnerText = JsonConvert.SerializeObject(this.m_settings);
        }
    }
    
    /// <summary>
    /// Serializer wrapper class for StoreObjectOperation.
    /// </summary>
    [global::System.Reflection.ObfuscationAttribute(Exclude=true)]
    public struct StoreObjectSettings {
        
        public string NamePattern { get; set; }
        
        public string TagPattern { get; set; }
        
        public string[] TagsToAdd { get; set; }
        
        public string[] TagsToDelete { get; set; }
        
        public bool PreserveAllTags { get; set; }
        
        public bool MeshSegments { get; set; }
        
        public bool KeepOnUndo { get; set; }
        
        /// <summary>
        /// A null file path or scope id is left out of the JSON, and on load the property then
        /// stays null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectFilePath { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? ObjectScopeId { get; set; }
        
        /// <summary>
        /// "$n" patterns keep names and tags unchanged, while the three boolean options follow the
        /// current preferences.
        /// </summary>
        public static StoreObjectSettings CreateDefault() {
            var preferences = AnalysisPreferences.Get();
            return new StoreObjectSettings
            {
                NamePattern = "$n",
                TagPattern = "$n",
                TagsToAdd = null,
                TagsToDelete = null,
                ObjectFilePath = null,
                ObjectScopeId = null,
                PreserveAllTags = preferences.PreserveAllTags,
                KeepOnUndo = preferences.KeepObjectsOnUndo,
                MeshSegments = preferences.MeshObjects
            };
        }
    }
}
#pragma warning restore 1591
