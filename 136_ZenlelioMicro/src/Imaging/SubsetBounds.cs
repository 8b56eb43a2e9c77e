/*
 * Describes a box-shaped subset of a multi-dimensional image. Each ImageDimension letter gets a
 * start, a size and its own valid flag, so a dimension is either part of the subset or absent.
 * Members that change the state check a read-only flag that Freeze sets; most of them throw
 * InvalidOperationException when it is set, while SetStart, AddRange and LoadFromXml return
 * quietly instead. The fields are written to and read back from three text forms: GetStorageSuffix
 * pairs with Parse and IsValidNameWithSubsetSuffix, GetKey pairs with ParseKey, and SaveToXml
 * pairs with LoadFromXml. Set operations such as Offset, Intersect, Union and IntersectsWith
 * combine two instances one dimension at a time, and M is often handled apart through a withoutM
 * switch or left out of counts. Enumeration yields one ImageDimensionRange per valid dimension in
 * a fixed order, and InfoText, GetDimensions and Merge build on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Every valid flag, start and size is a DataMember, so a serialized instance carries the full
/// state except the read-only flag. A dimension's start and size only mean something while its
/// valid flag is true. Otherwise they keep whatever they last held, which is 0 and 1 after
/// construction or Clear, and several members (GetStart, GetSize, Matches, CreateTypicalCenter)
/// read those stored values directly.
/// </summary>
[DataContract]
[DebuggerDisplay("{InfoText}")]
public class SubsetBounds : IEnumerable<ImageDimensionRange>, IEnumerable, IXPersistable
{
    /// <summary>
    /// Holds all ImageDimension values other than None and M, in the order Enum.GetValues returns
    /// them, which is ascending underlying value.
    /// </summary>
    public static readonly ImageDimension[] StandardDimensions = Enum.GetValues(typeof(ImageDimension))
        .Cast<ImageDimension>()
        .Where(d => d != ImageDimension.None && d != ImageDimension.M)
        .ToArray();

    /// <summary>
    /// Only Freeze sets this flag, and UpdateValidities clears it just for its own run. It has no
    /// DataMember, so the frozen state is not part of the data contract. Clone never copies it, so
    /// a clone of a frozen instance can always be changed.
    /// </summary>
    private bool isReadOnly;
    /// <summary>
    /// Valid flags start out false. A new instance therefore has no dimensions, and IsEmpty stays
    /// true until something marks a dimension valid.
    /// </summary>
    [DataMember]
    private bool validX;
    [DataMember]
    private bool validY;
    [DataMember]
    private bool validZ;
    [DataMember]
    private bool validC;
    [DataMember]
    private bool validT;
    [DataMember]
    private bool validS;
    [DataMember]
    private bool validR;
    [DataMember]
    private bool validH;
    [DataMember]
    private bool validB;
    [DataMember]
    private bool validM;
    [DataMember]
    private bool validV;
    [DataMember]
    private bool validI;
    /// <summary>
    /// Starts default to 0, and the matching size fields default to 1. Clear restores exactly these
    /// values, and UpdateValidities treats start 0 with size 1 as a dimension it can drop.
    /// </summary>
    [DataMember]
    private int startX;
    [DataMember]
    private int sizeX = 1;
    [DataMember]
    private int startY;
    [DataMember]
    private int sizeY = 1;
    [DataMember]
    private int startC;
    [DataMember]
    private int sizeC = 1;
    [DataMember]
    private int startZ;
    [DataMember]
    private int sizeZ = 1;
    [DataMember]
    private int startT;
    [DataMember]
    private int sizeT = 1;
    [DataMember]
    private int startS;
    [DataMember]
    private int sizeS = 1;
    [DataMember]
    private int startR;
    [DataMember]
    private int sizeR = 1;
    [DataMember]
    private int startI;
    [DataMember]
    private int sizeI = 1;
    [DataMember]
    private int startH;
    [DataMember]
    private int sizeH = 1;
    [DataMember]
    private int startB;
    [DataMember]
    private int sizeB = 1;
    [DataMember]
    private int startM;
    [DataMember]
    private int sizeM = 1;
    [DataMember]
    private int startV;
    [DataMember]
    private int sizeV = 1;

    /// <summary>
    /// The x dim is valid and start and size are defined.
    /// </summary>
    public int StartX
    {
        get { return this.startX; }
        set
        {
            // Every Start and Size setter follows the same pattern. A frozen instance throws;
            // otherwise the value is stored and the dimension is marked valid. So assigning only
            // StartZ = 4 yields Z valid at start 4 with its existing size, which is 1 by default.
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startX = value;
                // Marking the dimension valid here is what lets SetStart, Parse, ParseKey and
                // LoadFromXml add a dimension just by writing a value.
                this.validX = true;
            }
        }
    }

    public int SizeX
    {
        get { return this.sizeX; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // The size is stored as given, and nothing here rejects 0 or negative values. A
                // size of 0 on a valid dimension makes IsEmpty true, and Intersect can also
                // produce one.
                this.sizeX = value;
                this.validX = true;
            }
        }
    }

    public int StartY
    {
        get { return this.startY; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startY = value;
                // Y follows the same rule. GetRoi returns a rectangle only once both X and Y are
                // valid, whether they were marked here or through ValidX and ValidY.
                this.validY = true;
            }
        }
    }

    public int SizeY
    {
        get { return this.sizeY; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeY = value;
                this.validY = true;
            }
        }
    }

    public int StartZ
    {
        get { return this.startZ; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startZ = value;
                this.validZ = true;
            }
        }
    }

    public int SizeZ
    {
        get { return this.sizeZ; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // A valid Z with a size above 1 is what makes IsZStack true and adds one to
                // Dimensionality.
                this.sizeZ = value;
                this.validZ = true;
            }
        }
    }

    public int StartC
    {
        get { return this.startC; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startC = value;
                this.validC = true;
            }
        }
    }

    public int SizeC
    {
        get { return this.sizeC; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeC = value;
                this.validC = true;
            }
        }
    }

    public int StartT
    {
        get { return this.startT; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startT = value;
                this.validT = true;
            }
        }
    }

    public int SizeT
    {
        get { return this.sizeT; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // A size above 1 on T is one of the cases CreateTypicalCenter collapses to a
                // single middle position.
                this.sizeT = value;
                this.validT = true;
            }
        }
    }

    public int StartS
    {
        get { return this.startS; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startS = value;
                this.validS = true;
            }
        }
    }

    public int SizeS
    {
        get { return this.sizeS; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // A valid S with a size above 1 makes both IsMultiScene and IsTiles true.
                this.sizeS = value;
                this.validS = true;
            }
        }
    }

    public int StartR
    {
        get { return this.startR; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startR = value;
                this.validR = true;
            }
        }
    }

    public int SizeR
    {
        get { return this.sizeR; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeR = value;
                this.validR = true;
            }
        }
    }

    public int StartH
    {
        get { return this.startH; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startH = value;
                this.validH = true;
            }
        }
    }

    public int SizeH
    {
        get { return this.sizeH; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // H is written first by GetStorageSuffix, so it leads the storage suffix whenever
                // it is valid.
                this.sizeH = value;
                this.validH = true;
            }
        }
    }

    public int StartM
    {
        get { return this.startM; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startM = value;
                this.validM = true;
            }
        }
    }

    public int SizeM
    {
        get { return this.sizeM; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // M follows the same setter pattern. Dimensionality, IsEmpty, GetTotalSize and
                // UpdateValidities all leave M out, so setting it does not change their results.
                this.sizeM = value;
                this.validM = true;
            }
        }
    }

    public int StartB
    {
        get { return this.startB; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startB = value;
                this.validB = true;
            }
        }
    }

    public int SizeB
    {
        get { return this.sizeB; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeB = value;
                this.validB = true;
            }
        }
    }

    public int StartI
    {
        get { return this.startI; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startI = value;
                this.validI = true;
            }
        }
    }

    public int SizeI
    {
        get { return this.sizeI; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeI = value;
                this.validI = true;
            }
        }
    }

    public int StartV
    {
        get { return this.startV; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.startV = value;
                this.validV = true;
            }
        }
    }

    public int SizeV
    {
        get { return this.sizeV; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.sizeV = value;
                this.validV = true;
            }
        }
    }

    public bool ValidX
    {
        get { return this.validX; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // Changing a valid flag never touches start or size. Turning a dimension off and
                // back on therefore restores its previous range.
                this.validX = value;
            }
        }
    }

    public bool ValidY
    {
        get { return this.validY; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validY = value;
            }
        }
    }

    public bool ValidZ
    {
        get { return this.validZ; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validZ = value;
            }
        }
    }

    public bool ValidC
    {
        get { return this.validC; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validC = value;
            }
        }
    }

    public bool ValidT
    {
        get { return this.validT; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validT = value;
            }
        }
    }  

    public bool ValidR
    {
        get { return this.validR; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                // R, like the other flags, can be cleared here while its start and size stay in
                // place. Matches in its default mode still compares those stored values when the
                // other side has R valid.
                this.validR = value;
            }
        }
    }  

    public bool ValidS
    {
        get { return this.validS; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validS = value;
            }
        }
    }   

    public bool ValidI
    {
        get { return this.validI; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validI = value;
            }
        }
    }     

    public bool ValidH
    {
        get { return validH; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validH = value;
            }
        }
    }

    public bool ValidB
    {
        get { return validB; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validB = value;
            }
        }
    }

    public bool ValidM
    {
        get { return validM; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validM = value;
            }
        }
    }

    public bool ValidV
    {
        get { return validV; }
        set
        {
            if (this.isReadOnly)
            {
                ThrowInvalidAccessException();
            }
            else
            {
                this.validV = value;
            }
        }
    }

    /// <summary>
    /// Convenience method.
    /// </summary>
    [DebuggerStepThrough]
    public SubsetBounds()
    {
    }

    /// <summary>
    /// Validates the x and y dim.
    /// </summary>
    /// <param name="rect">The rectangle.</param>
    [DebuggerStepThrough]
    public SubsetBounds(Int32Rect rect)
    {
        // The rectangle's Width and Height become the X and Y sizes. Only X and Y are marked
        // valid; every other dimension keeps its default of start 0, size 1 and invalid.
        this.startX = rect.X;
        this.startY = rect.Y;
        this.sizeX = rect.Width;
        this.sizeY = rect.Height;
        this.validX = this.validY = true;
    }

    /// <summary>
    /// Validates the x and y dim and sets start to 0.
    /// </summary>
    /// <param name="sizeX">The size X.</param>
    /// <param name="sizeY">The size Y.</param>
    [DebuggerStepThrough]
    public SubsetBounds(int sizeX, int sizeY)
    {
        // Both starts stay 0, so SubsetBounds(512, 256) covers X 0 to 511 and Y 0 to 255, with
        // only X and Y valid.
        this.sizeX = sizeX;
        this.sizeY = sizeY;
        this.validX = this.validY = true;
    }

    /// <summary>
    /// Validates the x and y dim.
    /// </summary>
    /// <param name="startX">The start X.</param>
    /// <param name="startY">The start Y.</param>
    /// <param name="sizeX">The size X.</param>
    /// <param name="sizeY">The size Y.</param>
    [DebuggerStepThrough]
    public SubsetBounds(int startX, int startY, int sizeX, int sizeY)
    {
        // No checks are made on the values; negative starts or sizes are stored as given.
        this.startX = startX;
        this.startY = startY;
        this.sizeX = sizeX;
        this.sizeY = sizeY;
        this.validX = this.validY = true;
    }

    /// <exception cref="ArgumentNullException"><paramref name="ranges" /> is <see langword="null" />.</exception>
    [DebuggerStepThrough]
    public SubsetBounds(params ImageDimensionRange[] ranges)
        : this((IEnumerable<ImageDimensionRange>)ranges)
    {
    }

    /// <summary>
    /// A null ranges argument throws ArgumentNullException, and the params overload forwards here,
    /// so it gets the same check. Each range goes through AddRange, so a null element also throws,
    /// and a dimension listed twice ends up with the later range.
    /// </summary>
    [DebuggerStepThrough]
    public SubsetBounds(IEnumerable<ImageDimensionRange> ranges)
        : this()
    {
        if (ranges == null)
        {
            throw new ArgumentNullException("ranges");
        }

        foreach (var range in ranges)
        {
            AddRange(range);
        }
    }

    public bool IsZStack
    {
        // This and the following Is... properties each need their dimension to be valid with a
        // size above 1. A valid size of 1 or 0 reads as false.
        get { return this.ValidZ && this.sizeZ > 1; }
    }

    public bool IsTimeLapse
    {
        get { return this.ValidT && this.sizeT > 1; }
    }

    public bool IsMultiChannel
    {
        get { return this.ValidC && this.sizeC > 1; }
    }

    public bool IsMultiRotation
    {
        get { return this.ValidR && this.sizeR > 1; }
    }

    public bool IsMultiScene
    {
        get { return this.ValidS && this.sizeS > 1; }
    }

    public bool IsMultiBlock
    {
        get { return this.ValidB && this.sizeB > 1; }
    }

    public bool IsMultiView
    {
        get { return this.ValidV && this.sizeV > 1; }
    }

    /// <summary>
    /// Gets a value indicating whether this document contains tiles
    /// </summary>
    public bool IsTiles
    {
        // True when either M or S is valid with a size above 1. So whenever IsMultiScene is true,
        // IsTiles is true as well.
        get { return (this.ValidM && this.sizeM > 1) || (this.ValidS && this.sizeS > 1); }
    }

    public bool IsMultiPhase
    {
        // Uses H, with the same valid-and-size-above-1 rule.
        get { return this.validH && this.sizeH > 1; }
    }

    /// <summary>
    /// Gets the dimensionality of this instance.
    /// </summary>
    public int Dimensionality
    {
        get
        {
            // Counting starts at 2 whether or not X and Y are valid. Each other dimension except M
            // adds one when it is valid with a size above 1. Example: Z size 10, C size 3 and a
            // valid T of size 1 give 2 + 1 + 1 = 4.
            int dim = 2; //well we are in 2D
            if (this.validZ
                && this.sizeZ > 1)
            {
                dim++;
            }

            if (this.validC
                && this.sizeC > 1)
            {
                dim++;
            }

            if (this.validT
                && this.sizeT > 1)
            {
                dim++;
            }

            if (this.validS
                && this.sizeS > 1)
            {
                dim++;
            }

            if (this.validR
                && this.sizeR > 1)
            {
                dim++;
            }

            if (this.validI
                && this.sizeI > 1)
            {
                dim++;
            }

            if (this.validH
                && this.sizeH > 1)
            {
                dim++;
            }

            if (this.validB
                && this.sizeB > 1)
            {
                dim++;
            }

            if (this.validV
                && this.sizeV > 1)
            {
                dim++;
            }
            ////M not counted

            return dim;
        }
    }

    public bool IsEmpty
    {
        get
        {
            // Any valid dimension other than M with size 0 makes the bounds empty. Negative sizes
            // do not trigger this test.
            if ((this.validX && this.SizeX == 0)
                || (this.validY && this.SizeY == 0)
                || (this.validZ && this.SizeZ == 0)
                || (this.validC && this.SizeC == 0)
                || (this.validT && this.SizeT == 0)
                || (this.validS && this.SizeS == 0)
                || (this.validR && this.SizeR == 0)
                || (this.validI && this.SizeI == 0)
                || (this.validH && this.SizeH == 0)
                || (this.validB && this.SizeB == 0)
                || (this.validV && this.SizeV == 0))
            {
                return true;
            }
            // With no zero sizes, the bounds still count as empty when no dimension other than M
            // is valid. An instance holding only a valid M therefore reports empty.
            return !this.validX && !this.validY && !this.validZ
                && !this.validC && !this.validT && !this.validS
                && !this.validR && !this.validI && !this.validH && !this.validB && !this.validV;
        }
    }

    public string InfoText
    {
        get
        {
            // Feeds the DebuggerDisplay attribute on the class. It walks the valid ranges in
            // enumeration order. A range wider than one position is written as name, start and
            // [size]; otherwise just name and start, each followed by a space. Example: X 0 size
            // 512 and Z 3 size 1 give "X0[512] Z3 ".
            var sb = new StringBuilder();
            foreach (var range in this)
            {
                if (range.Size > 1)
                {
                    sb.AppendFormat("{0}{1}[{2}] ", range.Dimension, range.Start, range.Size);
                }
                else
                {
                    sb.AppendFormat("{0}{1} ", range.Dimension, range.Start);
                }
            }

            return sb.ToString();
        }
    }

    public bool IsReadOnly
    {
        get { return this.isReadOnly; }
    }

    public static bool IsNullOrEmpty(SubsetBounds bounds)
    {
        // A freshly constructed instance counts as empty here, because it has no valid dimensions.
        return bounds == null || bounds.IsEmpty;
    }

    /// <summary>
    /// Determines whether the given name contains a valid subset suffix. (e.g. x0-100y0-100)
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static bool IsValidNameWithSubsetSuffix(string s)
    {
        //cut off until the last '_' (the last lookup is for the most right '_')
        int pos = 0;
        // Scans from the end down to index 1 for the last underscore, and the suffix is whatever
        // follows it. A name with no underscore after its first character is tested whole. A null
        // s throws as soon as Length is read.
        for (int i = s.Length - 1; i > 0; i--)
        {
            if (s[i] == '_')
            {
                pos = i + 1;
                break;
            }
        }

        string subset = s.Substring(pos);

        var sb = new StringBuilder();
        // Builds one character class from every ImageDimension name except None, each added in
        // both upper and lower case.
        foreach (ImageDimension dim in Enum.GetValues(typeof(ImageDimension)))
        {
            if (dim == ImageDimension.None)
            {
                continue;
            }
            string dimString = dim.ToString();

            sb.Append(dimString.ToUpperInvariant());
            sb.Append(dimString.ToLowerInvariant());            
        }
        // The anchored pattern needs one or more groups, each made of a class character, a run of
        // digits, and optionally a dash followed by digits that contain at least one non-zero
        // digit. Example: "cell_x0-100y0-100" tests "x0-100y0-100" and matches. A suffix ending in
        // "x5-0", or holding a character outside the class, does not match.
        string regex = @"\A(([" + sb.ToString() + @"][0-9]+([-][0-9]*[1-9][0-9]*)?)+)$";

        return Regex.IsMatch(subset, regex);
    }

    /// <summary>
    /// Parses a string sAsArray in the form "_" + this.GetStorageSuffix(false) and converts it to SubsetBounds.
    /// Note that this function exports SubsetBounds in the usual 'filename' attribute notation, with the underscore
    /// and without either file suffix or the preceding basename.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static SubsetBounds Parse(string s, bool ignoreSize = false)
    {
        // The result starts with no valid dimensions, so only the letters found in the suffix
        // become valid.
        var ret = new SubsetBounds();

        //cut off until the last '_' (the last lookup is for the most right '_')
        int pos = 0;
        // Same last-underscore search as IsValidNameWithSubsetSuffix. Without an underscore after
        // index 0, the whole string is parsed from the start.
        for (int i = s.Length - 1; i > 0; i--)
        {
            if (s[i] == '_')
            {
                pos = i + 1;
                break;
            }
        }
        // Each pass reads one dimension: a letter, an optional minus sign, the start digits, then
        // optionally a dash and the size digits. Parsing stops at the first position that does not
        // begin with a letter, and the rest is ignored. Example: "img_z3-5c1" gives Z at start 3
        // with size 5, and C at start 1 with its size left at 1.
        for (int i = pos; i < s.Length; i++)
        {
            // If there's no dimension specifier, there are no dimensions to parse
            if (!char.IsLetter(s[i]))
            {
                break;
            }

            // Read the dimension key
            char dimChar = ' ';
            // The outer check already confirmed s[i] is a letter, so this loop ends on that same
            // letter, with dimChar holding it.
            for (; i < s.Length; i++)
            {
                dimChar = s[i];
                if (char.IsLetter(dimChar))
                {
                    break;
                }
            }

            var start = new StringBuilder();
            var size = new StringBuilder();

            // The start of the dimension (with optional "-" prefix indicating negative start)
            if (i < s.Length - 1 && s[i + 1] == '-')
            {
                // A minus sign directly after the letter makes the start negative; for example
                // "x-5" gives start -5.
                start.Append('-');
                i++;
            }
            for (i++; i < s.Length; i++)
            {
                char c = s[i];
                if (!char.IsDigit(c))
                {
                    // Each digit loop steps back one position on the first non-digit, so i points
                    // at the last consumed digit. The outer loop's i++ then lands on the next
                    // letter.
                    i--;
                    break;
                }
                start.Append(c);
            }

            // The size of the dimension
            if (i < s.Length && s[i + 1] == '-')
            {
                // Skips the dash. The number after it is the size, not an end position, which
                // matches what GetStorageSuffix writes.
                i++;
                for (i++; i < s.Length; i++)
                {
                    char c = s[i];
                    if (!char.IsDigit(c))
                    {
                        i--;
                        break;
                    }
                    size.Append(c);
                }
            }

            // The letter is upper-cased and its character code cast straight to ImageDimension, so
            // the mapping depends on the enum's underlying values. SetStart and SetSize ignore any
            // value their switches do not list.
            var dim = (ImageDimension)char.ToUpperInvariant(dimChar);
            int startInt = 0;
            // Empty digit text makes TryParse fail and leaves 0, so a bare letter such as "z"
            // yields start 0.
            int.TryParse(start.ToString(), out startInt);
            int sizeInt = 0;
            int.TryParse(size.ToString(), out sizeInt);
            ret.SetStart(dim, startInt);
            // Sizes of 1 or less are never applied, and ignoreSize drops every size, leaving the
            // dimension at size 1 on this fresh result. SetStart has already marked the dimension
            // valid either way.
            if (!ignoreSize && sizeInt > 1)
            {
                ret.SetSize(dim, sizeInt);
            }
        }

        return ret;
    }

    // Expects a key in the form "X(start:size)Y(start:size)Z(start:size...)" and returns a
    // SubsetBounds object with just those dimensions set, so no need to call ClearAllValidFlags.
    public static SubsetBounds ParseKey(string key)
    {
        // Null or empty input returns null rather than an empty instance.
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        var bounds = new SubsetBounds();
        try
        {
            // Splitting on ')' turns "x(0:10)y(5:20)" into "x(0:10", "y(5:20" and a trailing empty
            // piece, which is skipped.
            var dimStrings = key.Split(')');
            foreach (var dimString in dimStrings)
            {
                if (string.IsNullOrEmpty(dimString))
                {
                    continue;
                }
                // Every piece writes into the same bounds, so a dimension repeated in the key
                // keeps its last value.
                ParseDimensionString(dimString, bounds);
            }

            return bounds;
        }
        catch
        {
            // Any failure while parsing, such as a piece lacking '(' or ':' so that Substring gets
            // a negative length, is rethrown as ArgumentException. The original exception is not
            // attached.
            throw new ArgumentException("The argument key is not in the correct format.");
        }
    }

    private static void ParseDimensionString(string dimensionString, SubsetBounds bounds)
    {
        // The dimension is the first character before '(', the start is the text between '(' and
        // ':', and the size is everything after ':'. Example: "y(5:20" gives Y at start 5 with
        // size 20.
        int iPar = dimensionString.IndexOf('(');
        int iSep = dimensionString.IndexOf(':');
        string dimString = dimensionString.Substring(0, iPar);
        string startString = dimensionString.Substring(iPar + 1, iSep - iPar -1);
        string endString = dimensionString.Substring(iSep + 1, dimensionString.Length - iSep - 1);
        var dim = (ImageDimension)char.ToUpperInvariant(dimString.First());
        int startInt = 0;
        // Unparsable numbers become 0 instead of failing. So "z(a:b" sets Z to start 0 with size
        // 0, which makes IsEmpty true.
        int.TryParse(startString, out startInt);
        int sizeInt = 0;
        int.TryParse(endString, out sizeInt);
        bounds.SetStart(dim, startInt);
        // Unlike Parse, the size is applied even when it is 1 or less. Both calls mark the
        // dimension valid.
        bounds.SetSize(dim, sizeInt);
    }

    public static SubsetBounds GetEffectiveBounds(SubsetBounds localBounds, SubsetBounds bounds, BoundsOrigin origin)
    {
        // localBounds is required. A null bounds returns localBounds itself, the same instance, so
        // a caller that changes the result also changes localBounds.
        if (localBounds == null)
        {
            throw new ArgumentNullException("localBounds");
        }

        if (bounds == null)
        {
            bounds = localBounds;
        }
        else
        {
            // Relative bounds are first shifted by localBounds on a clone, so the caller's bounds
            // object is not changed. Dimensions valid on only one side keep their starts.
            if (origin == BoundsOrigin.Relative)
            {
                //bounds transformation to absolute positions
                bounds = bounds.Clone();
                bounds.Offset(localBounds);
            }
            // Runs Union and then Intersect with bounds on a copy of localBounds. Dimensions that
            // bounds has end up with bounds' own range, and dimensions only localBounds has keep
            // their range. Example: local X0 size 100, Y0 size 100, Z0 size 5 with relative bounds
            // X10 size 20 gives X10 size 20, Y0 size 100, Z0 size 5.
            var safeBounds = localBounds.Clone();
            safeBounds.Union(bounds);
            safeBounds.Intersect(bounds);
            bounds = safeBounds;
        }
        return bounds;
    }


    /// <summary>
    /// Creates bounds where the start of each dimension is set to its typical central
    /// position.
    /// </summary>
    public SubsetBounds CreateTypicalCenter()
    {
        // Works on a clone, so this instance is untouched and the result is not frozen. For T, Z,
        // I, V, R and B with a size above 1, start becomes size / 2 with integer division and size
        // becomes 1. This ignores the old start and the valid flag. C, S, H, M, X and Y stay as
        // they are. Example: T size 7 gives T start 3 size 1.
        var bounds = Clone();
        if (bounds.sizeT > 1) { bounds.startT = bounds.sizeT / 2; bounds.sizeT = 1; }
        if (bounds.sizeZ > 1) { bounds.startZ = bounds.sizeZ / 2; bounds.sizeZ = 1; }
        if (bounds.sizeI > 1) { bounds.startI = bounds.sizeI / 2; bounds.sizeI = 1; }
        if (bounds.sizeV > 1) { bounds.startV = bounds.sizeV / 2; bounds.sizeV = 1; }
        if (bounds.sizeR > 1) { bounds.startR = bounds.sizeR / 2; bounds.sizeR = 1; }
        if (bounds.sizeB > 1) { bounds.startB = bounds.sizeB / 2; bounds.sizeB = 1; }
        return bounds;
    }

    /// <summary>
    /// Determines whether this <see cref="SubsetBounds" /> contains a dimension.
    /// </summary>
    /// <param name="dimension">The dimension to look for.</param>
    /// <returns>
    /// true if this <see cref="SubsetBounds" /> container the specified dimension; otherwise, false.
    /// </returns>
    public bool Contains(ImageDimension dimension)
    {
        // Returns the valid flag, the same answer as GetValid. Values not listed, such as None,
        // give false.
        switch (dimension)
        {
            case ImageDimension.X:
                return validX;
            case ImageDimension.Y:
                return validY;
            case ImageDimension.Z:
                return validZ;
            case ImageDimension.C:
                return validC;
            case ImageDimension.T:
                return validT;
            case ImageDimension.R:
                return validR;
            case ImageDimension.S:
                return validS;
            case ImageDimension.I:
                return validI;
            case ImageDimension.H:
                return validH;
            case ImageDimension.B:
                return validB;
            case ImageDimension.M:
                return validM;
            case ImageDimension.V:
                return validV;
        }

        return false;
    }

    /// <summary>
    /// Determines whether the bounds intersects with the specified bounds.
    /// </summary>
    /// <param name="other">The bounds.</param>
    /// <returns>
    /// <c>true</c> if the bounds intersects with the specified becounds; otherwise, <c>false</c>.
    /// </returns>
    public bool IntersectsWith(SubsetBounds other)
    {
        // Convenience form that includes M in the test.
        return IntersectsWith(other, false);
    }

    public bool IntersectsWith(SubsetBounds other, bool withoutM)
    {
        if (other == null)
        {
            return false;
        }
        // Each dimension is treated as the half-open interval [start, start + size) and only
        // counts when valid on both sides. Example: this X 0 size 10 and other X start 10 do not
        // intersect, since 10 >= 0 + 10. A dimension valid on only one side never rules out an
        // intersection, and the first disjoint dimension ends the checks.
        if (this.validX && other.validX)
        {
            if ((other.startX >= this.startX + this.sizeX)
                || (other.startX + other.sizeX <= this.startX))
            {
                return false;
            }
        }
        if (this.validY && other.validY)
        {
            if ((other.startY >= this.startY + this.sizeY)
                || (other.startY + other.sizeY <= this.startY))
            {
                return false;
            }
        }
        if (this.validT && other.validT)
        {
            if ((other.startT >= this.startT + this.sizeT)
                || (other.startT + other.sizeT <= this.startT))
            {
                return false;
            }
        }

        if (this.validZ && other.validZ)
        {
            if ((other.startZ >= this.startZ + this.sizeZ)
                || (other.startZ + other.sizeZ <= this.startZ))
            {
                return false;
            }
        }
        if (this.validC && other.validC)
        {
            if ((other.startC >= this.startC + this.sizeC)
                || (other.startC + other.sizeC <= this.startC))
            {
                return false;
            }
        }
        if (this.validR && other.validR)
        {
            if ((other.startR >= this.startR + this.sizeR)
                || (other.startR + other.sizeR <= this.startR))
            {
                return false;
            }
        }
        if (this.validS && other.validS)
        {
            if ((other.startS >= this.startS + this.sizeS)
                || (other.startS + other.sizeS <= this.startS))
            {
                return false;
            }
        }
        if (this.validI && other.validI)
        {
            if ((other.startI >= this.startI + this.sizeI)
                || (other.startI + other.sizeI <= this.startI))
            {
                return false;
            }
        }
        if (this.validH && other.validH)
        {
            if ((other.startH >= this.startH + this.sizeH)
                || (other.startH + other.sizeH <= this.startH))
            {
                return false;
            }
        }
        if (this.validB && other.validB)
        {
            if ((other.startB >= this.startB + this.sizeB)
                || (other.startB + other.sizeB <= this.startB))
            {
                return false;
            }
        }
        if (this.validV && other.validV)
        {
            if ((other.startV >= this.startV + this.sizeV)
                || (other.startV + other.sizeV <= this.startV))
            {
                return false;
            }
        }
        // withoutM skips the M test, so two subsets that differ only in M still intersect.
        if (!withoutM)
        {
            if (this.validM && other.validM)
            {
                if ((other.startM >= this.startM + this.sizeM)
                    || (other.startM + other.sizeM <= this.startM))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Determines whether the bounds intersects with the specified point.
    /// </summary>
    /// <param name="pt">The point.</param>
    /// <returns>
    /// <c>true</c> if the bounds intersects with the specified point; otherwise, <c>false</c>.
    /// </returns>
    public bool IntersectsWith(Point pt)
    {
        // The point's double coordinates are compared against the half-open X and Y intervals;
        // with X 0 size 10, 9.5 is inside and 10 is not. An invalid X or Y does not restrict that
        // coordinate, and the other dimensions are not looked at.
        if (this.validX)
        {
            if (pt.X >= this.startX + this.sizeX
                || pt.X < this.startX)
            {
                return false;
            }
        }
        if (this.validY)
        {
            if (pt.Y >= this.startY + this.sizeY
                || pt.Y < this.startY)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Adds the given <see cref="SubsetBounds" /> to this <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    public void Offset(SubsetBounds other)
    {
        // Convenience form that includes M.
        Offset(other, false);
    }

    /// <summary>
    /// Adds the given <see cref="SubsetBounds" /> to this <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    /// <param name="withoutM">if set to <c>true</c> the offset does not include M.</param>
    public void Offset(SubsetBounds other, bool withoutM)
    {
        // A frozen instance throws; a null other is a no-op.
        if (this.isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        if (other == null)
        {
            return;
        }
        // Only starts move, and only for dimensions valid on both sides; sizes and valid flags
        // stay as they are. Example: this X at start 10 offset by other X at start 100 gives X at
        // start 110.
        if (this.validX && other.validX)
        {
            this.startX += other.startX;
        }
        if (this.validY && other.validY)
        {
            this.startY += other.startY;
        }
        if (this.validZ && other.validZ)
        {
            this.startZ += other.startZ;
        }
        if (this.validC && other.validC)
        {
            this.startC += other.startC;
        }
        if (this.validT && other.validT)
        {
            this.startT += other.startT;
        }
        if (this.validR && other.validR)
        {
            this.startR += other.startR;
        }
        if (this.validS && other.validS)
        {
            this.startS += other.startS;
        }
        if (this.validI && other.validI)
        {
            this.startI += other.startI;
        }
        if (this.validH && other.validH)
        {
            this.startH += other.startH;
        }
        if (this.validB && other.validB)
        {
            this.startB += other.startB;
        }
        if (this.validV && other.validV)
        {
            this.startV += other.startV;
        }
        if (!withoutM)
        {
            if (this.validM && other.validM)
            {
                this.startM += other.startM;
            }
        }
    }

    public SubsetBounds GetOffset(SubsetBounds other)
    {
        // For each dimension valid on both sides whose starts differ, the result holds other's
        // start minus this start. Equal starts leave that dimension invalid, M is never compared,
        // and result sizes stay at 1. Example: this X 100 and other X 130 give X start 30; if both
        // are 100, X is absent. A null other returns an empty instance.
        var result = new SubsetBounds();

        if (other == null)
        {
            return result;
        }
        if (this.validX && other.validX)
        {
            if (other.startX != this.startX)
            {
                // Going through the StartX setter is what marks X valid on the result.
                result.StartX = other.startX - this.startX;
            }
        }
        if (this.validY && other.validY)
        {
            if (other.startY != this.startY)
            {
                result.StartY = other.startY - this.startY;
            }
        }
        if (this.validZ && other.validZ)
        {
            if (other.startZ != this.startZ)
            {
                result.StartZ = other.startZ - this.startZ;
            }
        }
        if (this.validC && other.validC)
        {
            if (other.startC != this.startC)
            {
                result.StartC = other.startC - this.startC;
            }
        }
        if (this.validT && other.validT)
        {
            if (other.startT != this.startT)
            {
                result.StartT = other.startT - this.startT;
            }
        }
        if (this.validR && other.validR)
        {
            if (other.startR != this.startR)
            {
                result.StartR = other.startR - this.startR;
            }
        }
        if (this.validS && other.validS)
        {
            if (other.startS != this.startS)
            {
                result.StartS = other.startS - this.startS;
            }
        }
        if (this.validI && other.validI)
        {
            if (other.startI != this.startI)
            {
                result.StartI = other.startI - this.startI;
            }
        }
        if (this.validH && other.validH)
        {
            if (other.startH != this.startH)
            {
                result.StartH = other.startH - this.startH;
            }
        }
        if (this.validB && other.validB)
        {
            if (other.startB != this.startB)
            {
                result.StartB = other.startB - this.startB;
            }
        }

        if (this.validV && other.validV)
        {
            if (other.startV != this.startV)
            {
                result.StartV = other.startV - this.startV;
            }
        }

        return result;
    }

    /// <summary>
    /// Subtracts the given <see cref="SubsetBounds" /> from this <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    public void OffsetNegative(SubsetBounds other)
    {
        // Convenience form that includes M.
        OffsetNegative(other, false);
    }

    /// <summary>
    /// Subtracts the given <see cref="SubsetBounds" /> from this <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    /// <param name="withoutM">if set to <c>true</c> the offset does not include M.</param>
    public void OffsetNegative(SubsetBounds other, bool withoutM)
    {
        // Mirror of Offset: it subtracts starts for dimensions valid on both sides. Calling Offset
        // and then OffsetNegative with the same other therefore restores the starts. Frozen
        // instances throw and a null other is a no-op.
        if (this.isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        if (other == null)
        {
            return;
        }
        if (this.validX && other.validX)
        {
            this.startX -= other.startX;
        }
        if (this.validY && other.validY)
        {
            this.startY -= other.startY;
        }
        if (this.validZ && other.validZ)
        {
            this.startZ -= other.startZ;
        }
        if (this.validC && other.validC)
        {
            this.startC -= other.startC;
        }
        if (this.validT && other.validT)
        {
            this.startT -= other.startT;
        }
        if (this.validR && other.validR)
        {
            this.startR -= other.startR;
        }
        if (this.validS && other.validS)
        {
            this.startS -= other.startS;
        }
        if (this.validI && other.validI)
        {
            this.startI -= other.startI;
        }
        if (this.validH && other.validH)
        {
            this.startH -= other.startH;
        }
        if (this.validB && other.validB)
        {
            this.startB -= other.startB;
        }
        if (this.validV && other.validV)
        {
            this.startV -= other.startV;
        }
        if (!withoutM)
        {
            if (validM && other.validM)
            {
                this.startM -= other.startM;
            }
        }
    }

    public void Intersect(SubsetBounds other)
    {
        // Convenience form that includes M.
        Intersect(other, false);
    }

    /// <summary>
    /// Intersects the given <see cref="SubsetBounds" /> with this <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    /// <param name="withoutM">if set to <c>true</c> the intersection does not include M.</param>
    public void Intersect(SubsetBounds other, bool withoutM)
    {
        if (this.isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        if (other == null)
        {
            return;
        }
        // Keeps the overlap of the two half-open intervals: start is the larger start, and size is
        // the smaller end minus that start, clamped at 0. Example: [0,100) with [50,150) gives
        // start 50 size 50; [0,10) with [20,30) gives start 20 size 0, which makes IsEmpty true.
        // Dimensions valid only in other are not added, and those valid only here are unchanged.
        if (this.validX && other.validX)
        {
            int start = Math.Max(this.startX, other.startX);
            int end = Math.Min(this.startX + this.sizeX, other.startX + other.sizeX);
            int size = Math.Max(0, end - start);
            this.startX = start;
            this.sizeX = size;
        }
        if (this.validY && other.validY)
        {
            int start = Math.Max(this.startY, other.startY);
            int end = Math.Min(this.startY + this.sizeY, other.startY + other.sizeY);
            int size = Math.Max(0, end - start);
            this.startY = start;
            this.sizeY = size;
        }
        if (this.validZ && other.validZ)
        {
            int start = Math.Max(this.startZ, other.startZ);
            int end = Math.Min(this.startZ + this.sizeZ, other.startZ + other.sizeZ);
            int size = Math.Max(0, end - start);
            this.startZ = start;
            this.sizeZ = size;
        }
        if (this.validC && other.validC)
        {
            int start = Math.Max(this.startC, other.startC);
            int end = Math.Min(this.startC + this.sizeC, other.startC + other.sizeC);
            int size = Math.Max(0, end - start);
            this.startC = start;
            this.sizeC = size;
        }
        if (this.validT && other.validT)
        {
            int start = Math.Max(this.startT, other.startT);
            int end = Math.Min(this.startT + this.sizeT, other.startT + other.sizeT);
            int size = Math.Max(0, end - start);
            this.startT = start;
            this.sizeT = size;
        }
        if (this.validR && other.validR)
        {
            int start = Math.Max(this.startR, other.startR);
            int end = Math.Min(this.startR + this.sizeR, other.startR + other.sizeR);
            int size = Math.Max(0, end - start);
            this.startR = start;
            this.sizeR = size;
        }
        if (this.validS && other.validS)
        {
            int start = Math.Max(this.startS, other.startS);
            int end = Math.Min(this.startS + this.sizeS, other.startS + other.sizeS);
            int size = Math.Max(0, end - start);
            this.startS = start;
            this.sizeS = size;
        }
        if (this.validI && other.validI)
        {
            int start = Math.Max(this.startI, other.startI);
            int end = Math.Min(this.startI + this.sizeI, other.startI + other.sizeI);
            int size = Math.Max(0, end - start);
            this.startI = start;
            this.sizeI = size;
        }
        if (this.validH && other.validH)
        {
            int start = Math.Max(this.startH, other.startH);
            int end = Math.Min(this.startH + this.sizeH, other.startH + other.sizeH);
            int size = Math.Max(0, end - start);
            this.startH = start;
            this.sizeH = size;
        }
        if (this.validB && other.validB)
        {
            int start = Math.Max(this.startB, other.startB);
            int end = Math.Min(this.startB + this.sizeB, other.startB + other.sizeB);
            int size = Math.Max(0, end - start);
            this.startB = start;
            this.sizeB = size;
        }
        if (this.validV && other.validV)
        {
            int start = Math.Max(this.startV, other.startV);
            int end = Math.Min(this.startV + this.sizeV, other.startV + other.sizeV);
            int size = Math.Max(0, end - start);
            this.startV = start;
            this.sizeV = size;
        }
        // With withoutM, M keeps its current range.
        if (!withoutM)
        {
            if (this.validM && other.validM)
            {
                int start = Math.Max(this.startM, other.startM);
                int end = Math.Min(this.startM + this.sizeM, other.startM + other.sizeM);
                int size = Math.Max(0, end - start);
                this.startM = start;
                this.sizeM = size;
            }
        }
    }

    /// <summary>
    /// Freezes this instance.
    /// </summary>
    public void Freeze()
    {
        // A one-way switch: nothing here unfreezes the instance, except that UpdateValidities
        // lifts the flag for the length of its own call.
        this.isReadOnly = true;
    }

    public string GetKey(bool includeXY)
    {
        // Writes each valid dimension as a lower-case letter with start, colon and size in
        // parentheses, in the order X Y Z C T R S I H B M V; ParseKey reads this form back.
        // Example: X 0 size 512 and Z 2 size 1 with includeXY give "x(0:512)z(2:1)", and without
        // includeXY only "z(2:1)".
        var sb = new StringBuilder();

        if (includeXY)
        {
            if (this.validX)
            {
                sb.AppendFormat("x({0}:{1})", this.startX, this.sizeX);
            }
            if (this.validY)
            {
                sb.AppendFormat("y({0}:{1})", this.startY, this.sizeY);
            }
        }
        if (this.validZ)
        {
            sb.AppendFormat("z({0}:{1})", this.startZ, this.sizeZ);
        }
        if (this.validC)
        {
            sb.AppendFormat("c({0}:{1})", this.startC, this.sizeC);
        }
        if (this.validT)
        {
            sb.AppendFormat("t({0}:{1})", this.startT, this.sizeT);
        }
        if (this.validR)
        {
            sb.AppendFormat("r({0}:{1})", this.startR, this.sizeR);
        }
        if (this.validS)
        {
            sb.AppendFormat("s({0}:{1})", this.startS, this.sizeS);
        }
        if (this.validI)
        {
            sb.AppendFormat("i({0}:{1})", this.startI, this.sizeI);
        }
        if (this.validH)
        {
            sb.AppendFormat("h({0}:{1})", this.startH, this.sizeH);
        }
        if (this.validB)
        {
            sb.AppendFormat("b({0}:{1})", this.startB, this.sizeB);
        }
        if (this.validM)
        {
            sb.AppendFormat("m({0}:{1})", this.startM, this.sizeM);
        }
        if (this.validV)
        {
            sb.AppendFormat("v({0}:{1})", this.startV, this.sizeV);
        }

        return sb.ToString();
    }

    public string GetStorageSuffix(bool includeXYM)
    {
        // No digit padding is applied in this form.
        return GetStorageSuffix(includeXYM, null);
    }

    /// <summary>
    /// Gets an identifier for this instance that can be used as a filename suffix.
    /// </summary>
    public string GetStorageSuffix(bool includeXYM, Func<ImageDimension, int> getMaxNumberOfDigits)
    {
        // Dimensions are written in the fixed order H B V I S R T Z C, then X, Y and M only when
        // includeXYM is true. Parse reads this form when it follows the last underscore. If the
        // delegate is given, it is asked for a digit count per dimension; otherwise -1 is used.
        // Example: Z start 3 size 12 gives "z3-12", or "z003-012" if the delegate returns 3 for Z.
        var sb = new StringBuilder();

        int maxNoOfDigits;        
        if (this.ValidH)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.H) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'h', this.StartH, this.SizeH);
        }

        if (this.ValidB)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.B) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'b', this.StartB, this.SizeB);
        }

        if (this.ValidV)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.V) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'v', this.StartV, this.SizeV);
        }

        if (this.ValidI)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.I) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'i', this.StartI, this.SizeI);
        }

        if (this.ValidS)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.S) : -1;
            AppendSuffix(sb, maxNoOfDigits, 's', this.StartS, this.SizeS);
        }

        if (this.ValidR)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.R) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'r', this.StartR, this.SizeR);
        }

        if (ValidT)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.T) : -1;
            AppendSuffix(sb, maxNoOfDigits, 't', this.StartT, this.SizeT);
        }

        if (ValidZ)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.Z) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'z', this.StartZ, this.SizeZ);
        }

        if (ValidC)
        {
            maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.C) : -1;
            AppendSuffix(sb, maxNoOfDigits, 'c', this.StartC, this.SizeC);
        }

        if (includeXYM)
        {
            if (validX)
            {
                maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.X) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'x', this.startX, this.sizeX);
            }

            if (validY)
            {
                maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.Y) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'y', this.startY, this.sizeY);
            }

            if (this.ValidM)
            {
                maxNoOfDigits = getMaxNumberOfDigits != null ? getMaxNumberOfDigits(ImageDimension.M) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'm', this.StartM, this.SizeM);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Merges this <see cref="SubsetBounds" />'s bounds to embrace the bounds of the given <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    public void Union(SubsetBounds other)
    {
        // Convenience form that includes M.
        Union(other, false);
    }

    /// <summary>
    /// Merges this <see cref="SubsetBounds" />'s bounds to embrace the bounds of the given <see cref="SubsetBounds" />.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    /// <param name="withoutM">if set to <c>true</c> the union does not include M.</param>
    public void Union(SubsetBounds other, bool withoutM)
    {
        if (isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        if (other == null)
        {
            return;
        }

        // For each dimension valid in other: if it is not valid here, it takes other's range;
        // otherwise it keeps the smaller start and the larger end, so any gap between the two
        // ranges is included. Example: [0,10) with [20,30) gives start 0 size 30. The dimension is
        // then valid here, and dimensions valid only here are unchanged.
        if (other.validX)
        {
            int start = !this.validX ? other.startX : Math.Min(this.startX, other.startX);
            int end = !this.validX ? other.startX + other.sizeX : Math.Max(this.startX + this.sizeX, other.startX + other.sizeX);
            int size = Math.Max(0, end - start);
            this.startX = start;
            this.sizeX = size;
            this.validX = true;
        }
        if (other.validY)
        {
            int start = !this.validY ? other.startY : Math.Min(this.startY, other.startY);
            int end = !this.validY ? other.startY + other.sizeY : Math.Max(this.startY + this.sizeY, other.startY + other.sizeY);
            int size = Math.Max(0, end - start);
            this.startY = start;
            this.sizeY = size;
            this.validY = true;
        }
        if (other.validZ)
        {
            int start = !this.validZ ? other.startZ : Math.Min(this.startZ, other.startZ);
            int end = !this.validZ ? other.startZ + other.sizeZ : Math.Max(this.startZ + this.sizeZ, other.startZ + other.sizeZ);
            int size = Math.Max(0, end - start);
            this.startZ = start;
            this.sizeZ = size;
            this.validZ = true;
        }
        if (other.validC)
        {
            int start = !this.validC ? other.startC : Math.Min(this.startC, other.startC);
            int end = !this.validC ? other.startC + other.sizeC : Math.Max(this.startC + this.sizeC, other.startC + other.sizeC);
            int size = Math.Max(0, end - start);
            this.startC = start;
            this.sizeC = size;
            this.validC = true;
        }
        if (other.validT)
        {
            int start = !this.validT ? other.startT : Math.Min(this.startT, other.startT);
            int end = !this.validT ? other.startT + other.sizeT : Math.Max(this.startT + this.sizeT, other.startT + other.sizeT);
            int size = Math.Max(0, end - start);
            this.startT = start;
            this.sizeT = size;
            this.validT = true;
        }
        if (other.validS)
        {
            int start = !this.validS ? other.startS : Math.Min(this.startS, other.startS);
            int end = !this.validS ? other.startS + other.sizeS : Math.Max(this.startS + this.sizeS, other.startS + other.sizeS);
            int size = Math.Max(0, end - start);
            this.startS = start;
            this.sizeS = size;
            this.validS = true;
        }
        if (other.validR)
        {
            int start = !this.validR ? other.startR : Math.Min(this.startR, other.startR);
            int end = !this.validR ? other.startR + other.sizeR : Math.Max(this.startR + this.sizeR, other.startR + other.sizeR);
            int size = Math.Max(0, end - start);
            this.startR = start;
            this.sizeR = size;
            this.validR = true;
        }
        if (other.validI)
        {
            int start = !this.validI ? other.startI : Math.Min(this.startI, other.startI);
            int end = !this.validI ? other.startI + other.sizeI : Math.Max(this.startI + this.sizeI, other.startI + other.sizeI);
            int size = Math.Max(0, end - start);
            this.startI = start;
            this.sizeI = size;
            this.validI = true;
        }
        if (other.validH)
        {
            int start = !this.validH ? other.startH : Math.Min(this.startH, other.startH);
            int end = !this.validH ? other.startH + other.sizeH : Math.Max(this.startH + this.sizeH, other.startH + other.sizeH);
            int size = Math.Max(0, end - start);
            this.startH = start;
            this.sizeH = size;
            this.validH = true;
        }
        if (other.validB)
        {
            int start = !this.validB ? other.startB : Math.Min(this.startB, other.startB);
            int end = !this.validB ? other.startB + other.sizeB : Math.Max(this.startB + this.sizeB, other.startB + other.sizeB);
            int size = Math.Max(0, end - start);
            this.startB = start;
            this.sizeB = size;
            this.validB = true;
        }
        if (other.validV)
        {
            int start = !this.validV ? other.startV : Math.Min(this.startV, other.startV);
            int end = !this.validV ? other.startV + other.sizeV : Math.Max(this.startV + this.sizeV, other.startV + other.sizeV);
            int size = Math.Max(0, end - start);
            this.startV = start;
            this.sizeV = size;
            this.validV = true;
        }
        // With withoutM, M is left as it is even when other has it.
        if (!withoutM)
        {
            if (other.validM)
            {
                int start = !this.validM ? other.startM : Math.Min(this.startM, other.startM);
                int end = !this.validM ? other.startM + other.sizeM : Math.Max(this.startM + this.sizeM, other.startM + other.sizeM);
                int size = Math.Max(0, end - start);
                this.startM = start;
                this.sizeM = size;
                this.validM = true;
            }
        }
    }

    public int GetStart(ImageDimension dimension)
    {
        // Returns the stored start whether or not the dimension is valid, unlike GetRange. Values
        // not listed give 0.
        switch (dimension)
        {
            case ImageDimension.X:
                return this.startX;
            case ImageDimension.Y:
                return this.startY;
            case ImageDimension.Z:
                return this.startZ;
            case ImageDimension.C:
                return this.startC;
            case ImageDimension.T:
                return this.startT;
            case ImageDimension.R:
                return this.startR;
            case ImageDimension.S:
                return this.startS;
            case ImageDimension.I:
                return this.startI;
            case ImageDimension.H:
                return this.startH;
            case ImageDimension.B:
                return this.startB;
            case ImageDimension.V:
                return this.startV;
            case ImageDimension.M:
                return this.startM;
        }

        return 0;
    }

    /// <summary>
    /// Sets the start position of the specified dimension.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="val">The value.</param>
    public void SetStart(ImageDimension dimension, int val)
    {
        // Unlike SetSize and SetValid, a frozen instance returns here without throwing and without
        // any change. Each case goes through the property setter, so the dimension also becomes
        // valid.
        if (this.isReadOnly)
        {
            return;
        }

        switch (dimension)
        {
            case ImageDimension.X:
                this.StartX = val;
                break;
            case ImageDimension.Y:
                this.StartY = val;
                break;
            case ImageDimension.Z:
                this.StartZ = val;
                break;
            case ImageDimension.C:
                this.StartC = val;
                break;
            case ImageDimension.T:
                this.StartT = val;
                break;
            case ImageDimension.R:
                this.StartR = val;
                break;
            case ImageDimension.S:
                this.StartS = val;
                break;
            case ImageDimension.I:
                this.StartI = val;
                break;
            case ImageDimension.H:
                this.StartH = val;
                break;
            case ImageDimension.B:
                this.StartB = val;
                break;
            case ImageDimension.V:
                this.StartV = val;
                break;
            case ImageDimension.M:
                this.StartM = val;
                break;
        }
    }

    public int GetSize(ImageDimension dimension)
    {
        // Returns the stored size regardless of validity. Values not listed give 1.
        switch (dimension)
        {
            case ImageDimension.X:
                return this.sizeX;
            case ImageDimension.Y:
                return this.sizeY;
            case ImageDimension.Z:
                return this.sizeZ;
            case ImageDimension.C:
                return this.sizeC;
            case ImageDimension.T:
                return this.sizeT;
            case ImageDimension.R:
                return this.sizeR;
            case ImageDimension.S:
                return this.sizeS;
            case ImageDimension.I:
                return this.sizeI;
            case ImageDimension.H:
                return this.sizeH;
            case ImageDimension.B:
                return this.sizeB;
            case ImageDimension.V:
                return this.sizeV;
            case ImageDimension.M:
                return this.sizeM;
        }

        return 1;
    }

    /// <summary>
    /// Sets the size of the specified dimension.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="val">The value.</param>
    public void SetSize(ImageDimension dimension, int val)
    {
        // A frozen instance throws here. The property setters mark the dimension valid, so SetSize
        // alone adds a dimension at its current start, 0 by default.
        if (this.isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        switch (dimension)
        {
            case ImageDimension.X:
                this.SizeX = val;
                break;
            case ImageDimension.Y:
                this.SizeY = val;
                break;
            case ImageDimension.Z:
                this.SizeZ = val;
                break;
            case ImageDimension.C:
                this.SizeC = val;
                break;
            case ImageDimension.T:
                this.SizeT = val;
                break;
            case ImageDimension.R:
                this.SizeR = val;
                break;
            case ImageDimension.S:
                this.SizeS = val;
                break;
            case ImageDimension.I:
                this.SizeI = val;
                break;
            case ImageDimension.H:
                this.SizeH = val;
                break;
            case ImageDimension.B:
                this.SizeB = val;
                break;
            case ImageDimension.V:
                this.SizeV = val;
                break;
            case ImageDimension.M:
                this.SizeM = val;
                break;
        }
    }

    public void SetValid(ImageDimension dimension, bool valid)
    {
        if (this.isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }
        // Only flips the flag; start and size keep their values, so making a dimension valid again
        // brings back its old range.
        switch (dimension)
        {
            case ImageDimension.X:
                validX = valid;
                break;
            case ImageDimension.Y:
                validY = valid;
                break;
            case ImageDimension.Z:
                validZ = valid;
                break;
            case ImageDimension.C:
                validC = valid;
                break;
            case ImageDimension.T:
                validT = valid;
                break;
            case ImageDimension.R:
                validR = valid;
                break;
            case ImageDimension.S:
                validS = valid;
                break;
            case ImageDimension.I:
                validI = valid;
                break;
            case ImageDimension.H:
                validH = valid;
                break;
            case ImageDimension.B:
                validB = valid;
                break;
            case ImageDimension.V:
                validV = valid;
                break;
            case ImageDimension.M:
                validM = valid;
                break;
        }
    }

    public bool GetValid(ImageDimension dimension)
    {
        // Same answer as Contains; None and any other unlisted value give false.
        switch (dimension)
        {
            case ImageDimension.X:
                return validX;
            case ImageDimension.Y:
                return validY;
            case ImageDimension.Z:
                return validZ;
            case ImageDimension.C:
                return validC;
            case ImageDimension.T:
                return validT;
            case ImageDimension.R:
                return validR;
            case ImageDimension.S:
                return validS;
            case ImageDimension.I:
                return validI;
            case ImageDimension.H:
                return validH;
            case ImageDimension.B:
                return validB;
            case ImageDimension.V:
                return validV;
            case ImageDimension.M:
                return validM;
        }
        return false;
    }

    public void Clear()
    {
        if (isReadOnly)
        {
            ThrowInvalidAccessException();
            return;
        }

        // Puts every field back to the constructor defaults: start 0, size 1 and invalid for all
        // dimensions, M included. A frozen instance throws before anything changes.
        this.startX = 0;
        this.sizeX = 1;
        this.startY = 0;
        this.sizeY = 1;
        this.startZ = 0;
        this.sizeZ = 1;
        this.startC = 0;
        this.sizeC = 1;
        this.startT = 0;
        this.sizeT = 1;
        this.startS = 0;
        this.sizeS = 1;
        this.startR = 0;
        this.sizeR = 1;
        this.startI = 0;
        this.sizeI = 1;
        this.startH = 0;
        this.sizeH = 1;
        this.startB = 0;
        this.sizeB = 1;
        this.startV = 0;
        this.sizeV = 1;
        this.startM = 0;
        this.sizeM = 1;
        this.validX = false;
        this.validY = false;
        this.validZ = false;
        this.validC = false;
        this.validT = false;
        this.validS = false;
        this.validR = false;
        this.validI = false;
        this.validH = false;
        this.validB = false;
        this.validV = false;
        this.validM = false;
    }

    /// <summary>
    /// Clones this <see cref="SubsetBounds" />.
    /// </summary>
    /// <returns></returns>
    public SubsetBounds Clone()
    {
        ////Clone normal member variables
        var ret = new SubsetBounds();
        // Copies all twelve valid flags and every start and size, but not the read-only flag, so
        // the clone can always be modified.
        ret.validX = this.validX;
        ret.validY = this.validY;
        ret.validZ = this.validZ;
        ret.validC = this.validC;
        ret.validT = this.validT;
        ret.validS = this.validS;
        ret.validR = this.validR;
        ret.validH = this.validH;
        ret.validB = this.validB;
        ret.validM = this.validM;
        ret.validV = this.validV;
        ret.validI = this.validI;
        ret.startX = this.startX;
        ret.sizeX = this.sizeX;
        ret.startY = this.startY;
        ret.sizeY = this.sizeY;
        ret.startC = this.startC;
        ret.sizeC = this.sizeC;
        ret.startZ = this.startZ;
        ret.sizeZ = this.sizeZ;
        ret.startT = this.startT;
        ret.sizeT = this.sizeT;
        ret.startS = this.startS;
        ret.sizeS = this.sizeS;
        ret.startR = this.startR;
        ret.sizeR = this.sizeR;
        ret.startI = this.startI;
        ret.sizeI = this.sizeI;
        ret.startH = this.startH;
        ret.sizeH = this.sizeH;
        ret.startB = this.startB;
        ret.sizeB = this.sizeB;
        ret.startM = this.startM;
        ret.sizeM = this.sizeM;
        ret.startV = this.startV;
        ret.sizeV = this.sizeV;

        return ret;
    }

    public SubsetBounds Clone(bool withoutM)
    {
        // Same as Clone except for M: its valid flag stays false and its start and size are reset
        // to 0 and 1.
        if (withoutM)
        {
            var ret = new SubsetBounds();
            ret.validX = this.validX;
            ret.validY = this.validY;
            ret.validZ = this.validZ;
            ret.validC = this.validC;
            ret.validT = this.validT;
            ret.validS = this.validS;
            ret.validR = this.validR;
            ret.validH = this.validH;
            ret.validB = this.validB;
            ret.validV = this.validV;
            ret.validI = this.validI;
            ret.startX = this.startX;
            ret.sizeX = this.sizeX;
            ret.startY = this.startY;
            ret.sizeY = this.sizeY;
            ret.startC = this.startC;
            ret.sizeC = this.sizeC;
            ret.startZ = this.startZ;
            ret.sizeZ = this.sizeZ;
            ret.startT = this.startT;
            ret.sizeT = this.sizeT;
            ret.startS = this.startS;
            ret.sizeS = this.sizeS;
            ret.startR = this.startR;
            ret.sizeR = this.sizeR;
            ret.startI = this.startI;
            ret.sizeI = this.sizeI;
            ret.startH = this.startH;
            ret.sizeH = this.sizeH;
            ret.startB = this.startB;
            ret.sizeB = this.sizeB;
            ret.startM = 0;
            ret.sizeM = 1;
            ret.startV = this.startV;
            ret.sizeV = this.sizeV;
            return ret;
        }
        return Clone();
    }

    /// <summary>
    /// Merges the given <see cref="SubsetBounds" /> bounds with this instance.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    public void Merge(SubsetBounds other)
    {
        Merge(other, false);
    }

    /// <summary>
    /// Merges the given <see cref="SubsetBounds" /> bounds with this instance.
    /// </summary>
    /// <param name="other">The other bounds.</param>
    /// <param name="withoutM">if set to <c>true</c> the union does not include M.</param>
    public void Merge(SubsetBounds other, bool withoutM)
    {
        // Replaces instead of combining, unlike Union. Clear runs first and throws if frozen; then
        // each valid range of other is copied through SetStart and SetSize, which mark it valid. M
        // is copied unless withoutM is true. other must not be null, because it is enumerated.
        Clear();
        foreach (var other2 in other)
        {
            if (other2.Dimension != ImageDimension.M)
            {
                SetStart(other2.Dimension, other2.Start);
                SetSize(other2.Dimension, other2.Size);
                continue;
            }
            //if M is included we set the value
            if (!withoutM)
            {
                SetStart(other2.Dimension, other2.Start);
                SetSize(other2.Dimension, other2.Size);
            }
        }
    }

    /// <summary>
    /// Adds the specified range.
    /// </summary>
    /// <param name="range">The range.</param>
    /// <returns></returns>
    public SubsetBounds AddRange(ImageDimensionRange range)
    {
        // A null range throws even on a frozen instance. After that check, a frozen instance
        // returns null without any change instead of throwing. So the return value is null exactly
        // when the instance is frozen, and this instance otherwise, which allows chaining.
        if (range == null)
        {
            throw new ArgumentNullException("range");
        }
        if (isReadOnly)
        {
            return null;
        }
        SetStart(range.Dimension, range.Start);
        SetSize(range.Dimension, range.Size);
        // SetStart and SetSize have already marked the dimension valid; this call also sets the
        // flag explicitly.
        SetValid(range.Dimension, true);
        return this;
    }

    public override string ToString()
    {
        // Writes an upper-case letter with start and size separated by a comma, each entry
        // followed by a space, in the order X Y C Z T S R H B V I M. Because of the comma, this
        // text is not the colon form ParseKey expects.
        var sb = new StringBuilder();
        if (this.validX)
        {
            sb.AppendFormat("X({0},{1}) ", this.startX, this.sizeX);
        }
        if (this.validY)
        {
            sb.AppendFormat("Y({0},{1}) ", this.startY, this.sizeY);
        }
        if (this.validC)
        {
            sb.AppendFormat("C({0},{1}) ", this.startC, this.sizeC);
        }
        if (this.validZ)
        {
            sb.AppendFormat("Z({0},{1}) ", this.startZ, this.sizeZ);
        }
        if (this.validT)
        {
            sb.AppendFormat("T({0},{1}) ", this.startT, this.sizeT);
        }
        if (this.validS)
        {
            sb.AppendFormat("S({0},{1}) ", this.startS, this.sizeS);
        }
        if (this.validR)
        {
            sb.AppendFormat("R({0},{1}) ", this.startR, this.sizeR);
        }
        if (this.validH)
        {
            sb.AppendFormat("H({0},{1}) ", this.startH, this.sizeH);
        }
        if (this.validB)
        {
            sb.AppendFormat("B({0},{1}) ", this.startB, this.sizeB);
        }
        if (this.validV)
        {
            sb.AppendFormat("V({0},{1}) ", this.startV, this.sizeV);
        }
        if (this.validI)
        {
            sb.AppendFormat("I({0},{1}) ", this.startI, this.sizeI);
        }
        if (this.validM)
        {
            sb.AppendFormat("M({0},{1}) ", this.startM, this.sizeM);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Gets the dimensions the bounds contains.
    /// </summary>
    /// <param name="includeXY">if set to <c>true</c> the x and y dimension is included; otherwise not.</param>
    /// <param name="includeM">if set to <c>true</c> the m dimension is included; otherwise not.</param>
    /// <returns>An array of image dimensions containing the bounds' dimensions.</returns>
    public ImageDimension[] GetContainedDimensions(bool includeXY, bool includeM)
    {
        // The order here is X Y C Z T R S I H B V M, which differs from the enumeration order. X
        // and Y need includeXY, and M needs includeM.
        var ret = new List<ImageDimension>();
        if (includeXY)
        {
            if (this.validX)
            {
                ret.Add(ImageDimension.X);
            }

            if (this.validY)
            {
                ret.Add(ImageDimension.Y);
            }
        }
        if (this.validC)
        {
            ret.Add(ImageDimension.C);
        }

        if (this.validZ)
        {
            ret.Add(ImageDimension.Z);
        }

        if (this.validT)
        {
            ret.Add(ImageDimension.T);
        }

        if (this.validR)
        {
            ret.Add(ImageDimension.R);
        }

        if (this.validS)
        {
            ret.Add(ImageDimension.S);
        }

        if (this.validI)
        {
            ret.Add(ImageDimension.I);
        }

        if (this.validH)
        {
            ret.Add(ImageDimension.H);
        }

        if (this.validB)
        {
            ret.Add(ImageDimension.B);
        }

        if (this.validV)
        {
            ret.Add(ImageDimension.V);
        }

        if (includeM)
        {
            if (this.validM)
            {
                ret.Add(ImageDimension.M);
            }
        }
        return ret.ToArray();
    }

    /// <summary>
    /// Gets the dimensions the bounds contains.
    /// </summary>
    /// <param name="includeXYM">if set to <c>true</c> the x, y and m dimensions are included; otherwise not.</param>
    /// <returns>An array of image dimensions containing the bounds' dimensions.</returns>
    public ImageDimension[] GetContainedDimensions(bool includeXYM)
    {
        // One flag covers both X/Y and M, so GetContainedDimensions(false) returns only the
        // dimensions other than X, Y and M; UpdateValidities relies on that.
        return GetContainedDimensions(includeXYM, includeXYM);
    }

    public Int32Rect GetRoi()
    {
        //does not check for validZ, validC and validT
        if (validX && validY)
        {
            // Needs both X and Y valid; other dimensions are ignored. Otherwise Int32Rect.Empty is
            // returned.
            return new Int32Rect(startX, startY, sizeX, sizeY);
        }
        return Int32Rect.Empty;
    }

    public ImageDimensionRange GetRange(ImageDimension dimension)
    {
        // An invalid or unlisted dimension gives a range with start 0 and size 1. Without
        // GetValid, callers cannot tell that apart from a valid dimension at 0 with size 1.
        int start = 0;
        int size = 1;
        switch (dimension)
        {
            case ImageDimension.X:
                if (this.validX)
                {
                    start = this.startX;
                    size = this.sizeX;                   
                }
                break;
            case ImageDimension.Y:
                if (this.validY)
                {
                    start = this.startY;
                    size = this.sizeY;                    
                }
                break;
            case ImageDimension.Z:
                if (this.validZ)
                {
                    start = this.startZ;
                    size = this.sizeZ;
                }
                break;
            case ImageDimension.C:
                if (this.validC)
                {
                    start = this.startC;
                    size = this.sizeC;
                }
                break;
            case ImageDimension.T:
                if (this.validT)
                {
                    start = this.startT;
                    size = this.sizeT;
                }
                break;
            case ImageDimension.S:
                if (this.validS)
                {
                    start = this.startS;
                    size = this.sizeS;
                }
                break;
            case ImageDimension.R:
                if (this.validR)
                {
                    start = this.startR;
                    size = this.sizeR;
                }
                break;
            case ImageDimension.I:
                if (this.validI)
                {
                    start = this.startI;
                    size = this.sizeI;
                }
                break;
            case ImageDimension.H:
                if (this.validH)
                {
                    start = this.startH;
                    size = this.sizeH;
                }
                break;
            case ImageDimension.B:
                if (this.validB)
                {
                    start = this.startB;
                    size = this.sizeB;
                }
                break;
            case ImageDimension.V:
                if (this.validV)
                {
                    start = this.startV;
                    size = this.sizeV;
                }
                break;
            case ImageDimension.M:
                if (this.validM)
                {
                    start = this.startM;
                    size = this.sizeM;
                }
                break;
        }       
        // Only integers go into the range, so the returned range holds no link back to this
        // instance.
        return new ImageDimensionRange(dimension, start, size);
    }

    public Dictionary<ImageDimension, List<int>> GetDimensions()
    {
        // One entry per valid dimension, keyed by dimension, holding a new two-element list of
        // start then size on each call.
        var result = new Dictionary<ImageDimension, List<int>>();
        foreach (var range in this)
        {
            var rangeList = new List<int>()
                                { range.Start, range.Size };
            // The enumeration yields each dimension at most once, so no key is written twice.
            result[range.Dimension] = rangeList;
        }

        return result;
    }

    [Obsolete("Use Matches")]
    public bool Equals(SubsetBounds other)
    {
        // Same as Matches with the default mode.
        return Matches(other, SubsetComparisonMode.Default);
    }

    public bool Matches(SubsetBounds other)
    {
        return Matches(other, SubsetComparisonMode.Default);
    }

    public bool Matches(SubsetBounds other, SubsetComparisonMode mode)
    {
        if (other == null)
        {
            return false;
        }

        // This mode compares clones after UpdateValidities, so any dimension other than X, Y and M
        // at start 0 size 1 is dropped from both sides before the default comparison. Neither
        // instance is changed.
        if (mode == SubsetComparisonMode.ExcludeInvalidDimensions)
        {
            var thisClone = Clone();
            var otherClone = other.Clone();
            thisClone.UpdateValidities();
            otherClone.UpdateValidities();
            return thisClone.Matches(otherClone, SubsetComparisonMode.Default);
        }

        // A dimension is compared when it is valid on either side, using the raw fields, so an
        // invalid side contributes its stored start and size. Example: Z valid at 0 size 1 on one
        // side and never set on the other matches, since the unset side still holds 0 and 1. Z at
        // 2 on one side and unset on the other does not match.
        if (this.validX
            || other.validX)
        {
            if (this.startX != other.startX
                || this.sizeX != other.sizeX)
            {
                return false;
            }
        }
        if (this.validY
            || other.validY)
        {
            if (this.startY != other.startY
                || this.sizeY != other.sizeY)
            {
                return false;
            }
        }

        if (this.validZ
            || other.validZ)
        {
            if (this.startZ != other.startZ
                || this.sizeZ != other.sizeZ)
            {
                return false;
            }
        }
        if (this.validC
            || other.validC)
        {
            if (this.startC != other.startC
                || this.sizeC != other.sizeC)
            {
                return false;
            }
        }
        if (this.validT
            || other.validT)
        {
            if (this.startT != other.startT
                || this.sizeT != other.sizeT)
            {
                return false;
            }
        }
        if (this.validS
            || other.validS)
        {
            if (this.startS != other.startS
                || this.sizeS != other.sizeS)
            {
                return false;
            }
        }
        if (this.validR
            || other.validR)
        {
            if (this.startR != other.startR
                || this.sizeR != other.sizeR)
            {
                return false;
            }
        }
        if (this.validI
            || other.validI)
        {
            if (this.startI != other.startI
                || this.sizeI != other.sizeI)
            {
                return false;
            }
        }
        if (this.validH
            || other.validH)
        {
            if (this.startH != other.startH
                || this.sizeH != other.sizeH)
            {
                return false;
            }
        }
        if (this.validB
            || other.validB)
        {
            if (this.startB != other.startB
                || this.sizeB != other.sizeB)
            {
                return false;
            }
        }
        if (this.validV
            || other.validV)
        {
            if (this.startV != other.startV
                || this.sizeV != other.sizeV)
            {
                return false;
            }
        }
        // M is compared in every mode except IgnoreM.
        if (mode != SubsetComparisonMode.IgnoreM)
        {
            if (this.validM
                || other.validM)
            {
                if (this.startM != other.startM
                    || this.sizeM != other.sizeM)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public long GetTotalSize()
    {
        // Multiplies the sizes of all valid dimensions except M, starting from 1, so an instance
        // with no valid dimensions gives 1. Each step multiplies a long by an int, so the product
        // is formed in 64 bits. Example: X 512, Y 512 and Z 10 give 2,621,440.
        long returnValue = 1;

        if (this.validX)
        {
            returnValue = returnValue * this.sizeX;
        }
        if (this.validY)
        {
            returnValue = returnValue * this.sizeY;
        }
        if (this.validZ)
        {
            returnValue = returnValue * this.sizeZ;
        }
        if (this.validC)
        {
            returnValue = returnValue * this.sizeC;
        }
        if (this.validT)
        {
            returnValue = returnValue * this.sizeT;
        }
        if (this.validS)
        {
            returnValue = returnValue * this.sizeS;
        }
        if (this.validR)
        {
            returnValue = returnValue * this.sizeR;
        }
        if (this.validI)
        {
            returnValue = returnValue * this.sizeI;
        }
        if (this.validH)
        {
            returnValue = returnValue * this.sizeH;
        }
        if (this.validB)
        {
            returnValue = returnValue * this.sizeB;
        }
        if (this.validV)
        {
            returnValue = returnValue * this.sizeV;
        }
        ////M not included

        return returnValue;
    }

    /// <summary>
    /// Gets a value indicating whether the specified container contains this instance.
    /// </summary>
    /// <param name="other">The container.</param>
    /// <returns>
    /// <c>true</c> if the specified container contains this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool GetIsIncluded(SubsetBounds other)
    {
        if (other == null)
        {
            return false;
        }
        // True when this subset lies inside other on every dimension valid on both sides: the
        // start is not below other's start and the end is not past other's end. Example: X 10 size
        // 10 inside X 0 size 100 passes; X 95 size 10 fails, since 105 > 100. Dimensions valid on
        // only one side are not checked, M is included, and a null other gives false.
        if (other.validX && this.validX)
        {
            if (StartX < other.StartX || StartX + SizeX > other.StartX + other.SizeX)
            {
                return false;
            }
        }
        if (other.validY && this.validY)
        {
            if (StartY < other.StartY || StartY + SizeY > other.StartY + other.SizeY)
            {
                return false;
            }
        }

        if (other.validZ && this.validZ)
        {
            if (StartZ < other.StartZ || StartZ + SizeZ > other.StartZ + other.SizeZ)
            {
                return false;
            }
        }
        if (other.validC && this.validC)
        {
            if (StartC < other.StartC || StartC + SizeC > other.StartC + other.SizeC)
            {
                return false;
            }
        }
        if (other.validT && this.validT)
        {
            if (StartT < other.StartT || StartT + SizeT > other.StartT + other.SizeT)
            {
                return false;
            }
        }
        if (other.validS && this.validS)
        {
            if (StartS < other.StartS || StartS + SizeS > other.StartS + other.SizeS)
            {
                return false;
            }
        }
        if (other.validR && this.validR)
        {
            if (StartR < other.StartR || StartR + SizeR > other.StartR + other.SizeR)
            {
                return false;
            }
        }
        if (other.validI && this.validI)
        {
            if (StartI < other.StartI || StartI + SizeI > other.StartI + other.SizeI)
            {
                return false;
            }
        }
        if (other.validH && this.validH)
        {
            if (StartH < other.StartH || StartH + SizeH > other.StartH + other.SizeH)
            {
                return false;
            }
        }
        if (other.validB && this.validB)
        {
            if (StartB < other.StartB || StartB + SizeB > other.StartB + other.SizeB)
            {
                return false;
            }
        }
        if (other.validV && this.validV)
        {
            if (StartV < other.StartV || StartV + SizeV > other.StartV + other.SizeV)
            {
                return false;
            }
        }
        if (other.validM && this.validM)
        {
            if (StartM < other.StartM || StartM + SizeM > other.StartM + other.SizeM)
            {
                return false;
            }
        }
        return true;
    }

    public IEnumerator<ImageDimensionRange> GetEnumerator()
    {
        // Yields a new ImageDimensionRange for each valid dimension in the order X Y Z C T S R I H
        // B V M. As an iterator, it reads each field only when it reaches it. Changing the bounds
        // during a foreach therefore changes what later steps yield.
        if (validX)
        {
            yield return new ImageDimensionRange(ImageDimension.X, this.startX, this.sizeX);
        }
        if (validY)
        {
            yield return new ImageDimensionRange(ImageDimension.Y, this.startY, this.sizeY);
        }
        if (validZ)
        {
            yield return new ImageDimensionRange(ImageDimension.Z, this.startZ, this.sizeZ);
        }
        if (validC)
        {
            yield return new ImageDimensionRange(ImageDimension.C, this.startC, this.sizeC);
        }
        if (validT)
        {
            yield return new ImageDimensionRange(ImageDimension.T, this.startT, this.sizeT);
        }
        if (validS)
        {
            yield return new ImageDimensionRange(ImageDimension.S, this.startS, this.sizeS);
        }
        if (validR)
        {
            yield return new ImageDimensionRange(ImageDimension.R, this.startR, this.sizeR);
        }
        if (validI)
        {
            yield return new ImageDimensionRange(ImageDimension.I, this.startI, this.sizeI);
        }
        if (validH)
        {
            yield return new ImageDimensionRange(ImageDimension.H, this.startH, this.sizeH);
        }
        if (validB)
        {
            yield return new ImageDimensionRange(ImageDimension.B, this.startB, this.sizeB);
        }
        if (validV)
        {
            yield return new ImageDimensionRange(ImageDimension.V, this.startV, this.sizeV);
        }
        if (validM)
        {
            yield return new ImageDimensionRange(ImageDimension.M, this.startM, this.sizeM);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        // The non-generic enumeration repeats the same sequence and order as the generic
        // GetEnumerator above.
        if (validX)
        {
            yield return new ImageDimensionRange(ImageDimension.X, this.startX, this.sizeX);
        }
        if (validY)
        {
            yield return new ImageDimensionRange(ImageDimension.Y, this.startY, this.sizeY);
        }
        if (validZ)
        {
            yield return new ImageDimensionRange(ImageDimension.Z, this.startZ, this.sizeZ);
        }
        if (validC)
        {
            yield return new ImageDimensionRange(ImageDimension.C, this.startC, this.sizeC);
        }
        if (validT)
        {
            yield return new ImageDimensionRange(ImageDimension.T, this.startT, this.sizeT);
        }
        if (validS)
        {
            yield return new ImageDimensionRange(ImageDimension.S, this.startS, this.sizeS);
        }
        if (validR)
        {
            yield return new ImageDimensionRange(ImageDimension.R, this.startR, this.sizeR);
        }
        if (validI)
        {
            yield return new ImageDimensionRange(ImageDimension.I, this.startI, this.sizeI);
        }
        if (validH)
        {
            yield return new ImageDimensionRange(ImageDimension.H, this.startH, this.sizeH);
        }
        if (validB)
        {
            yield return new ImageDimensionRange(ImageDimension.B, this.startB, this.sizeB);
        }
        if (validV)
        {
            yield return new ImageDimensionRange(ImageDimension.V, this.startV, this.sizeV);
        }
        if (validM)
        {
            yield return new ImageDimensionRange(ImageDimension.M, this.startM, this.sizeM);
        }
    }

    #region IXPersistable Members
    /// <summary>
    /// Saves the information to persist to the given storage node.
    /// </summary>
    /// <param name="st">The storage node.</param>
    public void SaveToXml(IXStorage st)
    {
        // Writes only valid dimensions: the start always, the size only when above 1. LoadFromXml
        // starts from Clear's defaults, so a size of 1 or less, which was not written, comes back
        // as 1.
        if (this.validX)
        {
            st.SetAttributeValue("StartX", this.startX);
            if (this.sizeX > 1)
            {
                st.SetAttributeValue("SizeX", this.sizeX);
            }
        }
        if (this.validY)
        {
            st.SetAttributeValue("StartY", this.startY);
            if (this.sizeY > 1)
            {
                st.SetAttributeValue("SizeY", this.sizeY);
            }
        }
        if (this.validZ)
        {
            st.SetAttributeValue("StartZ", this.startZ);
            if (this.sizeZ > 1)
            {
                st.SetAttributeValue("SizeZ", this.sizeZ);
            }
        }
        if (this.validC)
        {
            st.SetAttributeValue("StartC", this.startC);
            if (this.sizeC > 1)
            {
                st.SetAttributeValue("SizeC", this.sizeC);
            }
        }
        if (this.validT)
        {
            st.SetAttributeValue("StartT", this.startT);
            if (this.sizeT > 1)
            {
                st.SetAttributeValue("SizeT", this.sizeT);
            }
        }
        if (this.validS)
        {
            st.SetAttributeValue("StartS", this.startS);
            if (this.sizeS > 1)
            {
                st.SetAttributeValue("SizeS", this.sizeS);
            }
        }
        if (this.validR)
        {
            st.SetAttributeValue("StartR", this.startR);
            if (this.sizeR > 1)
            {
                st.SetAttributeValue("SizeR", this.sizeR);
            }
        }
        if (this.validI)
        {
            st.SetAttributeValue("StartI", this.startI);
            if (this.sizeI > 1)
            {
                st.SetAttributeValue("SizeI", this.sizeI);
            }
        }
        if (this.validH)
        {
            st.SetAttributeValue("StartH", this.startH);
            if (this.sizeH > 1)
            {
                st.SetAttributeValue("SizeH", this.sizeH);
            }
        }
        if (this.validB)
        {
            st.SetAttributeValue("StartB", this.startB);
            if (this.sizeB > 1)
            {
                st.SetAttributeValue("SizeB", this.sizeB);
            }
        }
        if (this.validV)
        {
            st.SetAttributeValue("StartV", this.startV);
            if (this.sizeV > 1)
            {
                st.SetAttributeValue("SizeV", this.sizeV);
            }
        }
        if (this.validM)
        {
            st.SetAttributeValue("StartM", this.startM);
            if (this.sizeM > 1)
            {
                st.SetAttributeValue("SizeM", this.sizeM);
            }
        }
    }

    /// <summary>
    /// Loads the information to persist from the given storage node.
    /// </summary>
    /// <param name="st">The storage node.</param>
    public void LoadFromXml(IXStorage st)
    {
        // A frozen instance returns silently without change. Otherwise Clear resets everything,
        // and each attribute present is written through its property setter, which marks the
        // dimension valid. A dimension with only a Size attribute therefore becomes valid at start
        // 0.
        if (this.isReadOnly)
        {
            return;
        }

        Clear();
        if (st.HasAttribute("StartX"))
        {
            // Only present attributes are read; missing ones leave the cleared defaults.
            StartX = st.GetAttributeValue("StartX", this.startX);
        }
        if (st.HasAttribute("SizeX"))
        {
            SizeX = st.GetAttributeValue("SizeX", this.sizeX);
        }
        if (st.HasAttribute("StartY"))
        {
            StartY = st.GetAttributeValue("StartY", this.startY);
        }
        if (st.HasAttribute("SizeY"))
        {
            SizeY = st.GetAttributeValue("SizeY", this.sizeY);
        }
        if (st.HasAttribute("StartZ"))
        {
            StartZ = st.GetAttributeValue("StartZ", this.startZ);
        }
        if (st.HasAttribute("SizeZ"))
        {
            SizeZ = st.GetAttributeValue("SizeZ", this.sizeZ);
        }

        if (st.HasAttribute("StartC"))
        {
            StartC = st.GetAttributeValue("StartC", this.startC);
        }
        if (st.HasAttribute("SizeC"))
        {
            SizeC = st.GetAttributeValue("SizeC", this.sizeC);
        }
        if (st.HasAttribute("StartT"))
        {
            StartT = st.GetAttributeValue("StartT", this.startT);
        }
        if (st.HasAttribute("SizeT"))
        {
            SizeT = st.GetAttributeValue("SizeT", this.sizeT);
        }
        if (st.HasAttribute("StartS"))
        {
            StartS = st.GetAttributeValue("StartS", this.startS);
        }
        if (st.HasAttribute("SizeS"))
        {
            SizeS = st.GetAttributeValue("SizeS", this.sizeS);
        }
        if (st.HasAttribute("StartR"))
        {
            StartR = st.GetAttributeValue("StartR", this.startR);
        }
        if (st.HasAttribute("SizeR"))
        {
            SizeR = st.GetAttributeValue("SizeR", this.sizeR);
        }
        if (st.HasAttribute("StartI"))
        {
            StartI = st.GetAttributeValue("StartI", this.startI);
        }
        if (st.HasAttribute("SizeI"))
        {
            SizeI = st.GetAttributeValue("SizeI", this.sizeI);
        }
        if (st.HasAttribute("StartH"))
        {
            StartH = st.GetAttributeValue("StartH", this.startH);
        }
        if (st.HasAttribute("SizeH"))
        {
            SizeH = st.GetAttributeValue("SizeH", this.sizeH);
        }
        if (st.HasAttribute("StartB"))
        {
            StartB = st.GetAttributeValue("StartB", this.startB);
        }
        if (st.HasAttribute("SizeB"))
        {
            SizeB = st.GetAttributeValue("SizeB", this.sizeB);
        }
        if (st.HasAttribute("StartV"))
        {
            StartV = st.GetAttributeValue("StartV", this.startV);
        }
        if (st.HasAttribute("SizeV"))
        {
            SizeV = st.GetAttributeValue("SizeV", this.sizeV);
        }
        if (st.HasAttribute("StartM"))
        {
            StartM = st.GetAttributeValue("StartM", this.startM);
        }
        if (st.HasAttribute("SizeM"))
        {
            SizeM = st.GetAttributeValue("SizeM", this.sizeM);
        }
    }
    #endregion

    /// <summary>
    /// Checks, whether dimension has just one position.
    /// If so, dimension will get deactivated.
    /// </summary>
    /// <remarks>
    /// Usually, length of 1 means that a real dimension of this type is missing. (E.g. timelapse with 1 timepoint)
    /// In this case, bounds are converted to only valid dims.
    /// </remarks>
    public void UpdateValidities()
    {
        // Lifts the read-only flag so SetValid cannot throw, then restores it, so this also works
        // on frozen instances. Only dimensions other than X, Y and M are considered, and each
        // valid one at start 0 with size 1 is marked invalid. Example: Z at 0 size 1 becomes
        // invalid, while T at 3 size 1 stays valid.
        bool restore = this.isReadOnly;
        this.isReadOnly = false;
        var dims = GetContainedDimensions(false);
        foreach (var dim in dims)
        {
            if (GetStart(dim) == 0 && GetSize(dim) == 1)
            {
                SetValid(dim, false);
            }
        }
        this.isReadOnly = restore;
    }

    private static void AppendSuffix(StringBuilder sb, char id, int start, int size)
    {
        // A size above 1 is written after a dash. A size of 1, 0 or less is left out, so Parse
        // reads such a dimension back with size 1.
        if (size > 1)
        {
            sb.AppendFormat("{0}{1}-{2}", id, start, size);
        }
        else
        {
            sb.AppendFormat("{0}{1}", id, start);
        }
    }

    private static void AppendSuffix(StringBuilder sb, int maxNoOfDigits, char id, int start, int size)
    {
        // A digit count of 0 or less falls back to unpadded numbers. That includes the -1
        // GetStorageSuffix passes when no delegate is given.
        if (maxNoOfDigits <= 0)
        {
            AppendSuffix(sb, id, start, size);
            return;
        }

        // The standard "D" format pads with leading zeros to at least that many digits and never
        // truncates, so 1234 with 3 digits stays "1234". A negative value keeps its minus sign in
        // front, so -5 becomes "-005".
        string format = "D" + maxNoOfDigits.ToString();
        if (size > 1)
        {
            sb.AppendFormat("{0}{1}-{2}", id, start.ToString(format), size.ToString(format));
        }
        else
        {
            sb.AppendFormat("{0}{1}", id, start.ToString(format));
        }
    }

    private static void ThrowInvalidAccessException()
    {
        // Always throws InvalidOperationException with a fixed message. Every frozen check in this
        // class that throws goes through this method.
        throw new InvalidOperationException("Tried to modify frozen object");
    }
}
