/*
 * A user control with a main content panel filling the top and a collapsible settings bar docked
 * at the bottom. Closing the bar hides it and shows a thin strip with an open button instead. The
 * bar holds a fixed left area and a main settings flow panel inside a clipping container. When
 * that panel is wider than its container, its Left is shifted to scroll it. The left and right
 * scroll buttons are shown or hidden after every size change and scroll step. Holding a scroll
 * button moves the panel 30 pixels at once, then after 250 ms moves it 3 pixels every 10 ms until
 * the mouse is released.
 */
namespace BrowserControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    [Description("A Panel with a collapsable settings bar at the bottom.")]
    [Designer(typeof(SettingsbarPanelDesigner))]
    [DefaultProperty("SettingsPanelVisible")]
    public class SettingsbarPanel : UserControl
    {
        /// <summary>
        /// The child fills the settings bar area, and BringToFront gives it priority in that area's
        /// docking.
        /// </summary>
        public void AddSettingsBarChild(System.Windows.Forms.Control control)
        {
            control.Dock = DockStyle.Fill;
            m_settingsbarArea.Controls.Add(control);
            // In front of the bar's own Fill-docked scroll container, which would otherwise cover it.
            control.BringToFront();
        }

        [Description("The main settings panel to add your controls to.")]
        public System.Windows.Forms.Panel MainContentPanel
        {
            get
            {
                return m_mainContentPanel;
            }
        }

        [Description("The main content panel to add your control to.")]
        public System.Windows.Forms.Panel MainSettingsContentPanel
        {
            get
            {
                return m_mainSettingsContentPanel;
            }
        }


        [Description("The left settings panel to add your controls to.")]
        public System.Windows.Forms.Panel LeftSettingsContentPanel
        {
            get
            {
                return m_leftSettingsContentPanel;
            }
        }

        /// <summary>
        /// The bar and the open strip are always set to opposite visibility. Layout is suspended so
        /// both changes are applied in one pass. The event fires on every set, even when the value
        /// is unchanged.
        /// </summary>
        [Description("Show/Hide the settings bar.")]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool SettingsPanelVisible
        {
            get
            {
                return m_settingsbarArea.Visible;
            }
            set
            {
                this.SuspendLayout();
                m_settingsbarArea.Visible = value;
                m_openButtonPanel.Visible = !value;
                this.ResumeLayout(true);
                this.OnSettingsPanelVisibleChanged();
            }
        }


        public event EventHandler SettingsPanelVisibleChanged;

      
        /// <summary>
        /// Shared by startScrolling, the tick handler and MouseUp; its Interval is switched between
        /// the first delay and the repeat rate.
        /// </summary>
        Timer m_scrollTimer = new Timer();
        private ScrollDirection m_currentScrollDirection;

        public SettingsbarPanel()
        {
            this.InitializeComponent();

            // Painting goes through an off-screen buffer to reduce flicker.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            m_scrollTimer.Tick += new EventHandler(onScrollTimerTick);
        }

        protected virtual void OnSettingsPanelVisibleChanged()
        {
            if (SettingsPanelVisibleChanged != null)
            {
                SettingsPanelVisibleChanged(this, EventArgs.Empty);
            }
        }

        private void OnPaintLeftSettingsSeparator(object sender, PaintEventArgs e)
        {
            Graphics gfx = e.Graphics;
            // Draws a dark line at x = 0 and a light line at x = 1 down the clipped height, giving
            // a two-pixel divider.
            int height = e.ClipRectangle.Height;
            using (Pen p = new Pen(Color.FromArgb(97, 104, 115)))
            {
                using (Pen p2 = new Pen(Color.FromArgb(208, 212, 217)))
                {
                    gfx.DrawLine(p, 0, 0, 0, height);
                    gfx.DrawLine(p2, 1, 0, 1, height);
                }
            }
        }

        private void m_closeButton_Click(object sender, EventArgs e)
        {
            this.SettingsPanelVisible = false;
        }

        private void m_openButton_Click(object sender, EventArgs e)
        {
            this.SettingsPanelVisible = true;
        }

        private void m_mainSettingsContentPanel_ControlAdded(object sender, ControlEventArgs e)
        {
            // A new child resets any scrolling, so the panel starts again at its left edge.
            m_mainSettingsContentPanel.Left = 0;
            this.adjustMainSettingsContentPanelSize();
            this.checkMainSettingsScroller();
        }

        private void m_mainSettingsContentPanel_ControlRemoved(object sender, ControlEventArgs e)
        {
            this.adjustMainSettingsContentPanelSize();
            this.checkMainSettingsScroller();
        }

        private void adjustMainSettingsContentPanelSize()
        {
            Size s = m_mainSettingsContentPanel.PreferredSize;
            // The width is at least the container's width so the panel always fills it; it is
            // wider only when the children need it. For example, a preferred width of 500 in a
            // 341-wide container gives a width of 500. The height always matches the container.
            m_mainSettingsContentPanel.Size = new System.Drawing.Size(Math.Max(s.Width, m_mainSettingsScrollContainer.Width), m_mainSettingsScrollContainer.Height);
            if (m_mainSettingsScrollContainer.Width >= m_mainSettingsContentPanel.Width)
            {
                m_mainSettingsContentPanel.Left = 0;
            }
        }

        private void checkMainSettingsScroller()
        {
            // The right button shows while the panel extends past the container, and the left
            // button shows while it is scrolled. For example, width 500 at Left 0 gives a right
            // edge of 500 > 341, so only the right button shows.
            m_rightScrollButton.Visible = m_mainSettingsContentPanel.Bounds.Right > m_mainSettingsScrollContainer.Width;
            m_leftScrollButton.Visible = m_mainSettingsContentPanel.Left < 0;
        }

        private void m_mainSettingsContentPanel_Layout(object sender, LayoutEventArgs e)
        {
            this.checkMainSettingsScroller();
        }

        private void onScrollButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            m_currentScrollDirection = ScrollDirection.None;
            m_scrollTimer.Stop();
            this.checkMainSettingsScroller();		
        }

        private void scrollLeft(int pixels)
        {
            // This snaps to 0 when the step plus the left button width would pass the start. With
            // the button at 20, Left -40 and a step of 30 gives 30 + 20 - 40 = 10 > 0, so Left
            // becomes 0. Left -100 gives -50, so Left moves by Min(30, 100) to -70.
            if (pixels + m_leftScrollButton.Width + m_mainSettingsContentPanel.Location.X > 0)
            {
                m_mainSettingsContentPanel.Left = 0;
            }
            else
            {
                m_mainSettingsContentPanel.Left += Math.Min(pixels, -m_mainSettingsContentPanel.Location.X);
            }
            this.checkMainSettingsScroller();
        }

        private void scrollRight(int pixels)
        {
            // diff is how far the panel's right edge sticks out past the container. If what would
            // remain after the step is no more than the right button width, the whole diff is
            // scrolled so the edges line up. For example, diff 45 and step 30 leaves 15 <= 20, so
            // Left moves by 45. With diff 159 it moves by 30.
            int diff = m_mainSettingsContentPanel.Bounds.Right - m_mainSettingsScrollContainer.Width;
            if (diff - pixels <= m_rightScrollButton.Width)
            {
                m_mainSettingsContentPanel.Left -= diff;
            }
            else
            {
                m_mainSettingsContentPanel.Left -= Math.Min(pixels, diff);
            }
            this.checkMainSettingsScroller();
        }

        private void onLeftScrollButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the left mouse button scrolls; one 30-pixel step happens right away, before the
            // timer repeats.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.scrollLeft(30);
                this.startScrolling(ScrollDirection.Left);
            }
        }

        private void onRightScrollButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.scrollRight(30);
                this.startScrolling(ScrollDirection.Right);
            }		
        }

        private void startScrolling(ScrollDirection direction)
        {
            m_currentScrollDirection = direction;
            // This is the first delay before repeating; the tick handler lowers it to 10 ms, and
            // the next press sets it back to 250.
            m_scrollTimer.Interval = 250;
            m_scrollTimer.Start();
        }

        private void onScrollTimerTick(object sender, EventArgs e)
        {
            this.m_scrollTimer.Interval = 10;
            switch (m_currentScrollDirection)
            {
                case ScrollDirection.Left:
                    this.scrollLeft(3);
                    break;
                case ScrollDirection.Right:
                    this.scrollRight(3);
                    break;
                // A tick with no direction, such as one arriving after MouseUp cleared it, stops
                // the timer.
                default:
                    m_currentScrollDirection = ScrollDirection.None;
                    m_scrollTimer.Stop();
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsbarPanel));
            this.m_mainContentPanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.Control leftSettingsSeparator = new System.Windows.Forms.Panel();
            this.m_openButtonPanel = new System.Windows.Forms.Panel();
            this.m_openButton = new ImageButton();
            this.m_mainSettingsScrollContainer = new System.Windows.Forms.Panel();
            this.m_mainSettingsContentPanel = new SettingsBarContentContainer();
            this.m_rightScrollButton = new ImageButton();
            this.m_leftScrollButton = new ImageButton();
            this.m_closeButton = new ImageButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_settingsbarArea = new System.Windows.Forms.Panel();
            System.Windows.Forms.Panel topSeparatorPanel = new System.Windows.Forms.Panel();
            this.m_leftSettingsContentPanel = new SettingsBarContentContainer();
            this.m_openButtonPanel.SuspendLayout();
            this.m_mainSettingsScrollContainer.SuspendLayout();
            this.m_settingsbarArea.SuspendLayout();
            this.SuspendLayout();
            // 
            // leftSettingsSeparator
            // 
            leftSettingsSeparator.Dock = System.Windows.Forms.DockStyle.Right;
            leftSettingsSeparator.Location = new System.Drawing.Point(98, 0);
            leftSettingsSeparator.Name = "leftSettingsSeparator";
            leftSettingsSeparator.Size = new System.Drawing.Size(2, 37);
            leftSettingsSeparator.TabIndex = 0;
            leftSettingsSeparator.Paint += OnPaintLeftSettingsSeparator;
            // 
            // topSeparatorPanel
            // 
            topSeparatorPanel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            topSeparatorPanel.Dock = DockStyle.Bottom;
            topSeparatorPanel.Location = new System.Drawing.Point(0, 288);
            topSeparatorPanel.Name = "topSeparatorPanel";
            topSeparatorPanel.Size = new System.Drawing.Size(498, 1);
            topSeparatorPanel.TabIndex = 2;
            // 
            // m_mainContentPanel
            // 
            this.m_mainContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainContentPanel.Location = new System.Drawing.Point(0, 0);
            this.m_mainContentPanel.Name = "m_mainContentPanel";
            this.m_mainContentPanel.Size = new System.Drawing.Size(498, 288);
            this.m_mainContentPanel.TabIndex = 0;
            // 
            // m_openButtonPanel
            // 
            this.m_openButtonPanel.BackColor = System.Drawing.Color.FromArgb(168, 179, 197);
            this.m_openButtonPanel.Controls.Add(this.m_openButton);
            this.m_openButtonPanel.Dock = DockStyle.Bottom;
            this.m_openButtonPanel.Location = new System.Drawing.Point(0, 289);
            this.m_openButtonPanel.Name = "m_openButtonPanel";
            this.m_openButtonPanel.Size = new System.Drawing.Size(498, 10);
            this.m_openButtonPanel.TabIndex = 0;
            this.m_openButtonPanel.Visible = false;
            // 
            // m_openButton
            // 
            this.m_openButton.Dock = DockStyle.Right;
            this.m_openButton.ImageHot = global::BrowserControls.Properties.Resources.settingsbar_open_hover;
            this.m_openButton.ImageNormal = global::BrowserControls.Properties.Resources.settingsbar_open;
            this.m_openButton.ImagePushed = global::BrowserControls.Properties.Resources.settingsbar_open_click;
            this.m_openButton.Location = new System.Drawing.Point(481, 0);
            this.m_openButton.Name = "m_openButton";
            this.m_openButton.Size = new System.Drawing.Size(17, 10);
            this.m_openButton.TabIndex = 0;
            this.toolTip1.SetToolTip(this.m_openButton, "Open Settings");
            this.m_openButton.Click += new System.EventHandler(this.m_openButton_Click);
            // 
            // m_mainSettingsScrollContainer
            // 
            this.m_mainSettingsScrollContainer.Controls.Add(this.m_mainSettingsContentPanel);
            this.m_mainSettingsScrollContainer.Dock = DockStyle.Fill;
            this.m_mainSettingsScrollContainer.Location = new System.Drawing.Point(20, 0);
            this.m_mainSettingsScrollContainer.Name = "m_mainSettingsScrollContainer";
            this.m_mainSettingsScrollContainer.Size = new System.Drawing.Size(341, 37);
            this.m_mainSettingsScrollContainer.TabIndex = 0;
            // 
            // m_mainSettingsContentPanel
            // 
            this.m_mainSettingsContentPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.m_mainSettingsContentPanel.Location = new System.Drawing.Point(0, 0);
            this.m_mainSettingsContentPanel.Name = "m_mainSettingsContentPanel";
            this.m_mainSettingsContentPanel.Size = new System.Drawing.Size(341, 37);
            this.m_mainSettingsContentPanel.TabIndex = 0;
            this.m_mainSettingsContentPanel.WrapContents = false;
            this.m_mainSettingsContentPanel.ControlAdded += new ControlEventHandler(m_mainSettingsContentPanel_ControlAdded);
            this.m_mainSettingsContentPanel.ControlRemoved += new ControlEventHandler(m_mainSettingsContentPanel_ControlRemoved);
            this.m_mainSettingsContentPanel.Layout += new LayoutEventHandler(m_mainSettingsContentPanel_Layout);
            // 
            // m_rightScrollButton
            // 
            this.m_rightScrollButton.Dock = DockStyle.Right;
            this.m_rightScrollButton.ImageHot = ((System.Drawing.Image)(resources.GetObject("m_rightScrollButton.ImageHot")));
            this.m_rightScrollButton.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_rightScrollButton.ImageNormal")));
            this.m_rightScrollButton.ImagePushed = ((System.Drawing.Image)(resources.GetObject("m_rightScrollButton.ImagePushed")));
            this.m_rightScrollButton.Location = new System.Drawing.Point(361, 0);
            this.m_rightScrollButton.Name = "m_rightScrollButton";
            this.m_rightScrollButton.Size = new System.Drawing.Size(20, 37);
            this.m_rightScrollButton.TabIndex = 0;
            this.m_rightScrollButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onScrollButton_MouseUp);
            this.m_rightScrollButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onRightScrollButton_MouseDown);
            // 
            // m_leftScrollButton
            // 
            this.m_leftScrollButton.Dock = DockStyle.Left;
            this.m_leftScrollButton.ImageHot = ((System.Drawing.Image)(resources.GetObject("m_leftScrollButton.ImageHot")));
            this.m_leftScrollButton.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_leftScrollButton.ImageNormal")));
            this.m_leftScrollButton.ImagePushed = ((System.Drawing.Image)(resources.GetObject("m_leftScrollButton.ImagePushed")));
            this.m_leftScrollButton.Location = new System.Drawing.Point(0, 0);
            this.m_leftScrollButton.Name = "m_leftScrollButton";
            this.m_leftScrollButton.Size = new System.Drawing.Size(20, 37);
            this.m_leftScrollButton.TabIndex = 0;
            this.m_leftScrollButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onScrollButton_MouseUp);
            this.m_leftScrollButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onLeftScrollButton_MouseDown);
            // 
            // m_closeButton
            // 
            this.m_closeButton.Dock = DockStyle.Right;
            this.m_closeButton.ImageHot = ((System.Drawing.Image)(resources.GetObject("m_closeButton.ImageHot")));
            this.m_closeButton.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_closeButton.ImageNormal")));
            this.m_closeButton.ImagePushed = ((System.Drawing.Image)(resources.GetObject("m_closeButton.ImagePushed")));
            this.m_closeButton.Location = new System.Drawing.Point(381, 0);
            this.m_closeButton.MaximumSize = new System.Drawing.Size(17, 17);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(17, 17);
            this.m_closeButton.TabIndex = 1;
            this.toolTip1.SetToolTip(this.m_closeButton, "Close Settings");
            this.m_closeButton.Click += new System.EventHandler(this.m_closeButton_Click);
            // 
            // m_settingsbarArea
            // 
            System.Windows.Forms.Panel leftSettingsPanel = new System.Windows.Forms.Panel();
            leftSettingsPanel.Controls.Add(this.m_leftSettingsContentPanel);
            leftSettingsPanel.Controls.Add(leftSettingsSeparator);
            leftSettingsPanel.Dock = DockStyle.Left;
            leftSettingsPanel.Name = "leftSettingsPanel";
            leftSettingsPanel.Size = new System.Drawing.Size(100, 37);
            this.m_settingsbarArea.Controls.Add(this.m_mainSettingsScrollContainer);
            this.m_settingsbarArea.Controls.Add(this.m_leftScrollButton);
            this.m_settingsbarArea.Controls.Add(this.m_rightScrollButton);
            this.m_settingsbarArea.Controls.Add(this.m_closeButton);
            this.m_settingsbarArea.Controls.Add(leftSettingsPanel);
            this.m_settingsbarArea.BackColor = System.Drawing.Color.FromArgb(168, 179, 197);
            this.m_settingsbarArea.Dock = DockStyle.Bottom;
            this.m_settingsbarArea.Location = new System.Drawing.Point(0, 299);
            this.m_settingsbarArea.Name = "m_settingsbarArea";
            this.m_settingsbarArea.Size = new System.Drawing.Size(498, 37);
            this.m_settingsbarArea.TabIndex = 0;
            // 
            // m_leftSettingsContentPanel
            // 
            this.m_leftSettingsContentPanel.Dock = DockStyle.Fill;
            this.m_leftSettingsContentPanel.Location = new System.Drawing.Point(0, 0);
            this.m_leftSettingsContentPanel.Name = "m_leftSettingsContentPanel";
            this.m_leftSettingsContentPanel.Size = new System.Drawing.Size(100, 37);
            this.m_leftSettingsContentPanel.TabIndex = 1;
            this.m_leftSettingsContentPanel.WrapContents = false;
            // 
            // SettingsbarPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.m_mainContentPanel);
            this.Controls.Add(topSeparatorPanel);
            this.Controls.Add(this.m_openButtonPanel);
            this.Controls.Add(this.m_settingsbarArea);
            this.Name = "SettingsbarPanel";
            this.Size = new System.Drawing.Size(498, 336);
            this.m_openButtonPanel.ResumeLayout(false);
            this.m_mainSettingsScrollContainer.ResumeLayout(false);
            this.m_settingsbarArea.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Panel m_settingsbarArea;
        private ImageButton m_closeButton;
        private ImageButton m_openButton;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel m_mainContentPanel;
        private SettingsBarContentContainer m_mainSettingsContentPanel;
        private SettingsBarContentContainer m_leftSettingsContentPanel;
        /// <summary>
        /// The tooltip is created with this container, so Dispose releases it through
        /// components.Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ImageButton m_rightScrollButton;
        private ImageButton m_leftScrollButton;
        private System.Windows.Forms.Panel m_mainSettingsScrollContainer;
        private System.Windows.Forms.Panel m_openButtonPanel;


        #endregion

        /// <summary>
        /// None means no scroll button is held, and the timer then stops on its next tick.
        /// </summary>
        private enum ScrollDirection
        {
            None,
            Left,
            Right,
        } ;

    }
}
