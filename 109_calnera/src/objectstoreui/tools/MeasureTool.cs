/*
 * Lets the user measure with a line, rectangle or polygon mouse tool, all sharing one
 * MeasureToolModel. The model's Mode property picks which tool is active, and only that tool is
 * attached to the viewer context. Each activation creates a new options bar bound to the model,
 * and deactivation unbinds it and detaches the active tool.
 */
using calnera.browser;
using calnera.visionui.tools;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.tools
{
  /// <summary>
  /// Instance of the Measure Tool.
  /// </summary>
  internal class MeasureTool : IMultiplexerToolInstance
  {
    private calnera.browser.ViewerContext m_viewerContext;
    private MeasureToolModel m_model;
    private MeasureToolOptionsBar m_optionsbar;
    /// <summary>
    /// The one mode tool currently attached to the viewer context.
    /// </summary>
    private AbstractMouseTool m_activeTool;
    private MeasureToolLine m_lineTool;
    private MeasureToolRectangle m_rectangleTool;
    private MeasureToolPolygon m_polygonTool;

    /// <summary>
    /// Constructor
    /// </summary>
    public MeasureTool()
    {
      m_model = new MeasureToolModel();
      m_lineTool = new MeasureToolLine(m_model);
      m_rectangleTool = new MeasureToolRectangle(m_model);
      m_polygonTool = new MeasureToolPolygon(m_model);

      m_model.PropertyChanged += OnModelPropertyChanged;
      // At construction there is no viewer context yet, so the first mode tool is attached to null
      // until ActivateInstance.
      SetMode(m_model.Mode);
    }


    /// <summary>
    /// Activates this instance
    /// </summary>
    public void ActivateInstance(Tool tool)
    {
      m_viewerContext = tool.getViewerContext();
      m_activeTool.SetViewerContext(tool.getViewerContext());

      m_optionsbar = new MeasureToolOptionsBar();
      m_optionsbar.Dock = DockStyle.Fill;
      m_optionsbar.Model = m_model;
      tool.OptionsBar.Container.Controls.Add(m_optionsbar);
    }


    /// <summary>
    /// Deactivates this instance
    /// </summary>
    public void DeactivateInstance(Tool tool)
    {
      // Unbinding the model stops the options bar from working with it after deactivation.
      m_optionsbar.Model = null;
      m_optionsbar = null;
      m_activeTool.SetViewerContext(null);
      m_viewerContext = null;
    }


    /// <summary>
    /// A mode change while the tool is active moves the viewer context from the old mode tool to
    /// the new one.
    /// </summary>
    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Mode")
      {
        SetMode(m_model.Mode);
      }
    }


    /// <summary>
    /// The old tool is detached before the new one is attached. A mode with no case leaves no
    /// active tool.
    /// </summary>
    private void SetMode(MeasureToolMode mode)
    {
      AbstractMouseTool newMode = null;

      switch (mode)
      {
        case MeasureToolMode.Line:
          newMode = m_lineTool;
          break;
        case MeasureToolMode.Rectangle:
          newMode = m_rectangleTool;
          break;
        case MeasureToolMode.Polygon:
          newMode = m_polygonTool;
          break;
      }

      if (m_activeTool != null)
      {
        m_activeTool.SetViewerContext(null);
      }

      m_activeTool = newMode;

      if (m_activeTool != null)
      {
        m_activeTool.SetViewerContext(m_viewerContext);
      }
    }
  }
}
