/*
 * Registers a view panel that hosts the WPF training home screen inside a Windows Forms control
 * and keeps it in step with the current document. The descriptor builds the panel. The panel
 * creates a view model whose close callback hides the panel by its id, wraps the home screen in an
 * ElementHost, and is then attached to the viewer context. Each document change on the attached
 * context recomputes whether any trainer may open, and the view model passes that on to its
 * commands.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using static calnera.BrowserUI;
using calnera.browser;


namespace AITrainings {
  public class AITrainingFormsDescriptor : ViewPanelDescriptor {
    public const string VIEWPANEL_ID = "ai.trainers.homescreen.viewpanel";
    public const string NAME = "AI Training";

    public override IViewPanel CreateViewPanel (ViewerContext viewerContext) {
      var viewpanel = new AITrainingFormsViewPanel (viewerContext);
      // SubViewChanged runs right after construction so that the new panel listens for document
      // changes of the context it was created for; the constructor only hands the context to the
      // view model.
      viewpanel.SubViewChanged (viewerContext);
      return viewpanel;
    }

    public AITrainingFormsDescriptor() {
      Id = VIEWPANEL_ID;
      Name = NAME;
    }
  }
  internal class AITrainingFormsViewPanel : IViewPanel {
    const string SourceID = "AITrainingViewPanel";
    private ViewerContext m_viewerContext = null;
    private readonly ElementHost m_host;
    private AITrainingViewModel m_panelModel;
    public AITrainingFormsViewPanel(ViewerContext viewerContext) {
      // The close callback hides this panel in the given viewer by the descriptor id, so view
      // model commands can dismiss the home screen without holding a reference to the panel.
      m_panelModel = new AITrainingViewModel{
        ViewerContext = viewerContext,
        CloseWindow = () => calnera.BrowserUI.ViewerManager.HideViewPanel (viewerContext, AITrainingFormsDescriptor.VIEWPANEL_ID),
        SourceID = SourceID
      };
      m_host = new ElementHost  {
        Dock = DockStyle.Fill,
        Child = new AITrainingHomeScreen{ DataContext = m_panelModel }
      };
      // F1 help on the host is answered by this panel and marked handled.
      m_host.HelpRequested += OnHelpRequested;
    }

    public string ViewPanelId => AITrainingFormsDescriptor.VIEWPANEL_ID;

    public Control ViewPanelControl => m_host;

    /// <summary>
    /// Unsubscribing from the old context before subscribing to the new one stops a previously
    /// attached context from still driving this panel. A null context leaves the panel with no
    /// subscription.
    /// </summary>
    public void SubViewChanged(ViewerContext newSubViewer) {
      if (m_viewerContext != null) {
        m_viewerContext.DocumentChanged -= On_DocumentChanged;
      }
      m_viewerContext = newSubViewer;
      if (m_viewerContext != null) {
        m_viewerContext.DocumentChanged += On_DocumentChanged;
      }
    }

    /// <summary>
    /// Drops the view model reference and returns true whether or not force is set.
    /// </summary>
    public bool Close (bool force) {
      if (m_panelModel != null) {
        m_panelModel = null;
      }
      return true;
    }

    private void OnHelpRequested(object sender,HelpEventArgs hevent) {
      const int helpId = 8033;
      BrowserControls.ContextHelpProvider.ShowHelp(helpId);
      hevent.Handled = true;
    }

    /// <summary>
    /// Trainers may open only when a document exists and its image container is not read-only. With
    /// no context, or after Close has cleared the model, nothing changes.
    /// </summary>
    private void On_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args) {
      if(m_viewerContext != null) {
        var document = m_viewerContext.getDocument();
        if(m_panelModel != null) {
          m_panelModel.CanOpenAnyTrainer = document != null && !document.ImageContainer.IsReadOnly;
        }
      }
    }
  }
}
