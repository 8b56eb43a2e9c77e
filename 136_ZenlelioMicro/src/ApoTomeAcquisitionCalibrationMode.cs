namespace Zenlelio.Micro;

/// <summary>
/// Defines the different acquisition/calibration modes of the Apotome Img Phase channel.
/// </summary>
public enum ApoTomeAcquisitionMode
{
    /// <summary>
    /// The default channel mode
    /// </summary>
    None,
    /// <summary>
    /// "Sectioned" - arbitrary continuous calibration of the phase, the phase is set in a way that the optimal 
    /// acquisition mode of the apotome can be used.
    /// </summary>
    Sectioned,
    /// <summary>
    /// "Widefield" - arbitrary continuous calibration of the phase, but in a way that arbitrary phases that 
    /// correspond to the Sectioned mode are skipped.
    /// </summary>
    Widefield,
}

/// <summary>
/// Defines the Calibration mode.
/// </summary>
public enum ApoTomeCalibrationMode
{
    /// <summary>
    ///  - No Calibration mode is defined.
    /// </summary>
    None,

    /// <summary>
    /// - Focus Calibration mode.
    /// </summary>
    Focus,
  
    /// <summary>
    /// - Phase Calibration mode.
    /// </summary>
    Phase,
}
