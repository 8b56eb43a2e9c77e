#pragma warning disable SA1512 // Single-line comments should not be followed by blank line
using System;

#pragma warning disable SA1512 // SA1512SingleLineCommentsMustNotBeFollowedByBlankLine

namespace Zenlelio.Micro.Imaging.Sharing
{
  /// <summary>
  /// Structural desciption of subset bounds used to fully describe them for transmission between processes.
  /// </summary>
  [Serializable]
  public struct SubsetBoundsStruct
  {
    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.X"/> dimension.
    /// </summary>
    private bool validX;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.Y"/> dimension.
    /// </summary>
    private bool validY;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.Z"/> dimension.
    /// </summary>
    private bool validZ;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.C"/> dimension.
    /// </summary>
    private bool validC;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.T"/> dimension.
    /// </summary>
    private bool validT;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.S"/> dimension.
    /// </summary>
    private bool validS;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.R"/> dimension.
    /// </summary>
    private bool validR;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.H"/> dimension.
    /// </summary>
    private bool validH;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.B"/> dimension.
    /// </summary>
    private bool validB;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.M"/> dimension.
    /// </summary>
    private bool validM;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.V"/> dimension.
    /// </summary>
    private bool validV;

    /// <summary>
    /// Indicator of validity a <see cref="ImageDimension.I"/> dimension.
    /// </summary>
    private bool validI;

    /// <summary>
    /// The start of the <see cref="ImageDimension.X"/> dimension.
    /// </summary>
    private int startX;

    /// <summary>
    /// The size of the <see cref="ImageDimension.X"/> dimension.
    /// </summary>
    private int sizeX;

    /// <summary>
    /// The start of the <see cref="ImageDimension.Y"/> dimension.
    /// </summary>
    private int startY;

    /// <summary>
    /// The size of the <see cref="ImageDimension.Y"/> dimension.
    /// </summary>
    private int sizeY;

    /// <summary>
    /// The start of the <see cref="ImageDimension.C"/> dimension.
    /// </summary>
    private int startC;

    /// <summary>
    /// The size of the <see cref="ImageDimension.C"/> dimension.
    /// </summary>
    private int sizeC;

    /// <summary>
    /// The start of the <see cref="ImageDimension.Z"/> dimension.
    /// </summary>
    private int startZ;

    /// <summary>
    /// The size of the <see cref="ImageDimension.Z"/> dimension.
    /// </summary>
    private int sizeZ;

    /// <summary>
    /// The start of the <see cref="ImageDimension.T"/> dimension.
    /// </summary>
    private int startT;

    /// <summary>
    /// The size of the <see cref="ImageDimension.T"/> dimension.
    /// </summary>
    private int sizeT;

    /// <summary>
    /// The start of the <see cref="ImageDimension.S"/> dimension.
    /// </summary>
    private int startS;

    /// <summary>
    /// The size of the <see cref="ImageDimension.S"/> dimension.
    /// </summary>
    private int sizeS;

    /// <summary>
    /// The start of the <see cref="ImageDimension.R"/> dimension.
    /// </summary>
    private int startR;

    /// <summary>
    /// The size of the <see cref="ImageDimension.R"/> dimension.
    /// </summary>
    private int sizeR;

    /// <summary>
    /// The start of the <see cref="ImageDimension.I"/> dimension.
    /// </summary>
    private int startI;

    /// <summary>
    /// The size of the <see cref="ImageDimension.I"/> dimension.
    /// </summary>
    private int sizeI;

    /// <summary>
    /// The start of the <see cref="ImageDimension.H"/> dimension.
    /// </summary>
    private int startH;

    /// <summary>
    /// The size of the <see cref="ImageDimension.H"/> dimension.
    /// </summary>
    private int sizeH;

    /// <summary>
    /// The start of the <see cref="ImageDimension.B"/> dimension.
    /// </summary>
    private int startB;

    /// <summary>
    /// The size of the <see cref="ImageDimension.B"/> dimension.
    /// </summary>
    private int sizeB;

    /// <summary>
    /// The start of the <see cref="ImageDimension.M"/> dimension.
    /// </summary>
    private int startM;

    /// <summary>
    /// The size of the <see cref="ImageDimension.M"/> dimension.
    /// </summary>
    private int sizeM;

    /// <summary>
    /// The start of the <see cref="ImageDimension.V"/> dimension.
    /// </summary>
    private int startV;

    /// <summary>
    /// The size of the <see cref="ImageDimension.V"/> dimension.
    /// </summary>
    private int sizeV;

    /// <summary>
    /// Creates the subset bounds described by this structure.
    /// </summary>
    /// <returns>The subset bounds object.</returns>
    public SubsetBounds ToSubsetBounds()
    {
      var result = new SubsetBounds();

      // X and Y are copied only when they are valid, but their valid flags are never cleared here,
      // so they keep whatever a new SubsetBounds starts with.
      if (this.validX)
      {
        result.StartX = this.startX;
        result.SizeX = this.sizeX;
      }

      if (this.validY)
      {
        result.StartY = this.startY;
        result.SizeY = this.sizeY;
      }

      if (this.validC)
      {
        result.StartC = this.startC;
        result.SizeC = this.sizeC;
      }
      else
      {
        // An invalid dimension is marked invalid explicitly, so its start and size values are
        // never used.
        result.ValidC = false;
      }

      if (this.validZ)
      {
        result.StartZ = this.startZ;
        result.SizeZ = this.sizeZ;
      }
      else
      {
        result.ValidZ = false;
      }

      if (this.validT)
      {
        result.StartT = this.startT;
        result.SizeT = this.sizeT;
      }
      else
      {
        result.ValidT = false;
      }

      if (this.validS)
      {
        result.StartS = this.startS;
        result.SizeS = this.sizeS;
      }
      else
      {
        result.ValidS = false;
      }

      if (this.validR)
      {
        result.StartR = this.startR;
        result.SizeR = this.sizeR;
      }
      else
      {
        result.ValidR = false;
      }

      if (this.validH)
      {
        result.StartH = this.startH;
        result.SizeH = this.sizeH;
      }
      else
      {
        result.ValidH = false;
      }

      if (this.validB)
      {
        result.StartB = this.startB;
        result.SizeB = this.sizeB;
      }
      else
      {
        result.ValidB = false;
      }

      if (this.validM)
      {
        result.StartM = this.startM;
        result.SizeM = this.sizeM;
      }
      else
      {
        result.ValidM = false;
      }

      if (this.validV)
      {
        result.StartV = this.startV;
        result.SizeV = this.sizeV;
      }
      else
      {
        result.ValidV = false;
      }

      if (this.validI)
      {
        result.StartI = this.startI;
        result.SizeI = this.sizeI;
      }
      else
      {
        result.ValidI = false;
      }

      return result;
    }

    /// <summary>
    /// Initializes the bounds in a mapping (not thread safe) way.
    /// </summary>
    /// <param name="bounds">the bounds information to initialize this structural description.</param>
    public void Initialize(SubsetBounds bounds)
    {
      // X and Y values are copied whether or not they are valid; the other dimensions are copied
      // only when valid, and otherwise keep whatever the struct held before.
      this.startX = bounds.StartX;
      this.sizeX = bounds.SizeX;
      this.startY = bounds.StartY;
      this.sizeY = bounds.SizeY;
      this.validX = bounds.ValidX;
      this.validY = bounds.ValidY;
      this.validC = bounds.ValidC;
      this.validZ = bounds.ValidZ;
      this.validT = bounds.ValidT;
      this.validS = bounds.ValidS;
      this.validR = bounds.ValidR;
      this.validH = bounds.ValidH;
      this.validB = bounds.ValidB;
      this.validM = bounds.ValidM;
      this.validV = bounds.ValidV;
      this.validI = bounds.ValidI;

      if (this.validC)
      {
        this.startC = bounds.StartC;
        this.sizeC = bounds.SizeC;
      }

      if (this.validZ)
      {
        this.startZ = bounds.StartZ;
        this.sizeZ = bounds.SizeZ;
      }

      if (this.validT)
      {
        this.startT = bounds.StartT;
        this.sizeT = bounds.SizeT;
      }

      if (this.validS)
      {
        this.startS = bounds.StartS;
        this.sizeS = bounds.SizeS;
      }

      if (this.validR)
      {
        this.startR = bounds.StartR;
        this.sizeR = bounds.SizeR;
      }

      // From H onwards the check reads bounds.ValidH and the like instead of the copied fields;
      // both hold the same value at this point.
      if (bounds.ValidH)
      {
        this.startH = bounds.StartH;
        this.sizeH = bounds.SizeH;
      }

      if (bounds.ValidB)
      {
        this.startB = bounds.StartB;
        this.sizeB = bounds.SizeB;
      }

      if (bounds.ValidM)
      {
        this.startM = bounds.StartM;
        this.sizeM = bounds.SizeM;
      }

      if (bounds.ValidV)
      {
        this.startV = bounds.StartV;
        this.sizeV = bounds.SizeV;
      }

      if (bounds.ValidI)
      {
        this.startI = bounds.StartI;
        this.sizeI = bounds.SizeI;
      }
    }
  }
}
