/*
 * Groups the PixelInfo values for one position and formats them as text. Up to eight entries are
 * joined with ";" using each entry's own text. Above eight, only the largest value among gray,
 * complex and BGR pixels is shown, with the short name of the channel that holds it. Clone copies
 * the list entry by entry.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Zenlelio.Micro.Imaging.View;
public class PixelInfoGroup : List<PixelInfo>
{
    public override string ToString()
    {
        // Summary example: nine Gray16 entries peaking at 4095 on a channel whose ShortName is
        // "488" give "4095 (488 nm)". Ties keep the first entry, since only a strictly larger
        // value replaces the maximum.
        if (Count > 8)
        {
            // Starting at -1 means that, when no entry has a supported pixel type, the text is "-1
            // (Unknown nm)". Other pixel types are skipped.
            double maxValue = -1;
            PixelInfo maxInfo = null;
            foreach (PixelInfo info in this)
            {
                if (info.Pixel is Gray16Pixel)
                {
                    Gray16Pixel pixel = (Gray16Pixel)info.Pixel;
                    if (pixel.Value > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.Value;
                    }
                }
                else if (info.Pixel is Gray8Pixel)
                {
                    Gray8Pixel pixel = (Gray8Pixel)info.Pixel;
                    if (pixel.Value > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.Value;
                    }
                }
                else if (info.Pixel is Gray32FloatPixel)
                {
                    Gray32FloatPixel pixel = (Gray32FloatPixel)info.Pixel;
                    if (pixel.Value > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.Value;
                    }
                }
                else if (info.Pixel is Gray64ComplexFloatPixel)
                {
                    Gray64ComplexFloatPixel pixel = (Gray64ComplexFloatPixel)info.Pixel;
                    // Complex pixels are ranked by Abs(), and Bgr24 and Bgr48 pixels by their
                    // ToByte and ToUInt16 values. All of them are compared as doubles against the
                    // same running maximum.
                    if (pixel.Abs() > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.Abs();
                    }
                }
                else if (info.Pixel is Bgr24Pixel)
                {
                    Bgr24Pixel pixel = (Bgr24Pixel)info.Pixel;
                    if (pixel.ToByte() > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.ToByte();
                    }
                }
                else if (info.Pixel is Bgr48Pixel)
                {
                    Bgr48Pixel pixel = (Bgr48Pixel)info.Pixel;
                    if (pixel.ToUInt16() > maxValue)
                    {
                        maxInfo = info;
                        maxValue = pixel.ToUInt16();
                    }
                }
            }
            // F0 rounds to a whole number, so a float maximum of 12.6 prints as 13.
            return maxValue.ToString("F0") + " (" + ((maxInfo == null) ? "Unknown" : maxInfo.ChannelSetting.ShortName) + " nm)";
        }
        else
        {
            StringBuilder sb = new StringBuilder();
            foreach (PixelInfo info in this)
            {
                if (sb.Length > 0)
                {
                    sb.AppendFormat(";");
                }
                sb.Append(info.ToString());
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// The list itself is new, and each entry is whatever PixelInfo.Clone returns.
    /// </summary>
    public PixelInfoGroup Clone()
    {
        PixelInfoGroup ret = new PixelInfoGroup();
        foreach (PixelInfo info in this)
        {
            ret.Add(info.Clone());
        }
        return ret;
    }
}
