/*
 * Applies one-click color schemes to the channels of a DisplaySetting, which it reaches only
 * through a weak reference set by SetOwnerReference. Setting Mode, or setting the palette name
 * while in Palette mode, calls ApplySelection. ApplySelection records the channel colors once and
 * then sets each channel's color mode and color for the chosen scheme. Custom mode restores the
 * colors recorded before the first scheme was applied.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
namespace Zenlelio.Micro.Imaging.View;
public class QuickColorSetup : BindableObject
{
    /// <summary>
    /// Reserved for internal use.
    /// </summary>
    internal QuickColorSetup()
    {
    }

    /// <summary>
    /// Stores the mode without applying it; channel colors change only through the Mode or
    /// ReferencePaletteName setters.
    /// </summary>
    internal QuickColorSetup(QuickColorSetupMode mode)
    {
        this.mode = mode;
    }

    /// <summary>
    /// The reference is weak, so this object does not keep its DisplaySetting alive. Once the
    /// DisplaySetting is collected, mode changes have no effect.
    /// </summary>
    System.WeakReference owner;
    internal void SetOwnerReference(System.WeakReference owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Static and built on first access, so every instance returns the same collection. Entries
    /// alternate between a mode value and its display text.
    /// </summary>
    static MetadataListItemCollection modeListItems;
    public MetadataListItemCollection ModeListItems
    {
        get
        {
            if (modeListItems == null)
            {
                modeListItems = new MetadataListItemCollection(new object[] {
                    QuickColorSetupMode.None, "@S_ColorNone|[No pseudocolor]",
                    QuickColorSetupMode.Gray, "@S_ColorGray|Gray",
                    QuickColorSetupMode.BGR, "BGR",
                    QuickColorSetupMode.GRB, "GRB",
                    QuickColorSetupMode.RGB, "RGB",
                    QuickColorSetupMode.Palette, "@S_ColorLUT|LUT",
                    QuickColorSetupMode.Custom, "@S_ColorCustom|Custom",
                    QuickColorSetupMode.Dye, "@S_ColorDye|Dye",
                });
            }
            return modeListItems;
        }
    }

    private string referencePaletteName;
    /// <summary>
    /// Reference palette name used in Palette mode.
    /// Palette mode is only supported if the reference palette is set.
    /// Update mode changes outside Palette mode will not be applied.
    /// </summary>
    public string ReferencePaletteName
    {
        get
        {
            return this.referencePaletteName;
        }
        // The name is stored every time but applied only when the current mode is Palette; in
        // other modes it waits until Palette is selected.
        set
        {
            this.referencePaletteName = value;
            OnPropertyChanged("PaletteName");

            if (mode == QuickColorSetupMode.Palette)
            {
                ApplySelection(mode);
            }
        }
    }
    
    QuickColorSetupMode mode = QuickColorSetupMode.Custom;
    public QuickColorSetupMode Mode
    {
        get
        {
            return this.mode;
        }
        // Only an actual change applies the scheme, and the channels are updated before listeners
        // hear of the new mode.
        set
        {
            if (this.mode != value)
            {
                this.mode = value;
                ApplySelection(value);
                OnPropertyChanged("Mode");
            }
        }
    }

    /// <summary>
    /// Colors every channel from startIndex to the end; a start past the last channel does nothing.
    /// </summary>
    static void SetChannelColors(DisplaySetting displaySetting, int startIndex, Color color)
    { 
        for (int i = startIndex; i < displaySetting.Channels.Count; i++)
        {
            SetChannelColor(displaySetting, i, color);
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored, so a three-color scheme on a two-channel image sets only
    /// channels 0 and 1.
    /// </summary>
    static void SetChannelColor(DisplaySetting displaySetting, int index, Color color)
    {
        if (index < 0 || index >= displaySetting.Channels.Count)
        {
            return;
        }
        displaySetting.Channels[index].ColorMode = ChannelColorModes.Custom;
        displaySetting.Channels[index].Color = color;
    }

    /// <summary>
    /// Filled once, on the first ApplySelection that finds a live owner, and never cleared. Custom
    /// therefore always restores the colors from before the first scheme.
    /// </summary>
    List<Color> savedColors = new List<Color>();
    void ApplySelection(QuickColorSetupMode mode)
    {
        DisplaySetting displaySetting = owner.Target as DisplaySetting;

        if (displaySetting == null)
        {
            return;
        }
        SaveCurrentColors(displaySetting);
        switch (mode)
        {
            // In every three-color scheme, channels beyond the third are set to white. BGR gives
            // channel 0 blue and channel 2 red, while GRB gives channel 0 lime and channel 1 red.
            case QuickColorSetupMode.BGR:
                SetChannelColor(displaySetting, 2, Colors.Red);
                SetChannelColor(displaySetting, 1, Colors.Lime);
                SetChannelColor(displaySetting, 0, Colors.Blue);
                SetChannelColors(displaySetting, 3, Colors.White);
                break;
            case QuickColorSetupMode.Gray:
                SetChannelColors(displaySetting, 0, Colors.White);
                break;
            case QuickColorSetupMode.GRB:
                SetChannelColor(displaySetting, 1, Colors.Red);
                SetChannelColor(displaySetting, 0, Colors.Lime);
                SetChannelColor(displaySetting, 2, Colors.Blue);
                SetChannelColors(displaySetting, 3, Colors.White);
                break;
            case QuickColorSetupMode.RGB:
                SetChannelColor(displaySetting, 0, Colors.Red);
                SetChannelColor(displaySetting, 1, Colors.Lime);
                SetChannelColor(displaySetting, 2, Colors.Blue);
                SetChannelColors(displaySetting, 3, Colors.White);
                break;
            case QuickColorSetupMode.Dye:
                for (int i = 0; i < displaySetting.Channels.Count; i++)
                {
                    displaySetting.Channels[i].ColorMode = ChannelColorModes.Dye;
                    displaySetting.Channels[i].Color = displaySetting.Channels[i].OriginalColor;
                }
                break;
            case QuickColorSetupMode.Palette:
                if (!string.IsNullOrEmpty(referencePaletteName))
                {
                    ImagePalette imagePalette = ImagePaletteManager.Instance.TryOpen(referencePaletteName);
                    if (imagePalette != null)
                    {
                        // Picks evenly spaced palette entries from the middle of each slice. With
                        // 256 entries and 3 channels the step is 85, and the channels use entries
                        // 42, 127 and 212. With fewer entries than channels the step is 0, so
                        // every channel uses entry 0.
                        int channelCount = displaySetting.Channels.Count;
                        int lutOffsetStep = channelCount == 0 ? 0 : imagePalette.Items.Length / channelCount;
                        int lutOffset = lutOffsetStep / 2;

                        for (int i = 0; i < displaySetting.Channels.Count; i++)
                        {
                            lutOffset = Math.Min(lutOffset, imagePalette.Items.Length - 1);
                            displaySetting.Channels[i].ColorMode = ChannelColorModes.Color;
                            ImagePalette.PaletteEntry entry = imagePalette.Items[lutOffset];
                            displaySetting.Channels[i].Color = Color.FromRgb(entry.Red, entry.Green, entry.Blue);
                            lutOffset += lutOffsetStep;
                        }
                    }
                }
                break;
            // Only the color mode changes; each channel's color stays as it was.
            case QuickColorSetupMode.None:
                for (int i = 0; i < displaySetting.Channels.Count; i++)
                {
                    displaySetting.Channels[i].ColorMode = ChannelColorModes.None;
                }
                break;
            // Restores colors by index and marks each restored channel Custom. Channels beyond the
            // number of saved colors are left unchanged.
            case QuickColorSetupMode.Custom:
                for (int i = 0; i < savedColors.Count; i++)
                {
                    SetChannelColor(displaySetting, i, savedColors[i]);
                }
                break;
        }
    }

    /// <summary>
    /// Runs before every scheme, but records colors only when nothing has been saved yet.
    /// </summary>
    void SaveCurrentColors(DisplaySetting displaySetting)
    {
        if (savedColors.Count == 0)
        {
            for (int i = 0; i < displaySetting.Channels.Count; i++)
            {
                savedColors.Add(displaySetting.Channels[i].Color);
            }
        }
    }
}
