/*
 * Dialog for defining a 2D symmetry feature from a channel, a radial and an angular dependency, or
 * from the shape alone. The read-only name field is regenerated by On_Validating, which every
 * input part and SetExistingFeatures invoke. Without SetExistingFeatures the duplicate check is
 * skipped, because m_existingFeatures stays null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
   [DesignerCategory("Generic")]
   class Symmetry2DFeatureDialog : AbstractEditFeatureDialog
   {
      /// <summary>
      /// Largest zero-based channel index the dialog accepts; the spin box shows channels
      /// one-based, so its maximum is this plus one.
      /// </summary>
      private const int MaxChannelIndex = 1073741824;

      private Symmetry2DFeatureDescriptorFactory m_featureFactory;
      /// <summary>
      /// Null until SetExistingFeatures runs, which copies the source into an array so that
      /// repeated checks do not enumerate the source again.
      /// </summary>
      private ICollection<Symmetry2DFeatureDescriptor> m_existingFeatures;

      private CheckBoxDialogPart m_restrictToShapePart;
      private NumericUpDownDialogPart m_channelPart;
      private NumericUpDownDialogPart m_radialPart;
      private NumericUpDownDialogPart m_angularPart;

      public bool FeatureRestrictToShape
      {
         get => m_restrictToShapePart.Checked;
         set => m_restrictToShapePart.Checked = value;
      }

      /// <summary>
      /// Zero-based channel over the one-based spin box: a displayed 3 reads as 2, and setting 0
      /// displays 1.
      /// </summary>
      public int FeatureChannel
      {
         get => m_channelPart.IntValue - 1;
         set => m_channelPart.Value = value + 1;
      }

      public int FeatureRadial
      {
         get => m_radialPart.IntValue;
         set => m_radialPart.Value = value;
      }

      public int FeatureAngular
      {
         get => m_angularPart.IntValue;
         set => m_angularPart.Value = value;
      }

      public Symmetry2DFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
      {
         m_featureFactory = (Symmetry2DFeatureDescriptorFactory)factory;

         m_namePart.TextBox.ReadOnly = true;

         m_restrictToShapePart = new CheckBoxDialogPart();
         m_restrictToShapePart.Text = "Consider Shape only";
         m_restrictToShapePart.Checked = false;
         m_restrictToShapePart.Validating += On_Validating;

         m_channelPart = new NumericUpDownDialogPart();
         m_channelPart.Name = "Channel";
         m_channelPart.NumericUpDown.Minimum = 1;
         m_channelPart.NumericUpDown.Maximum = MaxChannelIndex + 1;
         m_channelPart.Value = 1;
         m_channelPart.Validating += On_Validating;

         m_radialPart = new NumericUpDownDialogPart();
         m_radialPart.Name = "Radial Dependency";
         // Radial dependency may be negative, from -10 to 10, while angular runs from 0 to 30.
         m_radialPart.NumericUpDown.Minimum = -10;
         m_radialPart.NumericUpDown.Maximum = 10;
         m_radialPart.Value = 1;
         m_radialPart.Validating += On_Validating;

         m_angularPart = new NumericUpDownDialogPart();
         m_angularPart.Name = "Angular Dependency";
         m_angularPart.NumericUpDown.Minimum = 0;
         m_angularPart.NumericUpDown.Maximum = 30;
         m_angularPart.Value = 1;
         m_angularPart.Validating += On_Validating;

         AddPart(m_namePart);
         AddPart(m_restrictToShapePart);
         AddPart(m_channelPart);
         AddPart(m_radialPart);
         AddPart(m_angularPart);

         AddShowColumnsPart(factory);
         CreatePartControls();

         SetSizeWithAutoscale(500, 290);
      }

      public void SetExistingFeatures(IEnumerable<Symmetry2DFeatureDescriptor> features)
      {
         m_existingFeatures = features.ToArray();

         // Modify FeatureChannel
         int maxChannelIndex = m_existingFeatures.Count > 0 ? m_existingFeatures.Max(feat => feat.Channel) : -1;
         // Proposes the channel after the highest existing one: channels {0, 2} give 3, shown as
         // 4. With no features, with only shape features (channel -1 gives 0), or with the highest
         // channel already at MaxChannelIndex, channel 0 is proposed.
         if (m_existingFeatures.Count > 0 && maxChannelIndex < MaxChannelIndex)
         {
            this.FeatureChannel = maxChannelIndex + 1;
         }
         else
         {
            this.FeatureChannel = 0;
         }

         // Runs validation once so the status and generated name reflect the proposed channel
         // before the user edits anything.
         On_Validating(m_channelPart, new CancelEventArgs());
      }

      /// <summary>
      /// Does not set e.Cancel; problems are reported only through the part statuses, checked in
      /// this order: invalid channel, duplicate feature, both dependencies zero.
      /// </summary>
      private void On_Validating(object sender, CancelEventArgs e)
      {
         bool restrict2Shape = this.FeatureRestrictToShape;
         int channel = this.FeatureChannel;
         // Shape-only features are stored with channel -1, so the duplicate check and the name use
         // this value rather than the spin box channel.
         int internalChannel = this.FeatureRestrictToShape ? -1 : channel;
         int radial = this.FeatureRadial;
         int angular = this.FeatureAngular;

         if (!restrict2Shape && channel < 0)
         {
            m_restrictToShapePart.UpdateStatus(null);
            m_channelPart.UpdateStatus(Status.Error("Invalid Channel"));
            m_radialPart.UpdateStatus(null);
            m_angularPart.UpdateStatus(null);
         }
         else if (m_existingFeatures != null && m_existingFeatures.Any(feat => feat.Channel == internalChannel &&
                                                          feat.AngularDependency == angular &&
                                                          feat.RadialDependency == radial))
         {
            // A duplicate must match channel, radial and angular together. For example, shape-only
            // with radial 1 and angular 2 clashes with an existing feature of channel -1, radial 1
            // and angular 2, and the message goes on all four parts.
            string msg;
            if (restrict2Shape)
            {
               msg = string.Format("Shape feature with a radial dependency of {0} and angular dependency of {1} already exists.", radial, angular);
            }
            else
            {
               msg = string.Format("Feature for channel {0} with a radial dependency of {1} and angular dependency of {2} already exists.", (channel + 1), radial, angular);
            }

            m_restrictToShapePart.UpdateStatus(Status.Error(msg));
            m_channelPart.UpdateStatus(Status.Error(msg));
            m_radialPart.UpdateStatus(Status.Error(msg));
            m_angularPart.UpdateStatus(Status.Error(msg));
         }
         else if (radial == 0 && angular == 0)
         {
            m_restrictToShapePart.UpdateStatus(null);
            m_channelPart.UpdateStatus(null);
            // Both parts are flagged because only their combination, radial 0 with angular 0, is
            // rejected.
            m_radialPart.UpdateStatus(Status.Error("Either Radial or Angular Dependency have to be unequal to 0."));
            m_angularPart.UpdateStatus(Status.Error("Either Radial or Angular Dependency have to be unequal to 0."));
         }
         else
         {
            m_restrictToShapePart.UpdateStatus(null);
            m_channelPart.UpdateStatus(null);
            m_radialPart.UpdateStatus(null);
            m_angularPart.UpdateStatus(null);
         }

         // The channel spin box is disabled while Consider Shape only is checked, and the
         // read-only name is recomputed from the internal channel, radial and angular values.
         m_channelPart.Enabled = !this.m_restrictToShapePart.Checked;
         m_namePart.Text = Symmetry2DFeatureDescriptorFactory.GetFeatureName(internalChannel, radial, angular);
      }

      /// <summary>
      /// Shows this dialog's context help topic and stops further help handling by marking the
      /// event handled.
      /// </summary>
      protected override void OnHelpRequested(HelpEventArgs hevent)
      {
         ContextHelpProvider.ShowHelp(5038);
         hevent.Handled = true;
      }
   }
}
