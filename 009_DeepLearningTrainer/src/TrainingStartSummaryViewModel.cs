/*
 * Holds the figures shown before a training starts: channel, imageset, plane and timepoint counts
 * plus per-class info. InitClassInfo receives two precomputed variants of the statistics, one
 * counting planes with any object and one counting those with background objects.
 * UseAllPlanesWithObjects selects which variant the Effective properties expose. Every selection
 * also recomputes the parent's CanStartTraining from the per-class errors. InitClassInfo must run
 * before UseAllPlanesWithObjects is toggled, because the selection reads the lengths of the
 * imageset arrays, which start as null.
 */
using calnera.browser.util;
using System;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
    internal class TrainingStartSummaryViewModel : PropertyChangedModel
    {
        private int m_channelCount = 0;
        private int m_imagesetChannelCount = 0;
        private int m_effectiveImagesetCount = 0;
        private int m_totalImagesetCount = 0;
        /// <summary>
        /// Class info actually shown; UpdateSummaryInfo points it at one of the two arrays below.
        /// </summary>
        private SummaryPageClassInfo[] m_effectiveClasseInfo = null;
        private SummaryPageClassInfo[] m_classeInfoForAll = null;
        private SummaryPageClassInfo[] m_classeInfoWithBG = null;
        private int m_numberOfTimepointsWithAnyObject = 0;
        private int m_numberOfTimepointsWithBGObjects = 0;
        private int m_numberOfPlanesWithBGObjects = 0;
        private int m_numberOfPlanesWithAnyObject = 0;
        private TrainerImagesetItem[] m_imagesetsWithBGObjects = null;
        private TrainerImagesetItem[] m_imagesetsWithAnyObjects = null;
        private bool m_useAllPlanesWithObjects = false;
        private int m_effectiveTimepointCount = 0;
        private int m_effectivePlaneCount = 0;
        private string m_imagesetTooltip = null;

        /// <summary>
        /// Owner whose CanStartTraining flag is written on each summary update.
        /// </summary>
        private readonly RunTrainingViewModel m_parent = null;

        public TrainingStartSummaryViewModel(RunTrainingViewModel parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Stores both variants and applies the current selection at once; the imageset arrays must
        /// not be null, because their Length is read.
        /// </summary>
        public void InitClassInfo(SummaryPageClassInfo[] classInfoForAll, SummaryPageClassInfo[] classInfoWithBG,
           int tCountForAll, int tCountWithBG, int zCountForAll, int zCountWithBG,
           TrainerImagesetItem[] imagesetsWithBGObjects, TrainerImagesetItem[] imagesetsWithAnyObjects)
        {
            m_classeInfoForAll = classInfoForAll;
            m_classeInfoWithBG = classInfoWithBG;
            m_numberOfTimepointsWithAnyObject = tCountForAll;
            m_numberOfTimepointsWithBGObjects = tCountWithBG;
            m_numberOfPlanesWithAnyObject = zCountForAll;
            m_numberOfPlanesWithBGObjects = zCountWithBG;
            m_imagesetsWithAnyObjects = imagesetsWithAnyObjects;
            m_imagesetsWithBGObjects = imagesetsWithBGObjects;
            UpdateSummaryInfo();
        }

        public bool UseAllPlanesWithObjects
        {
            get { return m_useAllPlanesWithObjects; }
            set
            {
                if (m_useAllPlanesWithObjects != value)
                {
                    m_useAllPlanesWithObjects = value;
                    OnPropertyChanged(nameof(UseAllPlanesWithObjects));
                    // Switching variant refreshes every Effective value, the tooltip and the start
                    // permission.
                    UpdateSummaryInfo();
                }
            }
        }

        public int EffectivePlaneCount
        {
            get => m_effectivePlaneCount;
            private set
            {
                if (m_effectivePlaneCount != value)
                {
                    m_effectivePlaneCount = value;
                    OnPropertyChanged(nameof(EffectivePlaneCount));
                }
            }
        }

        public int EffectiveTimepointCount
        {
            get => m_effectiveTimepointCount;
            private set
            {
                if (m_effectiveTimepointCount != value)
                {
                    m_effectiveTimepointCount = value;
                    OnPropertyChanged(nameof(EffectiveTimepointCount));
                }
            }
        }

        public int ChannelCount
        {
            get => m_channelCount;
            set
            {
                if (m_channelCount != value)
                {
                    m_channelCount = value;
                    OnPropertyChanged(nameof(ChannelCount));
                }
            }
        }

        public int ImagesetChannelCount
        {
            get => m_imagesetChannelCount;
            set
            {
                if (m_imagesetChannelCount != value)
                {
                    m_imagesetChannelCount = value;
                    OnPropertyChanged(nameof(ImagesetChannelCount));
                }
            }
        }

        public int EffectiveImagesetCount
        {
            get => m_effectiveImagesetCount;
            set
            {
                if (m_effectiveImagesetCount != value)
                {
                    m_effectiveImagesetCount = value;
                    OnPropertyChanged(nameof(EffectiveImagesetCount));
                }
            }
        }

        public string ImagesetTooltip
        {
            get => m_imagesetTooltip;
            private set
            {
                if (m_imagesetTooltip != value)
                {
                    m_imagesetTooltip = value;
                    OnPropertyChanged(nameof(ImagesetTooltip));
                }
            }
        }

        public int TotalImagesetCount
        {
            get => m_totalImagesetCount;
            set
            {
                if (m_totalImagesetCount != value)
                {
                    m_totalImagesetCount = value;
                    OnPropertyChanged(nameof(TotalImagesetCount));
                }
            }
        }

        public SummaryPageClassInfo[] EffectiveClassInfo
        {
            get => m_effectiveClasseInfo;
            private set
            {
                if (m_effectiveClasseInfo != value)
                {
                    m_effectiveClasseInfo = value;
                    OnPropertyChanged(nameof(EffectiveClassInfo));
                }
            }
        }

        private void UpdateSummaryInfo()
        {
            // Any-object variant: the plane, timepoint and imageset figures for everything that
            // contains an object.
            if (UseAllPlanesWithObjects)
            {
                EffectivePlaneCount = m_numberOfPlanesWithAnyObject;
                EffectiveTimepointCount = m_numberOfTimepointsWithAnyObject;
                EffectiveClassInfo = m_classeInfoForAll;
                // The imageset count is the length of the selected array, and the tooltip is built
                // from the same items.
                EffectiveImagesetCount = m_imagesetsWithAnyObjects.Length;
                ImagesetTooltip = TrainerImagesetItem.GetTooltipFromItems(m_imagesetsWithAnyObjects);
            }
            else
            {
                // Default variant: the figures counted over background-object planes and
                // timepoints.
                EffectivePlaneCount = m_numberOfPlanesWithBGObjects;
                EffectiveTimepointCount = m_numberOfTimepointsWithBGObjects;
                EffectiveClassInfo = m_classeInfoWithBG;
                EffectiveImagesetCount = m_imagesetsWithBGObjects.Length;
                ImagesetTooltip = TrainerImagesetItem.GetTooltipFromItems(m_imagesetsWithBGObjects);
            }

            // Start is disabled when no class info exists. Otherwise it is enabled only if no
            // class reports HasError; for example, three classes with one error keep it disabled.
            m_parent.CanStartTraining = false;
            if (EffectiveClassInfo != null)
            {
                m_parent.CanStartTraining = (Array.Exists(EffectiveClassInfo, claz => claz.HasError) == false);
            }
        }
    }
}
