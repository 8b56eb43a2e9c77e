/*
 * An editor and viewer for formula features, matched by factory ID. Creation binds a fresh model
 * to a WPF dialog. On confirmation it copies the formula, the length and time exponents, and each
 * parameter's feature-member binding into a parameter, then asks the registry's math factory for a
 * descriptor with a new GUID id. Viewing deserializes the stored parameter and lists the name, the
 * formula, the unit and every bound member in a scrollable read-only dialog.
 */
using calnera.browser;
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using calnera.objectstoreui.features;
using calnera.units;
using calnera.units.dimensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class MathFeatureEditor : IFeatureEditor, IFeatureViewer
    {
        public static readonly MathFeatureEditor Instance
            = new MathFeatureEditor();

        private MathFeatureEditor()
        { }

        bool IFeatureEditor.CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            // Matches on the ID string, not the type, so any factory registered under this ID is
            // accepted.
            return factory.FactoryID == "calnera.objectstore.features.math";
        }

        void IFeatureEditor.CreateFeature(CreateFeatureRequest request)
        {
            var dialogModel = new MathFeatureEditorDialogModel();
            var dialog = new MathFeatureEditorDialog
            {
                DataContext = dialogModel
            };

            // ShowDialog returns a nullable bool; cancelling or closing the window gives false or
            // null, and then no feature is set.
            if (dialog.ShowDialog(true) == true)
            {
                // A parameter with no feature chosen yields a null descriptor id through the
                // null-conditional, instead of throwing.
                var parameter = new MathFeatureParameter()
                {
                    Formula = dialogModel.Formula,
                    DimensionLength = dialogModel.DimensionLength,
                    DimensionTime = dialogModel.DimensionTime,
                    Features = dialogModel.Parameters.Select(p =>
                        new MathFeatureMemberReference(p.Parameter, p.Feature?.Id, p.Member)).ToArray()
                };

                MathFeatureDescriptorFactory factory = FeatureRegistry.Instance.GetFeatureDescriptorFactory<MathFeatureDescriptorFactory>("calnera.objectstore.features.math");
                // A missing math factory in the registry surfaces as an exception, not as a silent
                // no-op.
                if (factory is null)
                    throw new ArgumentNullException("factory");

                // A new GUID string per creation keeps each descriptor id distinct.
                request.Feature = factory.CreateDescriptor(Guid.NewGuid().ToString(), dialogModel.FeatureName,
                    parameter);
            }
        }

        bool IFeatureViewer.CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            var res = factory.FactoryID == "calnera.objectstore.features.math";
            return res;
        }

        void IFeatureViewer.ViewFeature(IWin32Window owner, IFeatureDescriptorFactory<IFeature> factory, ICustomFeatureDescriptor<IFeature> featureDescriptor)
        {
            var parameter = MathFeatureParameter.FromJSON(
                featureDescriptor.SerializeParameter(), "3.1");

            var dialog = new ViewMathFeatureDialog(featureDescriptor.Name, parameter);

            dialog.ShowDialog(owner);
        }
    }

    [DesignerCategory("Generic")]
    class ViewMathFeatureDialog : AbstractViewFeatureDialog
    {
        public ViewMathFeatureDialog(string name, MathFeatureParameter parameter)
        {
            // Name, Formula and Unit parts
            AddTextPart("Name:", name);
            AddTextPart("Formula:", parameter.Formula);
            AddTextPart("Unit:", GetUnitString(parameter));

            // Feature parts
            foreach (var feat in parameter.Features)
            {
                // Each reference is resolved by id through the registry so its text can show the
                // current feature.
                var featDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureDescriptorId);
                var fi = new FeatureMemberItem()
                {
                    Feature = featDescriptor,
                    MemberName = feat.FeatureMemberName
                };

                AddTextPart(feat.Parameter + ":", fi.AsText());
            }

            // Sizing the dialog
            CreatePartControls();
            // The dialog grows 26 px per feature, capped at eight: 3 features give a height of
            // 180+78=258, and 12 features give 180+208=388.
            SetSizeWithAutoscale(500, 180 + Math.Min(8, parameter.Features.Length) * 26);

            // The scroll area covers all rows: the three fixed rows plus one per feature, at 26 px
            // each plus 20. For 12 features that is 20+15*26=410 px, so rows past the cap become
            // reachable by scrolling.
            ActivePanel.AutoScrollMinSize = new System.Drawing.Size(0, 20 + (3 + parameter.Features.Length) * 26);
            ActivePanel.AutoScroll = true;
        }

        private string GetUnitString(MathFeatureParameter parameter)
        {
            var dimenstion = new Dimensions(parameter.DimensionLength, parameter.DimensionTime);
            var unit = DynamicMeasureInfo.Create(dimenstion);
            // With length exponent 1 and time exponent -1, this gives the unit name followed by
            // "(m^1 s^-1)".
            return $"{unit.Name} (m^{parameter.DimensionLength} s^{parameter.DimensionTime})";
        }
    }
}
