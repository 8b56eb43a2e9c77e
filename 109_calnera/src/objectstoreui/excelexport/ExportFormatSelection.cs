/*
 * A user control that maps a group of radio buttons and their child checkboxes onto one
 * ReportTypes value, and raises SelectionChanged when that value changes. User clicks go through
 * OnCheckedChanged into UpdateModel, which derives the format from the checked controls. Setting
 * ReportType goes the other way through UpdateUI, which sets the controls while a counter stops
 * UpdateModel from feeding those changes back. A checkbox is enabled only while its parent radio
 * button is checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.objectstore.excelexport;

namespace calnera.objectstoreui.excelexport
{
	internal class ExportFormatSelection : UserControl
	{
		/// <summary>
		/// Greater than zero while UpdateUI is setting controls; UpdateModel ignores check events
		/// raised in that window.
		/// </summary>
		private int m_suspendUpdate = 0;
		private System.ComponentModel.IContainer components = null;
		private RadioButton m_singleTable;
		private RadioButton m_track;
		private CheckBox m_trackInSeconds;
		private RadioButton m_masterDetails;
		private CheckBox m_singleDetails;
		private CheckBox m_withSummary;
		private RadioButton m_summaryOnly;
		/// <summary>
		/// Starts as SingleTable to match m_singleTable, which InitializeComponent checks.
		/// </summary>
		private ReportTypes m_format = ReportTypes.SingleTable;

		public ExportFormatSelection() : base()
		{
			InitializeComponent();
			
			// m_singleTable is checked before its handler is attached, so the enabled states are
			// set once here.
			m_withSummary.Enabled = m_singleTable.Checked;
			m_trackInSeconds.Enabled = m_track.Checked;
			m_singleDetails.Enabled = m_masterDetails.Checked;
		}

		public event EventHandler SelectionChanged;

		public ReportTypes ReportType { 
			get { return m_format; }
			set
			{
				// UpdateUI runs with updates suspended, so this OnModelChanged is the only
				// SelectionChanged raised for the new value.
				if (m_format != value)
				{
					m_format = value;
					UpdateUI();
					OnModelChanged();
				}
			}
		}

		/// <summary>
		/// Shared by every radio button and checkbox. Switching radios fires twice (uncheck and
		/// check), but UpdateModel only raises the event when the derived format differs.
		/// </summary>
		private void OnCheckedChanged(object sender, EventArgs e)
		{
			m_trackInSeconds.Enabled = m_track.Checked;
			m_singleDetails.Enabled = m_masterDetails.Checked;
			m_withSummary.Enabled = m_singleTable.Checked;
			UpdateModel();
			
		}

		private void OnModelChanged()
		{
			this.SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		private void UpdateModel()
		{
			if (m_suspendUpdate > 0)
			{
				return;
			}
			var format = ReportTypes.SingleTable;
			
			if (m_track.Checked)
			{
				// A checkbox is read only under its own radio, e.g. track with seconds checked
				// gives StatisticPerTrackAsTime; a ticked checkbox under an unchecked radio has no
				// effect.
				format = m_trackInSeconds.Checked ? ReportTypes.StatisticPerTrackAsTime : ReportTypes.StatisticPerTrack;
			}
			else if (m_masterDetails.Checked)
			{
				format = m_singleDetails.Checked ? ReportTypes.MasterDetailsCombined : ReportTypes.MasterDetails;
			}
			else if (m_summaryOnly.Checked)
			{
				format = ReportTypes.SummaryOnly;
			}
			else
			{
				// Reached when the single-table radio is the checked one.
				format = m_withSummary.Checked ? ReportTypes.SingleTableWithSummary : ReportTypes.SingleTable;
			}

			if (m_format != format)
			{
				m_format = format;
				OnModelChanged();
			}
		}

		private void UpdateUI()
		{
			// Blocks UpdateModel while the switch below sets Checked and triggers
			// OnCheckedChanged.
			m_suspendUpdate++;
			switch (m_format)
			{
				case ReportTypes.StatisticPerTrack:
					m_track.Checked = true;
					m_trackInSeconds.Checked = false;
					break;
				case ReportTypes.StatisticPerTrackAsTime:
					m_track.Checked = true;
					m_trackInSeconds.Checked = true;
					break;
				case ReportTypes.MasterDetails:
					m_masterDetails.Checked = true;
					m_singleDetails.Checked = false;
					break;
				case ReportTypes.MasterDetailsCombined:
					m_masterDetails.Checked = true;
					m_singleDetails.Checked = true;
					break;
				// SummaryOnly has no child checkbox to set.
				case ReportTypes.SummaryOnly:
					m_summaryOnly.Checked = true;
					break;
				case ReportTypes.SingleTableWithSummary:
					m_singleTable.Checked = true; 
					m_withSummary.Checked = true;
					break;
				case ReportTypes.SingleTable:
					m_singleTable.Checked = true;
					m_withSummary.Checked = false;
					break;
			}
			m_trackInSeconds.Enabled = m_track.Checked;
			m_singleDetails.Enabled = m_masterDetails.Checked;
			m_withSummary.Enabled = m_singleTable.Checked;
			m_suspendUpdate--;

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_singleTable = new RadioButton();
			this.m_withSummary = new CheckBox();
			this.m_summaryOnly = new RadioButton();
			this.m_track = new RadioButton();
			this.m_trackInSeconds = new CheckBox();
			this.m_masterDetails = new RadioButton();
			this.m_singleDetails = new CheckBox();
			var table = new TableLayoutPanel();
			table.SuspendLayout();
			this.SuspendLayout();
			// 
			// table
			// 
			table.AutoSize = true;
			table.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			table.ColumnCount = 2;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
			table.ColumnStyles.Add(new ColumnStyle());
			table.Controls.Add(this.m_singleTable, 0, 0);
			table.Controls.Add(this.m_withSummary, 1, 1);
			table.Controls.Add(this.m_summaryOnly, 0, 2);
			table.Controls.Add(this.m_track, 0, 3);
			table.Controls.Add(this.m_trackInSeconds, 1, 4);
			table.Controls.Add(this.m_masterDetails, 0, 5);
			table.Controls.Add(this.m_singleDetails, 1, 6);
			table.Dock = DockStyle.Fill;
			table.Location = new Point(0, 0);
			table.Name = "table";
			table.RowCount = 7;
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.RowStyles.Add(new RowStyle());
			table.Size = new Size(271, 161);
			table.TabIndex = 0;
			// 
			// m_singleTable
			// 
			this.m_singleTable.AutoSize = true;
			this.m_singleTable.Checked = true;
			table.SetColumnSpan(this.m_singleTable, 2);
			this.m_singleTable.Location = new Point(3, 3);
			this.m_singleTable.Name = "m_singleTable";
			this.m_singleTable.Size = new Size(80, 17);
			this.m_singleTable.TabIndex = 0;
			this.m_singleTable.TabStop = true;
			this.m_singleTable.Text = "Single table";
			this.m_singleTable.UseVisualStyleBackColor = true;
			this.m_singleTable.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_withSummary
			// 
			this.m_withSummary.AutoSize = true;
			this.m_withSummary.Location = new Point(23, 26);
			this.m_withSummary.Name = "m_withSummary";
			this.m_withSummary.Size = new Size(245, 17);
			this.m_withSummary.TabIndex = 4;
			this.m_withSummary.Text = "Include summary (as separate worksheet / file)";
			this.m_withSummary.UseVisualStyleBackColor = true;
			this.m_withSummary.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_summaryOnly
			// 
			this.m_summaryOnly.AutoSize = true;
			table.SetColumnSpan(this.m_summaryOnly, 2);
			this.m_summaryOnly.Location = new Point(3, 49);
			this.m_summaryOnly.Name = "m_summaryOnly";
			this.m_summaryOnly.Size = new Size(90, 17);
			this.m_summaryOnly.TabIndex = 0;
			this.m_summaryOnly.Text = "Summary only";
			this.m_summaryOnly.UseVisualStyleBackColor = true;
			this.m_summaryOnly.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_track
			// 
			this.m_track.AutoSize = true;
			table.SetColumnSpan(this.m_track, 2);
			this.m_track.Location = new Point(3, 72);
			this.m_track.Name = "m_track";
			this.m_track.Size = new Size(157, 17);
			this.m_track.TabIndex = 1;
			this.m_track.Text = "Features over time per track";
			this.m_track.UseVisualStyleBackColor = true;
			this.m_track.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_trackInSeconds
			// 
			this.m_trackInSeconds.AutoSize = true;
			this.m_trackInSeconds.Location = new Point(23, 95);
			this.m_trackInSeconds.Name = "m_trackInSeconds";
			this.m_trackInSeconds.Size = new Size(160, 17);
			this.m_trackInSeconds.TabIndex = 3;
			this.m_trackInSeconds.Text = "Show time points in seconds";
			this.m_trackInSeconds.UseVisualStyleBackColor = true;
			this.m_trackInSeconds.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_masterDetails
			// 
			this.m_masterDetails.AutoSize = true;
			table.SetColumnSpan(this.m_masterDetails, 2);
			this.m_masterDetails.Location = new Point(3, 118);
			this.m_masterDetails.Name = "m_masterDetails";
			this.m_masterDetails.Size = new Size(122, 17);
			this.m_masterDetails.TabIndex = 2;
			this.m_masterDetails.Text = "Master-Detail Report";
			this.m_masterDetails.UseVisualStyleBackColor = true;
			this.m_masterDetails.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// m_singleDetails
			// 
			this.m_singleDetails.AutoSize = true;
			this.m_singleDetails.Location = new Point(23, 141);
			this.m_singleDetails.Name = "m_singleDetails";
			this.m_singleDetails.Size = new Size(117, 17);
			this.m_singleDetails.TabIndex = 3;
			this.m_singleDetails.Text = "Single Details page";
			this.m_singleDetails.UseVisualStyleBackColor = true;
			this.m_singleDetails.CheckedChanged += new EventHandler(this.OnCheckedChanged);
			// 
			// ExportFormatSelection
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.Controls.Add(table);
			this.Name = "ExportFormatSelection";
			this.Size = new Size(271, 161);
			table.ResumeLayout(false);
			table.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
