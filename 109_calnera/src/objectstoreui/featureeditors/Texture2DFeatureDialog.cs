/*
 * Two dialogs for texture-2D features: a read-only view of name, channel, size and normalize flag,
 * and an edit dialog for choosing those three values. The edit dialog shows channels 1-based while
 * FeatureChannel stays 0-based. Each part change revalidates against the features given to
 * SetExistingFeatures and recomputes the read-only name from the factory. Calling
 * SetExistingFeatures before showing sets the default channel to one past the highest one in use
 * and supplies the data for the duplicate check.
 */
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using BrowserControls.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
	[DesignerCategory("Generic")]
	class ViewTexture2DFeatureDialog : AbstractViewFeatureDialog
	{
		public ViewTexture2DFeatureDialog(string name, int channel, double size, bool normalize)
		{
			AddTextPart("Name:", name);
			// Shown 1-based: a stored channel 0 appears as "1".
			AddTextPart("Channel:", System.Convert.ToString(channel + 1));
			AddTextPart("Size:", System.Convert.ToString(size));
			AddTextPart("Normalize:", System.Convert.ToString(normalize));

			CreatePartControls();
			SetSizeWithAutoscale(500, 220);
		}
	}


	[DesignerCategory("Generic")]
	class Texture2DFeatureDialog : AbstractEditFeatureDialog
	{
		/// <summary>
		/// Highest 0-based channel; the spin box maximum is one above it because the display is
		/// 1-based.
		/// </summary>
		private const int MaxChannelIndex = 0x40000000;

		private Texture2DFeatureDescriptorFactory m_featureFactory;
		private ICollection<Texture2DFeatureDescriptor> m_existingFeatures;

		private NumericUpDownDialogPart m_channelPart;
		private NumericUpDownDialogPart m_sizePart;
		private CheckBoxDialogPart m_normalizePart;

		public int FeatureChannel
		{
			// Converts display to storage, so the minimum display value 1 becomes channel 0.
			get { return m_channelPart.IntValue - 1; }
			set { m_channelPart.Value = value + 1; }
		}

		public double FeatureSize
		{
			get { return (double)m_sizePart.Value; }
			set { m_sizePart.Value = (decimal)value; }
		}

		public bool FeatureNormalize { 
			get { return m_normalizePart.Checked; }
			set { m_normalizePart.Checked = value; }
		}

		public Texture2DFeatureDialog(IFeatureDescriptorFactory<IFeature> factory)
		{
			// Throws InvalidCastException if any other factory type is passed.
			m_featureFactory = (Texture2DFeatureDescriptorFactory)factory;

			// The name is derived from the other parts, so the user cannot type it.
			m_namePart.TextBox.ReadOnly = true;

			m_channelPart = new NumericUpDownDialogPart();
			m_channelPart.Name = "Channel";
			m_channelPart.NumericUpDown.Minimum = 1;
			m_channelPart.NumericUpDown.Maximum = MaxChannelIndex + 1;
			m_channelPart.Value = 1;
			m_channelPart.Validating += On_Validating;

			m_sizePart = new NumericUpDownDialogPart();
			m_sizePart.Name = "Size (in µm)";
			m_sizePart.NumericUpDown.Increment = (decimal)0.1;
			m_sizePart.NumericUpDown.Minimum = (decimal)0.001;
			m_sizePart.NumericUpDown.Maximum = (decimal)10000000;
			m_sizePart.NumericUpDown.DecimalPlaces = 3;
			m_sizePart.Value = 1;
			m_sizePart.Validating += On_Validating;

			m_normalizePart = new CheckBoxDialogPart();
			m_normalizePart.Text = "Normalize";
			m_normalizePart.Checked = true;
			m_normalizePart.Validating += On_Validating;

			AddPart(m_namePart);
			AddPart(m_channelPart);
			AddPart(m_sizePart);
			AddPart(m_normalizePart);
			AddShowColumnsPart(factory);

			CreatePartControls();
			SetSizeWithAutoscale(500, 330);
		}

		public void SetExistingFeatures(IEnumerable<Texture2DFeatureDescriptor> features)
		{
			m_existingFeatures =  features.ToArray();;
			// Max is guarded because it throws on an empty sequence.
			var maxChannel = m_existingFeatures.Count > 0 ? m_existingFeatures.Max(feat => feat.Channel) : 0;
			// E.g. existing channels 0 and 2 give FeatureChannel 3, shown as 4. No features, or a
			// maximum at the limit, falls back to channel 0.
			if (m_existingFeatures.Count > 0 && maxChannel < MaxChannelIndex)
			{
				this.FeatureChannel = maxChannel + 1;
			}
			else
			{
				this.FeatureChannel = 0;
			}

			// Validates by hand so the status and the name reflect the defaults before any user
			// edit.
			On_Validating(m_channelPart, new System.ComponentModel.CancelEventArgs());
		}

		private void On_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var channel = FeatureChannel;
			var size = FeatureSize;
			var normalize = FeatureNormalize;
			if (channel < 0)
			{
				m_channelPart.UpdateStatus(BrowserControls.Status.Error("Invalid Channel"));
				m_sizePart.UpdateStatus(null);
				m_normalizePart.UpdateStatus(null);
			}
			else if (size <= 0)
			{
				m_channelPart.UpdateStatus(null);
				m_sizePart.UpdateStatus(BrowserControls.Status.Error("Invalid Size"));
				m_normalizePart.UpdateStatus(null);
			}
			else if (m_existingFeatures != null && m_existingFeatures.Any(feat => feat.Channel == channel && Close(feat.Size, size) && (feat.Normalize == normalize)))
			{
				// The message uses the 1-based channel and adds "not " only for unnormalized
				// features.
				var msg = string.Format("Feature for channel {0} with a size close to {1} that is {2}normalized already exists.", channel + 1, size, normalize ? "" : "not ");
				m_channelPart.UpdateStatus(BrowserControls.Status.Error(msg));
				m_sizePart.UpdateStatus(BrowserControls.Status.Error(msg));
				m_normalizePart.UpdateStatus(BrowserControls.Status.Error(msg));
			}
			else
			{
				m_channelPart.UpdateStatus(null);
				m_sizePart.UpdateStatus(null);
				m_normalizePart.UpdateStatus(null);
			}

			// The name is refreshed even when a status shows an error.
			m_namePart.Text = m_featureFactory.GetFeatureName(channel, size, normalize);
		}

		private bool Close(double s1, double s2)
		{
			// Relative tolerance of 0.0001 times the larger magnitude, e.g. 10.0 and 10.0005
			// differ by 0.0005, within 0.001, so they count as close.
			if (Math.Abs(s1 - s2) > 0.0001 * Math.Max(Math.Abs(s1), Math.Abs(s2)))
				return false;
			return true;
		}

		protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent)
		{
			BrowserControls.ContextHelpProvider.ShowHelp(5038);
			// Marks the event handled so default WinForms help processing does not also run.
			hevent.Handled = true;
		}
	}
}
