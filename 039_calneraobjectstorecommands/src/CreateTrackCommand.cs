/*
 * Creates a track object from a layout, or from a new empty layout when none was given. Every
 * non-zero spot id in every section is fetched from the store and added as a child when the store
 * returns an object. The layout's bounds serve as the object's bounds and as its single
 * bounding-box geometry.
 */
using calnera.browser;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.geometry;
using calnera.objectstore.features;

namespace calnera.objectstore.commands
{
	public class CreateTrackCommand : AbstractCreateObjectCommand
	{	
		private TrackLayout m_layout;
		
		public CreateTrackCommand(Document document, TrackLayout layout)
			: base(document)
		{
			this.m_layout = layout;
		}

		public string Name { get; set; }

        override public string getDescription()
        {
            return "New track object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            var objTrack = new TrackObject();

            if (m_layout == null)
                m_layout = new TrackLayout();

            objTrack.Layout = m_layout;

            objTrack.Children = new List<StorageObject>();
            foreach (var section in m_layout.Sections)
            {
                // Spot id 0 is skipped; a spot id listed in two sections is fetched and added
                // twice.
                foreach (var trackSpotId in section.Spots.Select(spot => spot.Id).Where(id => id != 0))
                {
                    var trackSpot = commands.GetObject(trackSpotId);
                    // An id the store returns nothing for is left out without an error.
                    if (trackSpot != null)
                        objTrack.Children.Add(trackSpot);
                }
            }
            // Null or empty Name falls back to "Track".
            if (Name == null || Name == "")
            {
                objTrack.Name = "Track";
            }
            else
            {
                objTrack.Name = Name;
            }

            var bounds = m_layout.GetBounds();
           objTrack.Bounds = bounds;
           objTrack.Geometries = new List<Geometry> { new BoundingBoxGeometry(bounds) };

            return objTrack;
        }

    }
}
