/*
 * Converts SmlmViewerSettingsMetadata to and from a tree of IXStorage nodes, with one child node
 * per settings section: renderer, filter options (with a nested XY filter), drift correction,
 * grouping, outlier removal and live processing. LoadFromXml builds a fresh metadata object and
 * fills a section only when that section's node is found, using a fallback for each element
 * missing inside a found node. SaveToXml writes every section under a node keyed
 * SmlmViewerSettings that it adds to the given storage, or removes that node when the metadata is
 * null. Both methods share the key constants, so a key changes for reading and writing together.
 */
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Many element names come from nameof on the persistable record properties. Renaming such a
    /// property also renames the stored element, and values stored under the old name then load as
    /// their fallbacks.
    /// </summary>
    public static class SmlmViewerSettingsMetadataXmlPersister
    {
        /// <summary>Key of the SmlmViewerSettingsMetadata node.</summary>
        const string SmlmViewerSettingsMetadataKey = "SmlmViewerSettings";

        /// <summary>Key of the SmlmRendererSettings node.</summary>
        const string RendererSettingsKey = "SmlmRendererSettings";

        /// <summary>Key of the FilterOptionsSettings node.</summary>
        const string FilterOptionsSettingsKey = "SmlmFilterOptionsSettings";

        /// <summary>Key of the DriftCorrectionSettings node.</summary>
        const string DriftCorrectionSettingsKey = "DriftCorrectionSettings";

        /// <summary>Key of the GroupingSettings node.</summary>
        const string GroupingSettingsKey = "GroupingSettings";

        /// <summary>Key of the LiveSettings node.</summary>
        const string LiveSettingsKey = "LiveSettings";

        /// <summary>Key of the ExpansionFactor element node.</summary>
        const string ExpansionFactorElementName = nameof(PersistableSmlmRendererSettings.ExpansionFactor);

        /// <summary>Key of the Pixel resolution element node.</summary>
        const string PixelResolutionElementName = nameof(PersistableSmlmRendererSettings.PixelResolution);

        /// <summary>Key of the Z Slice Thickness element node.</summary>
        const string ZSliceThicknessElementName = nameof(PersistableSmlmRendererSettings.ZSliceThickness);

        /// <summary>Key of the SelectedRenderMode element node.</summary>
        const string SelectedRenderModeElementName = nameof(PersistableSmlmRendererSettings.SelectedRenderMode);

        /// <summary>Key of the UseAutoDynamicRange element node.</summary>
        const string UseAutoDynamicRangeElementName = nameof(PersistableSmlmRendererSettings.UseAutoDynamicRange);

        /// <summary>Key of the AutoDynamicRange element node.</summary>
        const string AutoDynamicRangeElementName = nameof(PersistableSmlmRendererSettings.AutoDynamicRange);

        /// <summary>Key of the CaptureRadius element node.</summary>
        const string CaptureRadiusKey = nameof(PersistableSmlmGroupingSettings.CaptureRadius);

        /// <summary>Key of the MaxOffGap element node.</summary>
        const string MaxOffGapKey = nameof(PersistableSmlmGroupingSettings.MaxOffGap);

        /// <summary>Key of the MaxOnTime element node.</summary>
        const string MaxOnTimeKey = nameof(PersistableSmlmGroupingSettings.MaxOnTime);

        /// <summary>Key of the FeatureSize element node.</summary>
        const string FeatureSizeKey = nameof(PersistableSmlmLiveSettings.FeatureSize);

        /// <summary>Key of the PeakQuality element node.</summary>
        const string PeakQualityKey = nameof(PersistableSmlmLiveSettings.PeakQuality);

        /// <summary> Key of the Segments element node. </summary>
        const string SegmentsElementName = "Segments";

        /// <summary> Key of the Filter element node. </summary>
        const string FilterElementKey = "FilterElement";

        /// <summary> Key of the Id element node. </summary>
        const string IdKey = "Id";

        /// <summary> Key of the IsActive element node. </summary>
        const string IsActiveKey = "IsActive";

        /// <summary> Key of the Start element node. </summary>
        const string StartKey = "Start";

        /// <summary> Key of the End element node. </summary>
        const string EndKey = "End";

        /// <summary>Key of the XyFilter node.</summary>
        const string XyFilterKey = "XYFilterElement";

        /// <summary>Key of the BoundsLowerX element node.</summary>
        const string BoundsLowerX = "BoundsLowerX";

        /// <summary>Key of the BoundsUpperX element node.</summary>
        const string BoundsUpperX = "BoundsUpperX";

        /// <summary>Key of the BoundsLowerY element node.</summary>
        const string BoundsLowerY = "BoundsLowerY";

        /// <summary>Key of the BoundsUpperY element node.</summary>
        const string BoundsUpperY = "BoundsUpperY";

        /// <summary>Key of the UseXyFilter element node.</summary>
        const string UseXyFilter = "UseXyFilter";

        /// <summary>Key of the RemoveOutliers node.</summary>
        const string RemoveOutliersKey = "RemoveOutliersElement";

        /// <summary>Key of the RemoveOutliersRadius element node.</summary>
        const string RemoveOutliersRadius = "RemoveOutliersRadius";

        /// <summary>Key of the RemoveOutliersThreshold element node.</summary>
        const string RemoveOutliersThreshold = "RemoveOutliersThreshold";

        /// <summary>Key of the UseRemoveOutliersFilter element node.</summary>
        const string UseRemoveOutliersFilter = "UseRemoveOutliersFilter";

        /// <summary>Reads <see cref="SmlmViewerSettingsMetadata"/> from an XML formatted storage object.</summary>
        public static SmlmViewerSettingsMetadata LoadFromXml(IXStorage st)
        {
            // A section whose node is missing keeps the values this new instance starts with; only
            // sections whose nodes are present overwrite them.
            SmlmViewerSettingsMetadata smlmViewerSettingsMetadata = new SmlmViewerSettingsMetadata();

            // Section nodes are looked up as direct children of st, while SaveToXml places them
            // under an added SmlmViewerSettings node. For the sections to be found here, st has to
            // be the node that holds them, such as the one SaveToXml adds.
            IXStorage rendererXStorage = st.GetElement(RendererSettingsKey);
            if (rendererXStorage is not null)
            {
                // Each element missing inside a present renderer node falls back on its own:
                // numbers to 0.0, the render mode to an empty string and the auto flag to false. A
                // partial node therefore still yields fully set renderer values.
                smlmViewerSettingsMetadata.SmlmRendererSettings.ExpansionFactor = rendererXStorage.GetElementValue(ExpansionFactorElementName, 0.0);
                smlmViewerSettingsMetadata.SmlmRendererSettings.PixelResolution = rendererXStorage.GetElementValue(PixelResolutionElementName, 0.0);
                smlmViewerSettingsMetadata.SmlmRendererSettings.ZSliceThickness = rendererXStorage.GetElementValue(ZSliceThicknessElementName, 0.0);
                smlmViewerSettingsMetadata.SmlmRendererSettings.SelectedRenderMode = rendererXStorage.GetElementValue(SelectedRenderModeElementName, string.Empty);
                smlmViewerSettingsMetadata.SmlmRendererSettings.UseAutoDynamicRange = rendererXStorage.GetElementValue(UseAutoDynamicRangeElementName, false);
                smlmViewerSettingsMetadata.SmlmRendererSettings.AutoDynamicRange = rendererXStorage.GetElementValue(AutoDynamicRangeElementName, 0.0);
            }

            // The XY filter node is read only from inside this filter options node. Without filter
            // options, neither the filter list nor the XY bounds are touched.
            IXStorage filterXStorage = st.GetElement(FilterOptionsSettingsKey);
            if (filterXStorage is not null)
            {
                // Every FilterElement child becomes one list entry, in the order GetElements
                // yields them. Entries are appended without any check on Id, so two nodes with the
                // same Id give two entries.
                foreach (IXStorage filterElementXStorage in filterXStorage.GetElements(FilterElementKey))
                {
                    // A missing Id stays null, and a missing Start or End becomes 0.0. For
                    // example, a node holding only IsActive true gives an active filter spanning
                    // 0.0 to 0.0.
                    smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.FilterElements.Add(new SmlmPersistableFilterElement
                    {
                        Id = filterElementXStorage.GetElementValue(IdKey, default(string)),
                        IsActive = filterElementXStorage.GetElementValue(IsActiveKey, false),
                        Start = filterElementXStorage.GetElementValue(StartKey, default(double)),
                        End = filterElementXStorage.GetElementValue(EndKey, default(double))
                    });
                }

                // When the XY filter node is absent, the existing bounds and UseXyFilter value of
                // the new instance are left as they are.
                IXStorage? xyFilterElementXStorage = filterXStorage.GetElement(XyFilterKey);
                if (xyFilterElementXStorage is not null)
                {
                    // The lower and upper values are passed in that order, mirroring SaveToXml,
                    // which writes XyFilterXBounds.Min as BoundsLowerX and Max as BoundsUpperX.
                    // Absent bounds read as 0.0.
                    smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterXBounds =
                        new Range<double>(xyFilterElementXStorage.GetElementValue(BoundsLowerX, default(double)),
                            xyFilterElementXStorage.GetElementValue(BoundsUpperX, default(double)));
                    smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterYBounds =
                        new Range<double>(xyFilterElementXStorage.GetElementValue(BoundsLowerY, default(double)),
                           xyFilterElementXStorage.GetElementValue(BoundsUpperY, default(double)));
                    // UseXyFilter falls back to false, so a node that stores bounds but no flag
                    // loads with the XY filter off.
                    smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.UseXyFilter = xyFilterElementXStorage.GetElementValue(UseXyFilter, false);
                }
            }

            IXStorage driftCorrectionXStorage = st.GetElement(DriftCorrectionSettingsKey);
            if (driftCorrectionXStorage is not null)
            {
                // Without a Segments element, the segment count becomes 0.
                smlmViewerSettingsMetadata.SmlmDriftCorrectionSettings.Segments = driftCorrectionXStorage.GetElementValue(SegmentsElementName, default(int));
            }

            IXStorage? groupingSettingsXStorage = st.GetElement(GroupingSettingsKey);
            if (groupingSettingsXStorage is not null)
            {
                // Unlike the renderer section, grouping uses nonzero fallbacks. A present node
                // missing all three elements yields capture radius 10.0, max off gap 10 and max on
                // time 5.
                smlmViewerSettingsMetadata.SmlmGroupingSettings.CaptureRadius = groupingSettingsXStorage.GetElementValue(CaptureRadiusKey, 10.0);
                smlmViewerSettingsMetadata.SmlmGroupingSettings.MaxOffGap = groupingSettingsXStorage.GetElementValue(MaxOffGapKey, 10);
                smlmViewerSettingsMetadata.SmlmGroupingSettings.MaxOnTime = groupingSettingsXStorage.GetElementValue(MaxOnTimeKey, 5);
            }

            IXStorage? removeOutliersFilterXStorage = st.GetElement(RemoveOutliersKey);
            if (removeOutliersFilterXStorage is not null)
            {
                // The fallback 50.0 is a double, matching the double RemoveOutliersRadius
                // property.
                smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.RemoveOutliersRadius = removeOutliersFilterXStorage.GetElementValue(RemoveOutliersRadius, 50.0);
                // A missing threshold becomes 3 and a missing flag becomes false, so outlier
                // removal stays off unless the flag is stored as true.
                smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.RemoveOutliersThreshold = removeOutliersFilterXStorage.GetElementValue(RemoveOutliersThreshold, 3);
                smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.UseRemoveOutliers = removeOutliersFilterXStorage.GetElementValue(UseRemoveOutliersFilter, false);
            }

            IXStorage? smlmLiveSettingsXStorage = st.GetElement(LiveSettingsKey);
            if (smlmLiveSettingsXStorage is not null)
            {
                // When these elements are absent from a present LiveSettings node, the fallbacks
                // are feature size 9 and peak quality 6.0.
                smlmViewerSettingsMetadata.SmlmLiveProcessingSettings.FeatureSize = smlmLiveSettingsXStorage.GetElementValue(FeatureSizeKey, 9);
                smlmViewerSettingsMetadata.SmlmLiveProcessingSettings.PeakQuality = smlmLiveSettingsXStorage.GetElementValue(PeakQualityKey, 6.0);
            }

            // Each call returns a separate new object, so changes a caller makes to it do not
            // reach other loaded results.
            return smlmViewerSettingsMetadata;
        }

        /// <summary>Write <see cref="SmlmViewerSettingsMetadata"/> to an XML formatted storage object.</summary>
        public static void SaveToXml(IXStorage st, SmlmViewerSettingsMetadata smlmViewerSettingsMetadata)
        {
            // A null metadata removes the stored SmlmViewerSettings node instead of writing an
            // empty one, so a later lookup of that key finds nothing.
            if (smlmViewerSettingsMetadata is null)
            {
                st.RemoveElement(SmlmViewerSettingsMetadataKey);
                return;
            }

            // All sections are nested below this node and each is written unconditionally. A saved
            // tree therefore contains every section node, and reading it back relies on no
            // section-level fallback.
            IXStorage smlmViewerXStorage = st.AddElement(SmlmViewerSettingsMetadataKey);
            // The renderer values are written under the same element names LoadFromXml reads,
            // including SelectedRenderMode, which is passed as it stands.
            IXStorage rendererXStorage = smlmViewerXStorage.AddElement(RendererSettingsKey);
            rendererXStorage.AddElementValue(ExpansionFactorElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.ExpansionFactor);
            rendererXStorage.AddElementValue(PixelResolutionElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.PixelResolution);
            rendererXStorage.AddElementValue(ZSliceThicknessElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.ZSliceThickness);
            rendererXStorage.AddElementValue(SelectedRenderModeElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.SelectedRenderMode);
            rendererXStorage.AddElementValue(UseAutoDynamicRangeElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.UseAutoDynamicRange);
            rendererXStorage.AddElementValue(AutoDynamicRangeElementName, smlmViewerSettingsMetadata.SmlmRendererSettings.AutoDynamicRange);

            // The XY filter node is added after the filter elements inside this same parent, which
            // is where LoadFromXml looks for it.
            IXStorage smlmViewerFilterOptionsSettingsXStorage = smlmViewerXStorage.AddElement(FilterOptionsSettingsKey);
            // Filter elements are written in list order as repeated FilterElement children. An
            // empty list writes no children, but the filter options node and its XY filter node
            // are still written.
            foreach (SmlmPersistableFilterElement filterElement in smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.FilterElements)
            {
                IXStorage filterElementXStorage = smlmViewerFilterOptionsSettingsXStorage.AddElement(FilterElementKey);
                filterElementXStorage.AddElementValue(IdKey, filterElement.Id);
                filterElementXStorage.AddElementValue(IsActiveKey, filterElement.IsActive);
                filterElementXStorage.AddElementValue(StartKey, filterElement.Start);
                filterElementXStorage.AddElementValue(EndKey, filterElement.End);
            }

            // Each bounds range is stored as two scalar elements, lower and upper, so LoadFromXml
            // rebuilds each Range from a pair of elements.
            IXStorage xyFilterOptionsXStorage = smlmViewerFilterOptionsSettingsXStorage.AddElement(XyFilterKey);
            xyFilterOptionsXStorage.AddElementValue(BoundsLowerX, smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterXBounds.Min);
            xyFilterOptionsXStorage.AddElementValue(BoundsUpperX, smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterXBounds.Max);
            xyFilterOptionsXStorage.AddElementValue(BoundsLowerY, smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterYBounds.Min);
            xyFilterOptionsXStorage.AddElementValue(BoundsUpperY, smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.XyFilterYBounds.Max);
            xyFilterOptionsXStorage.AddElementValue(UseXyFilter, smlmViewerSettingsMetadata.SmlmFilterOptionsSettings.UseXyFilter);

            // Only the segment count is stored for drift correction.
            IXStorage smlmDriftCorrectionXStorage = smlmViewerXStorage.AddElement(DriftCorrectionSettingsKey);
            smlmDriftCorrectionXStorage.AddElementValue(SegmentsElementName, smlmViewerSettingsMetadata.SmlmDriftCorrectionSettings.Segments);

            // Grouping, outlier removal and live settings are written under the names LoadFromXml
            // reads, so stored values replace the nonzero fallbacks on reload.
            IXStorage smlmViewerGroupingSettingsXStorage = smlmViewerXStorage.AddElement(GroupingSettingsKey);
            smlmViewerGroupingSettingsXStorage.AddElementValue(CaptureRadiusKey, smlmViewerSettingsMetadata.SmlmGroupingSettings.CaptureRadius);
            smlmViewerGroupingSettingsXStorage.AddElementValue(MaxOffGapKey, smlmViewerSettingsMetadata.SmlmGroupingSettings.MaxOffGap);
            smlmViewerGroupingSettingsXStorage.AddElementValue(MaxOnTimeKey, smlmViewerSettingsMetadata.SmlmGroupingSettings.MaxOnTime);

            // The UseRemoveOutliers property is stored under the UseRemoveOutliersFilter element
            // name, which is also the name LoadFromXml reads it from.
            IXStorage smlmRemoveOutliersXStorage = smlmViewerXStorage.AddElement(RemoveOutliersKey);
            smlmRemoveOutliersXStorage.AddElementValue(RemoveOutliersRadius, smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.RemoveOutliersRadius);
            smlmRemoveOutliersXStorage.AddElementValue(RemoveOutliersThreshold, smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.RemoveOutliersThreshold);
            smlmRemoveOutliersXStorage.AddElementValue(UseRemoveOutliersFilter, smlmViewerSettingsMetadata.SmlmRemoveOutliersSettings.UseRemoveOutliers);

            // The live section is the last one written; nothing below depends on the order of
            // sections, since LoadFromXml looks each one up by key.
            IXStorage smlmLiveSettingsXStorage = smlmViewerXStorage.AddElement(LiveSettingsKey);
            smlmLiveSettingsXStorage.AddElementValue(FeatureSizeKey, smlmViewerSettingsMetadata.SmlmLiveProcessingSettings.FeatureSize);
            smlmLiveSettingsXStorage.AddElementValue(PeakQualityKey, smlmViewerSettingsMetadata.SmlmLiveProcessingSettings.PeakQuality);
        }
    }
}
