/*
 * Builds the dialog that collects the options read by the profile export job: whether to export
 * distances, all or only selected channels, the current or a new sampling rate, and the target
 * file. Each radio group's change handler writes its choice into a public property. Until the user
 * changes a selection, those properties keep the defaults set in the constructor. The
 * sampling-rate box is enabled only when a new rate is chosen. It is checked on validation, and
 * only values from 2 to 16383 are copied into samplerate. Init must be called with the document so
 * that a target file name can be generated.
 */
using BrowserControls;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using ExcelExportUI;

using BrowserControls.Dialogs;
using calnera.browser.ui;

namespace calnera.IntensityProfiler
{
    class ExportObjectsDialog : StatusDialog
    {
        private RadioGroupDialogPart m_selectionDistanceValues;
        private RadioGroupDialogPart m_selectionSampleValues;
        private RadioGroupDialogPart m_selectionChannel;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private ExcelExportDialogPart m_filePart;
        private TextBoxDialogPart m_sampleRateBox;

        /// <summary>
        /// currentSampleRate seeds both the text box and samplerate, so the default choice exports
        /// at that rate unchanged.
        /// </summary>
        public ExportObjectsDialog( long currentSampleRate)
        {
            string[] selectionValues = new string[]
            {
                "Intensities and Distances",
                "Only intensities"
            };
            m_selectionDistanceValues = new RadioGroupDialogPart(selectionValues);

            string[] channelValues = new string[]
            {
                "All Channels",
                "Only Selected"
            };
            m_selectionChannel = new RadioGroupDialogPart(channelValues);

            string[] selectionSamplesValues = new string[]
            {
                "Use current sampling rate",
                "Use new sampling rate"
            };
            m_selectionSampleValues = new RadioGroupDialogPart(selectionSamplesValues);

            m_sampleRateBox = new TextBoxDialogPart();
            m_filePart = new ExcelExportDialogPart();

            m_selectionDistanceValues.Name = "Export:";
            // Index 0 means intensities and distances; the flag values set further down match this
            // default.
            m_selectionDistanceValues.SelectedIndex = 0;

            m_selectionSampleValues.Name = "Sampling rate:";
            m_selectionSampleValues.SelectedIndex = 0;

            m_selectionChannel.Name = "Channel:";
            m_selectionChannel.SelectedIndex = 0;

            // Disabled because the default sampling choice is the current rate.
            m_sampleRateBox.Enabled = false;
            m_sampleRateBox.Text = currentSampleRate.ToString();
            samplerate = currentSampleRate;

            m_filePart.ExportFormat = ExcelExport.ExportFormatTypes.ExcelXml;

            AddPart(m_selectionDistanceValues);
            AddPart(m_selectionChannel);
            AddPart(m_selectionSampleValues);
            AddPart(m_sampleRateBox);
            AddPart(m_filePart);

            CreatePartControls();
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            InfoPanel.Visible = false;

            Text = "Export Objects";
            FinishButtonText = "Export";
            MinimumSize = ApplyAutoScaleDimensions(new Size(500, 280));
            Size = ApplyAutoScaleDimensions(new Size(600,280));

            // These values mirror the index 0 selection of each radio group. The change handlers
            // run only when a selection changes, so nothing else would set them.
            exportDistances = true;
            useStandardSampleRate = true;
            exportValues = true;
            exportOnlySelected = false;

            // Handlers are attached after the initial SelectedIndex values are set, so setting
            // those defaults does not trigger them.
            m_selectionDistanceValues.SelectedIndexChanged += new EventHandler(this.OnSelectionChangedDistance);
            m_selectionSampleValues.SelectedIndexChanged += new EventHandler(this.OnSelectionChangedSampleRate);
            m_selectionChannel.SelectedIndexChanged += new EventHandler(this.OnSelectionChannel);
            m_filePart.ExportFormatChanged += this.OnExportFormatChanged;
            m_sampleRateBox.Validating += OnValidationgSampleRate;
        }
        /// <summary>
        /// Text that parses to a value from 2 to 16383 clears the error and updates samplerate. Any
        /// other text leaves samplerate at its last accepted value and shows an error for the bound
        /// that failed: 0 reports the minimum, 20000 reports the maximum, and "abc" gets the
        /// general range message.
        /// </summary>
        private void OnValidationgSampleRate(object sender, EventArgs e)
        {
            bool b = long.TryParse(m_sampleRateBox.Text, out long rate);
            if ( b && rate > 1 && rate <= 16383)
            {
                m_sampleRateBox.UpdateStatus(null);

                samplerate = rate;
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Black;
                m_filePart.Enabled = true;
            }
            else if (!b)
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Red;
                string message = "The sampling rate must be a number between 2 and 16383.";
                m_sampleRateBox.UpdateStatus(Status.Error(message));
            }
            else if (rate > 16383)
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Red;
                string message = "The maximum supported sampling rate is 16383.";
                m_sampleRateBox.UpdateStatus(Status.Error(message));
            }
            else if (rate <= 1)
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Red;
                string message = "The minimum supported sampling rate is 2.";
                m_sampleRateBox.UpdateStatus(Status.Error(message));
            }
            else
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Black;
                m_sampleRateBox.UpdateStatus(null);
            }

        }
        /// <summary>
        /// Both choices keep exportValues true and only exportDistances changes, so intensity rows
        /// are always exported.
        /// </summary>
        private void OnSelectionChangedDistance(object sender, EventArgs e)
        {
            if (m_selectionDistanceValues.SelectedIndex == 0)
            {
                exportValues = true;
                exportDistances = true;
            }
            if (m_selectionDistanceValues.SelectedIndex == 1)
            {
                exportValues = true;
                exportDistances = false;
            }
        }

        /// <summary>
        /// Switching back to the current rate disables the box but keeps the last accepted rate in
        /// samplerate. The export job does not read samplerate while useStandardSampleRate is true.
        /// </summary>
        private void OnSelectionChangedSampleRate(object sender, EventArgs e)
        {
            if (m_selectionSampleValues.SelectedIndex == 0)
            {
                useStandardSampleRate = true;
                m_sampleRateBox.Enabled = false;
            }
            if (m_selectionSampleValues.SelectedIndex == 1)
            {
                useStandardSampleRate = false;
                m_sampleRateBox.Enabled = true;
            }
        }
        /// <summary>
        /// Index 1 limits the export to the channels that the profiler window lists as selected.
        /// </summary>
        private void OnSelectionChannel(object sender, EventArgs e)
        {
            if(m_selectionChannel.SelectedIndex == 0)
            {
                exportOnlySelected = false;
            }
            if (m_selectionChannel.SelectedIndex == 1)
            {
                exportOnlySelected = true;
            }
        }
        /// <summary>
        /// Re-shows a range error after a format change, based on the stored samplerate. That value
        /// is out of range only if the value passed to the constructor was.
        /// </summary>
        private void OnExportFormatChanged(object sender, EventArgs e)
        {
            if (samplerate > 16383)
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Red;
                string message = "The maximum supported sampling rate is 16383.";
                m_sampleRateBox.UpdateStatus(Status.Error(message));
            }
            if (samplerate < 2)
            {
                m_sampleRateBox.TextBox.ForeColor = System.Drawing.Color.Red;
                string message = "The minimum supported sampling rate is 2.";
                m_sampleRateBox.UpdateStatus(Status.Error(message));
            }
        }
        /// <summary>
        /// Generates an .xlsx target name from the document, with an -IntensityProfile suffix, in
        /// the results folder, then makes that name unique.
        /// </summary>
        public void Init(calnera.browser.Document document)
        {
            m_filePart.SourceDocument = document;
            m_filePart.PathIdentifier = calnera.browser.runtime.KnownPaths.Results;
            m_filePart.GenerateTargetFileName(".xlsx", "-IntensityProfile", null);
            m_filePart.MakeTargetFileUnique();
        }

        public ExcelExport.ExportFormatTypes ExportFileFormat
        {
            get { return m_filePart.ExportFormat; }
            set { m_filePart.ExportFormat = value; }
        }

        public string Filename
        {
            get { return m_filePart.TargetPath; }
            // Setting a path also records its folder as the last used target folder.
            set { m_filePart.TargetPath = value; m_filePart.RememberLastUsedTargetFolder(); }
        }
        public bool exportValues
        {
            //if true: display granual export values
            set;
            get;
        }
        public bool exportDistances
        {
            //if true: display distances along with granual export values
            set;
            get;
        }
        /// <summary>
        /// True when the export copies the profiles already drawn in the chart instead of
        /// resampling the image at samplerate.
        /// </summary>
        public bool useStandardSampleRate
        {
            set;
            get;
        }
        public bool exportOnlySelected
        {
            set;
            get;
        }
        /// <summary>
        /// Holds the last rate that passed validation, or the constructor's value if none has.
        /// </summary>
        public long samplerate
        {
            set;
            get;
        }
        public void SaveUsedFilePath()
        {
            m_filePart.RememberLastUsedTargetFolder();
        }
        private void InitializeComponent()
        {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(12, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(136, 17);
            this.checkBox1.TabIndex = 5;
            this.checkBox1.Text = "Export Distance Values";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(12, 36);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(133, 17);
            this.checkBox2.TabIndex = 6;
            this.checkBox2.Text = "Export Intensity Values";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // ExportObjectsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(442, 316);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Name = "ExportObjectsDialog";
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.Controls.SetChildIndex(this.checkBox2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
    }
}
