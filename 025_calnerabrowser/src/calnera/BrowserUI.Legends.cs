using calnera.browser;

namespace calnera
{
    public static partial class BrowserUI
    {
        /// <summary>The colour legends of the viewers.</summary>
        public static LegendsManager LegendsManager { get; } = new LegendsManager();
    }
}
