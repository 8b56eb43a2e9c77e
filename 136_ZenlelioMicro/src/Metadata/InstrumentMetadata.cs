/*
 * Holds the description of a whole instrument: an optional Id plus eighteen part collections, such
 * as microscopes, light sources, detectors, objectives and filters, and electron microscope
 * columns, stages, scan components and detectors. Each collection follows one pattern: a field
 * that starts out null, a Has property that is true only for a non-null, non-empty collection, and
 * a getter that creates an empty collection on first read. Clone, clear, load and save each run
 * the base store's step first and then handle the Id and the collections. Loading picks the
 * collection to fill from the child element's name.
 */
using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class InstrumentMetadata : MetadataStore
    {
        /// <summary>
        /// Written as the Id attribute only when non-empty; loading without that attribute gives an
        /// empty string.
        /// </summary>
        private String id;
        /// <summary>
        /// Each collection field stays null until its getter is read, either by a caller or by the
        /// loader when a matching element turns up, and ClearCore sets it back to null.
        /// </summary>
        private MicroscopeMetadataCollection microscopes;
        private DetectorMetadataCollection detectors;
        private ObjectiveMetadataCollection objectives;
        private IncubationMetadataCollection incubations;
        private LightsheetCondenserMetadataCollection lightsheetCondensers;
        private TubeLensMetadataCollection tubeLenses;
        private FilterMetadataCollection filters;
        private DichroicMetadataCollection dichroics;
        private LightSourceMetadataCollection lightSources;
        private FilterSetMetadataCollection filterSets;
        private CylindricalLensMetadataCollection cylindricalLenses;
        private SIMDeviceMetadataCollection simDevices;
        private SLMDeviceMetadataCollection slmDevices;
        private OTFMetadataCollection otfs;
        private EmDetectorMetadataCollection emDetectors;
        private EmColumnMetadataCollection emColumns;
        private EmStageMetadataCollection emStages;
        private EmScanMetadataCollection emScanComponents;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool HasMicroscopes
        {
            get
            {
                // An empty collection counts as absent, so AddClonedItems skips it and
                // SaveToXmlCore passes false for it, just as for a null field.
                return microscopes != null && microscopes.Count > 0;
            }
        }
        public MicroscopeMetadataCollection Microscopes
        {
            get
            {
                // Reading this getter creates the collection. Code that only wants to know whether
                // there are microscopes should use HasMicroscopes, which leaves the field
                // untouched.
                if (microscopes == null) microscopes = new MicroscopeMetadataCollection(); return microscopes;
            }
        }

        public bool HasLightSources
        {
            get
            {
                return lightSources != null && lightSources.Count > 0;
            }
        }

        public LightSourceMetadataCollection LightSources
        {
            get
            {
                if (lightSources == null)
                    lightSources = new LightSourceMetadataCollection();
                return lightSources;
            }
        }
        
         public bool HasDetectors
        {
            get
            {
                return detectors != null && detectors.Count > 0;
            }
        }

        public DetectorMetadataCollection Detectors
        {
            get 
            {
                if (detectors == null) detectors = new DetectorMetadataCollection();
                return detectors; 
            }
        }

        //Em properties

        public bool HasEmColumns
        {
            get
            {
                return emColumns != null && emColumns.Count > 0;
            }
        }

        public EmColumnMetadataCollection EmColumns
        {
            get
            {
                if (emColumns == null) emColumns = new EmColumnMetadataCollection();
                return emColumns;
            }
        }

        public bool HasEmStages
        {
            get
            {
                return emStages != null && emStages.Count > 0;
            }
        }

        public EmStageMetadataCollection EmStages
        {
            get
            {
                if (emStages == null) emStages = new EmStageMetadataCollection();
                return emStages;
            }
        }

        /// <summary>
        /// The name differs from the collection's (EmScanComponents), but this is the flag
        /// SaveToXmlCore pairs with that collection.
        /// </summary>
        public bool HasEmScans
        {
            get
            {
                return emScanComponents != null && emScanComponents.Count > 0;
            }
        }

        public EmScanMetadataCollection EmScanComponents
        {
            get
            {
                if (emScanComponents == null) emScanComponents = new EmScanMetadataCollection();
                return emScanComponents;
            }
        }

        public bool HasEmDetectors
        {
            get
            {
                return emDetectors != null && emDetectors.Count > 0;
            }
        }

        public EmDetectorMetadataCollection EmDetectors
        {
            get
            {
                if (emDetectors == null) emDetectors = new EmDetectorMetadataCollection();
                return emDetectors;
            }
        }


        public bool HasObjectives
        {
            get
            {
                return objectives != null && objectives.Count > 0;
            }
        }

        public bool HasIncubations
        {
            get
            {
                return incubations != null && incubations.Count > 0;
            }
        }

        public ObjectiveMetadataCollection Objectives
        {
            get
            {
                if (objectives == null) objectives = new ObjectiveMetadataCollection();
                return objectives;
            }
        }

        public IncubationMetadataCollection Incubations
        {
            get
            {
                if (incubations == null) incubations = new IncubationMetadataCollection();
                return incubations;
            }
        }

        public bool HasTubeLenses
        {
            get
            {
                return tubeLenses != null && tubeLenses.Count > 0;
            }
        }

        public TubeLensMetadataCollection TubeLenses
        {
            get
            {
                if (tubeLenses == null)
                    tubeLenses = new TubeLensMetadataCollection();
                return tubeLenses;
            }
        }

        public bool HasCylindricalLenses
        {
            get
            {
                return cylindricalLenses != null && cylindricalLenses.Count > 0;
            }
        }
        public CylindricalLensMetadataCollection CylindricalLenses
        {
            get
            {
                if (cylindricalLenses == null)
                    cylindricalLenses = new CylindricalLensMetadataCollection();
                return cylindricalLenses;
            }
        }

        public bool HasFilterSets
        {
            get
            {
                return filterSets != null && filterSets.Count > 0;
            }
        }

        public FilterSetMetadataCollection FilterSets
        {
            get
            {
                if (filterSets == null)
                    filterSets = new FilterSetMetadataCollection();
                return filterSets;
            }
        }

        public bool HasFilters
        {
            get
            {
                return filters != null && filters.Count > 0;
            }
        }

        public FilterMetadataCollection Filters
        {
            get
            { 
                if (filters == null) filters = new FilterMetadataCollection();
                return filters; }
        }

        public bool HasDichroics
        {
            get
            {
                return dichroics != null && dichroics.Count > 0;
            }
        }

        public DichroicMetadataCollection Dichroics
        {
            get 
            { 
                if (dichroics == null) dichroics = new DichroicMetadataCollection();
                return dichroics; }
        }

        public bool HasSIMDevices
        {
            get
            {
                return simDevices != null && simDevices.Count > 0;
            }
        }

        public SIMDeviceMetadataCollection SIMDevices
        {
            get
            {
                if (simDevices == null) simDevices = new SIMDeviceMetadataCollection();
                return simDevices;
            }
        }

        public bool HasSLMDevices
        {
            get
            {
                return slmDevices != null && slmDevices.Count > 0;
            }
        }

        public SLMDeviceMetadataCollection SLMDevices
        {
            get
            {
                if (slmDevices == null) slmDevices = new SLMDeviceMetadataCollection();
                return slmDevices;
            }
        }

        public bool HasOTFs
        {
            get
            {
                return otfs != null && otfs.Count > 0;
            }
        }

        public OTFMetadataCollection OTFs
        {
            get { if (otfs == null) otfs = new OTFMetadataCollection(); return otfs; }
        }

        public bool HasLightsheetCondensers
        {
            get
            {
                return lightsheetCondensers != null && lightsheetCondensers.Count > 0;
            }
        }

        public LightsheetCondenserMetadataCollection LightsheetCondensers
        {
            get
            {
                if (lightsheetCondensers == null) lightsheetCondensers = new LightsheetCondenserMetadataCollection();
                return lightsheetCondensers;
            }
        }

        public void ClearLightsheetCondensers()
        {
            // Setting the field to null, rather than emptying the collection, turns
            // HasLightsheetCondensers false and makes the next read of LightsheetCondensers hand
            // out a new empty collection. References obtained earlier still point to the old
            // collection and its items.
            this.lightsheetCondensers = null;
        }

        public InstrumentMetadata Clone()
        {
            // The new instance starts with every field null, and AddClonedItems fills in the base
            // data, the Id and each non-empty collection.
            InstrumentMetadata metadata = new InstrumentMetadata();
            this.AddClonedItems(metadata);
            return metadata;
        }

        /// <summary>
        /// Drops every part collection so each one is created again on next access. The four Em
        /// collections are reset here as well.
        /// </summary>
        protected override void ClearCore()
        {
            // Base data is cleared first. Once every field below is null, every Has property reads
            // false.
            base.ClearCore();
            this.microscopes = null;
            this.emDetectors = null;
            this.emColumns = null;
            this.emStages = null;
            this.emScanComponents = null;
            this.detectors = null;
            this.objectives = null;
            this.tubeLenses = null;
            this.filters = null;
            this.dichroics = null;
            this.lightSources = null;
            this.incubations = null;
            this.lightsheetCondensers = null;
            this.filterSets = null;
            this.simDevices = null;
            this.slmDevices = null;
            this.otfs = null;
            this.cylindricalLenses = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // The as cast gives null when the target is not an InstrumentMetadata; then only the
            // base items are copied.
            InstrumentMetadata metadata = store as InstrumentMetadata;
    
            if (metadata != null)
            {
                // Strings are immutable, so the Id is assigned as is.
                metadata.id = this.id;

                // Each collection is cloned only when its Has property is true. An empty or null
                // collection in the source leaves the clone's field null, and its getter will
                // create a fresh one if asked.
                if (this.HasMicroscopes)
                    metadata.microscopes = microscopes.Clone();

                if (this.HasLightSources)
                    metadata.lightSources = lightSources.Clone();

                if (this.HasDetectors)
                    metadata.detectors = detectors.Clone();

                if (this.HasObjectives)
                    metadata.objectives = objectives.Clone();

                if (this.HasIncubations)
                    metadata.incubations = incubations.Clone();

                if (this.HasTubeLenses)
                    metadata.tubeLenses = tubeLenses.Clone();

                if (this.HasFilterSets)
                    metadata.filterSets = filterSets.Clone();

                if (this.HasFilters)
                    metadata.filters = filters.Clone();

                if (this.HasDichroics)
                    metadata.dichroics = dichroics.Clone();

                if (this.HasSIMDevices)
                    metadata.simDevices = simDevices.Clone();

                if (this.HasSLMDevices)
                    metadata.slmDevices = slmDevices.Clone();

                if (this.HasOTFs)
                    metadata.otfs = otfs.Clone();

                if (this.HasLightsheetCondensers)
                    metadata.lightsheetCondensers = lightsheetCondensers.Clone();

                if (this.HasCylindricalLenses)
                    metadata.cylindricalLenses = cylindricalLenses.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base store sees each child element first; only elements it does not take are
            // matched by name here.
            if (base.LoadSingleElement(st1))
                return true;

            bool processed = true;

            // "SLMDevices" is loaded here, so SLM devices that are written out are loaded
            // back.
            switch (st1.Name)
            {
                // Each case reads the collection through its getter, which creates it when the
                // field is still null, and loads the element's content into it.
                case "Microscopes":
                    st1.LoadElementData(this.Microscopes);
                    break;
                case "LightSources":
                    st1.LoadElementData(this.LightSources);
                    break;
                case "Detectors":
                    st1.LoadElementData(this.Detectors);
                    break;
                case "Objectives":
                    st1.LoadElementData(this.Objectives);
                    break;
                case "Incubations":
                    st1.LoadElementData(this.Incubations);
                    break;
                case "TubeLenses":
                    st1.LoadElementData(this.TubeLenses);
                    break;
                case "FilterSets":
                    st1.LoadElementData(this.FilterSets);
                    break;
                case "Filters":
                    st1.LoadElementData(this.Filters);
                    break;
                case "Dichroics":
                    st1.LoadElementData(this.Dichroics);
                    break;
                case "SIMDevices":
                    st1.LoadElementData(this.SIMDevices);
                    break;
                case "SLMDevices":
                    st1.LoadElementData(this.SLMDevices);
                    break;
                case "OTFs":
                    st1.LoadElementData(this.OTFs);
                    break;
                case "EmDetectors":
                    st1.LoadElementData(this.EmDetectors);
                    break;
                case "EmColumns":
                    st1.LoadElementData(this.EmColumns);
                    break;
                case "EmStages":
                    st1.LoadElementData(this.EmStages);
                    break;
                case "EmScanComponents":
                    st1.LoadElementData(this.EmScanComponents);
                    break;
                case "LightsheetCondensers":
                    st1.LoadElementData(this.LightsheetCondensers);
                    break;
                case "CylindricalLenses":
                case "CylindricalLeneses":
                    st1.LoadElementData(this.CylindricalLenses);
                    break;
                default:
                    // Names not listed make the method return false, the same result the base
                    // gives for elements it does not handle.
                    processed = false;
                    break;
            }

            return processed;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Id attribute becomes an empty string, which SaveToXmlCore then leaves out
            // again.
            this.id = st.GetAttributeValue("Id", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Base data is written first, then the Id attribute, then one child element per
            // collection in a fixed order.
            base.SaveToXmlCore(st);

            if (!string.IsNullOrEmpty(id))
                st.SetAttributeValue("Id", id);

            // Each collection is written under its element name together with its Has flag. That
            // flag is false both for a null field and for an empty collection.
            st.SaveElementDataOrRemoveElement("Microscopes", this.microscopes, HasMicroscopes);
            st.SaveElementDataOrRemoveElement("LightSources", this.lightSources, HasLightSources);
            st.SaveElementDataOrRemoveElement("Detectors", this.detectors, HasDetectors);
            st.SaveElementDataOrRemoveElement("Objectives", this.objectives, HasObjectives);
            st.SaveElementDataOrRemoveElement("Incubations", this.incubations, HasIncubations);
            st.SaveElementDataOrRemoveElement("TubeLenses", this.tubeLenses, HasTubeLenses);
            st.SaveElementDataOrRemoveElement("FilterSets", this.filterSets, HasFilterSets);
            st.SaveElementDataOrRemoveElement("Filters", this.filters, HasFilters);
            st.SaveElementDataOrRemoveElement("Dichroics", this.dichroics, HasDichroics);
            st.SaveElementDataOrRemoveElement("SIMDevices", this.simDevices, HasSIMDevices);
            st.SaveElementDataOrRemoveElement("SLMDevices", this.slmDevices, HasSLMDevices);
            st.SaveElementDataOrRemoveElement("OTFs", this.otfs, HasOTFs);

            //Em part
            st.SaveElementDataOrRemoveElement("EmDetectors", this.EmDetectors, HasEmDetectors);
            // Unlike the other collections, the four Em collections are passed through their
            // properties rather than their fields. Saving therefore creates any of them that was
            // still null, leaving it empty with its Has flag false.
            st.SaveElementDataOrRemoveElement("EmColumns", this.EmColumns, HasEmColumns);
            st.SaveElementDataOrRemoveElement("EmStages", this.EmStages, HasEmStages);
            st.SaveElementDataOrRemoveElement("EmScanComponents", this.EmScanComponents, HasEmScans);

            // After ClearLightsheetCondensers the field is null and the flag passed here is false.
            st.SaveElementDataOrRemoveElement("LightsheetCondensers", this.lightsheetCondensers, HasLightsheetCondensers);

            // The element is written as "CylindricalLeneses" and read under that name as well as
            // "CylindricalLenses", so these lenses are read back from saved XML.
            st.SaveElementDataOrRemoveElement("CylindricalLeneses", this.cylindricalLenses, HasCylindricalLenses);
        }

    }
}
