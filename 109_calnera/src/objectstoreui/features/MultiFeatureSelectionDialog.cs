using System;
using System.Windows.Forms;

namespace calnera.objectstoreui.features;

/// <summary>
/// A dialog in which several features are checked in the feature tree (feature columns, export
/// features). Optionally offers a button that closes it and asks for the custom features dialog.
/// </summary>
public class MultiFeatureSelectionDialog : Form
{
    private readonly FeatureFilterView m_filterView;
    private readonly Button m_customButton;

    public MultiFeatureSelectionDialog()
    {
        Text = "Select Features";
        ClientSize = new System.Drawing.Size(384, 560);
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;

        m_filterView = new FeatureFilterView { Dock = DockStyle.Fill };

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 37 };
        var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        m_customButton = new Button { Text = "Custom Features...", AutoSize = true, Visible = false };
        m_customButton.Click += OnCustomFeaturesClick;
        buttons.Controls.Add(cancelButton);
        buttons.Controls.Add(okButton);
        buttons.Controls.Add(m_customButton);

        Controls.Add(m_filterView);
        Controls.Add(buttons);
        AcceptButton = okButton;
        CancelButton = cancelButton;
    }

    /// <summary>
    /// Gets the feature tree view.
    /// </summary>
    public MultiFeatureTreeView FeatureTreeView
    {
        get { return m_filterView.FeatureTreeView; }
    }

    /// <summary>
    /// Shows the "Custom Features..." button.
    /// </summary>
    public bool EnableCustomFeturesButton
    {
        get { return m_customButton.Visible; }
        set { m_customButton.Visible = value; }
    }

    /// <summary>
    /// True when the dialog was closed by the "Custom Features..." button.
    /// </summary>
    public bool ShowCustomFeaturesSelected { get; private set; }

    private void OnCustomFeaturesClick(object sender, EventArgs e)
    {
        ShowCustomFeaturesSelected = true;
        DialogResult = DialogResult.Cancel;
    }
}
