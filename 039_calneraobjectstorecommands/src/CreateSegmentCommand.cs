using System.Collections.Generic;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.features;
using calnera.browser;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// A command to insert a new <see cref="SegmentObject"/>.
	/// </summary>
	public class CreateSegmentCommand : AbstractCreateObjectCommand
	{
		private ICollection<Geometry> m_geometries;
		private int m_frame;

		public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of this command. Defaults to "New segment".
        /// </summary>
        public string Description { get; set; } = "New segment";

        public int? SegmentColor { get; set; }

        public CreateSegmentCommand(Document document, ICollection<Geometry> geometries, int frame) : base(document)
        {
            this.m_geometries = geometries;
            this.m_frame = frame;
            SegmentColor = null;
        }

        public CreateSegmentCommand(Document document) : base(document)
        {
        }

        public ICollection<Geometry> Geometries
        {
            get { return m_geometries; }
            set { m_geometries = value; }
        }

        public int Frame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }
       
        override public string getDescription()
        {
            return Description;
        }

        /// <summary>
        /// A segment with no geometry cannot run; a compound command skips it.
        /// </summary>
        public override bool canExecute()
        {
            return base.canExecute() && m_geometries!=null && m_geometries.Count > 0;
        }
        
        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            // Bounds are not set here, because they are updated automatically in CommitChanges
            var obj = new SegmentObject
            {
                Geometries = new List<Geometry>(m_geometries),
            };

            if (string.IsNullOrEmpty(Name))
            {
                obj.Name = "Segment";
            }
            else
            {
                obj.Name = Name;
            }
            obj.Bounds.T1 = this.m_frame;
            obj.Bounds.T2 = this.m_frame;

            // segment color can be overwritten by image command
            if (SegmentColor.HasValue)
            {
                Color = SegmentColor.Value;
            }

            return obj;
        }
    }
}
