/*
 * Provides the shared base for feature-creation dialogs: a name text box that rejects blank names
 * and names already in the feature registry, plus optional column-selection parts built from a
 * factory's value names. A derived dialog such as ChannelFeatureDialog adds m_namePart itself,
 * calls AddShowColumnsPart, then sizes the window with SetSizeWithAutoscale once its parts exist.
 * After the dialog closes, FeatureName, Values and GetValueAsFeatureItems read the user's choices
 * back out of whichever column part was created.
 */
using calnera.objectstore.features;
using calnera.objectstoreui.features;

using BrowserControls;
using BrowserControls.Dialogs;

using System.ComponentModel;

using System.Windows.Forms;

#pragma warning disable S1104 // Allow public fields for documentation and editor designer

namespace calnera.objectstoreui.featureeditors;


/// <summary>
/// Base class for dialogs creating new features.
/// </summary>
[DesignerCategory("Generic")]
class AbstractEditFeatureDialog : StatusDialog
{
    #region C O N S T A N T S

    protected const string Spacing = "   ";

    #endregion

    #region M E M B E R S

    /// <summary>
    /// At most one of these two parts is created, by AddShowColumnsPart. The group is made when the
    /// factory has several value names and the single box when it has exactly one. Both stay null
    /// when it has none.
    /// </summary>
    protected CheckBoxGroupDialogPart? m_showMultColumnsPart;
    protected CheckBoxDialogPart? m_showSingleColumnPart;
    protected TextBoxDialogPart m_namePart;

    #endregion

    #region C O N S T R U C T I O N

    public AbstractEditFeatureDialog()
    {
        // The name part is created here but not added, so derived dialogs place it with AddPart in
        // their own order.
        m_namePart = new TextBoxDialogPart();
        m_namePart.Name = "Name:";
        m_namePart.Validating += M_namePart_Validating;

        InfoPanel.Visible = false;

        Text = "Create New Feature";
        StartPosition = FormStartPosition.CenterParent;

        ButtonPanel.FinishButton.Enabled = false;
    }
    #endregion

    #region P R O T E C T E D   M E T H O D S

    protected void SetSizeWithAutoscale(int width, int height)
    {
        // Scales the requested size from the 6x13 font base, then applies it as both minimum and
        // initial size so the dialog cannot be shrunk below the laid-out parts.
        var size = this.ApplyAutoScaleDimensions(new System.Drawing.Size(width, height), new System.Drawing.SizeF(6, 13));
        this.MinimumSize = size;
        this.Size = size;
    }

    #endregion

    #region P R O P E R T I E S

    public string FeatureName
    {
        get => m_namePart.Text;
        set => m_namePart.Text = value;
    }

    /// <summary>
    /// Indices of the checked values in the multi-value group, or null when the factory has one
    /// value name or none.
    /// </summary>
    public int[]? Values => m_showMultColumnsPart?.Checked;
    #endregion

    /// <summary>
    /// Turns the column choice into feature items bound to featureDescriptor. A checked single box
    /// gives one item with ValueIndex 0. A group with indices 1 and 3 checked gives two items with
    /// ValueIndex 1 and 3. A null descriptor gives an empty list.
    /// </summary>
    public List<FeatureItem> GetValueAsFeatureItems(IFeatureDescriptor<IFeature>? featureDescriptor)
    {
        if (featureDescriptor is null)
        {
            return [];
        }

        if (m_showSingleColumnPart is not null && m_showSingleColumnPart.Checked)
        {
            return [new FeatureItem
                    {
                        Feature = featureDescriptor,
                        ValueIndex = 0,
                    },
            ];
        }
        else if (m_showMultColumnsPart is not null)
        {
            return [.. m_showMultColumnsPart.Checked.Select(index => new FeatureItem
                {
                    Feature = featureDescriptor,
                    ValueIndex = index,
                })];
        }

        // Reached when the single box exists but is unchecked, or when no column part was added.
        return null;
    }


    #region P R O T E C T E D   M E T H O D S

    protected void AddShowColumnsPart(IFeatureDescriptorFactory<IFeature> factory)
    {
        var valueNames = factory.GetValueNames();
        // With no value names no column parts are added, so Values is null and
        // GetValueAsFeatureItems falls through to null for a non-null descriptor.
        if (valueNames is null || valueNames.Length == 0)
        {
            return;
        }

        AddPart(new SeparatorDialogPart { Name = "-" });

        if (valueNames.Length == 1)
        {
            m_showSingleColumnPart = new CheckBoxDialogPart
            {
                Text = "Automatically show as new column",
            };
            // A single value is shown as a column by default.
            m_showSingleColumnPart.Checked = true;

            AddPart(m_showSingleColumnPart);
        }
        else
        {
            AddPart(new TextDialogPart { Text = "Select the feature values to add as new columns:" });

            m_showMultColumnsPart = new CheckBoxGroupDialogPart(valueNames);
            m_showMultColumnsPart.Name = "   Values:";

            AddPart(m_showMultColumnsPart);
        }

    }


    #endregion

    #region H A N D L E R

    private void M_namePart_Validating(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        var name = m_namePart.Text;
        if (string.IsNullOrWhiteSpace(name))
        {
            m_namePart.UpdateStatus(Status.Error("Invalid feature name."));
            return;
        }

        // The comparison is exact and case-sensitive, so a name that differs only in letter case
        // passes.
        if (FeatureRegistry.Instance.Features.Any(x => x.Name == name))
        {
            m_namePart.UpdateStatus(Status.Error("A features with this name already exists."));
            return;
        }

        // Passing null clears an earlier error on the part.
        m_namePart.UpdateStatus(null);
    }
    #endregion
}
