/*
 * Gives outside code public access to the background-correction controls the designer part
 * creates, after the constructor sets their default selections. Clicking the thresholder box opens
 * a grouped menu of the same five names, and picking one writes that name back into the box's
 * SelectedItem.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.SegmentedControl;

namespace calnera.analysis.imagefilter.ui.background;

public partial class SourceControl : UserControl
{
    public SourceControl()
    {
        InitializeComponent();

        // These defaults run after InitializeComponent because the indices refer to the segments
        // and items the designer adds.
        BackgroundType.SelectedIndex = 0; // Image
        ExtractionMethod.SelectedIndex = 0; // Automatic

        ExtractionThresholder.SelectedIndex = 0; // Mean
        // Index 0 is the first designer item, "Preserve Bright".
        SubtractionMethod.SelectedIndex = 0;
    }

    public SegmentedControl BackgroundType => m_backgroundType;

    public SegmentedControl ExtractionMethod => m_extractionMethod;

    public CheckBox ExtractionMeanOverPlanes => m_meanOverPlanes;

    public CheckBox ExtractionMeanOverFrames => m_meanOverFrames;

    public Label ExtractionDiameterLabel => m_diameterLabel;

    public Panel ExtractionDiameterPanel => m_diameterPanel;

    public SliderControl ExtractionDiameterSlider => m_diameterSlider;

    public global::calnera.shareui.controls.UnitTextBox ExtractionDiameter => m_diameter;


    public Label ExtractionScopeLabel => m_scopeLabel;

    public ComboBox ExtractionScope => m_scope;


    public Label ExtractionThresholderLabel => m_thresholderLabel;

    public global::PopupControl.PopupComboBox ExtractionThresholder => m_thresholder;

    private void m_thresholder_Click(object sender, EventArgs e)
    {
        // With this width bound, GetPreferredSize below reports each item's natural, unclipped
        // width.
        const int minWidth = int.MaxValue;
        ContextMenuStrip contextMenu = new()
        {
            ShowCheckMargin = false,
            ShowImageMargin = false
        };

        contextMenu.Items.Add(new ToolStripMenuCategory("Simple"));
        contextMenu.Items.Add(new OptionItem("Mean", m_thresholder));

        contextMenu.Items.Add(new ToolStripMenuCategory("Histogram based"));
        contextMenu.Items.Add(new OptionItem("Huang", m_thresholder));
        contextMenu.Items.Add(new OptionItem("Li", m_thresholder));
        contextMenu.Items.Add(new OptionItem("Otsu", m_thresholder));
        contextMenu.Items.Add(new OptionItem("Yen", m_thresholder));

        var maxPreferredSize = new System.Drawing.Size(minWidth, int.MaxValue);
        // Starting from the box width keeps the menu at least as wide as the box, e.g. a box width
        // of 158 and a widest item of 120 gives 158.
        var maxWidth = m_thresholder.Width;
        foreach (var item in contextMenu.Items.OfType<ToolStripMenuItem>())
        {
            var preferredSize = item.GetPreferredSize(maxPreferredSize);
            maxWidth = Math.Max(maxWidth, preferredSize.Width);
        }

        foreach (var item in contextMenu.Items.OfType<ToolStripMenuItem>())
        {
            // AutoSize is turned off so the shared width is not recomputed from each item's own
            // text.
            item.AutoSize = false;
            item.Width = maxWidth;
        }

        contextMenu.MinimumSize = new System.Drawing.Size(maxWidth, 0);

        // Offsetting by the box height places the menu just below the box.
        contextMenu.Show(m_thresholder, 0, m_thresholder.Height);
        contextMenu.Focus();
    }

    /// <summary>
    /// The click handler captures the name and box, so selection works only while the name matches
    /// an item string in the box's list.
    /// </summary>
    class OptionItem(string name, global::PopupControl.PopupComboBox comboBox)
        : ToolStripMenuItem(name, image: null, (s, e) =>
    {
        comboBox.SelectedItem = name;
    })
    { }

    public Label ExtractionThresholdLabel => m_thresholdLabel;

    public NumericUpDown ExtractionThreshold => m_threshold;

    public ComboBox SubtractionMethod => m_subtractionMethod;
}
