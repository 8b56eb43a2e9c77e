/*
 * Base for mouse-driven tools that follow one viewer context at a time. SetViewerContext stops the
 * adapter, unhooks the old document, swaps in the new context and its feedback layer, hooks the
 * new document and restarts the adapter. It then recomputes the screen-to-image transform and
 * fires the two change hooks, whose default moves the mouse and key handlers from the old context
 * to the new one. Later modification notices come in through ViewerContextModified, which re-hooks
 * the document on a Document change and refreshes the transform. Subclasses supply the three mouse
 * handlers and override the other empty hooks as needed.
 */
using System;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools;

internal abstract class AbstractMouseTool : IViewerContextListener
{
    #region Fields

    /// <summary>
    /// Null while the tool is detached; IsActive is derived from it.
    /// </summary>
    protected ViewerContext m_viewerContext;
    protected Layer m_feedbackLayer;
    protected Document m_document;

    /// <summary>
    /// Stopped at the start of every swap and started again, with this tool as listener, only when
    /// the new context is non-null.
    /// </summary>
    private ViewerContextAdapter m_viewerContextAdapter = new ViewerContextAdapter();

    #endregion

    #region Mouse events

    protected abstract void OnMouseMove(object sender, MouseEventArgs e);
    protected abstract void OnMouseUp(object sender, MouseEventArgs e);
    protected abstract void OnMouseDown(object sender, MouseEventArgs e);

    #endregion

    #region Control Properties

    /// <summary>
    /// The new context, layer and document are stored before UpdateTransform and the hooks run, so
    /// overrides already see the new state. Passing null detaches the tool, and Transformation
    /// keeps its last values because UpdateTransform returns early.
    /// </summary>
    public void SetViewerContext(ViewerContext viewerContext)
    {
        m_viewerContextAdapter.Stop();

        UnhookDocument();

        var oldViewerContext = m_viewerContext;
        var oldLayer = m_feedbackLayer;

        m_viewerContext = viewerContext;
        m_feedbackLayer = GetFeedbackLayer(viewerContext);

        if (m_viewerContext is not null)
        {
            HookDocument(m_viewerContext.getDocument());
            m_viewerContextAdapter.Start(m_viewerContext, this);
        }

        UpdateTransform();

        OnViewerContextChanged(oldViewerContext, m_viewerContext);
        OnFeedbackLayerChanged(oldLayer, m_feedbackLayer);
    }

    public ViewerContext ViewerContext
    {
        get => m_viewerContext;
        set => SetViewerContext(value);
    }

    public bool IsActive
        => m_viewerContext is not null;

    public Transform Transformation { get; } = new Transform();

    #endregion

    #region Virtual methods

    /// <summary>
    /// Each handler is removed from the old context before being added to the new one, so no
    /// handler stays on a context the tool has left. An override that skips this base call leaves
    /// the handlers unmoved.
    /// </summary>
    protected virtual void OnViewerContextChanged(
        ViewerContext oldViewerContext,
        ViewerContext newViewerContext)
    {

        if (oldViewerContext is not null)
        {
            oldViewerContext.MouseMove -= OnMouseMove;
            oldViewerContext.MouseUp -= OnMouseUp;
            oldViewerContext.MouseDown -= OnMouseDown;
            oldViewerContext.MouseWheel -= OnMouseWheel;
            oldViewerContext.MouseLeave -= OnMouseLeave;
            oldViewerContext.MouseEnter -= OnMouseEnter;
            oldViewerContext.KeyDown -= OnKeyDown;
            oldViewerContext.KeyUp -= OnKeyUp;
        }

        if (newViewerContext is not null)
        {
            newViewerContext.MouseMove += OnMouseMove;
            newViewerContext.MouseUp += OnMouseUp;
            newViewerContext.MouseDown += OnMouseDown;
            newViewerContext.MouseWheel += OnMouseWheel;
            newViewerContext.MouseLeave += OnMouseLeave;
            newViewerContext.MouseEnter += OnMouseEnter;
            newViewerContext.KeyDown += OnKeyDown;
            newViewerContext.KeyUp += OnKeyUp;
        }
    }

    protected virtual void OnFeedbackLayerChanged(Layer oldLayer,
        Layer newLayer)
    {
    }

    protected virtual void OnMouseWheel(object sender, MouseEventArgs e)
    {
    }

    protected virtual void OnMouseEnter(object sender, EventArgs e)
    {
    }

    protected virtual void OnMouseLeave(object sender, EventArgs e)
    {
    }

    protected virtual void OnKeyDown(object sender, KeyEventArgs e)
    {
    }

    protected virtual void OnKeyUp(object sender, KeyEventArgs e)
    {
    }

    #endregion

    #region IViewerContextListener Members

    /// <summary>
    /// OnViewerContextModifying runs before and OnViewerContextModified after the document and
    /// transform are refreshed, so only the second hook sees the updated values.
    /// </summary>
    public virtual void ViewerContextModified(ViewerContext source,
        ViewerContextChange change)
    {
        OnViewerContextModifying(change);

        // Only a Document change swaps documents, and HookDocument drops the previous document's
        // handlers first.
        if (change == ViewerContextChange.Document)
            HookDocument(m_viewerContext.getDocument());

        UpdateTransform();

        OnViewerContextModified(change);
    }

    public virtual void OnViewerContextModifying(ViewerContextChange change)
    {
    }

    public virtual void OnViewerContextModified(ViewerContextChange change)
    {
    }

    #endregion

    #region Helper methods

    protected Layer GetFeedbackLayer(ViewerContext viewerContext)
    {
        // The null-forgiving operator only silences nullable warnings, so callers still receive
        // null here and must check for it.
        if (viewerContext is null)
            return null!;

        var lpane = BrowserUI.ViewerManager.getLayeredPane(viewerContext);

        return lpane?.getFeedbackLayer()!;
    }

    protected ObjectLayer GetObjectLayer(ViewerContext viewerContext)
    {
        if (viewerContext is null)
            return null!;

        var lpane = BrowserUI.ViewerManager.getLayeredPane(viewerContext);

        return lpane?.getObjectLayer()!;
    }

    /// <summary>
    /// The scope's bounds origin, both zoom factors and the view offset are copied into
    /// Transformation. When there is no stack view model or no scope, the previous values are left
    /// in place.
    /// </summary>
    protected virtual void UpdateTransform()
    {
        // convert screen to image coordinates

        var stackViewModel
            = m_viewerContext?.getStackViewModel();

        if (stackViewModel is null)
            return;

        var image = stackViewModel.getScope();

        if (image is null)
            return;

        Transformation.ScopeX = image.Bounds.X;
        Transformation.ScopeY = image.Bounds.Y;
        Transformation.ZoomX = stackViewModel.ZoomFactorX;
        Transformation.ZoomY = stackViewModel.ZoomFactorY;
        Transformation.ViewX = stackViewModel.getViewOffset().X;
        Transformation.ViewY = stackViewModel.getViewOffset().Y;
    }

    #endregion

    #region Document / Region Modification Handling

    /// <summary>
    /// Unhooking first means hooking the same document twice adds no duplicate handlers, and
    /// passing null simply detaches the current document.
    /// </summary>
    protected virtual void HookDocument(Document doc)
    {
        if (m_document is not null)
            UnhookDocument();

        m_document = doc;

        if (m_document is null)
            return;
        m_document.ColorSettingsChanged += Document_ColorSettingsChanged;
        m_document.StructureChanged += Document_StructureChanged;
        m_document.RegionModified += Document_RegionModified;
    }

    protected virtual void UnhookDocument()
    {
        if (m_document is not null)
        {
            m_document.ColorSettingsChanged -= Document_ColorSettingsChanged;
            m_document.StructureChanged -= Document_StructureChanged;
            m_document.RegionModified -= Document_RegionModified;
        }
        // Cleared even when nothing was hooked, so m_document is null after every call.
        m_document = null;
    }

    protected virtual void Document_StructureChanged(object sender,
        DocumentStructureChangedEventArgs e)
    {
    }

    protected virtual void Document_ColorSettingsChanged(object sender,
        ColorSettingsEventArgs e)
    {
    }

    protected virtual void Document_RegionModified(object sender,
        RegionModifiedEventArgs e)
    {
    }
    #endregion
}
