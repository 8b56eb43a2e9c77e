namespace calnera.ipl;

/// <summary>Called by long running operations to indicate the advancement of the execution and to verify whether
/// execution should be cancelled.</summary>
/// <param name="progress">The progress of the algorithm execution. Must be between 0 (0%) and 1 (100%).</param>
/// <returns>A boolean value indicating whether to continue execution of the long running operation. Throwing
/// an exception emits undefined behaviour.</returns>
public delegate bool ProgressHandler(double progress, IntPtr userData);
