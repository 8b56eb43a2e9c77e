/*
 * Builds a well plate view model from the selected image ids, with one well per well name and its
 * fields beneath it. It also returns a map from image id to well and field, so a field can be
 * found from an image id.
 */
namespace calnera.analysisui.multiRunPanel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using calnera.analysisui.Resources;
    using calnera.ImageAbstraction;

    internal class WellPlateViewModelFactory
    {
        public (WellPlateViewModel, Dictionary<string, WellFieldPair>) CreateWellPlateViewModel(IWellPlateDescriptor wellPlate, string[] selectedImageSets, ICommand goToFieldCommand)
        {
            // An empty selection gives an empty, unlabeled plate and an empty map.
            if (selectedImageSets.Length == 0)
            {
                return (new WellPlateViewModel(), new Dictionary<string, WellFieldPair>());
            }

            var wellPlateVm = new WellPlateViewModel();
            // The plate label comes from the PlateId of the first well entry, even when that entry
            // is not selected. If it is blank or there are no entries, the label is "WellPlate".
            var wellPlateLabel = wellPlate.Wells.FirstOrDefault()?.PlateId;
            wellPlateVm.Label = string.IsNullOrWhiteSpace(wellPlateLabel) ? "WellPlate" : wellPlateLabel;

            var imageIdSet = selectedImageSets.ToHashSet();
            // Only entries whose ImageId is selected are kept. They are sorted by their type's
            // default ordering and grouped by well name, and groups follow the order in which each
            // name first appears.
            var fieldGroupings = wellPlate.Wells.Where(x => imageIdSet.Contains(x.ImageId)).Order().GroupBy(x => x.Position.WellName);
            var fieldWellPairs = new Dictionary<string, WellFieldPair>();
            foreach (var fieldGrouping in fieldGroupings)
            {
                var wellLabel = string.Format(ResourceStrings.MultiRunPanel_Well_Label, fieldGrouping.Key);
                var wellVm = new WellViewModel { Label = wellLabel };
                foreach (var wellDescriptor in fieldGrouping)
                {
                    // Field positions are zero-based but shown one-based, so Position.Field 0 is
                    // labeled with "1".
                    var fieldLabel = string.Format(ResourceStrings.MultiRunPanel_Field_Label, $"{wellDescriptor.Position.Field + 1}");
                    var fieldVm = new FieldViewModel { Label = fieldLabel, ImageId = wellDescriptor.ImageId, GoToCommand = goToFieldCommand};
                    wellVm.Fields.Add(fieldVm);
                    // If two entries share an ImageId, the later pair replaces the earlier one in
                    // the map, while both fields stay in the well.
                    fieldWellPairs[fieldVm.ImageId] = new WellFieldPair(wellVm, fieldVm);
                }

                wellPlateVm.Wells.Add(wellVm);
            }

            return (wellPlateVm, fieldWellPairs);
        }
    }
}
