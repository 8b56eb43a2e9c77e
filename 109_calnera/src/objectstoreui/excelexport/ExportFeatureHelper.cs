/*
 * Builds ordered arrays of ExportFeature records, either from the feature columns of an
 * ObjectGridView or from a list of FeatureItem objects. GetExportFeatures sorts features into
 * three groups: those that match an initial selection, then the remaining features, then the tags
 * feature. The first group keeps the order of that selection and takes its units.
 */
using calnera.objectstore.excelexport;
using calnera.objectstore.features;
using calnera.objectstoreui.dialog;
using calnera.objectstoreui.features;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.excelexport
{
	internal static class ExportFeatureHelper
	{
		public static ExportFeature[] GetGridViewFeatures(ObjectGridView gridView)
		{
			if (gridView == null)
			{
				// A null grid gives an empty array, not an exception.
				return new ExportFeature[0];
			}

			return gridView.GetFeatureColumns(excludeFixed: false).Select(col => new ExportFeature()
				{
					Id = col.Feature.Id,
					Value = col.ValueIndex,
					Descriptor = col.Feature,
					Unit = col.Unit,
				}).ToArray();
		}

		public static ExportFeature[] GetExportFeatures(FeatureItem[] featureItems, ExportFeature[] initialSelection)
		{
			var items = featureItems.Select(x => new ExportFeature() { Id = x.Feature.Id, Value = x.ValueIndex, Descriptor = x.Feature });

			initialSelection = initialSelection ?? new ExportFeature[0];
			// order features: features in initialSelection first, than the other normal features, and all tag features as the last feature.
			var groups = items.ToLookup(item =>
			{
				if (item.Id == "calnera.analysis.features.tags")
				{
					return 2;
				}
				if (initialSelection.Any(x => ExportFeature.Same(item, x)))
				{
					return 0;
				}

				return 1;
			});
			var result1 = new List<ExportFeature>();
			// Sorts by position in the selection, e.g. selection [B, A] with items [A, B, C] gives
			// B, A here and C later.
			result1.AddRange(groups[0].OrderBy(x => Array.FindIndex(initialSelection, y => ExportFeature.Same(x, y)))); // order features preset features in the preset order

			foreach (var item in result1)
			{
				var ori = initialSelection.FirstOrDefault(x => ExportFeature.Same(x, item));
				// Only a non-null unit from the matching selection entry overrides the item's
				// unit.
				if (ori != null && ori.Unit != null)
				{
					item.Unit = ori.Unit;
				}
			}

			result1.AddRange(groups[1]);
			result1.AddRange(groups[2]);

			return result1.ToArray();
		}
	}

}
