/*
 * Holds build constants, a settings descriptor that supplies a settings panel for scikit
 * classifier filter operations, and an enum of machine-learning operation types.
 * CreateSettingsControl wraps a serializer with the training-panel action id and hands it, with
 * the experiment and operation, to a new MLFilterControl.
 */
using System;
using System.Windows.Forms;
// using TeltaTec.CS.Extentions;
// using ShareUI.CS;
using calnera.analysis.core;
using calnera.analysis.classifier;
using calnera.analysis.classifier.operation.scikit;
using calnera.machinelearning.core;
// using AnalysisGenericUI;
using calnera.analysis.ui;
using calnera.analysis.ui.classifier.imageML;
using calnera.analysis.ui.classifier.util;
internal static class CalneraVersionInfo {

   internal const string PRODUCT_TYPE = "RELEASE";
            internal const string PRODUCT_TYPE_ORDINAL = "1";

            internal const string PRODUCT_VERSION = "4.6.0";
            internal const string BUILD_DATE = "2026-09-30 14:59:23";
            internal const string BUILD_NUMER = "33436";
            internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
            internal const string RELEASE_DATE = "20260930";
}

namespace calnera.analysis.ui.classifier.imageML
{
  internal class MLFilterControlDescriptor : OperationSettingsDescriptor
  {
    public override System.Windows.Forms.Control CreateSettingsControl(TeltaTec.CS.Experiment experiment, calnera.analysis.core.Operation operation)
    {
      var showTrainingPanelActionId = "machinelearning.actions.ShowTrainigPanel";

      // A new wrapper is built on every call, even when the operation turns out not to be a
      // classifier filter.
      var uiSerializer = new calnera.analysis.classifier.IUIAdapter<ISerializer>(
        new calnera.analysis.classifier.MachineLearningSerializer(),
        showTrainingPanelActionId
      );

      // The as cast yields null for any other operation type, including null, so those get no
      // control and null is returned.
      var classifierFilterOperation = operation as calnera.analysis.classifier.operation.scikit.ClassifierFilterOperation;

      if (classifierFilterOperation != null)
      {
        var settingsControl = new MLFilterControl();
        settingsControl.SetOperation(experiment, classifierFilterOperation, uiSerializer);
        return settingsControl;
      }
      return null;
    }
    public override bool SupportsOperation(string descriptorId)
    {
      // Ordinal, case-sensitive comparison; any other id, including null, gives false.
      return descriptorId == "calnera.analysis.filter.Scikit";
    }
  }
}

namespace calnera.analysis.ui.classifier.util
{
  /// <summary>
  /// Explicit values keep each member's integer fixed regardless of declaration order.
  /// </summary>
  public enum MLOperationType
  {
    Voxel = 0,
    Segmenter = 1,
    Object = 2
  }
}
