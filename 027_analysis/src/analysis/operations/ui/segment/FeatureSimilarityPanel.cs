/*
 * Shows a list of similarity feature references in an editable three-column grid (feature name,
 * maximum deviation, weight) and writes valid user edits back to the references.
 * SetFeatureRestrictions replaces the list, rebuilds the rows and records which reference each row
 * was built from. FillRow formats the deviation and weight cells from a reference. When an edit
 * ends, the handler finds the row's reference and parses the new text. It then either stores the
 * value and raises FeaturesChanged, or rewrites the cell from the stored values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui;
using calnera.analysisoperations.tracking;
using calnera.objectstore.features;
using calnera.units.text;

namespace analysis.operations.ui.segment
{
    public class FeatureSimilarityPanel : UserControl
    {
        /// <summary>
        /// Links each grid row to the reference it displays, so an edit can find the reference to
        /// update; only rows built in SetFeatureRestrictions have entries.
        /// </summary>
        private Dictionary<DataGridViewRow, SimilarityFeatureReference> m_rowFeatureMap;
        private IContainer components;
        private DataGridView m_features;
        private DataGridViewTextBoxColumn Feature;
        private DataGridViewTextBoxColumn MaxDeviation;
        private DataGridViewTextBoxColumn Weight;

        public event EventHandler FeaturesChanged;

        public Experiment Experiment { get; set; }

        /// <summary>
        /// Count reports this collection, which can hold references that got no grid row.
        /// </summary>
        public ICollection<SimilarityFeatureReference> Features { get; private set; } = new List<SimilarityFeatureReference>();

        public int Count => Features.Count;

        public FeatureSimilarityPanel()
        {
            InitializeComponent();
        }

        protected void FillRow(DataGridViewRow row, SimilarityFeatureReference similarityFeature)
        {
            IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(similarityFeature.FeatureId);
            // Relative deviations are shown as a bare percentage, e.g. MaxDeviation 5 gives "5%";
            // absolute ones are formatted in the measure of the value at ValueIndex.
            if (similarityFeature.Relative)
            {
                row.Cells[1].Value = $"{similarityFeature.MaxDeviation}%";
            }
            else
            {
                var measure = featureDescriptor.GetValueMeasure(similarityFeature.ValueIndex);
                row.Cells[1].Value = UnitConverter.ToString(similarityFeature.MaxDeviation, measure);
            }
            row.Cells[2].Value = similarityFeature.Weight;
        }

        public void SetFeatureRestrictions(ICollection<SimilarityFeatureReference> features, bool fireEvent)
        {
            // A null collection becomes an empty array, so Count is 0 and the grid ends up empty.
            Features = features ?? new SimilarityFeatureReference[0];
            m_rowFeatureMap = new Dictionary<DataGridViewRow, SimilarityFeatureReference>();
            m_features.Rows.Clear();
            foreach (SimilarityFeatureReference feature in Features)
            {
                IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(feature.FeatureId);
                // A reference gets a row only if its feature is registered and ValueIndex lies in
                // 0..ValueCount-1; otherwise it stays in Features without a row.
                if (featureDescriptor != null && feature.ValueIndex >= 0 && feature.ValueIndex < featureDescriptor.ValueCount)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(m_features);
                    // The name cell is written here because FillRow only fills columns 1 and 2.
                    row.Cells[0].Value = featureDescriptor.GetValueName(feature.ValueIndex) + " (" + featureDescriptor.Name + ")";
                    FillRow(row, feature);
                    m_features.Rows.Add(row);
                    m_rowFeatureMap[row] = feature;
                }
            }
            // fireEvent lets callers load references without raising FeaturesChanged.
            if (fireEvent)
            {
                FeaturesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void m_features_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= m_features.Rows.Count) { return; }
            var row = m_features.Rows[e.RowIndex];
            if (!m_rowFeatureMap.TryGetValue(row, out SimilarityFeatureReference feature)) { return; }
            if (e.ColumnIndex == 1)
            {
                var measure = FeatureRegistry.Instance.GetFeatureDescriptor(feature.FeatureId).GetValueMeasure(feature.ValueIndex);
                bool valid = false;
                double value;
                string maxDevtext = row.Cells[1].Value.ToString();
                // Text containing a percent sign is tried first as a relative deviation: "10%"
                // parses 10 and sets Relative, while "0%" or a non-numeric prefix falls through to
                // the next step.
                int idx = maxDevtext.IndexOf("%");
                if (idx > -1)
                {
                    if (double.TryParse(maxDevtext.Substring(0, idx), out value))
                    {
                        if (value > 0)
                        {
                            feature.MaxDeviation = value;
                            feature.Relative = true;
                            valid = true;
                        }
                    }
                }
                // Otherwise the whole text is parsed in the feature's measure and stored as an
                // absolute deviation; only results above zero are accepted.
                if (!valid && UnitConverter.TryParseBaseValue(row.Cells[1].Value.ToString(), measure, out value))
                {
                    if (value > 0)
                    {
                        feature.MaxDeviation = value;
                        feature.Relative = false;
                        valid = true;
                    }
                }
                if (valid)
                {
                    FeaturesChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Rejected input is overwritten with the stored values, so the cell does not
                    // keep showing an entry that was not saved.
                    FillRow(row, feature);
                }
            }
            else if (e.ColumnIndex == 2)
            {
                // The weight must parse as a number of zero or more; unlike the deviation, zero is
                // accepted.
                if (double.TryParse(row.Cells[2].Value.ToString(), out double value) && value >= 0)
                {
                    feature.Weight = value;
                    FeaturesChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    FillRow(row, feature);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_features = new DataGridView();
            Feature = new DataGridViewTextBoxColumn();
            MaxDeviation = new DataGridViewTextBoxColumn();
            Weight = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)m_features).BeginInit();
            SuspendLayout();
            // 
            // m_features
            // 
            m_features.AllowUserToAddRows = false;
            m_features.AllowUserToDeleteRows = false;
            m_features.AllowUserToResizeRows = false;
            m_features.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_features.BackgroundColor = SystemColors.Control;
            m_features.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            m_features.Columns.AddRange(new DataGridViewColumn[] { Feature, MaxDeviation, Weight });
            m_features.Dock = DockStyle.Fill;
            m_features.EditMode = DataGridViewEditMode.EditOnEnter;
            m_features.Location = new System.Drawing.Point(0, 0);
            m_features.MultiSelect = false;
            m_features.Name = "m_features";
            m_features.RowHeadersVisible = false;
            m_features.SelectionMode = DataGridViewSelectionMode.CellSelect;
            m_features.Size = new System.Drawing.Size(272, 81);
            m_features.TabIndex = 0;
            m_features.CellEndEdit += m_features_CellEndEdit;
            // 
            // Feature
            // 
            Feature.HeaderText = "Feature";
            Feature.Name = "Feature";
            Feature.ReadOnly = true;
            // 
            // MaxDeviation
            // 
            MaxDeviation.HeaderText = "Max. Deviation";
            MaxDeviation.Name = "MaxDeviation";
            MaxDeviation.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Weight
            // 
            Weight.FillWeight = 50F;
            Weight.HeaderText = "Weight";
            Weight.Name = "Weight";
            // 
            // FeatureSimilarityPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_features);
            Name = "FeatureSimilarityPanel";
            Size = new System.Drawing.Size(272, 81);
            ((ISupportInitialize)m_features).EndInit();
            ResumeLayout(false);
        }
    }
}
