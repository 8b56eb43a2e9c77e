using calnera.browser;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace calnera.browser.filter
{
    internal class FilterRangeEditor : System.Windows.Forms.UserControl
    {
        private EventHandler m_eventRangeModified;
        private FilterRange m_filterRange;
        private StackViewModel m_stackViewModel;
        private SafeComboBox m_preset;
        private TextBox m_planes;
        private ComboBox m_bounds;
        private TextBox m_channels;
        private TextBox m_frames;
        private IContainer components = null;

        public FilterRangeEditor() : base()
        {
            InitializeComponent();
            m_preset.SelectedIndex = 0;
            GC.KeepAlive(this);
        }

        public event EventHandler RangeModified
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_eventRangeModified = (EventHandler)System.Delegate.Combine(m_eventRangeModified, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_eventRangeModified = (EventHandler)System.Delegate.Remove(m_eventRangeModified, value);
                GC.KeepAlive(this);
            }
        }

        protected void raise_RangeModified(object value0, EventArgs value1)
        {
            EventHandler eventHandler;
            eventHandler = m_eventRangeModified;
            if (eventHandler != null)
            {
                eventHandler(value0, value1);
            }
        }

        public FilterRange FilterRange
        {
            get
            {
                return m_filterRange;
            }
            set
            {
                m_filterRange = value;

                handlePresetSelected(m_preset, EventArgs.Empty);
            }
        }

        public StackViewModel StackViewModel
        {
            get
            {
                return m_stackViewModel;
            }
            set
            {
                m_stackViewModel = value;
                if (value != null)
                {
                    m_bounds.Items.Clear();
                    string text;
                    Rectangle bounds2D;
                    bounds2D = m_stackViewModel.getScope().Bounds.Bounds2D;
                    text = string.Format("{0},{1},{2},{3}", new object[]
                    {
                         bounds2D.X,
                         bounds2D.Y,
                         bounds2D.Width,
                         bounds2D.Height
                    });
                    m_bounds.Items.Add(text);
                }
                else
                {
                    m_bounds.Items.Clear();
                }
                handlePresetSelected(m_preset, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            bool flag;
            flag = disposing;
            checked
            {
                if (flag)
                {
                    try
                    {
                        if (components != null)
                        {
                            components.Dispose();
                        }
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
                else
                {
                    base.Dispose(disposing);
                }
            }
        }

        private void handlePresetSelected(object? sender, EventArgs e)
        {
            checked
            {
                if (FilterRange != null && StackViewModel != null)
                {
                    bool flag;
                    flag = true;
                    int selectedIndex;
                    selectedIndex = m_preset.SelectedIndex;
                    switch (selectedIndex)
                    {
                        case 0:
                            FilterRange.FirstPlane = (int)StackViewModel.getPlane();
                            FilterRange.LastPlane = FilterRange.FirstPlane;
                            FilterRange.FirstFrame = (int)StackViewModel.getTick();
                            FilterRange.LastFrame = FilterRange.FirstFrame;
                            break;
                        case 1:
                            FilterRange.FirstPlane = 0;
                            FilterRange.LastPlane = (int)StackViewModel.getPlaneMax();
                            FilterRange.FirstFrame = 0;
                            FilterRange.LastFrame = (int)StackViewModel.getTickMax();
                            break;
                        case 2:
                            flag = false;
                            break;
                        default:
                            return;
                    }
                    if (m_planes.ReadOnly != flag)
                    {
                        m_planes.ReadOnly = flag;
                        m_frames.ReadOnly = flag;
                    }
                    Rectangle bounds;
                    bounds = FilterRange.Bounds;
                    m_bounds.Text = string.Format("{0},{1},{2},{3}", new object[]
                    {
                         bounds.X,
                         bounds.Y,
                         bounds.Width,
                         bounds.Height
                    });
                    if (FilterRange.FirstPlane != FilterRange.LastPlane)
                    {
                        m_planes.Text = string.Format("{0} - {1}", checked(FilterRange.FirstPlane + 1), checked(FilterRange.LastPlane + 1));
                    }
                    else
                    {
                        m_planes.Text = string.Format("{0}", checked(FilterRange.FirstPlane + 1));
                    }
                    if (FilterRange.FirstFrame != FilterRange.LastFrame)
                    {
                        m_frames.Text = string.Format("{0} - {1}", checked(FilterRange.FirstFrame + 1), checked(FilterRange.LastFrame + 1));
                    }
                    else
                    {
                        m_frames.Text = string.Format("{0}", checked(FilterRange.FirstFrame + 1));
                    }
                    if (FilterRange.FirstChannel != FilterRange.LastChannel)
                    {
                        m_channels.Text = string.Format("{0} - {1}", checked(FilterRange.FirstChannel + 1), checked(FilterRange.LastChannel + 1));
                    }
                    else
                    {
                        m_channels.Text = checked(FilterRange.FirstChannel + 1).ToString();
                    }
                    raise_RangeModified(this, EventArgs.Empty);
                }
            }
        }

        private void handleBoundsModified(object? sender, EventArgs e)
        {
            Rectangle bounds = default(Rectangle);
            if (global::FilterModuleFunctions.FilterRangeEditor_ParseRectangle(m_bounds.Text, ref bounds))
            {
                ((Control)m_bounds).ResetBackColor();
                FilterRange.Bounds = bounds;
                raise_RangeModified(this, EventArgs.Empty);
            }
            else
            {
                m_bounds.BackColor = InfoPanel.ErrorBorderColor;
            }
            GC.KeepAlive(this);
        }

        private void handlePlanesModified(object? sender, EventArgs e)
        {
            int num = 0;
            int first = 0;
            if (global::FilterModuleFunctions.FilterRangeEditor_ParseRange(m_planes.Text, ref first, ref num))
            {
                ((Control)m_planes).ResetBackColor();
                FilterRange.FirstPlane = checked(first - 1);
                FilterRange.LastPlane = checked(num - 1);
                raise_RangeModified(this, EventArgs.Empty);
            }
            else
            {
                m_planes.BackColor = InfoPanel.ErrorBorderColor;
            }
            GC.KeepAlive(this);
        }

        private void handleFramesModified(object? sender, EventArgs e)
        {
            int num = 0;
            int first = 0;
            if (global::FilterModuleFunctions.FilterRangeEditor_ParseRange(m_frames.Text, ref first, ref num))
            {
                ((Control)m_frames).ResetBackColor();
                FilterRange.FirstFrame = checked(first - 1);
                FilterRange.LastFrame = checked(num - 1);
                raise_RangeModified(this, EventArgs.Empty);
            }
            else
            {
                m_frames.BackColor = InfoPanel.ErrorBorderColor;
            }
            GC.KeepAlive(this);
        }

        private void handleChannelsModified(object? sender, EventArgs e)
        {
            int num = 0;
            int first = 0;
            if (global::FilterModuleFunctions.FilterRangeEditor_ParseRange(m_channels.Text, ref first, ref num))
            {
                ((Control)m_channels).ResetBackColor();
                FilterRange.FirstChannel = checked(first - 1);
                FilterRange.LastChannel = checked(num - 1);
                raise_RangeModified(this, EventArgs.Empty);
            }
            else
            {
                m_channels.BackColor = InfoPanel.ErrorBorderColor;
            }
            GC.KeepAlive(this);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_preset = new SafeComboBox();
            m_planes = new System.Windows.Forms.TextBox();
            m_frames = new System.Windows.Forms.TextBox();
            m_bounds = new System.Windows.Forms.ComboBox();
            m_channels = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label regionLabel;
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label framesLabel;
            System.Windows.Forms.Label planesLabel;
            System.Windows.Forms.Label boundsLabel;
            regionLabel = new System.Windows.Forms.Label();
            framesLabel = new System.Windows.Forms.Label();
            boundsLabel = new System.Windows.Forms.Label();
            planesLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.ToolTip toolTip;
            toolTip = new System.Windows.Forms.ToolTip(components);
            label1 = new System.Windows.Forms.Label();
            SuspendLayout();
            regionLabel.AutoSize = true;
            regionLabel.Location = new System.Drawing.Point(0, 6);
            regionLabel.Name = "regionLabel";
            regionLabel.Size = new System.Drawing.Size(44, 13);
            regionLabel.TabIndex = 0;
            regionLabel.Text = "Region:";
            framesLabel.AutoEllipsis = true;
            framesLabel.AutoSize = true;
            framesLabel.Location = new System.Drawing.Point(0, 85);
            framesLabel.Name = "framesLabel";
            framesLabel.Size = new System.Drawing.Size(44, 13);
            framesLabel.TabIndex = 6;
            framesLabel.Text = "Time Points:";
            boundsLabel.AutoEllipsis = true;
            boundsLabel.AutoSize = true;
            boundsLabel.Location = new System.Drawing.Point(0, 33);
            boundsLabel.Name = "boundsLabel";
            boundsLabel.Size = new System.Drawing.Size(27, 13);
            boundsLabel.TabIndex = 2;
            boundsLabel.Text = "X-Y:";
            planesLabel.AutoEllipsis = true;
            planesLabel.AutoSize = true;
            planesLabel.Location = new System.Drawing.Point(0, 59);
            planesLabel.Name = "planesLabel";
            planesLabel.Size = new System.Drawing.Size(42, 13);
            planesLabel.TabIndex = 4;
            planesLabel.Text = "Planes:";
            m_planes.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            m_planes.Location = new System.Drawing.Point(58, 56);
            m_planes.Name = "m_planes";
            m_planes.Size = new System.Drawing.Size(204, 20);
            m_planes.TabIndex = 5;
            toolTip.SetToolTip(m_planes, "The plane or plane range of the filter region\r\nsingle plane: plane (i.e. 5)\r\nplane range: first - last (i.e. 4 - 11)");
            m_planes.TextChanged += new EventHandler(handlePlanesModified);
            m_frames.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            m_frames.Location = new System.Drawing.Point(58, 82);
            m_frames.Name = "m_frames";
            m_frames.Size = new System.Drawing.Size(204, 20);
            m_frames.TabIndex = 7;
            toolTip.SetToolTip(m_frames, "The time point or time range of the filter region\r\nsingle time point: time point (i.e. 5)\r\ntime range: first - last (i.e. 4 - 11)");
            m_frames.TextChanged += new EventHandler(handleFramesModified);
            m_bounds.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            m_bounds.FormattingEnabled = true;
            m_bounds.Location = new System.Drawing.Point(58, 29);
            m_bounds.Name = "m_bounds";
            m_bounds.Size = new System.Drawing.Size(204, 21);
            m_bounds.TabIndex = 3;
            toolTip.SetToolTip(m_bounds, "The location and size along the x and y axis of the filter region\r\nFormat: x, y, width, height");
            m_bounds.SelectedIndexChanged += new EventHandler(handleBoundsModified);
            m_bounds.TextUpdate += new EventHandler(handleBoundsModified);
            m_channels.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            m_channels.Location = new System.Drawing.Point(58, 108);
            m_channels.Name = "m_channels";
            m_channels.Size = new System.Drawing.Size(204, 20);
            m_channels.TabIndex = 9;
            toolTip.SetToolTip(m_channels, "The time point or time range of the filter region\r\nsingle time point: time point (i.e. 5)\r\ntime range: first - last (i.e. 4 - 11)");
            m_channels.TextChanged += new EventHandler(handleChannelsModified);
            label1.AutoEllipsis = true;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 111);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(54, 13);
            label1.TabIndex = 10;
            label1.Text = "Channels:";
            m_preset.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            m_preset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_preset.FormattingEnabled = true;
            m_preset.Items.AddRange(new object?[]
            {
               "Current plane/time point",
               "All planes/time points",
               "Custom"
            });
            m_preset.Location = new System.Drawing.Point(58, 3);
            m_preset.Name = "m_preset";
            m_preset.Size = new System.Drawing.Size(204, 21);
            m_preset.TabIndex = 1;
            m_preset.SelectedIndexChanged += new EventHandler(handlePresetSelected);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            Controls.Add(label1);
            Controls.Add(m_channels);
            Controls.Add(m_preset);
            Controls.Add(m_bounds);
            Controls.Add(m_planes);
            Controls.Add(m_frames);
            Controls.Add(boundsLabel);
            Controls.Add(planesLabel);
            Controls.Add(framesLabel);
            Controls.Add(regionLabel);
            Name = "FilterRangeEditor";
            Size = new System.Drawing.Size(265, 131);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
