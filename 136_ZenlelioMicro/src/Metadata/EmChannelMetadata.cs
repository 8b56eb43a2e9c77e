/*
 * Groups the metadata of one EM channel as a set of optional sub-stores held in private fields,
 * alongside the inherited key/value entries. Each sub-store has a getter that creates it on first
 * read, a setter that can replace it or set it to null, and a Has property that reports whether it
 * exists. AddClonedItems, LoadSingleElement and SaveToXmlCore walk the same set of fields. Cloning
 * copies only the sub-stores that exist, loading routes a child node to a sub-store by its element
 * name, and saving writes or removes each element according to its Has property.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Allows reading and writing XmlMetadata blob attachments belonging to an em-channel.
    /// </summary>
    /// <remarks>
    /// Instead of derived types for the different block versions,
    /// everything (new and old) goes into a single class.
    /// </remarks>
    public class EmChannelMetadata : MetadataStore
    {
        #region Private fields

        /// <summary>
        /// Every sub-store field starts as null. The Has properties, the clone and the save all
        /// treat null as absent.
        /// </summary>
        private EmChannelAutofunctionsMetadata autofunctionsMetadata = null;
        private EmChannelChargeCompensationsMetadata chargeCompensationMetadata = null;
        private EmChannelColumnMetadata columnMetadata = null;
        private EmChannelDetectorsMetadata detectorsMetadata = null;
        private EmChannelMicroManipulatorsMetadata microManipulatorMetadata = null;
        private EmChannelScansMetadata scansMetadata = null;
        private EmChannelScanMetadata scanMetadata = null;
        private EmChannelStageMetadata stageMetadata = null;
        private EmChannelVacuumMetadata vacuumMetadata = null;
        private EmChannelEmInsituMicrotomeMetadata emInsituMicrotomeMetadata = null;
        private EmChannelFrameAveragingMetadata frameAveragingMetadata = null;
        #endregion

        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelMetadata Clone()
        {
            // The empty instance receives the base entries and clones of the existing sub-stores
            // through AddClonedItems.
            EmChannelMetadata metadata = new EmChannelMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        public EmChannelAutofunctionsMetadata EmChannelAutofunctions
        {
            get
            {
                // Reading the property creates an empty sub-store. That makes
                // HasAutofunctionsSetting true, and the sub-store is written on the next save, so
                // check the Has property first to avoid creating it.
                if (autofunctionsMetadata == null)
                    autofunctionsMetadata = new EmChannelAutofunctionsMetadata();
                return autofunctionsMetadata;
            }
            set
            {
                // Assigning null makes the sub-store absent again, and the next save then treats
                // its element as absent.
                autofunctionsMetadata = value;
            }
        }

        public bool HasAutofunctionsSetting
        {
            get
            {
                // Checks only that the field is non-null and does not look inside the sub-store,
                // so an empty one still counts as present.
                return (autofunctionsMetadata != null);
            }
        }

        public EmChannelChargeCompensationsMetadata EmChannelChargeCompensations
        {
            get
            {
                if (chargeCompensationMetadata == null)
                    chargeCompensationMetadata = new EmChannelChargeCompensationsMetadata();
                return chargeCompensationMetadata;
            }
            set
            {
                chargeCompensationMetadata = value;
            }
        }

        public bool HasChargeCompensationsSetting
        {
            get
            {
                return (chargeCompensationMetadata != null);
            }
        }

        public EmChannelColumnMetadata EmChannelColumn
        {
            get
            {
                if (columnMetadata == null)
                    columnMetadata = new EmChannelColumnMetadata();
                return columnMetadata;
            }
            set
            {
                columnMetadata = value;
            }
        }

        public bool HasColumnSetting
        {
            get
            {
                return (columnMetadata != null);
            }
        }

        public EmChannelDetectorsMetadata EmChannelDetectors
        {
            get
            {
                if (detectorsMetadata == null)
                    detectorsMetadata = new EmChannelDetectorsMetadata();
                return detectorsMetadata;
            }
            set
            {
                detectorsMetadata = value;
            }
        }

        public bool HasDetectorsSetting
        {
            get
            {
                return (detectorsMetadata != null);
            }
        }

        public EmChannelMicroManipulatorsMetadata EmChannelMicroManipulators
        {
            get
            {
                if (microManipulatorMetadata == null)
                    microManipulatorMetadata = new EmChannelMicroManipulatorsMetadata();
                return microManipulatorMetadata;
            }
            set
            {
                microManipulatorMetadata = value;
            }
        }

        public bool HasMicroManipulatorsSetting
        {
            get
            {
                return (microManipulatorMetadata != null);
            }
        }

        /// <summary>
        /// EmChannelScans holds a collection of scans, while EmChannelScan holds a single scan. The
        /// two are kept and saved under separate element names.
        /// </summary>
        public EmChannelScansMetadata EmChannelScans
        {
            get
            {
                if (scansMetadata == null)
                    scansMetadata = new EmChannelScansMetadata();
                return scansMetadata;
            }
            set
            {
                scansMetadata = value;
            }
        }

        public EmChannelScanMetadata EmChannelScan
        {
            get
            {
                if (scanMetadata == null)
                    scanMetadata = new EmChannelScanMetadata();
                return scanMetadata;
            }
            set
            {
                scanMetadata = value;
            }
        }

        public bool HasScansSetting
        {
            get
            {
                // Unlike the other Has properties, this one also requires at least one scan, so a
                // collection that exists but is empty counts as absent. For example, after reading
                // EmChannelScans and adding nothing, the flag is false and the save treats the
                // element as absent.
                return (scansMetadata != null) && (scansMetadata.Count > 0);
            }
        }

        public bool HasScanSetting
        {
            get
            {
                // Becomes true as soon as the single scan object exists, even if it holds no
                // values.
                return (scanMetadata != null);
            }
        }

        public EmChannelStageMetadata EmChannelStage
        {
            get
            {
                if (stageMetadata == null)
                    stageMetadata = new EmChannelStageMetadata();
                return stageMetadata;
            }
            set
            {
                stageMetadata = value;
            }
        }

        public bool HasStageSetting
        {
            get
            {
                return (stageMetadata != null);
            }
        }

        public EmChannelVacuumMetadata EmChannelVacuum
        {
            get
            {
                if (vacuumMetadata == null)
                    vacuumMetadata = new EmChannelVacuumMetadata();
                return vacuumMetadata;
            }
            set
            {
                vacuumMetadata = value;
            }
        }

        public bool HasVacuumSetting
        {
            get
            {
                return (vacuumMetadata != null);
            }
        }

        public EmChannelEmInsituMicrotomeMetadata EmChannelEmInsituMicrotome
        {
            get
            {
                if (emInsituMicrotomeMetadata == null)
                    emInsituMicrotomeMetadata = new EmChannelEmInsituMicrotomeMetadata();
                return emInsituMicrotomeMetadata;
            }
            set
            {
                emInsituMicrotomeMetadata = value;
            }
        }

        public bool HasEmInsituMicrotomeSetting
        {
            get
            {
                return (emInsituMicrotomeMetadata != null);
            }
        }

        public EmChannelFrameAveragingMetadata EmChannelFrameAveraging
        {
            get
            {
                if (frameAveragingMetadata == null)
                    frameAveragingMetadata = new EmChannelFrameAveragingMetadata();
                return frameAveragingMetadata;
            }
            set
            {
                frameAveragingMetadata = value;
            }
        }

        public bool HasFrameAveragingSetting
        {
            get
            {
                return (frameAveragingMetadata != null);
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Add all clones of sub items to the specified store
        /// (this inoke will be overriden by derived classes, the base function will be called first).
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // The cast gives null when store is not of this class, and in that case only the base
            // entries are copied.
            EmChannelMetadata t = store as EmChannelMetadata;
            if (t != null)
            {
                // Each existing sub-store is replaced in the copy by the result of its own Clone,
                // while absent ones stay null. The copy's Has flags therefore match this instance.
                if (autofunctionsMetadata != null)
                    t.autofunctionsMetadata = autofunctionsMetadata.Clone();
                if (chargeCompensationMetadata != null)
                    t.chargeCompensationMetadata = chargeCompensationMetadata.Clone();
                if (columnMetadata != null)
                    t.columnMetadata = columnMetadata.Clone();
                if (detectorsMetadata != null)
                    t.detectorsMetadata = detectorsMetadata.Clone();
                if (microManipulatorMetadata != null)
                    t.microManipulatorMetadata = microManipulatorMetadata.Clone();

                // The scans collection is cloned item by item. An empty collection is copied as an
                // empty collection, and HasScansSetting stays false in both instances.
                if (scansMetadata != null)
                    t.scansMetadata = scansMetadata.Clone();
                if (scanMetadata != null)
                    t.scanMetadata = scanMetadata.Clone();
                if (stageMetadata != null)
                    t.stageMetadata = stageMetadata.Clone();
                if (vacuumMetadata != null)
                    t.vacuumMetadata = vacuumMetadata.Clone();
                if (emInsituMicrotomeMetadata != null)
                    t.emInsituMicrotomeMetadata = emInsituMicrotomeMetadata.Clone();
                if (frameAveragingMetadata != null)
                    t.frameAveragingMetadata = frameAveragingMetadata.Clone();
            }
        }


        /// <summary>Load a single sub node in this entity (this may be overriden in derived classes)</summary>
        /// <param name="st1">The storage node to load data from (this may have child nodes and sub nodes)</param>
        /// <returns>True, if the node has been accepted, else false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class sees each node first, and only the nodes it rejects are matched by
            // name here.
            if (base.LoadSingleElement(st1))
                return true;

            bool addNode = true; // Mark the node as supported NodeName that needs to be loaded 
            // Each case loads through the property getter, which creates the sub-store on demand,
            // so every loaded node makes its Has property true. The exception is an EmChannelScans
            // node with no EmChannelScan children, which leaves HasScansSetting false.
            switch (st1.Name)
            {
                case "EmChannelAutofunctions": st1.LoadElementData(EmChannelAutofunctions); break;
                case "EmChannelChargeCompensations": st1.LoadElementData(EmChannelChargeCompensations); break;
                case "EmChannelColumn": st1.LoadElementData(EmChannelColumn); break;
                case "EmChannelDetectors": st1.LoadElementData(EmChannelDetectors); break;
                case "EmChannelMicroManipulators": st1.LoadElementData(EmChannelMicroManipulators); break;
                case "EmChannelScan": st1.LoadElementData(EmChannelScan); break;
                case "EmChannelScans": st1.LoadElementData(EmChannelScans); break;
                case "EmChannelStage": st1.LoadElementData(EmChannelStage); break;
                case "EmChannelVacuum": st1.LoadElementData(EmChannelVacuum); break;
                case "EmChannelEmInsituMicrotome": st1.LoadElementData(EmChannelEmInsituMicrotome); break;
                case "EmChannelFrameAveraging": st1.LoadElementData(EmChannelFrameAveraging); break;
                // Unrecognised names return false to tell the caller that this node was not
                // consumed.
                default: addNode = false; break;
            }
            return addNode;
        }


        /// <summary>
        /// Store to the passed node
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The base entries are saved first. Each following call then writes a sub-store's
            // element when its Has flag is true and removes it otherwise, keeping the node in step
            // with the current fields.
            base.SaveToXmlCore(st);

            st.SaveElementDataOrRemoveElement("EmChannelAutofunctions", autofunctionsMetadata, HasAutofunctionsSetting);
            st.SaveElementDataOrRemoveElement("EmChannelChargeCompensations", chargeCompensationMetadata, HasChargeCompensationsSetting);
            st.SaveElementDataOrRemoveElement("EmChannelColumn", columnMetadata, HasColumnSetting);
            st.SaveElementDataOrRemoveElement("EmChannelDetectors", detectorsMetadata, HasDetectorsSetting);
            st.SaveElementDataOrRemoveElement("EmChannelMicroManipulators", microManipulatorMetadata, HasMicroManipulatorsSetting);
            // The single scan and the scans collection go to separate elements, matching the two
            // separate cases in LoadSingleElement.
            st.SaveElementDataOrRemoveElement("EmChannelScan", scanMetadata, HasScanSetting);
            st.SaveElementDataOrRemoveElement("EmChannelScans", scansMetadata, HasScansSetting);
            st.SaveElementDataOrRemoveElement("EmChannelStage", stageMetadata, HasStageSetting);
            st.SaveElementDataOrRemoveElement("EmChannelVacuum", vacuumMetadata, HasVacuumSetting);
            st.SaveElementDataOrRemoveElement("EmChannelEmInsituMicrotome", emInsituMicrotomeMetadata, HasEmInsituMicrotomeSetting);
            st.SaveElementDataOrRemoveElement("EmChannelFrameAveraging", frameAveragingMetadata, HasFrameAveragingSetting);
        }
        #endregion
    }
}
