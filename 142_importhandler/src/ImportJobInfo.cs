using System;

using System.Windows.Forms;

using importexportcore.util;
using calnera.browser.importexport;
using static calnera.Browser;
using calnera.browser;

namespace importhandler
{
    /// <summary>
    /// Settings for one import request, passed into AnalyzeImportJob.
    /// </summary>
    public class ImportJobInfo
    {
		public TargetFileInfo TargetFile;

		public String[] filesToImport;
		public bool showConfirmation = false;

		public IOperator op;
		public ImportHandlerContext importContext;

		// used to not scan files for structure information
		public bool assumeSameStructure;

		// "create objects" on finish
		public bool importAsObjects;
    }
}
