using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore;
using calnera.trackeditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace calnera.objecttrackeditor.tools
{
    /// <summary>
    /// Model for the track tool.
    /// </summary>
    internal class TrackToolModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Current tool mode
        /// </summary>
        private ToolMode m_toolMode = ToolMode.Create;
        /// <summary>
        /// Spot Mode
        /// </summary>
        private SpotMode m_spotMode;
        /// <summary>
        /// Indicates if automatic advancement of frame
        /// after creation of a new spot enabled/disabled.
        /// </summary>
        private bool m_autoAdvanceFrame = true;
        /// <summary>
        /// Spot list being managed.
        /// </summary>
        private SortedSet<Spot> m_spots
             = new SortedSet<Spot>();
        /// <summary>
        /// Preview figures being managed.
        /// </summary>
        private List<Shape> m_previewFigures
             = new List<Shape>();
        private int m_newSphereRadius;
        public int NewSphereDefaultRadius = 10;

        /// <summary>
        /// The tool instance this model belongs to.
        /// </summary>
        public Tool ToolInstance;

        /// <summary>
        /// Gets or sets the new sphere radius.
        /// </summary>
        /// <value>
        /// The new sphere radius.
        /// </value>
        public int NewSphereRadius
        {
            get
            {
                //Make sure that the model returns valid data
                //in case someone forgets to initialize this
                if(m_newSphereRadius == 0)
                {
                    // Stored without notification, since the getter raises no PropertyChanged.
                    m_newSphereRadius = NewSphereDefaultRadius;
                }
                return m_newSphereRadius;
            }
            set
            {
                if (m_newSphereRadius != value)
                {
                    m_newSphereRadius = value;
                    OnPropertyChanged("NewSphereRadius");
                }
            }
        }
        /// <summary>
        /// Radius for spots that are to be tracked on whole intensity basis (usually rather large)
        /// </summary>
        public int SpotRegionDefaultRadius = 30;
        private int m_spotRegionRadius;
        /// <summary>
        /// Gets or sets the radius to be used for center of mass calculation of
        /// spot regions.
        /// </summary>
        /// <value>
        /// The spot region radius.
        /// </value>
        public int SpotRegionRadius
        {
            get
            {
                //Make sure that the model returns valid data
                //in case someone forgets to initialize this
                if(m_spotRegionRadius == 0)
                {
                    m_spotRegionRadius = SpotRegionDefaultRadius;
                }
                return m_spotRegionRadius;
            }
            set
            {
                if (m_spotRegionRadius != value)
                {
                    m_spotRegionRadius = value;
                    OnPropertyChanged("SpotRegionRadius");
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode of the tool.
        /// </summary>
        /// <value>
        /// The tool mode.
        /// </value>
        public ToolMode ToolMode
        {
            get { return m_toolMode; }
            set
            {
                if (m_toolMode != value)
                {
                    m_toolMode = value;
                    OnPropertyChanged("ToolMode");
                }
            }
        }
        /// <summary>
        /// Gets or sets the mode to be used for spot creation/modification (e.g. RegionGrowing/Sphere...)
        /// </summary>
        /// <value>
        /// The spot mode.
        /// </value>
        public SpotMode SpotMode
        {
            get { return m_spotMode; }
            set
            {
                if (m_spotMode != value)
                {
                    m_spotMode = value;
                    OnPropertyChanged("SpotMode");
                }
            }
        }

        /// <summary>
        /// Gets the spots that are subject to this tools operations.
        /// </summary>
        public IEnumerable<Spot> Spots
        {
            get { return m_spots; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when this instance is canceled.
        /// </summary>
        public event EventHandler Canceled;

        /// <summary>
        /// Marks the model as canceled.
        /// </summary>
        public void Cancel()
        {
            //Inform every interested party
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the spots.
        /// </summary>
        public void ClearSpots()
        {
            // A new set replaces the old one, so enumerables obtained from Spots earlier keep the
            // old spots.
            m_spots = new SortedSet<Spot>();
            SelectedSpot = null;
            // Spots added and removed here raise no change notification; only the selection
            // changes are announced.
            SelectedTrack = null;
        }

        /// <summary>
        /// Adds a spot.
        /// </summary>
        /// <param name="newSpot">The spot.</param>
        public void AddSpot(Spot newSpot)
        {
            // Null spots are ignored so the sorted set never holds null.
            if (newSpot == null)
            {
                return;
            }
            //Add the new spot to the spot collection.
            m_spots.Add(newSpot);
        }

        /// <summary>
        /// Adds spots.
        /// </summary>
        /// <param name="newSpots">The spots.</param>
        public void AddSpots(IEnumerable<Spot> newSpots)
        {
            // A null sequence is ignored; duplicates are dropped by the set's comparer.
            if (newSpots == null)
            {
                return;
            }
            //Add the new spots to the spot collection.
            m_spots.UnionWith(newSpots);
        }

        /// <summary>
        /// Removes a spot.
        /// </summary>
        /// <param name="spot">The spot to be removed.</param>
        /// <remarks>
        /// Does nothing if the spot is not available.
        /// </remarks>
        public void RemoveSpot(Spot spot)
        {
            //Parameter check...
            if (spot == null)
            {
                return;
            }
            //If the spot collection is empty, we are done.
            if (m_spots.Count == 0)
            {
                return;
            }
            //If the spot is not contained, we are done.
            if (m_spots.Contains(spot))
            {
               //If the spot to be removed is the selected spot, advance the selction.
                if (SelectedSpot == spot)
                {
                    // PreviousSpot is read before the spot leaves the set; it comes from the
                    // selected track's sections, not m_spots, and is null when there is no track
                    // or no earlier spot.
                    SelectedSpot = PreviousSpot;
                }
                //Remove the spot.
                m_spots.Remove(spot);
            }
        }

        /// <summary>
        /// Selects the specified spot.
        /// </summary>
        /// <param name="spot">The spot.</param>
        public void Select(Spot spot)
        {
            //Make sure that the spot is registered.
            AddSpot(spot);
            //and make it the selected one.
            SelectedSpot = spot;
        }

        private Spot m_selectedSpot;
        /// <summary>
        /// Gets or sets the selected spot.
        /// </summary>
        public Spot SelectedSpot
        {
            get
            {
                return m_selectedSpot;
            }
            set
            {
                // Reference comparison, so assigning an equal but different spot instance still
                // notifies.
                if (!ReferenceEquals(m_selectedSpot, value))
                {
                    m_selectedSpot = value;
                    OnPropertyChanged("SelectedSpot");
                }
            }
        }

        private Track m_selectedTrack;
        /// <summary>
        /// Gets or sets the selected track.
        /// </summary>
        public Track SelectedTrack
        {
            get
            {
                return m_selectedTrack;
            }
            set
            {
                // Reference comparison, so reassigning an equal but different track instance still
                // reloads the centre calculation and name.
                if (!ReferenceEquals(m_selectedTrack, value))
                {
                    m_selectedTrack = value;
                    OnPropertyChanged("SelectedTrack");
                    //update the center calculation
                    if (m_selectedTrack != null)
                    {
                        // CenterType and CenterChannel are set directly, so no CenterType change
                        // is raised on track selection; listeners must react to SelectedTrack.
                        CenterType = m_selectedTrack.CenterType;
                        CenterChannel = m_selectedTrack.CenterChannel;
                        // The new track's name is taken without a change of NewTrackName, so
                        // selecting a track renames nothing.
                        m_trackNewName = m_selectedTrack.Text;
                        TrackName = m_selectedTrack.Text;
                    }
                    else
                    {
                        // Clearing the selection resets the name but keeps the previous centre
                        // calculation values.
                        m_trackNewName = String.Empty;
                        TrackName = String.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Gets the center calculation type.
        /// </summary>
        public TrackCenterType CenterType { get; private set; } = TrackCenterType.CenterOfGeometry;

        /// <summary>
        /// Gets the center calculation channel.
        /// </summary>
        public int CenterChannel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [automatic advance].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic advance]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoAdvance
        {
            get
            {
                return m_autoAdvanceFrame;
            }
            set
            {
                if (m_autoAdvanceFrame != value)
                {
                    m_autoAdvanceFrame = value;
                    OnPropertyChanged("AutoAdvance");
                }
            }
        }

        /// <summary>
        /// Name of the selected track
        /// </summary>
        private String m_trackName;
        /// <summary>
        /// New name of the selected track (after editing finished)
        /// </summary>
        private String m_trackNewName;
        public String TrackName
        {
            get
            {
                return m_trackName;
            }
            set
            {
                if (m_trackName != value)
                {
                    m_trackName = value;
                    OnPropertyChanged("TrackName");
                    // NewTrackName follows every change of the name, also from a cleared name;
                    // a change made by the user renames the selected track.
                    NewTrackName = m_trackName;
                }
            }
        }
        /// <summary>
        /// Get a new name, it will be changed when track name changes
        /// </summary>
        public String NewTrackName
        {
            get
            {
                return m_trackNewName;
            }
            private set
            {
                if (m_trackNewName != value)
                {
                    m_trackNewName = value;
                    OnPropertyChanged("NewTrackName");
                }
            }
        }

        /// <summary>
        /// Indicator if a spot before the currently selected one is available.
        /// </summary>
        public bool PreviousSpotAvailable => PreviousSpot != null;
        /// <summary>
        /// Returns the previous spot to the currently selected one if availble in the current track.
        /// </summary>
        public Spot PreviousSpot => GetPreviousSpot(m_selectedSpot);
        /// <summary>
        /// Indicator if a spot after the currently selected one is available.
        /// </summary>
        public bool NextSpotAvailable => NextSpot != null;
        /// <summary>
        /// Returns the next spot to the currently selected one if availble in the current track.
        /// </summary>
        public Spot NextSpot => GetNextSpot(m_selectedSpot);
        
        public Spot GetSpotAtFrame(long frame)
        {
            // If several spots share a frame, the last in the set's sort order is returned; null
            // when none match.
            return m_spots.Where(s => s.Frame == frame).LastOrDefault();
        }

        public List<Shape> PreviewFigures => m_previewFigures;

        private Spot GetPreviousSpot(Spot spot)
        {
            if (spot == null)
            {
                return null;
            }

            if (m_selectedTrack == null)
            {
                return null;
            }

            // Sections are ordered by FirstFrame here, so previous and next follow frame order and
            // not the order the track stores them in.
            var sections = m_selectedTrack.Sections.OrderBy(s => s.FirstFrame).ToArray();
            if (!FindSpot(sections, spot, out int secidx, out int spotidx))
            {
                //something's wrong!
                return null;
            }

            //current section
            var section = sections[secidx];
            // The spot has a predecessor inside its own section.
            if (spotidx > 0)
            {
                return section.Spots[--spotidx];
            }

            //take all sections before...
            section = sections.Take(secidx).LastOrDefault((sec) => sec.Spots.Length > 0);
            if (section != null)
            {
                return section.Spots.LastOrDefault();
            }
            return null;
        }

        private Spot GetNextSpot(Spot spot)
        {
            if (spot == null)
            {
                return null;
            }

            if (m_selectedTrack == null)
            {
                return null;
            }

            // Same FirstFrame ordering as GetPreviousSpot, so both directions walk the sections in
            // one consistent order.
            var sections = m_selectedTrack.Sections.OrderBy(s => s.FirstFrame).ToArray();
            if (!FindSpot(sections, spot, out int secidx, out int spotidx))
            {
                //something's wrong!
                return null;
            }

            //current section
            var section = sections[secidx];
            // The spot is not the last of its section, so the next one is in the same section.
            if (spotidx < section.Spots.Length - 1)
            {
                return section.Spots[++spotidx];
            }

            //take all sections after...
            section = sections.Skip(secidx + 1).FirstOrDefault((sec) => sec.Spots.Length > 0);
            if (section != null)
            {
                return section.Spots[0];
            }
            return null;
        }

        private static bool FindSpot(Section[] sections, Spot spot, out int sectionIndex, out int spotIndex)
        {
            sectionIndex = 0;
            while (sectionIndex < sections.Length)
            {
                var s = sections[sectionIndex];
                // Array.IndexOf uses the spot's Equals, so a spot that is equal but not the same
                // instance is still found; the first section holding it wins.
                spotIndex = Array.IndexOf(s.Spots, spot);
                if (spotIndex >= 0)
                {
                    return true;
                }
                sectionIndex++;
            }
            // Both indexes are -1 on failure, so callers must check the return value before
            // indexing.
            spotIndex = -1;
            sectionIndex = -1;
            return false;
        }

        private void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        internal void SetCenterCalculation(TrackCenterType centerType, int centerChannel)
        {
            // Changing only the channel also raises CenterType, the one name announced for both
            // values.
            if (CenterType == centerType && CenterChannel == centerChannel)
            {
                return;
            }
            CenterType = centerType;
            CenterChannel = centerChannel;
            // Only "CenterType" is raised; there is no separate notification for CenterChannel.
            OnPropertyChanged("CenterType");
        }
    }
}
