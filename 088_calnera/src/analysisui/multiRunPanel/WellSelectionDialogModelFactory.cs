/*
 * Builds a WellSelectionDialogModel from a document's well plate, choosing the starting image type
 * and preselecting wells and fields from the document's saved multi-run configuration. Returns
 * null when the document has no well plate.
 */
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.util;

namespace calnera.analysisui.multiRunPanel
{
	class WellSelectionDialogModelFactory
	{
		public WellSelectionDialogModel Create(Document document, string initialImageType = null)
		{
			var wellPlate = document?.ImageContainer?.WellPlate;
			if (wellPlate == null)
			{
				return null;
			}

			var imageTypes = wellPlate.GetAllWellImageTypes();

			var cfg = MultiRunConfig.GetMultiRunConfig(document);
			// Uses the configured image type, or the plate's first type when none is configured.
			var selectedType = (cfg?.SelectedImageType == null) ? imageTypes.FirstOrDefault() : cfg?.SelectedImageType;
			var selectedImageFiles = cfg?.SelectedImageSetIds?.ToHashSet() ?? new();

			// An initial image overrides that choice with the type and projection of its well; if
			// no type matches, selectedType becomes null and the model shows wells of every type.
			if (null != initialImageType)
			{
				var initialImage = document?.ImageContainer?.GetImage(initialImageType);
				if (null != initialImage)
				{
					var selectedWell = wellPlate.GetWell(initialImage.Id);
					selectedType = imageTypes.FirstOrDefault(w => w.ImageType == selectedWell?.Position.ImageType && w.ProjectionType == selectedWell?.Position.ProjectionType);
				}
			}
			var model = new WellSelectionDialogModel(wellPlate, imageTypes, selectedType);

			// Restores the saved selection by collecting the well and field names of every saved
			// image, of any type, and selecting the model items with those names; this replaces
			// the model's default first-field selection.
			if (selectedImageFiles.Any())
			{
				var selectedColumns = new System.Collections.Generic.HashSet<string>();
				var fields = new System.Collections.Generic.HashSet<string>();
				foreach (var well in wellPlate.Wells)
				{
					if (selectedImageFiles.Contains(well.ImageId))
					{
						selectedColumns.Add(well.Position.WellName);
						fields.Add(WellSelectionDialogModel.GetFieldName(well));
					}
				}

				model.SelectedWells = model.Wells.Where(w => w != null && selectedColumns.Contains(w.Name)).ToList<Vision.Wpf.Controls.NamedItem>();
				model.SelectedFields = model.Fields.Where(f => fields.Contains(f.Name)).ToList();
			}

			return model;
		}
	}
}
