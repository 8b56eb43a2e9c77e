/*
 * Runs a high resolution export without the dialog. ExportImage packs the file name, render size,
 * data resolution and UI scaling into export settings and passes them, with the viewer context, to
 * a headless action created once in the constructor.
 */
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.eveviewer.actions;


namespace calnera.eveviewer.highres
{
    /// <summary>
    /// Action to create a high resolution image.
    /// </summary>
    internal class HighresImageExporter
    {
        public HighresImageExporter(EveViewerModel viewModel)
        {
            this.viewModel = viewModel;
            this.exportAction = new HighResolutionImageHeadlessAction();
        }


        public void ExportImage(string filename, Size renderResolution, int dataResolution, float uiScaling)
        {
            HighResExportSettings settings = new HighResExportSettings
            {
                Filename = filename,
                DataResolution = new HighResDataSize(0.0, dataResolution, 0, 0, 0),
                ImageSize = renderResolution,
                UiScaling = uiScaling,
            };

            this.exportAction.Run(viewModel.ViewerContext, settings);
        }


        #region Members

        private readonly EveViewerModel viewModel;
        private readonly HighResolutionImageHeadlessAction exportAction;

        #endregion Members
    }
}
