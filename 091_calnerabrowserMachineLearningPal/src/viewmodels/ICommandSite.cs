/*
 * Declares the commands a view model exposes for acting on objects, classes, feature sets and
 * trainings, so views can reach them through the interface.
 */
using calnera.objectstore;
// using calnera.objectstore.Features; // a namespace this code base lacks; nothing of it is used

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    public interface ICommandSite
    {
        /// <summary>
        /// Every member is a get-only ICommand; parameters and CanExecute behaviour are left to
        /// each implementation.
        /// </summary>
        System.Windows.Input.ICommand RemoveObjectCommand { get; }
        System.Windows.Input.ICommand FocusObjectCommand { get; }
        System.Windows.Input.ICommand SelectObjectCommand { get; }
        System.Windows.Input.ICommand DeselectObjectCommand { get; }
        System.Windows.Input.ICommand RenameClassCommand { get; }
        System.Windows.Input.ICommand RemoveClassObjectsCommand { get; }
        System.Windows.Input.ICommand RemoveClassCommand { get; }
        System.Windows.Input.ICommand AddClassCommand { get; }
        System.Windows.Input.ICommand EditFeatureSetCommand { get; }
        System.Windows.Input.ICommand RenameTrainingCommand { get; }
        System.Windows.Input.ICommand OpenInPipelineCommand { get; }

        System.Windows.Input.ICommand TrainCommand { get; }
    }
}
