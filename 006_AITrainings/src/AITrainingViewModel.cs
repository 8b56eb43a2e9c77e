/*
 * Backs the training home screen with relay commands that run trainer actions registered with the
 * action manager and then invoke the close callback. Availability of each trainer kind is fixed at
 * construction by checking whether its action id is registered. The panel later sets
 * CanOpenAnyTrainer from the document state. Each trainer command can execute only when its kind
 * is available and that flag is true. Two deep-learning commands share one action id and differ
 * only in the option they pass.
 */
using System;

using static calnera.Browser;
using calnera.browser;
using static calnera.BrowserUI;

// using Vision.Host.Controls;
using Vision.Wpf.Controls;

using AITrainings.actions;


namespace AITrainings {
  public class AITrainingViewModel : PropertyChangedModel {
    private Action m_closeAction = null;
    bool bn;
    public required ViewerContext ViewerContext { get; init; }
    public required string SourceID { get; init; }

    /// <summary>
    /// The setter runs UpdateCommandStates even when the value does not change, so every trainer
    /// command's can-execute state is recomputed on each assignment.
    /// </summary>
    public bool CanOpenAnyTrainer {
      get { return bn; }
      set {
        SetProperty(ref bn, value);
        UpdateCommandStates();
      }
    }    

    /// <summary>
    /// These flags are get-only and set once in the constructor, so they reflect the action
    /// registry as it was when the view model was built.
    /// </summary>
    public bool CanOpenMLVoxelTrainer { get; }

    public bool CanOpenMLObjectTrainer { get; }

    public bool CanOpenDLTrainer { get; }

    public Action CloseWindow {
      get => m_closeAction;
      set => m_closeAction = value;
    }

    public IRelayCommand CloseHomeScreenCommand { get; }
    public IRelayCommand OpenAITrainingWindowCommand { get; }
    public IRelayCommand OpenMLVoxelTrainerCommand { get; }
    public IRelayCommand OpenMLObjectTrainerCommand { get; }
    public IRelayCommand OpenDLSemanticLocalTrainerCommand { get; }
    public IRelayCommand OpenDLSemanticCloudTrainerCommand { get; }
    public IRelayCommand OpenDLInstanceTrainerCommand { get; }

    /// <summary>
    /// Example: if the deep-learning action is registered but CanOpenAnyTrainer is false, all three
    /// deep-learning commands are disabled. Setting the flag to true enables them, while a
    /// machine-learning command stays disabled if its action is absent.
    /// </summary>
    private void UpdateCommandStates() {
      OpenMLVoxelTrainerCommand.SetCanExecute(CanOpenMLVoxelTrainer && CanOpenAnyTrainer);
      OpenMLObjectTrainerCommand.SetCanExecute(CanOpenMLObjectTrainer && CanOpenAnyTrainer);
      OpenDLSemanticLocalTrainerCommand.SetCanExecute(CanOpenDLTrainer && CanOpenAnyTrainer);
      OpenDLSemanticCloudTrainerCommand.SetCanExecute(CanOpenDLTrainer && CanOpenAnyTrainer);
      OpenDLInstanceTrainerCommand.SetCanExecute(CanOpenDLTrainer && CanOpenAnyTrainer);
    }

    /// <summary>
    /// The commands must exist before the availability flags are applied to them. Until
    /// CanOpenAnyTrainer is first set, each command's state depends only on whether its action is
    /// registered.
    /// </summary>
    public AITrainingViewModel() {
      CloseHomeScreenCommand = RelayCommand.Create (ExecuteCloseHomeScreenCommand);
      OpenAITrainingWindowCommand = RelayCommand.Create (ExecuteOpenAIGuidance);
      OpenMLVoxelTrainerCommand = RelayCommand.Create(ExecuteOpenMLVoxelTrainer);
      OpenMLObjectTrainerCommand = RelayCommand.Create(ExecuteOpenMLObjectTrainer);
      OpenDLSemanticLocalTrainerCommand = RelayCommand.Create(ExecuteOpenDLSemanticLocalTrainer);
      OpenDLSemanticCloudTrainerCommand = RelayCommand.Create(ExecuteOpenDLSemanticCloudTrainer);
      OpenDLInstanceTrainerCommand = RelayCommand.Create(ExecuteOpenDLInstanceTrainer);
      CanOpenMLObjectTrainer = calnera.BrowserUI.ActionManager.getAction("ml.oc.actions.ShowTrainingPanel") != null;
      CanOpenMLVoxelTrainer = calnera.BrowserUI.ActionManager.getAction("machinelearning.actions.ShowTrainigPanel") != null;
      CanOpenDLTrainer = calnera.BrowserUI.ActionManager.getAction("deeplearning.actions.OpenTrainerPanel") != null;
      OpenMLVoxelTrainerCommand.SetCanExecute(CanOpenMLVoxelTrainer);
      OpenMLObjectTrainerCommand.SetCanExecute(CanOpenMLObjectTrainer);
      OpenDLSemanticLocalTrainerCommand.SetCanExecute(CanOpenDLTrainer);
      OpenDLSemanticCloudTrainerCommand.SetCanExecute(CanOpenDLTrainer);
      OpenDLInstanceTrainerCommand.SetCanExecute(CanOpenDLTrainer);
    }


    /// <summary>
    /// If no close callback was assigned, this command does nothing.
    /// </summary>
    private void ExecuteCloseHomeScreenCommand() {
      m_closeAction?.Invoke();
    }

    private void ExecuteOpenAIGuidance() {
      OpenAITrainingsAction.ShowAITrainingWindow(ViewerContext);
    }

    /// <summary>
    /// Each trainer command runs its action with logging tagged with SourceID, passes the view
    /// model's viewer context, and then closes the home screen.
    /// </summary>
    private void ExecuteOpenMLVoxelTrainer() {
      calnera.BrowserUI.ActionManager.runActionWithLogging("machinelearning.actions.ShowTrainigPanel", ViewerContext, null, SourceID);
      m_closeAction?.Invoke();
    }

    private void ExecuteOpenMLObjectTrainer() {
      calnera.BrowserUI.ActionManager.runActionWithLogging("ml.oc.actions.ShowTrainingPanel", ViewerContext, null, SourceID);
      m_closeAction?.Invoke();
    }

    /// <summary>
    /// The semantic local and semantic cloud trainers run the same action and differ only in the
    /// DLTrainingOption passed as its argument.
    /// </summary>
    private void ExecuteOpenDLSemanticLocalTrainer() {
      calnera.BrowserUI.ActionManager.runActionWithLogging("deeplearning.actions.OpenTrainerPanel", ViewerContext, DLTrainingOption.SemanticLocal, SourceID);
      m_closeAction?.Invoke();
    }

    private void ExecuteOpenDLSemanticCloudTrainer() {
      calnera.BrowserUI.ActionManager.runActionWithLogging("deeplearning.actions.OpenTrainerPanel", ViewerContext, DLTrainingOption.SemanticCloud, SourceID);
      m_closeAction?.Invoke();
    }

    private void ExecuteOpenDLInstanceTrainer() {
      calnera.BrowserUI.ActionManager.runActionWithLogging("deeplearning.actions.OpenInstanceTrainerPanel", ViewerContext, null, SourceID);
      m_closeAction?.Invoke();
    }
  }
}
