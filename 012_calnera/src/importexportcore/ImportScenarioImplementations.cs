/*
 * Implements the concrete import scenarios as a single-input branch and a multi-input branch.
 * SingleFileImportScenario prepares the one import info: it attaches operators, finds or creates
 * the first output and its target scope, and settles that scope's name and pixel type. It then
 * hands off to a subclass's protected Run or DryRun, which calls a SingleFileImport routine.
 * Multi-input scenarios pass the whole problem straight to MultiFileImport routines and fill their
 * display title and description per problem in CreateInstance. After a real run, scenarios add
 * option keys for auto color range and, for sparse or stitched imports, for blending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.MediaHandler;
using calnera.browser.importexport;

namespace importexportcore
{
    /// <summary>
    /// Handles problems with one import info. Subclasses supply only the layout-specific import
    /// call, and the public Run and DryRun here prepare the output and scope that call writes into.
    /// </summary>
    public abstract class SingleFileImportScenario : ImportScenario
    {


        /// <summary>
        /// Called by the public Run with the single import info, the first output, the target
        /// file's default scope index and the target file's Translation.
        /// </summary>
        protected abstract void Run(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation);

        /// <summary>
        /// Preview counterpart of the protected Run. A null result is allowed, as DefaultScenario
        /// returns for sparse input.
        /// </summary>
        protected abstract ImportScopeInfo DryRun(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation);

        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            ImportExportDefinition ied = importProblem.ImportDefinition;
            // The problem's operator list is attached to the definition root before any import
            // routine runs, replacing whatever list the root held.
            ied.Root.Operators = importProblem.OperatorList;

            OutputImageLocator oil = null;
            // Only the first output is used. One is created from the problem when the definition
            // has none, so a later call on the same definition reuses it.
            if (ied.Outputs.Count == 0)
            {
                oil = importexportcore.util.SingleFileImport.CreateOutputImageLocator(importProblem);
                ied.Outputs.Add(oil);
            }
            else oil = ied.Outputs[0];

            // Precondition: ImportInfoList holds at least one entry, because index 0 of an empty
            // list throws. The single-file Matches methods require exactly one entry.
            ImportScopeInfo importInfo = importProblem.ImportInfoList[0];

            // An existing scope at the default target index is reused and only refreshed through
            // CopyAttributes, so its index and identifier are not reset.
            IEDScope scope = oil.GetScope(importProblem.TargetFile.DefaultTargetScope);
            if (scope == null)
            {
                // A new scope takes its attributes from the import info, and its index and
                // identifier from the default target scope number; for example, index 0 gives
                // identifier "0".
                scope = new IEDScope(importProblem.ImportDefinition);
                scope.CopyAttributes(importInfo);
                scope.IEDIndex = importProblem.TargetFile.DefaultTargetScope;
                scope.Identifier = importProblem.TargetFile.DefaultTargetScope.ToString();
                importexportcore.util.SingleFileImport.SetOutputScopeName(scope, importInfo, new HashSet<string>());

                // The new scope is added to the output so that the later GetScope call, the
                // subclass and the auto color range check all see it.
                oil.AllScopes.Add(scope);
            }
            else scope.CopyAttributes(importInfo);

            // Pixel type precedence runs import info, then the target file, then the target scope,
            // and Auto means no override at each level. For example, an Int16 source with a
            // Float32 target file and an Auto target scope ends as Float32.
            if (importProblem.TargetFile.PixelType != calnera.MediaHandler.PixelType.Auto)
            {
                scope.PixelType = importProblem.TargetFile.PixelType;
            }

            var targetScopeInfo = importProblem.TargetFile.FindScope(scope.IEDIndex);
            if (targetScopeInfo != null)
            {
                // A null or empty name in the target file's scope info keeps the name already on
                // the scope.
                if (!String.IsNullOrEmpty(targetScopeInfo.Name))
                {
                    scope.Name = targetScopeInfo.Name;
                }
                if (targetScopeInfo.PixelType != calnera.MediaHandler.PixelType.Auto)
                {
                    scope.PixelType = targetScopeInfo.PixelType;
                }
            }

            Run(importInfo, oil, importProblem.TargetFile.DefaultTargetScope, importProblem.TargetFile.Translation);

            // This is added after the subclass import so that the check sees the scopes and pixel
            // types left in the outputs.
            AddAutoColorRangeAction(ied);

            return true;
        }

        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            // Single-file scenarios decline sparse files here; DefaultScenario overrides Matches
            // and has its own sparse branch.
            if (importProblem.hasSparseFile)
                return false;

            return importProblem.ImportInfoList.Count == 1;
        }

        /// <summary>
        /// Mirrors Run, but starts a new scope from a cleared scope list, taking index, identifier
        /// and name from the target scope info. The outputs are cleared afterwards so the preview
        /// leaves nothing in the definition. When FindScope returns no scope for the default index,
        /// the default index is used as in Run.
        /// </summary>
        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            ImportExportDefinition ied = importProblem.ImportDefinition;
            // This is the same preparation as Run, so the preview reflects the operators, the
            // output and the scope settings.
            ied.Root.Operators = importProblem.OperatorList;

            OutputImageLocator oil = null;
            if (ied.Outputs.Count == 0)
            {
                oil = importexportcore.util.SingleFileImport.CreateOutputImageLocator(importProblem);
                ied.Outputs.Add(oil);
            }
            else oil = ied.Outputs[0];

            ImportScopeInfo importInfo = importProblem.ImportInfoList[0];

            IEDScope scope = oil.GetScope(importProblem.TargetFile.DefaultTargetScope);
            if (scope == null)
            {
                // This is reached only when no scope sits at the default index, and any other
                // scopes already in this output are dropped.
                oil.AllScopes.Clear();
                var targetScopeInfo = importProblem.TargetFile.FindScope(importProblem.TargetFile.DefaultTargetScope);

                scope = new IEDScope(importProblem.ImportDefinition);
                scope.CopyAttributes(importInfo);
                if (targetScopeInfo != null)
                {
                    scope.IEDIndex = targetScopeInfo.Index;
                    scope.Identifier = targetScopeInfo.Identifier;
                    scope.Name = targetScopeInfo.Name;
                }
                else
                {
                    scope.IEDIndex = importProblem.TargetFile.DefaultTargetScope;
                    scope.Identifier = importProblem.TargetFile.DefaultTargetScope.ToString();
                }
                importexportcore.util.SingleFileImport.SetOutputScopeName(scope, importInfo, new HashSet<string>());

                oil.AllScopes.Add(scope);
            }
            else scope.CopyAttributes(importInfo);

            if (importProblem.TargetFile.PixelType != calnera.MediaHandler.PixelType.Auto)
            {
                scope.PixelType = importProblem.TargetFile.PixelType;
            }

            // The overrides follow the same order as in Run: the target file's pixel type first,
            // then the target scope's name and pixel type when they are set.
            var scopeInfo = importProblem.TargetFile.FindScope(scope.IEDIndex);
            if (scopeInfo != null)
            {
                if (!String.IsNullOrEmpty(scopeInfo.Name))
                {
                    scope.Name = scopeInfo.Name;
                }
                if (scopeInfo.PixelType != calnera.MediaHandler.PixelType.Auto)
                {
                    scope.PixelType = scopeInfo.PixelType;
                }
            }

            // The result may be null, as for a sparse source in DefaultScenario, and it is
            // returned unchanged.
            var result = DryRun(importInfo, oil, importProblem.TargetFile.DefaultTargetScope, importProblem.TargetFile.Translation);

            ied.Outputs.Clear();

            return result;
        }
    }

    /// <summary>
    /// Base for problems with several import infos; subclasses pass the whole problem to
    /// MultiFileImport.
    /// </summary>
    public abstract class MultiScopeImportScenario : ImportScenario
    {
        /// <summary>
        /// Requires no sparse file and at least two import infos. ScopesAsChannels, ScopesAsScopes
        /// and StitchWellFields override this check.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            return importProblem.ImportInfoList.Count > 1;
        }
    }

    public class DefaultScenario : SingleFileImportScenario
    {
        public DefaultScenario()
        {
            this.Id = "Default";
            this.Name = "Import as is";
            this.Description = "The image(s) will be imported as defined in the input file(s).";
            this.ImageKey = "default";
            this.IsCommon = true;
        }
        /// <summary>
        /// Requires exactly one import info whose ambiguousStructure is false; ambiguous inputs are
        /// left to the planes, frames or channels scenarios. Unlike its single-file siblings, it
        /// does not reject sparse files.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.ImportInfoList.Count != 1) return false;

            return !importProblem.ImportInfoList[0].ambiguousStructure;
        }

        protected override void Run(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            // Only sparse input gets both the enable-blending and check-blending options.
            // Non-sparse input is imported as is without either option.
            if (source.isSparseFile)
            {
                importexportcore.util.SingleFileImport.ImportSparseFile(source, target, targetScope, false, targetTranslation);

                AddEnableBlendingAction(target.Definition);
                AddCheckBlendingAction(target.Definition);
            }
            else
            {
                importexportcore.util.SingleFileImport.ImportFileAsIs(source, target, targetScope, targetTranslation);
            }
        }

        protected override ImportScopeInfo DryRun(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            // Sparse input gets no preview, so callers receive null.
            if (source.isSparseFile)
            {
                return null;
            }
            return importexportcore.util.SingleFileImport.ImportFileAsIsDryRun(source, target, targetScope, targetTranslation);
        }
    }

    public class ImagesAsPlanesScenario : SingleFileImportScenario
    {

        public ImagesAsPlanesScenario()
        {
            this.Id = "SingleZ";
            this.Name = "Plane series";
            this.Description = "All 2D images from the input file will be imported and get aligned along the vertical z-axis of the import result as planes.";
            this.ImageKey = "planes";
            this.IsCommon = true;
        }

        /// <summary>
        /// Matches exactly the same problems as ImagesAsFramesScenario: one non-sparse import info
        /// whose structure is ambiguous. Both scenarios therefore match together.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            if (importProblem.ImportInfoList.Count != 1) return false;
            return importProblem.ImportInfoList[0].ambiguousStructure;
        }

        protected override void Run(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            importexportcore.util.SingleFileImport.ImportFileAsPlaneStack(source, target, targetScope, targetTranslation);
        }

        protected override ImportScopeInfo DryRun(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            return importexportcore.util.SingleFileImport.ImportFileAsPlaneStackDryRun(source, target, targetScope, targetTranslation);
        }
    }

    public class ImagesAsFramesScenario : SingleFileImportScenario
    {

        public ImagesAsFramesScenario()
        {
            this.Id = "SingleT";
            this.Name = "Time series";
            this.Description = "All 2D images from the input file will be imported and get aligned along the time-axis of the import result as time points.";
            this.ImageKey = "frames";
            this.IsCommon = true;
        }

        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            if (importProblem.ImportInfoList.Count != 1) return false;
            return importProblem.ImportInfoList[0].ambiguousStructure;
        }

        protected override void Run(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            importexportcore.util.SingleFileImport.ImportFileAsFrameStack(source, target, targetScope, targetTranslation);
        }

        protected override ImportScopeInfo DryRun(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            return importexportcore.util.SingleFileImport.ImportFileAsFrameStackDryRun(source, target, targetScope, targetTranslation);
        }
    }

    /// <summary>
    /// IsCommon is not set, so it stays false, unlike the planes and frames variants.
    /// </summary>
    public class ImagesAsChannelsScenario : SingleFileImportScenario
    {

        public ImagesAsChannelsScenario()
        {
            this.Id = "SingleC";
            this.Name = "Channel series";
            this.Description = "All 2D images from the input file will be imported as separate channels.";
            this.ImageKey = "channels";
        }

        /// <summary>
        /// Adds to the planes and frames condition: asOneChannel must be off, and the images must
        /// lie along exactly one of planes or frames with a single channel.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            if (importProblem.ImportInfoList.Count != 1) return false;

            if (!importProblem.ImportInfoList[0].ambiguousStructure) return false;

            if (importProblem.asOneChannel) return false;

            ImportScopeInfo importInfo = importProblem.ImportInfoList[0];
            if (!importInfo.ambiguousStructure) return false;

            // Example: channels 1, planes 1, frames 5 matches. Channels 1, planes 3, frames 4 does
            // not, and neither does any input with more than one channel.
            if ((importInfo.channels == 1)
                && (importInfo.planes == 1)
                && (importInfo.frames > 1))
                return true;

            if ((importInfo.channels == 1)
                && (importInfo.frames == 1)
                && (importInfo.planes > 1))
                return true;

            return false;
        }

        protected override void Run(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            importexportcore.util.SingleFileImport.ImportFileAsChannelStack(source, target, targetScope, targetTranslation);
        }

        protected override ImportScopeInfo DryRun(ImportScopeInfo source,
            OutputImageLocator target, int targetScope,
            System.Drawing.Point targetTranslation)
        {
            return importexportcore.util.SingleFileImport.ImportFileAsChannelStackDryRun(source, target, targetScope, targetTranslation);
        }
    }

    /// <summary>
    /// The prototype leaves Name and Description unset; CreateInstance fills them from the problem.
    /// </summary>
    public class ScopesAsPlanesScenario : MultiScopeImportScenario
    {
        public ScopesAsPlanesScenario()
        {
            this.Id = "MultiZ";
            this.ImageKey = "planes";
            this.IsCommon = true;
        }

        /// <summary>
        /// The whole problem goes to MultiFileImport, then auto color range is checked against the
        /// outputs that call produced.
        /// </summary>
        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            importexportcore.util.MultiFileImport.importAsFileToPlaneStack(importProblem);

            AddAutoColorRangeAction(importProblem.ImportDefinition);

            return true;
        }


        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            return importexportcore.util.MultiFileImport.importAsFileToPlaneStackDryRun(importProblem);
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            // Text is set on the clone, so the registered prototype keeps its unset Name. For
            // example, Z-stack inputs give the title "Z-stacks as planes".
            ImportScenario scenario = base.CreateInstance(importProblem);
            string titleFormat = "{0} as planes";
            string messageFormat = "All {0} will be imported as planes along the vertical z-axis.";
            importexportcore.ImportScenarioText.AdjustScenario(scenario,
                importProblem, titleFormat, messageFormat);
            return scenario;
        }
    }

    public class ScopesAsFramesScenario : MultiScopeImportScenario
    {
        public ScopesAsFramesScenario()
        {
            this.Id = "MultiT";
            this.ImageKey = "frames";
            this.IsCommon = true;
        }

        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            importexportcore.util.MultiFileImport.importAsFileToFrameStack(importProblem);

            AddAutoColorRangeAction(importProblem.ImportDefinition);

            return true;
        }

        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            return importexportcore.util.MultiFileImport.importAsFileToFrameStackDryRun(importProblem);
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            // For single-plane, single-frame inputs the title becomes "Images as time points".
            ImportScenario scenario = base.CreateInstance(importProblem);
            string titleFormat = "{0} as time points";
            string messageFormat = "All {0} will be imported as time points along the time-axis.";
            importexportcore.ImportScenarioText.AdjustScenario(scenario,
                importProblem, titleFormat, messageFormat);
            return scenario;
        }
    }

    public class ScopesAsChannelsScenario : MultiScopeImportScenario
    {
        public ScopesAsChannelsScenario()
        {
            this.Id = "MultiC";
            this.ImageKey = "channels";
            this.IsCommon = false;
        }

        /// <summary>
        /// Requires at least two import infos, no sparse file, no labeled-image import and
        /// asOneChannel off.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            if (importProblem.ImportInfoList.Count < 2) return false;

            if (importProblem.AsObjects) return false;

            if (importProblem.asOneChannel) return false;

            return true;
        }

        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            importexportcore.util.MultiFileImport.importAsFileToChannelStack(importProblem);

            AddAutoColorRangeAction(importProblem.ImportDefinition);

            return true;
        }

        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            return importexportcore.util.MultiFileImport.importAsFileToChannelStackDryRun(importProblem);
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            ImportScenario scenario = base.CreateInstance(importProblem);
            string titleFormat = "{0} as channels";
            string messageFormat = "All {0} will be imported as separate channels.";
            importexportcore.ImportScenarioText.AdjustScenario(scenario,
                importProblem, titleFormat, messageFormat);
            return scenario;
        }
    }

    /// <summary>
    /// Inherits the ScopesAsScopes constructor, so it shares Id "MultiImage" and Name "Multiple
    /// image sets".
    /// </summary>
    public class ScopesAsScopesAdditionalScenario : ScopesAsScopesScenario
    {
        /// <summary>
        /// Matches only where ScopesAsScopes matches and IsValid also holds. It therefore only
        /// matches problems that StitchWellFields also matches.
        /// </summary>
        public override bool Matches(util.ImportProblem importProblem)
        {
            if (!base.Matches(importProblem))
                return false;

            if (!StitchWellFieldsScenario.IsValid(importProblem))
                return false;

            return true;
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            // When IsValid holds, as Matches requires, the base call sets the whole-plate title.
            // The next call overwrites the title with the prototype's Name, which has no
            // placeholder and so stays "Multiple image sets", and applies the generic image-set
            // message. IsCommon keeps the value the base call set.
            ImportScenario scenario = base.CreateInstance(importProblem);
            //replace Part from format string
            ImportScenarioText.AdjustScenario(scenario, importProblem, Name, m_messageFormat);
            return scenario;
        }
    }

    public class ScopesAsScopesScenario : MultiScopeImportScenario
    {
        /// <summary>
        /// The {0} placeholder receives the lowercased image noun from ImportScenarioText.
        /// </summary>
        protected const string m_messageFormat = "All {0} will be imported as separate image sets.";
        public ScopesAsScopesScenario()
        {
            this.Id = "MultiImage";
            this.Name = "Multiple image sets";
            this.ImageKey = "scopes";
            this.IsCommon = false;
        }

        /// <summary>
        /// Sparse input is accepted only when oneFile is set. Labeled-image imports and
        /// asOneChannel are excluded, and more than one import info is required.
        /// </summary>
        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            if (!importProblem.oneFile && importProblem.hasSparseFile)
                return false;

            if (importProblem.AsObjects) return false;

            if (importProblem.asOneChannel) return false;

            return importProblem.ImportInfoList.Count > 1;
        }

        /// <summary>
        /// The import routine is chosen by hasSparseFile. Only the sparse branch adds blending
        /// options, while auto color range is checked in both cases.
        /// </summary>
        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
            {
                importexportcore.util.MultiFileImport.importSparseFile(importProblem, false);

                AddCheckBlendingAction(importProblem.ImportDefinition);
                AddEnableBlendingAction(importProblem.ImportDefinition);
            }
            else
            {
                importexportcore.util.MultiFileImport.importAsMultiScope(importProblem);
            }

            AddAutoColorRangeAction(importProblem.ImportDefinition);
            return true;
        }

        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
            {
                return importexportcore.util.MultiFileImport.importSparseFileDryRun(importProblem, false);
            }
            else
            {
                return importexportcore.util.MultiFileImport.importAsMultiScopeDryRun(importProblem);
            }
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            ImportScenario scenario = base.CreateInstance(importProblem);
            string titleFormat;
            string messageFormat;
            // With a well plate, both titles are fixed strings without a placeholder, so only the
            // description receives the noun. The whole-plate title is chosen when stitching is
            // feasible.
            if (importProblem.hasWellPlate)
            {
                if (StitchWellFieldsScenario.IsValid(importProblem))
                {
                    titleFormat = "Import whole well plate(with all fields)";
                }
                else
                {
                    titleFormat = "As image sets / well plate";
                }
                messageFormat = "All {0} will be imported as separate image sets, maintaining their well position.";
            }
            else
            {
                titleFormat = this.Name;
                messageFormat = m_messageFormat;
            }


            ImportScenarioText.AdjustScenario(scenario,
                importProblem, titleFormat, messageFormat);
            // Common exactly when oneScope is false. This is set on the clone, so the prototype is
            // unchanged.
            scenario.IsCommon = !importProblem.oneScope;
            return scenario;
        }
    }

    /// <summary>
    /// Groups well-plate fields by well and calls MultiFileImport to stitch each well's fields into
    /// one image set.
    /// </summary>
    public class StitchWellFieldsScenario : MultiScopeImportScenario
    {

        public StitchWellFieldsScenario()
        {
            this.Id = "StitchFields";
            this.Name = "Import all wells and stitch tiles (fields) together ";
            this.ImageKey = "scopes";
            this.IsCommon = false;
        }

        /// <summary>
        /// The key is the dimension id with its WellField entry removed, so fields of the same well
        /// share a key. Every scope that is not on a well plate falls into one group whose key is
        /// null.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<System.Linq.IGrouping<string, ImportScopeInfo>>
            GroupFieldsByWell(
                System.Collections.Generic.IEnumerable<ImportScopeInfo> scopeInfos)
        {
            return scopeInfos.GroupBy(scp => scp.IsOnWellPlate ? new DimensionId(
                scp.dimensionId.Where(p => p.Key != Dimension.WellField)).ToString() : null);
        }

        /// <summary>
        /// Returns false for an empty group, for fields covering under 5% of their common bounding
        /// box, or for fields that all share the first field's x and y. Otherwise it returns true.
        /// </summary>
        internal static bool IsStitchingFeasible(
            System.Collections.Generic.IEnumerable<ImportScopeInfo> group)
        {
            if (!group.Any()) return false;

            bool allFieldsNotShifted = true;
            var wellCenterX = group.First().x;
            var wellCenterY = group.First().y;
            long usedArea = 0;
            int minX = Int32.MaxValue;
            int maxX = Int32.MinValue;
            int minY = Int32.MaxValue;
            int maxY = Int32.MinValue;
            foreach (var scp in group)
            {
                if (allFieldsNotShifted)
                {
                    if (scp.x != wellCenterX || scp.y != wellCenterY)
                        allFieldsNotShifted = false;
                }
                usedArea += scp.width * scp.height;
                minX = Math.Min(minX, scp.x);
                minY = Math.Min(minY, scp.y);
                maxX = Math.Max(maxX, scp.x + scp.width);
                maxY = Math.Max(maxY, scp.y + scp.height);
            }
            // The 1L operands make the product long, so a large bounding box does not overflow
            // int. Example: two 100x100 fields at (0,0) and (100,0) give a used area of 20000 and
            // a total of 201*101 = 20301, a ratio near 0.99. Two 10x10 fields at (0,0) and
            // (1000,1000) give 200/1022121, below 0.05.
            long totalArea = (maxX - minX + 1L) * (maxY - minY + 1L);
            //how much of total area is empty?
            if (((double)usedArea / (double)totalArea) < 0.05)
                return false;//little match

            if (allFieldsNotShifted)
                return false;//fields will exactly overlay other fields

            return true;

        }

        /// <summary>
        /// Used by Matches here and by both image-set scenarios. Requires a well plate, no sparse
        /// file, no labeled-image import, asOneChannel off, and at least one group with a non-null
        /// key that passes IsStitchingFeasible.
        /// </summary>
        internal static bool IsValid(util.ImportProblem importProblem)
        {
            if (importProblem.hasSparseFile)
                return false;

            if (importProblem.AsObjects) return false;

            if (importProblem.asOneChannel) return false;

            if (!importProblem.hasWellPlate) return false;

            var groups = GroupFieldsByWell(importProblem.ImportInfoList);

            return groups.Any(grp => grp.Key != null && IsStitchingFeasible(grp));
        }

        public override bool Matches(importexportcore.util.ImportProblem importProblem)
        {
            return IsValid(importProblem);
        }

        public override bool Run(importexportcore.util.ImportProblem importProblem)
        {
            importexportcore.util.MultiFileImport.ImportWellsWithStitchedFields(importProblem);

            // Both blending options and the auto color range check are added after the stitched
            // import has filled the outputs.
            AddCheckBlendingAction(importProblem.ImportDefinition);
            AddEnableBlendingAction(importProblem.ImportDefinition);
            AddAutoColorRangeAction(importProblem.ImportDefinition);

            return true;
        }

        public override ImportScopeInfo DryRun(importexportcore.util.ImportProblem importProblem)
        {
            // The preview calls the plain multi-scope dry run rather than a stitching routine.
            return importexportcore.util.MultiFileImport.importAsMultiScopeDryRun(importProblem);
        }

        public override ImportScenario CreateInstance(
            importexportcore.util.ImportProblem importProblem)
        {
            ImportScenario scenario = base.CreateInstance(importProblem);
            string messageFormat = "All {0} that belong to the same well will be stitchted into the same image set.";
            //replace Part from format string
            ImportScenarioText.AdjustScenario(scenario, importProblem, scenario.Name, messageFormat);
            // Set on the clone only; the registered prototype stays not common.
            scenario.IsCommon = true;
            return scenario;
        }
    }
}
