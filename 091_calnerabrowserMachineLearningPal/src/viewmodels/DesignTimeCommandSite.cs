/*
 * Implements ICommandSite with getter-only properties that are never assigned, so every command is
 * null. Items built on this site can be created and displayed, but any code that executes a
 * command through it, such as ObjectItemViewModel's IsSelected setter, would throw a
 * NullReferenceException.
 */
using System.Windows.Input;
using calnera.browser.MachineLearningPalette.viewmodels;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    internal class DesignTimeCommandSite : ICommandSite
    {
        public ICommand RemoveObjectCommand { get; }
        public ICommand FocusObjectCommand { get; }
        public ICommand SelectObjectCommand { get; }
        public ICommand DeselectObjectCommand { get; }

        public ICommand RenameClassCommand { get; }
        public ICommand RemoveClassObjectsCommand { get; }
        public ICommand RemoveClassCommand { get; }
        public ICommand AddClassCommand { get; }

        public ICommand EditFeatureSetCommand { get; }
        public ICommand RenameTrainingCommand { get; }
        public ICommand OpenInPipelineCommand { get; }

        public ICommand TrainCommand { get; }
    }
}
