using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.MediaHandler;
using calnera.browser.importexport;

namespace importexportcore.util
{
    /// <summary>
    /// Helper methods for importing a single file.
    /// </summary>
    public static class SingleFileImport
    {
        /// <summary>
        /// Extracts locator information of a target image from an import problem and allocates a new IED for it.
        /// </summary>
        /// <param name="importProblem">The import problem to read the target information from.</param>
        /// <returns>A locator for the target image of the given import problem.</returns>
        public static OutputImageLocator CreateOutputImageLocator(ImportProblem importProblem)
        {
            // Each call creates a new Guid, so two locators for the same target file never share
            // an identifier.
            OutputImageLocator oil = new OutputImageLocator(importProblem.ImportDefinition);
            oil.ResourcePath = importProblem.TargetFile.Filename;
            oil.Identifier = Guid.NewGuid().ToString();
            oil.MediaHandlerId = "calnera.browser.siswriter";
            oil.WriteMode = importProblem.TargetFile.WriteMode;

            // allocate scopes to which inputs should be assigned
            foreach (TargetScopeInfo s in importProblem.TargetFile.Scopes)
            {
                IEDScope ieds = new IEDScope(importProblem.ImportDefinition);
                ieds.Identifier = s.Identifier;
                ieds.IEDIndex = s.Index;
                ieds.Name = s.Name;
                ieds.PixelType = s.PixelType;
                oil.AllScopes.Add(ieds);
            }
            return oil;
        }

        /// <summary>
        /// Sets the name of an IEDScope based on the information of an ImportScopeInfo
        /// </summary>
        /// <param name="outputScope">The IEDScope that to be named.</param>
        /// <param name="scopeInfo">The ImportScope from which to take the name.</param>
        /// <param name="knownScopeNames">Names of current scopes in IED.</param>
        public static void SetOutputScopeName(IEDScope outputScope, ImportScopeInfo scopeInfo, HashSet<string> knownScopeNames)
        {
            // A null argument leaves both the scope and knownScopeNames untouched.
            if (outputScope == null || scopeInfo == null)
                return;

            string scopeName;
            if (!String.IsNullOrEmpty(scopeInfo.Name))
            {
                // The file name is not repeated when the scope name already equals it. For
                // example, Name "Sample" and file "a.tif" give "Sample - a.tif".
                if (scopeInfo.FilenameNoDirectory == scopeInfo.Name)
                {
                    scopeName = scopeInfo.FilenameNoDirectory;
                }
                else
                {
                    scopeName = scopeInfo.Name + " - " + scopeInfo.FilenameNoDirectory;
                }
            }
            else
            {
                scopeName = scopeInfo.FilenameNoDirectory;
                // if we have a multiple image set, we need a mechanism to distinguish them....
                if (scopeInfo.multiscope)
                {
                    // The image set number is shown 1-based. For example, scope 0 of "a.tif"
                    // becomes "a.tif (Image Set 1)".
                    scopeName += String.Format(" (Image Set {0})", scopeInfo.scope + 1);
                }
            }

            outputScope.Name = MakeScopeNameUnique(scopeName, knownScopeNames);
        }

        /// <summary>
        /// Allocates an image locator for a given file within an import operation.
        /// </summary>
        /// <param name="ied">Import operation for which allocate a new locator.</param>
        /// <param name="importScopeInfo">Information about import class and about file.</param>
        /// <returns>An image locator for the given file in the given import operation.</returns>
        public static InputImageLocator CreateImageLocator(ImportExportDefinition ied, ImportScopeInfo importScopeInfo)
        {
            InputImageLocator iil = new InputImageLocator(ied, importScopeInfo.factory);
            iil.ResourcePath = importScopeInfo.Filename;
            iil.Identifier = Guid.NewGuid().ToString();

            // An input without a reader factory gets an empty media handler id instead of null.
            if (importScopeInfo.factory != null)
            {
                iil.MediaHandlerId = importScopeInfo.factory.Id;
            }
            else
            {
                iil.MediaHandlerId = String.Empty;
            }
            return iil;
        }

        /// <summary>
        /// Gets the image locator for a given file from an import operation or allocates a new locator, if none exists.
        /// </summary>
        /// <param name="ied">Import operation from which to retrieve an image locator.</param>
        /// <param name="importScopeInfo">Information about import class and about file.</param>
        /// <returns>An image locator for the given file in the given import operation.</returns>
        public static InputImageLocator GetImageLocator(ImportExportDefinition ied, ImportScopeInfo importScopeInfo)
        {
            InputImageLocator locator = new InputImageLocator(ied, (IMediaReaderFactory)null);
            locator.ResourcePath = importScopeInfo.Filename;
            // Inputs must stay sorted under the comparer passed here for BinarySearch to work. The
            // probe locator is only used for the search, which is why its factory is null and only
            // ResourcePath is set.
            int index = ied.Inputs.BinarySearch(locator, ImportExportDefinition.CompareByPath.Instance);

            if (index >= 0)
            {
                // A file that already has a locator gets that same instance back, so several
                // scopes of one file share one input locator.
                return ied.Inputs[index];
            }
            else
            {
                InputImageLocator iil = CreateImageLocator(ied, importScopeInfo);
                // A negative result is the bitwise complement of the insertion point. Inserting at
                // ~index keeps Inputs sorted for later searches.
                ied.Inputs.Insert(~index, iil);
                return iil;
            }
        }

        /// <summary>
        /// Imports an input image into another output image as plane stack: a number of xy-sections from the input is copied into one xy-section of the output, matching Z.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static void ImportFileAsPlaneStack(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);

            int targetPlane = 0;
            int[] channels = ToArray(0, sourceScopeInfo.channels);
            int oldMapCount = maps.Count;
            // targetPlane runs across both loops, so every source plane of every frame becomes its
            // own target plane in frame 0. For example, 2 frames × 3 planes give target planes
            // 0..5.
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    PixelMapping mp = CreateMapping(locator, sourceScopeInfo, target, t, z, channels, 0, targetPlane++, channels, targetScope, targetTranslation);
                    maps.Add(mp);
                }
            }
            // Channel settings are put only on the first mapping this call added. The count check
            // skips this when frames or planes are zero and nothing was added.
            if (sourceScopeInfo.hasColorSettings && maps.Count > oldMapCount)
                maps[oldMapCount].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
        }

        /// <summary>
        /// "Imports" an input image said that it is imported into another output image  as plane stack: a number of xy-sections from the input is copied into one xy-section of the output, matching Z.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static ImportScopeInfo ImportFileAsPlaneStackDryRun(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportScopeInfo resultScopeInfo = new ImportScopeInfo();
            resultScopeInfo.x = sourceScopeInfo.x;
            resultScopeInfo.y = sourceScopeInfo.y;
            resultScopeInfo.width = sourceScopeInfo.width;
            resultScopeInfo.height = sourceScopeInfo.height;
            resultScopeInfo.channels = sourceScopeInfo.channels;
            // The planes loop adds frames × planes to the initial value of planes. For example, 2
            // frames × 3 planes give 6 planes in 1 frame.
            resultScopeInfo.frames = 1;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    resultScopeInfo.planes += 1;
                }
            }
            return resultScopeInfo;
        }

        /// <summary>
        /// Imports an input image into another output image as frame stack: a number of xy-sections from the input is copied into one xy-section of the output, matching T.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static void ImportFileAsFrameStack(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);
            int targetFrame = 0;
            int[] channels = ToArray(0, sourceScopeInfo.channels);
            int oldMapCount = maps.Count;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    // targetFrame runs across both loops, so 2 frames × 3 planes fill target
                    // frames 0..5, all in plane 0.
                    PixelMapping mp = CreateMapping(locator, sourceScopeInfo, target, t, z, channels, targetFrame++, 0, channels, targetScope, targetTranslation);
                    maps.Add(mp);
                }
            }
            if (sourceScopeInfo.hasColorSettings && maps.Count > oldMapCount)
                maps[oldMapCount].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
        }

        /// <summary>
        /// "Imports" an input image into another output image said that it is imported as frame stack: a number of xy-sections from the input is copied into one xy-section of the output, matching T.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static ImportScopeInfo ImportFileAsFrameStackDryRun(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportScopeInfo resultScopeInfo = new ImportScopeInfo();
            resultScopeInfo.x = sourceScopeInfo.x;
            resultScopeInfo.y = sourceScopeInfo.y;
            resultScopeInfo.width = sourceScopeInfo.width;
            resultScopeInfo.height = sourceScopeInfo.height;
            resultScopeInfo.channels = sourceScopeInfo.channels;
            // Frames grow by one per source (t, z) pair, while planes is fixed at 1.
            resultScopeInfo.planes = 1;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    resultScopeInfo.frames += 1;
                }
            }
            return resultScopeInfo;
        }

        /// <summary>
        /// Imports an input image into another output image as channel stack: a number of xy-sections from the input is copied into one xy-section of the output, matching Z.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">IInformation about translation of the source scope when importing into the target.</param>
        public static void ImportFileAsChannelStack(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);

            int targetChannel = 0;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    // Every (t, z) pair reads channels 0..n-1 and writes them into its own block
                    // of target channels. For example, with 3 channels and 2 planes, the blocks
                    // are 0-2 and 3-5.
                    int[] inputChannels = ToArray(0, sourceScopeInfo.channels);
                    int[] targetChannels = ToArray(targetChannel, sourceScopeInfo.channels);
                    PixelMapping mp = CreateMapping(locator, sourceScopeInfo, target, t, z, inputChannels, 0, 0, targetChannels, targetScope, targetTranslation);
                    maps.Add(mp);
                    // Every mapping in a channel stack carries the global channel setting, because
                    // each one covers different target channels.
                    if (sourceScopeInfo.hasColorSettings)
                        mp.ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                    targetChannel += sourceScopeInfo.channels;
                }
            }
        }

        /// <summary>
        /// "Imports" an input image into another output image said that it is imported into another output image as channel stack: a number of xy-sections from the input is copied into one xy-section of the output, matching Z.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">IInformation about translation of the source scope when importing into the target.</param>
        public static ImportScopeInfo ImportFileAsChannelStackDryRun(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportScopeInfo resultScopeInfo = new ImportScopeInfo();
            resultScopeInfo.x = sourceScopeInfo.x;
            resultScopeInfo.y = sourceScopeInfo.y;
            resultScopeInfo.width = sourceScopeInfo.width;
            resultScopeInfo.height = sourceScopeInfo.height;
            resultScopeInfo.planes = 1;
            resultScopeInfo.frames = 1;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    // The result has channels × frames × planes channels added to the initial
                    // value, in a single plane and frame.
                    resultScopeInfo.channels += sourceScopeInfo.channels;
                }
            }
            return resultScopeInfo;
        }

        /// <summary>
        /// Imports an input image into another output image as is. Frames are mapped to frames and planes are mapped to planes. Channels are also maintained.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static void ImportFileAsIs(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);
            int[] channels = ToArray(0, sourceScopeInfo.channels);
            int oldMapCount = maps.Count;
            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    // Source and target frame and plane indices are the same. Only the translation
                    // in CreateMapping moves the data.
                    PixelMapping mp = CreateMapping(locator, sourceScopeInfo, target, t, z, channels, t, z, channels, targetScope, targetTranslation);
                    maps.Add(mp);
                }
            }
            if (sourceScopeInfo.hasColorSettings && maps.Count > oldMapCount)
                maps[oldMapCount].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
        }

        /// <summary>
        /// "Imports" an input image into another output image as is. Frames are mapped to frames and planes are mapped to planes. Channels are also maintained.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static ImportScopeInfo ImportFileAsIsDryRun(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, Point targetTranslation)
        {
            // The source object itself is returned, not a copy, so changes to the result also
            // change the source.
            return sourceScopeInfo;
        }

        /// <summary>
        /// Imports an input image into another output image, arranged grid-like: a number of xy-sections from the input is copied into one xy-section of the output, matching some parameters for the target tile properties.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="parameter">Properties of the target tile image, e.g. width, height, tile count, etc.</param>
        public static void ImportFileAsGrid(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, IDictionary<string, string> parameter)
        {
            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);
            int[] channels = ToArray(0, sourceScopeInfo.channels);
            int oldMapCount = maps.Count;

            int targetPlaneCount;
            int tileCountX, tileCountY;
            int tileWidth, tileHeight;

            // A missing key or a value that is not a number ends the import here with no mappings
            // added. The input locator was already added to Inputs above.
            try
            {
                targetPlaneCount = Convert.ToInt32(parameter["targetPlaneCount"]);
                tileCountX = Convert.ToInt32(parameter["tileCountX"]);
                tileCountY = Convert.ToInt32(parameter["tileCountY"]);
                tileWidth = Convert.ToInt32(parameter["tileWidth"]);
                tileHeight = Convert.ToInt32(parameter["tileHeight"]);
            }
            catch (Exception)
            {
                return;
            }

            for (int t = 0; t < sourceScopeInfo.frames; t++)
            {
                for (int z = 0; z < sourceScopeInfo.planes; z++)
                {
                    int frameIndex = t;
                    int targetZ = z;
                    int x = sourceScopeInfo.x;
                    int y = sourceScopeInfo.y;
                    // Each tile position holds targetPlaneCount planes. For example, with 4 planes
                    // per tile, z = 5 goes to target plane 1.
                    targetZ = z % targetPlaneCount;
                    // Planes are grouped into slices of tileCountX * targetPlaneCount, and the
                    // slice number sets the tile column. For z = 0 this gives slice 0.
                    int sliceNumber = (int)Math.Floor(((double)z) / ((double)(tileCountX * targetPlaneCount)));
                    x = sliceNumber * tileWidth;
                    // Columns run like a serpentine. Even slices fill tile rows top to bottom and
                    // odd slices fill them bottom to top. For example, with tileCountY = 3 and
                    // targetPlaneCount = 1, an even slice puts z=0,1,2 at rows 0,1,2, and an odd
                    // slice puts them at rows 2,1,0.
                    if (sliceNumber % 2 == 0)
                    {
                        y = ((z / targetPlaneCount) % tileCountY) * tileHeight;
                    }
                    else
                    {
                        y = (tileCountY - (z / targetPlaneCount) % tileCountY - 1) * tileHeight;
                    }

                    // This overload takes no translation. The output X and Y are replaced right
                    // below with the grid position.
                    PixelMapping mp = CreateMapping(locator, sourceScopeInfo, target, t, z, channels, frameIndex, targetZ, channels, targetScope);
                    mp.Output.X = x;
                    mp.Output.Y = y;
                    maps.Add(mp);
                }
            }
            if (sourceScopeInfo.hasColorSettings && maps.Count > oldMapCount)
                maps[oldMapCount].ApplyChannelSettings = ApplyChannelSettingsMode.Global;
        }

        /// <summary>
        /// Imports an input image into another output image with sparse mode: a number of xy-sections from the input is copied into one xy-section of the output, matching corresponding file information.
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="forTileSorter">The target image is a non-compressed tile image useful for loading in the tilesorter. Only Z index coordinates counts.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static void ImportSparseFile(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, bool forTileSorter, Point targetTranslation)
        {
            // A file without region information is mapped like an as-is import.
            if (sourceScopeInfo.Regions == null)
            {
                ImportFileAsIs(sourceScopeInfo, target, targetScope, targetTranslation);
                return;
            }

            ImportExportDefinition ied = target.Definition;
            List<PixelMapping> maps = ied.Root.Mappings;

            InputImageLocator locator = GetImageLocator(ied, sourceScopeInfo);
            
            // for tilesorter: a counter of consecutive zero planes indices.
            int zeroIndex = 0;

            IEnumerable<SparseFileRegion> OrderedRegions = sourceScopeInfo.Regions;

            // With the tile sorter, regions are ordered by scope, T, Y, X and then Z before the
            // sequential Z indices are handed out, so the index order follows that sort.
            if (forTileSorter)
            {
                OrderedRegions = OrderedRegions
                .OrderBy(r => r.Scope)
                .ThenBy(r => r.T)
                .ThenBy(r => r.Y)
                .ThenBy(r => r.X)
                .ThenBy(r => r.Z);
            }

            foreach (SparseFileRegion sfr in OrderedRegions)
            {
                PixelMapping mp = new PixelMapping(ied);
                InputPixelRegion r = mp.Input;
                r.ImageLocator = locator;
                r.X = sfr.X;
                r.Y = sfr.Y;
                r.Z = sfr.Z;
                r.T = sfr.T;
                r.Channels = sfr.Channels;
                r.Width = sfr.Width;
                r.Height = sfr.Height;
                r.Scope = sfr.Scope;

                OutputPixelLocation o = mp.Output;

                o.ImageLocator = target;
                // The output uses the same channel array instance as the input region.
                o.Channels = r.Channels;
                o.Scope = targetScope;

                // for tilesorter: a counter of consecutive zero planes indices.
                if (forTileSorter)
                {
                    // Only Z is set in this branch. Each region gets the next index 0, 1, 2, ...
                    // and X, Y and T of the output keep their initial values.
                    o.Z = zeroIndex++;
                }
                else // to avoids artifacts in vzi
                {
                    // Without the tile sorter, each region keeps its own source position in the
                    // target.
                    o.X = r.X;
                    o.Y = r.Y;
                    o.Z = r.Z;
                    o.T = r.T;
                }

                mp.Transform = sfr.Transform;

                // Unlike the stack imports, every region mapping gets the global channel setting,
                // not only the first one.
                if (sourceScopeInfo.hasColorSettings)
                    mp.ApplyChannelSettings = ApplyChannelSettingsMode.Global;
                maps.Add(mp);
            }
        }

        /// <summary>
        /// "Imports" an input image into another output image according to spare file arrangement. Said that each xy-sections from the input is copied into one xy-section of the output, matching corresponding file information (if file informations is null then it is imported as is).
        /// </summary>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">The locator for the target image.</param>
        /// <param name="targetScope">The target scope of the output, where all assigned inputs go to.</param>
        /// <param name="forTileSorter">The target image is a non-compressed tile image useful for loading in the tilesorter. Only Z index coordinates counts.</param>
        /// <param name="targetTranslation">Information about translation of the source scope when importing into the target.</param>
        public static ImportScopeInfo ImportSparseFileDryRun(ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int targetScope, bool forTileSorter, Point targetTranslation)
        {
            if (sourceScopeInfo.Regions == null)
            {
                return ImportFileAsIsDryRun(sourceScopeInfo, target, targetScope, targetTranslation);
            }
            return ImportFileAsIsDryRun(sourceScopeInfo, target, targetScope, targetTranslation);
        }

        /// <summary>
        /// Creates an array of integers, starting at firstValue and making arraySize numbers.
        /// </summary>
        /// <param name="firstValue">The first number in the array.</param>
        /// <param name="arraySize">The number of entries that the array shall have.</param>
        /// <returns>An array of arraySize elements.</returns>
        public static int[] ToArray(int firstValue, int arraySize)
        {
            // Zero or negative sizes give an empty array.
            if (arraySize <= 0)
            {
                return new int[0];
            }
            int[] result = new int[arraySize];
            for (int i = 0; i < arraySize; i++)
            {
                // The values are consecutive from firstValue. For example, ToArray(3, 4) gives {3,
                // 4, 5, 6}.
                result[i] = firstValue + i;
            }
            return result;
        }

        /// <summary>
        /// Constructs a pixel mapping from supplied values.
        /// </summary>
        /// <param name="source">Locator for the source image.</param>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">Locator for the target image.</param>
        /// <param name="sourceFrame">Frame to fetch data from.</param>
        /// <param name="sourcePlane">Plane to fetch data from.</param>
        /// <param name="sourceChannels">Channels to fetch data from.</param>
        /// <param name="targetFrame">Frame to write data to.</param>
        /// <param name="targetPlane">Plane to write data to.</param>
        /// <param name="targetChannels">Channels to write data to (same order as source channels).</param>
        /// <param name="targetScope">The target scope, where all assigned inputs scopes go.</param>
        /// <returns>A pixel mapping, according to supplied information.</returns>
        public static PixelMapping CreateMapping(InputImageLocator source, ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int sourceFrame, int sourcePlane, int[] sourceChannels, int targetFrame, int targetPlane, int[] targetChannels, int targetScope)
        {
            PixelMapping m = new PixelMapping(source.Definition);
            InputPixelRegion inpReg = m.Input;
            inpReg.ImageLocator = source;
            inpReg.X = sourceScopeInfo.x;
            inpReg.Y = sourceScopeInfo.y;
            inpReg.Z = sourcePlane;
            inpReg.T = sourceFrame;
            inpReg.Channels = sourceChannels;
            inpReg.Width = sourceScopeInfo.width;
            inpReg.Height = sourceScopeInfo.height;
            inpReg.Scope = sourceScopeInfo.scope;
            OutputPixelLocation outLoc = m.Output;
            outLoc.ImageLocator = target;
            // Output X and Y start from the source region's X and Y, so without a translation the
            // region lands at the same position in the target.
            outLoc.X = sourceScopeInfo.x;
            outLoc.Y = sourceScopeInfo.y;
            outLoc.Z = targetPlane;
            outLoc.T = targetFrame;
            outLoc.Channels = targetChannels;
            outLoc.Scope = targetScope;
            return m;
        }

        /// <summary>
        /// Constructs a pixel mapping from supplied values and moves it according to translation values.
        /// </summary>
        /// <param name="source">Locator for the source image.</param>
        /// <param name="sourceScopeInfo">Image dimensions and image locator of the source scope.</param>
        /// <param name="target">Locator for the target image.</param>
        /// <param name="sourceFrame">Frame to fetch data from.</param>
        /// <param name="sourcePlane">Plane to fetch data from.</param>
        /// <param name="sourceChannels">Channels to fetch data from.</param>
        /// <param name="targetFrame">Frame to write data to.</param>
        /// <param name="targetPlane">Plane to write data to.</param>
        /// <param name="targetChannels">Channels to write data to (same order as source channels).</param>
        /// <param name="targetScope">The target scope, where all assigned inputs scopes go.</param>
        /// <param name="translation">The translation values from source (e.g. scope moves by setting on a microscope).</param>
        /// <returns>A pixel mapping, according to supplied information and translation.</returns>
        public static PixelMapping CreateMapping(InputImageLocator source, ImportScopeInfo sourceScopeInfo, OutputImageLocator target, int sourceFrame, int sourcePlane, int[] sourceChannels, int targetFrame, int targetPlane, int[] targetChannels, int targetScope, Point translation)
        {
            PixelMapping m = CreateMapping(source, sourceScopeInfo, target, sourceFrame, sourcePlane, sourceChannels, targetFrame, targetPlane, targetChannels, targetScope);
            // The translation is added to the source position. For example, with x = 10 and
            // translation (5, -2), the output X is 15 and the output Y is y - 2.
            m.Output.X += translation.X;
            m.Output.Y += translation.Y;
            return m;
        }

        #region private methods
        private static string MakeScopeNameUnique(string scopeName, HashSet<string> knownNames)
        {
            // Counting starts at 1 and is pre-incremented, so the first clash gets " (2)". For
            // example, "a.tif" already known gives "a.tif (2)", and if that is known too, "a.tif
            // (3)".
            int i = 1;
            String resultName = scopeName;
            while (knownNames.Contains(resultName))
            {
                resultName = $"{scopeName} ({++i})";
            }
            // The chosen name is added to the caller's set, so later calls with the same set also
            // avoid it. The caller's set is changed by this method.
            knownNames.Add(resultName);
            return resultName;
        }
        #endregion
    }
}
