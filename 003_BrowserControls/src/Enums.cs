using System;

namespace BrowserControls
{
    /// <summary>
    /// Severity of a Status; a higher value is worse (StatusList.Worst orders by it).
    /// </summary>
    public enum StatusType
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Sides of a BorderPanel that get a border line.
    /// </summary>
    [Flags]
    public enum BorderPanelSides
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }

    /// <summary>
    /// Icon and colour of the message an InfoPanel shows.
    /// </summary>
    public enum InfoPanelMessageStyle
    {
        None,
        Message,
        Info,
        Warning,
        Error,
        FillOut, // no icon; the track editor's (077) warning dialog
        Normal = None,
        Standard = None,
        Default = None // the volume fusion's (131) name
    }

    /// <summary>
    /// How an InfoPanel paints its background.
    /// </summary>
    public enum InfoPanelBackStyle
    {
        Solid,
        Gradient
    }

    /// <summary>
    /// Object colouring modes of the ColorChooserDialog; combined as flags for the supported modes.
    /// </summary>
    [Flags]
    public enum ColorChooserOptions
    {
        None = 0,
        Original = 1,
        Random = 2,
        Track = 4,
        ByComponent = 8,
        Fixed = 16, NucleiColor = 32, Channel = 64, OperationChannelOnly = 128, NoneSelected = None
    }

    public enum ExpandButtonState
    {
        Expand,
        Collapse
    }

    public enum ToggleButtonState
    {
        Normal,
        Toggled
    }

    /// <summary>
    /// Save features a file format supports (see FileSaveCapabilityHelper).
    /// </summary>
    public enum FileSaveCapabilities
    {
        BleachCorrection,
        BackgroundCorrection,
        TransformationGallery,
        VolumeFusion,
        DocumentCreation = TransformationGallery, DocumentChange = TransformationGallery, CanWriteSISData = VolumeFusion, // the names the transformation result (007) and volume fusion (131) ask for
    }

    /// <summary>
    /// Turns the column sorting of a SortableListView on and off.
    /// </summary>
    public interface IColumnSorter
    {
        bool Enabled { get; set; }
    }

    public delegate void DoDragEventHandler(object sender, DoDragEventArgs args);
}

namespace BrowserControls.InputDialog
{
    public delegate void ValidateInputEventHandler(object sender, ValidateInputEventArgs args);
}
