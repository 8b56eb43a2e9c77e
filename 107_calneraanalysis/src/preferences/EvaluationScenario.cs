namespace calnera.analysis.preferences
{
    /// <summary>
    /// Defines what the Analyzer does when errors associated with profiles occur.
    /// </summary>
    public enum EvaluationScenario
    {
        /// <summary>
        /// All missing profiles produce errors and the Analyzer stopps immediately.
        /// </summary>
        Fast,
        /// <summary>
        /// Missing profiles produce a warning and the profile is computed instead.
        /// </summary>
        Medium,
        /// <summary>
        /// Missing profiles produce a warning and the profile is computed and overwritten with an accurate profile.
        /// </summary>
        Complete
    }
}
