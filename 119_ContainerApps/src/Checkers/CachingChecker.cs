using System;

namespace ContainerApps.Checkers
{
    /// <summary>
    /// A checker that caches another checker.
    /// </summary>
    public class CachingChecker : IChecker
    {
        private readonly IChecker checker;
        /// <summary>
        /// A null value means Check has not run yet. Once set, the value is never refreshed for the
        /// life of this instance.
        /// </summary>
        private CheckerResult cachedResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachingChecker" /> class.
        /// </summary>
        /// <param name="checker">The checker to cache.</param>
        public CachingChecker(IChecker checker)
        {
            this.checker = checker ?? throw new ArgumentNullException(
                nameof(checker));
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
        /// var cachingChecker = new CachingChecker(gpuChecker);
        /// var result = cachingChecker.Check();
        ///
        /// if (result.IsGood)
        /// {
        ///     Console.WriteLine("GPU is supported.");
        /// }
        /// </code>
        /// </example>
        public CheckerResult Check()
        {
            // The wrapped checker runs only on the first call. A bad result is cached as well, so
            // a later change on the host is not seen.
            if (this.cachedResult == null)
            {
                this.cachedResult = this.checker.Check();
            }

            return this.cachedResult;
        }
    }
}
