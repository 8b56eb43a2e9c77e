/*
 * Base for viewer tools that bind a tool model, a viewer context and a preview adapter for each
 * activation, route mouse input to overridable handlers and show an optional feedback figure.
 * Activate stores the tool and model, marks the model active, subscribes to 3D position changes,
 * opens an edit on the preview adapter and calls OnActivated, which hooks mouse events either on
 * the 2D viewer's mouse control or on a 3D tool adapter from the stack view model. Deactivate runs
 * OnDeactivating while the fields are still set, then ends the edit and clears the model, context
 * and adapter.
 */
using System;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.interop;
using calnera.browser.preview;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.wpf.tools
{
    /// <summary>
    /// Base class for analaysis tools, like auto-segmentation, RM and so on.
    /// </summary>
    public abstract class AnalysisToolBase<ToolModelType> where ToolModelType : ToolModelBase
    {
        #region Fields

        protected ViewerContext   m_viewerContext;
        protected Tool            m_toolInstance;
        protected IPreviewAdapter m_viewerAdapter;
        /// <summary>
        /// OnDeactivating resets this to Init, so each activation starts from Init.
        /// </summary>
        protected ToolMode        m_mode = ToolMode.Init;

        /// <summary>
        /// Set only when the 3D branch of OnActivated gets an adapter; non-null means mouse input
        /// comes from it, not the 2D control.
        /// </summary>
        private IToolAdapter3d m_toolAdapter3d;

        #endregion

        #region Public Properties

        protected Control MouseControl
        {
            // Looks the viewer up on each access; null when no context is bound or the viewer
            // manager has no viewer for it.
            get
            {
                if (m_viewerContext == null)
                    return null;

                Viewer viewer = BrowserUI.ViewerManager.getViewer(m_viewerContext);
                if (viewer == null)
                    return null;

                return viewer.getMouseControl();
            }
        }

        protected StackViewModel ViewModel
        {
            // Null when no context is bound or its stack view model is not a StackViewModel.
            get { return m_viewerContext?.getStackViewModel() as StackViewModel; }
        }

        protected IImage5D Image
        {
            get { return ViewModel?.getScope(); }
        }

        /// <summary>
        /// Set by OnActivated through CreateFigure and cleared by OnDeactivating; stays null when
        /// there is no feedback layer.
        /// </summary>
        protected Figure Figure { get; private set; }

        protected Layer FeedbackLayer
        {
            get { return m_viewerAdapter?.FeedbackLayer; }
        }

        public ToolModelType ToolModel { get; protected set; }

        #endregion

        #region Public Members

        /// <summary>
        /// The callback given to the preview adapter lets it deactivate this tool by itself; if the
        /// factory returns null, no edit begins and FeedbackLayer is null.
        /// </summary>
        public void Activate(Tool tool, ToolModelType model)
        {
            m_toolInstance = tool;
            ToolModel = model;

            if (ToolModel != null)
                ToolModel.IsActive = true;

            m_viewerContext = tool.getViewerContext();
            m_viewerContext.Position3DChanged += ViewerContext_OnPosition3DChanged;
            m_viewerAdapter = PreviewAdapterFactory.CreatePreviewAdapter(m_viewerContext, ViewerLayer.Tool, () => Deactivate(tool));
            m_viewerAdapter?.BeginEdit(null);

            OnActivated();
        }

        /// <summary>
        /// OnDeactivating runs first because it needs the context and adapter to unhook mouse
        /// handlers and remove the figure, which the later lines clear.
        /// </summary>
        public void Deactivate(Tool tool)
        {
            OnDeactivating();

            if (ToolModel != null)
                ToolModel.IsActive = false;

            if (m_viewerContext != null)
                m_viewerContext.Position3DChanged -= ViewerContext_OnPosition3DChanged;

            m_viewerAdapter?.EndEdit();
            ToolModel = null;
            m_viewerContext = null;
            m_viewerAdapter = null;
        }

        #endregion

        /// <summary>
        /// The OnDeactivating call removes handlers and a figure left from an earlier activation,
        /// and asks a tool-aware view model to deactivate the tool before the 3D branch activates
        /// it again.
        /// </summary>
        protected virtual void OnActivated()
        {
            // gently remove old handler
            OnDeactivating();

            // 2D viewers supply all six mouse events from their mouse control; otherwise a 3D
            // adapter from the view model supplies only down, move and up.
            if (m_viewerAdapter != null && m_viewerAdapter.Is2D)
            {
                Control mc = MouseControl;
                if (mc != null)
                {
                    mc.MouseDown += new MouseEventHandler(HandleMouseDown);
                    mc.MouseMove += new MouseEventHandler(HandleMouseMove);
                    mc.MouseUp += new MouseEventHandler(HandleMouseUp);
                    mc.MouseClick += new MouseEventHandler(HandleMouseClick);
                    mc.MouseLeave += new EventHandler(HandleMouseLeave);
                    mc.MouseEnter += new EventHandler(HandleMouseEnter);
                }
            }
            else
            {
                IToolAware toolAware = m_viewerContext.getStackViewModel() as IToolAware;

                if (toolAware!=null)
                    m_toolAdapter3d = toolAware.ActivateTool(m_toolInstance) as IToolAdapter3d;

                if (m_toolAdapter3d != null)
                {
                    m_toolAdapter3d.MouseDown += new MouseEventHandler(HandleMouseDown);
                    m_toolAdapter3d.MouseMove += new MouseEventHandler(HandleMouseMove);
                    m_toolAdapter3d.MouseUp += new MouseEventHandler(HandleMouseUp);
                }
            }

            // The figure is made only when a feedback layer exists, and the layer update shows it
            // at once.
            if (FeedbackLayer != null)
            {
                Figure = CreateFigure();
                if (Figure != null)
                {
                    FeedbackLayer.add(Figure);
                    FeedbackLayer.update();
                }
            }
        }

        protected virtual void OnDeactivating()
        {
            // Tolerates a missing adapter or context, so it is safe to call more than once.
            if (m_viewerAdapter != null && m_viewerAdapter.Is2D)
            {
                Control mc = MouseControl;
                if (mc != null)
                {
                    // New delegates still remove the handlers added earlier, because delegate
                    // equality compares target and method.
                    mc.MouseDown -= new MouseEventHandler(HandleMouseDown);
                    mc.MouseMove -= new MouseEventHandler(HandleMouseMove);
                    mc.MouseUp -= new MouseEventHandler(HandleMouseUp);
                    mc.MouseClick -= new MouseEventHandler(HandleMouseClick);
                    mc.MouseLeave -= new EventHandler(HandleMouseLeave);
                    mc.MouseEnter -= new EventHandler(HandleMouseEnter);
                }
            }
            else if(m_toolAdapter3d != null)
            {
                m_toolAdapter3d.MouseDown -= new MouseEventHandler(HandleMouseDown);
                m_toolAdapter3d.MouseMove -= new MouseEventHandler(HandleMouseMove);
                m_toolAdapter3d.MouseUp -= new MouseEventHandler(HandleMouseUp);
                m_toolAdapter3d = null;
            }

            if (m_toolInstance != null && m_viewerContext != null)
            {
                IToolAware toolAware = m_viewerContext.getStackViewModel() as IToolAware;
                if (toolAware != null)
                    toolAware.DeactivateTool(m_toolInstance);
            }

            if (FeedbackLayer != null && Figure != null)
            {
                FeedbackLayer.remove(Figure);
                FeedbackLayer.update();
                Figure = null;
            }

            m_mode = ToolMode.Init;
        }

        /// <summary>
        /// Derived tools override this to supply a feedback figure; the default null means nothing
        /// is drawn.
        /// </summary>
        protected virtual Figure CreateFigure()
        {
            return null;
        }

        protected virtual void ViewerContext_OnPosition3DChanged(object sender, EventArgs e)
        {
        }

        protected virtual void HandleMouseDown(object sender, MouseEventArgs e)
        {
        }

        protected virtual void HandleMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The 3D adapter has no click event, so in 3D mode each mouse up is also passed to
        /// HandleMouseClick.
        /// </summary>
        protected virtual void HandleMouseUp(object sender, MouseEventArgs e)
        {
            if(m_toolAdapter3d!=null)
            {
                HandleMouseClick(sender, e);
            }
        }

        protected virtual void HandleMouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hides the figure while the pointer is outside the viewer; HandleMouseEnter shows it
        /// again without updating the layer.
        /// </summary>
        protected virtual void HandleMouseLeave(object sender, EventArgs e)
        {
            if (Figure != null)
            {
                Figure.Visible = false;
                FeedbackLayer.update();
            }
        }

        protected virtual void HandleMouseEnter(object sender, EventArgs e)
        {
            if (Figure != null)
            {
                Figure.Visible = true;
            }
        }

        public static System.Drawing.Color DefaultOutlineColor = System.Drawing.Color.FromArgb(255, 253, 216, 56); // #FDD838
        /// <summary>
        /// Alpha 70 of 255 makes the fill about 27 percent opaque.
        /// </summary>
        public static System.Drawing.Color DefaultFillColor    = System.Drawing.Color.FromArgb(70, 252, 240, 119);
        public static int MinDragDistance = 5;
    }
}
