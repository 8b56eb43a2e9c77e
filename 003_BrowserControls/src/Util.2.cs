namespace BrowserControls
{
  using System;

  public static class Util
  {
    /// <summary>
    /// Assigns to a reference that needs both assignment and disposal.
    /// </summary>
    /// <typeparam name="T">The type to be assigned and disposed.</typeparam>
    /// <param name="target">The target refernece.</param>
    /// <param name="newValue">The new value to be assigned</param>
    /// <remarks>
    /// It's safe to call this function from within the Dispose("target") function of the
    /// containing the 'target' reference - there is protection against self-assignment.
    /// </remarks>
    public static void AssignAndDispose<T>(ref T target, T newValue)
      where T: class, IDisposable
    {
      // Comparing first keeps a same-value call from disposing the object it would then keep.
      if (target == newValue)
      {
        // Already the same value -no work required.
        return;
      }

      if (target != null)
      {
        // We have a pre-existing value to dispose before assigning.
        target.Dispose();
      }

      // A null newValue just disposes the old value and clears the reference.
      target = newValue;
    }
  }
}
