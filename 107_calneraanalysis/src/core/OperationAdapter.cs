/*
 * Wraps one operation created from a descriptor and drives its lifecycle for the pipeline,
 * recording the state and last result of each step. Run configures first unless already
 * configured, then RunInternal creates output storages, notifies the pipeline, runs the operation
 * and maps its result to a state, with usage logging and the optional metric around the call.
 * Reset reverts the stored command on request and closes storages. Port selections are saved as
 * JSON in "inputs" and "outputs" elements, matched back by position, beside the operation's
 * "settings" element.
 */
using System;
using System.Linq;
using System.Xml;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace calnera.analysis.core;

public class OperationAdapter
{
  /// <summary>
  /// Changed through the State setter so that StateChanged fires; Removed writes the field directly
  /// and raises no event.
  /// </summary>
  private OperationState m_state;
  private bool m_active;
  private Pipeline? m_pipeline;
  private Operation? m_operation;
  private IProgressMonitor? m_monitor;
  private OperationResult? m_lastResult = null;
  private IAnalysisCommand? m_command;

  private ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<OperationAdapter>();

  public OperationAdapter(OperationDescriptor descriptor)
  {

    if (descriptor == null)
    {
      throw new ArgumentNullException(nameof(descriptor));
    }
    this.m_operation = descriptor.CreateInstance();
    // The back link lets the operation reach this adapter's pipeline through its own Pipeline
    // property.
    this.m_operation.Adapter = this;
    m_state = OperationState.None;
    m_active = false;
    m_command = null;
    IsRequired = descriptor.IsRequired;
  }

  public event EventHandler? Removing;

  public Pipeline? Pipeline { get { return this.m_pipeline; } internal set { m_pipeline = value; } }

  public string Identifier
  {
    get { return m_operation.Identifier; }
    internal set { m_operation.Identifier = value; }
  }

  public bool HasOutputStorages =>
    this.m_operation.OutputPorts.Count > 0;

  public int Index => this.m_pipeline?.Items.IndexOf(this) ?? -1;

  public IOperationMetric? Metric { get; private set; }

  public string Name
  {
    get { return m_operation.Name; }
    set
    {
      // The pipeline hears of a rename only when the name actually changes; the operation raises
      // its own PropertyChanged.
      if (value != m_operation.Name)
      {
        m_operation.Name = value;
        this.m_pipeline?.NotifyOperationRenamed(this);
      }
    }
  }

  public Operation? Operation => this.m_operation;

  public OperationDescriptor OperationDescriptor => this.m_operation.Descriptor;

  public OperationState State
  {
    get { return m_state; }
    internal set
    {
      m_state = value;
      StateChanged?.Invoke(this, EventArgs.Empty);
    }
  }

  public bool IsExecuted =>
    this.State == OperationState.Finished ||
    this.State == OperationState.Error;

  public IOperationScriptingSupport ScriptingSupport =>
    this.m_operation.Descriptor.ScriptingSupport;

  /// <summary>
  /// Get last operation result.
  /// When calling Run, this value is reset.
  /// </summary>
  /// <value>The last result.</value>
  public OperationResult? LastResult => this.m_lastResult;

  public bool IsRequired { get; }

  public bool Active
  {
    get { return m_active; }
    internal set
    {
      if (value != this.m_active)
      {
        this.m_active = value;
        this.ActiveChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  public IAnalysisCommand? Command => this.m_command;

  public OperationResult Run(IProgressMonitor monitor, bool interactive)
  {
    // A configured adapter skips configuration; otherwise a result with severity above Warning
    // stops the run, so warnings still allow it.
    if (State != OperationState.Configured)
    {
      OperationResult configResult = Configure();
      if (configResult.Severity > OperationResultSeverity.Warning)
      {
        return configResult;
      }
    }

    // The metric comes from the pipeline and may be null; it is kept only for this run.
    this.Metric = Pipeline!.Metric?.AddOperation(this);
    IUsageLogEntry? logEntry = AnalysisCore.Site !.CreateUsageLogEntry(this.OperationDescriptor);
    try
    {
      // The operation can read the usage log entry only while RunInternal runs; it is cleared
      // right after.
      this.Operation.UsageLogEntry = logEntry;
      Metric?.Start();

      OperationResult result = RunInternal(monitor, interactive);
      Metric?.Stop();

      this.Operation.UsageLogEntry = null;
      // Only Error and Canceled get their own log outcome; every other severity, warnings
      // included, is logged as finished.
      switch (result.Severity)
      {
        case OperationResultSeverity.Error:
          logEntry.SetFailed();
          break;
        case OperationResultSeverity.Canceled:
          logEntry.SetCanceled();
          break;
        default:
          logEntry.SetFinished();
          break;
      }
      Metric?.Finish(result.Severity, logEntry.GetEventDataAsJson());
      this.Metric = null;
      return result;
    }
    finally
    {
      logEntry?.Dispose();
    }
  }

  public OperationResult Configure()
  {
    OperationResult? result = null;

    // only operations that can fail should be configured, i.e. all with state None, Finished, Configured or Error
    if (this.State > OperationState.Error)
    {
      // A state ordered after Error is rejected, stored as the last result, and moves the adapter
      // to Error.
      result = OperationResult.Error("Invalid operation state!", AnalysisEventIds.AnalysisCore_InvalidOperationState);
      this.m_lastResult = result;
      this.State = OperationState.Error;
      return result;
    }

    State = OperationState.Configuring;

    try
    {
      result = m_operation.Configure();
      // Output extents are checked only when the operation reports OK, and the two results are
      // combined with the + operator.
      if (result is not null && result.IsOk)
      {
        result += ValidateOutputExtent();
      }

      result ??= OperationResult.Error("Internal Error.");
    }
    catch (Exception ex)
    {
      // An exception from the operation is logged and turned into an error result instead of
      // propagating.
      Log.LogError(AnalysisEventIds.AnalysisCore_ConfigOperationFailed, ex, "Configure Operation: {id} failed.", this.m_operation.Identifier);

      result = OperationResult.Error("Internal Error occurred. See error.log", AnalysisEventIds.AnalysisCore_ConfigOperationFailed);
    }

    if (result.IsError)
    {
      // Every error result leaves with an event id, defaulting to the configuration-failed id.
      if (!result.EventId.HasValue)
      {
        result = result with { EventId = AnalysisEventIds.AnalysisCore_ConfigOperationFailed };
      }
    }

    this.m_lastResult = result;

    // Canceled returns to None so the next Run configures again; OK, Info and Warning all count as
    // configured.
    State = result.Severity switch
    {
      OperationResultSeverity.OK or OperationResultSeverity.Info or OperationResultSeverity.Warning => OperationState.Configured,
      OperationResultSeverity.Error => OperationState.Error,
      OperationResultSeverity.Canceled => OperationState.None,
      _ => OperationState.Error
    };

    return result;
  }

  private int Progress => this.m_monitor?.Percentage ?? 0;

  public void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
  {
    // When reverting, the site undoes the stored command; if it declines,
    // OperationCanceledException is thrown before command, storages or state are touched.
    if (revertChanges)
    {
      if (!AnalysisCore.Site!.RevertCommand(Pipeline!.ErrorHandler, this, m_command, revertChanges))
      {
        throw new OperationCanceledException();
      }
    }
    m_command = null;
    // The pipeline is told the storages are going away before the operation closes them.
    m_pipeline!.NotifyStorageDisposed(this);
    m_operation.Reset(revertChanges, saveChanges, monitor);
    // An Error state survives a reset so the failure stays visible; any other state returns to
    // None.
    if (State != OperationState.Error)
    {
      State = OperationState.None;
    }
  }

  public event EventHandler? StateChanged;
  public event EventHandler? ActiveChanged;
  public event EventHandler? ProgressChanged;

  public void LoadSettings(XmlElement element, SerializationContext context)
  {
    // Child elements are handled by name; a continue inside the switch moves on to the next child
    // node.
    foreach (XmlNode node in element.ChildNodes)
    {
      switch (node.Name)
      {
        case "inputs":
          {
            var inputSettings = JsonConvert.DeserializeObject<InputPortSettings[]>(node.InnerText);
            if (inputSettings is null || inputSettings.Length == 0)
            {
              continue;
            }
            // Settings match ports by position and surplus entries or ports are ignored: three
            // saved entries and two ports apply only the first two, and a null entry leaves that
            // port's selection unchanged.
            for (int i = 0; i < Math.Min(m_operation.InputPorts.Count, inputSettings.Length); ++i)
            {
              var input = inputSettings[i];
              if (input is null)
              {
                continue;
              }
              var inputPort = m_operation.InputPorts[i];
              inputPort.Channels = input.Channels;
              inputPort.ObjectTags = input.ObjectTags;
            }
            break;
          }
        case "outputs":
          {
            var outputSettings = JsonConvert.DeserializeObject<OutputPortSettings[]>(node.InnerText);
            if (outputSettings is null || outputSettings.Length == 0)
            {
              continue;
            }

            for (int i = 0; i < Math.Min(m_operation.OutputPorts.Count, outputSettings.Length); ++i)
            {
              var output = outputSettings[i];
              if (output is null)
              {
                continue;
              }
              var outputPort = m_operation.OutputPorts[i];

              // Null elements are dropped from the saved channel and tag arrays; a missing array
              // is assigned as null.
              outputPort.Channels = output.Channels?
                .Where(output => output is not null)
                .ToArray();

              outputPort.ObjectTags = output.ObjectTags?
                .Where(output => output is not null)
                .ToArray();
            }
            break;
          }
        case "settings":
          m_operation.LoadSettings((XmlElement)node, context);
          break;
        // A classifier element is accepted and ignored; any other unknown name only produces a
        // warning.
        case "classifier":
          break;
        default:
          context.Warning("Unknown XML node found: {0}", node.Name);
          break;
      }
    }
  }

  public void SaveSettings(XmlElement element, SerializationContext context)
  {
    var doc = element.OwnerDocument!;
    // Port settings are written only when ports exist, null values omitted, in port order, which
    // LoadSettings relies on when matching by position.
    if (this.Operation!.InputPorts.Count > 0)
    {
      var inputElement = doc.CreateElement("inputs");
      inputElement.InnerText = JsonConvert.SerializeObject(
              this.Operation.InputPorts.Select(port => port.GetSettings()).ToArray(),
              new JsonSerializerSettings
              {
                NullValueHandling = NullValueHandling.Ignore
              });
      element.AppendChild(inputElement);
    }
    if (this.Operation.OutputPorts.Count > 0)
    {
      var outputElement = doc.CreateElement("outputs");
      outputElement.InnerText = JsonConvert.SerializeObject(
              this.Operation.OutputPorts.Select(port => port.GetSettings()).ToArray(),
              new JsonSerializerSettings
              {
                NullValueHandling = NullValueHandling.Ignore
              });
      element.AppendChild(outputElement);
    }

    // The settings element is always appended before the operation fills it, so the subclass
    // receives an element already in the document.
    XmlElement settingsElement = doc.CreateElement("settings");
    element.AppendChild(settingsElement);
    m_operation.SaveSettings(settingsElement, context);
  }

  #region Internal

  internal void Removed()
  {
    // Removing is raised while Pipeline and Operation are still set, so handlers can still reach
    // them.
    Removing?.Invoke(this, EventArgs.Empty);
    m_state = OperationState.Removed;
    this.Pipeline = null;
    this.m_operation = null;
  }

  private OperationResult ValidateOutputExtent()
  {
    // The first output without an extent yields an error naming that port, so after a successful
    // configuration every output extent is set for CreateOutputStorages.
    foreach (var outputPort in m_operation.OutputPorts)
    {
      if (outputPort.Extent == null)
      {
        return OperationResult.Error("Extent is not specified for output port: " + outputPort.Name);
      }
    }
    return OperationResult.Ok();
  }

  private OperationResult RunInternal(IProgressMonitor monitor, bool interactive)
  {
    m_monitor = monitor;
    if (m_monitor != null)
    {
      // The monitor's progress events are forwarded as this adapter's ProgressChanged until the
      // run ends.
      m_monitor.ProgressChanged += handleProgressChanged;
    }
    State = OperationState.Running;
    OperationResult? result = null;
    try
    {
      this.m_operation!.CreateOutputStorages();

      // The pipeline receives the first output port's storage, or null when there is no output
      // port.
      this.m_pipeline!.NotifyStorageCreated(this, this.Operation!.GetPrimaryOutputPort()?.Storage);

      result = m_operation.Run(monitor);
      result ??= OperationResult.Error("Internal Error.", AnalysisEventIds.AnalysisCore_RunOperationFailed);
    }
    catch (AnalysisException ex) when (ex.Type == AnalysisExceptionType.filePathTooLong)
    {
      // An analysis exception of type filePathTooLong becomes an error about the operation name's
      // length.
      result = OperationResult.Error("Operation name is too long.", AnalysisEventIds.AnalysisCore_OperationNameTooLong);
    }
    catch (Exception ex)
    {
      Log.LogError(AnalysisEventIds.AnalysisCore_OperationException, ex, "Operation: {id} failed.", this.m_operation.Identifier);
      result = OperationResult.Error("Internal Error occurred. See error.log", AnalysisEventIds.AnalysisCore_OperationException);
    }

    if (result.IsError)
    {
      if (!result.EventId.HasValue)
      {
        result = result with { EventId = AnalysisEventIds.AnalysisCore_RunOperationFailed };
      }
    }

    this.m_lastResult = result;

    // A successful run finishes and keeps the result's command; without one, a command is created
    // through the site only in interactive runs. A canceled run drops back to Configured so a
    // rerun skips configuration; everything else becomes an error.
    if (result.IsOk)
    {
      State = OperationState.Finished;
      m_command = result.Command ?? (interactive ? AnalysisCore.Site!.CreateAndExecuteCommand(this) : null);
    }
    else if (result.Severity == OperationResultSeverity.Canceled)
    {
      State = OperationState.Configured;
    }
    else
    {
      State = OperationState.Error;
    }

    if (m_monitor != null)
    {
      m_monitor.ProgressChanged -= handleProgressChanged;
    }
    m_monitor = null;

    ProgressChanged?.Invoke(this, EventArgs.Empty);
    this.m_lastResult = result;
    return result;
  }

  #endregion

  private void handleProgressChanged(IProgressMonitor monitor, ProgressChangedEventArgs args)
  {
    this.ProgressChanged?.Invoke(this, EventArgs.Empty);
  }

}
