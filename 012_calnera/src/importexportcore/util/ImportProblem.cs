/*
 * Carries the state of one import: the inputs found, the target file description, the
 * ImportExportDefinition that scenarios fill, the chosen scenario, the operators, and the layout
 * flags that scenarios read in Matches. Both constructors create a fresh definition and then call
 * Init. Init creates empty lists, resets the flags and removes the labeled-image option. The
 * one/same flags start true, and the sparse and well-plate flags start false.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using calnera.MediaHandler;
using calnera.browser.importexport;

namespace importexportcore.util
{
    public class ImportProblem
    {
        public List<ImportScopeInfo> ImportInfoList;
        public List<string> UnsupportedFiles;
        
        /// <summary>
        /// Set once in the constructor; a null argument is replaced by a default TargetFileInfo.
        /// </summary>
        public readonly TargetFileInfo TargetFile;
        public readonly calnera.browser.importexport.ImportExportDefinition ImportDefinition;
        public ImportScenario ImportScenario;

        public List<IOperator> OperatorList;
        
        public bool oneFile = true;
        public bool oneImage = true;
        public bool onePlane = true;
        public bool oneFrame = true;
        public bool oneChannel = true;
        public bool oneScope = true;
        public bool samePlanes = true;
        public bool sameFrames = true;
        public bool sameChannels = true;
        public bool sameWidth = true;
        public bool sameHeight = true;
        public bool samePixeltype = true;
        public bool hasSparseFile = false;
        public bool hasWellPlate = false;

        /// <summary>
        /// ResetFlags does not touch this flag, so it keeps its value across resets; only its
        /// initializer sets it false.
        /// </summary>
        public bool asOneChannel = false;

        public ImportProblem()
        {
            this.ImportDefinition = new calnera.browser.importexport.ImportExportDefinition();
            this.TargetFile = new TargetFileInfo();
            Init();
        }
        public ImportProblem(global::importexportcore.util.TargetFileInfo targetFileInfo)
        {
            this.ImportDefinition = new calnera.browser.importexport.ImportExportDefinition();
            if (targetFileInfo == null)
            {
                this.TargetFile = new TargetFileInfo();
            }
            else
            {
                this.TargetFile = targetFileInfo;
            }
            Init();
        }


        /// <summary>
        /// Stored only as the presence of the labeled-image key in the definition's options, the
        /// same key that IsAutoColorRangeRequired checks. Setting true stores the key with a null
        /// value, and setting false removes it.
        /// </summary>
        public bool AsObjects
        {
            get
            {
                return ImportDefinition.Options.ContainsKey("calnera.browser.importexportcore.import-labeled-image");
            }
            set
            {
                if (value)
                    ImportDefinition.Options["calnera.browser.importexportcore.import-labeled-image"] = null;
                else
                    ImportDefinition.Options.Remove("calnera.browser.importexportcore.import-labeled-image");
            }
        }

        /// <summary>
        /// Restores every flag except asOneChannel to its initial value.
        /// </summary>
        public void ResetFlags()
        {
            oneFile = true;
            oneImage = true;
            onePlane = true;
            oneFrame = true;
            oneChannel = true;
            oneScope = true;
            samePlanes = true;
            sameFrames = true;
            sameChannels = true;
            sameWidth = true;
            sameHeight = true;
            samePixeltype = true;
            hasSparseFile = false;
            hasWellPlate = false;
        }

        /// <summary>
        /// Returns false when no scenario is chosen; otherwise the chosen scenario's Matches
        /// decides, using this problem's current flags.
        /// </summary>
        public bool MatchesScenario()
        {
            if (this.ImportScenario == null)
                return false;

            return this.ImportScenario.Matches(this);
        }
        private void Init()
        {
            this.ImportInfoList = new List<ImportScopeInfo>();
            this.UnsupportedFiles = new List<string>();

            OperatorList = new List<IOperator>();

            ResetFlags();
            // This must run after ImportDefinition is assigned, since the AsObjects setter writes
            // to its options.
            this.AsObjects = false; //no importAsObject as default
        }
    }
}
