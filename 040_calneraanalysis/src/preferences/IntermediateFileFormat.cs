namespace calnera.analysis.preferences;

/// <summary>
/// Lists the formats for intermediate files, and SIS is the preference default.
/// </summary>
public enum IntermediateFileFormat
{
    SIS,
    CZI,
}
