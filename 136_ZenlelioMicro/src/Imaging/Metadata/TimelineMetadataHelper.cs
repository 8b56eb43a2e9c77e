/*
 * Finds timeline tracks whose name contains a fixed recording marker, and either exposes their
 * timeline elements or reports whether an image has such a track.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata;

public static class TimelineMetadataHelper
{
    private static readonly string LinkamRecording = "LinkamRecording";

    public static IEnumerable<TimelineElementMetadataCollection> GetLinkamTimelineElementCollections(ImageMetadataStore metadataStore)
    {
        // A null store, or one without timeline tracks, yields an empty sequence rather than null.
        if (metadataStore != null && metadataStore.Information.HasTimelineTracks)
        {
            // The query is lazy, so tracks are filtered only when the result is enumerated; the
            // name match uses string Contains, which is ordinal and case-sensitive.
            return metadataStore.Information.TimelineTracks
                .Where(track => track.Name != null && track.Name.Contains(LinkamRecording) && track.HasTimelineElements)
                .Select(track => track.TimelineElements);
        }
        return Enumerable.Empty<TimelineElementMetadataCollection>();
    }

    public static bool IsLinkamImage(ImageDocument image)
    {
        if (image == null)
            return false;

        var imageMetadataStore = image.Metadata;
        // Each check returns false early, so a missing image, information block or track list all
        // count as not matching.
        if (!imageMetadataStore.HasInformation)
            return false;

        if (!imageMetadataStore.Information.HasTimelineTracks)
            return false;

        return imageMetadataStore.Information.TimelineTracks.Any(n => n.Name != null && n.Name.Contains(LinkamRecording));
    }
}
