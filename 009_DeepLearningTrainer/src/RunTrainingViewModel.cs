/*
 * Drives the run-training dialog from configuration to completion. It first shows the summary
 * page. Start_Execute then builds a TrainingSummaryData, schedules a TrainingJob with the job
 * manager and switches to a ProgressViewModel page, which writes state and header text back into
 * this model. When the job ends, the result is handled on the UI thread, and
 * CancelledOrFailedCommand runs for failures, cancellations and stops. The same file holds the
 * trainer class types, which keep HasObjects and the style rule in step with their data, and an
 * imageset record with tooltip formatting.
 */
using calnera;
using calnera.browser.jobs;
using calnera.browser.util;
using calnera.objectstore;
using calnera.objectstore.styles;
using DeepLearningTrainer.data;
// using DeepLearningTrainer.ExportOnnx;
using DeepLearningTrainer.statistics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
  internal class RunTrainingViewModel : PropertyChangedModel, IDisposable
  {
    #region Private Fields

    private readonly TrainingSettings m_settings;
    private readonly TrainingStartSummaryViewModel m_summaryViewModel;
    private object m_selectedPage;
    private string m_title = string.Empty;
    private string m_headerMessage = string.Empty;
    private bool m_canClose;
    private TrainingJob m_job;
    private ProgressViewModel m_progressViewModel;
    private RunTrainingDialogStates m_state;
    private bool m_canStartTraining;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public RunTrainingViewModel()
    {
      // Unlike the settings constructor, this one leaves State at its default value, CanClose
      // false, the header texts empty and SelectedPage null.
      m_settings = new TrainingSettings();
      m_summaryViewModel = new TrainingStartSummaryViewModel(this);

      StartCommand = new RelayCommand(Start_Execute);
      StopCommand = new RelayCommand(Stop_Execute);
      StartButtonName = "Start";
    }

    /// <summary>
    /// Command constructor.
    /// </summary>
    /// <param name="settings"></param>
    public RunTrainingViewModel(TrainingSettings settings, bool hasCheckpoint)
    {
      m_settings = settings;
      // The dialog stays closable until Start_Execute runs.
      m_state = RunTrainingDialogStates.Start;
      m_canClose = true;

      StartCommand = new RelayCommand(Start_Execute);
      StopCommand = new RelayCommand(Stop_Execute);

      m_summaryViewModel = new TrainingStartSummaryViewModel(this);

      // For example, with hasCheckpoint true the texts read "Continue Training" and "Verify your
      // configuration before you continue the training."
      MainInstruction = $"{(hasCheckpoint ? "Continue" : "Start")} Training";
      HeaderMessage = $"Verify your configuration before you {(hasCheckpoint ? "continue" : "start")} the training.";
      StartButtonName = hasCheckpoint ? "Continue Training" : "Train";
      SelectedPage = m_summaryViewModel;
    }

    #endregion Public Constructors

    #region Public Properties

    public TrainingStartSummaryViewModel Summary => m_summaryViewModel;

    public string MainInstruction
    {
      get => m_title;
      set
      {
        if (m_title != value)
        {
          m_title = value;
          OnPropertyChanged(nameof(MainInstruction));
        }
      }
    }
    public string HeaderMessage
    {
      get => m_headerMessage;
      set
      {
        if (m_headerMessage != value)
        {
          m_headerMessage = value;
          OnPropertyChanged(nameof(HeaderMessage));
        }
      }
    }
    public ICommand StartCommand { get; }
    public ICommand StopCommand { get; }
    /// <summary>
    /// This command is assigned from outside and may be null. Job_JobFinished runs it only if
    /// CanExecute(null) returns true.
    /// </summary>
    public ICommand CancelledOrFailedCommand { get; set; }
    public RunTrainingDialogStates State
    {
      get => m_state;
      set
      {
        if (m_state != value)
        {
          m_state = value;
          OnPropertyChanged(nameof(State));
        }
      }
    }
    /// <summary>
    /// The start button label is fixed at construction.
    /// </summary>
    public string StartButtonName { get; }
    public bool CanClose
    {
      get => m_canClose;
      private set
      {
        if (m_canClose != value)
        {
          m_canClose = value;
          OnPropertyChanged(nameof(CanClose));
        }
      }
    }
    public object SelectedPage
    {
      get => m_selectedPage;
      private set
      {
        if (m_selectedPage != value)
        {
          m_selectedPage = value;
          OnPropertyChanged(nameof(SelectedPage));
        }
      }
    }

    public TrainingJob TrainingJob => m_job;

    public bool CanStartTraining
    {
      get => m_canStartTraining;
      set
      {
        if (m_canStartTraining != value)
        {
          m_canStartTraining = value;
          OnPropertyChanged(nameof(CanStartTraining));
        }
      }
    }
    #endregion Public Properties

    #region Private Methods

    private void Start_Execute(object param)
    {
      // Only one job is allowed per view model. Since m_job is never cleared, any later Start does
      // nothing.
      if (m_job != null) return;

      // The field is written directly, so no CanClose notification is raised at this point.
      m_canClose = false;
      // The summary page's checkbox is copied onto the settings before they are handed to the job.
      m_settings.UseAllPlanesWithObject = m_summaryViewModel.UseAllPlanesWithObjects;
      // ContinueTraining is decided from whether the checkpoint file exists when Start runs, not
      // from the constructor's hasCheckpoint flag.
      TrainingSummaryData stats = new TrainingSummaryData
      {
        ChannelCount = m_settings.Channels.Length,
        ClassCount = m_summaryViewModel.EffectiveClassInfo.Length,
        EffectivePlaneCount = m_summaryViewModel.EffectivePlaneCount,
        EffectiveTimepointCount = m_summaryViewModel.EffectiveTimepointCount,
        UseAllPlanesWithObjects = m_summaryViewModel.UseAllPlanesWithObjects,
        TotalEpochs = m_settings.MaxNumOfEpochs,
        ContinueTraining = File.Exists(m_settings.CheckpointPath),
        BatchSize = m_settings.BatchSize
      };

      m_job = new TrainingJob(m_settings, stats);
      // The handler is attached before the job is scheduled, so it is in place before the job can
      // run.
      m_job.JobFinished += Job_JobFinished;

      Browser.JobManager.schedule(m_job);

      // The progress page listens to the job's progress and moves the dialog to Stopping or
      // Finished, and sets its titles, as the training state changes.
      m_progressViewModel = new ProgressViewModel(this, m_job.Progress);

      MainInstruction = "Prepare Training";
      HeaderMessage = "The image data will be prepared for the training.";
      SelectedPage = m_progressViewModel;
      State = RunTrainingDialogStates.Prepare;
    }

    private void Stop_Execute(object obj)
    {
      // This only asks the job manager to cancel the job. The dialog changes state later, through
      // progress updates and JobFinished.
      Browser.JobManager.cancelJob(m_job);
    }
    public void Dispose()
    {
      // Only the progress page is detached. The call is null-safe if training never started.
      m_progressViewModel?.Dispose();
    }

    private void Job_JobFinished(Job job)
    {
      // The handler may run on the job's thread, so its work is moved to the UI thread.
      BrowserUI.RunAsync(() =>
      {
        m_canClose = true;
        // A stop requested by the user also runs the command, even when the job ends with a result
        // other than Failed or Cancelled.
        if (job.Result == JobResult.Failed || job.Result == JobResult.Cancelled || State == RunTrainingDialogStates.Stopping)
        {
          if (CancelledOrFailedCommand?.CanExecute(null) ?? false)
          {
            CancelledOrFailedCommand?.Execute(null);
          }
        }
      });
    }
    #endregion Private Methods
  }

  /// <summary>
  /// Describes an object assigned to a class: an id, a z-plane range Z1 to Z2 at timepoint T, and
  /// the image it belongs to.
  /// </summary>
  public class TrainerClassItem
  {
    public TrainerClassItem(long id, string name, int z1, int z2, int t, string imageId)
    {
      Id = id;
      Name = name;
      Z1 = z1;
      Z2 = z2;
      T = t;
      ImageId = imageId;
    }

    public long Id { get; }
    public string Name { get; }
    /// <summary>
    /// Is3D is true when the range spans more than one plane. Z1 equal to Z2 means a single plane.
    /// </summary>
    public bool Is3D => Z1 != Z2;
    public int T { get; }
    public int Z1 { get; }
    public int Z2 { get; }
    /// <summary>
    /// The range is inclusive, so Z1 = 3 and Z2 = 5 give 3 planes.
    /// </summary>
    public int SizeZ => Z2 - Z1 + 1;
    public string ImageId { get; }

  }
  /// <summary>
  /// A trainer class row. HasObjects follows the assigned objects both when the collection changes
  /// in place and when it is replaced.
  /// </summary>
  public class TrainerClassViewModel : PropertyChangedModel
  {
    #region Private Fields

    private string m_name = "Training Class";
    private Color m_color;
    private StyleRule m_styleRule;
    private bool m_isActive;
    private List<TrainerClassItem> m_selectedObjects = new();
    private ObservableCollection<TrainerClassItem> m_assignedObjects;
    private bool m_isExpanded;
    private bool m_canAddObjects;
    private string m_assignedObjectsToolTip;
    private bool m_hasObjects;

    #endregion Private Fields

    #region Public Constructors

    public TrainerClassViewModel()
    {
      m_assignedObjects = new ObservableCollection<TrainerClassItem>();
      // Subscribing here lets HasObjects follow adds and removes from the start.
      m_assignedObjects.CollectionChanged += OnAssignedObjects_CollectionChanged;
    }

    #endregion Public Constructors

    #region Public Properties

    public bool IsBackgroundClass { get; set; }

    public string Name
    {
      get => m_name;
      set
      {
        if (m_name != value)
        {
          m_name = value;
          OnPropertyChanged(nameof(Name));
        }
      }
    }
    public Color Color
    {
      get => m_color;
      set
      {
        if (m_color != value)
        {
          m_color = value;
          // The style rule is rewritten before the Color notification, so listeners already see
          // the updated style.
          UpdateStyleRule();
          OnPropertyChanged(nameof(Color));
        }
      }
    }
    public StyleRule StyleRule
    {
      get => m_styleRule;
      set
      {
        if (m_styleRule != value)
        {
          m_styleRule = value;
          OnPropertyChanged(nameof(StyleRule));
        }
      }
    }
    public bool IsActive
    {
      get => m_isActive;
      set
      {
        if (m_isActive != value)
        {
          m_isActive = value;
          OnPropertyChanged(nameof(IsActive));
        }
      }
    }

    public ObservableCollection<TrainerClassItem> AssignedObjects
    {
      get => m_assignedObjects;
      set
      {
        if (m_assignedObjects != value)
        {
          // The handler is moved from the old collection to the new one, so the old collection no
          // longer affects HasObjects. A null collection is allowed and yields HasObjects false.
          if (m_assignedObjects != null)
          {
            m_assignedObjects.CollectionChanged -= OnAssignedObjects_CollectionChanged;
          }

          m_assignedObjects = value;

          if (m_assignedObjects != null)
          {
            m_assignedObjects.CollectionChanged += OnAssignedObjects_CollectionChanged;
          }

          OnPropertyChanged(nameof(AssignedObjects));
          UpdateHasObjects();
        }
      }
    }
    public string AssignedObjectsToolTip
    {
      get => m_assignedObjectsToolTip;
      set
      {
        if (m_assignedObjectsToolTip != value)
        {
          m_assignedObjectsToolTip = value;
          OnPropertyChanged(nameof(AssignedObjectsToolTip));
        }
      }
    }
    /// <summary>
    /// Only replacing the list raises a notification; adding to or removing from it in place does
    /// not.
    /// </summary>
    public List<TrainerClassItem> SelectedObjects
    {
      get => m_selectedObjects;
      set
      {
        if (m_selectedObjects != value)
        {
          m_selectedObjects = value;
          OnPropertyChanged(nameof(SelectedObjects));
        }
      }
    }
    public bool IsExpanded
    {
      get => m_isExpanded;
      set
      {
        if (m_isExpanded != value)
        {
          m_isExpanded = value;
          OnPropertyChanged(nameof(IsExpanded));
        }
      }
    }

    public bool HasObjects
    {
      get => m_hasObjects;
      private set
      {
        if (m_hasObjects != value)
        {
          m_hasObjects = value;
          OnPropertyChanged(nameof(HasObjects));
        }
      }
    }
    public bool CanAddObjects
    {
      get => m_canAddObjects;
      private set
      {
        if (m_canAddObjects != value)
        {
          m_canAddObjects = value;
          OnPropertyChanged(nameof(CanAddObjects));
        }
      }
    }
    #endregion Public Properties

    #region Internal Methods

    internal void UpdateCanAddObjects(long[] ids)
    {
      // This is true when at least one id is not already assigned. For example, ids [1, 2, 3] with
      // {1, 2} assigned give true. An empty array, or all ids already assigned, gives false.
      CanAddObjects = ids.Except(AssignedObjects.Select(obj => obj.Id)).Any();
    }

    #endregion Internal Methods

    #region Private Methods

    private void UpdateStyleRule()
    {
      // Without a style rule the color is only stored. Assigning a StyleRule later does not apply
      // it.
      if (m_styleRule is null) return;

      // The new style keeps only the ZIndex from the existing style JSON and takes the color from
      // m_color. Other fields of the old style are not carried over.
      var style = new calnera.objectstore.styles.ObjectStyle()
      {
        ZIndex = ObjectStyle.SafeFromJson(m_styleRule.Style).ZIndex,
        Color = ObjectsHelper.ConvertColor(m_color)
      };

      m_styleRule.Style = style.ToJson();
    }

    private void OnAssignedObjects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      UpdateHasObjects();
    }

    private void UpdateHasObjects()
    {
      // A null collection makes the comparison false.
      HasObjects= (m_assignedObjects?.Count > 0); 
    }
    #endregion Private Methods
  }

  /// <summary>
  /// Being a record, two items compare equal when all their properties match, including the mutable
  /// ObjectCount.
  /// </summary>
  internal record TrainerImagesetItem
  {
    #region Public Constructors

    public TrainerImagesetItem(string id, long numericId, ScopeID scopeId, string name, int channelCount)
    {
      Id = id;
      NumericId = numericId;
      ScopeID = scopeId;
      Name = name;
      SizeC = channelCount;
    }

    #endregion Public Constructors

    #region Public Properties

    public string Id { get; }
    public long NumericId { get; }
    public ScopeID ScopeID { get; }
    public string Name { get; }
    public int SizeC { get; }
    public int ObjectCount { get; set; }

    #endregion Public Properties

    #region Public Methods

    public override string ToString()
    {
      // The text reads, for example, "Scan (1 segment)" or "Scan (3 segments)"; only counts above
      // 1 take the plural.
      return $"{Name} ({ObjectCount} {(ObjectCount > 1 ? "segments" : "segment")})";
    }

    #endregion Public Methods

    #region Public Static Methods

    /// <summary>
    /// The name comes from ScopeLabelProvider and the channel count from the image bounds.
    /// ObjectCount starts at 0 and must be set afterwards.
    /// </summary>
    public static TrainerImagesetItem Create(calnera.ImageAbstraction.IImage5D image, ScopeID scopeID)
    {
      string name = calnera.browser.labelprovider.ScopeLabelProvider.GetLabel(image);
      return new TrainerImagesetItem(image.Id, image.NumericId, scopeID, name, image.Bounds.SizeC);
    }

    /// <summary>
    /// The result has one item per line with no trailing newline, and an empty array gives an empty
    /// string.
    /// </summary>
    public static string GetTooltipFromItems(TrainerImagesetItem[] items)
    {
      System.Text.StringBuilder tooltip = new();
      foreach (var item in items)
      {
        // A line break is added only before the second and later items.
        if (tooltip.Length == 0)
        {
          tooltip.Append(item.ToString());
        }
        else
        {
          tooltip.AppendLine();
          tooltip.Append(item.ToString());
        }
      }

      return tooltip.ToString();
    }
    #endregion Public Static Methods
  }
}
