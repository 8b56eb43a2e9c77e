/*
 * Holds LatticeSIM channel settings as keyed values in the base store, each read with GetValue and
 * a fallback and written with SetValue. Strings and numbers that may be missing return empty, NaN
 * or 0. The grating and diffraction values come back as nullable doubles that are null when their
 * Has check fails. Phases is kept as one string and converted to and from a jagged double array by
 * PhasesConverter. Clone copies the stored values into a new instance, and GetSchemaPath names the
 * schema element.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for metadata for a channel LatticeSIM settings.</summary>
    public class ChannelLatticeSimSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Each key is the storage name behind the property of the same name. A value saved under
        /// an old key string would no longer be found once the key is renamed.
        /// </summary>
        private const string keyTrackType = "TrackType";
        private const string keyMultiTrackMode = "MultiTrackMode";
        private const string keyGrating = "Grating";
        private const string keyFrameTime = "FrameTime";
        private const string keyCycleNumber = "CycleNumber";
        private const string keySequenceSize = "SequenceSize";
        private const string keyTirfIlluminationMode = "TirfIlluminationMode";
        private const string keyTirfIlluminationAngle = "TirfIlluminationAngle";
        private const string keyPhaseCount = "PhaseCount";
        private const string keyGratingPeriod = "GratingPeriod";
        private const string keyExcitationWavelength = "ExcitationWavelength";
        private const string keyGratingPixels = "GratingPixels";
        private const string keyDiffractionEfficiency1 = "DiffractionEfficiency1";
        private const string keyDiffractionEfficiency2 = "DiffractionEfficiency2";
        private const string keyDiffractionEfficiency3 = "DiffractionEfficiency3";
        private const string keyPhases = "Phases";

        /// <summary>
        /// There is no Has check here, so a missing entry and one set to an empty string read the
        /// same.
        /// </summary>
        public string TrackType
        {
            get { return GetValue(keyTrackType, string.Empty); }
            set { SetValue(keyTrackType, value); }
        }

        public string MultiTrackMode
        {
            get { return GetValue(keyMultiTrackMode, string.Empty); }
            set { SetValue(keyMultiTrackMode, value); }
        }

        public string Grating
        {
            get { return GetValue(keyGrating, string.Empty); }
            set { SetValue(keyGrating, value); }
        }

        /// <summary>
        /// NaN marks a missing frame time; test with double.IsNaN, since NaN never compares equal
        /// to itself.
        /// </summary>
        public double FrameTime
        {
            get { return GetValue(keyFrameTime, double.NaN); }
            set { SetValue(keyFrameTime, value); }
        }

        public int CycleNumber
        {
            // CycleNumber and SequenceSize both read 0 when nothing is stored.
            get { return GetValue(keyCycleNumber, 0); }
            set { SetValue(keyCycleNumber, value); }
        }

        public int SequenceSize
        {
            get { return GetValue(keySequenceSize, 0); }
            set { SetValue(keySequenceSize, value); }
        }

        public string TirfIlluminationMode
        {
            get { return GetValue(keyTirfIlluminationMode, string.Empty); }
            set { SetValue(keyTirfIlluminationMode, value); }
        }

        public double TirfIlluminationAngle
        {
            get { return GetValue(keyTirfIlluminationAngle, double.NaN); }
            set { SetValue(keyTirfIlluminationAngle, value); }
        }

        /// <summary>The number of phases to be recorded (1, 3, 5 or 9). A phase is a pattern position.</summary>
        public int PhaseCount
        {
            // The 0 fallback is outside the allowed 1, 3, 5 or 9, so 0 here means no phase count
            // was stored.
            get { return GetValue(keyPhaseCount, 0); }
            set { SetValue(keyPhaseCount, value); }
        }

        /// <summary>Determines whether GratingPeriod value is available.</summary>
        /// <returns>True if GratingPeriodis valid, false otherwise.</returns>
        public bool HasGratingPeriod
        {
            // Only checks that the element exists; the nullable getters below rely on this check
            // to choose between null and the stored value.
            get { return Storage.HasElement(keyGratingPeriod); }
        }

        /// <summary>Determines whether ExcitationWavelength value is available.</summary>
        /// <returns>True if ExcitationWavelength is valid, false otherwise.</returns>
        public bool HasExcitationWavelength
        {
            get { return Storage.HasElement(keyExcitationWavelength); }
        }

        /// <summary>Determines whether GratingPixels value is available.</summary>
        /// <returns>True if GratingPixels is valid, false otherwise.</returns>
        public bool HasGratingPixels
        {
            get { return Storage.HasElement(keyGratingPixels); }
        }

        /// <summary>Determines whether DiffractionEfficiency1 value is available.</summary>
        /// <returns>True if DiffractionEfficiency1 is valid, false otherwise.</returns>
        public bool HasDiffractionEfficiency1
        {
            get { return Storage.HasElement(keyDiffractionEfficiency1); }
        }

        /// <summary>Determines whether DiffractionEfficiency2 value is available.</summary>
        /// <returns>True if DiffractionEfficiency2 is valid, false otherwise.</returns>
        public bool HasDiffractionEfficiency2
        {
            get { return Storage.HasElement(keyDiffractionEfficiency2); }
        }

        /// <summary>Determines whether DiffractionEfficiency3 value is available.</summary>
        /// <returns>True if DiffractionEfficiency3 is valid, false otherwise.</returns>
        public bool HasDiffractionEfficiency3
        {
            get { return Storage.HasElement(keyDiffractionEfficiency3); }
        }

        /// <summary>
        /// The getter returns null only when the element is absent, so a stored 0 still reads as 0
        /// and not as null.
        /// </summary>
        public double? GratingPeriod
        {
            get
            {
                if (HasGratingPeriod)
                {
                    // The 0.0 fallback only applies if the stored content cannot supply a value,
                    // because absence was already handled above.
                    return GetValue(keyGratingPeriod, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyGratingPeriod, value); }
        }

        /// <summary>
        /// Follows the same present-or-null pattern as GratingPeriod.
        /// </summary>
        public double? ExcitationWavelength
        {
            get
            {
                if (HasExcitationWavelength)
                {
                    return GetValue(keyExcitationWavelength, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyExcitationWavelength, value); }
        }

        public double? GratingPixels
        {
            get
            {
                if (HasGratingPixels)
                {
                    return GetValue(keyGratingPixels, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyGratingPixels, value); }
        }

        /// <summary>
        /// The three efficiencies follow the same present-or-null pattern as GratingPeriod.
        /// </summary>
        public double? DiffractionEfficiency1
        {
            get
            {
                if (HasDiffractionEfficiency1)
                {
                    return GetValue(keyDiffractionEfficiency1, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyDiffractionEfficiency1, value); }
        }

        public double? DiffractionEfficiency2
        {
            get
            {
                if (HasDiffractionEfficiency2)
                {
                    return GetValue(keyDiffractionEfficiency2, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyDiffractionEfficiency2, value); }
        }

        public double? DiffractionEfficiency3
        {
            get
            {
                if (HasDiffractionEfficiency3)
                {
                    return GetValue(keyDiffractionEfficiency3, 0.0);
                }
                else
                {
                    return null;
                }
            }
            set { SetValue(keyDiffractionEfficiency3, value); }
        }

        /// <summary>Determines whether Phases value is available.</summary>
        /// <returns>True if Phases is valid, false otherwise.</returns>
        public bool HasPhases
        {
            get { return Storage.HasElement(keyPhases); }
        }

        /// <summary>
        /// The getter keeps no copy of the array, so changes made to a returned array are not
        /// stored until the property is assigned again.
        /// </summary>
        public double[][]? Phases
        {
            get
            {
                if (HasPhases)
                {
                    // The empty-string fallback is not used in practice, because HasPhases has
                    // already confirmed the element exists.
                    return PhasesConverter.ConvertPhasesStringToDoubleArray(GetValue(keyPhases, string.Empty));
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Assigning null writes nothing, so any Phases value already stored stays in place
                // rather than being cleared.
                if (value is not null)
                {
                    SetValue(keyPhases, PhasesConverter.ConvertPhasesArrayToString(value));
                }
            }
        }

        public ChannelLatticeSimSettingsMetadata Clone()
        {
            var clone = new ChannelLatticeSimSettingsMetadata();
            // The class has no fields outside the keyed values, so the base AddClonedItems copies
            // its whole state.
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            // The element name spells SIM in capitals, unlike the class name, so match it exactly
            // when resolving the schema.
            return new string[] { "ChannelLatticeSIMSettings" };
        }
    }
}
