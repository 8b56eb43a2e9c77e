/*
 * Configures threshold-based segmentation of RGB images through per-channel enable flags and lower
 * and upper bounds stored in an RGBThresholdSegmentationSettings object held in the inherited
 * m_settings. Each setter writes only on an actual change and then calls
 * CleanProcessingPropertiesBuffer; assigning an equal value skips that call. The work estimate
 * puts all of its weight on step 4.
 */
using calnera.analysis.preferences;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.labelers
{
    public class RGBThresholdLabeler : RGBBasedLabeler
    {
        /// <summary>
        /// The base receives the RGB threshold segmentation identifier, and the settings start with
        /// all three channels enabled and each range set to 128 to 255.
        /// </summary>
        public RGBThresholdLabeler() :
            base(RGBImageSegmentationIdentifiers.RGBThresholdSegmentationFilterID) 
        {
            // The connectivity is read from the analysis preferences once, here, and cast to the
            // processing settings' ConnectivityType, so changing the preference later does not
            // alter an existing labeler.
            m_settings = new RGBThresholdSegmentationSettings
            {
                Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity,

                IsRedChannelEnabled = true,
                LowerThresholdRed = 128,
                UpperThresholdRed = 255,

                IsGreenChannelEnabled = true,
                LowerThresholdGreen = 128,
                UpperThresholdGreen = 255,

                IsBlueChannelEnabled = true,
                LowerThresholdBlue = 128,
                UpperThresholdBlue = 255,
            };
        }

        /// <summary>
        /// Every property casts m_settings to RGBThresholdSegmentationSettings; this holds only
        /// while m_settings keeps the object created in the constructor, and any other settings
        /// type makes the cast throw.
        /// </summary>
        public bool IsRedChannelEnabled
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).IsRedChannelEnabled;
            set
            {
                if (IsRedChannelEnabled != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).IsRedChannelEnabled = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <summary>
        /// Lower and upper bounds are stored independently; nothing here keeps the lower bound at
        /// or below the upper one or within 0 to 255.
        /// </summary>
        public int LowerThresholdRed
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdRed;
            set
            {
                if (LowerThresholdRed != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdRed = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
        public int UpperThresholdRed
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdRed;
            set
            {
                if (UpperThresholdRed != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdRed = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool IsGreenChannelEnabled
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).IsGreenChannelEnabled;
            set
            {
                if (IsGreenChannelEnabled != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).IsGreenChannelEnabled = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public int LowerThresholdGreen
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdGreen;
            set
            {
                if (LowerThresholdGreen != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdGreen = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
        public int UpperThresholdGreen
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdGreen;
            set
            {
                if (UpperThresholdGreen != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdGreen = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool IsBlueChannelEnabled
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).IsBlueChannelEnabled;
            set
            {
                if (IsBlueChannelEnabled != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).IsBlueChannelEnabled = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public int LowerThresholdBlue
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdBlue;
            set
            {
                if (LowerThresholdBlue != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).LowerThresholdBlue = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public int UpperThresholdBlue
        {
            get => ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdBlue;
            set
            {
                if (UpperThresholdBlue != value)
                {
                    ((RGBThresholdSegmentationSettings)m_settings).UpperThresholdBlue = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
        /// <summary>
        /// Only step 4 carries work, weighted 1; every other step, including the default step 0,
        /// reports 0.
        /// </summary>
        public override double RequiredWorkAmount(core.Extent extent, int step = 0)
        {
            if (step == 4)
            {
                return 1;
            }
            return 0;
        }
    }
}
