/*
 * Reads optical acquisition parameters for point-spread-function work out of an
 * ImageMetadataStore. Objective values are resolved in two steps: the image's objective settings
 * supply a reference id, and that id is looked up in the instrument's objective list. Tube lenses
 * are resolved the same way from the image's tube lens references. Numeric getters return NaN when
 * any link in the chain is missing, and most Has properties just test their getter for NaN,
 * Unknown or null. Per-channel values come from the first channel only, except Channels, which
 * wraps every channel once and caches the list.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Collections.ObjectModel;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Utilities;

    /// <summary>
	/// Implements access to the most important optical parameters of an image.
	/// </summary>
	public class PSFAcquisitionMetadataAccessor
    {

        /// <summary>
        /// The constructor does not check for null, and the getters dereference
        /// metadata.Information directly, so a null store fails on first access.
        /// </summary>
        private ImageMetadataStore metadata;
        /// <summary>
        /// Stays null until Channels is first read, then holds the wrappers built at that moment.
        /// </summary>
        private Collection<PSFAcquisitionMetadataChannelAccessor> channels;


        // Constructors ==========================================================================
        #region --- Constructors ----

        public PSFAcquisitionMetadataAccessor(ImageMetadataStore metadata)
        {
            this.metadata = metadata;
        }

        #endregion


        // Object Model ==========================================================================
        #region --- Object Model ---

        public bool HasNAObjective => !Double.IsNaN(NAObjective);


        /// <summary>
        /// Gets the Numerical aperture of the objective used to acquire the image.
        /// </summary>
        /// <value>The NA objective.</value>
        public double NAObjective
        {
            get
            {
				var objective = GetObjective();
                if (objective is null)
                {
                    // NaN stands for "unknown" here, which is what HasNAObjective tests for.
                    return Double.NaN;
                }
				return objective.LensNA;
            }
        }


        public double EffectiveNA
        {
            get
            {
				// Only channel index 0 is used, even when the image has several channels.
				var channelMetadata = GetChannelMetadataOfFirstChannel();
                if (channelMetadata is null)
                {
                    return Double.NaN;
                }
				return channelMetadata.EffectiveNA;
            }
        }


        public bool HasWorkingDistance
        {
            get
            {
				// This uses the objective's own HasWorkingDistance flag rather than a NaN test,
				// because WorkingDistance below returns the stored value without consulting that
				// flag.
				var objective = GetObjective();
                return objective != null && objective.HasWorkingDistance;
            }
        }


        /// <summary>
        /// Gets the working distance of the objective lens.
        /// </summary>
        /// <value>The working distance.</value>
        public double WorkingDistance
        {
            get
            {
                var objective = GetObjective();
                if (objective is null)
                {
                    return Double.NaN;
                }
                var workingDistance = objective.WorkingDistance;
                return workingDistance;
            }
        }


        public bool HasDesignImmersionRefractiveIndex => !double.IsNaN(DesignImmersionRefractiveIndex);


        public double DesignImmersionRefractiveIndex
        {
            get
            {
				var objective = GetObjective();
                if (objective is null)
                {
                    return Double.NaN;
                }
				// The lookup is delegated to the objective, which may supply a best guess when no
				// design value is stored.
				var design = objective.GetDesignImmersionRefractiveIndexAllowBestGuess();
				return design;
            }
        }


        public bool HasOptovarMagnification => !Double.IsNaN(OptovarMagnification);


        public double OptovarMagnification
        {
            get
            {
                // Image is read here without a HasImage check, unlike ZStackOrientation.
                if (metadata.Information.Image.HasTubeLensReferences)
                {
                    var refs = metadata.Information.Image.TubeLensReferences;
                    foreach (var tubeLensRef in refs)
                    {
                        if (tubeLensRef.HasTubeLensRef)
                        {
                            var ident = tubeLensRef.TubeLensRef.Id;
                            if (!String.IsNullOrEmpty(ident))
                            {
                                var tubeLensInfo = GetTubeLens(ident);
                                // References whose id is empty, whose lens cannot be resolved or
                                // whose magnification is below 1.0 are skipped, and the first
                                // match wins. For example, lenses with 0.5 and then 1.6 give 1.6.
                                // A NaN magnification fails the comparison and is skipped as well.
                                if (tubeLensInfo != null && tubeLensInfo.Magnification >= 1.0)
                                {
                                    // only use optovar with magnification >= 1
                                    return tubeLensInfo.Magnification;
                                }
                            }
                        }
                    }
                }
                // NaN is also returned when no reference qualifies, so HasOptovarMagnification is
                // false in that case.
                return Double.NaN;
            }
        }


        public bool HasLateralMagnification => !Double.IsNaN(LateralMagnification);


        public double LateralMagnification
        {
            get
            {
				var objective = GetObjective();
                if (objective is null)
                {
                    return Double.NaN;
                }

				// Use measured magnification if available
				var measured = objective.CalibratedMagnification;
				// A calibrated value is preferred whenever it is not NaN; otherwise the nominal
				// value is returned as stored, so the result is NaN only if both are NaN.
				if (!Double.IsNaN(measured))
				{
					return measured;
				}

				// Otherwise nominal magnification
				var nominal = objective.NominalMagnification;
				return nominal;
            }
        }

		
		public bool HasPupilGeometry => PupilGeometry.HasValue;


        public PupilGeometry? PupilGeometry
        {
            get
            {
				var objective = GetObjective();
                if (objective is null)
                {
                    return null;
                }

				// A null result means no objective was resolved, and HasPupilGeometry is false in
				// that case.
				return objective.PupilGeometryEnum;
            }
        }


        public bool HasZStackOrientation => ZStackOrientation != ZStackOrientation.Unknown;


        public ZStackOrientation ZStackOrientation
        {
            get
            {
                // Unknown is returned unless the image, its dimensions, a Z dimension and valid Z
                // data all exist.
                if (metadata.Information.HasImage && metadata.Information.Image.HasDimensions && metadata.Information.Image.Dimensions.HasZ)
                {
                    var zMetadata = metadata.Information.Image.Dimensions.Z;
                    if (zMetadata.HasValidData)
                    {
                        ListCategory objectiveCategory;
                        ListCategory surfaceCategory;
                        // The category meaning "moving toward the objective" depends on the axis
                        // direction. With FromSpecimenToObjective, ascending positions move toward
                        // the objective; with any other direction, descending positions do.
                        if (zMetadata.ZAxisDirection == ZAxisDirection.FromSpecimenToObjective)
                        {
                            objectiveCategory = ListCategory.Ascending;
                            surfaceCategory = ListCategory.Descending;
                        }
                        else
                        {
                            objectiveCategory = ListCategory.Descending;
                            surfaceCategory = ListCategory.Ascending;
                        }
                        ListCategory ascendingAnalysis = zMetadata.Positions.Analyze();
                        // The surface-side category is checked first, so Descending wins if
                        // Analyze reports both flags. For example, with FromSpecimenToObjective
                        // and an Ascending analysis, the Descending flag is absent and the result
                        // is Ascending. With the other direction, the same Ascending analysis
                        // gives Descending.
                        if (ascendingAnalysis.HasFlag(surfaceCategory))
                        {
                            return ZStackOrientation.Descending;
                        }
                        else if (ascendingAnalysis.HasFlag(objectiveCategory))
                        {
                            return ZStackOrientation.Ascending;
                        }
                        else
                        {
                            return ZStackOrientation.Unknown;
                        }
                    }
                }
                return ZStackOrientation.Unknown;
            }
        }


        public Collection<PSFAcquisitionMetadataChannelAccessor> Channels
        {
            get
            {
                // The list is built once, with one wrapper per channel in metadata order. Channels
                // added to the metadata later are not reflected.
                if (channels is null)
                {
                    channels = new Collection<PSFAcquisitionMetadataChannelAccessor>();
                    // No Has checks precede this chain, so missing image or dimension data throws
                    // here instead of giving an empty list.
                    foreach (var cmd in metadata.Information.Image.Dimensions.Channels)
                    {
                        var channel = new PSFAcquisitionMetadataChannelAccessor(cmd);
                        channels.Add(channel);
                    }
                }
                return channels;
            }
        }


        public double GetSpimNaDetection()
        {
            // use first channel
            var channelMetadata = GetChannelMetadataOfFirstChannel();
            // A fresh wrapper for channel 0 is created on each call, independent of the cached
            // Channels list.
            if (channelMetadata is null)
            {
                return Double.NaN;
            }
            // wrap to accessor class
            var accessor = new PSFAcquisitionMetadataChannelAccessor(channelMetadata);
            // call from accessor class
            return accessor.GetSpimNaDetection();
        }


        public double GetImmersionRefractiveIndexAllowBestGuess()
        {
            // Returning NaN early gives the same answer as the fallback would, since GetObjective
            // also needs these settings to find the objective reference.
            var objectiveSettings = GetObjectiveSettings();
            if (objectiveSettings is null)
                return Double.NaN;

            // Try ObjectiveSettings immersion refractive index first
            var value = objectiveSettings.GetImmersionRefractiveIndexAllowBestGuess();
            // The settings value comes first, and the objective's design index is used only when
            // the settings give NaN.
            if (!double.IsNaN(value))
                return value;

            // Fall back to objective design refractive index
            return DesignImmersionRefractiveIndex;
        }

        #endregion


        // Implementation ========================================================================
        #region --- Implementation ----


        private InstrumentObjectiveSettingsMetadata GetObjectiveSettings()
        {
            // No HasImage check is made before Image is read.
            if (this.metadata.Information.Image.HasObjectiveSettings)
            {
                return metadata.Information.Image.ObjectiveSettings;
            }
            return null;
        }


        private string GetObjetiveRef()
        {
            var objectiveSettings = GetObjectiveSettings();
            // A null id is returned when there are no settings or the settings hold no objective
            // reference.
            if (objectiveSettings != null && objectiveSettings.HasObjectiveRef)
            {
                return objectiveSettings.ObjectiveRef.Id;
            }
            return null;
        }


        private InstrumentObjectiveMetadata GetObjective()
        {
            if (this.metadata.Information.HasInstrument)
            {
                var instrument = this.metadata.Information.Instrument;
                if (instrument.HasObjectives)
                {
                    // Resolving an objective needs three things: the instrument with objectives,
                    // the image's objective settings and a non-empty reference id.
                    var objectiveRef = GetObjetiveRef();
                    if (!String.IsNullOrEmpty(objectiveRef))
                    {
                        // The result of Find is returned as is, and every caller treats null as
                        // "no objective".
                        var objective = instrument.Objectives.Find(objectiveRef);
                        return objective;
                    }
                }
            }
            return null;
        }


        private InstrumentTubeLensMetadata GetTubeLens(string id)
        {
            if (metadata.Information.HasInstrument && metadata.Information.Instrument.HasTubeLenses)
            {
                var tubeLenses = metadata.Information.Instrument.TubeLenses;
                // Same id-based lookup as for objectives, used by OptovarMagnification for each
                // tube lens reference.
                var tubeLens = tubeLenses.Find(id);
                return tubeLens;
            }
            return null;
        }


        private DimensionChannelMetadata GetChannelMetadataOfFirstChannel()
        {
            if (metadata.Information.HasImage && metadata.Information.Image.HasDimensions && metadata.Information.Image.Dimensions.HasChannels)
            {
                var cmdCollection = metadata.Information.Image.Dimensions.Channels;
                // This guards against a null or empty channel collection even after HasChannels
                // returned true.
                if (cmdCollection != null && cmdCollection.Count > 0)
                {
                    return cmdCollection[0];
                }
            }
            return null;
        }

        #endregion
    }
}
