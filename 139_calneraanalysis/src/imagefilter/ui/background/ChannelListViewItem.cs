using System;
using System.Windows.Forms;

namespace calnera.analysis.imagefilter.ui.background
{
	/// <summary>
	/// List row for one channel: the name, the action column and a third column that holds the
	/// corrected channel's diameter or custom threshold and is blanked for channels that are not
	/// corrected.
	/// </summary>
	class ChannelListViewItem : ListViewItem
	{
		private BackgroundSubtractionChannel m_model;

		public ChannelListViewItem(string name, BackgroundSubtractionChannel channelModel) 
			: base(name)
		{
			m_model = channelModel;
			SubItems.Add(channelModel.Action.ToString());
			SubItems.Add(string.Empty);
		}


		public BackgroundSubtractionChannel Model
		{
			get { return m_model; }
		}

		public void UpdateFromModel()
		{
			// The Correct action is shown to the user as "Subtract".
			if (m_model.Action == calnera.analysis.binaryImageToImage.operations.ChannelAction.Correct)
				SubItems[1].Text = "Subtract";
			else
				SubItems[1].Text = m_model.Action.ToString();
			// The third column shows the value the channel settings edit: the diameter for the
			// smoothed varying method, the custom threshold for the manual one.
			if (m_model.Action != calnera.analysis.binaryImageToImage.operations.ChannelAction.Correct)
				SubItems[2].Text = string.Empty;
			else if (m_model.MethodSettings.CorrectionMethod == calnera.analysis.binaryImageToImage.operations.ImageCorrectionMethod.Automatic && !m_model.MethodSettings.ConstantInput)
				SubItems[2].Text = calnera.units.Length.Micrometers(m_model.Sigma).ToString();
			else if (m_model.MethodSettings.CorrectionMethod == calnera.analysis.binaryImageToImage.operations.ImageCorrectionMethod.Manual)
				SubItems[2].Text = m_model.CustomValue.ToString();
			else
				SubItems[2].Text = string.Empty;
		}
	}
}
