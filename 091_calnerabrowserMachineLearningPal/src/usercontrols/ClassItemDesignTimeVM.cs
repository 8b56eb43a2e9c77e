/*
 * Builds a class item view model preset with fixed sample values and a design-time command site,
 * then sets visibility on and colour cyan.
 */
using System.Windows.Media;
using calnera.browser.MachineLearningPalette.viewmodels;

namespace calnera.browser.MachineLearningPalette.usercontrols {
    public class ClassItemDesignTimeVM : ClassItemViewModel
    {
        public ClassItemDesignTimeVM()
            : base("My new ML Class", 0, new DesignTimeCommandSite(), false)
        {
            IsVisible = true;
            Color = Colors.Cyan;
        }
    }
}
