/*
 * Runs one import/export definition from start to finish. run turns option keys into
 * write-operator settings. PrepareRun then sorts the mapping tree, builds one stack description
 * per output from the mappings, sets up each output's writer and raises DocumentPrepared. RunGroup
 * applies the root group's operators and then the shared write operator. FinishRun runs from
 * finally: it closes the readers, runs post commands, announces and optionally saves each
 * document, and closes the writers. Errors go to the definition's error handler instead of
 * propagating, and an abort exception is dropped without a report.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.importexport;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace importcore.intern
{
  public class ImportExportRunner
  {
    /// <summary>
    /// Definition being run; when null, run returns before touching the monitor.
    /// </summary>
    private ImportExportDefinition m_ied;
    /// <summary>
    /// One write operator shared by all mappings, configured from the definition's options at the
    /// start of run.
    /// </summary>
    private WriteOperator m_writeOperator;
    /// <summary>
    /// One entry per output locator, rebuilt by PrepareRun and cleared at the end of FinishRun.
    /// </summary>
    private List<ImportRunnerOutput> m_runnerOutputs;
    /// <summary>
    /// Set by PrepareRun when any writer reports work in close, so run reserves a second progress
    /// unit for FinishRun.
    /// </summary>
    private bool m_needsProgressForFinish;

    public ImportExportRunner(ImportExportDefinition ied)
    {
      m_needsProgressForFinish = false;
      m_ied = ied;
      m_runnerOutputs = new List<ImportRunnerOutput>();
      m_writeOperator = new WriteOperator();
    }

    /// <summary>
    /// When true, FinishRun executes the save command for every output that produced a document.
    /// </summary>
    public bool SaveOnFinish { get; set; }

    /// <summary>
    /// Raised in PrepareRun once per output whose writer returns a document, after SetupTarget has
    /// configured that writer.
    /// </summary>
    public event DocumentEventHandler DocumentPrepared;

    /// <summary>
    /// Passed unchanged into the acquisition-finished event fired for each output document.
    /// </summary>
    public AcquisitionFinishedFlags Flags { get; set; }

    public void run(IProgressMonitor monitor)
    {
      if (m_ied == null)
        return;
      // Falls back to the browser's handler so that HandleError has a target for the rest of the
      // run.
      if (m_ied.ErrorHandler == null)
        m_ied.ErrorHandler = calnera.Browser.ErrorHandler;
      // Options act as flags: only the presence of a key matters, and its value is never read.
      m_writeOperator.AutoColorRange = m_ied.Options.ContainsKey("calnera.browser.importexportcore.autocolorrange");
      m_writeOperator.Blending = m_ied.Options.ContainsKey("calnera.browser.importexportcore.blending");
      if (m_ied.Options.ContainsKey("calnera.browser.importexportcore.force-blending"))
        m_writeOperator.ForceBlending();
      if (m_ied.Options.ContainsKey("calnera.browser.importexportcore.ignorechannelsettings"))
        m_writeOperator.IgnoreChannelSettings = true;
      try
      {
        PrepareRun(m_ied, monitor);
        // Example: if one writer has work in close, the total is 2, the mapping work gets 1 unit
        // and FinishRun gets the other.
        monitor.BeginTask(m_needsProgressForFinish ? 2.0 : 1.0);
        RunGroup(m_ied.Root, (IProgressMonitor) new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None));
      }
      catch (AbortImportExportException)
      {
      }
      catch (ImportExportException ex)
      {
        HandleError(ex.Message, ex.Details);
      }
      catch (Exception ex)
      {
        HandleError(ex.Message, ex.StackTrace);
      }
      finally
      {
        // Placed in finally so readers and writers are closed after success, abort or error alike.
        FinishRun(m_ied, m_needsProgressForFinish ? (IProgressMonitor) new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None) : monitor);
      }
    }

    private void CalculateOutputStructures(PixelMappingGroup group)
    {
      foreach (PixelMapping mapping in group.Mappings)
        CalculateOutputStructures(mapping, group);
    }

    private void CalculateOutputStructures(PixelMapping mapping, PixelMappingGroup group)
    {
      // Starts at the output position with the input size, e.g. a 512x256 input placed at (100,50)
      // gives (100,50,512,256); a transform then replaces it with the transformed bounds.
      Rectangle rectangle = new Rectangle(mapping.Output.X, mapping.Output.Y, mapping.Input.Width, mapping.Input.Height);
      if (mapping.TransformRequired)
        rectangle = importcore.interop.transform.AffineTransformWriter.GetTransformedBounds(mapping.Transform, rectangle);
      IEDScope scope = mapping.Output.ImageLocator.GetScope(mapping.Output.Scope);
      if (scope == null)
        throw new ImportExportException("PixelMapping scope " + mapping.Output.Scope.ToString() + " does not exist in scope list of OutputImageLocator.");
      // The structure belongs to the output entry that PrepareRun created for this locator.
      calnera.ImageAbstraction.StackDescription structure = FindOutput(mapping.Output.ImageLocator).Structure;
      ScopeDescription scopeDescription = structure.FindScope(scope.Identifier);
      // The first mapping that reaches a scope creates its description. Later mappings only
      // enlarge counts and bounds.
      if (scopeDescription == null)
      {
        OutputImageLocator imageLocator = mapping.Output.ImageLocator;
        scopeDescription = new ScopeDescription();
        scopeDescription.Id = scope.Identifier;
        scopeDescription.Name = scope.Name != null ? scope.Name : string.Empty;
        scopeDescription.PixelType = PixelTypeConverter.ToNative(scope.PixelType);
        // The three sizes are nullable and are read with Value, which throws when any of them is
        // unset.
        scopeDescription.SetPixelSize(scope.SizeX.Value, scope.SizeY.Value, scope.SizeZ.Value);
        structure.Scopes.Add(scopeDescription);
      }
      // Example: channels {0, 2} give max 2, so the scope has at least 3 channels; null or empty
      // counts as channel 0.
      int maxChannel = GetMaxChannel(mapping.Output.Channels);
      scopeDescription.Channels = Math.Max(scopeDescription.Channels, maxChannel + 1);
      scopeDescription.Frames = Math.Max(scopeDescription.Frames, mapping.Output.T + 1);
      scopeDescription.Planes = Math.Max(scopeDescription.Planes, mapping.Output.Z + 1);
      // Rectangle.Union with the empty rectangle would stretch the bounds to the origin, so the
      // first rectangle is taken as it is; (0,0,100,100) then (50,0,100,100) gives (0,0,150,100).
      if (scopeDescription.Bounds.IsEmpty)
        scopeDescription.Bounds = rectangle;
      else
        scopeDescription.Bounds = Rectangle.Union(scopeDescription.Bounds, rectangle);
    }

    private void PrepareRun(ImportExportDefinition ied, IProgressMonitor monitor)
    {
      if (ied == null)
        throw new ArgumentNullException("ied");
      bool flag = m_ied.Options.ContainsKey("calnera.browser.importexportcore.checkblending");
      // With checkblending set, auto-detection replaces the blending setting. Without it, blending
      // sorts the mappings by output location.
      if (m_writeOperator.Blending)
      {
        if (flag)
          m_writeOperator.Blending = ied.Root.AutoDetectBlending();
        else
          ied.Root.SortByOutputLocation();
      }
      // Also runs when auto-detection has just turned blending off.
      if (!m_writeOperator.Blending && ied.Inputs.Count > 1)
        ied.Root.SortByInput();
      m_runnerOutputs = new List<ImportRunnerOutput>();
      foreach (OutputImageLocator output in ied.Outputs)
      {
        if (output.ResourcePath == null)
          throw new ImportExportException("Invalid output resource: " + output.Identifier);
        ImportRunnerOutput importRunnerOutput = new ImportRunnerOutput();
        importRunnerOutput.Locator = output;
        importRunnerOutput.Structure = new calnera.ImageAbstraction.StackDescription();
        importRunnerOutput.Structure.Compression = Preferences.UseGZIP ? ImageStackPtr.CompressionGzip : ImageStackPtr.CompressionNone;
        m_runnerOutputs.Add(importRunnerOutput);
      }
      monitor.Task = "Calculating output structure...";
      // Must finish before the writers are set up, because SetupTarget receives these structures.
      CalculateOutputStructures(ied.Root);
      monitor.Task = "Preparing output document...";
      foreach (ImportRunnerOutput runnerOut in m_runnerOutputs)
      {
        runnerOut.Writer = runnerOut.Locator.GetWriter();
        if (runnerOut.Writer == null)
          throw new ImportExportException("Unable to write data to " + runnerOut.Locator.ResourcePath, "There is no writer available for the specified file.");
        runnerOut.Writer.SetupTarget(runnerOut.Locator.ResourcePath, runnerOut.Structure, runnerOut.Locator.WriteMode);
        if (runnerOut.Writer.HasWorkInClose)
          m_needsProgressForFinish = true;
        Document document = runnerOut.Writer.GetDocument();
        if (document != null)
        {
          // Copies the event into a local before the null check and the call.
          DocumentEventHandler preparedDocument = DocumentPrepared;
          if (preparedDocument != null)
            preparedDocument((object) this, new DocumentEventArgs(document));
        }
      }
    }

    private void FinishRun(ImportExportDefinition ied, IProgressMonitor monitor)
    {
      // Readers are closed before the writers are finished.
      ied.closeAllReader();
      // One progress unit per output, used by that output's CloseWriter.
      monitor.BeginTask((double) m_runnerOutputs.Count);
      foreach (ImportRunnerOutput runnerOut in m_runnerOutputs)
      {
        try
        {
          Document document = runnerOut.Writer != null ? runnerOut.Writer.GetDocument() : null;
          RunPostCommands(ied, document);
          // The import-labeled-image option suppresses the acquisition-finished event but not the
          // post commands or the save.
          if (document != null && !ied.Options.ContainsKey("calnera.browser.importexportcore.import-labeled-image"))
            document.fireAcquisitionFinished(new AcquisitionFinishedEventArgs("Import from file", Flags));
          if (document != null && SaveOnFinish)
            calnera.Browser.ExecuteCommand(calnera.Browser.CommandFactory.getSaveFileCommand(document));
        }
        finally
        {
          // Errors from closing a writer are reported but not rethrown, so one failed close cannot
          // stop the remaining outputs from closing.
          try
          {
            if (!runnerOut.Locator.CloseWriter((IProgressMonitor) new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None)))
              HandleError("Unable to write data to " + runnerOut.Locator.ResourcePath, "The output document could not be closed.");
          }
          catch (Exception ex)
          {
            HandleError(ex.Message, ex.StackTrace);
          }
        }
      }
      monitor.Done();
      m_runnerOutputs.Clear();
    }

    private ImportRunnerOutput FindOutput(OutputImageLocator locator)
    {
      // Matches locators by reference; returns null when no entry holds this locator.
      return m_runnerOutputs.FirstOrDefault<ImportRunnerOutput>((Func<ImportRunnerOutput, bool>) (x => x.Locator == locator));
    }

    private void RunPostCommands(ImportExportDefinition ied, Document document)
    {
      if (ied.PostCommands.Count == 0 || document == null)
        return;
      foreach (string postCommand in ied.PostCommands)
      {
        // Each command is built in the document's context; names that yield no command are
        // skipped.
        Command command = ((ICommandFactory) calnera.Browser.GlobalCommandFactory).getCommand(postCommand, (IContext) document);
        if (command != null)
          calnera.Browser.ExecuteCommand(command);
      }
    }

    private bool RunGroup(PixelMappingGroup group, IProgressMonitor monitor)
    {
      // Example: 2 operators and 10 mappings give 12 units, each operator gets 1 and the write
      // operator gets 10.
      int num = 0 + (group.Operators != null ? group.Operators.Count : 0) + group.Mappings.Count;
      monitor.BeginTask((double) num);
      if (group.Operators != null)
      {
        foreach (IOperator op in group.Operators)
        {
          IProgressMonitor monitor1 = (IProgressMonitor) new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None);
          op.run(group.Mappings, monitor1);
        }
      }
      // The write operator runs after every operator of the group, over the same mapping list.
      this.m_writeOperator.run(group.Mappings, (IProgressMonitor) new SubProgressMonitor(monitor, (double) group.Mappings.Count, SubProgressMonitorStyles.None));
      return true;
    }

    private int GetMaxChannel(int[] channels)
    {
      return channels == null || channels.Length == 0 ? 0 : ((IEnumerable<int>) channels).Max();
    }

    private void HandleError(string description, string details)
    {
      ErrorDescription errorDescription = new ErrorDescription();
      errorDescription.MainInstruction = "Import Error";
      errorDescription.Message = description;
      errorDescription.Details = details;
      // Relies on the handler that run assigns when the definition has none.
      m_ied.ErrorHandler.HandleError(errorDescription);
    }
  }
}
