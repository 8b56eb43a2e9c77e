/*
 * Holds a scripted track section as an integer id plus an ordered, mutable list of segment ids.
 * ScriptTrack reads both to find or add the matching layout section, and writes the resulting
 * layout id back through the Id setter.
 */
using System.Collections.Generic;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects
{
    [ScriptingType("calnera_objects.TrackSection")]
    [ScriptingDoc("This type represents a track section.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class ScriptTrackSection
    {
        /// <summary>
        /// Stays 0 for sections built with the parameterless constructor unless it is set later, as
        /// ScriptTrack.ConnectSections does.
        /// </summary>
        private int id;
        private List<long> segments = new List<long>();

        public ScriptTrackSection() { }
        public ScriptTrackSection(int id) {
            this.id = id;
        }

        /// <summary>
        /// Returns the live list, not a copy. Its order matters because ScriptTrack compares
        /// segments position by position.
        /// </summary>
        public List<long> Segments {
            [ScriptingIgnore]
            get => this.segments;
        }
        public int Id {
            [ScriptingIgnore]
            get => this.id;
            [ScriptingIgnore]
            set => this.id = value;
        }
        
        /// <summary>
        /// Because only ids count, two sections made with the parameterless constructor are equal
        /// while both ids are still 0, whatever their segments.
        /// </summary>
        [ScriptingIgnore]
        public override bool Equals(object obj) {
            // Equality compares ids only, and GetHashCode is derived from the id as well.
            return (obj is ScriptTrackSection section) ? this.id == section.id : false;
        }

        [ScriptingIgnore]
        public override int GetHashCode() {
            return this.id.GetHashCode();
        }
        
        [ScriptingName("add_segment")]
        [ScriptingDoc(@"Adds a segment to the track section.

:param segment_id: ID of segment to add to the section.")]
        public void AddSegment(long segment_id)
        {
            // Duplicates are kept; the list is not checked before adding.
            segments.Add(segment_id);
        }
        
        [ScriptingName("add_segments")]
        [ScriptingDoc(@"Adds all the given segments to the track section.

:param segment_ids: IDs of segments to add to the section.")]
        public void AddSegments(long[] segment_ids)
        {
            segments.AddRange(segment_ids);
        }
        
        [ScriptingName("remove_segment")]
        [ScriptingDoc(@"Remove a segment from the track section.

:param segment_id: The ID of the segment to remove from the section.")]
        public void RemoveSegment(long segment_id)
        {
            // List.Remove deletes only the first occurrence and does nothing if the id is absent.
            segments.Remove(segment_id);
        }
        
        [ScriptingName("get_segments")]
        [ScriptingDoc(@"Gets all segments belonging to this section

:return: An array of segment IDs belonging to this TrackSection.")]
        public long[] GetSegments()
        {
            // Returns a copy, so changing the array leaves the section unchanged.
            return segments.ToArray();
        }

        /// <summary>
        /// Example: segments 4 and 9 give "TrackSection:{4, 9}". With no segments the
        /// trailing-separator trim is skipped and the result is "TrackSection:{}".
        /// </summary>
        public override string ToString()
        {
            var res = "TrackSection:{";
            foreach (var seg in this.segments) {
                res += seg.ToString() + ", ";
            }

            if (this.segments.Count > 0) {
                res = res.Remove(res.Length - 2);
            }
            res = res + "}";
            return res;
        }
    }
}
