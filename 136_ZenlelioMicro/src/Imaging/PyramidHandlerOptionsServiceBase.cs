using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Base class for pyramid handler options services.
/// </summary>
public abstract class PyramidHandlerOptionsServiceBase : IPyramidHandlerOptionsService
{
    /// <summary>
    /// The default value for the lower limit in pixel (longest side).
    /// </summary>
    public const int LowerLimitPixelSideDefault = 4096;
    /// <summary>
    /// The default value for the lower limit of tile count.
    /// </summary>
    public const int LowerLimitTileCountDefault = 35;
    /// <summary>
    /// The default value for IsPyramidHandlerEnabled is true.
    /// </summary>
    public const bool IsPyramidHandlerEnabledDefault = true;
    /// <summary>
    /// The option string for IsPyramidHandlerEnabled.
    /// </summary>
    public const string PyramidHandlerEnabledOptionString = "IsPyramidHandlerEnabled";

    /// <summary>
    /// The option key for PyramidHandlerLimits.
    /// </summary>
    protected const string PyramidHandlerLimits = "PyramidHandlerLimits2";

    /// <summary>
    /// Gets the lower limit in pixel (longest side).
    /// </summary>
    public int LowerLimitPixelSide { get; private set; } = LowerLimitPixelSideDefault;

    /// <summary>
    /// Gets the lower limit of tile count.
    /// </summary>
    public int LowerLimitTileCount { get; private set; } = LowerLimitTileCountDefault;

    /// <summary>
    /// Gets whether the pyramid handler is enabled.
    /// </summary>
    public bool IsPyramidHandlerEnabled { get; private set; } = IsPyramidHandlerEnabledDefault;

    private readonly ISimpleOptionsService options;
    /// <summary>
    /// Guards the three settings so a save never writes a pixel limit and tile count from different
    /// updates.
    /// </summary>
    private readonly object lockObject = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PyramidHandlerOptionsServiceBase"/> class.
    /// </summary>
    /// <param name="optionsService">The options service.</param>
    protected PyramidHandlerOptionsServiceBase(ISimpleOptionsService optionsService)
    {
        // Values are loaded in the constructor, so a new instance reflects the stored options at
        // once.
        options = optionsService ?? throw new ArgumentNullException(nameof(optionsService));
        GetAllFromOptions();
    }

    /// <summary>
    /// Sets the new limits for pyramid handler.
    /// </summary>
    /// <param name="newLowerLimitPixelSide">The new lower pixel side limit.</param>
    /// <param name="newLowerLimitTileCount">The new lower tile count limit.</param>
    public void SetNewLimits(int newLowerLimitPixelSide, int newLowerLimitTileCount)
    {
        lock (lockObject)
        {
            LowerLimitPixelSide = newLowerLimitPixelSide;
            LowerLimitTileCount = newLowerLimitTileCount;
        }
    }

    /// <summary>
    /// Sets whether the pyramid handler is enabled.
    /// </summary>
    /// <param name="isEnabled">True to enable, false to disable.</param>
    public void SetIsEnabled(bool isEnabled)
    {
        lock (lockObject)
        {
            IsPyramidHandlerEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Saves current values to options.
    /// </summary>
    public void SaveCurrentValuesToOptions()
    {
        lock (lockObject)
        {
            // Format is "pixelSide|tileCount", e.g. "4096|35"; ParsePyramidHandlerLimits reads the
            // same order.
            string limitsString = string.Join("|", LowerLimitPixelSide, LowerLimitTileCount);
            SaveCurrentValuesToOptionsCore(limitsString);
        }
    }

    /// <summary>
    /// Resets values to default.
    /// </summary>
    public void ResetToDefault()
    {
        // Each setter takes the lock separately, so a reader can briefly see new limits with the
        // old enabled state.
        SetNewLimits(LowerLimitPixelSideDefault, LowerLimitTileCountDefault);
        SetIsEnabled(IsPyramidHandlerEnabledDefault);
    }

    /// <summary>
    /// Gets all values from options.
    /// </summary>
    protected void GetAllFromOptions()
    {
        GetLimitsFromOptions();
        GetIsEnabledFromOptions();
    }

    /// <summary>
    /// Gets limits from options.
    /// </summary>
    protected void GetLimitsFromOptions()
    {
        // The defaults in stored form are the fallback when the key is absent.
        var limits = string.Join("|", LowerLimitPixelSideDefault, LowerLimitTileCountDefault);
        var dbLimits = options.GetValue(PyramidHandlerLimits, limits);

        ParsePyramidHandlerLimits(dbLimits);
    }

    /// <summary>
    /// Gets the value for IsPyramidHandlerEnabled from options.
    /// </summary>
    protected void GetIsEnabledFromOptions()
    {
        var dbOptions = options.GetValue(PyramidHandlerEnabledOptionString, IsPyramidHandlerEnabledDefault);
        SetIsEnabled(dbOptions);
    }

    /// <summary>
    /// Contains the implementation for saving the current values to persistence.
    /// </summary>
    /// <param name="limitsString">String of limits separated by pipe</param>
    protected abstract void SaveCurrentValuesToOptionsCore(string limitsString);

    private void ParsePyramidHandlerLimits(string limitsString)
    {
        // Empty or short strings leave current values untouched; extra fields after the second are
        // ignored.
        if (!string.IsNullOrWhiteSpace(limitsString))
        {
            var splitted = limitsString.Split('|');

            if (splitted.Length >= 2)
            {
                // Each field falls back to its default on its own, so "abc|50" gives 4096 and 50.
                LowerLimitPixelSide = PropertyConverter.GetInt32FromString(splitted[0], LowerLimitPixelSideDefault);
                LowerLimitTileCount = PropertyConverter.GetInt32FromString(splitted[1], LowerLimitTileCountDefault);
            }
        }
    }
}
