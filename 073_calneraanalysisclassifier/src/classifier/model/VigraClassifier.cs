/*
 * Holds a group of Vigra random forests together with the feature set and the class list they were
 * trained with, and runs pixel probability prediction through the Ilastik interop layer. The
 * forests, classes and features come from InitializeFromFile, which reads an Ilastik project file,
 * or from LoadSettings, which reads XML. PredictProbabilities does work only once forests exist.
 * SaveSettings writes the features, random-forest and classes elements that LoadSettings later
 * finds by tag name. Reset disposes the native forests and runs before every load and from
 * Dispose, so each load replaces the shared forest state instead of adding to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using calnera.objectstore;
using System.Xml;
using vigraInterop;
using System.Drawing;
using calnera.analysis.classifier.classifier.runner;

namespace calnera.analysis.classifier.classifier.model
{
    public class VigraClassifier
    {
        /// <summary>
        /// A single interop object is created in the constructor and used for every prediction call
        /// of this instance.
        /// </summary>
        private IlastikClassifierInterop m_interop;
        /// <summary>
        /// Null means untrained, and both IsTrained and Reset test this. When no class list is
        /// stored, the class count is taken from the first forest.
        /// </summary>
        private VigraRandomForest[]? m_Classifiers;
        /// <summary>
        /// Can be null after LoadSettings finds neither stored classes nor forests.
        /// </summary>
        private MLTrainingClass[] m_Classes;

        /// <summary>
        /// LoadSettings gives class 0 this name when it builds default classes, and marks a stored
        /// class as background only when its name matches this exactly.
        /// </summary>
        public const string BackgroundClassName = "Background";

        /// <summary>
        /// The constructor sets this, and ReadIlastikFile overwrites it with the value derived from
        /// the forest's input width. LoadSettings leaves it unchanged.
        /// </summary>
        public int ChannelCount { get; private set; }
        public FeatureSet FeatureSet { get; }

        public bool IsTrained => m_Classifiers != null;
        public bool Uses3DFeatures => FeatureSet.Contains3DFeatures;

        public MLTrainingClass[] Classes
        {
            set { m_Classes = value; }
            get { return m_Classes; }
        }

        #region Construction

        public VigraClassifier(int channelCount)
        {
            FeatureSet = new FeatureSet(channelCount);
            ChannelCount = channelCount;
            m_Classifiers = null;
            m_interop = new IlastikClassifierInterop();
        }
        #endregion //Construction
        #region IImageMLClassifier Members

        /// <summary>
        /// This is the number of samples for one channel. The forest's input width is this count
        /// times the channel count.
        /// </summary>
        public int FeatureCount { get { return FeatureSet.SampleCount; } }

        /// <summary>
        /// X and Y both take the largest feature scale in pixels, and Z is the largest z-direction
        /// scale only when some feature is 3D. For example, a largest scale of 10 with only 2D
        /// features gives (10, 10, 0).
        /// </summary>
        public FeatureCalculationBorder GetBorderSize()
        {
            int x = FeatureSet.MaxScaleInPixels;
            int y = x;
            int z = Uses3DFeatures ? FeatureSet.MaxScaleInPixelsZDirection : 0;
            return new FeatureCalculationBorder(x, y, z);
        }

        /// <summary>
        /// The IsTrained check comes before the null checks, so an untrained classifier returns
        /// quietly even when input is null. A canceled monitor also returns before any prediction.
        /// Exceptions from the native call are logged and not rethrown, so the caller sees no error
        /// beyond the log entry.
        /// </summary>
        public void PredictProbabilities(ImageBuffer propabilityBuffer, IlastikPredictProbabilityInput? input, IProgressMonitor monitor)
        {
            if (!IsTrained)
                return;

            // sanity check
            FeatureMultiBufferVigraWrapper? featureBuffer = input?.FeatureBuffer;
            if (featureBuffer == null)
                throw new ArgumentNullException(nameof(featureBuffer));
            if (propabilityBuffer == null)
                throw new ArgumentNullException(nameof(propabilityBuffer));

            // sanity check
            if (monitor.IsCanceled)
                return;

            // whole segmentation is stored in a single probability object
            try
            {
                // All forests are passed together, and results go directly into the probability
                // buffer's channels through its raw data pointer. input cannot be null here
                // because featureBuffer was read from it and checked.
                m_interop.PredictProbabilitiesMultiThreaded(m_Classifiers, featureBuffer.VigraFeatureMultiBuffer, propabilityBuffer.Channels, propabilityBuffer.DataPtr, input.DegreeOfParallelism, monitor);
            }
            catch (Exception e)
            {
                AnalysisCore.LoggerFactory.CreateLogger<IlastikClassifierInterop>().LogError(AnalysisEventIds.OperationsClassifier_PredictProbabilitiesFailed, e, "Failed to predict probabilities.");
            }
        }

        #endregion
        #region Reset/Load/Save

        /// <summary>
        /// Disposes each native forest and clears the array so IsTrained becomes false. The class
        /// list and the feature set are left as they are.
        /// </summary>
        private void Reset()
        {
            if (m_Classifiers != null)
            {
                foreach (VigraRandomForest? forest in m_Classifiers)
                {
                    forest?.Dispose();
                }
                m_Classifiers = null;
            }
        }

        /// <summary>
        /// Reads the child elements by tag name at any depth below element. Features are
        /// deserialized into the existing FeatureSet instance, not into a new one. The compressed
        /// flag selects which decision-tree decoder is used, so it must match the way the trees
        /// were stored.
        /// </summary>
        public void LoadSettings(XmlElement element, bool compressed)
        {
            Reset();
            XmlNodeList featureNodes = element.GetElementsByTagName("features");
            if (featureNodes.Count > 0)
                VigraFeatureSetSerializer.DeserializeFeatureSet(FeatureSet, (XmlElement)featureNodes[0]);
            XmlNodeList forestNodes = element.GetElementsByTagName("random-forest");
            // With no stored forests the classifier stays untrained, but features and classes are
            // still loaded.
            if (forestNodes.Count == 0)
            {
                m_Classifiers = null;
            }
            else
            {
                m_Classifiers = new VigraRandomForest[forestNodes.Count];
                for (int i = 0; i < m_Classifiers.Length; i++)
                {
                    XmlElement forestElement = (XmlElement)forestNodes[i];
                    m_Classifiers[i] = new VigraRandomForest();
                    // Each forest element is expected to contain options, ext-params and
                    // decision-trees children, and only the first of each is read.
                    IlastikClassifierReader.LoadRandomForestOptions(m_Classifiers[i], (XmlElement)forestElement.GetElementsByTagName("options")[0]);
                    IlastikClassifierReader.LoadRandomForestExtParams(m_Classifiers[i], (XmlElement)forestElement.GetElementsByTagName("ext-params")[0]);
                    if (compressed)
                        IlastikClassifierReader.LoadRandomForestDecisionTrees(m_Classifiers[i], (XmlElement)forestElement.GetElementsByTagName("decision-trees")[0]);
                    else
                        IlastikClassifierReader.LoadRandomForestDecisionTreesUnCompressed(m_Classifiers[i], (XmlElement)forestElement.GetElementsByTagName("decision-trees")[0]);
                }
            }

            XmlNodeList classesNodes = element.GetElementsByTagName("classes");
            // When no classes are stored, they are built from the first forest's class count.
            // Class k gets color index k+1 and the name "Class k", and class 0 is then renamed
            // Background and marked as background. For example, three classes become Background,
            // Class 1 and Class 2.
            if (classesNodes == null || classesNodes.Count == 0)
            {
                if (m_Classifiers == null || m_Classifiers.Length == 0)
                {
                    // With neither classes nor forests there is nothing to build classes from, so
                    // the list is set to null and loading stops here.
                    m_Classes = null!;
                    return;
                }
                int classCount = m_Classifiers[0].GetClassCount();
                m_Classes = new MLTrainingClass[classCount];
                for (int k = 0; k < classCount; k++)
                {
                    MLTrainingClass theClass = new MLTrainingClass
                    {
                        Color = ObjectColor.GetColor(k + 1),
                        Name = String.Format("Class {0}", k),
                        IsActive = true
                    };
                    m_Classes[k] = theClass;
                }
                m_Classes[0].Name = BackgroundClassName;
                m_Classes[0].IsBackgroundClass = true;
            }
            else
            {
                XmlNodeList classNodes =  ((XmlElement)classesNodes[0]!).GetElementsByTagName("class");
                m_Classes = new MLTrainingClass[classNodes.Count];
                for (int j = 0; j < m_Classes.Length; j++)
                {
                    XmlElement currentElement = (XmlElement)classNodes[j];
                    MLTrainingClass theClass = new MLTrainingClass {Name = currentElement.GetAttribute("name")};

                    bool isActive;
                    // A missing active attribute, or one that does not parse, counts as active.
                    if (! bool.TryParse(currentElement.GetAttribute("active"), out isActive))
                        isActive = true;

                    if (theClass.Name == null)
                        throw new ArgumentException("missing: name");
                    // The color must be an integer in invariant culture. Otherwise int.Parse
                    // throws and loading stops with the class array only partly filled.
                    theClass.Color = int.Parse(currentElement.GetAttribute("color"), CultureInfo.InvariantCulture);
                    theClass.IsActive = isActive;
                    // Background status comes only from an exact name match, not from the class's
                    // position in the list.
                    theClass.IsBackgroundClass = theClass.Name == BackgroundClassName;
                    m_Classes[j] = theClass;
                }
            }
        }

        /// <summary>
        /// element must belong to a document, because every new node is created from its
        /// OwnerDocument. Forests are written only when the classifier is trained, each one as a
        /// random-forest element holding options, ext-params and decision-trees. Color and active
        /// flags use invariant culture so that LoadSettings can parse them back.
        /// </summary>
        public void SaveSettings(XmlElement element)
        {
            XmlElement featureRoot = element.OwnerDocument!.CreateElement("features");
            VigraFeatureSetSerializer.SerializeFeatureSet(FeatureSet, featureRoot);
            element.AppendChild(featureRoot);

            if (m_Classifiers != null)
            {
                XmlElement forestRoot = element!.OwnerDocument!.CreateElement("random-forests");
                foreach (VigraRandomForest forest in m_Classifiers)
                {
                    XmlElement options = element.OwnerDocument.CreateElement("options");
                    IlastikClassifierReader.SaveRandomForestOptions(forest, options);
                    XmlElement extParams = element.OwnerDocument.CreateElement("ext-params");
                    IlastikClassifierReader.SaveRandomForestExtParams(forest, extParams);
                    XmlElement dTrees = element.OwnerDocument.CreateElement("decision-trees");
                    IlastikClassifierReader.SaveRandomForestDecisionTrees(forest, dTrees);
                    XmlElement randomForest = element.OwnerDocument.CreateElement("random-forest");
                    randomForest.AppendChild(options);
                    randomForest.AppendChild(extParams);
                    randomForest.AppendChild(dTrees);
                    forestRoot.AppendChild(randomForest);
                }
                element.AppendChild(forestRoot);
            }

            XmlElement classesRoot = element.OwnerDocument!.CreateElement("classes");
            element.AppendChild(classesRoot);
            // IsBackgroundClass is not written. LoadSettings derives it again from the class name.
            foreach (MLTrainingClass theClass in m_Classes)
            {
                XmlElement cElement = element.OwnerDocument.CreateElement("class");
                classesRoot.AppendChild(cElement);
                cElement.SetAttribute("name", theClass.Name);
                cElement.SetAttribute("color", theClass.Color.ToString(CultureInfo.InvariantCulture));
                cElement.SetAttribute("active", theClass.IsActive.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Clears the forests and the feature set before reading, so a failed load leaves nothing
        /// from the previous state. A missing file is reported through errorHandler and returns
        /// with the classifier untrained. Errors while reading are thrown again as an IOException
        /// that carries only the original message.
        /// </summary>
        public void InitializeFromFile(string filePath, IErrorHandler errorHandler)
        {
            if(string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));
            if (errorHandler == null)
                throw new ArgumentNullException(nameof(errorHandler));

            Reset();
            FeatureSet.Clear();

            if(!System.IO.File.Exists(filePath))
            {
                ErrorDescription description = new ErrorDescription("The specified file could not be found!");
                errorHandler.HandleError(description);
                return;
            }

            try
            {
                ReadIlastikFile(filePath);
            }
            catch (Exception e)
            {
                throw new System.IO.IOException("Failed to load Ilastik classifier settings: " + e.Message);
            }

            // The first forest's input width must equal the samples per channel times the channel
            // count. ReadIlastikFile derives the channel count by integer division, so a width
            // that is not an exact multiple fails this check. For example, a width of 37 with 12
            // samples gives 3 channels, and since 36 ≠ 37 the forests are dropped.
            if (m_Classifiers[0].GetFeatureCount() != FeatureSet.SampleCount * FeatureSet.ChannelCount)
            {
                Reset();
                throw new System.IO.IOException("The provided Ilastik classifier is not supported yet!");
            }
        }

        /// <summary>
        /// This method neither resets the forests nor clears the feature set; InitializeFromFile
        /// does both before calling it. It replaces the forests and classes, adds features to the
        /// feature set, and sets the channel count. When the reader fails, the exception is wrapped
        /// with the reader's own error message.
        /// </summary>
        public void ReadIlastikFile(string filePath)
        {
            IlastikClassifierReader reader = new IlastikClassifierReader();
            try
            {
                reader.Read(filePath);
            }
            catch (Exception e)
            {
                throw new Exception(reader.ErrorMessage, e);
            }
            VigraRandomForest[] classifiers = reader.GetClassifiers();
            // The forests are copied into a new array owned by this instance.
            m_Classifiers = new VigraRandomForest[classifiers.Length];
            for (int c = 0; c < m_Classifiers.Length; c++)
            {
                m_Classifiers[c] = classifiers[c];
            }

            int[] classColors = reader.GetClassColors();
            String[] classNames = reader.GetClassNames();

            //Read in class names and colors.
            int numClasses = classColors.Length/3;
            MLTrainingClass[] trainingClasses = new MLTrainingClass[numClasses];
            for (int classIndex = 0; classIndex < numClasses; classIndex++)
            {
                MLTrainingClass objectClass = new MLTrainingClass();

                // The three-argument overload gives full alpha. Any component outside 0 to 255
                // makes it throw.
                Color color = Color.FromArgb(classColors[3*classIndex + 0],
                                             classColors[3*classIndex + 1],
                                             classColors[3*classIndex + 2]);

                // The color is stored as a packed ARGB integer, the same form LoadSettings reads
                // from the color attribute.
                objectClass.Color = color.ToArgb();

                // set class name to file's value if available,
                // otherwise use reasonable default names
                if (classIndex == 0)
                {
                    if (classNames.Length > classIndex)
                    {
                        objectClass.Name = classNames [classIndex];
                    }
                    else
                    {
                        objectClass.Name = BackgroundClassName;
                    }
                    objectClass.IsActive = false;
                }
                else
                {
                    if (classNames.Length > classIndex)
                    {
                        objectClass.Name = classNames [classIndex];
                    }
                    else
                    {
                        objectClass.Name = "Class " + classIndex.ToString ();
                    }
                    objectClass.IsActive = true;
                }
                trainingClasses [classIndex] = objectClass;
            }
            Classes = trainingClasses;

            // Feature names from the newer format are treated as 3D unless they contain "in 2D".
            // Files in the old format use one flag for the whole stack instead.
            bool createdIn3d = true;
            if (reader.IsOldVersion())
            {
                createdIn3d = reader.IsCreatedIn3dStack();
            }

            // The two lists are parallel: entry i pairs an identifier suffix with the display text
            // searched for in Ilastik feature names.
            List<string> desiredFeaturesSerialized = new List<string>();
            List<string> supportedFeaturesSerialized = new List<string>();
            desiredFeaturesSerialized.Add ("GaussianSmoothing");
            desiredFeaturesSerialized.Add ("LaplacianOfGaussian");
            desiredFeaturesSerialized.Add ("GaussianGradientMagnitude");
            desiredFeaturesSerialized.Add ("DifferenceOfGaussians");
            desiredFeaturesSerialized.Add ("StructureTensorEigenvalues");
            desiredFeaturesSerialized.Add ("HessianOfGaussianEigenvalues");

            supportedFeaturesSerialized.Add ("Gaussian Smoothing");
            supportedFeaturesSerialized.Add ("Laplacian of Gaussian");
            supportedFeaturesSerialized.Add ("Gaussian Gradient Magnitude");
            supportedFeaturesSerialized.Add ("Difference of Gaussians");
            supportedFeaturesSerialized.Add ("Structure Tensor Eigenvalues");
            supportedFeaturesSerialized.Add ("Hessian of Gaussian Eigenvalues");

            String[] featureNames = reader.GetFeatureNames ();
            foreach(string featureName in featureNames)
            {
                // The scale is the text between the first '=' and the first ')'. For example, a
                // name containing "(sigma=1.6)" gives "1.6".
                int label_start = featureName.IndexOf('=', 0);
                int label_lenght = featureName.IndexOf (')', 0) - label_start - 1;

                Char[] labelChars = new Char[label_lenght];
                for (int i = 0; i < label_lenght; i++)
                {
                    labelChars [i] = featureName [label_start + i + 1];
                }
                double featureScale;
                // The TryParse result is not checked, so a scale that does not parse leaves
                // featureScale at 0. Exponents and thousands separators are not accepted.
                Double.TryParse(new String(labelChars), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                     NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out featureScale);

                bool createFeatureIn3d = createdIn3d;
                if (!reader.IsOldVersion() && featureName.IndexOf("in 2D", 0) >= 0)
                {
                    //then this feature was definitely created at a single z-slice
                    createFeatureIn3d = false;
                }
                //Create a feature for each iteration over channels of this Ilastik feature.
                for (int desiredFeatureIndex = 0; desiredFeatureIndex < desiredFeaturesSerialized.Count; desiredFeatureIndex++)
                {
                    // This is a substring test against each display text. A feature name that
                    // contains none of them adds nothing.
                    if (featureName.IndexOf (supportedFeaturesSerialized [desiredFeatureIndex], 0) >= 0)
                    {
                        string Id = string.Format(@"calnera.analysis.classifier.{0}", desiredFeaturesSerialized[desiredFeatureIndex]);
                        FeatureSet.AddUnique(Id, featureScale, createFeatureIn3d);
                    }
                }
                // remark: we can't set feature sets IDs, because some legacy feature names are ambiguous
                // e.g. "GaussianSmoothing" -> "Gaussian Filter" (legacy) -> "Moving Average" or "Gaussian (Weighted)"
                FeatureSet.IsIlastikFeatureSet = true;
            }

            // The forest's input width covers every channel, so dividing by the samples per
            // channel gives the channel count. If no feature was recognised, the sample count is
            // zero and this throws, and InitializeFromFile turns that into an IOException.
            int tempNumChannels = m_Classifiers [0].GetFeatureCount () / FeatureSet.SampleCount;
            FeatureSet.ChannelCount = tempNumChannels;
            ChannelCount = tempNumChannels;
            // The file is closed only when reading got this far without an exception.
            reader.CloseFile ();
        }

        /// <summary>
        /// Releases the native forests. The instance can be loaded again afterwards.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }
        #endregion // Reset/Load/Save
    }
}
