using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands;

namespace DeepLearningTrainer.commands;

/// <summary>
/// Extends the <see cref="CombinedCommand"/> to provide a common type for Deep Learning Trainer Commands.
/// </summary>
/// <param name="document">Document on which to execute the command.</param>
/// <param name="description">Description of the command.</param>
/// <param name="innerCommands">Commands encapsulated in combination.</param>
internal class CombinedDLTrainerCommand : CombinedCommand, IDLTrainerCommand
{
  /// <inheritdoc />
  public CombinedDLTrainerCommand(Document document, string description, params UndoableCommand[] innerCommands)
    : base(document, description, innerCommands) { }
}
