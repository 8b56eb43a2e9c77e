/*
 * Wraps one CameraControl as a browser panel, passing viewer-context changes to it and detaching
 * it from any viewer context when disposed.
 */
namespace calnera.browser.CameraPanel;

internal class CameraPanelAdapter : PanelAdapter
{
    private CameraControl m_control;

    public CameraPanelAdapter(string id) : base(id)
    {
        HelpId = 2006;
        m_control = new CameraControl();
    }

    public override System.Windows.FrameworkElement GetControl()
    {
        return m_control;
    }

    public override void Dispose()
    {
        m_control?.SetViewerContext(null);
        m_control = null;
    }

    /// <summary>
    /// Must not be called after Dispose, since m_control is null then.
    /// </summary>
    public override void SetViewerContext(ViewerContext viewerContext)
    {
        m_control.SetViewerContext(viewerContext);
    }
}
