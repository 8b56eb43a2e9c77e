using ContainerApps.Checkers;

namespace ContainerApps.Factories.Utils;

/// <summary>A <see cref = "IChecker" /> factory</summary>
internal static class CheckerFactory
{
    /// <summary>Creates a composite checker</summary>
    /// <param name="components">The checker components</param>
    /// <returns></returns>
    public static IChecker Create(params IChecker[] components)
    {
        // All given checkers are wrapped into a single composite.
        return new CompositeChecker(components);
    }
}
