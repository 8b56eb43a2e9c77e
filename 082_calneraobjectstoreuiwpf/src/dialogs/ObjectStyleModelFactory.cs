/*
 * Converts between stored style rules (an ObjectStyle read from a rule's JSON) and the
 * ObjectStyleModel edited in the dialog. Small helpers translate colors, visualization codes and
 * material codes between the two sides. Create fills a model from a StyleRuleWithState, and
 * ToObjectStyle writes a model back over the original rule's JSON. CreateGlobal and CreateTagStyle
 * start new models that differ only in their tag choices. A stored property is read only when
 * HasProperty reports it, and on the way back each edited property is either set or removed, so an
 * absent property means "unset" in the model.
 */
using System;
using System.Linq;

using calnera.objectstore;
using calnera.objectstore.styles;

using Vision.Wpf.Controls;


namespace calnera.objectstoreui.wpf.dialogs;

internal static class ObjectStyleModelFactory
{
    /// <summary>
    /// Builds a model for a new rule: all three tag modes are offered, the all-objects mode starts
    /// selected, and IsModified is true so the model counts as unsaved.
    /// </summary>
    internal static ObjectStyleModel CreateGlobal(IObjectStyleSite site)
    {
        var viewModel = new ObjectStyleModel(site, null);

        viewModel.TagModel.SetTagModes(true, true, true);
        viewModel.TagModel.TagMode = ObjectStyleTagModel.Mode_All;
        viewModel.TagModel.NewTagName = null;
        viewModel.TagModel.ExistingTagName = null;

        viewModel.IsModified = true;

        return viewModel;
    }

    /// <summary>
    /// Only the tag mode is offered, and it is preset to tagName; ObjectStyleTagModel then checks
    /// that name against the site's available tags.
    /// </summary>
    internal static ObjectStyleModel CreateTagStyle(IObjectStyleSite site, string tagName)
    {
        var viewModel = new ObjectStyleModel(site, null);

        viewModel.TagModel.SetTagModes(false, true, false);
        viewModel.TagModel.TagMode = ObjectStyleTagModel.Mode_Tag;
        viewModel.TagModel.NewTagName = null;
        viewModel.TagModel.ExistingTagName = tagName;

        viewModel.IsModified = true;

        return viewModel;
    }

    /// <summary>
    /// Fills a model from a stored rule; any property missing from the stored JSON keeps the
    /// model's default.
    /// </summary>
    internal static ObjectStyleModel Create(StyleRuleWithState styleRule, IObjectStyleSite site)
    {
        var dataModel = ObjectStyle.SafeFromJson(styleRule.Style);

        var viewModel = new ObjectStyleModel(site, styleRule);

        viewModel.Order = styleRule.Order;

        // Only the all-objects mode is offered, yet TagMode may still become Mode_Tag below,
        // because the TagMode setter checks only that the mode is one of the three constants.
        viewModel.TagModel.SetTagModes(true, false, false);

        // A null Tag and an empty name both mean the rule applies to all objects.
        string tagName = styleRule.Tag?.Name;
        if (string.IsNullOrEmpty(tagName))
        {
            viewModel.TagModel.TagMode = ObjectStyleTagModel.Mode_All;
            viewModel.TagModel.NewTagName = null;
            viewModel.TagModel.ExistingTagName = null;
        }
        else
        {
            viewModel.TagModel.TagMode = ObjectStyleTagModel.Mode_Tag;
            viewModel.TagModel.NewTagName = null;
            viewModel.TagModel.ExistingTagName = tagName;
        }

        // If both "dc" and "c" are present, the "c" block runs second and leaves ColorMode as
        // Uniform, while DynamicColor still holds the converted options.
        if (dataModel.HasProperty("dc"))
        {
            var dynamicColoring = dataModel.DynamicColoring;

            viewModel.ColorMode = dynamicColoring.Mode;
            ConvertDynamic(viewModel, dynamicColoring);
        }

        if (dataModel.HasProperty("c"))
        {
            viewModel.ColorMode = ObjectColoringMode.Uniform;

            var color = dataModel.Color;
            // Going through System.Drawing.Color splits the packed ARGB int into bytes in the same
            // layout MakeArgb builds, e.g. 0xFF102030 gives A 255, R 16, G 32, B 48.
            var sys_color = System.Drawing.Color.FromArgb(color.ARGB);
            viewModel.FixedColor = System.Windows.Media.Color.FromArgb(sys_color.A, sys_color.R, sys_color.G, sys_color.B);
        }

        // Codes other than 40 and 50, including a missing value, read as All; ToObjectStyle writes
        // All back by removing "t".
        switch (dataModel.ObjectType)
        {
            case 40: viewModel.ObjectType = StyleObjectTypes.Tracks; break;
            case 50: viewModel.ObjectType = StyleObjectTypes.Traces; break;
            default: viewModel.ObjectType = StyleObjectTypes.All; break;
        }

        if (dataModel.HasProperty("z"))
        {
            // Setting EffectiveValue to a number turns HasValue on and copies the number into
            // RawValue.
            viewModel.ZIndex.EffectiveValue = dataModel.ZIndex;
        }

        if (dataModel.HasProperty("Opacity2D"))
        {
            // Stored opacity is a fraction and the model uses whole percent, e.g. 0.35 becomes 35;
            // Math.Round rounds exact halves to the even number.
            viewModel.Opacity2D.EffectiveValue = (int)Math.Round(dataModel.Opacity2D * 100);
            // The shared Opacity takes the 2D value here and is overwritten by the 3D value below
            // when that is also present; the shared Visualization follows the same order.
            viewModel.Opacity.EffectiveValue = viewModel.Opacity2D.EffectiveValue;
        }

        if (dataModel.HasProperty("Visualization2D"))
        {
            // The model keeps visualization as an int index: SegmentedVoxel 0, Contours 1,
            // BoundingBoxes 2, and -1 for anything else.
            viewModel.Visualization2D = ConvertObjectVisualization(dataModel.Visualization2D);
            viewModel.Visualization = viewModel.Visualization2D;
        }

        if (dataModel.HasProperty("Opacity3D"))
        {
            viewModel.Opacity3D.EffectiveValue = (int)Math.Round(dataModel.Opacity3D * 100);
            viewModel.Opacity.EffectiveValue = viewModel.Opacity3D.EffectiveValue;
        }

        if (dataModel.HasProperty("Visualization3D"))
        {
            viewModel.Visualization3D = ConvertObjectVisualization(dataModel.Visualization3D);
            viewModel.Visualization = viewModel.Visualization3D;
        }

        if (dataModel.HasProperty("TransparencyMode3D"))
        {
            viewModel.Material = ConvertMaterial(dataModel.TransparencyMode3D);
        }

        // Assigned after all the properties above, so the returned model carries the rule's own
        // flag rather than any value set earlier.
        viewModel.IsModified = styleRule.IsModified;

        return viewModel;
    }

    /// <summary>
    /// Copies only the color, opacity, visualization and material settings; target keeps its own
    /// ObjectType, ZIndex, Order and tag settings. The OptionalValue objects are updated in place
    /// with CopyFrom rather than replaced.
    /// </summary>
    internal static void CopyProperties(ObjectStyleModel source, ObjectStyleModel target)
    {
        target.FixedColor = source.FixedColor;
        target.ColorMode = source.ColorMode;
        target.DynamicColor.CopyFrom(source.DynamicColor);
        target.Separate2D3D = source.Separate2D3D;
        target.Opacity.CopyFrom(source.Opacity);
        target.Visualization = source.Visualization;
        target.Opacity2D.CopyFrom(source.Opacity2D);
        target.Visualization2D = source.Visualization2D;
        target.Opacity3D.CopyFrom(source.Opacity3D);
        target.Visualization3D = source.Visualization3D;
        target.Material = source.Material;
    }

    public static ObjectStyle ToObjectStyle(ObjectStyleModel viewModel)
    {
        // Starting from the original rule's JSON keeps stored properties this dialog does not
        // edit; new models, whose OriginalRule is null, pass null to SafeFromJson.
        var dataModel = ObjectStyle.SafeFromJson(viewModel.OriginalRule?.Style);

        // Each branch removes the color property of the other kind, so a saved style never carries
        // both "c" and "dc".
        switch (viewModel.ColorMode)
        {
            case ObjectColoringMode.Default:
                dataModel.RemoveProperty("c");
                dataModel.RemoveProperty("dc");
                break;
            case ObjectColoringMode.Uniform:
                dataModel.Color = new StyleColor(ConvertColor(viewModel.FixedColor));
                dataModel.RemoveProperty("dc");
                break;
            default:
                dataModel.RemoveProperty("c");
                // In Feature mode with no feature or gradient selected, ConvertDynamic returns
                // null, and that null is assigned here.
                dataModel.DynamicColoring = ConvertDynamic(viewModel.ColorMode, viewModel.DynamicColor);
                break;
        }

        switch (viewModel.ObjectType)
        {
            case StyleObjectTypes.Tracks: dataModel.ObjectType = 40; break;
            case StyleObjectTypes.Traces: dataModel.ObjectType = 50; break;
            default: dataModel.RemoveProperty("t"); break;
        }

        // "z" is written only when the value is enabled; otherwise it is removed, so a cleared
        // value does not survive from the original JSON.
        if (viewModel.ZIndex.HasValue)
        {
            dataModel.ZIndex = viewModel.ZIndex.RawValue;
        }
        else
        {
            dataModel.RemoveProperty("z");
        }

        // Without Separate2D3D, the single Opacity and Visualization are written to both the 2D
        // and the 3D properties.
        var opacity = viewModel.Separate2D3D ? viewModel.Opacity2D : viewModel.Opacity;
        if (opacity.HasValue)
        {
            // Converts percent back to a fraction, e.g. 35 becomes 0.35f.
            dataModel.Opacity2D = opacity.RawValue / 100.0f;
        }
        else
        {
            dataModel.RemoveProperty("Opacity2D");
        }

        var visualization2D = ConvertObjectVisualization(viewModel.Separate2D3D ? viewModel.Visualization2D : viewModel.Visualization);
        // Index -1 converts to None, which is stored as the property being absent.
        if (visualization2D != ObjectVisualization.None)
        {
            dataModel.Visualization2D = visualization2D;
        }
        else
        {
            dataModel.RemoveProperty("Visualization2D");
        }

        var opacity3D = viewModel.Separate2D3D ? viewModel.Opacity3D : viewModel.Opacity;
        if (opacity3D.HasValue)
        {
            dataModel.Opacity3D = opacity3D.RawValue / 100.0f;
        }
        else
        {
            dataModel.RemoveProperty("Opacity3D");
        }

        var visualization3D = ConvertObjectVisualization(viewModel.Separate2D3D ? viewModel.Visualization3D : viewModel.Visualization);
        if (visualization3D != ObjectVisualization.None)
        {
            dataModel.Visualization3D = visualization3D;
        }
        else
        {
            dataModel.RemoveProperty("Visualization3D");
        }

        // Material index 0 or 1 gives a TransparencyMode; any other index gives null, which
        // removes "TransparencyMode3D".
        var transparencyMode3D = ConvertMaterial(viewModel.Material);
        if (transparencyMode3D.HasValue)
        {
            dataModel.TransparencyMode3D = transparencyMode3D.Value;
        }
        else
        {
            dataModel.RemoveProperty("TransparencyMode3D");
        }

        return dataModel;
    }

    /// <summary>
    /// Builds one line per set property, in the order type, color, opacity and visualization, then
    /// material, and joins them with CRLF. It returns null rather than an empty string when nothing
    /// is set; e.g. a uniform color plus Opacity 40 gives a "Color:" line and "Opacity: 40%".
    /// </summary>
    public static string ToInfo(ObjectStyleModel viewModel)
    {
        var infoParts = new System.Collections.Generic.List<string>();

        switch (viewModel.ObjectType)
        {
            case StyleObjectTypes.Tracks:
            case StyleObjectTypes.Traces:
                infoParts.Add($"Type: {viewModel.ObjectType}");
                break;
        }
        switch (viewModel.ColorMode)
        {
            case ObjectColoringMode.Default: break;
            case ObjectColoringMode.Uniform:
                infoParts.Add($"Color: {viewModel.FixedColor}");
                break;
            default:
                infoParts.Add($"Color: {viewModel.ColorMode}");
                break;
        }
        // Follows the same choice as ToObjectStyle: with Separate2D3D the 2D and 3D values are
        // listed separately, otherwise only the shared ones are.
        if (viewModel.Separate2D3D)
        {
            if (viewModel.Opacity2D.HasValue)
            {
                infoParts.Add($"Opacity(2d): {viewModel.Opacity2D.RawValue}%");
            }
            var visualization2D = ConvertObjectVisualization(viewModel.Visualization2D);
            if (visualization2D != ObjectVisualization.None)
            {
                infoParts.Add($"Visual(2d): {visualization2D}");
            }
            if (viewModel.Opacity3D.HasValue)
            {
                infoParts.Add($"Opacity(3d): {viewModel.Opacity3D.RawValue}%");
            }
            var visualization3D = ConvertObjectVisualization(viewModel.Visualization3D);
            if (visualization3D != ObjectVisualization.None)
            {
                infoParts.Add($"Visual(3d): {visualization3D}");
            }
        }
        else
        {
            if (viewModel.Opacity.HasValue)
            {
                infoParts.Add($"Opacity: {viewModel.Opacity.RawValue}%");
            }
            var visualization = ConvertObjectVisualization(viewModel.Visualization);
            if (visualization != ObjectVisualization.None)
            {
                infoParts.Add($"Visual: {visualization}");
            }
        }
        var transparencyMode3D = ConvertMaterial(viewModel.Material);
        if (transparencyMode3D.HasValue)
        {
            infoParts.Add($"Material: {transparencyMode3D}");
        }
        if (infoParts.Count > 0)
        {
            return string.Join("\r\n", infoParts);
        }
        return null;
    }

    /// <summary>
    /// Fills the model's existing DynamicColor in place and returns it; modes other than Feature
    /// and Parent leave it untouched.
    /// </summary>
    private static DynamicColorModel ConvertDynamic(ObjectStyleModel objectStyleModel, DynamicColoringOptions dataModel)
    {
        var viewModel = objectStyleModel.DynamicColor;

        if (dataModel.Mode == ObjectColoringMode.Feature)
        {
            var site = viewModel.Site;

            // Matches on both the descriptor Id and ValueIndex; when nothing matches, the first
            // feature in the list is used, so the result is null only for an empty list.
            viewModel.Feature = site.FeatureList.FirstOrDefault(x => x.Descriptor.Id == dataModel.FeatureId && x.ValueIndex == dataModel.ValueIndex) ??
                                site.FeatureList.FirstOrDefault();

            viewModel.Gradient = site.GradientList.FirstOrDefault(x => x.Id == dataModel.Gradient) ??
                                 site.GradientList.FirstOrDefault();

            viewModel.SetFeatureRange(dataModel.MinValue, dataModel.MaxValue);
        }

        if (dataModel.Mode == ObjectColoringMode.Parent)
        {
            viewModel.ParentType = viewModel.ParentTypeList.FirstOrDefault(x => x.Id == dataModel.ParentType) ??
                                viewModel.ParentTypeList.FirstOrDefault();

            // Stored tags are joined with ", " for editing; the reverse conversion splits on ','
            // and trims each tag.
            viewModel.ParentTags = string.Join(", ", dataModel.ParentTags ?? new string[0]);
        }

        return viewModel;
    }

    /// <summary>
    /// For Feature mode, returns null instead of options when the feature or gradient is missing;
    /// for Default and Uniform, only Mode is set.
    /// </summary>
    private static DynamicColoringOptions ConvertDynamic(ObjectColoringMode mode, DynamicColorModel viewModel)
    {
        var dataModel = new DynamicColoringOptions
        {
            Mode = mode,
        };

        switch (mode)
        {
            case ObjectColoringMode.Default:
            case ObjectColoringMode.Uniform:
                break;
            case ObjectColoringMode.Feature:
                if (viewModel.Feature != null && viewModel.Gradient != null)
                {
                    var range = viewModel.GetFeatureRange();
                    dataModel.FeatureId = viewModel.Feature.Descriptor.Id;
                    dataModel.ValueIndex = viewModel.Feature.ValueIndex;
                    dataModel.MinValue = range.Item1.NumericBaseValue;
                    dataModel.MaxValue = range.Item2.NumericBaseValue;
                    dataModel.Gradient = viewModel.Gradient.Id;
                }
                else
                {
                    dataModel = null;
                }
                break;
            case ObjectColoringMode.Parent:
                if (viewModel.ParentType != null)
                {
                    // ParentType keeps its default when no item is selected or the selected item's
                    // Id is null.
                    if (viewModel.ParentType.Id.HasValue)
                    {
                        dataModel.ParentType = viewModel.ParentType.Id.Value;
                    }
                }
                if (!string.IsNullOrWhiteSpace(viewModel.ParentTags))
                {
                    // Each entry is trimmed, so the spaces added by the ", " join are removed after
                    // splitting, e.g. "a, b" gives "a" and "b"; empty entries are dropped.
                    dataModel.ParentTags = viewModel.ParentTags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
                }
                break;
        }

        return dataModel;
    }

    /// <summary>
    /// Gives the model's index for a stored enum value; for indexes 0, 1 and 2 this is the inverse
    /// of the overload below.
    /// </summary>
    private static int ConvertObjectVisualization(ObjectVisualization value)
    {
        switch (value)
        {
            case ObjectVisualization.BoundingBoxes: return 2;
            case ObjectVisualization.Contours: return 1;
            case ObjectVisualization.SegmentedVoxel: return 0;
            default: return -1;
        }
    }

    private static ObjectVisualization ConvertObjectVisualization(int value)
    {
        switch (value)
        {
            case 0: return ObjectVisualization.SegmentedVoxel;
            case 1: return ObjectVisualization.Contours;
            case 2: return ObjectVisualization.BoundingBoxes;
            default: return ObjectVisualization.None;
        }
    }

    /// <summary>
    /// Uses the same index scheme for material: Opaque 0, Blend 1, and -1 for any other mode.
    /// </summary>
    private static int ConvertMaterial(TransparencyMode value)
    {
        switch (value)
        {
            case TransparencyMode.Opaque: return 0;
            case TransparencyMode.Blend: return 1;
            default: return -1;
        }
    }

    /// <summary>
    /// A null result tells callers to drop "TransparencyMode3D" or to leave out the Material line.
    /// </summary>
    private static TransparencyMode? ConvertMaterial(int value)
    {
        switch (value)
        {
            case 0: return TransparencyMode.Opaque;
            case 1: return TransparencyMode.Blend;
            default: return null;
        }
    }

    /// <summary>
    /// Packs the WPF color for StyleColor; the cast keeps all 32 bits, so alpha 255 gives a
    /// negative int, e.g. 0xFF102030.
    /// </summary>
    private static int ConvertColor(System.Windows.Media.Color color)
    {
        return (int)MakeArgb(color.A, color.R, color.G, color.B);
    }

    private static long MakeArgb(byte alpha, byte red, byte green, byte blue)
    {
        // Alpha takes bits 24 to 31, red 16 to 23, green 8 to 15 and blue 0 to 7; the mask keeps
        // the result within 32 bits.
        return (((uint)red) << 16 | ((uint)green) << 8 | ((uint)blue) | ((uint)alpha) << 24) & 0xFFFFFFFFL;
    }
}
