using System;
using System.Linq;

namespace ContainerApps.Checkers
{
    /// <summary>
    /// Compsite and ordered checker containing a list of compatibility
    /// checkers. Compatibility checks will stop at first encountered
    /// failed check.
    /// </summary>
    internal class CompositeChecker : IChecker
    {
        private readonly IChecker[] componentCheckers;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeChecker" /> class.
        /// </summary>
        /// <param name="componentCheckers">A collection of checkers.</param>>
        public CompositeChecker(IChecker[] componentCheckers)
        {
            this.componentCheckers = componentCheckers ?? throw new ArgumentNullException(
                nameof(componentCheckers));

            // An empty set is rejected so that a pass always means at least one check ran.
            if (this.componentCheckers.Length == 0)
            {
                throw new ArgumentException(
                    $"There must be at least one component checker.",
                    nameof(componentCheckers));
            }
        }

        /// <summary>
        /// Checks compatibility.
        /// </summary>
        /// <returns>
        /// A true result if no constraints are broken.
        /// </returns>
        ///
        /// <example>
        /// <code>
        /// var versionChecker = new VersionCompatibilityChecker(...);
        /// var buildChecker = new BuildCompatibilityChecker();
        /// var versionAndBuildChecker = new
        ///     CompositeChecker(new IChecker{} {versionChecker, buildChecker});
        /// var result = versionAndBuildChecker.Check();
        ///
        /// if (result.IsGood)
        /// {
        ///     Console.WriteLine("sdk version and build is compatible with version 2.4.0 build 21237\n");
        /// }
        /// </code>
        /// </example>
        public CheckerResult Check()
        {
            // Select is lazy, so FirstOrDefault stops at the first failing checker. The checkers
            // after it never run, so their order matters.
            var result = this.componentCheckers.Select(x => x.Check())
                .FirstOrDefault(x => !x.IsGood);

            // Any passing results are replaced by the shared Good instance; only a failure is
            // returned as produced.
            return null == result ? CheckerResult.Good : result;
        }
    }
}
