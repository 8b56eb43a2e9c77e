/*
 * Turns filter settings into a Selection for an object store query, taking the scope, the current
 * plane and the current time point from the given StackViewModel.
 */
using System;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.visionui;
using calnera.objectstoreui.dialog;
using calnera.browser;

namespace calnera.objectstoreui.data
{
  static public class  ObjectFilterSettingsExtension
  {
    /// Create a `Selection` object, which can be used in an object store query. This
    /// method borrows from `StackViewModel` which extends `ViewModel`.
    static public Selection ToSelection(this ObjectFilterSettings settings, StackViewModel model)
    {
      var useAnalysis = model.ObjectSettings.UseAnalysis;
      // The scope id comes from the factory that the model's UseAnalysis setting selects.
      var scopeId = model.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(model.getScope());

      var selection = new Selection();
      selection.SetScope(scopeId);
      selection.SetTags(settings.Tags);
      selection.TagMode = settings.AllTags ? TagSelectionMode.HasAll : TagSelectionMode.HasAny;
      selection.ObjectTypes = settings.ObjectTypes;
      selection.ParentIds = settings.ParentIds;

      // Bounds are created only when at least one current-position flag is set. Each set flag pins
      // both ends of its range to the model's current value, so plane 4 gives Z1 = Z2 = 4, and the
      // other axis keeps whatever a new SelectionBounds holds.
      if (settings.CurrentZ || settings.CurrentT)
      {
        selection.SetBounds(new SelectionBounds());
        if (settings.CurrentZ)
        {
          selection.Bounds.Z1 = selection.Bounds.Z2 = Convert.ToInt32(model.getPlane());
        }
        if (settings.CurrentT)
        {
          selection.Bounds.T1 = selection.Bounds.T2 = Convert.ToInt32(model.getTick());
        }
      }

      return selection;
    }

  }
}
