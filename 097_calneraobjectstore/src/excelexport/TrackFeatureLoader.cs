/*
 * Gathers the tracks to export and the objects in each, then builds feature values for one track
 * at a time. The three factory methods differ only in which ids are treated as tracks and which as
 * segments. LoadTracks turns both lists into TrackInfo rows ordered by track id, sorts each row's
 * objects by start frame and records the overall frame range. RowCount, the frame range and Fetch
 * all read what LoadTracks built, so it has to run first.
 */
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace calnera.objectstore.excelexport
{
    [DebuggerDisplay("Id={Id},Name={Name}")]
    internal class TrackInfo
    {
        public long Id;
        public string Name;
        public List<ObjectInfo> Objects;
    }

    /// <summary>
    /// Objects compare by start frame T1 only. List.Sort and BinarySearch use this comparison.
    /// </summary>
    [DebuggerDisplay("Id={Id},T1={T1}")]
    internal class ObjectInfo : IComparable<ObjectInfo>
    {
        public long Id;
        public int T1;

        public int CompareTo(ObjectInfo other)
        {
            return T1.CompareTo(other.T1);
        }
    }

    /// <summary>
    /// One fetched track: Values[i] is the feature instance for TrackInfo.Objects[i].
    /// </summary>
    internal class TrackExportRow
    {
        public int Row;
        public TrackInfo TrackInfo;
        public IFeature[] Values;
    }

    internal class TrackFeatureLoader : ExportFeatureLoader
    {
        long[] m_trackIds;
        long[] m_segmentIds;

        ExportFeature[] m_exportFeatures;
        TrackInfo[] m_rows;
        /// <summary>
        /// Smallest and largest object start frame over all rows. Both are 0 when no track has any
        /// objects.
        /// </summary>
        int m_firstFrame;
        int m_lastFrame;

        public static TrackFeatureLoader FromTracks(IFeatureContext featureContext, long[] trackIds, IEnumerable<ExportFeature> exportFeatures)
        {
            return new TrackFeatureLoader(featureContext, exportFeatures) { 
                m_trackIds = trackIds, 
                m_segmentIds = []
            };
        }

        public static TrackFeatureLoader FromSegments(IFeatureContext featureContext, long[] segmentIds, IEnumerable<ExportFeature> exportFeatures)
        {
            return new TrackFeatureLoader(featureContext, exportFeatures) { 
                m_trackIds = [], 
                m_segmentIds = segmentIds
            };
        }

        /// <summary>
        /// Passes the same ids both ways. Each id is used as a track if it is a TrackObject, and
        /// each is also looked up as a segment to find its track parents.
        /// </summary>
        public static TrackFeatureLoader FromUnknown(IFeatureContext featureContext, long[] objectIds, IEnumerable<ExportFeature> exportFeatures)
        {
            return new TrackFeatureLoader(featureContext, exportFeatures)
            {
                m_trackIds = objectIds,
                m_segmentIds = objectIds
            };
        }

        protected TrackFeatureLoader(IFeatureContext featureContext, IEnumerable<ExportFeature> exportFeatures)
            : base(featureContext)
        {
            // Resolves the requested features once and passes their descriptors to the context
            // before any instance is created.
            m_exportFeatures = ExportFeature.Resolve(exportFeatures);
            FeatureContext.SetRequiredParts(m_exportFeatures.Select(x => x.Descriptor).ToArray());
        }

        public int RowCount => m_rows.Length;

        /// <summary>
        /// Inclusive frame span. Example: first frame 3 and last frame 10 give 8 columns.
        /// </summary>
        public int ColumnCount => m_lastFrame - m_firstFrame + 1;

        public int FirstFrame => m_firstFrame;

        public int LastFrame => m_lastFrame;

        public int FeatureCount => m_exportFeatures.Length;

        public ExportFeature GetFeature(int page)
        {
            return m_exportFeatures[page];
        }

        /// <summary>
        /// Creates one feature instance per object of the track, so the work grows with track
        /// length. Caching is left to the page, which keeps only the last row.
        /// </summary>
        public TrackExportRow Fetch(IFeatureDescriptor<IFeature> feature, int row)
        {
            var trackInfo = m_rows[row];
            TrackExportRow exportRow = new TrackExportRow();
            exportRow.Row = row;
            exportRow.TrackInfo = trackInfo;
            exportRow.Values = new IFeature[trackInfo.Objects.Count];
            for (int i = 0; i < trackInfo.Objects.Count; i++)
            {
                exportRow.Values[i] = feature.CreateInstance(FeatureContext, trackInfo.Objects[i].Id, Token);
            }
            return exportRow;
        }

        /// <summary>
        /// Builds the rows only once. Later calls return straight away because m_rows is already
        /// set.
        /// </summary>
        public void LoadTracks()
        {
            if (m_rows != null)
            {
                return;
            }
            var commands = FeatureContext.GetCommands();
            Dictionary<long, TrackInfo> trackMap = new Dictionary<long, TrackInfo>();

            // OfType skips ids that are not tracks. Each track's children become its objects, each
            // with its start frame.
            foreach (var track in commands.GetObjects(m_trackIds).OfType<TrackObject>())
            {
                var info = commands.GetObjects(commands.GetChildrenIds(track.Id))
                    .Select(obj => new ObjectInfo() { Id = obj.Id, T1 = obj.Bounds.T1 })
                    .ToList();

                trackMap[track.Id] = new TrackInfo() { Id = track.Id, Name = track.Name, Objects = info };
            }
         
            // A segment is added to every track parent it has. A parent not yet in the map is
            // created with its name and an empty object list.
            foreach (var segment in commands.GetObjects(m_segmentIds))
            {
                var info = new ObjectInfo() { Id = segment.Id, T1 = segment.Bounds.T1 };
                foreach (var trackParent in commands.GetTrackParents(segment.Id))
                {
                    if (!trackMap.TryGetValue(trackParent, out TrackInfo track))
                    {
                        track = new TrackInfo {
                            Id = trackParent, 
                            Name = commands.GetObject(trackParent).Name,
                            Objects = [] 
                        };
                        trackMap.Add(trackParent, track);
                    }
                    track.Objects.Add(info);
                }
            }
    
            m_rows = trackMap.Values.OrderBy(x => x.Id).ToArray();
            
            // The bounds start at the extremes so the first object found sets both. Example:
            // tracks spanning frames 3 to 7 and 5 to 10 give 3 and 10.
            m_firstFrame = int.MaxValue;
            m_lastFrame = int.MinValue;

            foreach (var track in m_rows)
            {
                // Sorting puts the lowest and highest T1 at the ends of each list. It also
                // prepares each list for the binary search in TrackExportDataPage.
                track.Objects.Sort();
                if(track.Objects.Count > 0)
                {
                    m_firstFrame = Math.Min(m_firstFrame, track.Objects[0].T1);
                    m_lastFrame = Math.Max(m_lastFrame, track.Objects[track.Objects.Count - 1].T1);
                }
            }

            // With no objects anywhere, both bounds fall back to frame 0, so FirstFrame is a real
            // frame number and ColumnCount is 1.
            if(m_firstFrame == int.MaxValue && m_lastFrame == int.MinValue)
            {
                m_firstFrame = 0;
                m_lastFrame = 0;
            }
        }
    }
}
