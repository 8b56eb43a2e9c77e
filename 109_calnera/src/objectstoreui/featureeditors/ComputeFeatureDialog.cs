/*
 * Provides the edit and view dialogs for compute features, which combine one value from each of
 * two features. ComputeTypeItem wraps a ComputeFeatureType so the combo box can show a readable
 * label. The edit dialog adds its parts in display order (name, type, feature A, feature B, shown
 * columns), builds the controls, selects the first type and validates both feature pickers so
 * their empty state is flagged at once. ComputeFeatureEditor reads ComputeType, ItemA and ItemB
 * after OK. The view dialog resolves the stored feature ids through FeatureRegistry and shows
 * every field as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.objectstoreui.features;

namespace calnera.objectstoreui.featureeditors
{
    /// <summary>
    /// Combo box entry: ToString returns Name, so the list displays the label while Type carries
    /// the enum value.
    /// </summary>
    class ComputeTypeItem
    {
        public string Name;
        public ComputeFeatureType Type;

        public ComputeTypeItem(ComputeFeatureType type)
        {
            Name = GetName(type);
            Type = type;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Used by both the combo items and the view dialog. Any enum value without a case yields
        /// an empty string, so the Type row is blank.
        /// </summary>
        public static string GetName(ComputeFeatureType type)
        {
            switch (type)
            {
                case ComputeFeatureType.Product:
                    return "Product";
                case ComputeFeatureType.Ratio:
                    return "Ratio";
                case ComputeFeatureType.Sum:
                    return "Sum";
                case ComputeFeatureType.Difference:
                    return "Difference";
                case ComputeFeatureType.Min:
                    return "Min";
                case ComputeFeatureType.Max:
                    return "Max";
                default:
                    return string.Empty;
            }
        }
    }

    [System.ComponentModel.DesignerCategory("Generic")]
    class ViewComputeFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewComputeFeatureDialog(string name, ComputeFeatureParameter parameter)
        {
            AddTextPart("Name:", name);
            AddTextPart("Type:", ComputeTypeItem.GetName(parameter.Type));
            // The stored ids are resolved back to descriptors; FeatureItem.AsText turns each
            // descriptor plus its value index into the displayed text.
            var descrA = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureA);
            var descrB = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureB);
            var itemA = new FeatureItem() { Feature = descrA, ValueIndex = parameter.ValueA };
            var itemB = new FeatureItem() { Feature = descrB, ValueIndex = parameter.ValueB };
            AddTextPart("Feature A:", FeatureItem.AsText(itemA));
            AddTextPart("Feature B:", FeatureItem.AsText(itemB));
            CreatePartControls();
            SetSizeWithAutoscale(500, 220);
        }
    }

    [System.ComponentModel.DesignerCategory("Generic")]
    class ComputeFeatureDialog : AbstractEditFeatureDialog
    {
        /// <summary>
        /// Pickers for the two operands; each holds a FeatureItem, meaning a feature and one of its
        /// value indexes.
        /// </summary>
        private FeatureItemDialogPart m_featureAPart;
        private FeatureItemDialogPart m_featureBPart;
        private ComboBoxDialogPart m_computeTypePart;

        public ComputeFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
        {
            m_computeTypePart = new ComboBoxDialogPart()
            {
                Name = "Value:",
            };
            m_computeTypePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The order of this list sets the default: index 0 is Ratio, which the constructor
            // selects below.
            m_computeTypePart.ComboBox.Items.AddRange(new object[] { 
                new ComputeTypeItem(ComputeFeatureType.Ratio), 
                new ComputeTypeItem(ComputeFeatureType.Product), 
                new ComputeTypeItem(ComputeFeatureType.Sum), 
                new ComputeTypeItem(ComputeFeatureType.Difference), 
                new ComputeTypeItem(ComputeFeatureType.Min),
                new ComputeTypeItem(ComputeFeatureType.Max),
            });
            m_featureAPart = new FeatureItemDialogPart()
            {
                Name = "Feature A:",
            };
            m_featureBPart = new FeatureItemDialogPart()
            {
                Name = "Feature B:",
            };

            // m_namePart is inherited from AbstractEditFeatureDialog; parts appear in the order
            // they are added.
            this.AddPart(m_namePart);
            this.AddPart(m_computeTypePart);
            this.AddPart(m_featureAPart);
            this.AddPart(m_featureBPart);
            this.AddShowColumnsPart(factory);
            CreatePartControls();
            SetSizeWithAutoscale(500, 260);
            // Gives the combo a selection, which the ComputeType getter depends on.
            m_computeTypePart.ComboBox.SelectedIndex = 0;
            // With no item chosen yet, validation puts the "Select a feature." error on both
            // pickers.
            m_featureAPart.Validate();
            m_featureBPart.Validate();
        }

        public ComputeFeatureType ComputeType
        {
            // The as-cast followed by .Type requires an item to be selected; the constructor's
            // SelectedIndex = 0 and the DropDownList style provide one.
            get { return (m_computeTypePart.ComboBox.SelectedItem as ComputeTypeItem).Type; }
        }

        public FeatureItem ItemA
        {
            get { return m_featureAPart.FeatureItem; }
            // Replaces the part's item, which also updates the text shown in its box.
            set { m_featureAPart.FeatureItem = value; UpdateStatus(); }
        }

        public FeatureItem ItemB
        {
            get { return m_featureBPart.FeatureItem; }
            set { m_featureBPart.FeatureItem = value; UpdateStatus(); }
        }

        private void UpdateStatus()
        {
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // F1 opens this dialog's context help topic; Handled stops further help processing of
            // the event.
            ContextHelpProvider.ShowHelp(5039);
            hevent.Handled = true;
        }
    }
}
