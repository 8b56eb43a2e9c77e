/*
 * Defines the interactive import scenarios, each of which checks an ImportProblem in Matches, acts
 * on it in Run and can preview the result in DryRun. Run either shows a dialog and only changes
 * the import definition when the user confirms, or builds the definition directly. It then adds
 * follow-up actions such as blending checks, automatic colour ranges or post-import commands.
 * InteractiveImportScenarios holds one shared instance of each scenario.
 */
#region Using directives

using importexportcore;
using importexportcore.util;

using calnera.browser.importexport;
using calnera.MediaHandler;

#endregion

namespace importhandler
{



  /// <summary>
  /// Lets the user pick some of several scopes. It is marked common and reuses the "scopes" image
  /// key.
  /// </summary>
  class SelectScopeScenario : MultiScopeImportScenario
  {
    public SelectScopeScenario()
    {
      ImageKey = "scopes";
      IsCommon = true;
    }

    /// <summary>
    /// A single file with several scopes matches even when it is sparse. Several files are rejected
    /// as soon as any of them is sparse. Otherwise the scenario matches exactly when the problem
    /// has more than one scope.
    /// </summary>
    public override bool Matches(ImportProblem importProblem)
    {
      // unable to support sparse files containing more than one scope
      if (!importProblem.oneFile && importProblem.hasSparseFile)
      {
        return false;
      }

      return !importProblem.oneScope;
    }

    public override bool Run(ImportProblem importProblem)
    {
      // show scope selection dialog. report action to user only if user hits OK, do nothing if he cancels
      if (UtilsUI.ShowSelectScopeDialog(importProblem))
      {
        // Sparse input takes a separate import path and also gets both blending actions.
        // Non-sparse input is imported as multiple scopes with no extra actions.
        if (importProblem.hasSparseFile)
        {
          // the problem contains at least one sparse file
          // only import the selected scope
          MultiFileImport.importSparseFile(importProblem, false);
          AddCheckBlendingAction(importProblem.ImportDefinition);
          AddEnableBlendingAction(importProblem.ImportDefinition);
        }
        else
        {
          MultiFileImport.importAsMultiScope(importProblem);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// The base instance gets its name and description from these format strings, which
    /// AdjustScenario fills in for the problem at hand.
    /// </summary>
    public override ImportScenario CreateInstance(ImportProblem importProblem)
    {
      ImportScenario scenario = base.CreateInstance(importProblem);

      string nameFormat = "Select {0}";
      string descFormat = "Import a selection of {0}";

      ImportScenarioText.AdjustScenario(scenario, importProblem, nameFormat, descFormat);
      return scenario;
    }

    /// <summary>
    /// Mirrors the branch choice in Run, passing the same false flag, so the preview matches what
    /// Run would import after the dialog.
    /// </summary>
    public override ImportScopeInfo DryRun(ImportProblem importProblem)
    {
      if (importProblem.hasSparseFile)
      {
        return MultiFileImport.importSparseFileDryRun(importProblem, false);
      }
      return MultiFileImport.importAsMultiScopeDryRun(importProblem);
    }
  }




  /// <summary>
  /// Always offered, because Matches returns true for any problem. All mapping is done in the
  /// custom import dialog.
  /// </summary>
  class CustomImportScenario : ImportScenario
  {
    public CustomImportScenario()
    {
      Name = "Custom import";
      Description = "You can manually specify the import destination in the result for every time point and plane of each source file.";
      ImageKey = "custom";
    }

    public override bool Matches(ImportProblem importProblem)
    {
      return true;
    }

    public override bool Run(ImportProblem importProblem)
    {
      bool isOk = UtilsUI.ShowCustomImportDialog(importProblem);
      if (isOk)
      {
        AddAutoColorRangeAction(importProblem.ImportDefinition);
        AddCheckBlendingAction(importProblem.ImportDefinition);
      }
      return isOk;
    }

    /// <summary>
    /// This scenario offers no dry-run preview.
    /// </summary>
    public override ImportScopeInfo DryRun(ImportProblem importProblem)
    {
      return null;
    }
  }



  /// <summary>
  /// Adds manual well plate assignment on top of scope selection. Because the base constructor runs
  /// first, IsCommon is switched off again here.
  /// </summary>
  class SelectScopesAsWellsScenario : SelectScopeScenario
  {
    public SelectScopesAsWellsScenario()
    {
      ImageKey = "scopes";
      IsCommon = false;
    }

    /// <summary>
    /// Checks are ordered cheapest first. Any of these rejects the problem: an existing well plate,
    /// several files with a sparse one among them, AsObjects, or asOneChannel.
    /// </summary>
    public override bool Matches(ImportProblem importProblem)
    {
      if (importProblem.hasWellPlate)
      {
        return false;
      }

      // unable to support sparse files containing more than one scope
      if (!importProblem.oneFile && importProblem.hasSparseFile)
      {
        return false;
      }

      if (importProblem.AsObjects)
      {
        return false;
      }

      if (importProblem.asOneChannel)
      {
        return false;
      }

      // Requires more than one import info entry, so a single source can never be treated as
      // wells.
      return importProblem.ImportInfoList.Count > 1;
    }

    public override ImportScenario CreateInstance(ImportProblem importProblem)
    {
      ImportScenario scenario = base.CreateInstance(importProblem);

      string nameFormat = "Manual well plate of {0}";
      string descFormat = "Import a selection of {0} and assign well plate positions manually.";

      ImportScenarioText.AdjustScenario(scenario, importProblem, nameFormat, descFormat);
      return scenario;
    }

    public override bool Run(ImportProblem importProblem)
    {
      // The well plate editor command is only queued when the base scope selection finished. A
      // cancelled dialog leaves the definition untouched.
      if (!base.Run(importProblem))
      {
        return false;
      }

      importProblem.ImportDefinition.PostCommands.Add("calnera.vision.ui.wellplate.OpenWellPlateEditor");
      return true;
    }
  }



  /// <summary>
  /// Imports every image as a tile for later sorting.
  /// </summary>
  class TileSorterScenario : MultiScopeImportScenario
  {
    public TileSorterScenario()
    {
      Name = "Tile Sorter";
      Description = "Import all 2D images as tiles to be sorted later.";
      ImageKey = "tilesorter";
    }

    public override bool Matches(ImportProblem importProblem)
    {
      // unable to support sparse files containing more than one scope
      if (!importProblem.oneFile && importProblem.hasSparseFile)
      {
        return false;
      }

      // Returns no match once a tile sorter already exists, whatever the input.
      if (ImportHandlerCore.HasTileSorter())
      {
        return false; // only one tile sorter per import definition is allowed
      }

      if (importProblem.hasSparseFile)
      {
        return true; // always import sparse files as tile sorter regardless of dimensions
      }

      // Non-sparse input matches as soon as there is more than one image, plane or frame. For
      // example, a single file with 5 planes matches, but one 2D image does not.
      return !importProblem.oneImage || !importProblem.onePlane || !importProblem.oneFrame;
    }

    public override bool Run(ImportProblem importProblem)
    {
      string tileSorterDefID;
      // Sparse files are imported with the true flag and get the tile sorter setup operation.
      // Other input is stacked as planes and gets the tile scope operation.
      if (importProblem.hasSparseFile)
      {
        MultiFileImport.importSparseFile(importProblem, true);
        tileSorterDefID = KnownImportOperations.TileSorterSetup;
      }
      else
      {
        // check/add tile scope action
        MultiFileImport.importAsFileToPlaneStack(importProblem);
        tileSorterDefID = KnownImportOperations.TileScope;
      }

      // get operation definition, instantiate it and add it to the import definition
      OperationDescriptor opDesc = ImportExportCore.ImportExportRegistry.GetOperationDesriptor(tileSorterDefID);
      importProblem.ImportDefinition.Root.Operators.Add(opDesc.CreateInstance());

      // check/add auto intensity range detection
      AddAutoColorRangeAction(importProblem.ImportDefinition);

      // No dialog is shown, so Run always reports success, and the tile sorter is opened
      // afterwards.
      importProblem.ImportDefinition.PostCommands.Add("tilesorter.commands.opentilesorter");

      return true;
    }

    public override ImportScopeInfo DryRun(ImportProblem importProblem)
    {
      if (importProblem.hasSparseFile)
      {
        return MultiFileImport.importSparseFileDryRun(importProblem, true);
      }
      return MultiFileImport.importAsFileToPlaneStackDryRun(importProblem);
    }
  }



  /// <summary>
  /// Lays out equal-sized images as a grid through a dialog.
  /// </summary>
  class GridImportScenario : ImportScenario
  {
    public GridImportScenario()
    {
      Name = "Images as grid";
      Description = "The 2D images contained in the files will be imported as a grid aligned along the x-axis and y-axis.";
      ImageKey = "grid";
    }

    public override bool Matches(ImportProblem importProblem)
    {
      if (importProblem.hasSparseFile)
      {
        return false;
      }

      if (!importProblem.sameHeight)
      {
        return false;
      }

      if (!importProblem.sameWidth)
      {
        return false;
      }

      // A single 2D image, meaning one image, one frame and one plane, is rejected because there
      // is nothing to lay out.
      if (importProblem.oneImage && importProblem.oneFrame && importProblem.onePlane)
      {
        return false;
      }

      // One image with several planes or frames only matches when its structure is flagged
      // ambiguous. Several images of the same size always match.
      if (importProblem.oneImage && !importProblem.ImportInfoList[0].ambiguousStructure)
      {
        return false;
      }

      return true;
    }

    public override bool Run(ImportProblem importProblem)
    {
      bool isOk = UtilsUI.ShowGridImportDialog(importProblem);
      if (isOk)
      {
        AddAutoColorRangeAction(importProblem.ImportDefinition);
      }
      return isOk;
    }

    public override ImportScopeInfo DryRun(ImportProblem importProblem)
    {
      return null;
    }
  }



  /// <summary>
  /// Each field is a shared instance reused for every import problem. Scenarios therefore keep no
  /// per-problem state in fields, and CreateInstance is what makes problem-specific copies.
  /// </summary>
  static class InteractiveImportScenarios
  {
    // note: sort these by prio
    public static readonly ImportScenario SelectScope = new SelectScopeScenario();
    public static readonly ImportScenario SelectScopesAsWells = new SelectScopesAsWellsScenario();
    public static readonly ImportScenario Custom = new CustomImportScenario();
    public static readonly ImportScenario TileSorter = new TileSorterScenario();
    public static readonly ImportScenario AsGrid = new GridImportScenario();
  }
}
