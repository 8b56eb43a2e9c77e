/*
 * Reads the licenses the license helper reports and keeps the record of the last chosen license.
 * LoadNoThrow parses the helper's XML into managers, licenses, products and features and drops
 * empty levels. It then derives each license's module list from a fixed table of feature ids and
 * returns only licenses that have modules. GetLastUsedLicenseInfo and SetLastUsedLicenseInfo read
 * and write a small JSON file in the data folder holding the license id, the lock flag and a
 * serialized copy of the license item. Each public method catches failures in its work and falls
 * back to an empty or null result.
 */
using static calnera.Browser;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace calnera.shareui.dialogs
{
    internal class LicenseSelectionModelFactory
    {
        /// <summary>
        /// The file lives in the folder resolved by LocationService.ResolveDataPath.
        /// </summary>
        const string LicenseFileName = "license.json";

        public static bool GetLastUsedLicenseInfo(out string? licenseId, out bool? lockToLicense, out LicenseViewItem? viewItem)
        {
            try
            {
                var licPath = LocationService.ResolveDataPath(LicenseFileName);
                // A missing file returns false with all outputs null.
                if (File.Exists(licPath))
                {
                    var json = JObject.Parse(File.ReadAllText(licPath));
                    licenseId = (string?)json.GetValue("id");
                    // The cast throws when "lock" is absent or null; the outer catch then resets
                    // all outputs and returns false.
                    lockToLicense = (bool)json.GetValue("lock");
                    try
                    {
                        // A malformed "info" part only drops the item; the id and lock flag are
                        // still returned.
                        viewItem = json.GetValue("info")?.ToObject<LicenseViewItem>();
                    }
                    catch
                    {
                        viewItem = null;
                    }
                    return true;
                }
            }
            catch { }
            licenseId = null;
            lockToLicense = null;
            viewItem = null;
            return false;
        }

        public static void SetLastUsedLicenseInfo(LicenseViewItem? licenseViewItem, bool lockToLicense)
        {
            try
            {
                // A null item is written with a null id and null info.
                var json = new JObject(
                    new JProperty("id", licenseViewItem?.Id),
                    new JProperty("lock", lockToLicense),
                    new JProperty("info", licenseViewItem == null ? null : JObject.FromObject(licenseViewItem))
                );
                // Overwrites any previous record; write failures are ignored.
                File.WriteAllText(LocationService.ResolveDataPath(LicenseFileName), json.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Collects licensable features (and the product context they belong to)
        /// </summary>
        public static List<LicenseViewItem> LoadNoThrow()
        {
            try
            {
                var xml = XDocument.Parse(imagecore.license.LicenseHelper.GetLicenseManagerInfo());
                // Managers left without any license after parsing are dropped here.
                var managers = xml.Root!.Elements("license_manager")
                    .Select(ParseManager)
                    .Where(m => m.Licenses.Any()).ToList();
                // A license is marked as trial if any of its product ids or feature ids is in
                // these lists.
                var trialProductIds = new[] { 76, 77, 78, 79, 80, 82, 84, 87 };
                var trialFeatureIds = new[] { 111 };

                // Only features whose ids appear in this table become modules; the value is the
                // module's display name.
                var licensableFeatures = new Dictionary<int, string>()
                {
                    { 2, "calnera Pro" },
                    { 44, "Microscopy Copilot" },
                    { 43, "Deep Learning Trainer" },
                    { 42, "Tracing" },
                    { 10, "Base" },
                    { 41, "Volume Fusion" },
                    { 40, "Import/Export Objects" },
                    { 39, "Batch Analysis" },
                    { 37, "Tracking & Lineage" },
                    { 36, "Analysis" },
                    { 20, "Visualization Plus" }
                };
                // Modules are deduplicated by feature id. Distinct keeps the first one, so when
                // two products carry the same feature, the module takes the earlier product's
                // clone state.
                var moduleStateComparer = EqualityComparer<LicensedModuleViewItem>.Create((m1, m2) => m1.Id == m2.Id, m => m.Id);
                foreach (var license in managers.SelectMany(m => m.Licenses))
                {
                    license.IsTrialVersion = license.Products.Any(m => trialProductIds.Contains(m.Id)) || license.Products.Any(p => p.Features.Any(f => trialFeatureIds.Contains(f.Id)));
                    // Each matching feature of each product becomes one module; the list is
                    // deduplicated and sorted by id.
                    license.Modules = license.Products
                        .SelectMany(product => product.Features.Where(f => licensableFeatures.ContainsKey(f.Id)).Select(f => new { f, product }))
                        .Select(x => new LicensedModuleViewItem()
                        {
                            Id = x.f.Id,
                            Name = licensableFeatures[x.f.Id],
                            Features = x.f,
                            IsCloned = x.product.IsCloned
                        })
                        .Distinct(moduleStateComparer)
                        .OrderBy(m => m.Id)
                        .ToList();
                }

                // Licenses with none of the tabled features are left out.
                return managers.SelectMany(m => m.Licenses).Where(lic => lic.Modules.Count > 0).ToList();
            }
            catch (Exception ex)
            {
                // Any parsing failure is logged and yields an empty list, which the dialog treats
                // as having no licenses.
                LogManager.GetLogger<LicenseSelectionModelFactory>().Error("License feature collection failed", ex);
                return new List<LicenseViewItem>();
            }
        }

        private static LicenseManagerViewItem ParseManager(XElement xElement)
        {
            // Licenses without any product that has features are dropped.
            var licenses = xElement.Elements("hasp").Select(ParseLicense).Where(lic => lic.Products.Any()).ToList();
            var manager = new LicenseManagerViewItem()
            {
                Id = (string)xElement.Attribute("id"),
                IP = (string)xElement.Attribute("ip"),
                Hostname = (string)xElement.Attribute("hostname"),
                Licenses = licenses
            };
            // Each license is linked back to its manager, because IsLocal and AdditionalInfo read
            // the manager's IP and hostname.
            foreach (var license in licenses)
            {
                license.Manager = manager;
            }
            return manager;
        }

        private static LicenseViewItem ParseLicense(XElement xElement)
        {
            var products = xElement.Elements("product").Select(ParseProduct).Where(product => product.Features.Any()).ToList();
            return new LicenseViewItem()
            {
                Id = (string)xElement.Attribute("id"),
                IsUSB = (string)xElement.Attribute("type") == "HASP-HL",
                Products = products
            };
        }

        private static LicensedProductViewItem ParseProduct(XElement xElement)
        {
            var features = xElement.Elements("feature").Select(ParseFeature).ToList();
            // A product counts as cloned only when it is clone protected and its fingerprint
            // change is reported as cloned.
            var isClone = (string)xElement.Attribute("clone_protected") == "true" && (string)xElement.Attribute("fingerprint_change") == "cloned";
            return new LicensedProductViewItem()
            {
                Id = (int)xElement.Attribute("id"),
                Name = (string)xElement.Attribute("name"),
                IsCloned = isClone,
                Features = features
            };
        }

        private static LicenseFeatureViewItem ParseFeature(XElement xElement)
        {
            // The explicit casts throw on a missing id, expired or usable attribute; LoadNoThrow's
            // catch then returns an empty list for the whole load.
            return new LicenseFeatureViewItem()
            {
                Id = (int)xElement.Attribute("id"),
                Expired = (bool)xElement.Attribute("expired"),
                Usable = (bool)xElement.Attribute("usable"),
                LicenseType = (string)xElement.Attribute("license_type")
            };
        }
    }
}
