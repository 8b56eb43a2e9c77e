/*
 * Wraps a distance-map filter around a RestrictedDistanceMapSettings object kept in the inherited
 * m_settings field. Each public property casts m_settings, reads or writes one field, and calls
 * CleanProcessingPropertiesBuffer only when the value really changes. The filter also adjusts the
 * preview layers it inherits and reports work for a single filter step.
 */
using System;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.preview;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage
{
    public class RestrictedDistanceMapFilter : ImageToImageFilter
    {
        public RestrictedDistanceMapFilter() : base(ImageToImageIdentifiers.RestrictedDistanceFilterId)
        {
            // These defaults are the same values as
            // RestrictedDistanceMapOperationSettings.CreateDefault (127, 128, false).
            m_settings = new RestrictedDistanceMapSettings
            {
                MaxDistance = 127,
                BackgroundThreshold = 128,
                InsideIsPositive = false
            };
        }

        #region public properties
        public double MaxDistance
        {
            get
            {
                return (m_settings as RestrictedDistanceMapSettings).MaxDistance;
            }
            set
            {
                // Equal values return early, so the processing-properties buffer is cleared only
                // on a real change.
                if (MaxDistance != value)
                {
                    (m_settings as RestrictedDistanceMapSettings).MaxDistance = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double Threshold
        {
            get
            {
                return (m_settings as RestrictedDistanceMapSettings).BackgroundThreshold;
            }
            set
            {
                // The public name is Threshold, but the value is stored in the BackgroundThreshold
                // settings field.
                if (Threshold != value)
                {
                    (m_settings as RestrictedDistanceMapSettings).BackgroundThreshold = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool InsideIsPositive
        {
            get
            {
                return (m_settings as RestrictedDistanceMapSettings).InsideIsPositive;
            }
            set
            {
                if (InsideIsPositive != value)
                {
                    (m_settings as RestrictedDistanceMapSettings).InsideIsPositive = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
        #endregion public properties

        public override PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                // The base list needs at least two entries, because the first two are changed in
                // place. The first becomes a contrast layer that shows the threshold; the second
                // carries the sign convention of the distances.
                var descriptions = base.PreviewLayerDescriptions;
                descriptions[0].Type = PreviewLayerType.Contrast;
                descriptions[0].AdditionalInformation = new ThresholdInformation { LowerThreshold = (float)Threshold };
                descriptions[1].AdditionalInformation = new DistanceInformation { InsideIsPositive = InsideIsPositive };

                return descriptions;
            }
        }

        public override ColorRangeAdaptationMode ColorRangeAdaptation
        {
            // Always None, so no automatic color range adaptation is asked for.
            get { return ColorRangeAdaptationMode.None; }
        }

        /// <summary>
        /// Only filter step 4 counts as work, with one unit; every other step returns zero.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int filterStep)
        {
            if (filterStep == 4)
                return 1;
            return 0;
        }
    }
}
