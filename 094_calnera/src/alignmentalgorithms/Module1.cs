/*
 * Registers image alignment algorithms and optimizers with a plugin host, and sets up the
 * constructors and flags of the algorithm classes. The host gets the shared
 * AlignmentAlgorithmsPluginExtensions instance from AlignmentAlgorithmsPlugin.getExtensionObject.
 * It lists descriptors through GetAlgorithms and GetOptimizers, then calls CreateInstance on a
 * descriptor to build a new algorithm or optimizer that receives that descriptor. Several
 * algorithm constructors set power-of-two sizing, overlap padding and multithreading flags. The
 * correlation base class helpers score candidate shifts with one metric each and return the
 * highest-weighted one, while the manual algorithm loads tile relations from an XML file the user
 * picks.
 */
using calnera.alignment;
using System;
using System.Runtime.InteropServices;
namespace alignmentalgorithms
{
    /// <summary>
    /// Pairs an identifier and display name with a factory for PhaseCorrelationAlignmentAlgorithm;
    /// GetAlgorithms below lists it first.
    /// </summary>
    internal class PhaseCorrelationDescriptor : calnera.alignment.core.AlgorithmDescriptor
    {
        public PhaseCorrelationDescriptor()
            : base()
        {
            // Identifier and Name are assigned after the base constructor has run, so these values
            // replace anything it set.
            this.Identifier = "algorithm.phasecorreltation";
            this.Name = "Phase Correlation Method (PCM)";
        }

        /// <summary>
        /// Builds a new algorithm on every call and passes it this descriptor; nothing is cached,
        /// so two calls give two independent instances.
        /// </summary>
        public override calnera.alignment.AlignmentAlgorithm CreateInstance()
        {
            calnera.alignment.PhaseCorrelationAlignmentAlgorithm alignmentAlgorithm = new calnera.alignment.PhaseCorrelationAlignmentAlgorithm(this);
            return (AlignmentAlgorithm)alignmentAlgorithm;
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Factory for TemplateMatchingAlignmentAlgorithm, third in the order GetAlgorithms returns.
    /// </summary>
    internal class TemplateMatchingDescriptor : calnera.alignment.core.AlgorithmDescriptor
    {
        public TemplateMatchingDescriptor()
            : base()
        {
            this.Identifier = "algorithm.templatematching";
            this.Name = "Template matching alignment";
        }

        /// <summary>
        /// Each call yields a separate instance, which its constructor makes single-threaded.
        /// </summary>
        public override calnera.alignment.AlignmentAlgorithm CreateInstance()
        {
            TemplateMatchingAlignmentAlgorithm alignmentAlgorithm = new TemplateMatchingAlignmentAlgorithm(this);
            return (AlignmentAlgorithm)alignmentAlgorithm;
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Factory for FFTNormalizedCrossCorrelationAlignmentAlgorithm, second in the order
    /// GetAlgorithms returns.
    /// </summary>
    internal class FFTNormalizedCrossCorrelationDescriptor : calnera.alignment.core.AlgorithmDescriptor
    {
        public FFTNormalizedCrossCorrelationDescriptor()
            : base()
        {
            this.Identifier = "algorithm.fftncc";
            this.Name = "Normalized Cross Correlation Method (FFT-NCC)";
        }

        /// <summary>
        /// Each call yields a separate instance, which its constructor makes multithreaded with
        /// AutoMask off.
        /// </summary>
        public override calnera.alignment.AlignmentAlgorithm CreateInstance()
        {
            calnera.alignment.FFTNormalizedCrossCorrelationAlignmentAlgorithm alignmentAlgorithm = new calnera.alignment.FFTNormalizedCrossCorrelationAlignmentAlgorithm(this);
            return (AlignmentAlgorithm)alignmentAlgorithm;
        }
    }
}
namespace calnera.alignment
{
    internal partial class TemplateMatchingAlignmentAlgorithm : AlignmentAlgorithmBase
    {
        /// <summary>
        /// Only turns multithreading off; every other setting stays as the base constructor leaves
        /// it.
        /// </summary>
        public TemplateMatchingAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
            this.IsMultiThreaded = false;
        }
    }
}
namespace calnera.alignment
{
    /// <summary>
    /// One relation read from an alignment description file: a tile index pair, a neighbor index
    /// pair, and dx, dy, dangle and quality values, each copied from the attribute of the same
    /// name. Fields are public and mutable.
    /// </summary>
    public class ManualAlignmentLine
    {
        public int tileIndexX;
        public int tileIndexY;
        public int neighborIndexX;
        public int neighborIndexY;
        public float dx;
        public float dy;
        public float dangle;
        public float quality;

        /// <summary>
        /// Every field starts at zero; the XML loader overwrites all eight, so zeros only remain on
        /// objects built some other way.
        /// </summary>
        public ManualAlignmentLine()
            : base()
        {
            this.tileIndexX = 0;
            this.tileIndexY = 0;
            this.neighborIndexX = 0;
            this.neighborIndexY = 0;
            this.dx = 0f;
            this.dy = 0f;
            this.dangle = 0f;
            this.quality = 0f;
        }
    }
}
namespace calnera.alignment
{
    public partial class ManualAlignmentAlgorithm : AlignmentAlgorithmBase
    {
        /// <summary>
        /// Relations loaded by the constructor, in document order; empty when the dialog is
        /// cancelled or the first relation fails to parse.
        /// </summary>
        private System.Collections.Generic.List<ManualAlignmentLine> m_lines;

        /// <summary>
        /// Shows a modal Windows Forms file dialog during construction, so it must run on a thread
        /// that can show UI (a single-threaded apartment thread). If the user cancels, the object
        /// is built with no lines and no message.
        /// </summary>
        public ManualAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Filter = "Alignment description files (*.alignmentDescr)|*.alignmentDescr|All files (*.*)|*.*";
            // Created before the dialog so the list exists, empty, even when the user cancels or
            // loading fails.
            this.m_lines = new System.Collections.Generic.List<ManualAlignmentLine>();
            if (((System.Windows.Forms.CommonDialog)openFileDialog1).ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // A null resolver keeps the loader from fetching external DTDs or entities named
                // in the file; only the chosen file is read.
                document.XmlResolver = null;
                try
                {
                    // I/O errors such as a missing or locked file are not among the caught
                    // exception types below, so they propagate out of the constructor.
                    document.Load(openFileDialog1.FileName);
                    // The //relation XPath matches relation elements at any depth, not only direct
                    // children of the root, and yields them in document order.
                    System.Collections.IEnumerator iter = document.DocumentElement.SelectNodes("//relation").GetEnumerator();
                    try
                    {
                        // Lines are added one at a time, so if a later relation throws, those
                        // parsed before it stay in m_lines and the rest are dropped. Example: if
                        // the third of five relations fails, m_lines keeps two.
                        while (iter.MoveNext())
                        {
                            System.Xml.XmlNode node = (System.Xml.XmlNode)iter.Current;
                            ManualAlignmentLine line = new ManualAlignmentLine();
                            // Every attribute must be present. A missing one throws, and the
                            // error is reported below. XmlConvert parses with invariant
                            // culture, so decimals must use a dot.
                            line.tileIndexX = System.Xml.XmlConvert.ToInt32((node.Attributes["tileIndexX"]).Value);
                            line.tileIndexY = System.Xml.XmlConvert.ToInt32((node.Attributes["tileIndexY"]).Value);
                            line.neighborIndexX = System.Xml.XmlConvert.ToInt32((node.Attributes["neighborIndexX"]).Value);
                            line.neighborIndexY = System.Xml.XmlConvert.ToInt32((node.Attributes["neighborIndexY"]).Value);
                            line.dx = System.Xml.XmlConvert.ToSingle((node.Attributes["dx"]).Value);
                            line.dy = System.Xml.XmlConvert.ToSingle((node.Attributes["dy"]).Value);
                            line.dangle = System.Xml.XmlConvert.ToSingle((node.Attributes["dangle"]).Value);
                            line.quality = System.Xml.XmlConvert.ToSingle((node.Attributes["quality"]).Value);
                            m_lines.Add(line);
                        }
                    }
                    finally
                    {
                        // Disposes the enumerator the way a foreach loop would, whether or not
                        // parsing threw.
                        System.IDisposable disposable = iter as System.IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
                catch (System.Xml.XmlException e)
                {
                    // Malformed XML: the message is shown and the constructor still returns
                    // normally, keeping any lines read so far.
                    System.Windows.Forms.MessageBox.Show(((System.Exception)e).Message);
                    GC.KeepAlive((object)this);
                }
                catch (System.FormatException e)
                {
                    // Raised when attribute text is not a valid number, such as "12a".
                    System.Windows.Forms.MessageBox.Show(((System.Exception)e).Message);
                    GC.KeepAlive((object)this);
                }
                catch (System.OverflowException e)
                {
                    // Raised when an integer attribute is outside the Int32 range, such as
                    // "3000000000".
                    System.Windows.Forms.MessageBox.Show(((System.Exception)e).Message);
                    GC.KeepAlive((object)this);
                }
                catch (System.NullReferenceException e)
                {
                    // Raised when an attribute is absent, because the indexer then yields null
                    // before Value is read.
                    System.Windows.Forms.MessageBox.Show(((System.Exception)e).Message);
                    GC.KeepAlive((object)this);
                }
            }
        }

        /// <summary>
        /// Turns each rectangle's origin into a grid index by dividing it by that rectangle's own
        /// size and rounding up. Results go out through the four pointers, which must point to
        /// writable ints.
        /// </summary>
        private unsafe void getTileIndex(System.Drawing.Rectangle movingBounds, System.Drawing.Rectangle fixedBounds, int* tileIndexX, int* tileIndexY, int* neighborIndexX, int* neighborIndexY)
        {
            double d;
            double d2;
            double d3;
            // Example: X=1024, Width=512 gives ceil(2.0)=2, and X=1000 also gives ceil(1.953)=2;
            // X=-100 gives ceil(-0.195)=0. A zero width or height makes the quotient non-finite
            // before the int cast.
            double d4 = (double)movingBounds.X;
            *tileIndexX = (int)global::System.Math.Ceiling(d4 / (double)movingBounds.Width);
            d3 = (double)movingBounds.Y;
            *tileIndexY = (int)global::System.Math.Ceiling(d3 / (double)movingBounds.Height);
            // Neighbor indices use fixedBounds in the same way, so each rectangle is measured
            // against its own size.
            d2 = (double)fixedBounds.X;
            *neighborIndexX = (int)global::System.Math.Ceiling(d2 / (double)fixedBounds.Width);
            d = (double)fixedBounds.Y;
            *neighborIndexY = (int)global::System.Math.Ceiling(d / (double)fixedBounds.Height);
            GC.KeepAlive((object)this);
        }
    }
}
namespace calnera.alignment
{
    public abstract partial class CorrelationBasedAlignmentAlgorithm : AlignmentAlgorithmBase
    {
        /// <summary>
        /// Subclasses return candidate corrections for correctionRegion of the two images; the
        /// selectBestCorrection helpers take arrays of the same type and rescore them.
        /// </summary>
        protected abstract AlignmentCorrection[] CalculateAlignmentCorrectionForImages(calnera.ImageAbstraction.ImageBuffer fixedImage, calnera.ImageAbstraction.ImageBuffer movingImage, System.Drawing.Rectangle correctionRegion);

        /// <summary>
        /// Both flags default to false; subclass constructors run after this one, so the values
        /// they set win.
        /// </summary>
        public CorrelationBasedAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
            this.RequiresPowerOfTwoImages = false;
            this.PadOverlap = false;
        }

        private bool requiresPowerOfTwoImages;

        /// <summary>
        /// Protected, so only subclasses read or change it; among the shown subclasses only
        /// PhaseCorrelationAlignmentAlgorithm sets it true.
        /// </summary>
        protected bool RequiresPowerOfTwoImages
        {
            // MarshalAs U1 marshals the bool as a single byte when the accessor is reached from
            // native code; managed callers see no difference.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.requiresPowerOfTwoImages;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.requiresPowerOfTwoImages = value;
            }
        }

        private bool padOverlap;

        /// <summary>
        /// Protected like RequiresPowerOfTwoImages; among the shown subclasses only
        /// PhaseCorrelationAlignmentAlgorithm sets it true.
        /// </summary>
        protected bool PadOverlap
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.padOverlap;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.padOverlap = value;
            }
        }

        /// <summary>
        /// Scores every candidate with calculateCrossCorrelationCoefficient, also scores the
        /// unshifted position, and returns whichever has the highest weight. The caller's array
        /// weights are overwritten in the process. corrections must not be null.
        /// </summary>
        private AlignmentCorrection selectBestCorrectionCCC(calnera.ImageAbstraction.ImageBuffer fixedImage, System.Drawing.Rectangle fixedBounds, calnera.ImageAbstraction.ImageBuffer movingImage, System.Drawing.Rectangle movingBounds, AlignmentCorrection[] corrections)
        {
            // A single candidate with positive weight is returned as it is, without rescoring; a
            // single candidate with weight zero or less falls through and is rescored like any
            // other.
            if (((corrections.Length == 1) && (corrections[0].Weight > 0f))
                ? true
                : false)
            {
                AlignmentCorrection alignmentCorrection = corrections[0];
                return alignmentCorrection;
            }
            // Offset of the moving rectangle from the fixed one, to which each candidate shift is
            // added. Example: moving Left 480 and fixed Left 0 give i=480.
            int i = movingBounds.Left - fixedBounds.Left;
            int num = movingBounds.Top - fixedBounds.Top;
            int index = 0;
            if (0 < corrections.Length)
            do
            {
                // Math.Round uses banker's rounding by default: 2.5 becomes 2, 3.5 becomes 4 and
                // -1.6 becomes -2. With i=480 and DeltaX=2.5, left=482.
                int num2 = (int)global::System.Math.Round((double)corrections[index].DeltaY) + num;
                int left = (int)global::System.Math.Round((double)corrections[index].DeltaX) + i;
                System.Drawing.Rectangle movingRoi = new System.Drawing.Rectangle(left, num2, movingBounds.Width, movingBounds.Height);
                float num3 = (float)this.calculateCrossCorrelationCoefficient(fixedImage, movingImage, movingRoi);
                // Writes the new score into the caller's array, so any weights the caller passed
                // in are lost.
                corrections[index].Weight = num3;
                index = index + 1;
            }
            while (index < corrections.Length);
            // Baseline with no extra shift, scored with the same metric; it starts as the best and
            // is returned with DeltaX and DeltaY of 0 if nothing beats it.
            System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(i, num, movingBounds.Width, movingBounds.Height);
            AlignmentCorrection alignmentCorrection2 = new AlignmentCorrection(0f, 0f, (float)this.calculateCrossCorrelationCoefficient(fixedImage, movingImage, rectangle2));
            AlignmentCorrection alignmentCorrection3 = alignmentCorrection2;
            int num4 = 0;
            int length = corrections.Length;
            if (0 < length)
            do
            {
                // Strict less-than keeps the earlier entry on ties, so the baseline wins any tie
                // and the first of equal candidates wins. A NaN weight never replaces the current
                // best, and a NaN baseline is never replaced.
                if ((double)alignmentCorrection3.Weight < (double)corrections[num4].Weight)
                {
                    alignmentCorrection3 = corrections[num4];
                }
                num4 = num4 + 1;
            }
            while (num4 < length);
            GC.KeepAlive((object)this);
            // For an empty array both loops are skipped and the baseline is returned.
            return alignmentCorrection3;
        }

        /// <summary>
        /// Same flow as selectBestCorrectionCCC, except that
        /// calculateSumOfSquaredDifferencesLeastSquaresFitGain does the scoring.
        /// </summary>
        private AlignmentCorrection selectBestCorrectionLSSD(calnera.ImageAbstraction.ImageBuffer fixedImage, System.Drawing.Rectangle fixedBounds, calnera.ImageAbstraction.ImageBuffer movingImage, System.Drawing.Rectangle movingBounds, AlignmentCorrection[] corrections)
        {
            if (((corrections.Length == 1) && (corrections[0].Weight > 0f))
                ? true
                : false)
            {
                AlignmentCorrection alignmentCorrection = corrections[0];
                return alignmentCorrection;
            }
            int i = movingBounds.Left - fixedBounds.Left;
            int num = movingBounds.Top - fixedBounds.Top;
            int index = 0;
            if (0 < corrections.Length)
            do
            {
                int num2 = (int)global::System.Math.Round((double)corrections[index].DeltaY) + num;
                int left = (int)global::System.Math.Round((double)corrections[index].DeltaX) + i;
                System.Drawing.Rectangle movingRoi = new System.Drawing.Rectangle(left, num2, movingBounds.Width, movingBounds.Height);
                // The largest value is picked as best, so this score is treated as growing with a
                // better match.
                float num3 = (float)this.calculateSumOfSquaredDifferencesLeastSquaresFitGain(fixedImage, movingImage, movingRoi);
                corrections[index].Weight = num3;
                index = index + 1;
            }
            while (index < corrections.Length);
            System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(i, num, movingBounds.Width, movingBounds.Height);
            AlignmentCorrection alignmentCorrection2 = new AlignmentCorrection(0f, 0f, (float)this.calculateSumOfSquaredDifferencesLeastSquaresFitGain(fixedImage, movingImage, rectangle2));
            AlignmentCorrection alignmentCorrection3 = alignmentCorrection2;
            int num4 = 0;
            int length = corrections.Length;
            if (0 < length)
            do
            {
                // Same strict comparison as the other helpers: on ties the baseline or the
                // earliest candidate is kept.
                if ((double)alignmentCorrection3.Weight < (double)corrections[num4].Weight)
                {
                    alignmentCorrection3 = corrections[num4];
                }
                num4 = num4 + 1;
            }
            while (num4 < length);
            GC.KeepAlive((object)this);
            return alignmentCorrection3;
        }

        /// <summary>
        /// Same flow as selectBestCorrectionCCC, except that calculateSumOfSquaredDifferencesGain
        /// does the scoring.
        /// </summary>
        private AlignmentCorrection selectBestCorrectionSSD(calnera.ImageAbstraction.ImageBuffer fixedImage, System.Drawing.Rectangle fixedBounds, calnera.ImageAbstraction.ImageBuffer movingImage, System.Drawing.Rectangle movingBounds, AlignmentCorrection[] corrections)
        {
            if (((corrections.Length == 1) && (corrections[0].Weight > 0f))
                ? true
                : false)
            {
                AlignmentCorrection alignmentCorrection = corrections[0];
                return alignmentCorrection;
            }
            int i = movingBounds.Left - fixedBounds.Left;
            int num = movingBounds.Top - fixedBounds.Top;
            int index = 0;
            if (0 < corrections.Length)
            do
            {
                int num2 = (int)global::System.Math.Round((double)corrections[index].DeltaY) + num;
                int left = (int)global::System.Math.Round((double)corrections[index].DeltaX) + i;
                System.Drawing.Rectangle movingRoi = new System.Drawing.Rectangle(left, num2, movingBounds.Width, movingBounds.Height);
                // The largest value is picked as best, so this score is treated as growing with a
                // better match.
                float num3 = (float)this.calculateSumOfSquaredDifferencesGain(fixedImage, movingImage, movingRoi);
                corrections[index].Weight = num3;
                index = index + 1;
            }
            while (index < corrections.Length);
            System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(i, num, movingBounds.Width, movingBounds.Height);
            AlignmentCorrection alignmentCorrection2 = new AlignmentCorrection(0f, 0f, (float)this.calculateSumOfSquaredDifferencesGain(fixedImage, movingImage, rectangle2));
            AlignmentCorrection alignmentCorrection3 = alignmentCorrection2;
            int num4 = 0;
            int length = corrections.Length;
            if (0 < length)
            do
            {
                if ((double)alignmentCorrection3.Weight < (double)corrections[num4].Weight)
                {
                    alignmentCorrection3 = corrections[num4];
                }
                num4 = num4 + 1;
            }
            while (num4 < length);
            GC.KeepAlive((object)this);
            return alignmentCorrection3;
        }

        /// <summary>
        /// Same flow as selectBestCorrectionCCC, except that calculateNormalizedMutualInformation
        /// does the scoring.
        /// </summary>
        private AlignmentCorrection selectBestCorrectionNMI(calnera.ImageAbstraction.ImageBuffer fixedImage, System.Drawing.Rectangle fixedBounds, calnera.ImageAbstraction.ImageBuffer movingImage, System.Drawing.Rectangle movingBounds, AlignmentCorrection[] corrections)
        {
            if (((corrections.Length == 1) && (corrections[0].Weight > 0f))
                ? true
                : false)
            {
                AlignmentCorrection alignmentCorrection = corrections[0];
                return alignmentCorrection;
            }
            int i = movingBounds.Left - fixedBounds.Left;
            int num = movingBounds.Top - fixedBounds.Top;
            int index = 0;
            if (0 < corrections.Length)
            do
            {
                int num2 = (int)global::System.Math.Round((double)corrections[index].DeltaY) + num;
                int left = (int)global::System.Math.Round((double)corrections[index].DeltaX) + i;
                System.Drawing.Rectangle movingRoi = new System.Drawing.Rectangle(left, num2, movingBounds.Width, movingBounds.Height);
                // Overwrites the candidate's weight in place, as the other helpers do.
                float num3 = (float)this.calculateNormalizedMutualInformation(fixedImage, movingImage, movingRoi);
                corrections[index].Weight = num3;
                index = index + 1;
            }
            while (index < corrections.Length);
            System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(i, num, movingBounds.Width, movingBounds.Height);
            AlignmentCorrection alignmentCorrection2 = new AlignmentCorrection(0f, 0f, (float)this.calculateNormalizedMutualInformation(fixedImage, movingImage, rectangle2));
            AlignmentCorrection alignmentCorrection3 = alignmentCorrection2;
            int num4 = 0;
            int length = corrections.Length;
            if (0 < length)
            do
            {
                if ((double)alignmentCorrection3.Weight < (double)corrections[num4].Weight)
                {
                    alignmentCorrection3 = corrections[num4];
                }
                num4 = num4 + 1;
            }
            while (num4 < length);
            GC.KeepAlive((object)this);
            return alignmentCorrection3;
        }
    }
}
namespace calnera.alignment
{
    public partial class PhaseCorrelationAlignmentAlgorithm : CorrelationBasedAlignmentAlgorithm
    {
        /// <summary>
        /// Turns on power-of-two sizing and overlap padding, overriding the false defaults from
        /// CorrelationBasedAlignmentAlgorithm, and runs single-threaded.
        /// </summary>
        public PhaseCorrelationAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
            this.RequiresPowerOfTwoImages = true;
            this.PadOverlap = true;
            this.IsMultiThreaded = false;
        }
    }
}
namespace calnera.alignment
{
    public sealed partial class FFTNormalizedCrossCorrelationAlignmentAlgorithm : CorrelationBasedAlignmentAlgorithm
    {
        /// <summary>
        /// Sets both base flags to false again (matching the base defaults), leaves AutoMask off
        /// and runs multithreaded.
        /// </summary>
        public FFTNormalizedCrossCorrelationAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
            this.RequiresPowerOfTwoImages = false;
            this.PadOverlap = false;
            // Off by default; the public setter lets callers turn it on after construction.
            this.AutoMask = false;
            this.IsMultiThreaded = true;
        }

        private bool autoMask;

        /// <summary>
        /// Public, unlike the two protected base flags, so code outside the class hierarchy can
        /// change it.
        /// </summary>
        public bool AutoMask
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.autoMask;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.autoMask = value;
            }
        }
    }
}
namespace calnera.alignment
{
    public partial class MultiPassPhaseCorrelationAlignmentAlgorithm : AlignmentAlgorithmBase
    {
        /// <summary>
        /// Sets nothing itself, so every setting stays at what AlignmentAlgorithmBase gives it.
        /// </summary>
        public MultiPassPhaseCorrelationAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
        }
    }
}
namespace calnera.alignment
{
    public partial class ECCAlignmentAlgorithm : AlignmentAlgorithmBase
    {
        /// <summary>
        /// Sets nothing itself, so every setting stays at what AlignmentAlgorithmBase gives it.
        /// </summary>
        public ECCAlignmentAlgorithm(calnera.alignment.core.AlgorithmDescriptor descriptor)
            : base(descriptor)
        {
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Entry object for the plugin host; its parameterless constructor lets the host create it
    /// directly.
    /// </summary>
    public class AlignmentAlgorithmsPlugin : calnera.browser.runtime.IPlugin
    {
        /// <summary>
        /// Ignores extensionPointId and returns the same shared instance for any id, including
        /// null.
        /// </summary>
        public virtual object getExtensionObject(string extensionPointId)
        {
            // Module1.mdx(); (set up the native C++/CLI half of this module, which is not in this code base)
            object result = AlignmentAlgorithmsPluginExtensions.Instance;
            return result;
        }

        public AlignmentAlgorithmsPlugin()
        {
        }
    }
}
namespace alignmentalgorithms
{
    internal class AlignmentAlgorithmsPluginExtensions : calnera.alignment.core.IAlignmentPlugin
    {
        public AlignmentAlgorithmsPluginExtensions()
        {
        }

        /// <summary>
        /// Created once when the type initializes and shared by every getExtensionObject call, so
        /// it must hold no per-caller state.
        /// </summary>
        public static readonly AlignmentAlgorithmsPluginExtensions Instance = new AlignmentAlgorithmsPluginExtensions();


        /// <summary>
        /// Builds a new list on every call, so changes a caller makes do not affect later calls.
        /// Order: phase correlation, FFT-NCC, template matching.
        /// </summary>
        public virtual global::System.Collections.Generic.ICollection<calnera.alignment.core.AlgorithmDescriptor> GetAlgorithms()
        {
            System.Collections.Generic.List<calnera.alignment.core.AlgorithmDescriptor> list = new System.Collections.Generic.List<calnera.alignment.core.AlgorithmDescriptor>();
            list.Add((calnera.alignment.core.AlgorithmDescriptor)new PhaseCorrelationDescriptor());
            list.Add((calnera.alignment.core.AlgorithmDescriptor)new FFTNormalizedCrossCorrelationDescriptor());
            list.Add((calnera.alignment.core.AlgorithmDescriptor)new TemplateMatchingDescriptor());
            System.Collections.Generic.List<calnera.alignment.core.AlgorithmDescriptor> result = list;
            return result;
        }

        /// <summary>
        /// Builds a new list on every call. Order: SVD, energy, then the None optimizer.
        /// </summary>
        public virtual global::System.Collections.Generic.ICollection<calnera.alignment.core.OptimizerDescriptor> GetOptimizers()
        {
            global::System.Collections.Generic.List<global::calnera.alignment.core.OptimizerDescriptor> list = new global::System.Collections.Generic.List<global::calnera.alignment.core.OptimizerDescriptor>();
            global::alignmentalgorithms.SvdOptimizerDescriptor desc = new global::alignmentalgorithms.SvdOptimizerDescriptor();
            list.Add((global::calnera.alignment.core.OptimizerDescriptor)desc);
            global::alignmentalgorithms.EnergyOptimizerDescriptor desc2 = new global::alignmentalgorithms.EnergyOptimizerDescriptor();
            list.Add((global::calnera.alignment.core.OptimizerDescriptor)desc2);
            global::alignmentalgorithms.NothingOptimizerDescriptor desc3 = new global::alignmentalgorithms.NothingOptimizerDescriptor();
            list.Add((global::calnera.alignment.core.OptimizerDescriptor)desc3);
            System.Collections.Generic.List<global::calnera.alignment.core.OptimizerDescriptor> result = list;
            return result;
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Factory for NothingOptimizer, last in the GetOptimizers order.
    /// </summary>
    internal class NothingOptimizerDescriptor : calnera.alignment.core.OptimizerDescriptor
    {
        public NothingOptimizerDescriptor()
            : base()
        {
            this.Identifier = "optimizer.nothing";
            this.Name = "None";
        }

        /// <summary>
        /// Each call builds a separate NothingOptimizer that receives this descriptor.
        /// </summary>
        public override calnera.alignment.AlignmentOptimizer CreateInstance()
        {
            calnera.alignment.NothingOptimizer optimizer = new calnera.alignment.NothingOptimizer(this);
            return (AlignmentOptimizer)optimizer;
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Factory for SVDOptimizer, first in the GetOptimizers order.
    /// </summary>
    internal class SvdOptimizerDescriptor : calnera.alignment.core.OptimizerDescriptor
    {
        public SvdOptimizerDescriptor()
            : base()
        {
            this.Identifier = "optimizer.svd";
            this.Name = "SVD optimizer";
        }

        /// <summary>
        /// Each call builds a separate SVDOptimizer that receives this descriptor.
        /// </summary>
        public override calnera.alignment.AlignmentOptimizer CreateInstance()
        {
            calnera.alignment.SVDOptimizer optimizer = new calnera.alignment.SVDOptimizer(this);
            return (AlignmentOptimizer)optimizer;
        }
    }
}
namespace alignmentalgorithms
{
    /// <summary>
    /// Factory for EnergyOptimizer, second in the GetOptimizers order.
    /// </summary>
    internal class EnergyOptimizerDescriptor : calnera.alignment.core.OptimizerDescriptor
    {
        public EnergyOptimizerDescriptor()
            : base()
        {
            this.Identifier = "optimizer.energy";
            this.Name = "Energy optimizer";
        }

        /// <summary>
        /// Each call builds a separate EnergyOptimizer that receives this descriptor.
        /// </summary>
        public override calnera.alignment.AlignmentOptimizer CreateInstance()
        {
            calnera.alignment.EnergyOptimizer optimizer = new calnera.alignment.EnergyOptimizer(this);
            return (AlignmentOptimizer)optimizer;
        }
    }
}
