/*
 * Hosts the WPF ObjectClassificationPanel inside a Windows Forms view panel that has a header
 * strip. The header's drop-down menu passes its actions to commands on the panel's view model. The
 * constructor builds the header and its fixed menu items, takes the controller and the view model
 * from the panel, and wraps the panel in an ElementHost. Each time the menu opens, it puts the
 * trainings back at the top and recomputes which actions are enabled from the controller's model.
 * The panel listens for DocumentChanged on its current viewer context and swaps its content
 * between a prompt and the hosted panel; SubViewChanged and Close move or drop that subscription.
 */
using static calnera.BrowserUI;
using calnera.machinelearning.core.oc;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using BrowserControls;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml;

namespace calnera.browser.objectclassification.ui
{
    [System.ComponentModel.DesignerCategory("Generic")]
    class ViewPanel : Control, IViewPanel
    {
        private ViewerContext m_context;
        private calnera.browser.objectclassification.model.ObjectClassificationViewModel m_viewModel;
        private ObjectClassificationController m_controller;

        private HeaderPanel m_header;

        private BorderPanel m_contentPanel;
        private BorderPanel m_headerPanel;

        private ElementHost m_host;
        private ObjectClassificationPanel m_panel;

        private ToolStripItem trainItem;
        private ToolStripItem oipItem;
        private ToolStripItem runItem;
        private ToolStripItem exportItem;
        private ToolStripItem deleteItem;
        /// <summary>
        /// Counts the entries inserted at the head of the drop-down: the trainings plus the More
        /// submenu when it is present. They sit above the first separator and are removed before
        /// each rebuild.
        /// </summary>
        private int m_firstStaticIndex = 0;

        public string ViewPanelId
        {
            // Fixed id that OnCloseClicked uses to hide this panel.
            get { return "ml.oc.viewpanel"; }
        }

        public Control ViewPanelControl
        {
            get { return this; }
        }

        public ViewPanel(ViewerContext context)
        {
            m_context = context;
            ResizeRedraw = true;
            AutoSize = true;

            ((ViewModelEventHandler)m_context).DocumentChanged += OnDocumentChanged;

            // The fill content panel is added before the top header panel. WinForms docks controls
            // from the back of the collection first, so the header takes the top strip and the
            // content fills the rest.
            m_contentPanel = new BorderPanel();
            m_contentPanel.AutoSize = true;
            m_contentPanel.BorderSides = BorderPanelSides.Top;
            m_contentPanel.Padding = new Padding(0, 0, 1, 1);
            m_contentPanel.Dock = DockStyle.Fill;

            Controls.Add(m_contentPanel);

            m_headerPanel = new BorderPanel();
            m_headerPanel.AutoSize = true;
            m_headerPanel.BorderSides = BorderPanelSides.Bottom | BorderPanelSides.Top;
            m_headerPanel.Padding = new Padding(0, 1, 1, 0);
            m_headerPanel.Dock = DockStyle.Top;

            Controls.Add(m_headerPanel);

            m_header = new HeaderPanel();
            m_header.AutoSize = true;
            m_header.Dock = DockStyle.Fill;
            m_header.Text = calnera.browser.objectclassification.Resources.ResourceStrings.ObjectClassificationTrainer_Title;

            m_header.CloseClick += OnCloseClicked;
            m_header.NewTrainingClick += OnNewTraining;
            m_header.HomeButtonClick += OnHome_Click;
            m_header.MenuButton.DropDownOpening += OnDropDownOpening;

            // This separator divides the training entries, inserted later at index 0, from the
            // fixed actions below it.
            m_header.MenuButton.DropDownItems.Add(new ToolStripSeparator());
            // Only Pro builds get a Home menu entry, but the header's HomeButtonClick is wired to
            // the same handler in every build.
            if (calnera.Browser.Product.IsPro)
            {
                m_header.MenuButton.DropDownItems.Add(
                    "Home",
                    TeltaTec.Resources.Images.home_icon_16,
                    OnHome_Click);

                m_header.MenuButton.DropDownItems.Add(new ToolStripSeparator());
            }
            m_header.MenuButton.DropDownItems.Add(
                "New Training",
                calnera.browser.objectclassification.Properties.Resources.add_16,
                OnNewTraining);
            m_header.MenuButton.DropDownItems.Add("Duplicate...", null,
                OnDuplicate);
            m_header.MenuButton.DropDownItems.Add("Rename...", null,
                OnRename);
            // References to Delete, Export, Train, Open in pipeline and Run are kept so
            // OnDropDownOpening can enable or disable them.
            deleteItem = m_header.MenuButton.DropDownItems.Add(
                "Delete",
                TeltaTec.Resources.Images.delete_icon_16,
                OnDelete);
            m_header.MenuButton.DropDownItems.Add(new ToolStripSeparator());
            m_header.MenuButton.DropDownItems.Add(
                "Import...",
                TeltaTec.Resources.Images16.FileImport,
                OnImport);
            exportItem = m_header.MenuButton.DropDownItems.Add(
                "Export...",
                TeltaTec.Resources.Images16.FileExport,
                OnExport);
            m_header.MenuButton.DropDownItems.Add(new ToolStripSeparator());
            trainItem = m_header.MenuButton.DropDownItems.Add(
                "Train",
                null,
                OnTrain);

            oipItem = m_header.MenuButton.DropDownItems.Add(
                GetOpenInPipelineLabel(),
                null,
                OnOpenInPipeline);

            runItem = m_header.MenuButton.DropDownItems.Add(
                "Run",
                null,
                Run);

            m_header.MenuButton.DropDownItems.Add(new ToolStripSeparator());
            m_header.MenuButton.DropDownItems.Add(
                "Help",
                TeltaTec.Resources.Images16.Help,
                OnHelp);

            m_headerPanel.Controls.Add(m_header);

            // The view model comes from an as cast, so it is null if the panel's DataContext is of
            // another type.
            m_panel = new ObjectClassificationPanel(m_context);
            m_controller = m_panel.Controller;
            m_viewModel = m_panel.DataContext as calnera.browser.objectclassification.model.ObjectClassificationViewModel;

            // The WPF panel is created once; CreateUI adds it to the content panel whenever a
            // document is open.
            m_host = new ElementHost();
            m_host.Dock = DockStyle.Fill;
            m_host.Child = m_panel;

            CreateUI();
        }
        /// <summary>
        /// Clearing first means repeated calls never stack controls. With no document only a
        /// centered prompt label is shown; otherwise only the hosted WPF panel is shown.
        /// </summary>
        private void CreateUI()
        {
            m_contentPanel.Controls.Clear();

            if (m_context.getDocument() == null)
            {
                m_header.SetBasicDesign(true);

                Label msgLabel = new Label();
                msgLabel.Text = "In order to use " + calnera.browser.objectclassification.Resources.ResourceStrings.ObjectClassificationTrainer_Title + " please open a document.";
                msgLabel.Dock = DockStyle.Fill;
                msgLabel.TextAlign = ContentAlignment.MiddleCenter;
                m_contentPanel.Controls.Add(msgLabel);
                return;
            }
            m_header.SetBasicDesign(false);

            m_contentPanel.Controls.Add(m_host);
        }
        /// <summary>
        /// Public entry point that does the same as the header's New Training action.
        /// </summary>
        public void CreateNewTraining()
        {
            m_viewModel.NewTrainingCommand.Execute(null);
        }

        private void OnTrain(object sender, EventArgs e)
        {
            m_viewModel.StartTrainingCommand.Execute(null);
        }
        private void Run(object sender, EventArgs e)
        {
            m_viewModel.RunClassificationCommand.Execute(null);
        }

        /// <summary>
        /// Marks F1 help as handled so it does not pass up to parent controls; help is shown from
        /// the Help menu item.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            hevent.Handled = true;
        }

        public static void OnHelp(Object sender, System.EventArgs e)
        {
            // Opens context help at a fixed topic id.
            ContextHelpProvider.ShowHelp(7007);
        }

        private void OnOpenInPipeline(object sender, EventArgs e)
        {
            m_viewModel.OpenInPipelineCommand.Execute(null);
        }

        string GetOpenInPipelineLabel()
        {
            return calnera.browser.objectclassification.model.ObjectClassificationViewModel.GetOpenInPipelineLabel();
        }
        private void OnExport(object sender, EventArgs e)
        {
            m_viewModel.ExportTrainingCommand.Execute(null);
        }
        private void OnImport(object sender, EventArgs e)
        {
            m_viewModel.ImportTrainingCommand.Execute(null);
        }
        private void OnDelete(object sender, EventArgs e)
        {
            m_viewModel.DeleteTrainingCommand.Execute(null);
        }
        private void OnRename(object sender, EventArgs e)
        {
            m_viewModel.RenameTrainingCommand.Execute(null);
        }
        private void OnDuplicate(object sender, EventArgs e)
        {
            m_viewModel.CopyTrainingCommand.Execute(null);
        }
        /// <summary>
        /// The entries from the previous opening are removed from index 0 and then rebuilt, so the
        /// menu shows the current trainings and their trained state.
        /// </summary>
        private void OnDropDownOpening(object sender, EventArgs e)
        {
            // remove previous trainings

            for (int i = 0; i < m_firstStaticIndex; i++)
            {
                m_header.MenuButton.DropDownItems.RemoveAt(0);
            }
            m_firstStaticIndex = 0;

            // The More submenu is inserted first at index 0, so the trainings inserted after it
            // end up above it.
            if (m_viewModel.TheRest.Count() > 0)
            {
                m_firstStaticIndex++;
                var moreMenu = new ToolStripMenuItem("More");
                m_header.MenuButton.DropDownItems.Insert(m_firstStaticIndex - 1, moreMenu);
                foreach (var training in m_viewModel.TheRest)
                {
                    // Each training's XML is parsed to read IsTrained. Trained entries get the run
                    // icon and others the stop icon; a training that deserializes to null gets no
                    // entry.
                    XmlDocument theXmlDocument = new XmlDocument();
                    theXmlDocument.LoadXml(training.Xml);
                    ObjectClassificationConfiguration theCurrentTraining
                        = ObjectClassificationSerializer.DeserializeConfiguration(theXmlDocument);
                    if (theCurrentTraining != null)
                    {
                        var icon = calnera.browser.objectclassification.Properties.Resources.stop_16;
                        if (theCurrentTraining.IsTrained)
                            icon = calnera.browser.objectclassification.Properties.Resources.run_16;

                        // The lambda captures this iteration's training, so each item selects its
                        // own training.
                        var item = new ToolStripMenuItem(training.Name, icon, (a, b) =>
                       {
                           m_viewModel.SelectTrainingCommand.Execute(training);
                       });
                        moreMenu.DropDownItems.Add(item);
                    }
                }
            }

            // Walking the list in reverse while inserting at 0 keeps the original order. With
            // FirstFive A, B, C and a More menu, the top reads A, B, C, More and
            // m_firstStaticIndex ends at 4.
            foreach (var training in m_viewModel.FirstFive.Reverse())
            {
                XmlDocument theXmlDocument = new XmlDocument();
                theXmlDocument.LoadXml(training.Xml);
                ObjectClassificationConfiguration theCurrentTraining
                    = ObjectClassificationSerializer.DeserializeConfiguration(theXmlDocument);
                if (theCurrentTraining != null)
                {
                    var icon = calnera.browser.objectclassification.Properties.Resources.stop_16;
                    if (theCurrentTraining.IsTrained)
                        icon = calnera.browser.objectclassification.Properties.Resources.run_16;

                    // The counter rises only when an item is actually inserted, so the next
                    // opening removes exactly the inserted items.
                    m_firstStaticIndex++;

                    var item = new ToolStripMenuItem(training.Name, icon, (a, b) =>
                    {
                        m_viewModel.SelectTrainingCommand.Execute(training);
                    });
                    m_header.MenuButton.DropDownItems.Insert(0, item);
                }
            }

            // Train needs a model that is trainable and not yet trained. Open in pipeline, Run and
            // Export need a trained model. Delete needs more than one training, so the last
            // training cannot be deleted from this menu.
            trainItem.Enabled = m_controller.Model.IsTrainable && !m_controller.Model.IsTrained;
            oipItem.Enabled = m_controller.Model.IsTrained;
            runItem.Enabled = m_controller.Model.IsTrained;
            exportItem.Enabled = m_controller.Model.IsTrained;
            deleteItem.Enabled = m_controller.Model.Trainings.Count > 1;
        }
        private void OnHome_Click(object sender, EventArgs e)
        {
            // Switches to the home screen view panel by its fixed id.
            calnera.BrowserUI.ViewerManager.ShowViewPanel(m_context, "ai.trainers.homescreen.viewpanel");
        }
        private void OnNewTraining(object sender, EventArgs e)
        {
            m_viewModel.NewTrainingCommand.Execute(null);
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            calnera.BrowserUI.ViewerManager.HideViewPanel(m_context, ViewPanelId);
        }

        /// <summary>
        /// In Pro builds the object-style preview on the stack view model is cleared first, then
        /// the panel detaches from its context and from the WPF child. The force flag is not read,
        /// and the method always returns true.
        /// </summary>
        public bool Close(bool force)
        {
            if (calnera.Browser.Product.IsPro)
            {
                (m_context as StackViewModelEventHandler).getStackViewModel().ObjectStyles.Preview = null;
            }
            // Passing null drops the DocumentChanged subscription and hands null to the WPF panel.
            SubViewChanged(null);
            if (m_host != null)
            {
                m_host.Child = null;
            }

            return true;
        }
        /// <summary>
        /// The handler is removed from the old context before it is added to the new one, so it
        /// stays attached to a single context. The casts throw if a context is not a
        /// ViewModelEventHandler.
        /// </summary>
        public void SubViewChanged(ViewerContext newSubViewer)
        {
            if (m_context != null)
            {
                ((ViewModelEventHandler)m_context).DocumentChanged -= OnDocumentChanged;
            }
            m_context = newSubViewer;
            if (m_context != null)
            {
                ((ViewModelEventHandler)m_context).DocumentChanged += OnDocumentChanged;
            }
            if (m_panel != null)
                m_panel.SetViewerContext(newSubViewer);
        }

        /// <summary>
        /// Rebuilds the content to match whether a document is now open.
        /// </summary>
        void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            CreateUI();
        }
    }
}
