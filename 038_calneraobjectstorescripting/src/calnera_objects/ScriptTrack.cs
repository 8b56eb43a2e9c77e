/*
 * Exposes a track layout to scripts. Sections are handed out as ScriptTrackSection copies holding
 * a section id and spot ids, and edits come back through methods that match those copies against
 * the layout's sections or add new ones. All changes go to the single TrackLayout in
 * m_trackLayout, which is either empty for a new track or taken from an existing TrackObject. When
 * the object is saved, UpdateLayout recomputes center information and re-sorts each section's
 * spots, and the layout then goes to an edit command for an existing track or a create command for
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.trace;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects
{
    [ScriptingType("calnera_objects.Track",
        BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a track object. Sections will be added " +
                  "automatically as soon as you call connect_sections on this track.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class ScriptTrack : PyStorageObject
    {
        
        private TrackLayout m_trackLayout;

        public ScriptTrack() : base() {
            m_trackLayout = TrackLayoutFactory.Empty();
        }

        /// <summary>
        /// A track without a layout is refused with an exception naming the track, so an instance
        /// built here always starts with a non-null layout.
        /// </summary>
        public ScriptTrack(TrackObject track) : base(track) {
            if (track.Layout == null)
            {
                throw new Exception("Error: Trying to load track without layout. Track: " + track.Name);
            }

            m_trackLayout = track.Layout;
        }

        /// <summary>
        /// Builds one script section per layout section, carrying the section id and its spot ids
        /// in spot order. The results hold their own segment lists, so changing them does not alter
        /// the layout.
        /// </summary>
        private ScriptTrackSection[] GetSections(ICollection<TrackSection> sections)
        {
            List<ScriptTrackSection> scriptSections = new List<ScriptTrackSection>();
            foreach (var section in sections) {
                var scriptSection = new ScriptTrackSection(section.Id);
                scriptSection.AddSegments(section.Spots.Select(spot => spot.Id).ToArray());
                scriptSections.Add(scriptSection);
            }
            return scriptSections.ToArray();
        }

        [ScriptingName("get_center_type")]
        [ScriptingDoc(@"Gets the type for calculating the center.

:return: The center type (0: center of bounding box, 1: center of geometry, 2: center of intensity).")]
        public int GetCenterType()
        {
            return (int) m_trackLayout.CenterType;
        }
        
        [ScriptingName("set_center_type")]
        [ScriptingDoc(@"Sets the type for calculating the center.

:param parent: The center type (0: center of bounding box, 1: center of geometry, 2: center of intensity)")]
        public void SetCenterType(int centerType)
        {
            // Values are clamped to the range 0 to 2, so -1 becomes 0 and 7 becomes 2.
            m_trackLayout.CenterType = (TrackCenterType) Math.Min(Math.Max(centerType, 0), 2);
        }

        [ScriptingName("get_center_channel")]
        [ScriptingDoc(@"Gets the channel to use for calculating the center of intensity.

:return: The channel for center of intensity.")]
        public int GetCenterChannel()
        {
            return m_trackLayout.CenterChannel;
        }
        
        [ScriptingName("set_center_channel")]
        [ScriptingDoc(@"Sets the channel to use for calculating the center of intensity.

:param parent: The channel for center of intensity.")]
        public void SetCenterChannel(int channel)
        {
            // The channel is stored as given, without a range check.
            m_trackLayout.CenterChannel = channel;
        }
        
        [ScriptingName("get_sections")]
        [ScriptingDoc(@"Gets all sections of this track.

:return: An array of this track's sections.")]
        public ScriptTrackSection[] GetSections() {
            var sections = m_trackLayout.Sections.ToList();
            return GetSections(sections);
        }
        
        [ScriptingName("get_connected_sections")]
        [ScriptingDoc(@"Gets all sections directly connected to the given section.

:param section: The section to which each other section must be connected.
:return: An array of sections directly connected to the given section.")]
        public ScriptTrackSection[] GetConnectedSections(ScriptTrackSection section)
        {
            // Matches sections by id only, in both directions. Targets of connections leaving the
            // section come first, then sources of connections entering it. A section linked both
            // ways, as A to B and B to A, appears twice.
            var sections = m_trackLayout.Connections.Where(c => c.From.Id == section.Id).Select(c => c.To).ToList();
            sections.AddRange(m_trackLayout.Connections.Where(c => c.To.Id == section.Id).Select(c => c.From).ToList());
            return GetSections(sections);
        }

        /// <summary>
        /// Returns the layout section that exactly matches the script section. If there is none, it
        /// adds a new section whose spots are the script section's segment ids in order, and
        /// returns that.
        /// </summary>
        private TrackSection AddSection(ScriptTrackSection section) {
            var trackSection = GetSection(section);
            if (trackSection == null) {
                trackSection = m_trackLayout.AddSection(section.Segments.Select(id => new TrackSpot() {Id = id}).ToArray());
            }
            return trackSection;
        }

        /// <summary>
        /// A match needs the same id, the same number of spots and the same spot ids in the same
        /// order. A script section whose segments were reordered, extended or trimmed therefore
        /// does not match, and AddSection adds it as a new section.
        /// </summary>
        private TrackSection GetSection(ScriptTrackSection scriptSection) {
            return m_trackLayout.Sections.Where(section => section.Id == scriptSection.Id && 
                section.Spots.Length == scriptSection.Segments.Count && section.Spots.Select(spot => spot.Id).SequenceEqual(scriptSection.Segments.ToArray())).FirstOrDefault();
        }

        [ScriptingName("connect_sections")]
        [ScriptingDoc(@"Connects two sections with each other and adds them to the track if they do not belong to it.

:param parent: The parent section
:param child: The child section")]
        public void ConnectSections(ScriptTrackSection parent, ScriptTrackSection child) {
            // Both sections are resolved or added before the connection is built, so the
            // connection refers to sections present in the layout.
            var trackSectionA = AddSection(parent);
            var trackSectionB = AddSection(child);
            
            var connection = new TrackConnection();
            connection.From = trackSectionA;
            connection.To = trackSectionB;
            // Whether an existing connection counts as a duplicate is decided by TrackConnection's
            // own equality.
            if (!m_trackLayout.Connections.Contains(connection)) {
                m_trackLayout.Connections.Add(connection);
            }

            // The layout ids are written back into the script objects. A new section passed again
            // later then matches its layout section instead of being added a second time, as long
            // as its segments are unchanged.
            parent.Id = trackSectionA.Id;
            child.Id = trackSectionB.Id;
        }
        
        [ScriptingName("disconnect_sections")]
        [ScriptingDoc(@"Disconnects two sections of the same track from each other. If this results in a severed track-branch, a new track will be created for the child and every section is still connected to it. All sections of this new track will be removed from the current track.

:param parent: The parent section
:param child: The child section")]
        public void DisconnectSections(ScriptTrackSection parent, ScriptTrackSection child)
        {
            // Sections are looked up here but never added; if either has no exact match, the
            // method returns without changing anything.
            var trackSectionA = GetSection(parent);
            var trackSectionB = GetSection(child);
            
            var connection = new TrackConnection();
            connection.From = trackSectionA;
            connection.To = trackSectionB;
            if (trackSectionA == null || trackSectionB == null) {
                return;
            }
            // Only connections running from parent to child are removed, compared by section id.
            // The layout is invalidated even when no connection was found.
            foreach (var existing in m_trackLayout.Connections.Where(c => c.From.Id == trackSectionA.Id && c.To.Id == trackSectionB.Id).ToList()) {
                m_trackLayout.Connections.Remove(existing);
            }
            m_trackLayout.Invalidate();
        }
        
        [ScriptingName("initialize_track")]
        [ScriptingDoc(@"Initializes this track with a segment array. If the track holds any other sections and/or connections, they will be removed from the track.

:param segment_ids: List of segments that will be used to initialize the track")]
        public void InitializeTrack(long[] segment_ids)
        {
            // The loop runs over a snapshot taken with ToList, so removals through RemoveSection
            // do not affect the enumeration.
            foreach (var existing in m_trackLayout.Sections.ToList()) {
                m_trackLayout.RemoveSection(existing.Id);
            }
            // Afterwards the layout holds no connections and a single section whose spots are the
            // given segment ids, in the given order.
            m_trackLayout.Connections.Clear();
            var section = m_trackLayout.AddSection(segment_ids.Select(id => new TrackSpot() {Id = id}).ToArray());
        }
        
        /// <summary>
        /// Tracks report that they accept no child objects.
        /// </summary>
        public override bool ChildrenAllowed => false;

        public override string ToString()
        {
            return $"Track[{m_id} ({m_trackLayout.CenterCalculation})]";
        }
        
        [ScriptingIgnore]
        public void Cleanup() { }

        [ScriptingIgnore]
        protected override List<Command> UpdateObjectCore(browser.Document document, IImage5D image, ScopeID scopeId,
            bool useAnalysis) {
            // UpdateLayout runs while the object returned by CreateStore is alive, and that object
            // is disposed before the command is built. The command carries the whole layout as
            // NewLayout for this object's id.
            using (DocumentObjectStore.GetStore(document, useAnalysis).CreateStore()) {
                UpdateLayout(document, image, scopeId, useAnalysis);
            }

            var commands = new List<Command>();
            var cmd = new EditTrackLayoutCommand(document, m_id) {NewLayout = m_trackLayout,};
            commands.Add(cmd);
            return commands;
        }

        [ScriptingIgnore]
        protected override AbstractCreateObjectCommand CreateSpecificObject(browser.Document document, IImage5D image,
            ScopeID scopeId, bool useAnalysis) {
            // A new object goes through the same layout update, but without CreateStore being
            // called first; the create command receives the layout and this object's name.
            UpdateLayout(document, image, scopeId, useAnalysis);
            return new CreateTrackCommand(document, m_trackLayout)
            {
                Name = m_name
            };
        }

        [ScriptingIgnore]
        private void UpdateLayout(browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis) {
            // Center information is recomputed against the given image first. Each section's spots
            // are then reordered ascending by T; OrderBy is a stable sort, so spots with equal T
            // keep their current relative order.
            TrackGraphLoader.UpdateCenterInformation(document, image, useAnalysis,
                m_trackLayout, new NullProgressMonitor());
            foreach (var section in m_trackLayout.Sections)
            {
                section.SetSpots(section.Spots.OrderBy(spot => spot.T).ToArray(), false);
            }
        }
    }
}
