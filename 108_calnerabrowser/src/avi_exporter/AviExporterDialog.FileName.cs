namespace calnera.browser.avi_exporter
{
    partial class AviExporterDialog
    {
        /// <summary>Finish needs a file name.</summary>
        void textBoxFilename_TextChanged(object sender, System.EventArgs e)
        {
            ButtonPanel.FinishButton.Enabled = !string.IsNullOrWhiteSpace(textBoxFilename.Text);
        }
    }
}
