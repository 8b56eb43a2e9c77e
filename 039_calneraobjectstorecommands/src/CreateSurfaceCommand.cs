using System.Collections.Generic;
using calnera.objectstore;
using calnera.browser;
using calnera.objectstore.features;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// A command to insert a new <see cref="SurfaceObject"/>.
	/// </summary>
	public class CreateSurfaceCommand : AbstractCreateObjectCommand
	{
		/// <summary>
		/// Creates a surface object from a given mesh and bounds, pinned to a single frame. When
		/// both Tag and a scope are set, the tag the store returns for that name and scope becomes
		/// the object's only tag. Without a Name, ApplyNameSuffix sets "Surface" plus the suffix.
		/// </summary>
		private Mesh m_mesh;
		private int m_frame;
        private ObjectBounds m_objectBounds;

        public string Name { get; set; }

        public string Tag { get; set; }

        public CreateSurfaceCommand(Document document, Mesh mesh, ObjectBounds bounds, int frame) : base(document)
        {
            this.m_mesh = mesh;
            this.m_frame = frame;
            this.m_objectBounds = bounds;
        }

        override public string getDescription()
        {
            return "New surface object";
        }

        /// <summary>
        /// When Name is set, model.Name is left as it is and no suffix is added.
        /// </summary>
        protected override void ApplyNameSuffix(StorageObject model, string nameSuffix)
        {
            if (string.IsNullOrEmpty(Name))
            {
                model.Name = "Surface" + nameSuffix;
            }
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            var obj = new SurfaceObject
            {
                Name = Name,
                Mesh = m_mesh,
                Bounds = this.m_objectBounds
            };
            // The frame replaces the time range of the given bounds; e.g. bounds with T 0..9 and
            // frame 4 end up as 4..4.
            obj.Bounds.T1 = obj.Bounds.T2 = this.m_frame;

            // add scope tag
            if (Tag != null && m_scopeId.HasValue)
            {
                var tag = commands.FindCreateTag(Tag, m_scopeId.Value);
                obj.Tags = new List<ObjectTag> { tag };
            }

            return obj;
        }
	}
}
