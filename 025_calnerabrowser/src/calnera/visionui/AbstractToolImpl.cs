using System;
using System.Windows.Forms;
using calnera.browser;
using calnera.visionui.tools;

namespace calnera.visionui
{
    /// <summary>
    /// Base of a viewer tool instance (one per viewer context, see <see cref="ToolMultiplexer{T}"/>):
    /// while active it listens to its viewer context, the shown document, the view selection and
    /// the viewer's mouse and keys, and hands them to overridable handlers.
    /// </summary>
    public abstract class AbstractToolImpl : IMultiplexerToolInstance
    {
        private Document m_document;
        private ViewSelection m_viewSelection;

        /// <summary>The active tool this instance works for, or null while inactive.</summary>
        protected Tool ToolInstance { get; private set; }

        public ViewerContext ViewerContext { get; private set; }

        protected StackViewModel StackViewModel => ViewerContext?.getStackViewModel();

        public bool IsActive => ToolInstance != null;

        public bool ShiftKeyPressed => (Control.ModifierKeys & Keys.Shift) == Keys.Shift;

        public bool ControlKeyPressed => (Control.ModifierKeys & Keys.Control) == Keys.Control;

        public bool AltKeyPressed => (Control.ModifierKeys & Keys.Alt) == Keys.Alt;

        /// <summary>Shows the cursor in the viewer while the tool is active.</summary>
        protected void SetToolCursor(Cursor cursor)
        {
            ToolInstance?.setToolCursor(cursor);
        }

        public void ActivateInstance(Tool tool)
        {
            ToolInstance = tool;
            ViewerContext = tool.getViewerContext();
            HookViewerContext();
            FillOptionsBar(tool.OptionsBar);
            OnActivated();
        }

        public void DeactivateInstance(Tool tool)
        {
            OnDeactivating();
            UnhookViewerContext();
            ToolInstance = null;
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivating()
        {
        }

        /// <summary>Puts the tool's option controls into the viewer's options bar.</summary>
        protected virtual void FillOptionsBar(OptionsBar toolOptionsBar)
        {
        }

        private void HookViewerContext()
        {
            ViewerContext context = ViewerContext;
            if (context == null)
                return;
            context.DocumentClosing += ViewerContext_DocumentClosing;
            context.DocumentChanged += OnDocumentChanged;
            context.ScopeChanged += ViewerContext_ScopeChanged;
            context.FrameChanged += ViewerContext_FrameChanged;
            context.PlaneChanged += ViewerContext_PlaneChanged;
            context.ViewPortChanged += ViewerContext_ViewPortChanged;
            context.ObjectSettingsChanged += ViewerContext_ObjectSettingsChanged;
            context.MouseDown += ViewerContext_MouseDown;
            context.MouseMove += ViewerContext_MouseMove;
            context.MouseUp += ViewerContext_MouseUp;
            context.MouseWheel += ViewerContext_MouseWheel;
            context.MouseEnter += ViewerContext_MouseEnter;
            context.MouseLeave += ViewerContext_MouseLeave;
            context.KeyDown += ViewerContext_KeyDown;
            context.KeyUp += ViewerContext_KeyUp;
            HookDocument(context.getDocument());
            HookViewSelection(StackViewModel?.getViewSelection());
        }

        private void UnhookViewerContext()
        {
            ViewerContext context = ViewerContext;
            if (context == null)
                return;
            context.DocumentClosing -= ViewerContext_DocumentClosing;
            context.DocumentChanged -= OnDocumentChanged;
            context.ScopeChanged -= ViewerContext_ScopeChanged;
            context.FrameChanged -= ViewerContext_FrameChanged;
            context.PlaneChanged -= ViewerContext_PlaneChanged;
            context.ViewPortChanged -= ViewerContext_ViewPortChanged;
            context.ObjectSettingsChanged -= ViewerContext_ObjectSettingsChanged;
            context.MouseDown -= ViewerContext_MouseDown;
            context.MouseMove -= ViewerContext_MouseMove;
            context.MouseUp -= ViewerContext_MouseUp;
            context.MouseWheel -= ViewerContext_MouseWheel;
            context.MouseEnter -= ViewerContext_MouseEnter;
            context.MouseLeave -= ViewerContext_MouseLeave;
            context.KeyDown -= ViewerContext_KeyDown;
            context.KeyUp -= ViewerContext_KeyUp;
            HookDocument(null);
            HookViewSelection(null);
        }

        private void HookDocument(Document document)
        {
            if (m_document != null)
            {
                m_document.ObjectChanged -= Document_ObjectChanged;
                m_document.ColorSettingsChanged -= Document_ColorSettingsChanged;
                m_document.StructureChanged -= Document_StructureChanged;
            }
            m_document = document;
            if (m_document != null)
            {
                m_document.ObjectChanged += Document_ObjectChanged;
                m_document.ColorSettingsChanged += Document_ColorSettingsChanged;
                m_document.StructureChanged += Document_StructureChanged;
            }
        }

        private void HookViewSelection(ViewSelection selection)
        {
            if (m_viewSelection != null)
                m_viewSelection.ViewSelectionChanged -= StackViewModel_ViewSelectionChanged;
            m_viewSelection = selection;
            if (m_viewSelection != null)
                m_viewSelection.ViewSelectionChanged += StackViewModel_ViewSelectionChanged;
        }

        /// <summary>A new document: the tool follows its events and its view selection from now on.</summary>
        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            HookDocument(ViewerContext?.getDocument());
            HookViewSelection(StackViewModel?.getViewSelection());
            ViewerContext_DocumentChanged(sender, args);
        }

        protected virtual void ViewerContext_DocumentClosing(object sender, DocumentClosingEventArgs args)
        {
        }

        protected virtual void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
        }

        protected virtual void ViewerContext_ScopeChanged(object sender, ScopeEventArgs args)
        {
        }

        protected virtual void ViewerContext_FrameChanged(object sender, FramePlaneEventArgs args)
        {
        }

        protected virtual void ViewerContext_PlaneChanged(object sender, FramePlaneEventArgs args)
        {
        }

        protected virtual void ViewerContext_ViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
        }

        protected virtual void ViewerContext_ObjectSettingsChanged(object sender, EventArgs e)
        {
        }

        protected virtual void Document_ObjectChanged(object sender, ObjectEventArgs args)
        {
        }

        protected virtual void Document_ColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
        }

        protected virtual void Document_StructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
        }

        protected virtual void StackViewModel_ViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
        }

        protected virtual void ViewerContext_MouseDown(object sender, MouseEventArgs e)
        {
        }

        protected virtual void ViewerContext_MouseMove(object sender, MouseEventArgs e)
        {
        }

        protected virtual void ViewerContext_MouseUp(object sender, MouseEventArgs e)
        {
        }

        protected virtual void ViewerContext_MouseWheel(object sender, MouseEventArgs e)
        {
        }

        protected virtual void ViewerContext_MouseEnter(object sender, EventArgs e)
        {
        }

        protected virtual void ViewerContext_MouseLeave(object sender, EventArgs e)
        {
        }

        protected virtual void ViewerContext_KeyDown(object sender, KeyEventArgs e)
        {
        }

        protected virtual void ViewerContext_KeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
