/*
 * Converts stored track layouts during the 2.0 migration. TrackLayoutSerializer_For_2_0 turns a
 * byte blob into sections holding spot IDs and the connections between them, and writes sections
 * and connections back into an exactly sized blob. TrackValidator_For_2_0 drops spots that have no
 * entry in the bounds dictionary, recenters and time-sorts the remaining spots, and prunes empty
 * sections and dangling connections. It then splits the layout into one TrackLayout_For_2_0 per
 * connected group of sections. Each resulting layout computes its geometry bounds, whole-track
 * bounds and child spot IDs through FillInformation.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal class Track_Migration_Info_2_0 {
        public long TrackId;
        public long GeometryId;

        public Track_Migration_Info_2_0(long trackId, long geometryId) {
            TrackId = trackId;
            GeometryId = geometryId;
        }
    }

    internal class Track_For_2_0 {
        public long Id;
        public string Name;
        public long ScopeId;
        public int Color;
        public long BackupId;
        public long[] RestorePointIds;
        public long Revision;
    }

    internal class TrackSpot_For_2_0 {
        public double X;
        public double Y;
        public double Z;
        public int T;
        public long Id;
    }

    internal class TrackSection_For_2_0 {
        /// <summary>
        /// A null spot array becomes an empty one, so later code can read Spots.Length without null
        /// checks.
        /// </summary>
        internal TrackSection_For_2_0(int id, TrackSpot_For_2_0[] spots = null) {
            Id = id;
            Spots = spots ?? new TrackSpot_For_2_0[0];
            Connections = new List<TrackConnection_For_2_0>();
        }

        public int Id { get; private set; }
        public TrackSpot_For_2_0[] Spots { get; set; }
        /// <summary>
        /// Starts empty and is filled by PreProcessConnections; the breadth-first walk in Validate
        /// reads it to find neighbouring sections.
        /// </summary>
        public List<TrackConnection_For_2_0> Connections { get; set; }
    }

    internal class TrackConnection_For_2_0 {
        public TrackSection_For_2_0 From { get; set; }
        public TrackSection_For_2_0 To { get; set; }
    }

    internal class TrackLayout_For_2_0 {
        /// <summary>
        /// Both sets compare by reference, because the element classes shown do not override
        /// equality, so two sections with the same Id are distinct members.
        /// </summary>
        public HashSet<TrackSection_For_2_0> Sections { get; private set; } = new HashSet<TrackSection_For_2_0>();
        public HashSet<TrackConnection_For_2_0> Connections { get; private set; } = new HashSet<TrackConnection_For_2_0>();
        public long BackupId;
		public long[] RestorePointIds;

        public ObjectBounds GeometryBounds { get; set; }
        public ObjectBounds CompleteTrackBounds { get; set; }
        public List<long> ChildrenIds { get; set; }

        /// <summary>
        /// Both bounds start inverted at the Int32 extremes so the first spot replaces every field;
        /// with no spots they keep these values and ChildrenIds stays empty. Each spot adds its ID
        /// to ChildrenIds once per occurrence.
        /// </summary>
        internal void FillInformation(IDictionary<long, ObjectBounds> spots) {
            GeometryBounds = new ObjectBounds(Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue);
            CompleteTrackBounds = new ObjectBounds(Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue, Int32.MaxValue, Int32.MinValue);
            ChildrenIds = new List<long>();

            foreach (var section in Sections) {
                foreach (var spot in section.Spots) {

                    // Example: spots at X 1.2 and 3.7 give X1 = 1 and X2 = 4, so the box covers
                    // every spot centre.
                    GeometryBounds.X1 = Math.Min(GeometryBounds.X1, (int)Math.Floor(spot.X));
                    GeometryBounds.X2 = Math.Max(GeometryBounds.X2, (int)Math.Ceiling(spot.X));

                    GeometryBounds.Y1 = Math.Min(GeometryBounds.Y1, (int)Math.Floor(spot.Y));
                    GeometryBounds.Y2 = Math.Max(GeometryBounds.Y2, (int)Math.Ceiling(spot.Y));

                    GeometryBounds.Z1 = Math.Min(GeometryBounds.Z1, (int)Math.Floor(spot.Z));
                    GeometryBounds.Z2 = Math.Max(GeometryBounds.Z2, (int)Math.Ceiling(spot.Z));

                    GeometryBounds.T1 = Math.Min(GeometryBounds.T1, spot.T);
                    GeometryBounds.T2 = Math.Max(GeometryBounds.T2, spot.T);

                    // Throws KeyNotFoundException if the spot ID has no bounds entry; Validate
                    // removes such spots before calling.
                    var bounds = spots[spot.Id];

                    CompleteTrackBounds.X1 = Math.Min(CompleteTrackBounds.X1, bounds.X1);
                    CompleteTrackBounds.X2 = Math.Max(CompleteTrackBounds.X2, bounds.X2);

                    CompleteTrackBounds.Y1 = Math.Min(CompleteTrackBounds.Y1, bounds.Y1);
                    CompleteTrackBounds.Y2 = Math.Max(CompleteTrackBounds.Y2, bounds.Y2);

                    CompleteTrackBounds.Z1 = Math.Min(CompleteTrackBounds.Z1, bounds.Z1);
                    CompleteTrackBounds.Z2 = Math.Max(CompleteTrackBounds.Z2, bounds.Z2);

                    // Time comes from spot.T rather than from the dictionary bounds; Validate has
                    // already set it to the spot's T1.
                    CompleteTrackBounds.T1 = Math.Min(CompleteTrackBounds.T1, spot.T);
                    CompleteTrackBounds.T2 = Math.Max(CompleteTrackBounds.T2, spot.T);

                    ChildrenIds.Add(spot.Id);
                }
            }
        }
    }

    internal class TrackLayoutSerializer_For_2_0 {
        /// <summary>
        /// The header is two bytes plus one Int32, matching the three header writes in Write.
        /// </summary>
        private const int SIZE_HEADER = 1 + 1 + 4;
        private const int SIZE_INTCOUNT = 4;
        private const int SIZE_SECTION_ID = 4;
        /// <summary>
        /// One spot as written by WriteSpot: an Int64 Id, an Int32 T and three doubles, 36 bytes.
        /// </summary>
        private const int SIZE_SPOT = 8 + 4 + 8 + 8 + 8;
        private const int SIZE_CONNECTION = 2*4;

        /// <summary>
        /// Null or empty data leaves both sets unchanged; the results are added to the caller's
        /// sets.
        /// </summary>
        public static void Read(byte[] data, HashSet<TrackSection_For_2_0> sections, HashSet<TrackConnection_For_2_0> connections) {
            if (data == null || data.Length == 0) { return; }

            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms)) {
                var layoutReader = new TrackLayoutSerializer_For_2_0();
                layoutReader.ReadLayout(reader, sections, connections);
            }
        }

        /// <summary>
        /// Reads, with no header: the section count, then per section an Int32 id, a spot count and
        /// that many Int64 spot IDs, then a connection count and pairs of Int32 section ids. Only
        /// spot IDs are read, so coordinates and time keep their defaults.
        /// </summary>
        private void ReadLayout(BinaryReader reader, HashSet<TrackSection_For_2_0> sectionList, HashSet<TrackConnection_For_2_0> connectionList) {
            var sectionCount = reader.ReadInt32();
            var sectionIdIndices = new Dictionary<int, TrackSection_For_2_0>(sectionCount);
            for (int i = 0; i < sectionCount; i++) {
                var id = reader.ReadInt32();
                var spotCount = reader.ReadInt32();
                var spots = new TrackSpot_For_2_0[spotCount];
                for (int j = 0; j < spotCount; j++) {
                    spots[j] = new TrackSpot_For_2_0 {
                        Id = reader.ReadInt64(),
                    };
                }

                // A repeated section id is still read so the stream advances, but only the first
                // occurrence is kept.
                if (!sectionIdIndices.ContainsKey(id)) {
                    var section = new TrackSection_For_2_0(id, spots);
                    sectionList.Add(section);
                    sectionIdIndices.Add(id, section);
                }
            }

            {
                var connectionCount = reader.ReadInt32();
                for (int i = 0; i < connectionCount; i++) {
                    var from = reader.ReadInt32();
                    var to = reader.ReadInt32();

                    TrackSection_For_2_0 fromSec, toSec;
                    // Self-loops and connections naming an id not seen among the sections are
                    // skipped; duplicate pairs each become a separate connection object.
                    if (from != to && sectionIdIndices.TryGetValue(from, out fromSec) && sectionIdIndices.TryGetValue(to, out toSec)) {
                        connectionList.Add(new TrackConnection_For_2_0 {
                            From = fromSec,
                            To = toSec
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The buffer is sized exactly from the same counts the writers use, and a MemoryStream
        /// over a fixed array cannot grow, so a size mismatch would throw instead of resizing.
        /// Example: one section with two spots and one connection gives 6 + (4 + 4 + 4 + 72) + (4 +
        /// 8) = 102 bytes.
        /// </summary>
        public static byte[] Write(HashSet<TrackSection_For_2_0> sections, HashSet<TrackConnection_For_2_0> connections) {
            var bufferSize = SIZE_HEADER
                + GetBufferSize(sections)
                + GetBufferSize(connections);

            var buffer = new byte[bufferSize];

            using (var ms = new MemoryStream(buffer))
            using (var writer = new BinaryWriter(ms)) {
                var layoutWriter = new TrackLayoutSerializer_For_2_0();
                writer.Write((byte)1);
                writer.Write((byte)0);
                writer.Write((Int32)0);

                layoutWriter.WriteSections(writer, sections);
                layoutWriter.WriteConnections(writer, connections);
            }

            return buffer;
        }

        /// <summary>
        /// A null set is written as a zero count, which GetBufferSize also reserves.
        /// </summary>
        private void WriteSections(BinaryWriter writer, HashSet<TrackSection_For_2_0> sections) {
            if (sections != null) {
                writer.Write(sections.Count);
                foreach (var section in sections) {
                    writer.Write(section.Id);
                    writer.Write(section.Spots.Length);
                    foreach (var spot in section.Spots) {
                        WriteSpot(writer, spot);
                    }
                }
            }
            else {
                writer.Write((Int32)0);
            }
        }

        private void WriteSpot(BinaryWriter writer, TrackSpot_For_2_0 spot) {
            writer.Write(spot.Id);
            writer.Write((Int32)spot.T);
            writer.Write(spot.X);
            writer.Write(spot.Y);
            writer.Write(spot.Z);
        }

        private void WriteConnections(BinaryWriter writer, HashSet<TrackConnection_For_2_0> connections) {
            if (connections != null) {
                writer.Write(connections.Count);
                foreach (var connection in connections) {
                    // Connections are stored by section Id, so a reader resolves them through the
                    // section ids written above.
                    writer.Write(connection.From.Id);
                    writer.Write(connection.To.Id);
                }
            }
            else {
                writer.Write((Int32)0);
            }
        }

        private static int GetBufferSize(HashSet<TrackSection_For_2_0> sections) {
            int size = 0;

            size += SIZE_INTCOUNT; // count of sections
            if (sections != null) {
                foreach (var section in sections) {
                    size += SIZE_SECTION_ID;
                    size += SIZE_INTCOUNT; // count of spots
                    size += section.Spots.Length * SIZE_SPOT;
                }
            }

            return size;
        }

        private static int GetBufferSize(HashSet<TrackConnection_For_2_0> connections) {
            int size = 0;

            size += SIZE_INTCOUNT; // count of connections
            if (connections != null) {
                size += connections.Count * SIZE_CONNECTION;
            }

            return size;
        }
    }

    internal class TrackValidator_For_2_0 {
        /// <summary>
        /// Runs lazily as an iterator, so the layout is changed only when the result is enumerated.
        /// A null layout or one without sections yields nothing. The input's sections and spots are
        /// modified in place and reused in the output layouts.
        /// </summary>
        public static IEnumerable<TrackLayout_For_2_0> Validate(TrackLayout_For_2_0 layout, IDictionary<long, ObjectBounds> spots) {
            if (layout != null) {

                if (layout.Sections.Count == 0) yield break;

                // remove spots without geometry
                foreach (var section in layout.Sections) {
                    section.Spots = section.Spots.Where(spot => spots.ContainsKey(spot.Id)).ToArray();

                    // update center positions
                    foreach (var spot in section.Spots) {
                        var bounds = spots[spot.Id];
                        // Each spot's position becomes the midpoint of its bounds and its time
                        // becomes the start time T1, replacing whatever the blob carried.
                        spot.X = (bounds.X1 + bounds.X2) / 2;
                        spot.Y = (bounds.Y1 + bounds.Y2) / 2;
                        spot.Z = (bounds.Z1 + bounds.Z2) / 2;
                        spot.T = bounds.T1;
                    }

                    // sort them by time
                    section.Spots = section.Spots.OrderBy(spot => spot.T).ToArray();
                }

                // remove all sections without spots
                layout.Sections.RemoveWhere(section => section.Spots.Length == 0);

                // remove all connections without from/to-sections
                layout.Connections.RemoveWhere(c => !layout.Sections.Contains(c.From) || !layout.Sections.Contains(c.To));


                // Breadth-first search over sections through their connection lists. Each
                // unvisited start section begins a new track, so every connected component becomes
                // one yielded layout. Example: sections A, B and C with one connection A-B yield
                // {A, B} with that connection, then {C}.
                var visitedSections = new HashSet<TrackSection_For_2_0>();
                var visitedConnections = new HashSet<TrackConnection_For_2_0>();

                PreProcessConnections(layout.Sections, layout.Connections);

                foreach (var section in layout.Sections) {
                    if (!visitedSections.Contains(section)) {
                        var track = new TrackLayout_For_2_0();
                        var unvisited = new Queue<TrackSection_For_2_0>();

                        unvisited.Enqueue(section);
                        while (unvisited.Count > 0) {
                            var node = unvisited.Dequeue();
                            if (!visitedSections.Contains(node)) {
                                visitedSections.Add(node);
                                track.Sections.Add(node);
                                foreach (var connection in node.Connections) {
                                    if (!visitedConnections.Contains(connection)) {
                                        visitedConnections.Add(connection);
                                        track.Connections.Add(connection);

                                        // Connections are undirected for the walk, which continues
                                        // to whichever end is not the current node.
                                        var unvisitedSection = node == connection.From ? connection.To : connection.From;
                                        unvisited.Enqueue(unvisitedSection);
                                    }
                                }
                            }
                        }

                        // After the filtering above, every remaining spot has a dictionary entry,
                        // so the lookups in FillInformation find their keys.
                        track.FillInformation(spots);

                        yield return track;
                    }
                }
            }
        }

        /// <summary>
        /// Registers each connection on both end sections so the search can walk from either side.
        /// The lists are appended to, not cleared, so a section keeps any entries it already had.
        /// </summary>
        private static void PreProcessConnections(HashSet<TrackSection_For_2_0> sections, HashSet<TrackConnection_For_2_0> connections) {
            foreach (var connection in connections) {
                if (sections.Contains(connection.From)) {
                    connection.From.Connections.Add(connection);
                }
                if (sections.Contains(connection.To)) {
                    connection.To.Connections.Add(connection);
                }
            }
        }
    }
}
