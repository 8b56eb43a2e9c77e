using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using sisstackexportercs;

namespace calnera.browser
{
    /// <summary>
    /// The settings of a SIS stack export: the region (x, y, planes, time points), the zoom, the
    /// target file and its compression, and whether the result is shown and the annotations
    /// (objects) are copied. The channels exported are those the view shows, as the exporter
    /// copies their settings. OK is taken only for a full path and at least one shown channel.
    /// </summary>
    public class SisStackExporterDialog : Form
    {
        private readonly PixelType m_sourcePixelType;
        private ViewerContext m_viewerContext;
        private ExportRegion m_startRegion;

        private readonly TextBox m_fileName = new TextBox { Width = 320 };
        private readonly Button m_browse = new Button { Text = "Browse...", AutoSize = true };
        private readonly NumericUpDown m_x = Number(), m_y = Number(), m_width = Number(1), m_height = Number(1);
        private readonly NumericUpDown m_planeFrom = Number(1), m_planeTo = Number(1), m_tickFrom = Number(1), m_tickTo = Number(1);
        private readonly NumericUpDown m_zoom = new NumericUpDown { Minimum = 1, Maximum = 1000, Value = 100, DecimalPlaces = 0 };
        private readonly Label m_channels = new Label { AutoSize = true };
        private readonly List<uint> m_visibleChannels = new List<uint>();
        private readonly CheckBox m_jpeg = new CheckBox { Text = "JPEG compression (8-bit RGB)", AutoSize = true };
        private readonly CheckBox m_showResult = new CheckBox { Text = "Show the exported stack", AutoSize = true, Checked = true };
        private readonly CheckBox m_annotations = new CheckBox { Text = "Export annotations (objects)", AutoSize = true, Checked = true };
        private readonly Label m_error = new Label { AutoSize = true, ForeColor = Color.Firebrick };
        private readonly Button m_ok = new Button { Text = "OK", DialogResult = DialogResult.None };
        private readonly Button m_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public SisStackExporterDialog(PixelType sourcePixelType)
        {
            m_sourcePixelType = sourcePixelType;
            Text = "SIS Stack Export";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            FlowLayoutPanel file = Row(m_fileName, m_browse);
            layout.Controls.Add(new Label { Text = "File:", AutoSize = true }, 0, 0);
            layout.Controls.Add(file, 1, 0);
            layout.Controls.Add(new Label { Text = "Region (x, y, width, height):", AutoSize = true }, 0, 1);
            layout.Controls.Add(Row(m_x, m_y, m_width, m_height), 1, 1);
            layout.Controls.Add(new Label { Text = "Planes (from, to):", AutoSize = true }, 0, 2);
            layout.Controls.Add(Row(m_planeFrom, m_planeTo), 1, 2);
            layout.Controls.Add(new Label { Text = "Time points (from, to):", AutoSize = true }, 0, 3);
            layout.Controls.Add(Row(m_tickFrom, m_tickTo), 1, 3);
            layout.Controls.Add(new Label { Text = "Zoom (%):", AutoSize = true }, 0, 4);
            layout.Controls.Add(m_zoom, 1, 4);
            layout.Controls.Add(new Label { Text = "Channels:", AutoSize = true }, 0, 5);
            layout.Controls.Add(m_channels, 1, 5);
            layout.Controls.Add(m_jpeg, 1, 6);
            layout.Controls.Add(m_showResult, 1, 7);
            layout.Controls.Add(m_annotations, 1, 8);
            layout.Controls.Add(m_error, 1, 9);
            layout.Controls.Add(Row(m_ok, m_cancel), 1, 10);
            Controls.Add(layout);
            AcceptButton = m_ok;
            CancelButton = m_cancel;

            m_browse.Click += (s, e) => Browse();
            m_ok.Click += (s, e) =>
            {
                string error = Validate(out ExportRegion unused);
                m_error.Text = error ?? string.Empty;
                if (error == null)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
        }

        private static NumericUpDown Number(int minimum = 0)
        {
            return new NumericUpDown { Minimum = minimum, Maximum = int.MaxValue, Width = 70 };
        }

        private static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            row.Controls.AddRange(controls);
            return row;
        }

        /// <summary>The file name, for a test or a caller that fills it in without the dialog's browse button.</summary>
        public string FileName
        {
            get { return m_fileName.Text; }
            set { m_fileName.Text = value ?? string.Empty; }
        }

        public void setViewerContext(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_visibleChannels.Clear();
            StackViewModel model = viewerContext?.getViewModel() as StackViewModel;
            IImage5D scope = model?.getScope();
            if (scope == null)
                return;
            List<string> names = new List<string>();
            for (int c = 0; c < scope.Bounds.SizeC; c++)
            {
                if (!model.isChannelVisible((uint)c))
                    continue;
                m_visibleChannels.Add((uint)c);
                names.Add("Channel " + (c + 1));
            }
            m_channels.Text = names.Count == 0 ? "(none shown)" : string.Join(", ", names);
            string document = viewerContext.getDocument()?.getFilePath();
            if (string.IsNullOrEmpty(m_fileName.Text) && !string.IsNullOrEmpty(document))
                m_fileName.Text = Path.Combine(Path.GetDirectoryName(document), Path.GetFileNameWithoutExtension(document) + "_export.sis");
        }

        /// <summary>The region the export starts with: the bounds of the selected object, or what the view shows.</summary>
        public void setStartRegion(ExportRegion region, bool isObjectBounds)
        {
            m_startRegion = region.Copy();
            Set(m_x, region.MinX);
            Set(m_y, region.MinY);
            Set(m_width, region.MaxX - region.MinX + 1);
            Set(m_height, region.MaxY - region.MinY + 1);
            Set(m_planeFrom, region.MinZ + 1);
            Set(m_planeTo, region.MaxZ + 1);
            Set(m_tickFrom, region.MinT + 1);
            Set(m_tickTo, region.MaxT + 1);
            Text = isObjectBounds ? "SIS Stack Export (object bounds)" : "SIS Stack Export";
        }

        private static void Set(NumericUpDown box, int value)
        {
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        private void Browse()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Image stacks (*.sis)|*.sis", DefaultExt = ".sis", FileName = m_fileName.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    m_fileName.Text = dialog.FileName;
            }
        }

        /// <summary>Null when the settings can be exported, else why not; the region as set.</summary>
        private string Validate(out ExportRegion region)
        {
            region = (m_startRegion ?? new ExportRegion()).Copy();
            region.SetBounds2D(new Rectangle((int)m_x.Value, (int)m_y.Value, (int)m_width.Value, (int)m_height.Value));
            region.MinZ = (int)m_planeFrom.Value - 1;
            region.MaxZ = (int)m_planeTo.Value - 1;
            region.MinT = (int)m_tickFrom.Value - 1;
            region.MaxT = (int)m_tickTo.Value - 1;
            string file = m_fileName.Text;
            if (string.IsNullOrWhiteSpace(file))
                return "Please enter a file name.";
            try
            {
                if (!Path.IsPathRooted(file))
                    return "Please enter a full path.";
            }
            catch (ArgumentException)
            {
                return "The file name is not valid.";
            }
            if (m_visibleChannels.Count == 0)
                return "Please show at least one channel in the view.";
            if (region.MaxZ < region.MinZ || region.MaxT < region.MinT)
                return "The first plane or time point is after the last.";
            IImage5D scope = region.Scope;
            if (scope != null && (region.MaxT >= scope.Bounds.SizeT || region.MaxZ >= scope.GetSizeZ(region.MinT)))
                return "The planes or time points lie outside the image set.";
            return null;
        }

        /// <summary>Fills the export settings from the dialog; false when they can't be exported.</summary>
        public bool getExportInfo(StackDataInfo info, ViewerContext viewerContext)
        {
            if (info == null || Validate(out ExportRegion region) != null)
                return false;
            info.region = region;
            info.fileName = Path.ChangeExtension(m_fileName.Text, ".sis");
            info.zoomfactor = (double)m_zoom.Value / 100.0;
            info.pixeltype = m_sourcePixelType;
            info.sourceChannelSet = new SortedSet<uint>(m_visibleChannels);
            info.destChannels = info.sourceChannelSet.Count;
            info.compression = m_jpeg.Checked ? ImageStackPtr.CompressionJpeg : ImageStackPtr.CompressionNone;
            IImageContainer container = (viewerContext ?? m_viewerContext)?.getDocument()?.ImageContainer;
            info.scopeNum = 0;
            for (int i = 0; container != null && i < container.ImageCount; i++)
            {
                if (Equals(container.GetImageAt(i), region.Scope))
                    info.scopeNum = i;
            }
            return true;
        }

        public bool getShowExportResult()
        {
            return m_showResult.Checked;
        }

        public bool getExportExportAnnotations()
        {
            return m_annotations.Checked;
        }
    }
}
