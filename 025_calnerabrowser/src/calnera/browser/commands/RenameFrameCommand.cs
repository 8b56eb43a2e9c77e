using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>Names a frame (time point) of an image set.</summary>
    public class RenameFrameCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_frame;
        private readonly string m_name;

        public RenameFrameCommand(Document document, IImage5D image, int frame, string name)
            : base(document)
        {
            m_image = image;
            m_frame = frame;
            m_name = name;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_name == null || m_frame < 0 || m_frame >= scope.FrameCount)
                return false;
            scope.SetFrameName(m_frame, m_name);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireScopeRenamed(m_image);
        }

        public override string getDescription()
        {
            return "Rename time point";
        }
    }

    /// <summary>Names a plane of one frame of an image set.</summary>
    public class RenamePlaneCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_frame;
        private readonly int m_plane;
        private readonly string m_name;

        public RenamePlaneCommand(Document document, IImage5D image, int frame, int plane, string name)
            : base(document)
        {
            m_image = image;
            m_frame = frame;
            m_plane = plane;
            m_name = name;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_name == null || m_frame < 0 || m_frame >= scope.FrameCount || m_plane < 0 || m_plane >= scope.GetPlaneCount(m_frame))
                return false;
            scope.SetPlaneName(m_frame, m_plane, m_name);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireScopeRenamed(m_image);
        }

        public override string getDescription()
        {
            return "Rename plane";
        }
    }
}
