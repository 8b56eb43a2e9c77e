/*
 * Keeps per-object display style as one flat JSON object keyed by the short names in
 * ObjectStyleKeys. Most typed ObjectStyle properties read their key and pass the matching
 * ObjectStyleDefaults value as the default, and write the key back on set. ObjectStyleDefaults
 * forwards each static property to one replaceable ObjectStyleDefaultValues instance that
 * GetDefaults builds. Because that default is fetched on every read, changing it alters what every
 * style lacking the key reports. Styles come from JSON through SafeFromJson, are copied deeply by
 * the copy constructor, and are combined by the two MergeWith overloads, which only add keys that
 * are missing. No setter raises Changed, so code that edits defaults calls RaiseChanged itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.objectstore.styles
{
    /// <summary> Object to hold styles applied on objects. Can be converted to a JSON string for storage
    /// within an .osdb-file. </summary>
    public class ObjectStyle : JObjectBasedData
    {
        /// <summary>
        /// Starts empty, so each getter that names a default reports that default until its setter
        /// writes the key.
        /// </summary>
        public ObjectStyle() : base(new JObject())
        { }

        /// <summary>
        /// Wraps a deep copy of the other style's JObject, so edits through either instance are
        /// not visible in the other. A null style yields an empty style.
        /// </summary>
        public ObjectStyle(ObjectStyle style) : base((JObject)style?.Data.DeepClone())
        { }

        /// <summary>
        /// Wraps the given object without copying it; SafeFromJson passes a JObject it has just
        /// parsed, so nothing else shares it.
        /// </summary>
        private ObjectStyle(JObject style) : base(style)
        { }

        /// <summary> Create an instance from a JSON string in a fail-safe way. If the string is not valid JSON,
        /// an empty instance is returned instead. This method never throws. </summary>
        public static ObjectStyle SafeFromJson(string json)
        {
            // Null or empty text skips parsing entirely; whitespace-only text still reaches Parse
            // and ends in the catch below.
            if (string.IsNullOrEmpty(json))
            {
                return new ObjectStyle();
            }
            try
            {
                // JObject.Parse requires an object at the top level, so an array such as "[1,2]",
                // a bare number or malformed text throws and yields an empty style.
                return new ObjectStyle(JObject.Parse(json));
            }
            catch /* should be JsonException, but could be possibly other exceptions*/
            {
                // Catching every exception keeps the never-throws promise, but a caller cannot
                // tell bad JSON from empty input because both return an empty style.
                return new ObjectStyle();
            }
        }

        /// <see cref="ObjectStyleKeys.Color"/>
        public StyleColor Color
        {
            // Uses GetColorValue instead of GetValue, so a stored token that cannot become a
            // StyleColor gives the default rather than an exception.
            get => GetColorValue(ObjectStyleKeys.Color, ObjectStyleDefaults.Color);
            // The explicit StyleColor-to-JToken operator stores a Simple color as its ARGB integer
            // and any other kind as its name, which are the two shapes the reading operator
            // accepts.
            set => Data[ObjectStyleKeys.Color] = (JToken)value;
        }

        public int? ObjectType
        {
            // Like ZIndex, this read passes no ObjectStyleDefaults value; the key is also absent
            // from ObjectStyleKeys.AllKeys.
            get => GetValue<int?>(ObjectStyleKeys.ObjectType);
            set => SetJTokenValue(ObjectStyleKeys.ObjectType, value);
        }

        /// <see cref="ObjectStyleKeys.DynamicColor"/>
        public DynamicColoringOptions DynamicColoring
        {
            // The default comes from ObjectStyleDefaults.ColorMode, which GetDefaults never
            // assigns, so it is the type's default value unless a caller sets it.
            get => GetValue<DynamicColoringOptions>(ObjectStyleKeys.DynamicColor, ObjectStyleDefaults.ColorMode);
            // Writing this key does not remove a stored Color key; only MergeWith weighs the two
            // against each other.
            set => SetJTokenValue(ObjectStyleKeys.DynamicColor, value);
        }

        /// <see cref="ObjectStyleKeys.BoundingBoxMode"/>
        public ObjectBoundingBoxMode BoundingBoxMode
        {
            // With the built-in defaults an unset key reports ObjectBoundingBoxMode.None.
            get => GetValue<ObjectBoundingBoxMode>(ObjectStyleKeys.BoundingBoxMode, ObjectStyleDefaults.BoundingBoxMode);
            set => SetJTokenValue(ObjectStyleKeys.BoundingBoxMode, value);
        }

        /// <see cref="ObjectStyleKeys.CentroidScaling2D"/>
        public float CentroidScaling2D
        {
            // The float setters cast to JToken explicitly, choosing Newtonsoft's float conversion;
            // with the built-in defaults an unset scaling reads 1.
            get => GetValue<float>(ObjectStyleKeys.CentroidScaling2D, ObjectStyleDefaults.CentroidScaling2D);
            set => Data[ObjectStyleKeys.CentroidScaling2D] = (JToken)value;
        }

        /// <see cref="ObjectStyleKeys.Opacity2D"/>
        public float Opacity2D
        {
            // An unset key reads 0.5 with the built-in defaults, while Opacity3D reads 1.0, so 2D
            // and 3D views of an unstyled object differ.
            get => GetValue<float>(ObjectStyleKeys.Opacity2D, ObjectStyleDefaults.Opacity2D);
            set => Data[ObjectStyleKeys.Opacity2D] = (JToken)value;
        }

        /// <see cref="ObjectStyleKeys.Visualization2D"/>
        public ObjectVisualization Visualization2D
        {
            // Enum-typed values go through SetJTokenValue, while floats, ints and bools are
            // written straight into Data.
            get => GetValue<ObjectVisualization>(ObjectStyleKeys.Visualization2D, ObjectStyleDefaults.Visualization2D);
            set => SetJTokenValue(ObjectStyleKeys.Visualization2D, value);
        }

        /// <see cref="ObjectStyleKeys.CentroidScaling3D"/>
        public float CentroidScaling3D
        {
            get => GetValue<float>(ObjectStyleKeys.CentroidScaling3D, ObjectStyleDefaults.CentroidScaling3D);
            set => Data[ObjectStyleKeys.CentroidScaling3D] = (JToken)value;
        }

        /// <see cref="ObjectStyleKeys.Opacity3D"/>
        public float Opacity3D
        {
            get => GetValue<float>(ObjectStyleKeys.Opacity3D, ObjectStyleDefaults.Opacity3D);
            set => Data[ObjectStyleKeys.Opacity3D] = (JToken)value;
        }

        /// <see cref="ObjectStyleKeys.TransparencyMode3D"/>
        public TransparencyMode TransparencyMode3D
        {
            // An unset key reads TransparencyMode.Simple with the built-in defaults.
            get => GetValue<TransparencyMode>(ObjectStyleKeys.TransparencyMode3D, ObjectStyleDefaults.TransparencyMode3D);
            set => SetJTokenValue(ObjectStyleKeys.TransparencyMode3D, value);
        }

        /// <see cref="ObjectStyleKeys.Visualization3D"/>
        public ObjectVisualization Visualization3D
        {
            get => GetValue<ObjectVisualization>(ObjectStyleKeys.Visualization3D, ObjectStyleDefaults.Visualization3D);
            set => SetJTokenValue(ObjectStyleKeys.Visualization3D, value);
        }

        /// <see cref="ObjectStyleKeys.TrackWidth"/>
        public TrackWidth TrackWidth
        {
            // An unset key reads TrackWidth.Normal with the built-in defaults.
            get => GetValue<TrackWidth>(ObjectStyleKeys.TrackWidth, ObjectStyleDefaults.TrackWidth);
            set => SetJTokenValue(ObjectStyleKeys.TrackWidth, value);
        }

        /// <see cref="ObjectStyleKeys.ShowTrackGeometry"/>
        public bool ShowTrackGeometry
        {
            get => GetValue<bool>(ObjectStyleKeys.ShowTrackGeometry, ObjectStyleDefaults.ShowTrackGeometry);
            // Relies on Newtonsoft's implicit bool-to-JToken conversion; the bool setters below do
            // the same without an explicit cast.
            set => Data[ObjectStyleKeys.ShowTrackGeometry] = value;
        }

        /// <see cref="ObjectStyleKeys.ShowTrackSpots"/>
        public bool ShowTrackSpots
        {
            get => GetValue<bool>(ObjectStyleKeys.ShowTrackSpots, ObjectStyleDefaults.ShowTrackSpots);
            set => Data[ObjectStyleKeys.ShowTrackSpots] = value;
        }

        /// <see cref="ObjectStyleKeys.ShowTrackVector"/>
        public bool ShowTrackVector
        {
            // With the built-in defaults track geometry and spots read true, while the vector and
            // DimFuture read false.
            get => GetValue<bool>(ObjectStyleKeys.ShowTrackVector, ObjectStyleDefaults.ShowTrackVector);
            set => Data[ObjectStyleKeys.ShowTrackVector] = value;
        }

        /// <see cref="ObjectStyleKeys.DimFuture"/>
        public bool DimFuture
        {
            get => GetValue<bool>(ObjectStyleKeys.DimFuture, ObjectStyleDefaults.DimFuture);
            set => Data[ObjectStyleKeys.DimFuture] = value;
        }

        /// <see cref="ObjectStyleKeys.ShowDragonTail"/>
        public bool ShowDragonTail
        {
            // An unset key reads true with the built-in defaults, so the tail shows unless a style
            // turns it off.
            get => GetValue<bool>(ObjectStyleKeys.ShowDragonTail, ObjectStyleDefaults.ShowDragonTail);
            set => Data[ObjectStyleKeys.ShowDragonTail] = value;
        }

        /// <see cref="ObjectStyleKeys.DragonTailLength"/>
        public int DragonTailLength
        {
            // An unset key reads 80 with the built-in defaults, and LookAheadLength reads 10.
            get => GetValue<int>(ObjectStyleKeys.DragonTailLength, ObjectStyleDefaults.DragonTailLength);
            set => Data[ObjectStyleKeys.DragonTailLength] = (JToken)value;
        }

        /// <see cref="ObjectStyleKeys.LookAheadLength"/>
        public int LookAheadLength
        {
            get => GetValue<int>(ObjectStyleKeys.LookAheadLength, ObjectStyleDefaults.LookAheadLength);
            set => Data[ObjectStyleKeys.LookAheadLength] = (JToken)value;
        }
        /// <see cref="ObjectStyleKeys.ShowTraceFadeOut"/>
        public bool ShowTraceFadeOut
        {
            // Unset, this reads false and TraceFadeOut reads 0, so fade-out is off for a new
            // style.
            get => GetValue<bool>(ObjectStyleKeys.ShowTraceFadeOut, ObjectStyleDefaults.ShowTraceFadeOut);
            set => Data[ObjectStyleKeys.ShowTraceFadeOut] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceFadeOut"/>
        public float TraceFadeOut
        {
            get => GetValue<float>(ObjectStyleKeys.TraceFadeOut, ObjectStyleDefaults.TraceFadeOut);
            set => Data[ObjectStyleKeys.TraceFadeOut] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceMinimumFadeOutAlpha"/>
        public float TraceMinimumFadeOutAlpha
        {
            // Unset, this reads 0.3; unlike the other trace keys, its key is not listed in
            // ObjectStyleKeys.AllKeys.
            get => GetValue<float>(ObjectStyleKeys.TraceMinimumFadeOutAlpha, ObjectStyleDefaults.TraceMinimumFadeOutAlpha);
            set => Data[ObjectStyleKeys.TraceMinimumFadeOutAlpha] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowSupportingPoints"/>
        public bool TraceShowSupportingPoints
        {
            // Unset, supporting points and spine connection supporting points read false, while
            // terminal, branching and starting points, the cell body and spines read true.
            get => GetValue<bool>(ObjectStyleKeys.TraceShowSupportingPoints, ObjectStyleDefaults.TraceShowSupportingPoints);
            set => Data[ObjectStyleKeys.TraceShowSupportingPoints] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowSpineConnectionSupportingPoints"/>
        public bool TraceShowSpineConnectionSupportingPoints
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowSpineConnectionSupportingPoints, ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints);
            set => Data[ObjectStyleKeys.TraceShowSpineConnectionSupportingPoints] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowTerminalPoints"/>
        public bool TraceShowTerminalPoints
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowTerminalPoints, ObjectStyleDefaults.TraceShowTerminalPoints);
            set => Data[ObjectStyleKeys.TraceShowTerminalPoints] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowBranchingPoints"/>
        public bool TraceShowBranchingPoints
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowBranchingPoints, ObjectStyleDefaults.TraceShowBranchingPoints);
            set => Data[ObjectStyleKeys.TraceShowBranchingPoints] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowStartingPoints"/>
        public bool TraceShowStartingPoints
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowStartingPoints, ObjectStyleDefaults.TraceShowStartingPoints);
            set => Data[ObjectStyleKeys.TraceShowStartingPoints] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowCellBody"/>
        public bool TraceShowCellBody
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowCellBody, ObjectStyleDefaults.TraceShowCellBody);
            set => Data[ObjectStyleKeys.TraceShowCellBody] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceShowSpines"/>
        public bool TraceShowSpines
        {
            get => GetValue<bool>(ObjectStyleKeys.TraceShowSpines, ObjectStyleDefaults.TraceShowSpines);
            set => Data[ObjectStyleKeys.TraceShowSpines] = value;
        }

        /// <see cref="ObjectStyleKeys.TraceLineWidth"/>
        public TraceLineWidth TraceLineWidth
        {
            // Falls back through ObjectStyleDefaults to TraceLineWidthDefault, which is
            // TraceLineWidth.Normal.
            get => GetValue<TraceLineWidth>(ObjectStyleKeys.TraceLineWidth, ObjectStyleDefaults.TraceLineWidth);
            set => SetJTokenValue(ObjectStyleKeys.TraceLineWidth, value);
        }

        public int ZIndex
        {
            // No default is passed, and the key is not in ObjectStyleKeys.AllKeys.
            get => GetValue<int>(ObjectStyleKeys.ZIndex);
            set => Data[ObjectStyleKeys.ZIndex] = (JToken)value;
        }

        /// <summary> Merge another style into this one. Builtin styles have priority over user defined styles. Thus,
        /// builtin styles are not overwritten but added. </summary>
        public void MergeWith(ObjectStyle other)
        {
            // Walks the other style's properties in their stored order and adds only the keys
            // missing here, so a value already present is never replaced.
            foreach (var p in other.Data.Properties())
            {
                // Color and DynamicColor exclude each other. If the other style holds both and
                // this one holds neither, the first one in the other's order is added and the
                // second is skipped. For example, with "dc" before "c", only "dc" is copied,
                // because "dc" is now in Data when "c" comes up.
                if (p.Name == ObjectStyleKeys.Color && Data.ContainsKey(ObjectStyleKeys.DynamicColor))
                {
                    continue; // do not merge normal color if dynamic color is present
                }
                if (p.Name == ObjectStyleKeys.DynamicColor && Data.ContainsKey(ObjectStyleKeys.Color))
                {
                    continue; // do not merge dynamic color if normal color is present
                }
                // This check also covers keys added earlier in this same loop.
                if (!Data.ContainsKey(p.Name))
                {
                    Data[p.Name] = p.Value;
                }
            }
        }

        /// <summary> Merges only the given list of keys from the source into <c>this</c> style. </summary>
        /// <param name="source"> The styles to copy from. </param>
        /// <param name="keys"> The keys to copy. </param>
        /// <returns> <c>true</c> if all props could be merged, <c>false</c> if one or more are missing. </returns>
        public bool MergeWith(ObjectStyle source, IEnumerable<string> keys)
        {
            // Starts true and turns false on the first key the source lacks, but the loop keeps
            // going, so the remaining keys are still merged. For example, keys ["c","z"] with a
            // source holding only "c" copies "c" if it is missing here and returns false.
            var hadAll = true;
            var sourceData = source.Data;
            foreach (var k in keys)
            {
                if (sourceData.TryGetValue(k, out var val))
                {
                    // A key found in both styles keeps this style's value and still counts as
                    // found, so true can come back with nothing copied. This overload has no
                    // Color/DynamicColor exclusion; both are copied if listed.
                    if (!Data.ContainsKey(k))
                    {
                        Data[k] = val;
                    }
                }
                else
                {
                    hadAll = false;
                }
            }
            return hadAll;
        }

        /// <summary>
        /// Turns absent keys and failed conversions into defaultValue, so reading a color never
        /// throws on malformed stored data.
        /// </summary>
        private StyleColor GetColorValue(string key, StyleColor defaultValue)
        {
            if (Data.TryGetValue(key, out var value))
            {
                try
                {
                    // StyleColor's reading operator can throw, for example on an integer token
                    // outside int range, and the catch absorbs that. A string that names no
                    // StyleColorKind does not throw; it comes back as StyleColor.Invalid, not as
                    // the default.
                    return (StyleColor)value;
                }
                catch
                { /* Error parsing value */ }
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// Provides default values for object styles.
    /// </summary>
    public static class ObjectStyleDefaults
    {
        /// <summary>
        /// GetDefaults parses this with Guid.Parse while the static initializer of m_values runs,
        /// so text that is not a valid GUID would make the first use of ObjectStyleDefaults throw.
        /// </summary>
        public const string ColorByBranchDepthGradientDefault = "{6C0E7CAC-78E4-495B-9387-EBA6632777D4}";
        /// <summary>
        /// Signed ARGB integers passed to Color.FromArgb in GetDefaults; each one seeds one of the
        /// trace color properties of ObjectStyleDefaultValues.
        /// </summary>
        public const int SomaColorDefault = -11629313;
        public const int BranchingNodeColorDefault = -45313;
        public const int EndNodeColorDefault = -8388786;
        public const int StartNodeColorDefault = -11599873;
        public const int EdgeNodeColorDefault = -32946;
        public const int SecondaryEdgeNodeColorDefault = -178;
        public const int SpineColorDefault = -588796;
        /// <summary>
        /// A const of enum type, usable in GetDefaults' object initializer because it is a
        /// compile-time constant.
        /// </summary>
        public const TraceLineWidth TraceLineWidthDefault = calnera.objectstore.styles.TraceLineWidth.Normal;
        public const bool TraceShowCellBodyDefault = true;
        public const bool TraceShowSpinesDefault = true;
        public const bool TraceShowStartingPointsDefault = true;
        public const bool TraceShowBranchingPointsDefault = true;
        public const bool TraceShowTerminalPointsDefault = true;
        public const bool TraceShowSpineConnectionSupportingPointsDefault = false;
        public const bool ShowTraceFadeOutDefault = false;
        public const float TraceFadeOutDefault = 0f;
        public const int TraceNodeRadiusDefault = 5;
        public const float TraceSpineCentroidScalingDefault = 0.5f;
        public const int TraceSupportingPointRadiusDefault = 3;

        #region Backing Fields
        /// <summary>
        /// Created once when the class initializes; every static property below reads and writes
        /// this single instance, so setting Opacity2D changes the fallback for every ObjectStyle
        /// that lacks that key.
        /// </summary>
        private static ObjectStyleDefaultValues m_values = ObjectStyleDefaultValues.GetDefaults();
        #endregion

        #region Configuration
        /// <summary>
        /// Gets or sets the default style values. Replace this object to endorse your own defaults.
        /// </summary>
        public static ObjectStyleDefaultValues Values
        {
            get => m_values;
            // Replacing the instance swaps all defaults at once; no event fires here, so callers
            // follow this with RaiseChanged.
            set => m_values = value;
        }
        #endregion

        #region Static Properties - Common

        public static StyleColor Color
        {
            get => m_values.Color;
            // Mutates the shared instance in place, so any reference taken earlier from Values
            // sees the change as well.
            set => m_values.Color = value;
        }

        /// <summary>
        /// Named ColorMode here but serves as the default for ObjectStyle.DynamicColoring, whose
        /// key is DynamicColor.
        /// </summary>
        public static DynamicColoringOptions ColorMode
        {
            get => m_values.ColorMode;
            set => m_values.ColorMode = value;
        }

        public static ObjectBoundingBoxMode BoundingBoxMode
        {
            get => m_values.BoundingBoxMode;
            set => m_values.BoundingBoxMode = value;
        }

        #endregion

        #region Static Properties - Visualization2D

        public static float CentroidScaling2D
        {
            get => m_values.CentroidScaling2D;
            set => m_values.CentroidScaling2D = value;
        }

        public static float Opacity2D
        {
            get => m_values.Opacity2D;
            set => m_values.Opacity2D = value;
        }

        public static ObjectVisualization Visualization2D
        {
            get => m_values.Visualization2D;
            set => m_values.Visualization2D = value;
        }

        #endregion

        #region Static Properties - Visualization3D

        public static float CentroidScaling3D
        {
            get => m_values.CentroidScaling3D;
            set => m_values.CentroidScaling3D = value;
        }

        public static float Opacity3D
        {
            get => m_values.Opacity3D;
            set => m_values.Opacity3D = value;
        }

        public static TransparencyMode TransparencyMode3D
        {
            get => m_values.TransparencyMode3D;
            set => m_values.TransparencyMode3D = value;
        }

        public static ObjectVisualization Visualization3D
        {
            get => m_values.Visualization3D;
            set => m_values.Visualization3D = value;
        }

        #endregion

        #region Static Properties - TrackStyle

        public static TrackWidth TrackWidth
        {
            get => m_values.TrackWidth;
            set => m_values.TrackWidth = value;
        }

        public static bool ShowTrackGeometry
        {
            get => m_values.ShowTrackGeometry;
            set => m_values.ShowTrackGeometry = value;
        }

        public static bool ShowTrackSpots
        {
            get => m_values.ShowTrackSpots;
            set => m_values.ShowTrackSpots = value;
        }

        public static bool ShowTrackVector
        {
            get => m_values.ShowTrackVector;
            set => m_values.ShowTrackVector = value;
        }

        public static bool DimFuture
        {
            get => m_values.DimFuture;
            set => m_values.DimFuture = value;
        }

        public static bool ShowDragonTail
        {
            get => m_values.ShowDragonTail;
            set => m_values.ShowDragonTail = value;
        }

        public static int DragonTailLength
        {
            get => m_values.DragonTailLength;
            set => m_values.DragonTailLength = value;
        }

        public static int LookAheadLength
        {
            get => m_values.LookAheadLength;
            set => m_values.LookAheadLength = value;
        }
        #endregion

        #region Static Properties - TraceStyle

        public static bool ShowTraceFadeOut
        {
            get => m_values.ShowTraceFadeOut;
            set => m_values.ShowTraceFadeOut = value;
        }

        public static float TraceFadeOut
        {
            get => m_values.TraceFadeOut;
            set => m_values.TraceFadeOut = value;
        }

        public static float TraceMinimumFadeOutAlpha
        {
            get => m_values.TraceMinimumFadeOutAlpha;
            set => m_values.TraceMinimumFadeOutAlpha = value;
        }

        public static bool TraceShowSupportingPoints
        {
            get => m_values.TraceShowSupportingPoints;
            set => m_values.TraceShowSupportingPoints = value;
        }

        public static bool TraceShowSpineConnectionSupportingPoints
        {
            get => m_values.TraceShowSpineConnectionSupportingPoints;
            set => m_values.TraceShowSpineConnectionSupportingPoints = value;
        }

        public static bool TraceShowTerminalPoints
        {
            get => m_values.TraceShowTerminalPoints;
            set => m_values.TraceShowTerminalPoints = value;
        }

        public static bool TraceShowBranchingPoints
        {
            get => m_values.TraceShowBranchingPoints;
            set => m_values.TraceShowBranchingPoints = value;
        }

        public static bool TraceShowStartingPoints
        {
            get => m_values.TraceShowStartingPoints;
            set => m_values.TraceShowStartingPoints = value;
        }

        public static bool TraceShowCellBody
        {
            get => m_values.TraceShowCellBody;
            set => m_values.TraceShowCellBody = value;
        }

        public static bool TraceShowSpines
        {
            get => m_values.TraceShowSpines;
            set => m_values.TraceShowSpines = value;
        }

        /// <summary>
        /// This radius, TraceSpineCentroidScaling and TraceSupportingPointDefaultRadius have no
        /// ObjectStyle property or key; they exist only among the defaults.
        /// </summary>
        public static int TraceNodeDefaultRadius
        {
            get => m_values.TraceNodeDefaultRadius;
            set => m_values.TraceNodeDefaultRadius = value;
        }

        public static float TraceSpineCentroidScaling
        {
            get => m_values.TraceSpineCentroidScaling;
            set => m_values.TraceSpineCentroidScaling = value;
        }

        public static int TraceSupportingPointDefaultRadius
        {
            get => m_values.TraceSupportingPointDefaultRadius;
            set => m_values.TraceSupportingPointDefaultRadius = value;
        }

        public static TraceLineWidth TraceLineWidth
        {
            get => m_values.TraceLineWidth;
            set => m_values.TraceLineWidth = value;
        }

        /// <summary>
        /// The trace colors below are plain System.Drawing colors held only in the defaults, unlike
        /// Color, which is a StyleColor stored in style JSON.
        /// </summary>
        public static System.Drawing.Color SomaColor
        {
            get => m_values.SomaColor;
            set => m_values.SomaColor = value;
        }

        public static System.Drawing.Color BranchingNodeColor
        {
            get => m_values.BranchingNodeColor;
            set => m_values.BranchingNodeColor = value;
        }

        public static System.Drawing.Color EndNodeColor
        {
            get => m_values.EndNodeColor;
            set => m_values.EndNodeColor = value;
        }

        public static System.Drawing.Color StartNodeColor
        {
            get => m_values.StartNodeColor;
            set => m_values.StartNodeColor = value;
        }

        public static System.Drawing.Color EdgeColor
        {
            get => m_values.EdgeColor;
            set => m_values.EdgeColor = value;
        }

        public static System.Drawing.Color SecondaryEdgeColor
        {
            get => m_values.SecondaryEdgeColor;
            set => m_values.SecondaryEdgeColor = value;
        }

        public static System.Drawing.Color SpineColor
        {
            get => m_values.SpineColor;
            set => m_values.SpineColor = value;
        }

        public static Guid ColorByBranchDepthGradient
        {
            get => m_values.ColorByBranchDepthGradient;
            set => m_values.ColorByBranchDepthGradient = value;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the default values are changed.
        /// </summary>
        public static event EventHandler Changed;

        /// <summary>
        /// Raises the Changed event.
        /// </summary>
        public static void RaiseChanged()
        {
            // The event is static, so the sender is null; handlers stay referenced by the class
            // until they are removed.
            Changed?.Invoke(null, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// Holds all default values for object style options. Used to configure reasonable defaults throughout the application.
    /// </summary>
    public class ObjectStyleDefaultValues
    {
        /// <summary>
        /// Returns the built-in default values.
        /// </summary>
        public static ObjectStyleDefaultValues GetDefaults()
        {
            // Builds a fresh instance on every call, so changes to the one held by
            // ObjectStyleDefaults never reach later GetDefaults results. ColorMode is not assigned
            // and keeps its type's default. Color is SteelBlue's ARGB wrapped as a Simple
            // StyleColor.
            return new ObjectStyleDefaultValues
            {
                // Common
                Color = new StyleColor(System.Drawing.Color.SteelBlue.ToArgb()),
                BoundingBoxMode = ObjectBoundingBoxMode.None,
                // Visualization2D
                CentroidScaling2D = 1f,
                Opacity2D = 0.5f,
                Visualization2D = ObjectVisualization.Surface,
                // Visualization3D
                CentroidScaling3D = 1.0f,
                Opacity3D = 1.0f,
                TransparencyMode3D = TransparencyMode.Simple,
                Visualization3D = ObjectVisualization.Surface,
                // TrackStyle
                TrackWidth = TrackWidth.Normal,
                ShowTrackGeometry = true,
                ShowTrackSpots = true,
                ShowTrackVector = false,
                DimFuture = false,
                ShowDragonTail = true,
                DragonTailLength = 80,
                LookAheadLength = 10,
                //TraceStyle
                TraceShowSupportingPoints = false,
                TraceShowSpineConnectionSupportingPoints = false,
                TraceShowTerminalPoints = true,
                TraceShowBranchingPoints = true,
                TraceShowStartingPoints = true,
                TraceShowCellBody = true,
                TraceShowSpines = true,
                ShowTraceFadeOut = false,
                TraceFadeOut = 0,
                TraceMinimumFadeOutAlpha = 0.3f,
                TraceNodeDefaultRadius = ObjectStyleDefaults.TraceNodeRadiusDefault,
                TraceSpineCentroidScaling = ObjectStyleDefaults.TraceSpineCentroidScalingDefault,
                TraceSupportingPointDefaultRadius = ObjectStyleDefaults.TraceSupportingPointRadiusDefault,
                TraceLineWidth = ObjectStyleDefaults.TraceLineWidthDefault,
                SomaColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.SomaColorDefault),
                BranchingNodeColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.BranchingNodeColorDefault),
                EndNodeColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.EndNodeColorDefault),
                StartNodeColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.StartNodeColorDefault),
                EdgeColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.EdgeNodeColorDefault),
                SecondaryEdgeColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.SecondaryEdgeNodeColorDefault),
                SpineColor = System.Drawing.Color.FromArgb(ObjectStyleDefaults.SpineColorDefault),
                ColorByBranchDepthGradient = Guid.Parse( ObjectStyleDefaults.ColorByBranchDepthGradientDefault )
            };
        }
        #region Common Properties

        /// <see cref="ObjectStyleKeys.Color"/>
        public StyleColor Color { get; set; }

        /// <see cref="ObjectStyleKeys.DynamicColor"/>
        public DynamicColoringOptions ColorMode { get; set; }

        /// <see cref="ObjectStyleKeys.BoundingBoxMode"/>
        public ObjectBoundingBoxMode BoundingBoxMode { get; set; }

        #endregion

        #region Visualization2D Properties

        /// <see cref="ObjectStyleKeys.CentroidScaling2D"/>
        public float CentroidScaling2D { get; set; }

        /// <see cref="ObjectStyleKeys.Opacity2D"/>
        public float Opacity2D { get; set; }

        /// <see cref="ObjectStyleKeys.Visualization2D"/>
        public ObjectVisualization Visualization2D { get; set; }

        #endregion

        #region Visualization3D Properties

        /// <see cref="ObjectStyleKeys.CentroidScaling3D"/>
        public float CentroidScaling3D { get; set; }

        /// <see cref="ObjectStyleKeys.Opacity3D"/>
        public float Opacity3D { get; set; }

        /// <see cref="ObjectStyleKeys.TransparencyMode3D"/>
        public TransparencyMode TransparencyMode3D { get; set; }

        /// <see cref="ObjectStyleKeys.Visualization3D"/>
        public ObjectVisualization Visualization3D { get; set; }

        #endregion

        #region TrackStyle Properties

        /// <see cref="ObjectStyleKeys.TrackWidth"/>
        public TrackWidth TrackWidth { get; set; }

        /// <see cref="ObjectStyleKeys.ShowTrackGeometry"/>
        public bool ShowTrackGeometry { get; set; }

        /// <see cref="ObjectStyleKeys.ShowTrackSpots"/>
        public bool ShowTrackSpots { get; set; }

        /// <see cref="ObjectStyleKeys.ShowTrackVector"/>
        public bool ShowTrackVector { get; set; }

        /// <see cref="ObjectStyleKeys.DimFuture"/>
        public bool DimFuture { get; set; }

        /// <see cref="ObjectStyleKeys.ShowDragonTail"/>
        public bool ShowDragonTail { get; set; }

        /// <see cref="ObjectStyleKeys.DragonTailLength"/>
        public int DragonTailLength { get; set; }

        /// <see cref="ObjectStyleKeys.LookAheadLength"/>
        public int LookAheadLength { get; set; }
        #endregion

        #region TraceStyle Properties

        /// <see cref="ObjectStyleKeys.ShowTraceFadeOut"/>
        public bool ShowTraceFadeOut { get; set; }

        /// <see cref="ObjectStyleKeys.TraceFadeOut"/>
        public float TraceFadeOut { get; set; }

        /// <see cref="ObjectStyleKeys.TraceMinimumFadeOutAlpha"/>
        public float TraceMinimumFadeOutAlpha { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowSupportingPoints"/>
        public bool TraceShowSupportingPoints { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowSpineConnectionSupportingPoints"/>
        public bool TraceShowSpineConnectionSupportingPoints { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowTerminalPoints"/>
        public bool TraceShowTerminalPoints { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowBranchingPoints"/>
        public bool TraceShowBranchingPoints { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowStartingPoints"/>
        public bool TraceShowStartingPoints { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowCellBody"/>
        public bool TraceShowCellBody { get; set; }

        /// <see cref="ObjectStyleKeys.TraceShowSpines"/>
        public bool TraceShowSpines { get; set; }

        /// <summary>
        /// Seeded by GetDefaults from TraceSpineCentroidScalingDefault, 0.5; no style key maps to
        /// it.
        /// </summary>
        public float TraceSpineCentroidScaling { get; set; }

        /// <summary>
        /// Seeded from TraceNodeRadiusDefault (5), and the supporting point radius below from
        /// TraceSupportingPointRadiusDefault (3).
        /// </summary>
        public int TraceNodeDefaultRadius { get; set; }

        public int TraceSupportingPointDefaultRadius { get; set; }

        /// <see cref="ObjectStyleKeys.TraceLineWidth"/>
        public TraceLineWidth TraceLineWidth { get; set; }

        /// <summary>
        /// A plain System.Drawing color, so it has no kind and cannot represent a non-simple
        /// StyleColor.
        /// </summary>
        public System.Drawing.Color SomaColor { get; set; }

        public System.Drawing.Color BranchingNodeColor { get; set; }

        public System.Drawing.Color EndNodeColor { get; set; }

        public System.Drawing.Color StartNodeColor { get; set; }

        public System.Drawing.Color EdgeColor { get; set; }

        public System.Drawing.Color SecondaryEdgeColor { get; set; }

        public System.Drawing.Color SpineColor { get; set; }

        /// <summary>
        /// Filled by GetDefaults from the parsed ColorByBranchDepthGradientDefault text.
        /// </summary>
        public Guid ColorByBranchDepthGradient { get; set; }

        #endregion
    }

    /// <summary> Known style keys. Used in ObjectStyle object. </summary>
    public static class ObjectStyleKeys
    {
        /// <summary>
        /// These strings are the JSON property names written into stored styles. Changing one
        /// leaves earlier stored values under the old name, where the getters no longer find them
        /// and return their defaults instead.
        /// </summary>
        public const string Color                                       = "c";
        public const string DynamicColor                                = "dc";
        public const string BoundingBoxMode                             = "bbox";
        public const string ObjectType                                  = "t";
        public const string ZIndex                                      = "z";

        /// <summary>
        /// The visualization keys are spelled out in full while the others use short forms; all of
        /// them share one flat JSON object, so every key must be unique across groups.
        /// </summary>
        public const string CentroidScaling2D                           = "CentroidScaling2D";
        public const string Opacity2D                                   = "Opacity2D";
        public const string Visualization2D                             = "Visualization2D";

        public const string CentroidScaling3D                           = "CentroidScaling3D";
        public const string Opacity3D                                   = "Opacity3D";
        public const string TransparencyMode3D                          = "TransparencyMode3D";
        public const string Visualization3D                             = "Visualization3D";

        public const string TrackWidth                                  = "trk-width";
        public const string ShowTrackGeometry                           = "trk-geo";
        public const string ShowTrackSpots                              = "trk-spot";
        public const string ShowTrackVector                             = "trk-vec";
        public const string DimFuture                                   = "trk-dim";
        public const string ShowDragonTail                              = "trk-tail";
        public const string DragonTailLength                            = "trk-tail-len";
        public const string LookAheadLength                             = "trk-head-len";

        public const string ShowTraceFadeOut                             = "trace-fadeout-on";
        public const string TraceFadeOut                                 = "trace-fadeout";
        public const string TraceMinimumFadeOutAlpha                     = "trace-minimumFadeOutAlpha";
        public const string TraceShowSupportingPoints                    = "trace-spoints";
        public const string TraceShowSpineConnectionSupportingPoints     = "trace-scspoints";
        public const string TraceShowTerminalPoints                      = "trace-tpoints";
        public const string TraceShowBranchingPoints                     = "trace-bpoints";
        public const string TraceShowStartingPoints                      = "trace-stpoints";
        public const string TraceShowCellBody                            = "trace-cb";
        public const string TraceShowSpines                              = "trace-spines";
        public const string TraceLineWidth                               = "trace-lwidth";

        /// <summary>
        /// Lists the stored keys except DynamicColor, ObjectType, ZIndex and
        /// TraceMinimumFadeOutAlpha.
        /// </summary>
        public static string[] AllKeys = {
            Color,
            BoundingBoxMode,
            CentroidScaling2D, Opacity2D, Visualization2D,
            CentroidScaling3D, Opacity3D, TransparencyMode3D, Visualization3D,
            TrackWidth, ShowTrackGeometry, ShowTrackSpots, ShowTrackVector, DimFuture, ShowDragonTail, DragonTailLength, LookAheadLength,
            ShowTraceFadeOut, TraceFadeOut, TraceShowSupportingPoints, TraceShowSpineConnectionSupportingPoints, TraceShowTerminalPoints, TraceShowBranchingPoints, TraceShowStartingPoints, TraceShowCellBody, TraceShowSpines, TraceLineWidth

        };
    }
}
