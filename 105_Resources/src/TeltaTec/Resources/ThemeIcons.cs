/*
 * Publishes a fixed set of WPF resource keys that name theme icons, so code and XAML can refer to
 * an icon through a typed static property instead of repeating its id string. Each key is a
 * ComponentResourceKey carrying only a ResourceId, most of the form Icon.<name>. A lookup succeeds
 * only where some resource dictionary defines an entry under an equal key. Many icons come as an
 * enabled key plus a disabled counterpart.
 */
namespace TeltaTec.Resources;

using System.Windows;

/// <summary>
/// Every property is get-only with an initializer, so each read returns the one instance created
/// when the class initializes; TypeInTargetAssembly is never set, so matching rests on the
/// ResourceId string.
/// </summary>
public static class ThemeIcons
{
    /// <summary>
    /// 10x10 icon for large Add button
    /// </summary>
    public static ComponentResourceKey Add_10 { get; } = new() { ResourceId = "Icon.Add_10" };
    /// <summary>
    /// 10x10 icon for disabled Add button
    /// </summary>
    public static ComponentResourceKey Add_Disabled_10 { get; } = new() { ResourceId = "Icon.Add.Disabled_10" };

    /// <summary>
    /// 9x9 icon for small Add button
    /// </summary>
    public static ComponentResourceKey Add_Small_9 { get; } = new() { ResourceId = "Icon.Add.Small_9" };
    /// <summary>
    /// 9x9 icon for disabled small Add button
    /// </summary>
    public static ComponentResourceKey Add_Small_Disabled_9 { get; } = new() { ResourceId = "Icon.Add.Small.Disabled_9" };

    /// <summary>
    /// 8x8 icon for large Remove button
    /// </summary>
    public static ComponentResourceKey Remove_8 { get; } = new() { ResourceId = "Icon.Remove_8" };
    /// <summary>
    /// 8x8 icon for disabled Remove button
    /// </summary>
    public static ComponentResourceKey Remove_Disabled_8 { get; } = new() { ResourceId = "Icon.Remove.Disabled_8" };

    /// <summary>
    /// Preview icon for enabled preview buttons state
    /// </summary>
    public static ComponentResourceKey Preview { get; } = new() { ResourceId = "Icon.Preview" };
    /// <summary>
    /// Preview off icon for disabled preview button state
    /// </summary>
    public static ComponentResourceKey PreviewOff { get; } = new() { ResourceId = "Icon.PreviewOff" };

    /// <summary>
    /// Color wheel icon used as button content for color-picker usage
    /// </summary>
    public static ComponentResourceKey ColorWheel { get; } = new() { ResourceId = "Icon.ColorWheel" };
    /// <summary>
    /// Original color icon used as button content for color-picker usage
    /// </summary>
    public static ComponentResourceKey OriginalColor { get; } = new() { ResourceId = "Icon.OriginalColor" };

    /// <summary>
    /// Revert_Disabled joins the state with an underscore, unlike the dotted .Disabled ids above,
    /// so a new variant must copy the exact spelling its dictionary entry uses.
    /// </summary>
    public static ComponentResourceKey Revert { get; } = new() { ResourceId = "Icon.Revert" };
    public static ComponentResourceKey Revert_Disabled { get; } = new() { ResourceId = "Icon.Revert_Disabled" };

    public static ComponentResourceKey CollapseRight_Medium { get; } = new() { ResourceId = "Icon.CollapseRight_Medium" };
    /// <summary>
    /// This disabled key's ResourceId does not echo its property name: it is
    /// Icon.Collapsed.Disabled_9, so the dictionary entry must use that id, and renaming the
    /// property leaves the lookup unchanged.
    /// </summary>
    public static ComponentResourceKey CollapseRight_Medium_Disabled { get; } = new() { ResourceId = "Icon.Collapsed.Disabled_9" };

    public static ComponentResourceKey ExpandDown_Medium { get; } = new() { ResourceId = "Icon.ExpandDown_Medium" };
    /// <summary>
    /// As with the collapse pair, the disabled expand key looks up Icon.Expanded.Disabled_9, not an
    /// id built from ExpandDown_Medium.
    /// </summary>
    public static ComponentResourceKey ExpandDown_Medium_Disabled { get; } = new() { ResourceId = "Icon.Expanded.Disabled_9" };

    /// <summary>
    /// Unlike the medium pair, the small and plain collapse and expand keys come without disabled
    /// partners, except ExpandDown_Disabled below.
    /// </summary>
    public static ComponentResourceKey CollapseUp_Small { get; } = new() { ResourceId = "Icon.CollapseUp_Small" };
    public static ComponentResourceKey ExpandDown_Small { get; } = new() { ResourceId = "Icon.ExpandDown_Small" };

    public static ComponentResourceKey CollapseUp { get; } = new() { ResourceId = "Icon.CollapseUp" };
    public static ComponentResourceKey ExpandDown { get; } = new() { ResourceId = "Icon.ExpandDown" };

    /// <summary>
    /// There is no CollapseUp_Disabled, so only the expand direction of the plain pair has a
    /// disabled key.
    /// </summary>
    public static ComponentResourceKey ExpandDown_Disabled { get; } = new() { ResourceId = "Icon.ExpandDown_Disabled" };

    /// <summary>
    /// Icon used for button content for context menu button
    /// </summary>
    public static ComponentResourceKey Menu_Activated { get; } = new() { ResourceId = "Icon.Menu_Activated" };
    /// <summary>
    /// Activated and Deactivated are two distinct ids rather than an enabled and disabled pair.
    /// </summary>
    public static ComponentResourceKey Menu_Deactivated { get; } = new() { ResourceId = "Icon.Menu_Deactivated" };

    /// <summary>
    /// The size suffix _10 ends both ids, after the dotted Disabled part in the second, as in the
    /// Add_10 pair.
    /// </summary>
    public static ComponentResourceKey HamburgerMenu_10{ get; } = new() { ResourceId = "Icon.HamburgerMenu_10" };
    public static ComponentResourceKey HamburgerMenu_Disabled_10 { get; } = new() { ResourceId = "Icon.HamburgerMenu.Disabled_10" };


    /// <summary>
    /// Every disabled id from here to the end uses the underscore form Icon.&lt;name&gt;_Disabled,
    /// with any size suffix before the state, as in Icon.Undo_16_Disabled.
    /// </summary>
    public static ComponentResourceKey Reset { get; } = new() { ResourceId = "Icon.Reset" };
    public static ComponentResourceKey Reset_Disabled { get; } = new() { ResourceId = "Icon.Reset_Disabled" };

    public static ComponentResourceKey Object_Filter { get; } = new() { ResourceId = "Icon.Object_Filter" };

    /// <summary>
    /// FileImport and FileExport share names with bitmaps in Images16, but those are
    /// ResourceManager entries; these keys resolve only through WPF resource dictionaries.
    /// </summary>
    public static ComponentResourceKey FileImport { get; } = new() { ResourceId = "Icon.FileImport" };
    public static ComponentResourceKey FileExport { get; } = new() { ResourceId = "Icon.FileExport" };

    public static ComponentResourceKey Login { get; } = new() { ResourceId = "Icon.Login" };
    public static ComponentResourceKey Logout { get; } = new() { ResourceId = "Icon.Logout" };

    public static ComponentResourceKey Info { get; } = new() { ResourceId = "Icon.Info" };
    /// <summary>
    /// Info_WithToolTip is a distinct id from Icon.Info, so a lookup with one never returns the
    /// other's entry.
    /// </summary>
    public static ComponentResourceKey Info_WithToolTip { get; } = new() { ResourceId = "Icon.Info_WithToolTip" };

    /// <summary>
    /// icon for undo
    /// </summary>
    public static ComponentResourceKey Undo_16 { get; } = new() { ResourceId = "Icon.Undo_16" };
    /// <summary>
    /// icon for disabled undo
    /// </summary>
    public static ComponentResourceKey Undo_16_Disabled { get; } = new() { ResourceId = "Icon.Undo_16_Disabled" };

    /// <summary>
    /// icon for redo
    /// </summary>
    public static ComponentResourceKey Redo_16 { get; } = new() { ResourceId = "Icon.Redo_16" };
    /// <summary>
    /// icon for disabled redo
    /// </summary>
    public static ComponentResourceKey Redo_16_Disabled { get; } = new() { ResourceId = "Icon.Redo_16_Disabled" };

    /// <summary>
    /// EditFeatureSet and Edit below are separate icons, each with its own disabled key, while
    /// Check stands alone.
    /// </summary>
    public static ComponentResourceKey EditFeatureSet { get; } = new() { ResourceId = "Icon.EditFeatureSet" };
    public static ComponentResourceKey EditFeatureSet_Disabled { get; } = new() { ResourceId = "Icon.EditFeatureSet_Disabled" };

    public static ComponentResourceKey Check { get; } = new() { ResourceId = "Icon.Check" };
    public static ComponentResourceKey Edit { get; } = new() { ResourceId = "Icon.Edit" };
    public static ComponentResourceKey Edit_Disabled { get; } = new() { ResourceId = "Icon.Edit_Disabled" };

    public static ComponentResourceKey Error { get; } = new() { ResourceId = "Icon.Error" };
    /// <summary>
    /// Error24 differs from Error by trailing size digits written without an underscore, unlike the
    /// _16 and _10 suffixes elsewhere.
    /// </summary>
    public static ComponentResourceKey Error24 { get; } = new() { ResourceId = "Icon.Error24" };

    /// <summary>
    /// Export is distinct from FileExport above; a lookup finds whichever of the two ids its
    /// dictionary defines.
    /// </summary>
    public static ComponentResourceKey Export { get; } = new() { ResourceId = "Icon.Export" };
    public static ComponentResourceKey Export_Disabled { get; } = new() { ResourceId = "Icon.Export_Disabled" };


    /// <summary>
    /// Next, Play, Previous and Stop each pair an enabled id with its _Disabled form.
    /// </summary>
    public static ComponentResourceKey Next { get; } = new() { ResourceId = "Icon.Next" };
    public static ComponentResourceKey Next_Disabled { get; } = new() { ResourceId = "Icon.Next_Disabled" };

    public static ComponentResourceKey Play { get; } = new() { ResourceId = "Icon.Play" };
    public static ComponentResourceKey Play_Disabled { get; } = new() { ResourceId = "Icon.Play_Disabled" };

    public static ComponentResourceKey Previous { get; } = new() { ResourceId = "Icon.Previous" };
    public static ComponentResourceKey Previous_Disabled { get; } = new() { ResourceId = "Icon.Previous_Disabled" };

    public static ComponentResourceKey Progress { get; } = new() { ResourceId = "Icon.Progress" };
    public static ComponentResourceKey Result { get; } = new() { ResourceId = "Icon.Result" };

    public static ComponentResourceKey Stop { get; } = new() { ResourceId = "Icon.Stop" };
    public static ComponentResourceKey Stop_Disabled { get; } = new() { ResourceId = "Icon.Stop_Disabled" };

    public static ComponentResourceKey Warning { get; } = new() { ResourceId = "Icon.Warning" };
    /// <summary>
    /// WarningRound is a separate id from Warning, not a state of it.
    /// </summary>
    public static ComponentResourceKey WarningRound { get; } = new() { ResourceId = "Icon.WarningRound" };

    /// <summary>
    /// icon magnifier
    /// </summary>
    public static ComponentResourceKey Search { get; } = new() { ResourceId = "Icon.Search" };

    /// <summary>
    /// Mute and Unmute each have their own disabled id, four keys in all, so a disabled control
    /// still chooses between Mute_Disabled and Unmute_Disabled.
    /// </summary>
    public static ComponentResourceKey Mute { get; } = new() { ResourceId = "Icon.Mute" };
    public static ComponentResourceKey Unmute { get; } = new() { ResourceId = "Icon.Unmute" };
    public static ComponentResourceKey Mute_Disabled { get; } = new() { ResourceId = "Icon.Mute_Disabled" };
    public static ComponentResourceKey Unmute_Disabled { get; } = new() { ResourceId = "Icon.Unmute_Disabled" };


    /// <summary>
    /// The last four keys stand alone, with no disabled counterparts.
    /// </summary>
    public static ComponentResourceKey Delete { get; } = new() { ResourceId = "Icon.Delete" };
    public static ComponentResourceKey Lock { get; } = new() { ResourceId = "Icon.Lock" };
    public static ComponentResourceKey Refresh { get; } = new() { ResourceId = "Icon.Refresh" };
    public static ComponentResourceKey DragHandle { get; } = new() { ResourceId = "Icon.DragHandle" };
}
