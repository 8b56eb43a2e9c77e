/*
 * Settings versions form a chain through Upgrade, which returns the next version or null at the
 * newest; UpgradeToLatest follows the chain to its end and casts the result to T.
 */
using System;

namespace calnera.analysis.core
{
    public abstract class SettingsObject
    {
        public abstract SettingsObject? Upgrade();

        public static T UpgradeToLatest<T>(SettingsObject settings) where T : SettingsObject
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            SettingsObject? upgraded;
            while ((upgraded = settings.Upgrade()) != null)
            {
                settings = upgraded;
            }
            return (T)settings;
        }
    }
}
