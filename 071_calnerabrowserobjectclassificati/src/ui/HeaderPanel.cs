/*
 * Toolbar header for the trainer panel, made of a title label plus close, menu and new-training
 * buttons, with a home button added only when Product.IsPro is true. The buttons' Click events are
 * exposed as HeaderPanel events whose add and remove go straight to the buttons. The menu button
 * itself is exposed through MenuButton. SetBasicDesign toggles the menu and new-training buttons.
 */
using static calnera.Browser;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
// using calnera.browser.objectclassification.Properties;
using TeltaTec.Resources;

namespace calnera.browser.objectclassification.ui
{
    [DesignerCategory("Generic")]
    class HeaderPanel: BrowserControls.BrowserToolStrip
    {
        protected ToolStripLabel m_name;
        protected ToolStripButton m_closeToolStripButton;
        protected ToolStripDropDownButton m_menu;
        ToolStripButton m_homeButton;
        protected ToolStripButton m_newToolStripButton;

        public HeaderPanel()
        {
            Padding = new System.Windows.Forms.Padding(1, 1, 1, 2);
            Margin = new System.Windows.Forms.Padding(0);
            BackColor = System.Drawing.Color.FromArgb(197, 197, 197);
            GripStyle = ToolStripGripStyle.Hidden;

            Padding zero = new Padding(0);

            // This label's text is also what the Text property reads and writes.
            m_name = new ToolStripLabel("Machine Learning Trainer", null)
            {
                Margin = new Padding(2, 0, 0, 0),
                Padding = zero,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
            };

            m_closeToolStripButton = new SimpleToolStripButton(Images.panel_close_icon_16)
            {
                Margin = new Padding(0),
                Padding = zero,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = "Close",
            };

            m_menu = new ToolStripDropDownButton(Properties.Resources.menu_16)
            {
                Margin = zero,
                Padding = new Padding(1, 0, 1, 0),
                ShowDropDownArrow = false,
                ToolTipText = "Menu",
                Alignment = ToolStripItemAlignment.Right,
            };

            m_homeButton = new ToolStripButton(Images.home_icon_16)
            {
                Margin = zero,
                Padding = zero,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = AITrainings.Resources.ResourceStrings.Trainer_Header_HomeButton_Tooltip,
            };

            m_newToolStripButton = new ToolStripButton(Properties.Resources.add_16)
            {
                ToolTipText = "New Training",
                Margin = zero,
                Padding = zero,
                Alignment = ToolStripItemAlignment.Right,
            };

            // The home button is left out of this list and is added only when Product.IsPro is
            // true.
            Items.AddRange(new ToolStripItem[] { m_name, m_closeToolStripButton, m_menu, m_newToolStripButton });

            if (Product.IsPro)
                Items.Add(m_homeButton);
        }

        /// <summary>
        /// Mirrors the title label, so setting Text on the strip changes the title that is shown.
        /// </summary>
        public override string Text
        {
            get { return m_name.Text; }
            set { m_name.Text = value; }
        }

        public ToolStripDropDownButton MenuButton 
        {
            get { return m_menu; }
        }

        public event EventHandler HomeButtonClick
        {
            // The button exists even when it was not added, so subscribing works either way; the
            // button is simply not shown then.
            add { m_homeButton.Click += value; }
            remove { m_homeButton.Click -= value; }
        }

        public event EventHandler CloseClick
        {
            add { m_closeToolStripButton.Click += value; }
            remove { m_closeToolStripButton.Click -= value; }
        }

        public event EventHandler NewTrainingClick
        {
            add { m_newToolStripButton.Click += value; }
            remove { m_newToolStripButton.Click -= value; }
        }

        /// <summary>
        /// Passing true hides the menu and new-training buttons; the title, close and home buttons
        /// stay as they are.
        /// </summary>
        public void SetBasicDesign(bool hide)
        {
            m_menu.Visible = !hide;
            m_newToolStripButton.Visible = !hide;
        }

    }

    [DesignerCategory("Generic")]
    class SimpleToolStripButton : ToolStripButton
    {
        public SimpleToolStripButton() { }
        public SimpleToolStripButton(System.Drawing.Image image): base(image) { }

        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            // The size is always 22 by 22 pixels, whatever space the strip offers, so the close
            // icon keeps a fixed square.
            return new System.Drawing.Size(22, 22);
        }
    }
}
