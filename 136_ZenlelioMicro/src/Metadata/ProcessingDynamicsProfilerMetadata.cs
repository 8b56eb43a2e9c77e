/*
 * Extends the inherited dynamics profiler fit values with an optional calibration block kept under
 * a UserData child element. That block is loaded, saved and cloned alongside the inherited values,
 * under the DynamicsProfiler schema path.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ProcessingDynamicsProfilerMetadata : DynamicsProfilerMetadata
    {
        private const string DynamicsProfilerSchemaName = "DynamicsProfiler";

        private const string UserDataIdentifier = "UserData";

        /// <summary>
        /// Plain auto-property: unlike the lazily created children elsewhere, reading it never
        /// creates a value, and HasUserData is only a null test. Nothing is written for it on save
        /// while it is null.
        /// </summary>
        public DynamicsProfilerCalibrationMetadata UserData { get; set; }

        public bool HasUserData => UserData != null;

        public ProcessingDynamicsProfilerMetadata Clone()
        {
            ProcessingDynamicsProfilerMetadata processingDynamicsProfilerMetadata = new ProcessingDynamicsProfilerMetadata();
            AddClonedItems(processingDynamicsProfilerMetadata);
            return processingDynamicsProfilerMetadata;
        }

        protected override void SaveToXmlCore(IXStorage storage)
        {
            base.SaveToXmlCore(storage);
            if (HasUserData)
            {
                storage.SaveElementData("UserData", UserData);
            }
        }

        protected override bool LoadSingleElement(IXStorage storage)
        {
            if (base.LoadSingleElement(storage))
            {
                return true;
            }
            string name = storage.Name;
            if (name == "UserData")
            {
                // An existing UserData is loaded into in place; a new one is created only when
                // none is set.
                if (!HasUserData)
                {
                    UserData = new DynamicsProfilerCalibrationMetadata();
                }
                storage.LoadElementData(UserData);
                return true;
            }
            return false;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            ProcessingDynamicsProfilerMetadata processingDynamicsProfilerMetadata = store as ProcessingDynamicsProfilerMetadata;
            if (processingDynamicsProfilerMetadata != null && HasUserData)
            {
                // The copy gets the object returned by UserData.Clone instead of sharing the same
                // reference.
                processingDynamicsProfilerMetadata.UserData = (DynamicsProfilerCalibrationMetadata)UserData.Clone();
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { DynamicsProfilerSchemaName };
        }
    }
}
