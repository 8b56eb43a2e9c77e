using calnera.browser.legends;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class LegendsManager
    {
        public partial class Legend
        {
            /// <summary>The track colours run along time.</summary>
            public Legend()
            {
                CurrentValueType = LegendValueType.Time;
            }

            protected override ColorGradient Colors => Gradient?.Gradient;
        }
    }
}
