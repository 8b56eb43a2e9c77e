/*
 * Shows a move tool's state and turns its clicks into events. Button states and a label mirror a
 * MoveToolModel's selected and picked object counts. Each button click becomes an ActionTriggered
 * event carrying an Action value and a null argument. The Model setter moves the PropertyChanged
 * subscription to the new model and refreshes at once, so every later model change re-runs
 * RefreshUI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TeltaTec.Resources;

namespace calnera.objectstoreui.tools
{
    internal partial class MoveToolOptionsBar : UserControl
    {
        #region Action Enum

        public enum Action
        {
            Pick,
            Drop,
            Copy,
            Cancel
        }

        #endregion

        #region Event ActionTriggerEventHandler

        public delegate void ActionTriggerEventHandler(Object sender, Action action, Object argument);

        public event ActionTriggerEventHandler ActionTriggered;

        protected void OnActionTriggered(Action action)
        {
            OnActionTriggered(action, null);
        }

        protected void OnActionTriggered(Action action, Object argument)
        {
            // If no handler is attached, the click is dropped.
            if (ActionTriggered != null)
                ActionTriggered(this, action, argument);
        }

        #endregion

        #region fields

        MoveToolModel m_model;

        #endregion

        public MoveToolOptionsBar()
        {
            InitializeComponent();

            // Each icon is rendered at the strip's ImageScalingSize so it matches the strip's
            // current scaling.
            m_pickButton.Image = new BrowserControls.MultiresolutionImage(
                Images.copy_icon_16).GetImage(m_toolStrip.ImageScalingSize);
            m_dropButton.Image = new BrowserControls.MultiresolutionImage(
                Images.move_icon_16).GetImage(m_toolStrip.ImageScalingSize);
            m_dropCopyButton.Image = new BrowserControls.MultiresolutionImage(
                Images.paste_icon_16).GetImage(m_toolStrip.ImageScalingSize);
        }

        public MoveToolModel Model
        {
            get { return m_model; }
            set
            {
                // Detach from the old model first; otherwise it would keep refreshing this bar
                // after being replaced.
                if (m_model != null)
                    m_model.PropertyChanged -= OnModelPropertyChanged;

                m_model = value;

                // A null model leaves the controls in their last state, since RefreshUI
                // dereferences m_model.
                if (m_model != null)
                {
                    m_model.PropertyChanged += OnModelPropertyChanged;

                    RefreshUI();
                }
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(10004);
            hevent.Handled = true;
        }


        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            // The ?. yields a null int? when a collection is null, and comparing null with 0 is
            // false, so a missing collection disables the related buttons.
            var hasObjects = (m_model.SelectedObjects?.Count > 0);

            m_pickButton.Enabled = hasObjects;

            var pickedObjects = m_model.PickedObjects?.Count;
            m_dropButton.Enabled = pickedObjects > 0;
            m_dropCopyButton.Enabled = pickedObjects > 0;

            m_toolStripSeparator.Visible = (pickedObjects > 0);

            m_infoLabel.Visible = (pickedObjects > 0);

            // With 0 or null picked objects this still sets "1 object copied", but the label is
            // hidden then; with 3 it reads "3 objects copied".
            m_infoLabel.Text = pickedObjects > 1 ?
                String.Format("{0} objects copied", pickedObjects) :
                "1 object copied";
        }

        private void OnPickClicked(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Pick);
        }
    
        private void OnDropClicked(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Drop);
        }

        /// <summary>
        /// This is raised by the "Paste" button, while "Move Here" raises Drop and "Copy Selected
        /// Objects" raises Pick.
        /// </summary>
        private void OnCopyClicked(object sender, EventArgs e)
        {
            OnActionTriggered(Action.Copy);
        }
    }
}
