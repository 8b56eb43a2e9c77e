using System;
using System.Windows.Forms;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// The first tile of the storyboard's key frame strip: a click adds a key frame of the current
    /// view at the end of the storyboard.
    /// </summary>
    internal class AddKeyFrame : UserControl
    {
        private readonly Button m_addButton;

        public AddKeyFrame()
        {
            m_addButton = new Button
            {
                Dock = DockStyle.Fill,
                Text = "+",
                FlatStyle = FlatStyle.Flat
            };
            m_addButton.Click += OnAddClick;
            Controls.Add(m_addButton);
        }

        /// <summary>The storyboard the key frames are added to.</summary>
        public Storyboard Storyboard { get; set; }

        private void OnAddClick(object sender, EventArgs e)
        {
            if (Storyboard != null)
                StoryboardActionList.AddKeyFrame.Run(Storyboard);
        }
    }
}
