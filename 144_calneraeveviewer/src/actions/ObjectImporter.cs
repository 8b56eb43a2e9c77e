/*
 * Collects surface files through an import dialog and schedules a job that loads them into the
 * stack view model. The dialog's placement options and length unit become ObjectImportSettings
 * before the job is created. Nothing happens without a scope, on a dialog result other than OK, or
 * when none of the chosen files exist.
 */
using calnera.browser;
using calnera.eveviewer.geometry;
using calnera.eveviewer.palettes;
using calnera.objectstore.meshing;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace calnera.eveviewer.actions
{
	internal class ObjectImporter
	{
		private StackViewModel m_viewModel;

		public ObjectImporter(StackViewModel model)
		{
			m_viewModel = model;
		}

		public void RunImport()
		{
			if (m_viewModel == null || m_viewModel.getScope() == null)
				return;

			ImportObjFileDialog dlg = new ImportObjFileDialog();
			dlg.StartPosition = FormStartPosition.CenterParent;
			var result = BrowserUI.WindowManager.showDialog(dlg);
			if (result != DialogResult.OK)
				return;
			// Paths that do not exist on disk are dropped without notice.
			var files = dlg.FileNames;
			var fileList = new List<string>();
			foreach (var file in files)
			{
				if (File.Exists(file))
					fileList.Add(file);
			}

			var settings = new ObjectImportSettings()
			{
				RelativeToCenter = dlg.RelativeToCenter,
				ScaleToDataset = dlg.ScaleToFitVolume,
			};
			// Factors are relative to micrometres, so 1 um is 1 and 1 m is 1e6. An unknown unit
			// falls back to micrometres.
			switch (dlg.Unit)
			{
				// For example, a length of 5000 nanometres becomes 5000 × 1e-3 = 5 micrometres.
				case (int)ImportUnitOfMeasure.Picometers:
					settings.ConversionFactor = 1e-6f;
					break;
				case (int)ImportUnitOfMeasure.Nanometers:
					settings.ConversionFactor = 1e-3f;
					break;
				case (int)ImportUnitOfMeasure.Micrometers:
					settings.ConversionFactor = 1;
					break;
				case (int)ImportUnitOfMeasure.Millimiter:
					settings.ConversionFactor = 1e3f;
					break;
				case (int)ImportUnitOfMeasure.Centimeters:
					settings.ConversionFactor = 1e4f;
					break;
				case (int)ImportUnitOfMeasure.Decimeters:
					settings.ConversionFactor = 1e5f;
					break;
				case (int)ImportUnitOfMeasure.Meters:
					settings.ConversionFactor = 1e6f;
					break;
				case (int)ImportUnitOfMeasure.Kilometers:
					settings.ConversionFactor = 1e9f;
					break;
				default:
					settings.ConversionFactor = 1;
					break;
			}

			LoadObjectFiles(fileList, settings);
		}

		/// <summary>
		/// An empty list returns before a job is created, so choosing only missing files schedules
		/// nothing.
		/// </summary>
		private void LoadObjectFiles(List<string> list, ObjectImportSettings settings)
		{
			if (list == null || list.Count == 0)
				return;

			LoadObjFileJob loadObjFileJob = new LoadObjFileJob((StackViewModel)m_viewModel);
			loadObjFileJob.SetFileList(list, settings);
			Browser.JobManager.schedule(loadObjFileJob, browser.jobs.JobSchedulingFlags.Default);
		}
    }
}
