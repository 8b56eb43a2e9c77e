/*
 * Records the objective settings used for an acquisition. An ObjectReference names an objective by
 * Id, and medium, correction collar and correction controller values and a refractive index are
 * kept in the inherited key/value store. GetObjective resolves the reference against an
 * InstrumentMetadata's objectives. The refractive index helper falls back to the medium lookup in
 * InstrumentObjectiveMetadata. Load and save handle the reference as an ObjectiveRef child
 * element.
 */
using System;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains objective settings but references all other settings via IDs
    /// </summary>
    public class InstrumentObjectiveSettingsMetadata : MetadataStore
    {
        // objectiveRef must still be serialized first
        private ObjectReference objectiveRef;

        public bool HasObjectiveRef
        {
            get
            {
                // A reference with an empty Id counts as absent, so reading ObjectiveRef, which
                // creates an empty reference, does not make this true.
                return objectiveRef != null && !String.IsNullOrEmpty(objectiveRef.Id);
            }
        }
        public ObjectReference ObjectiveRef
        {
            get { if (objectiveRef == null) objectiveRef = new ObjectReference(); return objectiveRef; }
            set { objectiveRef = value; }
        }

        public string Medium
        {
            get
            {
                return GetValue("Medium", String.Empty);
            }
            set
            {
                SetValue("Medium", value);
            }
        }

        /// <summary>
        /// The numeric settings here all read as NaN when nothing is stored.
        /// </summary>
        public double CorrectionCollar
        {
            get
            {
                return GetValue("CorrectionCollar", Double.NaN);
            }
            set
            {
                SetValue("CorrectionCollar", value);
            }
        }

        public double CorrectionCollar2
        {
            get
            {
                return GetValue("CorrectionCollar2", Double.NaN);
            }
            set
            {
                SetValue("CorrectionCollar2", value);
            }
        }

        public string CorrectionControllerMode
        {
            get
            {
                return GetValue("CorrectionControllerMode", String.Empty);
            }
            set
            {
                SetValue("CorrectionControllerMode", value);
            }
        }

        public double CorrectionControllerBottomThickness
        {
            get
            {
                return GetValue("CorrectionControllerBottomThickness", Double.NaN);
            }
            set
            {
                SetValue("CorrectionControllerBottomThickness", value);
            }
        }

        public double CorrectionControllerImagingDepth
        {
            get
            {
                return GetValue("CorrectionControllerImagingDepth", Double.NaN);
            }
            set
            {
                SetValue("CorrectionControllerImagingDepth", value);
            }
        }

        public Double RefractiveIndex
        {
            get
            {
                return GetValue("RefractiveIndex", Double.NaN);
            }
            set
            {
                SetValue("RefractiveIndex", value);
            }
        }


        public InstrumentObjectiveMetadata GetObjective(InstrumentMetadata instrumentMetadata)
        {
            if (HasObjectiveRef)
            {
                string name = objectiveRef.Id;

                // HasObjectives is checked before Objectives, whose getter would otherwise create
                // an empty collection on the instrument. A missing reference, a null instrument or
                // an instrument without objectives all give null.
                if (instrumentMetadata != null && instrumentMetadata.HasObjectives)
                    return instrumentMetadata.Objectives.Find(name);
            }

            return null;
        }

        /// <summary>
        /// Gets the immersion refractive index from the RefractiveIndex property and guesses it from the medium when it's not there.
        /// </summary>
        /// <returns></returns>
        public double GetImmersionRefractiveIndexAllowBestGuess()
        {
            // Use RefractiveIndex Property first...
            double refractiveIndex = RefractiveIndex;
            // Example: with RefractiveIndex not stored and Medium "Oil", the lookup gives 1.515; a
            // stored RefractiveIndex is returned unchanged.
            if (!Double.IsNaN(refractiveIndex))
            {
                return refractiveIndex;
            }

            // ...otherwise fall back to lookup for the Medium
            return InstrumentObjectiveMetadata.GetImmersionRefractiveIndexForMedium(Medium);
        }

        public InstrumentObjectiveSettingsMetadata Clone()
        {
            InstrumentObjectiveSettingsMetadata c = new InstrumentObjectiveSettingsMetadata();
            // The reference is cloned here, before AddClonedItems runs. When there is none, the
            // clone's field stays null and HasObjectiveRef stays false.
            if (objectiveRef != null) c.objectiveRef = objectiveRef.Clone();
            this.AddClonedItems(c);
            return c;
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
                return true;

            bool processed = true;

            string name = st1.Name;
            // Loading goes through the ObjectiveRef property, so a reference object is created to
            // load the element into.
            if (name == "ObjectiveRef")
                st1.LoadElementData(this.ObjectiveRef);
            else
                processed = false;

            return processed;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The field is passed rather than the property, so saving does not create a reference.
            st.SaveElementDataOrRemoveElement("ObjectiveRef", objectiveRef);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentObjectivSettings" };
        }

    }
}
