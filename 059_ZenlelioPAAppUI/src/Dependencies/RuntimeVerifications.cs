/*
 * Verify throws if any message box button style cannot be found in application resources.
 */
using Zenlelio.PA.App.UI.Converters;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public static class RuntimeVerifications
    {
        public static void Verify()
        {
            MessageBoxCommandToStyleConverter.EnsureAllStylesExist();
        }
    }
}
