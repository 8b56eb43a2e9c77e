/*
 * Backs the compartment editor with a flat, ordered list of input nodes whose Indent values encode
 * a tree. Every list change goes through OnInputsListChanged, which rebuilds generated output
 * names for the affected nodes and then refreshes each item's move, remove and customization
 * flags. Output names combine a node's short name with its ancestors' names, so renaming or
 * re-indenting a node also renames its descendants.
 */
using System.ComponentModel;

using analysis.operations.ui.coloc;

using calnera.analysis.core;
using calnera.analysisoperations.coloc;

namespace calnera.analysisui.settings;

internal class CompartmentViewModel
{
    /// <summary>
    /// Items are kept in depth-first order: a node's descendants are the contiguous following items
    /// with a greater Indent.
    /// </summary>
    readonly BindingList<CompartmentNodeItem> m_inputs = [];
    readonly BindingList<ObjectTagIdentifier> m_availableInputs = [];

    public CompartmentViewModel(string inputText = "Add input")
    {
        AddButtonText = inputText;
        m_inputs.ListChanged += OnInputsListChanged;
    }

    public BindingList<CompartmentNodeItem> Inputs => m_inputs;

    public BindingList<ObjectTagIdentifier> AvailableInputs => m_availableInputs;

    public int MinimumNumberOfInputs => 2;

    public bool MoreInputsPossible => Inputs.Count < 16;

    #region label

    public string AddButtonText { get; }

    #endregion

    #region event handler

    void OnInputsListChanged(object? sender, ListChangedEventArgs e)
    {
        // UpdateInputStates assigns these five properties itself; returning early keeps those
        // writes from running the state update again on every assignment.
        if (e.ListChangedType == ListChangedType.ItemChanged)
        {
            if (e.PropertyDescriptor.Name == "CanMoveLeft" ||
                e.PropertyDescriptor.Name == "CanMoveRight" ||
                e.PropertyDescriptor.Name == "IsRemovable" ||
                e.PropertyDescriptor.Name == "CanCustomizeOutput" ||
                e.PropertyDescriptor.Name == "HasCustomizedOutput")
            {
                // not interested in changes to these state properties
                return;
            }
        }

        // A changed Input alters the name prefix of every descendant, so the whole subtree is
        // renamed; an added item only needs its own names.
        if (e.ListChangedType == ListChangedType.ItemChanged && e.PropertyDescriptor.Name == "Input")
        {
            UpdateOutputNamesRecursively(e.NewIndex);
        }

        if (e.ListChangedType == ListChangedType.ItemAdded)
        {
            UpdateOutputNames(e.NewIndex);
        }

        UpdateInputStates();
    }

    #endregion

    public void Indent(CompartmentNodeItem item, int indent)
    {
        int index = Inputs.IndexOf(item);

        if (index < 0)
        {
            return;
        }

        // The set takes its snapshot before any Indent changes. The lazy iterator reads current
        // Indent values, so enumerating it while shifting would change which items it yields.
        var indentedNodes = new HashSet<int>(this.GetThisAndDescendants(index));

        foreach (int i in indentedNodes)
        {
            Inputs[i].Indent += indent;
        }

        // Recomputed after the shift because moving left can adopt following items. For example,
        // A(0) B(1) C(2) D(2) with C shifted by -1 becomes C(1) D(2), so D is now C's child and
        // needs new names.
        indentedNodes.UnionWith(this.GetThisAndDescendants(index));

        // update the output names of all items, because the names may have changed
        foreach (int i in indentedNodes)
        {
            UpdateOutputNames(i);
        }
    }

    internal void UpdateOutputNamesRecursively(int index)
    {
        foreach (int descendant in this.GetThisAndDescendants(index))
        {
            UpdateOutputNames(descendant);
        }
    }

    void UpdateOutputNames(int index)
    {
        string[] hierarchyInputNames = this.GetThisAndAncestorNames(index).ToArray();

        bool settingsChanged = false;
        var model = Inputs[index];
        var settings = model.Settings;

        string newOutputName = CompartmentNode.BuildOutputName(hierarchyInputNames);

        // settings is the same object as model.Settings, so these writes change it in place; the
        // flag only records whether anything differed.
        if (settings.OutputName != newOutputName)
        {
            settingsChanged = true;
            model.Settings.OutputName = newOutputName;
        }

        newOutputName = CompartmentNode.BuildFilteredOutputName(hierarchyInputNames);

        if (settings.FilteredOutputForParentName != newOutputName)
        {
            settingsChanged = true;
            model.Settings.FilteredOutputForParentName = newOutputName;
        }

        if (settingsChanged)
        {
            // force UI update
            model.Settings = settings;
        }
    }

    void UpdateInputStates()
    {
        // update which items are movable and how
        bool canCustomizeOutput;

        for (int i = 0; i < Inputs.Count; i++)
        {
            // The first two items stay fixed. A later item may move left only while its Indent
            // stays at least 1, and right only until it becomes a child of the item above, so
            // depths never skip a level.
            if (i < 2)
            {
                Inputs[i].CanMoveLeft = false;
                Inputs[i].CanMoveRight = false;
            }
            else
            {
                Inputs[i].CanMoveLeft = Inputs[i].Indent > 1;
                Inputs[i].CanMoveRight = Inputs[i].Indent <= Inputs[i - 1].Indent;
            }
        }

        // update which items can be removed
        if (Inputs.Count > MinimumNumberOfInputs)
        {
            for (int i = 1; i < Inputs.Count; i++)
            {
                Inputs[i].IsRemovable = i == Inputs.Count - 1 || // Last input
                                        !(Inputs[i + 1].Indent > Inputs[i].Indent); // Input does not have children
            }
        }
        else
        {
            for (int i = 1; i < Inputs.Count; i++)
            {
                Inputs[i].IsRemovable = false;
            }
        }

        // update if item can customize output
        canCustomizeOutput = Inputs.All(input => input.Input != null);

        for (int i = 0; i < Inputs.Count; i++)
        {
            // can customize output
            Inputs[i].CanCustomizeOutput = canCustomizeOutput;

            // has customized output
            Inputs[i].HasCustomizedOutput = HasCustomizedOutput(i);
        }
    }

    /// <summary>
    /// True when a non-root item enables a provide option that fits its modes, or when any item has
    /// a direct child providing filtered output for its parent.
    /// </summary>
    bool HasCustomizedOutput(int i)
    {
        // check if item has changed output

        // these flags only count for items other than the first
        if (i > 0)
        {
            if (Inputs[i].Settings.ProvideAsOutput)
            {
                return true;
            }

            if (Inputs[i].Settings.Modes.HasFlag(CompartmentMode.Intersecting) &&
                Inputs[i].Settings.ProvideOverlapAsFeature)
            {
                return true;
            }

            if (Inputs[i].Settings.Modes.HasFlag(CompartmentMode.Close) &&
                Inputs[i].Settings.ProvideDistanceAsFeature)
            {
                return true;
            }

            if (Inputs[i].Settings.Modes.Count() > 1 &&
                Inputs[i].Settings.ProvideModeTags)
            {
                return true;
            }
        }

        // filtered output for parent name is taken from the direct children
        for (int j = i + 1; j < Inputs.Count; j++)
        {
            // The scan stops at the first item not deeper than i, which ends i's subtree; only
            // items exactly one level deeper count as direct children.
            if (Inputs[i].Indent >= Inputs[j].Indent)
            {
                break;
            }

            if (Inputs[i].Indent + 1 == Inputs[j].Indent)
            {
                if (Inputs[j].Settings.ProvideAsFilteredOutputForParent)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
