/*
 * Defines the base for import scenarios. Matches decides whether a scenario fits an ImportProblem,
 * Run fills the problem's ImportExportDefinition, and DryRun returns a preview ImportScopeInfo.
 * Registered prototypes are copied per problem through CreateInstance. The protected helpers
 * record follow-up actions as option keys in the definition. AddAutoColorRangeAction reads the
 * pixel types of the output scopes, so it must run after the outputs and their scopes are filled.
 */
using System;
using calnera.MediaHandler;
using calnera.browser.importexport;
using System.Drawing;

namespace importexportcore
{
    public abstract class ImportScenario
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageKey { get; set; }
        /// <summary>
        /// CreateInstance copies members shallowly, so a clone shares this Image object with its
        /// prototype.
        /// </summary>
        public System.Drawing.Image Image { get; set; }

        /// <summary>
        /// Build a copy of this import scenario, specifically
        /// for the latest import problem.
        /// </summary>
        public virtual ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            // Override this is if you need to do more than a vanilla .Clone()!
            return this.MemberwiseClone() as ImportScenario;
        }

        /// <summary>
        /// Subclasses set this in their constructors, and some CreateInstance overrides change it
        /// on the clone only.
        /// </summary>
        public bool IsCommon { get; set; }

        /// <summary>
        /// Returns a new DefaultScenario on each call, apart from the shared
        /// SimpleImportScenarios.Default instance.
        /// </summary>
        public static ImportScenario CreateDefaultScenario()
        {
            return new DefaultScenario();
        }

        protected void AddAutoColorRangeAction(ImportExportDefinition ied)
        {
            if (IsAutoColorRangeRequired(ied))
            {
                ied.Options.Add("calnera.browser.importexportcore.autocolorrange", null);
            }
        }

        protected void AddEnableBlendingAction(ImportExportDefinition ied)
        {
            ied.Options.Add("calnera.browser.importexportcore.blending", null);
        }

        protected void AddCheckBlendingAction(ImportExportDefinition ied)
        {
            ied.Options.Add("calnera.browser.importexportcore.checkblending", null);
        }

        /// <summary>
        /// Returns true only when all three hold: the auto color range preference is on, the
        /// definition is not a labeled-image import, and some scope in some output is Int16 or
        /// Float32. Other pixel types, or no scopes at all, give false.
        /// </summary>
        protected virtual bool IsAutoColorRangeRequired(ImportExportDefinition ied)
        {
            if (!calnera.Browser.PreferencesService.getBrowserPreferences().getPreferencesNode("general-new_files").getBoolean("import.autocolorrange", true))
                return false;

            if (ied.Options.ContainsKey("calnera.browser.importexportcore.import-labeled-image"))
                return false;

            foreach (var oil in ied.Outputs)
                foreach (var scope in oil.AllScopes)
                {
                    if (scope.PixelType == PixelType.Int16)
                        return true;

                    if (scope.PixelType == PixelType.Float32)
                        return true;
                }
            return false;
        }

        public abstract bool Matches(importexportcore.util.ImportProblem importProblem);

        public abstract bool Run(importexportcore.util.ImportProblem importProblem);

        public abstract ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem);
    }
}
