/*
 * Shows sixteen grid modes as icon buttons, four per tool strip, built from GridMode indices 0
 * through 15, with each icon drawn by GetImage from the mode's flags. A button click copies that
 * button's mode into the GridMode property. The property's setter stores the mode and raises
 * GridModeSelected, so setting it from code raises the event too. GridModeImage draws the icon of
 * the current mode for use elsewhere. InitializeComponent must run first because AddItem reads the
 * ImageList it loads.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace importhandler.controls
{
    internal class GridModeControl : UserControl
    {
        private GridMode m_gridMode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private ImageList m_images;
        private TableLayoutPanel tableLayoutPanel1;

        public GridModeControl()
        {
            this.InitializeComponent();

            for (int i = 0; i < 4; i++)
            {
                AddItem(toolStrip1, i);
            }
            for (int i = 4; i < 8; i++)
            {
                AddItem(toolStrip2, i);
            }
            for (int i = 8; i < 12; i++)
            {
                AddItem(toolStrip3, i);
            }
            for (int i = 12; i < 16; i++)
            {
                AddItem(toolStrip4, i);
            }

            // Set on the field rather than the property, so no GridModeSelected is raised during
            // construction.
            m_gridMode = new GridMode(0);
        }

        public GridMode GridMode
        {
            get
            {
                return m_gridMode;
            }
            set
            {
                // Raised on every assignment, even when the new mode equals the old one, since
                // nothing compares them.
                m_gridMode = value;
                if (GridModeSelected != null)
                {
                    GridModeSelected(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler GridModeSelected;

        public Image GridModeImage
        {
            get
            {
                return GetImage(m_gridMode);
            }
        }

        void HandleButtonClick(object sender, EventArgs e)
        {
            // The cast holds because AddItem attaches this handler only to GridModeToolStripItem
            // buttons.
            GridModeToolStripItem item = (GridModeToolStripItem)sender;
            this.GridMode = item.getGridMode();
        }

        void AddItem(ToolStrip toolstrip, int i)
        {
            GridMode gridMode = new GridMode(i);
            Image image = GetImage(gridMode);
            GridModeToolStripItem item = new GridModeToolStripItem(gridMode, image);
            item.Click += new EventHandler(HandleButtonClick);
            toolstrip.Items.Add(item);
        }

        /// <summary>
        /// Starts from a new 24x24 bitmap of the meander or straight symbol, and the transforms act
        /// on that bitmap. The untransformed symbol serves modes with columnsFirst, fromLeft and
        /// fromTop all true. Rotate270FlipY transposes the picture across its main diagonal (pixel
        /// (x, y) moves to (y, x)), and it runs before the two mirrors so that they flip the final
        /// orientation. Example: columnsFirst false and fromTop false gives a transpose, then a
        /// vertical flip.
        /// </summary>
        Image GetImage(GridMode gridMode)
        {
            Image image = new Bitmap(gridMode.meander ? m_images.Images[0] : m_images.Images[1], 24, 24);
            if (!gridMode.columnsFirst)
            {
                image.RotateFlip(RotateFlipType.Rotate270FlipY);
            }
            if (!gridMode.fromLeft)
            {
                image.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            if (!gridMode.fromTop)
            {
                image.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            return image;
        }

        protected override void Dispose(bool disposing)
        {
            // components is the container of m_images, so disposing it also releases the symbol
            // pictures.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridModeControl));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.m_images = new System.Windows.Forms.ImageList(this.components);
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            label1 = new Label();
            label2 = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            // 
            // meanderLabel
            // 
            label1.AutoSize = true;
            label1.BackColor = SystemColors.Control;
            label1.Dock = System.Windows.Forms.DockStyle.Fill;
            label1.Location = new System.Drawing.Point(1, 0);
            label1.Margin = new System.Windows.Forms.Padding(0);
            label1.Name = "meanderLabel";
            label1.Padding = new System.Windows.Forms.Padding(2);
            label1.Size = new System.Drawing.Size(146, 17);
            label1.TabIndex = 0;
            label1.Text = "Meander";

            // 
            // straightLabel
            // 
            label2.AutoSize = true;
            label2.BackColor = SystemColors.Control;
            label2.Dock = System.Windows.Forms.DockStyle.Fill;
            label2.Location = new System.Drawing.Point(1, 67);
            label2.Margin = new System.Windows.Forms.Padding(0);
            label2.Name = "straightLabel";
            label2.Padding = new System.Windows.Forms.Padding(2);
            label2.Size = new System.Drawing.Size(146, 17);
            label2.TabIndex = 3;
            label2.Text = "Straight";

            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(label2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip3, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip4, 0, 5);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(1, 0, 0, 5);
            this.tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(147, 163);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Window;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Location = new System.Drawing.Point(1, 17);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.ShowItemToolTips = false;
            this.toolStrip1.Size = new System.Drawing.Size(146, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStrip2
            // 
            this.toolStrip2.BackColor = System.Drawing.SystemColors.Window;
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip2.Location = new System.Drawing.Point(1, 42);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.ShowItemToolTips = false;
            this.toolStrip2.Size = new System.Drawing.Size(146, 25);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStrip3
            // 
            this.toolStrip3.BackColor = System.Drawing.SystemColors.Window;
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip3.Location = new System.Drawing.Point(1, 84);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.ShowItemToolTips = false;
            this.toolStrip3.Size = new System.Drawing.Size(146, 25);
            this.toolStrip3.TabIndex = 4;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // toolStrip4
            // 
            this.toolStrip4.BackColor = System.Drawing.SystemColors.Window;
            this.toolStrip4.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip4.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip4.Location = new System.Drawing.Point(1, 109);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.ShowItemToolTips = false;
            this.toolStrip4.Size = new System.Drawing.Size(146, 25);
            this.toolStrip4.TabIndex = 5;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // m_images
            // 
            this.m_images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_images.ImageStream")));
            this.m_images.TransparentColor = System.Drawing.Color.Transparent;
            this.m_images.Images.SetKeyName(0, "meander_symbol.png");
            this.m_images.Images.SetKeyName(1, "straight_symbol.png");
            // 
            // GridModeControl
            // 
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "GridModeControl";
            this.Size = new System.Drawing.Size(147, 163);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
