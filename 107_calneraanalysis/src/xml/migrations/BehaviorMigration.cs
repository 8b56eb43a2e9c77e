/*
 * Rewrites a pipeline XML document's compatibility block during migration. When the preference to
 * apply old behavior is on, Run reads the JSON text under /pipeline/compatibility and adds an
 * entry for each behavior option whose Migration string equals the target version. It then writes
 * the result back, creating the element under the document root if it is missing. The version
 * handed back is the constructor's newVersion whether or not the preference is on. Behavior
 * definitions are fetched once, at construction.
 */
using calnera.analysis.core;
using calnera.analysis.preferences;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace calnera.analysis.xml.migrations
{
    public class BehaviorMigration : PipelineMigration
    {
        private readonly IReadOnlyList<BehaviorInfo> m_definitions;
        private readonly Version m_targetVersion;

        /// <summary>
        /// The base gets only oldVersion, while newVersion is kept here and returned by Run.
        /// </summary>
        public BehaviorMigration(Version oldVersion, Version newVersion)
            : base(new[] { oldVersion })
        {
            m_targetVersion = newVersion;
            m_definitions = AnalysisCore.Site.GetBehaviors();
        }

        public override void Run(XmlDocument document, SerializationContext serializationContext, out Version newVersion)
        {
            if (AnalysisPreferences.Get().ApplyOldBehaviorOnMigration)
            {
                var compatibilityElement = document.SelectSingleNode("/pipeline/compatibility") as XmlElement;

                string compatibilitySettings = compatibilityElement != null ? compatibilityElement.InnerText : null;
                compatibilitySettings = ApplyMigrations(compatibilitySettings, m_definitions, m_targetVersion.ToString());

                // ApplyMigrations returns null when nothing is left, so an absent element with no
                // matching options becomes a new, empty compatibility element.
                if (compatibilityElement == null)
                {
                    compatibilityElement = document.CreateElement("compatibility");
                    document.DocumentElement!.AppendChild(compatibilityElement);
                }

                compatibilityElement.InnerText = compatibilitySettings ?? string.Empty;
            }

            newVersion = m_targetVersion;
        }

        /// <summary>
        /// Settings that are null or not valid JSON start from an empty object. Keys already
        /// present are never overwritten. For example, {"A":1} with matching options A=2 and B=true
        /// yields {"A":1,"B":true}. The method returns null when the object ends up with no
        /// properties.
        /// </summary>
        public static string ApplyMigrations(string jsonSettings, IReadOnlyList<BehaviorInfo> definitions, string targetVersion)
        {
            JObject jsonObject;

            try
            {
                jsonObject = jsonSettings != null ? JObject.Parse(jsonSettings) : new JObject();
            }
            catch
            {
                // ignore invalid json
                jsonObject = new JObject();
            }

            var behaviorOptions = definitions
                .SelectMany(info => GetMigrationsForVersion(info, targetVersion));

            // If one behavior has two options matching the target, the first written wins, because
            // the second finds the key already present.
            foreach (var (infoName, option) in behaviorOptions)
            {
                if (!jsonObject.ContainsKey(infoName))
                {
                    jsonObject[infoName] = option.Value;
                }
            }

            if (!jsonObject.HasValues)
            {
                return null;
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Migration is compared by exact string against Version.ToString(), so a Version built as
        /// 4.5 gives "4.5" and does not match "4.5.0".
        /// </summary>
        static IEnumerable<(string, BehaviorOption)> GetMigrationsForVersion(BehaviorInfo info, string targetVersion)
        {
            return info.Options
                .Where(option => option.Migration == targetVersion)
                .Select(option => (info.Name, option));
        }
    }
}
