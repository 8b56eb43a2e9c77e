/*
 * Public entry points for starting imports from file names given by the caller, from a file-open
 * dialog, or as objects into the viewer's current image set. The single-file methods analyze the
 * file with ImportProblemAnalyzer, complete the resulting ImportExportDefinition with target
 * settings and output locators, and run it with ImportRunner.RunIED. The other methods build an
 * ImportJobInfo and pass it to ImportRunner.Run or RunAsync according to the async flag. Every
 * public method first calls ImportHandlerUI.CheckInitialized. GetImportJobInfo, also used by the
 * drag-and-drop handler, sorts the files and, for large batches, asks whether all files share one
 * structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using calnera.browser.importexport;
using calnera.MediaHandler;
using importexportcore.util;
using calnera.ImageAbstraction;
using System.ComponentModel;
using calnera.browser.jobs;
using static calnera.BrowserUI;
using calnera.browser;
using importhandler.dialogs;

namespace importhandler
{
    public class ImportExportClient
    {
        /// <summary>
        /// Imports a file into a given target scope (image set). The file is imported as is.
        /// </summary>
        /// <param name="targetFileName">filename of the target sis-file. Existing
        ///                   values will be overwritten.</param>
        /// <param name="sourceFileName">The file to import</param>
        /// <param name="scope">target index of image set</param>
        /// <param name="async">true if importing should run in the background or false if you want to wait for
        /// importing</param>
        public void ImportFileAsScope(string targetFileName, string sourceFileName, int scope, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            string[] strings = new string[1];
            strings[0] = sourceFileName;

            //start with import definition file
            ImportProblem importResult = new ImportProblem();
            // The analyzer recognizes file formats through the shared media handler registry.
            ImportProblemAnalyzer analyzer = new ImportProblemAnalyzer(calnera.browser.importexport.ImportExportCore.MediaHandlerRegistry);
            // Analysis fills ImportInfoList; the code below returns when the file produces no
            // entry.
            analyzer.Analyze(importResult, strings, new NullProgressMonitor());

            importResult.TargetFile.Filename = targetFileName;
            importResult.TargetFile.DefaultTargetScope = scope;
            // This method writes with NEW mode, while SimplyImportOneFile and ImportSingleGridFile
            // use MERGE.
            importResult.TargetFile.WriteMode = calnera.browser.importexport.WriteModes.NEW;

            ImportExportDefinition importDef = importResult.ImportDefinition;
            // The analyzer's operator list becomes the definition's root operators, and the output
            // locator is added before the import object is attached to it.
            importDef.Root.Operators = importResult.OperatorList;
            OutputImageLocator outputImageLocator = SingleFileImport.CreateOutputImageLocator(importResult);
            importDef.Outputs.Add(outputImageLocator);
            MultiFileImport.initDefaultTargetScope(importResult);

            // A count of 0 means the file produced no import entry; the definition built above is
            // then dropped and nothing runs.
            if (importResult.ImportInfoList.Count == 0)
                return;

            ImportScopeInfo importObj = importResult.ImportInfoList[0];
            Point translation = importResult.TargetFile.Translation;
            // Sparse files are imported with the caller's scope; other files use
            // TargetFile.DefaultTargetScope as read after initDefaultTargetScope has run. Both use
            // the target's translation.
            if (importObj.isSparseFile)
                SingleFileImport.ImportSparseFile(importObj, outputImageLocator, scope, false, translation);
            else
                SingleFileImport.ImportFileAsIs(importObj, outputImageLocator, importResult.TargetFile.DefaultTargetScope, translation);

            // The async flag is passed through, so false waits for the import to finish.
            ImportRunner.RunIED(importDef, async);
        }

        public void ImportFiles(string targetFileName, string[] inputFiles, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            ImportJobInfo info = new ImportJobInfo();
            // op is cleared and showConfirmation is false, so the import starts without a
            // confirmation dialog.
            info.filesToImport = inputFiles; info.op = null; info.showConfirmation = false;
            info.TargetFile = new TargetFileInfo();
            info.TargetFile.Filename = targetFileName;

            // RunAsync starts the import in the background; Run is used when the caller wants to
            // wait.
            if (async)
            {
                ImportRunner.RunAsync(info);
            }
            else
            {
                ImportRunner.Run(info);
            }
        }


        public void SimplyImportOneFile(string targetFileName, string sourceFileName, bool async, Action<ImportExportDefinition> updateIED = null)
        {
            ImportHandlerUI.CheckInitialized();

            string[] strings = new string[1];
            strings[0] = sourceFileName;

            //start with import definition file
            ImportProblem importResult = new ImportProblem();
            ImportProblemAnalyzer analyzer = new ImportProblemAnalyzer(calnera.browser.importexport.ImportExportCore.MediaHandlerRegistry);
            analyzer.Analyze(importResult, strings, new NullProgressMonitor());
            // Here an unrecognized file returns before any target setting is written.
            if (importResult.ImportInfoList.Count == 0)
                return;

            importResult.TargetFile.Filename = targetFileName;
            importResult.TargetFile.WriteMode = calnera.browser.importexport.WriteModes.MERGE;
            importResult.TargetFile.DefaultTargetScope = 0;
            // The default scenario builds the definition from the analysis result, targeting image
            // set 0 with MERGE write mode.
            importexportcore.ImportScenario.CreateDefaultScenario().Run(importResult);

            if (updateIED != null)
            {
                // The optional callback can change the generated definition before it is run.
                updateIED(importResult.ImportDefinition);
            }
            
            ImportRunner.RunIED(importResult.ImportDefinition, async);
        }

        public void ImportSingleGridFile(string targetFileName, string sourceFileName, Dictionary<string, string> parameter)
        {
            ImportHandlerUI.CheckInitialized();

            string[] strings = new string[1];
            strings[0] = sourceFileName;

            //start with import definition file
            ImportProblem importResult = new ImportProblem();
            ImportProblemAnalyzer analyzer = new ImportProblemAnalyzer(calnera.browser.importexport.ImportExportCore.MediaHandlerRegistry);
            analyzer.Analyze(importResult, strings, new NullProgressMonitor());

            importResult.TargetFile.Filename = targetFileName;
            importResult.TargetFile.WriteMode = calnera.browser.importexport.WriteModes.MERGE;
            ImportExportDefinition importDef = importResult.ImportDefinition;
            importResult.TargetFile.DefaultTargetScope = 0;
            importDef.Root.Operators = importResult.OperatorList;
            OutputImageLocator outputImageLocator = SingleFileImport.CreateOutputImageLocator(importResult);
            importDef.Outputs.Add(outputImageLocator);
            MultiFileImport.initDefaultTargetScope(importResult);

            if (importResult.ImportInfoList.Count == 0)
                return;

            ImportScopeInfo importObj = importResult.ImportInfoList[0];
            // Sparse files end the method without importing; only regular files are imported as a
            // grid, using the caller's parameter dictionary.
            if (importObj.isSparseFile)
                return;

            SingleFileImport.ImportFileAsGrid(importObj, outputImageLocator, importResult.TargetFile.DefaultTargetScope, parameter);
            // The grid import always runs synchronously.
            ImportRunner.RunIED(importDef, false);
        }

        public void ImportFilesWithDialog(string targetFileName, bool multifile, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            ImportJobInfo info = new ImportJobInfo();
            info.filesToImport = Helpers.getFilesToImportDialog(); info.op = null; info.showConfirmation = false;
            info.TargetFile = new TargetFileInfo();
            info.TargetFile.Filename = targetFileName;

            if (async)
            {
                ImportRunner.RunAsync(info);
            }
            else
            {
                ImportRunner.Run(info);
            }
        }


        public void ImportFilesWithDialog(bool multifile, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            ImportJobInfo info = new ImportJobInfo();
            
            info.filesToImport = Helpers.getFilesToImportDialog(); info.op = null; info.showConfirmation = false;
            // Nothing is imported when the dialog returns null or no files.
            if (info.filesToImport == null || info.filesToImport.Length == 0)
                return;
            // The suggested target name is derived from the first chosen file.
            string suggestedFilename = Helpers.CreateTargetSisFilename(info.filesToImport[0]);
            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
            saveDialog.FileName = suggestedFilename;
            saveDialog.DefaultExt = ".sis";
            saveDialog.Filter = TeltaTec.Resources.Strings.sis_fileformat_filter + "|" + TeltaTec.Resources.Strings.all_fileformat_filter;
            // Cancelling the save dialog ends here without importing.
            if (saveDialog.ShowDialog() != DialogResult.OK)
                return;
            string targetFileName = saveDialog.FileName;

            info.TargetFile = new TargetFileInfo();
            info.TargetFile.Filename = targetFileName;

            if (async)
            {
                ImportRunner.RunAsync(info);
            }
            else
            {
                ImportRunner.Run(info);
            }
        }


        public void ImportFilesWithImportDialog(bool multifile, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            ImportJobInfo info = new ImportJobInfo();

            //get input files
            if (multifile == true)
            {
                info.filesToImport = Helpers.getFilesToImportDialog();
            }
            else
            {
                string[] dialogFiles = Helpers.getFilesToImportDialog();
                if (dialogFiles.Length > 0)
                {
                    string[] tmpFiles = new string[1];
                    tmpFiles[0] = dialogFiles[0];
                    info.filesToImport = tmpFiles;
                }
                else
                {
                    return;
                }
            }
            // No TargetFile is set here, so the job info keeps its default target.
            info.op = null; info.showConfirmation = false;

            if (async)
            {
                ImportRunner.RunAsync(info);
            }
            else
            {
                ImportRunner.Run(info);
            }
        }

        public static void ImportFilesAsObjects(calnera.browser.ViewerContext viewerContext, bool async)
        {
            ImportHandlerUI.CheckInitialized();

            string[] files = Helpers.getFilesToImportDialog();

            if (files == null || files.Length == 0)
                return;

            // GetImportJobInfo may show the many-files dialog; null means no files or a cancel.
            ImportJobInfo info = GetImportJobInfo(viewerContext,files);
            if (info == null)
                return;
            info.importAsObjects = true;

            calnera.browser.Document document = viewerContext.getDocument();
            if (document != null)
            {
                // The loop finds the index of the viewer's current image among the document's
                // image sets; that index becomes the target scope and the image's 2D location the
                // translation. With no document or no match, TargetFile stays as GetImportJobInfo
                // set it, which is null.
                IImage5D scope = viewerContext.getStackViewModel().getScope();
                for (int i = 0; i < document.ImageContainer.ImageCount; i++)
                {
                    if (document.ImageContainer.GetImageAt(i) == scope)
                    {
                        info.TargetFile = new TargetFileInfo();
                        info.TargetFile.DefaultTargetScope = i;
                        info.TargetFile.Translation = scope.Bounds.Bounds2D.Location;
                        break;
                    }
                }
            }

            if (async)
            {
                ImportRunner.RunAsync(info);
            }
            else
            {
                ImportRunner.Run(info);
            }
        }

        internal static ImportJobInfo GetImportJobInfo(calnera.browser.ViewerContext viewerContext, string[] supportedImageFiles)
        {
            if (supportedImageFiles == null || supportedImageFiles.Length == 0)
                return null;

            // The caller's array is sorted in place with LogicalStringCompare, so its order
            // changes.
            Array.Sort(supportedImageFiles, LogicalStringCompare.Instance);

            bool assumeSameStructure = false;

            // Only more than 100 files sharing one extension bring up the dialog. Cancel returns
            // null, Yes sets assumeSameStructure, and any other answer leaves it false.
            if (supportedImageFiles.Length > 100 && SameFileExtension(supportedImageFiles))
            {
                ManyFilesDialog manyFilesDialog = new ManyFilesDialog();
                manyFilesDialog.Description = "Analyzing " + supportedImageFiles.Length.ToString()
                    + " files can take a long time. You can speed up the process if you know that all files have the same structure.";
                DialogResult result = WindowManager.showDialog(manyFilesDialog);
                if (result == DialogResult.Cancel)
                    return null;
                assumeSameStructure = (result == DialogResult.Yes);
            }

            ImportJobInfo info = new ImportJobInfo();
            info.assumeSameStructure = assumeSameStructure;
            info.filesToImport = supportedImageFiles;
            // No target file is set and a confirmation is requested; the context created next
            // gives the import access to the viewer's document.
            info.TargetFile = null; info.showConfirmation = true;

            //update job info from viewer context
            info.importContext = new ImportHandlerContextImpl(viewerContext);

            return info;
        }

        private static bool SameFileExtension(string[] supportedImageFiles)
        {
            // Null, empty or single-file arrays count as sharing one extension.
            if (supportedImageFiles == null || supportedImageFiles.Length < 2)
                return true;
            try
            {
                String ext = System.IO.Path.GetExtension(supportedImageFiles[0]);
                // Extensions are compared case-sensitively, so ".tif" and ".TIF" count as
                // different.
                for (int i = 1; i < supportedImageFiles.Length; ++i)
                    if (!ext.Equals(System.IO.Path.GetExtension(supportedImageFiles[i])))
                        return false;
                return true;
            }
            catch (Exception)
            {//any paths are invalid for some reason - this case are always false
                return false;
            }
        }

        public event AsyncCompletedEventHandler OperationCompleted;
    }
}
