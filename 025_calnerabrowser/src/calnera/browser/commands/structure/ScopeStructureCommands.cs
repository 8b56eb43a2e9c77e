using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>
    /// A command that changes the structure or the frame times of one scope of a document. The
    /// change is made in a revision of its own (see <see cref="CoreRevisionCommand"/>): undo and
    /// redo go to the revision before and after it, the subclass only tells the listeners.
    /// </summary>
    public abstract class ScopeStructureCommands : CoreRevisionCommand
    {
        private readonly string m_scopeId;
        private readonly IImage5D m_image;
        private ImageStackPtr m_imageStack;
        private bool m_notified;

        protected ScopeStructureCommands(Document document, IImage5D image)
            : base(document)
        {
            m_image = image;
            m_scopeId = image?.Id;
        }

        /// <summary>False when the scope cannot take this change.</summary>
        protected abstract bool CanExecute(IImage5D image);

        /// <summary>Makes the change in <see cref="GetScope"/> and tells the listeners.</summary>
        protected abstract bool DoExecute();

        /// <summary>Tells the listeners that the change was made again.</summary>
        protected abstract bool DoRedo();

        /// <summary>Tells the listeners that the change was taken back.</summary>
        protected abstract bool DoUndo();

        public override bool canExecute()
        {
            return base.canExecute() && m_image != null && CanExecute(m_image);
        }

        /// <summary>The image of the scope; the one the command was made with if the container has none by its id.</summary>
        protected IImage5D GetImage5D()
        {
            return GetImage(m_scopeId) ?? m_image;
        }

        /// <summary>The native scope the command changes.</summary>
        protected ScopeBasePtr GetScope()
        {
            ImageStackPtr imageStack = m_imageStack.NotNull ? m_imageStack : Document.TryGetImageStack();
            return imageStack.IsNull || m_scopeId == null ? ScopeBasePtr.Zero : imageStack.GetScope(m_scopeId);
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            m_imageStack = imageStack;
            if (GetScope().IsNull)
                return false;
            // DoExecute tells the listeners itself, so the notice after the first execution is skipped.
            m_notified = DoExecute();
            return m_notified;
        }

        protected override void fireChanged(bool undone)
        {
            if (m_notified)
            {
                m_notified = false;
                return;
            }
            if (undone)
                DoUndo();
            else
                DoRedo();
        }
    }
}
