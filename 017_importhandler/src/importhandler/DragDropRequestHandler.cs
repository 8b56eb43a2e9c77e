/*
 * Accepts every file drag and imports the files on drop. A drop of one unhandled file with the
 * .ied extension is scheduled directly as an import-definition job. Any other drop is handed to a
 * ResolveFileDropRequestJob, whose JobFinished handler passes the resolved file names to
 * GetImportJobInfo and starts the import asynchronously. ImportIED and ImportSupportedFiles are
 * static and can also be called on their own.
 */
using System;
using calnera.browser.runtime;

namespace importhandler
{
    class DragDropRequestHandler : FileDragDropRequestHandler
    {
        public void handleFileDragRequest(FileDragRequest fileDragRequest)
        {
            // Drags are accepted without inspecting the files; the files are only examined when
            // the drop is resolved.
            fileDragRequest.Accept = true;
        }

        public void handleFileDropRequest(FileDropRequest fileDropRequest)
        {
            HandleDropRequestCore(fileDropRequest);
        }

        public void initializeRequestHandler()
        {
        }

        public static void ImportSupportedFiles(calnera.browser.ViewerContext viewerContext, string[] supportedImageFiles)
        {
            ImportHandlerUI.CheckInitialized();

            ImportJobInfo info = ImportExportClient.GetImportJobInfo(viewerContext, supportedImageFiles);
            // Null means no files were given or the user cancelled the many-files dialog.
            if (info == null)
                return;
            ImportRunner.RunAsync(info);
        }

        static public void ImportIED(string iedFileName)
        {
            ImportHandlerUI.CheckInitialized();

            calnera.browser.importexport.ImportExportDefinitionFileJob job = new calnera.browser.importexport.ImportExportDefinitionFileJob(iedFileName);

            calnera.Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.SAME_SCHEDULING);
        }

        static void HandleDropRequestCore(FileDropRequest fileDropRequest)
        {
            //Shortcut, if only one ied-file is dropped
            if (fileDropRequest.Files.Length == 1 && !fileDropRequest.Files[0].Handled)
            {
                try
                {
                    // The extension is lowercased first, so "A.IED" also matches. An exception
                    // from GetExtension is swallowed and the drop continues on the general path
                    // below.
                    if (System.IO.Path.GetExtension(fileDropRequest.Files[0].Filename).ToLower().Equals(".ied"))
                    {
                        ImportIED(fileDropRequest.Files[0].Filename);
                        // The file is marked handled and the general resolve job is skipped.
                        fileDropRequest.Files[0].Handled = true;
                        return;
                    }
                }
                catch (System.Exception) //invalid chars in path cause exception
                {
                }
            }

            ImportHandlerUI.CheckInitialized();

            ResolveFileDropRequestJob job = new ResolveFileDropRequestJob(fileDropRequest);
            job.JobFinished += new calnera.browser.jobs.JobFinishedEventHandler(CollectFilesFinished);
            calnera.Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.SAME_SCHEDULING);
        }

        static void CollectFilesFinished(calnera.browser.jobs.Job job)
        {
            // Any result other than SUCCEEDED ends here and nothing is imported.
            if (job.Result != calnera.browser.jobs.JobResult.SUCCEEDED)
                return;

            ResolveFileDropRequestJob dropJob = (ResolveFileDropRequestJob)job;
            string[] supportedFilenames = dropJob.FilesToImport;

            ImportSupportedFiles(dropJob.FileDropRequest.ViewerContext, supportedFilenames);
        }
    }
}
