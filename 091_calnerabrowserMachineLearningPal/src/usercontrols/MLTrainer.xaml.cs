/*
 * Code-behind for the trainer user control; its only member is the constructor, which loads the
 * XAML-defined content, so any behaviour comes from the markup and what it binds to.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows;
    using System.Windows.Controls;
    using Vision.Wpf.Controls;
    using calnera.common;
    using Vision;
    using calnera.common.Vision;
    using calnera.core.MachineLearning;
    using calnera.common.Extensions;
    using calnera.core.Model.AnnotationsManager;
    using Vision.Wpf.Controls.Viewer3D.OpenGLImageView;
    using System.Windows.Interop;
    using calnera.common.TextBox;
    using calnera.core.Model.RegionsOfInterestManager;
    using calnera.core.Model.ToolManager;
    using calnera.common.Registry;
    using calnera.core.stream.ImageHandlingUtilities;
    using System.Windows.Controls.Primitives;
    using calnera.core.AnalysisCore;
    using calnera.core.AnalysisCore.AiModelSupport;
    using calnera.core.AnalysisCore.AiCommon.Clf_Result;
    using calnera.core.AnalysisCore.AiCommon.Clf_Class;
    using calnera.core.AnalysisOperations.Result;
    using calnera.common.Logging;
    using calnera.common.MemoryLargeManagement;
    using calnera.browser.MachineLearningPalette.viewmodels;



    /// <summary>
    /// Interaction logic for MLTrainer.xaml
    /// </summary>
    public partial class MLTrainer : UserControl {
        #region Control & misc

        /// <summary>
        /// InitializeComponent creates the child elements declared in the markup and wires their
        /// handlers, so it must run before any named element is used.
        /// </summary>
        public MLTrainer() {
            this.InitializeComponent();
        }

        #endregion
    }
}
