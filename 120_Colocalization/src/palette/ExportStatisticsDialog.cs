/*
 * Gathers the settings for exporting colocalization statistics: a plane range, a time-point range,
 * a calculation mode and an Excel target file. The values are read back through properties. The
 * SourceRegion setter must run before any property is read. When the region has a scope, the
 * setter enables both sliders, sizes them from the scope bounds and prepares the target file. The
 * getter then writes the slider positions back into the region. The sliders show 1-based
 * positions, while the region stores 0-based indices.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using calnera.browser.runtime;

using BrowserControls;
using BrowserControls.Dialogs;

using ExcelExportUI;

using Colocalization.data;

namespace Colocalization.palette
{
    [DesignerCategory("")]
    class ExportStatisticsDialog : StatusDialog
    {
        private SliderRangeDialogPart m_planeRange;
        private SliderRangeDialogPart m_frameRange;
        private RadioGroupDialogPart m_options;
        private ExcelExportDialogPart m_filePart;
        private SourceRegion m_sourceRegion;

        public ExportStatisticsDialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            Text = "Export Colocalization Statistics";
            ActivePanel.Header = "Change settings for statistics calculation.";
            ActivePanel.DefaultMessage = "Colocalization statistics will be calculated for the given part of the document and exported to the specified file.";

			// The client size is scaled for display DPI first, and the resulting window Size then
			// becomes the minimum, so the dialog can't shrink below its initial layout.
			ClientSize = ApplyAutoScaleDimensions(new Size(600,300));
            MinimumSize = Size;

            // Add parts
            m_planeRange = new SliderRangeDialogPart();
            m_planeRange.Name = "Planes:";
            m_planeRange.Slider.TickStyle = TickStyle.None;			

            m_frameRange = new SliderRangeDialogPart();
            m_frameRange.Name = "Time Points:";
            m_frameRange.Slider.TickStyle = TickStyle.None;			
			
			m_options = new RadioGroupDialogPart(new string[]{"Per Plane", "Per Time Point", "Overall"});
			m_options.Name = "Calculation:";
			// Index 1 maps to StatisticsModes.Frame in StatisticsMode, so per-time-point
			// calculation is the default.
			m_options.SelectedIndex = 1;

            m_filePart = new ExcelExportDialogPart();

            AddPart(m_planeRange);
            AddPart(m_frameRange);
            AddPart(m_options);
            AddPart(m_filePart);
            CreatePartControls();
        }

        public SourceRegion SourceRegion
        {
			set 
			{
				m_sourceRegion = value;
				// Without a scope, both sliders are disabled and keep their old range, and the
				// file part is not configured at all.
				m_planeRange.Enabled = (m_sourceRegion.Scope != null);
				m_frameRange.Enabled = (m_sourceRegion.Scope != null);
				if (m_sourceRegion.Scope != null)
				{
					// Each slider spans 1 to the scope size with the full range preselected; a
					// scope with 12 planes gives 1–12 selected.
					m_planeRange.SetSliderRange(1, m_sourceRegion.Scope.Bounds.SizeZ, 1, m_sourceRegion.Scope.Bounds.SizeZ);
					m_frameRange.SetSliderRange(1, m_sourceRegion.Scope.Bounds.SizeT, 1, m_sourceRegion.Scope.Bounds.SizeT);
				
					m_filePart.SourceDocument = m_sourceRegion.Document;			
					m_filePart.PathIdentifier = KnownPaths.Results;
					m_filePart.GenerateTargetFileName(".xlsx", "-ColocStatistics", null);
					// The name built above is adjusted here, after the document and the results
					// path identifier have been set.
					m_filePart.MakeTargetFileUnique();
					m_filePart.ExportFormat = default(ExcelExport.ExportFormatTypes);
				}
			}
			get
			{
				if (m_sourceRegion.Scope != null)
				{
					// Converts the 1-based slider positions back to 0-based indices: planes 3–5
					// become Z1 = 2 and Z2 = 4. Without a scope, the region is returned exactly as
					// it was set.
					m_sourceRegion = m_sourceRegion with
					{
						Z1 = m_planeRange.Slider.LeftValue - 1,
						Z2 = m_planeRange.Slider.RightValue - 1,
						T1 = m_frameRange.Slider.LeftValue - 1,
						T2 = m_frameRange.Slider.RightValue - 1
					};
				}
				return m_sourceRegion;
			}
        }

        public string Filename
        {
            get 
			{				
				return m_filePart.TargetPath; 
			}
        }

        public ExcelExport.ExportFormatTypes ExportFormat
        {
            get 
			{ 
				return m_filePart.ExportFormat;
			}            
        }

        public StatisticsModes StatisticsMode
        {
        	get 
			{ 
				switch (m_options.SelectedIndex)
				{
					case 0:
						return StatisticsModes.Plane;
					case 1:
						return StatisticsModes.Frame;
					case 2:
						return StatisticsModes.Scope;
				}
				// Any index outside 0–2 falls back to Plane.
				return StatisticsModes.Plane;
			}
        }

        protected override void OnHelpRequested(HelpEventArgs e)
        {
            e.Handled = true;
            ContextHelpProvider.ShowHelp(6001);
        }
    }
}
