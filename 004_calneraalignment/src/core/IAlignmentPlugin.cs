using System.Collections.Generic;

namespace calnera.alignment.core
{
  /// <summary>
  /// The extension object of the "alignment" extension point: the algorithms and optimizers a
  /// plug-in contributes (null: none of that kind).
  /// </summary>
  public interface IAlignmentPlugin
  {
    ICollection<AlgorithmDescriptor> GetAlgorithms();

    ICollection<OptimizerDescriptor> GetOptimizers();
  }
}
