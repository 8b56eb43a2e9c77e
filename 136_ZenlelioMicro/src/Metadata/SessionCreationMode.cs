namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Session creation steps for tilescan and multiposition sessions.
/// </summary>
public enum SessionCreationMode
{
    /// <summary>
    /// Session creation mode was not set.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Values are explicit, so members may be reordered, but existing numbers must never change
    /// because stored data relies on them.
    /// </summary>
    Uncalibrated = 1,

    /// <summary>
    /// Use automatic scan field listing Scan Field Manipulator
    /// </summary>
    AutomaticStageCalibration = 2,

    /// <summary>
    /// Stage was movent to Zero and fixed. Tile positions are realtive to this point
    /// </summary>
    ManualStageZeroCalibration = 3,

    /// <summary>
    /// A bounding box was acquired by user defined positions with shuttle control and with completely enabled FIND.
    /// </summary>
    ShuttleAndFindCalibration = 4,

    /// <summary>
    /// A bounding box was acquired by user defined positions with shuttle control and with manipulator disabled FIND.
    /// </summary>
    ShuttleAndFindCalibrationWithoutCws = 5,

    /// <summary>
    /// Tile positions from file or manually edited.
    /// </summary>
    Manual = 6,
}
