/*
 * Base class for the pipeline's processing steps. A subclass declares its ports through
 * CreateInputPort and CreateOutputPort, and the adapter then drives it through Configure,
 * CreateOutputStorages, the abstract Run and Reset. Configure checks every input port and copies
 * an input extent onto all outputs, and CreateOutputStorages later builds each output's storage
 * from that extent. The operation reaches its pipeline only through the adapter that sets Adapter.
 * Property notifications can be suspended in nested pairs, and the ones held back are collapsed
 * into one event on the final resume.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using calnera.analysis.resources;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.core;

/// <summary>
/// Operations are the main functions of the Analysis pipeline.
/// This class is used internally by the operation adapter.
/// It should not be used directly by the user.
/// </summary>
public abstract class Operation : INotifyPropertyChanged
{

  /// <summary>
  /// Fixed for the operation's lifetime; the constructor seeds identifier and name from it, after
  /// which both can change on their own.
  /// </summary>
  private readonly OperationDescriptor m_descriptor;
  private OperationAdapter? m_operationAdapter;
  private string m_identifier;
  private string m_name;
  private readonly List<InputPort> m_inputPorts = new List<InputPort>();
  private readonly List<OutputPort> m_outputPorts = new List<OutputPort>();
  /// <summary>
  /// Nesting depth of suspend calls; events are raised only while it is zero, and the next field
  /// counts events held back meanwhile.
  /// </summary>
  private int m_suspendPropertyNotificationCount;
  private int m_propertyNotificationCount;

  public Operation(OperationDescriptor descriptor)
  {
    if (descriptor == null)
    {
      throw new ArgumentNullException(nameof(descriptor));
    }

    this.m_descriptor = descriptor;
    this.m_identifier = descriptor.Identifier;
    this.m_name = descriptor.Name;
  }

  public string Name
  {
    get { return this.m_name; }
    set
    {
      // Nothing is raised for an unchanged name; OnNameChanged runs before PropertyChanged, with
      // the new value already stored.
      if (this.m_name != value)
      {
        var oldName = this.m_name;
        this.m_name = value;
        OnNameChanged(oldName, value);
        OnPropertyChanged(nameof(Name));
      }
    }
  }

  public string Identifier
  {
    get { return this.m_identifier; }
    internal set
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(Identifier));
      }
      if (this.m_identifier != value)
      {
        this.m_identifier = value; OnPropertyChanged(nameof(Identifier));
      }
    }
  }

  public OperationDescriptor Descriptor { get { return this.m_descriptor; } }

  public OperationAdapter? Adapter
  {
    get { return this.m_operationAdapter; }
    internal set { m_operationAdapter = value; }
  }

  /// <summary>
  /// Null while no adapter is attached or while the adapter is not in a pipeline.
  /// </summary>
  public Pipeline? Pipeline { get { return this.m_operationAdapter?.Pipeline; } }
  public IUsageLogEntry? UsageLogEntry { get; set; } = null;

  public ReadOnlyCollection<InputPort> InputPorts
  {
    get
    {
      return this.m_inputPorts.AsReadOnly();
    }
  }

  public ReadOnlyCollection<OutputPort> OutputPorts
  {
    get
    {
      return this.m_outputPorts.AsReadOnly();
    }
  }

  /// <summary>
  /// Indicates whether the primary input port is connected.
  /// </summary>
  public bool IsPrimaryInputConnected { get { return IsInputConnected(0); } }

  public TInput? GetInputStorage<TInput>(int i)
    where TInput : Storage
  {
    if (i < 0 || i > this.m_inputPorts.Count)
    {
      throw new IndexOutOfRangeException();
    }
    // The port's storage is cast to the requested type: a storage of another type throws
    // InvalidCastException, and a port without storage yields null.
    return (TInput?)this.m_inputPorts[i].Storage;
  }

  public TOutput? GetOutputStorage<TOutput>(int i)
    where TOutput : Storage
  {
    if (i < 0 || i > this.m_outputPorts.Count)
    {
      throw new IndexOutOfRangeException();
    }
    return (TOutput?)this.m_outputPorts[i].Storage;
  }

  /// <summary>
  /// Indicates whether the n-th input port is connected.
  /// </summary>
  public bool IsInputConnected(int i)
  {
    // Throws for a negative index or one past the last port, so IsPrimaryInputConnected throws on
    // an operation without input ports.
    if (i < 0 || i >= m_inputPorts.Count)
    {
      throw new IndexOutOfRangeException();
    }
    var inputPort = InputPorts[i];
    return inputPort.IsConnected;
  }

  public virtual InputPort? GetPrimaryInputPort()
  {
    return this.m_inputPorts.FirstOrDefault();
  }

  public virtual OutputPort? GetPrimaryOutputPort()
  {
    return this.m_outputPorts.FirstOrDefault();
  }

  protected InputPort CreateInputPort(string name, StorageType storageType)
  {
    // Port names must be non-empty and unique among ports of the same direction; creation order
    // fixes each port's index, which the index-based accessors and the adapter's positional
    // settings loading rely on.
    if (string.IsNullOrEmpty(name))
    {
      throw new ArgumentNullException(nameof(name));
    }

    if (this.m_inputPorts.Any(x => x.Name == name))
    {
      throw new ArgumentException("Input port with name " + name + " already exists.");
    }

    var port = new InputPort(name, storageType, this);
    this.m_inputPorts.Add(port);
    return port;
  }

  protected OutputPort CreateOutputPort(string name, StorageType storageType)
  {
    if (string.IsNullOrEmpty(name))
    {
      throw new ArgumentNullException(nameof(name));
    }

    if (this.m_outputPorts.Any(x => x.Name == name))
    {
      throw new ArgumentException("Output port with name " + name + " already exists.");
    }

    var port = new OutputPort(name, storageType, this);
    this.m_outputPorts.Add(port);
    return port;
  }

  /// <summary>
  /// This method checks all settings and connections of the operation.
  /// </summary>
  /// <returns>The operation validation result. If it is not valid, there
  /// is an explanation for the reasons.</returns>
  public virtual OperationResult Configure()
  {
    string? warning = null;
    if (this.m_inputPorts.Count == 0)
    {
      return OperationResult.Ok();
    }

    for (int i = 0; i < this.InputPorts.Count; ++i)
    {
      var port = this.InputPorts[i];
      // Each port is checked for connection, then channel components, then extent; the first port
      // failing either of the first two checks ends Configure with an error.
      if (!IsPortConnectionValid(port))
      {
        return OperationResult.Error(NoValidInputMessage);
      }
      if (!AreAllComponentsAvailable(port))
      {
        return OperationResult.Error(MissingComponentMessage);
      }
      // A missing extent is only a warning: if inputs 1 and 3 lack data, the text holds an
      // "Input1" and an "Input3" line, and the other inputs are still processed.
      if (port.Extent == null)
      {
        warning += "Input" + (i + 1) + " provides no data. \r\n";
        continue;
      }
      // Every input with an extent overwrites all output extents, so the last such input wins:
      // with two inputs both providing extents, the outputs end up with clones of input 2's
      // extent.
      foreach (var output in this.m_outputPorts)
      {
        output.Extent = port.Extent.Clone();
      }
    }

    if (!String.IsNullOrEmpty(warning))
    {
      return OperationResult.Warning(warning);
    }

    return OperationResult.Ok();
  }

  public virtual string? NoValidInputMessage => DefaultNoValidInputMessage;

  /// <summary>
  /// An unconnected port passes only when it is optional. A connected voxel port needs every
  /// selected channel to resolve, so an empty selection passes. Any other port needs every selected
  /// tag to resolve and at least one tag with a supported object type, so an empty tag selection
  /// fails.
  /// </summary>
  protected bool IsPortConnectionValid(InputPort input)
  {
    if (!input.IsConnected)
    {
      return !input.MustBeConnected;
    }

    if (input.StorageType == StorageType.Voxel)
    {
      return StorageFactory.GetChannelIdentifiers(input, input.Channels).All(ch => ch != null);
    }
    else
    {
      IEnumerable<ObjectTagIdentifier> tags = StorageFactory.GetObjectTagIdentifiers(input, input.ObjectTags);
      // All tags are matching?
      if (tags.Any(tag => tag == null))
      {
        return false;
      }
      // There is a connected tag with the required types?
      return tags.Any(tag => tag.ObjectTypes.Any(type => input.SupportedObjectTypes.Contains(type)));
    }
  }

  protected bool AreAllComponentsAvailable(InputPort inputPort)
  {
    // Only voxel ports that accept single-component channels and have a channel selection are
    // checked; everything else counts as available.
    if (inputPort.StorageType != StorageType.Voxel ||
        inputPort.SupportsMultiComponentChannels ||
        inputPort.Channels == null || inputPort.Channels.Length == 0)
    {
      return true;
    }

    return inputPort.Channels.All(c =>
    {
      ChannelIdentifier? channelIdentifier = StorageFactory.GetChannelIdentifier(inputPort, c);
      if (channelIdentifier == null)
      {
        return false;
      }
      // For a compound pixel type the channel must name one of that type's components; a channel
      // without a component fails.
      if (channelIdentifier.PixelType.Info() is ICompoundPixelTypeInformation compoundInfo)
      {
        if (c.Component == null)
        {
          return false;
        }
        return compoundInfo.Components.Contains(c.Component);
      }
      return c.Component.IsValue();
    });
  }

  public virtual void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
  {
    if (this.m_outputPorts.Count > 0)
    {
      monitor.BeginTask(1000);
      // The work is split evenly by integer division: if TotalWork is 1000 and there are 3 output
      // ports, each close gets 333 units.
      var single_work = monitor.TotalWork / this.m_outputPorts.Count;
      monitor.Task = "Close storages";
      monitor.SetWorkDone(0);
      // Ports are closed last to first; only open storages are closed and detached, so a second
      // Reset skips ports already cleared.
      for (int i = this.m_outputPorts.Count - 1; i >= 0; i--)
      {
        var port = this.m_outputPorts[i];
        if (port.Storage != null && !port.Storage.IsClosed)
        {
          port.Storage.Close(Pipeline!.ErrorHandler, revertChanges, saveChanges, new SubProgressMonitor(monitor, single_work));
          port.Storage = null;
        }
      }
      monitor.Done();
    }
  }

  public virtual void CreateOutputStorages()
  {
    // Requires an attached pipeline. Output extents are used as they are, so a successful
    // configuration step must come first; the adapter rejects any output without an extent.
    if (this.Pipeline == null) { throw new InvalidOperationException(); }
    if (this.m_outputPorts.Count == 0)
    {
      this.Pipeline.NotifyStorageCreated(this.Adapter!, null);
      return;
    }
    foreach (OutputPort port in this.m_outputPorts)
    {
      if (port.StorageType == StorageType.Object)
      {
        port.Storage = StorageFactory.CreateObjectStorage(this.Adapter!, null, port.Extent!);
      }
      else
      {
        port.Storage = StorageFactory.CreateVoxelStorage(this.Adapter!, port.Extent!);
      }
    }
  }

  public virtual void LoadSettings(XmlElement element, SerializationContext context)
  {
    string? json = element.InnerText;
    // The element's text is handed to the subclass as JSON; the context must implement
    // ISettingsErrorHandler or the cast throws.
    LoadJsonSettings(json, (ISettingsErrorHandler)context);
  }

  public static readonly string DeprecatedWarning = ResourceStrings.Operation_DeprecatedWarning;

  public static readonly string DefaultNoValidInputMessage = ResourceStrings.Operation_DefaultNoValidInputMessage;

  public static readonly string MissingComponentMessage = ResourceStrings.Operation_MissingComponentMessage;

  protected Settings LoadJsonSettings<Settings>(string? json, ISettingsErrorHandler errorHandler, Func<Settings> defaultSettings)
  {
    // Null or empty text reports an error and returns the factory's defaults without
    // deserializing.
    if (string.IsNullOrEmpty(json))
    {
      errorHandler.Error("No settings found, using default.");
      return defaultSettings();
    }

    try
    {
      return Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(json);
    }
    catch (Exception ex)
    {
      // A deserialization failure is logged with its exception and reported, then the defaults are
      // used, so malformed settings text does not abort loading.
      AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogWarning(ex, "Failed to deserialize settings for operation " + this.Name + ". The default settings will be used.");
      errorHandler.Error("Could not load settings, using default.");
      return defaultSettings();
    }
  }

  public abstract OperationResult Run(IProgressMonitor monitor);

  public abstract void LoadJsonSettings(string? json, ISettingsErrorHandler errorHandler);

  public abstract void SaveSettings(XmlElement element, SerializationContext context);

  public virtual event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>
  /// Suspends/blocks property changed notifications.
  /// </summary>
  /// <remarks>
  /// Typically used to block notifications while
  /// the operation's properties are manipulated programmatically.
  /// For example, when loading settings for the operation.
  /// </remarks>
  public virtual void SuspendPropertyNotifications()
  {
    this.m_suspendPropertyNotificationCount++;
  }

  /// <summary>
  /// Resumes property changed notifications.
  /// </summary>
  /// <remarks>
  /// If <see cref="SuspendPropertyNotifications"/> was called more than
  /// one time, then this method has to be called the same number of
  /// times to actually resume the notifications.
  /// </remarks>
  public virtual void ResumePropertyNotifications()
  {
    // Each resume undoes one suspend. Suspend twice, change Name, resume once: nothing is raised.
    // The second resume raises one PropertyChanged with an empty name, meaning all properties may
    // have changed.
    this.m_suspendPropertyNotificationCount--;
    if ((this.m_suspendPropertyNotificationCount == 0) && (this.m_propertyNotificationCount > 0))
    {
      OnPropertyChanged("");
    }
  }

  public void NotifyPropertiesChanged()
  {
    OnPropertyChanged("");
  }

  internal void NotifyPropertyChanged(string propertyName)
  {
    OnPropertyChanged(propertyName);
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    // While suspended, the change is only counted so that the final resume can report it.
    if (this.m_suspendPropertyNotificationCount != 0)
    {
      ++this.m_propertyNotificationCount;
      return;
    }

    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    this.m_propertyNotificationCount = 0;
    // Pipeline is non-null only when Adapter is set, so the adapter access here is reached only
    // with an adapter.
    Pipeline?.NotifyOperationSettingsChanged(Adapter!);
  }

  protected virtual void OnNameChanged(string oldValue, string newValue)
  {
  }
}
