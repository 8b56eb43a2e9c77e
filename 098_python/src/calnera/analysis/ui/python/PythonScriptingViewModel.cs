/*
 * Presents a Python scripting operation's settings as a list of editable property models: a
 * script-path file picker first, then one control per parameter the script declares. When the
 * script path changes, through the picker or the shared definition exposed by ScriptFile, the path
 * is stored on the operation and the parameter list is rebuilt from ValidateScriptForUIGeneration.
 * A FileSystemWatcher on the script's file triggers the same rebuild through BrowserUI.RunAsync
 * while the operation has not been executed. Generated controls write edits into their
 * ParameterDefinition, and OperationChanged copies operation values back into the controls.
 * Disposal stops the watcher and runs the close-script-editor action for the definition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.operations.python;
using calnera.analysis.ui.wpf;
using calnera.browser;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.python;

internal class PythonScriptingViewModel : GenericViewModelBase<Operation>, IDisposable
{
    /// <summary>
    /// Shared with the script editor through ScriptFile; a change to its Filename sets
    /// m_scriptChanged, so the next OperationChanged rebuilds the parameters instead of copying
    /// values.
    /// </summary>
    private readonly ScriptFileDefinitionImpl m_scriptFileDef;

    /// <summary>
    /// Watcher for the current script; null when no existing directory is being watched, and
    /// replaced on every InitializeProperties call that gets past the executed check.
    /// </summary>
    private FileSystemWatcher m_watcher;

    /// <summary>
    /// Set when the script file or its name changes and cleared by InitializeProperties;
    /// OperationChanged uses it to choose between a full rebuild and a value refresh.
    /// </summary>
    private bool m_scriptChanged;

    /// <summary>
    /// Always the first entry of Items; the same instance is reused across rebuilds, so its
    /// subscription survives parameter regeneration.
    /// </summary>
    private FilePropertyModel m_scriptFilePath;

    /// <summary>
    /// Members below dereference this without a null check, so the operation passed in must
    /// implement IPythonScriptingOperation.
    /// </summary>
    protected IPythonScriptingOperation PythonOperation => base.Operation as IPythonScriptingOperation;

    public PythonScriptingViewModel(Experiment experiment, Operation operation)
        : base(experiment, operation)
    {
        m_scriptFileDef = new ScriptFileDefinitionImpl();
        m_scriptFileDef.IsActive = false;
        // Subscribed before Filename is assigned, so a non-null initial path already sets
        // m_scriptChanged and writes the same path back onto the operation.
        m_scriptFileDef.PropertyChanged += FileDef_PropertyChanged;
        m_scriptFileDef.Filename = PythonOperation.ScriptFilePath;
        m_scriptFileDef.OpType = GetOperationType();
        m_scriptFileDef.OpName = operation.Name;
        m_scriptFilePath = new FilePropertyModel
        {
            Id = "ScriptFilePath",
            Name = "Script",
            Description = "Import the python script to be executed through analysis voxel operation.\nOr add one of the Application Scripts provided in the operation's menu.",
            Filter = "Python Script (*.py)|*.py|All Files(*.*)|*.*",
            IsExport = false,
            Validator = PythonFileValidator.Instance,
            ValueAsString = PythonOperation.ScriptFilePath
        };
        // The path goes onto the operation first because InitializeProperties reads it from there;
        // syncing the definition afterwards sets m_scriptChanged again when the name differs, so
        // the next OperationChanged rebuilds once more.
        m_scriptFilePath.PropertyChanged += Update("ValueAsString", delegate
        {
            PythonOperation.ScriptFilePath = m_scriptFilePath.ValueAsString;
            InitializeProperties();
            m_scriptFileDef.Filename = PythonOperation.ScriptFilePath;
        });
        // Items is still empty here, so the list is generated even when the parameters are
        // unchanged.
        InitializeProperties();
    }

    protected override void DisposeManaged()
    {
        base.DisposeManaged();
        // Stops file events before the action below runs, so no rebuild can be queued for a
        // disposed model.
        UnwatchScriptForChanges();
        BrowserUI.ActionManager.runActionWithLogging("calnera.vision.extras.closeScriptEditorOperation", BrowserUI.ViewerManager.getActiveViewerContext(), m_scriptFileDef, "analysis_pipeline");
    }

    public IScriptFileDefinition ScriptFile => m_scriptFileDef;

    /// <summary>
    /// Segmentation operations map to SegmentGeneration, object-modification operations to
    /// SegmentOperation, and every other operation to VoxelOperation.
    /// </summary>
    private OperationType GetOperationType()
    {
        OperationType result = OperationType.VoxelOperation;
        if (base.Operation is PythonSegmentationScriptingOperation)
        {
            result = OperationType.SegmentGeneration;
        }
        else if (base.Operation is PythonObjectModificationScriptingOperation)
        {
            result = OperationType.SegmentOperation;
        }
        return result;
    }

    private void FileDef_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a Filename change counts; OpType, OpName and IsActive changes are ignored.
        if (e.PropertyName == "Filename" && sender is IScriptFileDefinition scriptFileDefinition)
        {
            PythonOperation.ScriptFilePath = scriptFileDefinition.Filename;
            m_scriptChanged = true;
        }
    }

    public override void InitializeOperation()
    {
        base.Operation.NotifyPropertiesChanged();
        // Pipeline may be null for an operation not yet added to one, in which case only the
        // operation's own notification fires.
        base.Operation.Pipeline?.NotifyOperationOutputsChanged(base.Operation.Adapter);
    }

    private void InitializeProperties()
    {
        InitializeProperties(reset: false);
    }

    /// <summary>
    /// Does nothing once the operation has executed, leaving items and watcher as they are. The
    /// item list is regenerated when it is empty, when reset is true, when validation reports
    /// changed parameters, or when the script is missing or invalid; otherwise the existing
    /// controls stay bound to the existing definitions.
    /// </summary>
    public void InitializeProperties(bool reset)
    {
        if (base.Operation.Adapter.IsExecuted)
        {
            return;
        }
        List<ParameterDefinition> paramDefs = null;
        bool reset2 = base.Items == null || base.Items.Count == 0;
        // Dropping the old watcher before creating a new one keeps at most one watcher alive.
        UnwatchScriptForChanges();
        bool flag = false;
        try
        {
            // An exception from the path calls is treated the same as a missing directory.
            flag = Directory.Exists(Path.GetDirectoryName(PythonOperation.ScriptFilePath));
        }
        catch
        {
        }
        if (!string.IsNullOrEmpty(PythonOperation.ScriptFilePath) && flag)
        {
            // The watcher is created even if the file itself does not exist yet, so creating it
            // later triggers a rebuild.
            WatchScriptForChanges();
            if (File.Exists(PythonOperation.ScriptFilePath) && ValidateScriptForUIGeneration.Run(PythonOperation.ScriptFilePath, PythonOperation.Parameters, out paramDefs, out var parameterChanged).IsOk && paramDefs != null)
            {
                if (parameterChanged || reset)
                {
                    reset2 = true;
                }
                else
                {
                    // Keeps the current definitions so existing controls remain bound to the same
                    // objects.
                    paramDefs = PythonOperation.Parameters;
                }
            }
            else
            {
                // Missing file or failed validation: only the script picker remains and Parameters
                // becomes null.
                reset2 = true;
                paramDefs = null;
            }
        }
        else
        {
            paramDefs = null;
            reset2 = true;
        }
        m_scriptChanged = false;
        if (reset2)
        {
            // For example, a script declaring int a and str b yields [picker, a, b].
            base.Items = new PropertyModelBase[1] { m_scriptFilePath }.Concat(GenerateDynamicUI(paramDefs)).ToArray();
            // Controls captured the objects in this list, so their edits land in the operation's
            // Parameters.
            PythonOperation.Parameters = paramDefs;
        }
    }

    /// <summary>
    /// Lazy iterator, so controls are built only when ToArray enumerates it; a Type other than the
    /// five listed produces no control. Each Id has the form ScriptParameters.&lt;Name&gt;, which
    /// OperationChanged uses to find the control again.
    /// </summary>
    private IEnumerable<PropertyModelBase> GenerateDynamicUI(List<ParameterDefinition> paramDefs)
    {
        if (paramDefs == null)
        {
            yield break;
        }
        foreach (ParameterDefinition paramdef in paramDefs)
        {
            switch (paramdef.Type)
            {
                case "int":
                {
                    // Missing bounds fall back to the full int range; a fractional bound is
                    // truncated by the cast, so a Min of 2.7 becomes 2.
                    int minimum = (int)Math.Max(paramdef.Min ?? int.MinValue, int.MinValue);
                    int maximum = (int)Math.Min(paramdef.Max ?? int.MaxValue, int.MaxValue);
                    var intProperty = new IntegerPropertyModel
                    {
                        Id = "ScriptParameters." + paramdef.Name,
                        Name = paramdef.Name,
                        Description = string.IsNullOrEmpty(paramdef.Description) ? ("Scripting parameter " + paramdef.Name + " of type " + paramdef.Type + ". ") : paramdef.Description,
                        Minimum = minimum,
                        Maximum = maximum,
                        Value = Convert.ToInt32(paramdef.Value, System.Globalization.CultureInfo.InvariantCulture)
                    };
                    intProperty.PropertyChanged += base.Update("Value", delegate
                    {
                        paramdef.Value = Convert.ToString(intProperty.Value, System.Globalization.CultureInfo.InvariantCulture);
                    });
                    yield return intProperty;
                    break;
                }
                case "float":
                {
                    // A missing float bound defaults to the int range, so no Max gives 2147483647.
                    double minimum2 = paramdef.Min.HasValue ? Math.Max(paramdef.Min.Value, double.MinValue) : int.MinValue;
                    double maximum2 = paramdef.Max.HasValue ? Math.Min(paramdef.Max.Value, double.MaxValue) : int.MaxValue;
                    var doubleProperty = new DoublePropertyModel
                    {
                        Id = "ScriptParameters." + paramdef.Name,
                        Name = paramdef.Name,
                        Description = (string.IsNullOrEmpty(paramdef.Description) ? ("Scripting parameter " + paramdef.Name + " of type " + paramdef.Type + ". ") : paramdef.Description),
                        Minimum = minimum2,
                        Maximum = maximum2,
                        Value = Convert.ToDouble(paramdef.Value, System.Globalization.CultureInfo.InvariantCulture)
                    };
                    doubleProperty.PropertyChanged += base.Update("Value", delegate
                    {
                        paramdef.Value = Convert.ToString(doubleProperty.Value, System.Globalization.CultureInfo.InvariantCulture);
                    });
                    yield return doubleProperty;
                    break;
                }
                case "str":
                {
                    // String and file parameters keep the raw text with no conversion.
                    StringPropertyModel stringProperty = new StringPropertyModel
                    {
                        Id = "ScriptParameters." + paramdef.Name,
                        Name = paramdef.Name,
                        Description = (string.IsNullOrEmpty(paramdef.Description) ? ("Scripting parameter " + paramdef.Name + " of type " + paramdef.Type + ". ") : paramdef.Description),
                        ValueAsString = paramdef.Value
                    };
                    stringProperty.PropertyChanged += base.Update("ValueAsString", delegate
                    {
                        paramdef.Value = stringProperty.ValueAsString;
                    });
                    yield return stringProperty;
                    break;
                }
                case "file":
                {
                    FilePropertyModel fileProperty = new FilePropertyModel
                    {
                        Id = "ScriptParameters." + paramdef.Name,
                        Name = paramdef.Name,
                        Description = (string.IsNullOrEmpty(paramdef.Description) ? ("Scripting parameter " + paramdef.Name + " of type " + paramdef.Type + ". ") : paramdef.Description),
                        Filter = "All Files(*.*)|*.*",
                        IsExport = false,
                        ValueAsString = paramdef.Value
                    };
                    fileProperty.PropertyChanged += base.Update("ValueAsString", delegate
                    {
                        paramdef.Value = fileProperty.ValueAsString;
                    });
                    yield return fileProperty;
                    break;
                }
                case "bool":
                {
                    BooleanPropertyModel boolProperty = new BooleanPropertyModel
                    {
                        Id = "ScriptParameters." + paramdef.Name,
                        Name = paramdef.Name,
                        Description = (string.IsNullOrEmpty(paramdef.Description) ? ("Scripting parameter " + paramdef.Name + " of type " + paramdef.Type + ". ") : paramdef.Description),
                        Value = Convert.ToBoolean(paramdef.Value)
                    };
                    boolProperty.PropertyChanged += base.Update("Value", delegate
                    {
                        paramdef.Value = Convert.ToString(boolProperty.Value);
                    });
                    yield return boolProperty;
                    break;
                }
            }
        }
    }

    protected override void OperationChanged(string propertyName)
    {
        // After a script change the controls may no longer match the parameters, so the list is
        // rebuilt instead of refreshed.
        if (m_scriptChanged)
        {
            InitializeProperties();
            base.Operation.NotifyPropertiesChanged();
            return;
        }
        m_scriptFilePath.ValueAsString = PythonOperation.ScriptFilePath;
        if (PythonOperation.Parameters == null)
        {
            return;
        }
        foreach (ParameterDefinition parameter in PythonOperation.Parameters)
        {
            // A parameter without a control, such as one of an unknown type, gives null and
            // matches no branch below.
            PropertyModelBase model = base.Items.OfType<PropertyModelBase>().FirstOrDefault((PropertyModelBase item) => item.Id == "ScriptParameters." + parameter.Name);
            if (model is IntegerPropertyModel integerPropertyModel)
            {
                integerPropertyModel.Value = int.Parse(parameter.Value);
            }
            else if (model is DoublePropertyModel doublePropertyModel)
            {
                doublePropertyModel.Value = double.Parse(parameter.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (model is FilePropertyModel filePropertyModel)
            {
                filePropertyModel.ValueAsString = parameter.Value;
            }
            else if (model is StringPropertyModel stringPropertyModel)
            {
                stringPropertyModel.ValueAsString = parameter.Value;
            }
            else if (model is BooleanPropertyModel booleanPropertyModel)
            {
                booleanPropertyModel.Value = bool.Parse(parameter.Value);
            }
        }
    }

    private void WatchScriptForChanges()
    {
        // Watches the script's directory filtered to its file name, so edits, renames, creation
        // and deletion of that one file all reach ScriptChanged.
        m_watcher = new FileSystemWatcher();
        m_watcher.Path = Path.GetDirectoryName(PythonOperation.ScriptFilePath);
        m_watcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime);
        m_watcher.Filter = Path.GetFileName(PythonOperation.ScriptFilePath);
        m_watcher.Changed += ScriptChanged;
        m_watcher.Renamed += ScriptChanged;
        m_watcher.Deleted += ScriptChanged;
        m_watcher.Created += ScriptChanged;
        m_watcher.EnableRaisingEvents = true;
    }

    private void UnwatchScriptForChanges()
    {
        // Does nothing when no watcher exists; handlers are removed before Dispose so the instance
        // stops calling back here.
        if (m_watcher != null)
        {
            m_watcher.Changed -= ScriptChanged;
            m_watcher.Renamed -= ScriptChanged;
            m_watcher.Deleted -= ScriptChanged;
            m_watcher.Created -= ScriptChanged;
            m_watcher.Dispose();
            m_watcher = null;
        }
    }

    private void ScriptChanged(object sender, FileSystemEventArgs e)
    {
        // FileSystemWatcher raises events on a thread-pool thread, so the work is handed to
        // BrowserUI.RunAsync; one save can raise several events, each queuing its own rebuild. The
        // flag is set even after execution, so OperationChanged still sees the change.
        BrowserUI.RunAsync(delegate
        {
            m_scriptChanged = true;
            if (!base.Operation.Adapter.IsExecuted)
            {
                InitializeProperties();
                base.Operation.NotifyPropertiesChanged();
            }
        });
    }
}
