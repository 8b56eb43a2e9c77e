using calnera.browser.opacity;

using System;
using System.Collections.Generic;

/// <summary>
/// Constants are compiled into every assembly that references them. A change here reaches callers
/// only when they are rebuilt.
/// </summary>
internal static class CalneraVersionInfo
{
    internal const string PRODUCT_TYPE = "RELEASE";
    internal const string PRODUCT_TYPE_ORDINAL = "1";
    internal const string PRODUCT_VERSION = "4.6.0";
    internal const string BUILD_DATE = "2026-09-30 14:52:47";
    internal const string BUILD_NUMER = "33436";
    internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
    internal const string RELEASE_DATE = "20260930";

}

namespace calnera.browser.opacity
{

    /// <summary>
    /// Defines an adapter for obtaining an <see cref="OpacityCurve"/> for an
    /// <see cref="Image5D"/>.
    /// </summary>
    public interface IOpacityCurveProvider
    {
        /// <summary>
        /// Occurs when the current <see cref="OpacityCurve"/> of an image changes.
        /// </summary>
        event EventHandler<OpacityCurveChangedEventArgs> OpacityCurveChanged;

        /// <summary>
        /// Gets the opacity curve adapted object's scope.
        /// </summary>
        /// <remarks>
        /// Used to determine if the adapted instance belongs to the active/current scope.
        /// </remarks>
        StackViewModel StackViewModel { get; }

        /// <summary>
        /// Returns the values defining the opacity curve mapping type.
        /// </summary>
        /// <remarks>
        /// If the opacity control is to support the selection of the opacity
        /// curves mapping type, this property will return True.
        /// </remarks>
        bool AllowAxisMapping { get; }

        /// <summary>
        /// Gets the <see cref="OpacityCurve"/> used to render the image in the
        /// viewer.
        /// </summary>
        /// <param name="channel">The specific channel being modified.</param>
        /// <returns>An instance of the <see cref="OpacityCurve"/> used to render
        /// the image.</returns>
        OpacityCurve GetOpacityCurve(int channel);

        /// <summary>
        /// Gets the <see cref="OpacityCurve"/> used to render the image in the
        /// viewer, with the curve normalized to values between 0 and 1.
        /// </summary>
        /// <param name="channel">The specific channel being modified.</param>
        /// <returns>An instance of the <see cref="OpacityCurve"/> used to render
        /// the image, with the curve normalized to values between 0 and 1</returns>
        OpacityCurve GetNormalizedOpacityCurve(int channel);

        /// <summary>
        /// Set the <see cref="OpacityCurve"/> used to render the image in the
        /// viewer.
        /// </summary>
        /// <param name="channel">The specific channel being modified.</param>
        /// <param name="curve">The <see cref="OpacityCurve"/>.</param>
        void SetOpacityCurve(int channel, OpacityCurve curve);

        /// <summary>
        /// Convenience method to set the <see cref="OpacityCurve"/> be used to render
        /// the image in the viewer, with the curve normalized to values between 0 and 1.
        /// </summary>
        /// <param name="channel">The specific channel being modified.</param>
        /// <param name="curve">The <see cref="OpacityCurve"/>.</param>
        void SetNormalizedOpacityCurve(int channel, OpacityCurve curve);

        /// <summary>
        /// Signals that a set of modification to the opacity curve is about to be made.
        /// </summary>
        /// <remarks>
        /// Use this method to limit the number of updates in the image rendering.
        /// </remarks>
        void BeginOpacityCurveChanges();
        /// <summary>
        /// Signals the end of the begin - end modification block
        /// </summary>
        /// <seealso cref="BeginOpacityCurveChanges"/>
        void EndOpacityCurveChanges();
    }

    /// <summary>
    /// Defines an interface to manage custom opacity curve presets.
    /// </summary>
    public interface IOpacityPresetProvider
    {
        /// <summary>
        /// Occurs when the collection of custom presets changes.
        /// </summary>
        event EventHandler CustomPresetCollectionChanged;

        /// <summary>
        /// Gets the collection of default curve presets. Of these 'DefaultPreset' are not editable or deletable.
        /// </summary>
        /// <remarks>
        /// The collection might be changed over time. 
        /// </remarks>
        IEnumerable<AtfPreset> DefaultPresets { get; }

        /// <summary>
        /// Gets the collection of user defined curve presets. Of these 'CustomPreset' can be edited or deleted.
        /// </summary>
        IEnumerable<AtfPreset> CustomPresets { get; }

        /// <summary>
        /// Deletes an existing custom preset
        /// </summary>
        /// <param name="preset"></param>
        void DeleteCustomPreset(AtfPreset preset);

        /// <summary>
        /// Adds a new, custom preset.
        /// </summary>
        void AddCustomPreset(AtfPreset preset);
    }

    /// <summary>
    /// Modes for the CTF curve.
    /// It determines, how the value for the CTF function is calculated.
    /// 
    /// These modes define the mapping from a pixel or voxel
    /// to the value for the CTF function. Generally, all values
    /// are normalized to the range [0, 1].
    /// <list type="bullet">
    /// <item>
    /// <term><see cref="CTF_MODE_INTENSITY"/></term>
    /// <description>
    ///   its the pixel value
    /// </description>
    /// </item>
    /// <item>
    /// <term><see cref="CTF_MODE_AXIS_X"/></term>
    /// <description>
    ///   its the x-axis coordinate of the pixel
    /// </description>
    /// </item>
    /// <item>
    /// <term><see cref="CTF_MODE_AXIS_Y"/></term>
    /// <description>
    ///   its the y-axis coordinate of the pixel
    /// </description>
    /// </item>
    /// <item>
    /// <term><see cref="CTF_MODE_AXIS_Z"/></term>
    /// <description>
    ///   its the z-axis coordinate of the voxel
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    public enum CtfMapping
    {
        /// <summary>
        /// The panel casts MappingIndex straight to this enum, and ApplyMapping only writes indices
        /// 0 to 3, so these values must stay contiguous from zero. Renumbering a member or adding
        /// one above 3 would map the combo box to the wrong mode or have the new mode skipped.
        /// </summary>
        CTF_MODE_INTENSITY  =   0,
        /// <summary>
        /// Axis modes use a pixel coordinate instead of its value, so the intensity histogram in
        /// the panel does not describe what these curves are applied to.
        /// </summary>
        CTF_MODE_AXIS_X     =   1,
        CTF_MODE_AXIS_Y     =   2,
        /// <summary>
        /// Z applies only to voxels. ShowMappingSelection hides the whole choice unless the
        /// provider allows axis mapping.
        /// </summary>
        CTF_MODE_AXIS_Z     =   3,
    }
}
