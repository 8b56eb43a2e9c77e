/*
 * View items for the license dialog. A license manager owns licenses, and each license holds its
 * parsed products and the module list derived from them. A license's state flags and display
 * strings are computed from its modules and manager. UnknownLicenseViewItem represents a license
 * known only by its id, treated as local with no modules.
 */
using Newtonsoft.Json;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Product item for license management list
    /// </summary>
    [DebuggerDisplay("{" + nameof(Hostname) + "}")]
    [System.Reflection.Obfuscation]
    public class LicenseManagerViewItem
    {
        public string Id { get; set; }

        public string Hostname { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// Without this, serializing a license through its Manager would lead back to the same
        /// license.
        /// </summary>
        [JsonIgnore]
        public List<LicenseViewItem> Licenses { get; set; }
    }

    /// <summary>
    /// License item for license management list
    /// </summary>
    [DebuggerDisplay("{" + nameof(Id) + "}")]
    [System.Reflection.Obfuscation]
    public class LicenseViewItem
    {
        public string Id { get; set; }

        public LicenseManagerViewItem Manager { get; set; }

        public bool IsUSB { get; set; }

        /// <summary>
        /// Local means the manager's IP is the loopback address; a license without a manager counts
        /// as remote.
        /// </summary>
        public bool IsLocal => Manager?.IP == "127.0.0.1";

        public bool IsTemporary => Modules.Any(p => p.Temporary);

        public bool IsExpired => Modules.Any(p => p.Expired);

        /// <summary>
        /// All over an empty module list is true, so a license with no modules counts as usable
        /// while the Any-based flags are false.
        /// </summary>
        public bool IsUsbale => Modules.All(p => p.Usable);

        public bool IsCloned => Modules.Any(p => p.IsCloned);

        public bool IsTrialVersion { get; set; }

        public bool IsLastUsed { get; set; }

        /// <summary>
        /// Builds a tag list in parentheses, such as "(Active, USB)"; returns null when no tag
        /// applies.
        /// </summary>
        public virtual string? AdditionalInfo
        {
            get
            {
                var settings = new List<string>();
                if (IsLastUsed)
                {
                    settings.Add("Active");
                }
                if (IsTemporary)
                {
                    // Temporary licenses show as trial or as time limited, depending on
                    // IsTrialVersion.
                    settings.Add(IsTrialVersion ? "Trial" : "Time limited");
                }
                if (!IsUsbale)
                {
                    settings.Add("Invalid");
                }
                if (IsExpired)
                {
                    settings.Add("Expired");
                }
                if (IsCloned)
                {
                    settings.Add("Cloned");
                }
                if (IsUSB)
                {
                    settings.Add("USB");
                }
                if (!IsLocal)
                {
                    settings.Add("on " + Manager.Hostname + ", " + Manager.IP);
                }
                return settings.Count > 0 ? "(" + string.Join(", ", settings) + ")" : null;
            }
        }

        public virtual string? ProductInfo
        {
            get
            {
                return string.Join(", ", Modules.Select(p => p.Name));
            }
        }

        public List<LicensedModuleViewItem> Modules { get; set; } = new List<LicensedModuleViewItem>();

        public List<LicensedProductViewItem> Products { get; set; } = new List<LicensedProductViewItem>();
    }

    [System.Reflection.Obfuscation]
    class UnknownLicenseViewItem : LicenseViewItem
    {
        public UnknownLicenseViewItem(string id)
        {
            Id = id;
            Modules = new List<LicensedModuleViewItem>();
            // The loopback manager makes this item count as local when the list is sorted.
            Manager = new LicenseManagerViewItem() { IP = "127.0.0.1" };
        }

        public override string? AdditionalInfo
        {
            get
            {
                return null;
            }
        }

        public override string? ProductInfo
        {
            get
            {
                return "no information available";
            }
        }
    }
}
