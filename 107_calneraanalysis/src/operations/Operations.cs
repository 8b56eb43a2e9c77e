/*
 * Gathers shared pieces of the analysis pipeline: string ids of known operations with a test for
 * the four fixed ones, attributes that tag operation classes and their properties, an exception
 * carrying a category, and an inclusive four-dimensional box with set, scale and extent-mapping
 * arithmetic. The channel builder creates channel identifiers for one output port, with ids built
 * from the owning operation's identifier and the port index. It reads the channel outputs stored
 * on the port, so a stored output's name and active state carry over. ToArray writes the outputs
 * back to the port, and inactive outputs yield no identifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using Newtonsoft.Json;

namespace calnera.analysis.operations
{
    /// <summary>
    /// Constant ids of operations the pipeline refers to directly; only the first four are listed
    /// as fixed operations.
    /// </summary>
    public static class KnownAnalysisOperationIds {
        public const string SELECTION_ID = "calnera.analysis.selection";
        public const string VOXELRESULT_ID = "calnera.analysis.voxelresult";
        public const string STOREOBJECTS_ID = "calnera.analysis.store.StoreObjects";
        public const string ENDOFPIPELINE_ID = "calnera.analysis.endOfPipeline";
        public const string IMPORT_OBJECT_ID = "calnera.analysis.import.ImportDocumentObjects";
        public const string PYTHON_VOXEL_OP_ID = "calnera.analysis.voxel.PythonVoxelScriptingOperation";
        public const string PYTHON_SEGMENT_OP_ID = "calnera.analysis.segmentation.PythonSegmentationScriptingOperation";
        public const string PYTHON_SEGMENT_MODIFY_OP_ID = "calnera.analysis.volume.PythonSegmentModificationScriptingOperation";
        public const string DL_RECONSTRUCTION_OP_ID = "calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation";
        public const string DL_SEGMENT_OP_ID = "calnera.analysis.segmentation.DLSegmentationOperation";
        public const string CELLPOSE_OP_ID = "calnera.analysis.segmentation.CellposeSegmentationOperation";
        public const string SPINE_TRACER_OP_ID = "calnera.analysis.volume.SpineTracer";
        public const string NEURITE_TRACER_OP_ID = "calnera.analysis.segmentation.NeuronTracer";
        public const string NEURON_TRACER_FROMCELLBODY_OP_ID = "calnera.analysis.volume.NeuronTracerFromCellBody";
        public const string SCIKIT_VOXEL_OP_ID = "calnera.analysis.filter.Scikit";
        public const string SCIKIT_SEGMENT_OP_ID = "calnera.analysis.segmentation.Scikit";
        public const string AGGREGATE_FEATURE_OP_ID = "calnera.analysis.store.AggregateFeatures";

        public static readonly string[] FixedOperationIds = {
            SELECTION_ID,
            VOXELRESULT_ID,
            STOREOBJECTS_ID, 
            ENDOFPIPELINE_ID,
        };

        /// <summary>
        /// Array.IndexOf compares strings by value and returns -1 when nothing matches, so a null
        /// or unknown id gives false.
        /// </summary>
        public static bool IsFixedOperation(string id) {
            return (Array.IndexOf(FixedOperationIds, id) > -1);
        }

    }
}

namespace calnera.analysis.design
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class OperationAttribute : Attribute
    {
        /// <summary>
        /// Backing flag set for every bool usage property below; each of those properties reads or
        /// flips a single bit of this value.
        /// </summary>
        private OperationUsage m_usage;
        public OperationAttribute()
        {
            Identifier = String.Empty;
            Name = string.Empty;
            ShortName = String.Empty;
            Description = String.Empty;
            // Unless changed, an operation may appear more than once and is a user operation; no
            // other flag is set.
            Usage = OperationUsage.AllowMultiple | OperationUsage.IsUserOperation;
            CategoryId = OperationCategory.Other.Identifier;
        }

        public OperationAttribute(string identifier)
        {
            Identifier = identifier;
            Name = identifier;
            ShortName = String.Empty;
            Description = String.Empty;
            Usage = OperationUsage.AllowMultiple | OperationUsage.IsUserOperation;
            CategoryId = OperationCategory.Other.Identifier;
        }

        /// <summary>
        /// Identifier has no setter and is set only by a constructor; the parameterless one leaves
        /// it empty.
        /// </summary>
        public string Identifier { get; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string CategoryId { get; set; }
        public int HelpId { get; set; }
        public string PipelineSpecCategory { get; set; }

        public bool AllowMultiple
        {
            get { return (m_usage & OperationUsage.AllowMultiple) == OperationUsage.AllowMultiple; }
            set
            {
                // The setter leaves the flags alone when the bit already matches, so the XOR below
                // flips the bit only when a change is needed. Example: Usage is
                // AllowMultiple|IsUserOperation and AllowMultiple is set to false, so the XOR
                // clears that bit and leaves IsUserOperation.
                if (value == AllowMultiple) return;
                m_usage ^= OperationUsage.AllowMultiple;
            }
        }

        public bool IsUserOperation {
            get { return (m_usage & OperationUsage.IsUserOperation) == OperationUsage.IsUserOperation; }
            set {
                if (value == IsUserOperation) return;
                m_usage ^= OperationUsage.IsUserOperation;
            }
        }

        public bool IsExperimentalOperation
        {
            get { return (m_usage & OperationUsage.IsExperimentalOperation) == OperationUsage.IsExperimentalOperation; }
            set
            {
                if (value == IsExperimentalOperation) return;
                m_usage ^= OperationUsage.IsExperimentalOperation;
            }
        }
        
        public bool IsDeprecatedOperation
        {
            get { return (m_usage & OperationUsage.IsDeprecated) == OperationUsage.IsDeprecated; }
            set
            {
                if (value == IsDeprecatedOperation) return;
                m_usage ^= OperationUsage.IsDeprecated;
            }
        }

        public bool IsRequired
        {
            get { return (m_usage & OperationUsage.IsRequired) == OperationUsage.IsRequired; }
            set
            {
                if (value == IsRequired) return;
                m_usage ^= OperationUsage.IsRequired;
            }
        }

        public bool IsModifyingExtent
        {
            get { return (m_usage & OperationUsage.IsModifyingExtent) == OperationUsage.IsModifyingExtent; }
            set
            {
                if (value == IsModifyingExtent) return;
                m_usage ^= OperationUsage.IsModifyingExtent;
            }
        }

        public bool IsCategorySingleton
        {
            get { return (m_usage & OperationUsage.IsCategorySingleton) == OperationUsage.IsCategorySingleton; }
            set
            {
                if (value == IsCategorySingleton) return;
                m_usage ^= OperationUsage.IsCategorySingleton;
            }
        }

        /// <summary>
        /// Assigning Usage replaces every flag at once, including bits set earlier through the bool
        /// properties.
        /// </summary>
        public OperationUsage Usage
        {
            get { return m_usage; }
            set { m_usage = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ScriptableAttribute : Attribute
    {
        public ScriptableAttribute()
        {

        }

        public ScriptableAttribute(string name)
        {
            // The parameterless constructor leaves Name null.
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BatchAnalysisAttribute : Attribute
    {
        public BatchAnalysisAttribute()
        {
        }
    }
}

namespace calnera.analysis.core
{
    /// <summary>
    /// Type holds a category alongside the message, so callers can tell kinds of analysis failure
    /// apart.
    /// </summary>
    public class AnalysisException : Exception
    {
        public AnalysisException(string message, AnalysisExceptionType type) : base(message)
        {
            Type = type;
        }

        public AnalysisExceptionType Type { get; }
    }

    /// <summary>
    /// All eight coordinates are inclusive, so each size is upper minus lower plus one; a box from
    /// 0 to 0 holds one sample.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("X={X1} - {X2}, Y={Y1} - {Y2}, Z={Z1} - {Z2}, T={T1} - {T2}")]
    public struct Bounds4D : IEquatable<Bounds4D>
    {
        public Bounds4D(Rectangle bound2d, int z1, int z2, int t1, int t2)
        {
            X1 = bound2d.X;
            // Rectangle.Right and Bottom lie one past the last pixel, hence the -1. Example:
            // Rectangle(10, 20, 5, 3) gives X 10..14 and Y 20..22.
            X2 = bound2d.Right-1;
            Y1 = bound2d.Y;
            Y2 = bound2d.Bottom-1;
            Z1 = z1;
            Z2 = z2;
            T1 = t1;
            T2 = t2;
        }
        
        public Bounds4D(int x1, int x2, int y1, int y2, int z1, int z2, int t1, int t2)
        {
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
            Z1 = z1;
            Z2 = z2;
            T1 = t1;
            T2 = t2;
        }

        /// <summary>
        /// The coordinates are settable, but as a struct every assignment or argument copies the
        /// whole box.
        /// </summary>
        public int X1 { get; set; }
        public int X2 { get; set; }
        public int Y1 { get; set; }
        public int Y2 { get; set; }
        public int Z1 { get; set; }
        public int Z2 { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }

        public int SizeX => X2 - X1 + 1;
        public int SizeY => Y2 - Y1 + 1;
        public int SizeZ => Z2 - Z1 + 1;
        public int SizeT => T2 - T1 + 1;

        public Rectangle Bounds2D => new Rectangle(X1, Y1, SizeX, SizeY);

        /// <summary>
        /// The first factor is widened to long before multiplying, so large boxes do not overflow
        /// int; T is not part of the volume.
        /// </summary>
        public long Volume => ((long)SizeX*SizeY*SizeZ);

        /// <summary>
        /// True only when some X, Y or Z size is exactly zero, such as X2 = X1 - 1; the T range is
        /// not checked.
        /// </summary>
        public bool IsEmpty => (Volume == 0);

        public override bool Equals(object obj)
        {
            if (!(obj is Bounds4D))
                return false;

            Bounds4D o = (Bounds4D)obj;
            return this == o;
        }

        public bool Equals(Bounds4D other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            // XOR of all eight coordinates; boxes that compare equal always share a hash.
            return X1 ^ X2 ^ Y1 ^ Y2 ^ Z1 ^ Z2 ^ T1 ^ T2;
        }

        public static bool operator ==(Bounds4D o1, Bounds4D o2)
        {
            if ((o1.X1 != o2.X1)
                || (o1.X2 != o2.X2)
                || (o1.Y1 != o2.Y1)
                || (o1.Y2 != o2.Y2)
                || (o1.Z1 != o2.Z1)
                || (o1.Z2 != o2.Z2)
                || (o1.T1 != o2.T1)
                || (o1.T2 != o2.T2)
            )
                return false;
            return true;
        }

        public static bool operator !=(Bounds4D o1, Bounds4D o2)
        {
            // Written out in full as the negation of ==, so both operators must be changed
            // together.
            if ((o1.X1 == o2.X1)
                && (o1.X2 == o2.X2)
                && (o1.Y1 == o2.Y1)
                && (o1.Y2 == o2.Y2)
                && (o1.Z1 == o2.Z1)
                && (o1.Z2 == o2.Z2)
                && (o1.T1 == o2.T1)
                && (o1.T2 == o2.T2)
                )
                return false;
            return true;
        }

        /// <summary>
        /// Compares the four sizes only, so boxes at different positions can still match.
        /// </summary>
        public static bool EqualSize(Bounds4D o1, Bounds4D o2)
        {
            if ((o1.SizeX != o2.SizeX)
                || (o1.SizeY != o2.SizeY)
                || (o1.SizeZ != o2.SizeZ)
                || (o1.SizeT != o2.SizeT)
            )
                return false;
            return true;
        }

        public static bool Intersects(Bounds4D o1, Bounds4D o2, out Bounds4D intersection)
        {
            // The out value is always assigned, even when the method returns false.
            intersection = Intersect(o1, o2);

            // The boxes do not overlap when any axis ends up with lower above upper. Example: X
            // 0..9 and 5..14 give X 5..9; X 0..4 and 6..9 give 6..4 and false.
            if ((intersection.X1 > intersection.X2) ||
                (intersection.Y1 > intersection.Y2) ||
                (intersection.Z1 > intersection.Z2) ||
                (intersection.T1 > intersection.T2)
                )
                return false;
            return true;
        }

        public static Bounds4D Intersect(Bounds4D o1, Bounds4D o2)
        {
            return new Bounds4D()
            {
                X1 = Math.Max(o1.X1, o2.X1),
                X2 = Math.Min(o1.X2, o2.X2),
                Y1 = Math.Max(o1.Y1, o2.Y1),
                Y2 = Math.Min(o1.Y2, o2.Y2),
                Z1 = Math.Max(o1.Z1, o2.Z1),
                Z2 = Math.Min(o1.Z2, o2.Z2),
                T1 = Math.Max(o1.T1, o2.T1),
                T2 = Math.Min(o1.T2, o2.T2),
            };
        }

        /// <summary>
        /// Smallest box enclosing both; it may also cover points that lie in neither input.
        /// </summary>
        public static Bounds4D Union(Bounds4D o1, Bounds4D o2)
        {
            return new Bounds4D()
            {
                X1 = Math.Min(o1.X1, o2.X1),
                X2 = Math.Max(o1.X2, o2.X2),
                Y1 = Math.Min(o1.Y1, o2.Y1),
                Y2 = Math.Max(o1.Y2, o2.Y2),
                Z1 = Math.Min(o1.Z1, o2.Z1),
                Z2 = Math.Max(o1.Z2, o2.Z2),
                T1 = Math.Min(o1.T1, o2.T1),
                T2 = Math.Max(o1.T2, o2.T2),
            };
        }

        /// <summary>
        /// Maps a box from one extent's complete bounds into another's, scaling X, Y and Z by the
        /// ratio of complete sizes. T is not scaled; it shifts by the difference between the
        /// cropped T starts.
        /// </summary>
        public static Bounds4D TransformToExtent(Bounds4D currentBounds, Extent currentExtent, Extent newExtent)
        {
            int tOffset = newExtent.CroppedBounds.T1 - currentExtent.CroppedBounds.T1;

            double xScale = (double)newExtent.CompleteBounds.SizeX / currentExtent.CompleteBounds.SizeX;
            double yScale = (double)newExtent.CompleteBounds.SizeY / currentExtent.CompleteBounds.SizeY;
            double zScale = (double)newExtent.CompleteBounds.SizeZ / currentExtent.CompleteBounds.SizeZ;

            // Lower edges are floored and upper edges ceiled, so the mapped box covers every
            // sample it touches. Example: complete X 0..99 mapped to size 50 gives scale 0.5, and
            // X 10..21 becomes 5..11 (floor 5, ceil 10.5).
            Bounds4D boundsNew = new Bounds4D
            {
                X1 = (int)Math.Floor((currentBounds.X1 - currentExtent.CompleteBounds.X1) * xScale) + newExtent.CompleteBounds.X1,
                X2 = (int)Math.Ceiling((currentBounds.X2 - currentExtent.CompleteBounds.X1) * xScale) + newExtent.CompleteBounds.X1,

                Y1 = (int)Math.Floor((currentBounds.Y1 - currentExtent.CompleteBounds.Y1) * yScale) + newExtent.CompleteBounds.Y1,
                Y2 = (int)Math.Ceiling((currentBounds.Y2 - currentExtent.CompleteBounds.Y1) * yScale) + newExtent.CompleteBounds.Y1,

                Z1 = (int)Math.Floor((currentBounds.Z1 - currentExtent.CompleteBounds.Z1) * zScale) + newExtent.CompleteBounds.Z1,
                Z2 = (int)Math.Ceiling((currentBounds.Z2 - currentExtent.CompleteBounds.Z1) * zScale) + newExtent.CompleteBounds.Z1,

                T1 = currentBounds.T1 + tOffset,
                T2 = currentBounds.T2 + tOffset
            };
            return boundsNew;
        }

        /// <summary>
        /// Grows each axis by the given amount on both sides; negative amounts shrink it, and T
        /// stays fixed unless t is given.
        /// </summary>
        public static Bounds4D Expand(Bounds4D b, int x, int y, int z, int t = 0)
        {
            return new Bounds4D(b.X1 - x, b.X2 + x,
                b.Y1 - y, b.Y2 + y,
                b.Z1 - z, b.Z2 + z,
                b.T1 - t, b.T2 + t);
        }

        /// <summary>
        /// Scales the start coordinates from the origin and the sizes on their own, then rebuilds
        /// the ends from them; T is untouched. Example: X 3..6 (size 4) at 1.5 gives size ceil(6) =
        /// 6, X1 = floor(4.5) = 4, X2 = 9.
        /// </summary>
        public static Bounds4D Scale(Bounds4D b, double x, double y, double z)
        {
            int newSizeX = (int)Math.Ceiling(b.SizeX * x);
            int newSizeY = (int)Math.Ceiling(b.SizeY * y);
            int newSizeZ = (int)Math.Ceiling(b.SizeZ * z);

            b.X1 = (int)Math.Floor(b.X1 * x);
            b.Y1 = (int)Math.Floor(b.Y1 * y);
            b.Z1 = (int)Math.Floor(b.Z1 * z);

            b.X2 = b.X1 + newSizeX - 1;
            b.Y2 = b.Y1 + newSizeY - 1;
            b.Z2 = b.Z1 + newSizeZ - 1;

            // b is a copy of the caller's value, so changing it here leaves the argument
            // unchanged.
            return b;
        }

        public Bounds4D RemoveOffset()
        {
            // Moves the box to start at zero on every axis while keeping each size.
            return new Bounds4D(0, X2 - X1, 0, Y2 - Y1, 0, Z2 - Z1, 0, T2 - T1);
        }

        public Bounds4D Offset(int x, int y, int z, int t = 0)
        {
            return new Bounds4D(X1 + x, X2 + x, Y1 + y, Y2 + y, Z1 + z, Z2 + z, T1 + t, T2 + t);
        }

        public Bounds4D SetZ(int z)
        {
            // Copies this struct so the caller's box stays as it is; the copy is narrowed to one Z
            // slice.
            var b = this;
            b.Z1 = b.Z2 = z;
            return b;
        }

        public Bounds4D SetT(int t)
        {
            var b = this;
            b.T1 = b.T2 = t;
            return b;
        }

        public override string ToString()
        {
            return $"X={X1}-{X2},Y={Y1}-{Y2},Z={Z1}-{Z2},T={T1}-{T2}";
        }
    }

    public class ChannelIdentifierBuilder
    {
        /// <summary>
        /// Prefix of every id made here: the owning operation's identifier, a dot and the port
        /// index; it is empty when there is no port.
        /// </summary>
        private readonly string m_baseId;
        private readonly string m_operationName;
        private bool m_useStoredInformation;
        private OutputPort m_port;
        /// <summary>
        /// Channel outputs stored on the port before this build; they are looked up so a stored
        /// Name and IsActive carry over to new outputs.
        /// </summary>
        private ChannelOutputIdentifier[] m_oldOutputTags;

        public static ChannelIdentifier[] FromImageSet(OutputPort port, IImage5D imageSet, int[] imageSetChannels, bool storeOutputInformation = true)
        {
            ChannelIdentifierBuilder builder = new ChannelIdentifierBuilder(port);
            PixelType pixelType = imageSet.PixelType;
            int channelCount = imageSet.Bounds.SizeC;
            // In-range indices become named sources with the image's gradient, and any other index
            // becomes a placeholder. Example: with 3 channels, indices {0, 5} give a source "…0"
            // and "Missing Channel #6" with id "…5".
            foreach (int channel in imageSetChannels)
            {
                if (channel >= 0 && channel < channelCount)
                {
                    ChannelSettings channelSettings = imageSet.GetChannelSettings(channel);
                    builder.AddSource(GetChannelName(channelSettings, channel), pixelType,
                        channelSettings.Gradient, channel);
                }
                else
                {
                    builder.AddMissingSource(pixelType, channel);
                }
            }

            return builder.ToArray(storeOutputInformation);
        }

        /// <summary>
        /// Every index becomes a placeholder, and the outputs are always written back to the port.
        /// </summary>
        public static ChannelIdentifier[] FromChannels(OutputPort port, IEnumerable<int> imageSetChannels, PixelType pixelType)
        {
            ChannelIdentifierBuilder builder = new ChannelIdentifierBuilder(port);
            foreach (int channel in imageSetChannels)
            {
                builder.AddMissingSource(pixelType, channel);
            }

            return builder.ToArray();
        }

        public static ChannelIdentifier[] FromInputs(OutputPort port, IEnumerable<ChannelIdentifier> inputs, Func<ChannelIdentifier, int, string> createName = null)
        {
            // Stored outputs are consulted only when a naming function is given; otherwise each
            // replacement starts fresh and takes its parent's name.
            ChannelIdentifierBuilder builder = new ChannelIdentifierBuilder(port, createName != null);
            builder.ReplaceAll(inputs, createName);
            return builder.ToArray();
        }


        private readonly List<ChannelIdentifier> m_channels = new List<ChannelIdentifier>();
        private readonly List<ChannelOutputIdentifier> m_channelOutputs = new List<ChannelOutputIdentifier>();



        public ChannelIdentifierBuilder(OutputPort port, bool useStoredInformation = true)
        {
            m_port = port;
            m_useStoredInformation = useStoredInformation;

            // With no port the base id is empty, so ids start with a dot, such as ".0".
            if (port != null)
            {
                m_baseId = port.Owner.Identifier + "." + port.Index.ToString();
                m_operationName = port.Owner.Name;
                if (m_useStoredInformation && port.Channels != null)
                {
                    m_oldOutputTags = port.Channels;
                }
            }
            else
            {
                m_baseId = string.Empty;
                m_operationName = null;
            }

            // An empty array stands in when nothing was stored, so the lookups in GetOldOutput
            // never face null.
            if (m_oldOutputTags == null)
                m_oldOutputTags = new ChannelOutputIdentifier[0];
        }

        private ChannelOutputIdentifier GetOldOutput(string id, string parentId)
        {
            ChannelOutputIdentifier oldOutput = null;
            // Derived channels are matched by ParentId and others by Id, and the first match wins,
            // so a derived output is found again by its parent even when its own id changes.
            if (parentId != null)
            {
                oldOutput = m_oldOutputTags.FirstOrDefault(o => o.ParentId == parentId);
            }
            else
            {
                oldOutput = m_oldOutputTags.FirstOrDefault(o => o.Id == id);
            }

            return oldOutput;
        }

        private ChannelIdentifier AddCore(string id, string name, PixelType pixelType, ColorGradient gradient, string originalId, int sourceIndex, 
            string parentId = null, string parentOperationName = null, bool replacesParent = false, bool isOptional = false, bool isActive = true)
        {
            ChannelOutputIdentifier output = GetOldOutput(id, parentId);

            // A reused output takes the new identity, gradient and OriginalName but keeps its
            // stored Name and IsActive.
            if (output != null)
            {
                output.Id = id;
                output.ParentId = parentId;
                output.ParentOperationName = parentOperationName;
                output.OriginalName = name;
                output.IsOptional = isOptional;
                output.Gradient = gradient;
            }
            else
            {
                output = new ChannelOutputIdentifier(id, parentId, name, isActive, gradient, parentOperationName, name, isOptional);
            }

            // Only optional outputs may stay inactive; a required one is switched on whatever was
            // stored.
            if (!output.IsOptional)
            {
                output.IsActive = true;
            }

            // Every output is recorded, inactive ones too, so NextId still advances for them and
            // the port keeps their settings.
            m_channelOutputs.Add(output);

            if (output.IsActive)
            {
                // The identifier uses output.Name, which for a reused output is the stored name
                // rather than the one passed in.
                var channelIdentifier = new ChannelIdentifier(id, output.Name, m_operationName, pixelType, output.Gradient,
                    sourceIndex, originalId, parentId, replacesParent);
                m_channels.Add(channelIdentifier);

                return channelIdentifier;
            }

            // Inactive outputs yield null, so callers of the Add and Replace methods must allow
            // for it.
            return null;
        }

        public ChannelIdentifier AddSource(string name, PixelType pixelType, ColorGradient gradient, int sourceIndex)
        {
            // Source ids come from the source index, not the counter. Example: base "op.0" with
            // index 2 gives "op.0.2".
            string id = m_baseId + "." + sourceIndex.ToString();
            return AddCore(id, name, pixelType, gradient, id, sourceIndex);
        }

        public ChannelIdentifier AddMissingSource(PixelType pixelType, int sourceIndex)
        {
            string id = m_baseId + "." + sourceIndex.ToString();
            // The displayed number is one-based: index 0 becomes "Missing Channel #1".
            return AddCore(id, $"Missing Channel #{sourceIndex+1}", pixelType, null, id, sourceIndex);
        }

        public ChannelIdentifier AddNew(string name, PixelType pixelType, ColorGradient gradient, bool isOptional = false)
        {
            string id = NextId();
            // The source index is the count of active channels so far, which can lag behind the id
            // number. Example: after one active and one inactive output, the id ends in ".2" and
            // the index is 1.
            return AddCore(id, name, pixelType, gradient, id, m_channels.Count, isOptional: isOptional);
        }

        public ChannelIdentifier AddNew(string name, PixelType pixelType, int color, bool isOptional = false)
        {
            string id = NextId();
            // color is read as an ARGB value; the gradient runs from black at 0 to that colour at
            // 1.
            ColorGradient gradient = new ColorGradient
            {
                ControlPoints = new GradientPoint[]
                {
                    new GradientPoint(Color.Black, 0.0f),
                    new GradientPoint(Color.FromArgb(color), 1.0f)
                }
            };
            return AddCore(id, name, pixelType, gradient, id, m_channels.Count, isOptional: isOptional);
        }

        public ChannelIdentifier AddNew(string name, ChannelIdentifier parent)
        {
            string id = NextId();
            // Pixel type and gradient come from the parent, and the parent's Id becomes ParentId,
            // so a stored output is found again by its parent.
            return AddCore(id, name, parent.PixelType, parent.Gradient, id, m_channels.Count, 
                parent.Id, parent.OperationName);
        }

        public ChannelIdentifier AddNew(ChannelIdentifier parent, Func<ChannelIdentifier, int, string> createName)
        {
            string id = NextId();
            // The naming function receives the parent and the number of outputs recorded so far.
            string name = createName(parent, m_channelOutputs.Count);
            return AddCore(id, name, parent.PixelType, parent.Gradient, id, m_channels.Count,
                parent.Id, parent.OperationName);
        }

        public ChannelIdentifier Replace(ChannelIdentifier parent, Func<ChannelIdentifier, int, string> createName = null)
        {
            string id = NextId();
            string name = createName == null ? parent.Name : createName(parent, m_channelOutputs.Count);
            // The parent's OriginalId is passed on and the replace flag is set, so a chain of
            // replacements still points back to the first source.
            return AddCore(id, name, parent.PixelType, parent.Gradient, parent.OriginalId, m_channels.Count,
                parent.Id, parent.OperationName, true);
        }

        public void ReplaceAll(IEnumerable<ChannelIdentifier> inputs, Func<ChannelIdentifier, int, string> createName = null)
        {
            // Null inputs are skipped and produce no output.
            foreach (var input in inputs.Where(x=>x != null))
            {
                Replace(input, createName);
            }
        }

        public ChannelIdentifier[] ToArray(bool storeOutputInformation = true)
        {
            // All outputs, inactive ones too, go back to the port, while only the active
            // identifiers are returned.
            if (storeOutputInformation && m_port != null)
            {
                m_port.Channels = m_channelOutputs.ToArray();
            }
            return m_channels.ToArray();
        }

        private string NextId()
        {
            // Counts all outputs, inactive ones too, so ids are numbered in the order outputs were
            // added.
            return m_baseId + "." + m_channelOutputs.Count.ToString();
        }

        private static string GetChannelName(ChannelSettings settings, int index)
        {
            string name = settings.Name;
            // A missing or empty name becomes a one-based label: index 2 gives "Channel #3".
            if (string.IsNullOrEmpty(name))
            {
                name = string.Format("Channel #{0}", index+1);
            }
            return name;
        }
    }
}
