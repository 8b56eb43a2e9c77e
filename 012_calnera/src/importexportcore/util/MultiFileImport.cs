/*
 * Turns the scope infos collected in an ImportProblem into pixel mappings appended to its import
 * definition. The layouts are: inputs stacked along planes, frames or channels of one target
 * scope; one target scope per input; per-well stitched scopes; or sparse-file scopes. The stacking
 * routines share one sequence: read DefaultTargetScope, create or update that output scope from
 * the first input, resolve a custom target pixel type to the largest input type, apply per-scope
 * overrides, then append one mapping per frame and plane. Each layout has a dry-run counterpart
 * that only predicts the shape of the result.
 */
using calnera.browser.importexport;
using calnera.MediaHandler;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace importexportcore.util
{
    /// <summary>
    /// Helper class to import stated in global code part of importexportcore.util.ImportProblem
    /// </summary>
    public static class MultiFileImport
    {
        /// <summary>
        /// Places each input after the previous ones along the plane axis of the default target
        /// scope, keeping frame and channel indices. With inputs of 3 and 2 planes, the first fills
        /// planes 0 to 2 and the second fills planes 3 to 4.
        /// </summary>
        public static void importAsFileToPlaneStack(ImportProblem importProblem)
        {
            List<PixelMapping> mappings = importProblem.ImportDefinition.Root.Mappings;
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            OutputImageLocator outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            List<IOperator> operatorList = importProblem.OperatorList;

            int targetScope = importProblem.TargetFile.DefaultTargetScope;

            initDefaultTargetScope(importProblem);

            // Only a custom pixel type is replaced, so a type chosen on TargetFile survives; the
            // resolved value is written back to TargetFile.
            if (importProblem.TargetFile.PixelType == PixelType.custom)
                importProblem.TargetFile.PixelType = maximumPixelType(importProblem);

            overwriteScopeAttributes(importProblem, targetScope);

            Point xyTranslation = importProblem.TargetFile.Translation;

            int outPlaneOffset = 0;
            int maxImportedChannels = 0;
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                InputImageLocator imageLocator = SingleFileImport.GetImageLocator(importProblem.ImportDefinition, info);

                int[] inChannels = SingleFileImport.ToArray(0, info.channels);

                // Index of the first mapping this input will add; that mapping is the one marked
                // to carry the input's channel settings.
                int writtenColorSettingIndex = mappings.Count;
                for (int t = 0; t < info.frames; ++t)
                {
                    for (int p = 0; p < info.planes; ++p)
                    {
                        PixelMapping mapping = SingleFileImport.CreateMapping(
                            imageLocator, info,
                            outputImageLocator, t, p, inChannels, t, p + outPlaneOffset, inChannels, targetScope, xyTranslation);
                        mapping.Operators = operatorList;
                        mappings.Add(mapping);
                    }
                }

                // Settings are applied globally only from an input with more channels than any
                // input applied before. Colour-configured inputs with 2, 3 and 3 channels mark the
                // first and second input, not the third.
                if (info.channels > maxImportedChannels && info.hasColorSettings && mappings.Count > writtenColorSettingIndex)
                {
                    mappings[writtenColorSettingIndex].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                    maxImportedChannels = info.channels;
                }

                outPlaneOffset += info.planes;
            }
        }

        /// <summary>
        /// Predicts the target shape without building mappings: planes is the sum of planes over
        /// all inputs, frames the maximum of input frames. x, y, width and height are each the separate
        /// maximum, not a bounding box.
        /// </summary>
        public static ImportScopeInfo importAsFileToPlaneStackDryRun(ImportProblem importProblem)
        {
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;

            ImportScopeInfo result = new ImportScopeInfo();
            // Because frames starts at 1, an empty list predicts one frame and zero planes.
            result.frames = 1;
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                result.x = Math.Max(result.x, info.x);
                result.y = Math.Max(result.y, info.y);
                result.width = Math.Max(result.width, info.width);
                result.height = Math.Max(result.height, info.height);
                result.channels = Math.Max(result.channels, info.channels);
                result.frames = Math.Max(result.frames, info.frames);
                result.planes += info.planes;
            }
            return result;
        }

        // whether to imports files into different frames of target scope
        public static void importAsFileToFrameStack(ImportProblem importProblem)
        {
            // Places inputs one after another along the frame axis, keeping plane and channel
            // indices: inputs with 4 and 2 frames fill frames 0 to 3 and 4 to 5. Timestamps are
            // written into the output scope only while every input so far has a start time.
            ImportExportDefinition ied = importProblem.ImportDefinition;

            List<PixelMapping> mappings = ied.Root.Mappings;
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            OutputImageLocator outputImageLocator = ied.Outputs[0];
            List<IOperator> operatorList = importProblem.OperatorList;

            int targetScope = importProblem.TargetFile.DefaultTargetScope;

            initDefaultTargetScope(importProblem);

            if (importProblem.TargetFile.PixelType == PixelType.custom)
                importProblem.TargetFile.PixelType = maximumPixelType(importProblem);

            overwriteScopeAttributes(importProblem, targetScope);

            Point xyTranslation = importProblem.TargetFile.Translation;

            int outFrameOffset = 0;
            int maxImportedChannels = 0;

            // Once an input lacks a timestamp this stays false, so neither that input nor any
            // later one writes times; earlier inputs keep what they wrote.
            bool haveTimestamps = true;
            // Read after initDefaultTargetScope, which creates the scope when it is missing,
            // provided the list and the first output are not null.
            var outputScope = (IEDScope)outputImageLocator.GetScope(targetScope);

            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                if (!info.timeStamp.HasValue)
                    haveTimestamps = false;

                InputImageLocator imageLocator = SingleFileImport.GetImageLocator(ied, info);

                int[] inChannels = SingleFileImport.ToArray(0, info.channels);

                int writtenColorSettingIndex = mappings.Count;
                for (int t = 0; t < info.frames; ++t)
                {
                    if (haveTimestamps)
                    {
                        // Frame times advance by frameDistance seconds: start T, frameDistance 0.5
                        // and t = 4 give T plus 2 seconds, stored at t + outFrameOffset.
                        var timeStamp = info.timeStamp.Value + TimeSpan.FromSeconds(info.frameDistance * t);
                        outputScope.TimeStamps[t + outFrameOffset] = timeStamp;
                    }

                    for (int p = 0; p < info.planes; ++p)
                    {
                        PixelMapping mapping = SingleFileImport.CreateMapping(
                            imageLocator, info,
                            outputImageLocator, t, p, inChannels, t + outFrameOffset, p, inChannels, targetScope, xyTranslation);
                        mapping.Operators = operatorList;
                        mappings.Add(mapping);
                    }
                }

                if (info.channels > maxImportedChannels && info.hasColorSettings && mappings.Count > writtenColorSettingIndex)
                {
                    mappings[writtenColorSettingIndex].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                    maxImportedChannels = info.channels;
                }

                outFrameOffset += info.frames;
            }
        }

        /// <summary>
        /// Frames are summed over inputs, and planes is the largest plane count among inputs that
        /// have frames. The xy extent is a union of rectangles that starts from an empty one at the
        /// origin, so it always contains (0,0): one input at (10,10) of size 100 by 100 yields x 0,
        /// y 0, width 110, height 110.
        /// </summary>
        public static ImportScopeInfo importAsFileToFrameStackDryRun(ImportProblem importProblem)
        {
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;

            ImportScopeInfo result = new ImportScopeInfo();
            Rectangle xyResultRect = new Rectangle();
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                Rectangle xyOffseted = new Rectangle(info.x, info.y, info.width, info.height);

                xyResultRect = Rectangle.Union(xyResultRect, xyOffseted);

                result.channels = Math.Max(result.channels, info.channels);

                // planes is updated only inside the frame loop, so an input with zero frames
                // leaves it unchanged.
                for (int t = 0; t < info.frames; ++t)
                {
                    result.frames++;

                    result.planes = Math.Max(result.planes, info.planes);
                }
            }
            result.x = xyResultRect.X;
            result.y = xyResultRect.Y;
            result.width = xyResultRect.Width;
            result.height = xyResultRect.Height;
            return result;
        }

        /// <summary>
        /// Places inputs side by side along the channel axis, keeping frame and plane indices:
        /// inputs with 2 and 3 channels write to channels 0 to 1 and 2 to 4. Unlike the plane and
        /// frame stacks, no xy translation is passed to CreateMapping.
        /// </summary>
        public static void importAsFileToChannelStack(ImportProblem importProblem)
        {
            List<PixelMapping> mappings = importProblem.ImportDefinition.Root.Mappings;
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            OutputImageLocator outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            List<IOperator> operatorList = importProblem.OperatorList;

            int targetScope = importProblem.TargetFile.DefaultTargetScope;

            initDefaultTargetScope(importProblem);

            if (importProblem.TargetFile.PixelType == PixelType.custom)
                importProblem.TargetFile.PixelType = maximumPixelType(importProblem);

            overwriteScopeAttributes(importProblem, targetScope);

            int channelOffset = 0;
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                InputImageLocator imageLocator = SingleFileImport.GetImageLocator(importProblem.ImportDefinition, info);

                int[] inChannels = SingleFileImport.ToArray(0, info.channels);
                int[] outChannels = SingleFileImport.ToArray(channelOffset, info.channels);

                int writtenColorSettingIndex = mappings.Count;
                for (int t = 0; t < info.frames; ++t)
                {
                    for (int p = 0; p < info.planes; ++p)
                    {
                        PixelMapping mapping = SingleFileImport.CreateMapping(
                            imageLocator, info,
                            outputImageLocator, t, p, inChannels, t, p, outChannels, targetScope);
                        mapping.Operators = operatorList;
                        mappings.Add(mapping);
                    }
                }

                // Every input with channel settings marks its first mapping here, since each input
                // writes its own channel range.
                if (info.hasColorSettings && mappings.Count > writtenColorSettingIndex)
                {
                    mappings[writtenColorSettingIndex].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                }

                channelOffset += info.channels;
            }
        }

        /// <summary>
        /// channels is the sum, frames and planes are the maxima, and the xy extent is the same
        /// origin-anchored rectangle union used in importAsFileToFrameStackDryRun.
        /// </summary>
        public static ImportScopeInfo importAsFileToChannelStackDryRun(ImportProblem importProblem)
        {
            ImportScopeInfo result = new ImportScopeInfo();

            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;

            Rectangle xyResultRect = new Rectangle();
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                Rectangle xyOffseted = new Rectangle(info.x, info.y, info.width, info.height);

                xyResultRect = Rectangle.Union(xyResultRect, xyOffseted);

                result.channels += info.channels;
                result.frames = Math.Max(result.frames, info.frames);
                result.planes = Math.Max(result.planes, info.planes);
            }

            result.x = xyResultRect.X;
            result.y = xyResultRect.Y;
            result.width = xyResultRect.Width;
            result.height = xyResultRect.Height;
            return result;
        }

        /// <summary>
        /// Gives each input its own target scope at consecutive indexes from DefaultTargetScope;
        /// with three inputs and a default of 2, scopes 2, 3 and 4 are used. The shared name set
        /// lets each SetOutputScopeName call see the names assigned before it.
        /// </summary>
        public static void importAsMultiScope(ImportProblem importProblem)
        {
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;

            int targetScope = importProblem.TargetFile.DefaultTargetScope;

            var knownScopeNames = new HashSet<string>();
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                MapScopesToScope(importProblem, targetScope++, new[] { info }, knownScopeNames);
            }
        }

        /// <summary>
        /// Always builds a new scope from the input's attributes and appends it, without checking
        /// for an existing scope at that index. Pixel type and name overrides run only when the
        /// target pixel type is not custom; otherwise the attributes copied from the input stand.
        /// </summary>
        private static void CreateTargetScope(ImportProblem importProblem, int targetScopeIndex, ImportScopeInfo inputInfo,
            HashSet<string> knownScopeNames)
        {
            IEDScope outScope = new IEDScope(importProblem.ImportDefinition);
            outScope.CopyAttributes(inputInfo);

            outScope.IEDIndex = targetScopeIndex;
            outScope.Identifier = targetScopeIndex.ToString();
            SingleFileImport.SetOutputScopeName(outScope, inputInfo, knownScopeNames);

            importProblem.ImportDefinition.Outputs[0].AllScopes.Add(outScope);

            if (importProblem.TargetFile.PixelType != PixelType.custom)
                overwriteScopeAttributes(importProblem, targetScopeIndex);
        }

        /// <summary>
        /// Creates one target scope from the first input and maps every frame, plane and channel of
        /// all inputs into it at their own indices, so several inputs share the same index ranges
        /// of that scope. inputInfos is enumerated more than once and must not be empty, since
        /// First throws on an empty sequence.
        /// </summary>
        private static void MapScopesToScope(ImportProblem importProblem, int targetScopeIndex,
            IEnumerable<ImportScopeInfo> inputInfos,
            HashSet<string> knownScopeNames)
        {
            CreateTargetScope(importProblem, targetScopeIndex, inputInfos.First(), knownScopeNames);

            var outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            var mappings = importProblem.ImportDefinition.Root.Mappings;
            var writtenColorSettingIndex = mappings.Count;

            foreach (var info in inputInfos)
            {
                var imageLocator = SingleFileImport.GetImageLocator(importProblem.ImportDefinition, info);
                for (int t = 0; t < info.frames; ++t)
                {
                    for (int p = 0; p < info.planes; ++p)
                    {
                        int[] channels = SingleFileImport.ToArray(0, info.channels);
                        var mapping = SingleFileImport.CreateMapping(
                            imageLocator, info,
                            outputImageLocator, t, p, channels, t, p, channels, targetScopeIndex);
                        mapping.Operators = importProblem.OperatorList;
                        mappings.Add(mapping);
                    }
                }
            }

            // Only the first input's setting decides, and only the first mapping of the whole
            // group is marked.
            if (inputInfos.First().hasColorSettings && mappings.Count > writtenColorSettingIndex)
            {
                mappings[writtenColorSettingIndex].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
            }
        }

        /// <summary>
        /// Groups scope infos by well. A group with a well key that passes IsStitchingFeasible
        /// becomes one target scope holding all its fields; other groups, including those without a
        /// well key, give one scope per field. Scope indexes advance from DefaultTargetScope in
        /// group order.
        /// </summary>
        public static void ImportWellsWithStitchedFields(ImportProblem importProblem)
        {
            var importScopeInfoList = importProblem.ImportInfoList;
            var targetScope = importProblem.TargetFile.DefaultTargetScope;

            var knownScopeNames = new HashSet<string>();
            var fieldsPerWell = StitchWellFieldsScenario.GroupFieldsByWell(importScopeInfoList);
            foreach (var fieldsOfWell in fieldsPerWell)
            {
                if (fieldsOfWell.Key != null && StitchWellFieldsScenario.IsStitchingFeasible(fieldsOfWell))
                    MapScopesToScope(importProblem, targetScope++, fieldsOfWell, knownScopeNames);
                else
                    foreach (var info in fieldsOfWell)
                        MapScopesToScope(importProblem, targetScope++, new[] { info }, knownScopeNames);
            }
        }

        /// <summary>
        /// Only the multiscope flag is predicted, set when there is more than one input; every
        /// other field keeps its default.
        /// </summary>
        public static ImportScopeInfo importAsMultiScopeDryRun(ImportProblem importProblem)
        {
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;

            ImportScopeInfo result = new ImportScopeInfo();
            if (importScopeInfoList.Count > 1)
                result.multiscope = true;

            return result;
        }

        /// <summary>
        /// Each sparse input gets its own target scope at consecutive indexes, created or updated
        /// from that input, and SingleFileImport.ImportSparseFile adds its mappings. forTileSorter
        /// and the target translation are passed through unchanged.
        /// </summary>
        public static void importSparseFile(ImportProblem importProblem, bool forTileSorter)
        {
            List<PixelMapping> mappings = importProblem.ImportDefinition.Root.Mappings;
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            OutputImageLocator outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            List<IOperator> operatorList = importProblem.OperatorList;

            int targetScope = importProblem.TargetFile.DefaultTargetScope;
            var knownScopeNames = new HashSet<string>();
            foreach (ImportScopeInfo info in importScopeInfoList)
            {
                SingleFileImport.GetImageLocator(importProblem.ImportDefinition, info);
                initTargetScope(importProblem, info, targetScope, knownScopeNames);

                // Resolved on the first pass only, because TargetFile.PixelType is no longer
                // custom afterwards; every scope then gets that type unless a per-scope setting
                // overrides it.
                if (importProblem.TargetFile.PixelType == PixelType.custom)
                    importProblem.TargetFile.PixelType = maximumPixelType(importProblem);

                overwriteScopeAttributes(importProblem, targetScope);

                int writtenColorSettingIndex = mappings.Count;
                SingleFileImport.ImportSparseFile(info, outputImageLocator, targetScope, forTileSorter, importProblem.TargetFile.Translation);
                if (info.hasColorSettings && mappings.Count > writtenColorSettingIndex)
                {
                    mappings[writtenColorSettingIndex].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                }

                targetScope++;
            }
        }

        /// <summary>
        /// Gives the same prediction as importAsMultiScopeDryRun; forTileSorter is not read.
        /// </summary>
        public static ImportScopeInfo importSparseFileDryRun(ImportProblem importProblem, bool forTileSorter)
        {
            ImportScopeInfo result = new ImportScopeInfo();

            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            if (importScopeInfoList.Count > 1)
                result.multiscope = true;

            return result;
        }

        /// <summary>
        /// Prepares the default target scope from the first input, using a fresh name set. Returns
        /// without change when ImportInfoList is null or there is no first output; otherwise the
        /// list must hold at least one info.
        /// </summary>
        public static void initDefaultTargetScope(ImportProblem importProblem)
        {
            IList<ImportScopeInfo> importScopeInfoList = importProblem.ImportInfoList;
            if (importScopeInfoList == null)
                return;

            if (importProblem.ImportDefinition.Outputs[0] == null)
                return;

            initTargetScope(importProblem, importScopeInfoList[0], importProblem.TargetFile.DefaultTargetScope, new HashSet<string>());
        }

        /// <summary>
        /// Reuses the scope already at targetScope if the output has one; otherwise it creates,
        /// names and appends a new one. In both cases the input's attributes are then copied over,
        /// so a second call with another input replaces the earlier attributes.
        /// </summary>
        public static void initTargetScope(ImportProblem importProblem, ImportScopeInfo scopeInfo, int targetScope,
            HashSet<string> knownScopeNames)
        {
            OutputImageLocator outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            if (outputImageLocator == null)
                return;

            IEDScope outScope = (IEDScope)outputImageLocator.GetScope(targetScope);
            if (outScope == null)
            {
                outScope = new IEDScope(importProblem.ImportDefinition);

                outScope.IEDIndex = targetScope;
                outScope.Identifier = targetScope.ToString();
                SingleFileImport.SetOutputScopeName(outScope, scopeInfo, knownScopeNames);

                outputImageLocator.AllScopes.Add(outScope);
            }
            outScope.CopyAttributes(scopeInfo);
        }

        /// <summary>
        /// Applies target settings to an existing output scope in rising precedence: first the
        /// TargetFile pixel type, then a matching TargetScopeInfo's non-empty name and non-custom
        /// pixel type. TargetFile type A with a scope entry of type B leaves B. Does nothing when
        /// the output or the scope is missing.
        /// </summary>
        public static void overwriteScopeAttributes(ImportProblem importProblem, int targetScope)
        {
            OutputImageLocator outputImageLocator = importProblem.ImportDefinition.Outputs[0];
            if (outputImageLocator == null)
                return;

            IEDScope outScope = (IEDScope)outputImageLocator.GetScope(targetScope);
            if (outScope == null)
                return;

            outScope.PixelType = importProblem.TargetFile.PixelType;

            TargetScopeInfo scopeInfo = importProblem.TargetFile.FindScope(outScope.IEDIndex);
            if (scopeInfo != null)
            {
                if (!String.IsNullOrEmpty(scopeInfo.Name))
                    outScope.Name = scopeInfo.Name;

                if (scopeInfo.PixelType != PixelType.custom)
                    outScope.PixelType = scopeInfo.PixelType;
            }
        }

        /// <summary>
        /// Folds Max over all inputs, starting from the enum's zero value. Max skips custom inputs,
        /// and an empty list returns the zero value.
        /// </summary>
        public static PixelType maximumPixelType(ImportProblem importProblem)
        {
            PixelType result = 0;
            for (int i = 0; i < importProblem.ImportInfoList.Count; i++)
            {
                result = ImportProblemAnalyzer.Max(result, importProblem.ImportInfoList[i].pixelType);
            }
            return result;
        }
    }
}
