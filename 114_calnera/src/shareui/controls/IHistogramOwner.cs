/*
 * Marks a type that holds a HistogramDisplayData instance which can be read and replaced.
 */
using calnera.shareui.controls.histogram;

namespace calnera.shareui.controls
{
    public interface IHistogramOwner
    {
        HistogramDisplayData Histogram
        {
            get;
            set;
        }
    }
}
