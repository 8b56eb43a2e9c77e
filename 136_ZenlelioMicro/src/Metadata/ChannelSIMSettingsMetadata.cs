using System;

namespace Zenlelio.Micro.Metadata
{
    using Zenlelio.Micro;

    /// <summary>Represents storage for metadata for a channel SIM settings.</summary>
    public class ChannelSIMSettingsMetadata : MetadataStore
    {
        private const string keyGratingPeriod = "GratingPeriod";
        private const string keyGratingRotation = "GratingRotation";
        private const string keyGridDescription = "GridDescription";
        private const string keyReflector = "Reflector";
        private const string keyDiffractionEfficiency1 = "DiffractionEfficiency1";
        private const string keyDiffractionEfficiency2 = "DiffractionEfficiency2";
        private const string keyDiffractionEfficiency3 = "DiffractionEfficiency3";

        private ObjectReference simDeviceRef;
        private ObjectReference filterSetRef;

        public ObjectReference SIMDeviceRef
        {
            get
            {
                // Created empty on first read, so the property is never null. HasSIMDeviceRef
                // checks for a real Id.
                return simDeviceRef ??= new();
            }

            set { simDeviceRef = value; }
        }

        /// <summary>Returns true if this instance has simDevice ref.</summary>
        public bool HasSIMDeviceRef
        {
            // Reads the field, not the property, so the check does not create a reference. An
            // empty Id counts as absent.
            get { return simDeviceRef is not null && !String.IsNullOrEmpty(simDeviceRef.Id); }
        }

        public double GratingPeriod
        {
            get { return GetValue(keyGratingPeriod, double.NaN); }
            set { SetValue(keyGratingPeriod, value); }
        }

        public double GratingRotation
        {
            get { return GetValue(keyGratingRotation, double.NaN); }
            set { SetValue(keyGratingRotation, value); }
        }

        public string GridDescription
        {
            get { return GetValue(keyGridDescription, string.Empty); }
            set { SetValue(keyGridDescription, value); }
        }

        public string Reflector
        {
            get { return GetValue(keyReflector, string.Empty); }
            set { SetValue(keyReflector, value); }
        }

        public ObjectReference FilterSetRef
        {
            get
            {
                // The filter set reference is created lazily in the same way. HasFilterSetRef
                // checks for a real Id.
                return filterSetRef ??= new();
            }

            set { filterSetRef = value; }
        }

        public bool HasFilterSetRef
        {
            get { return filterSetRef is not null && !String.IsNullOrEmpty(filterSetRef.Id); }
        }

        public double DiffractionEfficiency1
        {
            get { return GetValue(keyDiffractionEfficiency1, double.NaN); }
            set { SetValue(keyDiffractionEfficiency1, value); }
        }

        public double DiffractionEfficiency2
        {
            get { return GetValue(keyDiffractionEfficiency2, double.NaN); }
            set { SetValue(keyDiffractionEfficiency2, value); }
        }

        public double DiffractionEfficiency3
        {
            get { return GetValue(keyDiffractionEfficiency3, double.NaN); }
            set { SetValue(keyDiffractionEfficiency3, value); }
        }

        /// <summary>
        /// Gets the referenced simDevice (if available).
        /// </summary>
        /// <param name="instrumentMetadata">the instrument meta data. </param>
        /// <returns>
        /// The corresponding instrument simDevice, NULL if no instrument defined or referenced simDevice not available.
        /// </returns>
        public InstrumentSIMDeviceMetadata GetSIMDevice(InstrumentMetadata instrumentMetadata)
        {
            // Returns null unless a reference with an Id exists, an instrument is given and it
            // lists SIM devices.
            if (HasSIMDeviceRef && instrumentMetadata is not null && instrumentMetadata.HasSIMDevices)
            {
                return instrumentMetadata.SIMDevices.Find(simDeviceRef.Id);
            }

            return null;
        }

        /// <summary>
        /// Gets the referenced filter set (if available).
        /// </summary>
        /// <param name="instrumentMetadata">The instrument meta data. </param>
        /// <returns>The corresponding instrument filter set, NULL if no instrument defined or referenced filter set not available. </returns>
        public InstrumentFilterSetMetadata GetFilterSet(InstrumentMetadata instrumentMetadata)
        {
            // Returns null under the same conditions, applied to filter sets.
            if (HasFilterSetRef && instrumentMetadata is not null && instrumentMetadata.HasFilterSets)
            {
                return instrumentMetadata.FilterSets.Find(filterSetRef.Id);
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when no filter set can be resolved. The same holds for the
        /// emission and excitation variants below.
        /// </summary>
        public string GetFilterSetBeamSplitterWavelengths(InstrumentMetadata instrumentMetadata)
        {
            // get the filter set device
            InstrumentFilterSetMetadata simFilterSetInstrument = GetFilterSet(instrumentMetadata);
            if (simFilterSetInstrument is not null)
            {
                return simFilterSetInstrument.GetDichroicWavelengthsString(instrumentMetadata);
            }

            return string.Empty;
        }

        public string GetFilterSetEmissionWavelengths(InstrumentMetadata instrumentMetadata)
        {
            // get the filter set device
            InstrumentFilterSetMetadata simFilterSetInstrument = GetFilterSet(instrumentMetadata);

            if (simFilterSetInstrument is not null)
            {
                return simFilterSetInstrument.GetEmissionWavelengthsString(instrumentMetadata);
            }

            return string.Empty;
        }

        public string GetFilterSetExcitationWavelengths(InstrumentMetadata instrumentMetadata)
        {
            // get the filter set device
            InstrumentFilterSetMetadata simFilterSetInstrument = GetFilterSet(instrumentMetadata);

            if (simFilterSetInstrument is not null)
            {
                return simFilterSetInstrument.GetExcitationWavelengthsString(instrumentMetadata);
            }

            return string.Empty;
        }

        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelSIMSettingsMetadata Clone()
        {
            var clone = new ChannelSIMSettingsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            // Drops both references so that a cleared instance saves neither node.
            simDeviceRef = null;
            filterSetRef = null;
        }

        /// <summary>
        /// Adds cloned items into the specified cloned store.
        /// </summary>
        /// <remarks>
        /// This method overrides its base implementation in order to clone the simDevice and filterSet reference.
        /// </remarks>
        /// <param name="store">The cloned store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies the keyed values. Both references are fields outside them, so they
            // are copied here.
            base.AddClonedItems(store);

            if (store is ChannelSIMSettingsMetadata clonedSIMTypeMetadata)
            {
                // add simDevice ref if there is any
                if (simDeviceRef is not null)
                {
                    clonedSIMTypeMetadata.simDeviceRef = simDeviceRef.Clone();
                }

                // add filterSet ref if there is any
                if (filterSetRef is not null)
                {
                    clonedSIMTypeMetadata.filterSetRef = filterSetRef.Clone();
                }
            }
        }

        /// <summary>Loads the single element.</summary>
        /// <param name="st1">The store.</param>
        /// <returns>True if the element is known, false otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
                return true;

            switch (st1.Name)
            {
                // reference to instrument simDevice (which holds the simDevice config [pmt, cam, ...] and contains
                // the actual simDevice configuration.
                case "SIMDeviceRef":
                    st1.LoadElementData(SIMDeviceRef);
                    break;

                // reference to instrument filterSet
                case "FilterSetRef":
                    st1.LoadElementData(FilterSetRef);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>Saves the element to the specified store.</summary>
        /// <param name="st">The store.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // A reference is written only when it holds an Id. A lazily created empty reference is
            // therefore not saved.
            st.SaveElementDataOrRemoveElement("SIMDeviceRef", simDeviceRef, HasSIMDeviceRef);
            st.SaveElementDataOrRemoveElement("FilterSetRef", filterSetRef, HasFilterSetRef);
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelSIMSettings" };
        }
    }
}
