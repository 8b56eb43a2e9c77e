/*
 * Provides the dialogs for group statistics features, plus a reusable part that picks one numeric
 * feature value. The edit dialog shows the name, the feature picker, and then the child-object
 * filters (tag, object type, sub groups) under a heading. GroupStatisticsFeatureEditor presets
 * these properties before showing the dialog and reads them after OK. SetFeature accepts a
 * reference only when it resolves to an existing numeric value, matching the picker's own filter.
 * The view dialog renders a stored parameter as text, with readable fallbacks for unset fields.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.features;
using BrowserControls;
using BrowserControls.Dialogs;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    [System.ComponentModel.DesignerCategory("Generic")]
    class ViewGroupStatisticsFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewGroupStatisticsFeatureDialog(string name, calnera.objectstore.features.impl.GroupStatisticsFeatureParameter parameter)
        {
            AddTextPart("Name:", name);
            var feature = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureId);
            var item = new FeatureItem() { Feature = feature, ValueIndex = parameter.Value };
            // A null ObjectType means no object-type filter and is shown as "All".
            string objectTypeName = (parameter.ObjectType.HasValue) ? ObjectTypes.GetName(parameter.ObjectType.Value) : "All";
            AddTextPart("Feature:", FeatureItem.AsText(item));
            // A null Tag shows as an empty row.
            AddTextPart("Tag:", parameter.Tag ?? String.Empty);
            AddTextPart("Object Type:", objectTypeName);
            AddTextPart("Sub groups:", parameter.Subgroups ? "Yes" : "No");
            CreatePartControls();
            SetSizeWithAutoscale(500, 240);
        }
    }

    [System.ComponentModel.DesignerCategory("Generic")]
    class GroupStatisticsFeatureDialog : AbstractEditFeatureDialog
    {
        /// <summary>
        /// The leading spaces in the filter labels indent them under the "Child objects" heading.
        /// </summary>
        FeatureItemDialogPart m_featureItemPart = new FeatureItemDialogPart() { Name = "Feature:" };
        TagsDialogPart m_tagsPart = new TagsDialogPart() { Name = "   Tag:" };
        CheckBoxDialogPart m_subgroupsPart = new CheckBoxDialogPart() { Name = "   Sub groups:", Text = "Include objects from sub groups (recursively)", SeparateLabel = true };
        ObjectTypeDialogPart m_objectTypePart = new ObjectTypeDialogPart() { Name = "   Object Type:" };

        public GroupStatisticsFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
        {
            this.AddPart(m_namePart);
            this.AddPart(m_featureItemPart);
            this.AddPart(new SeparatorDialogPart() { Name = "-" });
            this.AddPart(new TextDialogPart() { Text = "Child objects to include in this feature:" });
            this.AddPart(m_tagsPart);
            this.AddPart(m_objectTypePart);
            this.AddPart(m_subgroupsPart);
            this.AddShowColumnsPart(factory);
            CreatePartControls();
            SetSizeWithAutoscale(500, 360);
            // Flags the empty picker with "Select a feature." as soon as the dialog opens.
            m_featureItemPart.Validate();
        }

        public FeatureItem FeatureItem { get { return m_featureItemPart.FeatureItem; } }


        public bool Subgroups { get { return m_subgroupsPart.Checked; } set { m_subgroupsPart.Checked = value; } }

        /// <summary>
        /// Null means all object types.
        /// </summary>
        public int? ObjectType { get { return m_objectTypePart.ObjectType; } set  { m_objectTypePart.ObjectType = value; } }

        public string TagName { get { return m_tagsPart.TagName; } set { m_tagsPart.TagName = value; } }

        public void SetTags(string[] tags)
        {
            m_tagsPart.SetTags(tags);
        }

        /// <summary>
        /// Each check returns silently and keeps the current item. Example: with ValueCount 3,
        /// index 3 or -1 is rejected, while index 2 is accepted only if its value type is numeric.
        /// </summary>
        public void SetFeature(FeatureValueReference featureValueReference)
        {
            if (featureValueReference == null)
                return;
            IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureValueReference.FeatureId);

            if (featureDescriptor == null)
                return; // feature not available

            if (featureValueReference.ValueIndex < 0 || featureValueReference.ValueIndex >= featureDescriptor.ValueCount)
                return; // no valid value.

            // Non-numeric values are refused, the same rule the picker's tree filter applies.
            if (featureDescriptor.GetValueType(featureValueReference.ValueIndex).IsNumeric())
            {
                var item = new FeatureItem()
                {
                    Feature = featureDescriptor,
                    ValueIndex = featureValueReference.ValueIndex,
                };
                m_featureItemPart.FeatureItem = item;
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // F1 opens this dialog's context help topic and marks the event handled.
            BrowserControls.ContextHelpProvider.ShowHelp(5037);
            hevent.Handled = true;
        }
    }

    /// <summary>
    /// A read-only text box with a "Select" button. The item changes only through the button or the
    /// FeatureItem property, and validation reports an error while none is set.
    /// </summary>
    class FeatureItemDialogPart : TextBoxButtonDialogPart
    {
        FeatureItem m_item;

        public FeatureItemDialogPart()
        {
            TextBox.ReadOnly = true;
            Button.Text = "Select";
        }

        public FeatureItem FeatureItem
        {
            get { return m_item; }
            // Also refreshes the displayed text from the new item.
            set { m_item = value; Text = FeatureItem.AsText(value); }
        }

        /// <summary>
        /// Lets owners run validation on demand, as both edit dialogs do right after construction.
        /// </summary>
        public void Validate()
        {
            this.RaiseValidating(this, EventArgs.Empty);
        }

        protected override void OnButtonClick(object sender, EventArgs e)
        {
            SingleFeatureSelectionDialog dlg = new SingleFeatureSelectionDialog();
            dlg.StartPosition = FormStartPosition.CenterParent;
            // The predicate offers only values whose type is numeric.
            dlg.FeatureTreeView.Initialize(null
            , (descr, index) => descr.GetValueType(index).IsNumeric()
            );
            // On Cancel the previous item stays.
            if (dlg.ShowDialog(Button) == DialogResult.OK)
            {
                FeatureItem = dlg.FeatureTreeView.GetSelectedItem();
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
            // An empty picker gets an error status; once an item is present the status is null.
            Status status = (m_item == null) ? Status.Error("Select a feature.") : null;
            UpdateStatus(status);
        }
    }
}
