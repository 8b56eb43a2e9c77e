using System.Collections.Generic;

namespace calnera.alignment.core
{
  /// <summary>
  /// The alignment algorithms and optimizers the plug-ins contribute, and the defaults the
  /// preferences name.
  /// </summary>
  public interface AlignmentRegistry
  {
    AlgorithmDescriptor get_AlgorithmDescriptor(string algorithmIdentifier);

    [System.Runtime.CompilerServices.IndexerName("OptimizerDescriptor")]
    OptimizerDescriptor this[string identifier] { get; }

    AlgorithmDescriptor DefaultAlgorithmDescriptor { get; }

    AlignmentAlgorithm DefaultAlgorithm { get; }

    OptimizerDescriptor DefaultOptimizerDescriptor { get; }

    AlignmentOptimizer DefaultOptimizer { get; }

    ICollection<AlgorithmDescriptor> AllAlgorithms { get; }

    ICollection<OptimizerDescriptor> AllOptimizers { get; }
  }
}
