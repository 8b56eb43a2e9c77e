/*
 * Stores one key frame's offset, rotation and per-axis scale, which the transform animation
 * interpolates between. Setters raise change notifications only when the value actually changes.
 * The defaults of zero offset and rotation with unit scale are the values the interpolation turns
 * into identity transforms.
 */
using System.Windows;
using Zenlelio.Micro.Instrumentation;


namespace Zenlelio.Micro.Graphics.Animation;



public class KeyFrameDataTransform : KeyFrameDataBase
{
    #region //  Instance Fields						

    private Vector offset;
    private double rotation;
    /// <summary>
    /// A scale of 1 means no scaling, and GetScaleTransform then returns the identity.
    /// </summary>
    private double scaleX = 1.0;
    private double scaleY = 1.0;

    #endregion // Instance Fields
	

    #region //  Initialization						

    /// <summary>
    /// Keys created through this constructor are editable.
    /// </summary>
    public KeyFrameDataTransform(int keyIndex)
        :base(keyIndex,true)
	{
	}

    /// <summary>
    /// Creates the non-editable key at index 0. KeyFrameDictionary's reflection loading also
    /// depends on this non-public parameterless constructor.
    /// </summary>
    internal KeyFrameDataTransform()
        : base(0, false)
    {
    }

    #endregion //  Initialization
	

    
    #region //  Instance Properties						

    public Vector Offset
    {
        get { return this.offset; }
        set
        {
            // Exact equality skips notifications for unchanged values.
            if (value == this.offset) 
                return;
            this.offset = value;
            this.OnThisPropertyChanged(nameof(Offset));
        }
    }

    public double Rotation
    {
        get { return this.rotation; }
        set
        {
            if (value == this.rotation) 
                return;
            this.rotation = value;
            this.OnThisPropertyChanged(nameof(Rotation));
        }
    }

    public double ScaleX
    {
        get { return this.scaleX; }
        set
        {
            if (value == this.scaleX) 
                return;
            this.scaleX = value;
            this.OnThisPropertyChanged(nameof(ScaleX));
        }
    }

    public double ScaleY
    {
        get { return this.scaleY; }
        set
        {
            if (value == this.scaleY) 
                return;
            this.scaleY = value;
            this.OnThisPropertyChanged(nameof(ScaleY));
        }
    }

    #endregion // Instance Properties



    #region //  Instance Methods						

    protected override void SaveToXmlCore(IXStorage st)
    {
        st.SetElementValue("OffsetX", this.Offset.X);
        st.SetElementValue("OffsetY", this.Offset.Y);
        st.SetElementValue("Rotation", this.Rotation);
        st.SetElementValue("ScaleX", this.ScaleX);
        st.SetElementValue("ScaleY", this.ScaleY);
    }

    /// <summary>
    /// Fields are written directly, so loading raises no property-change notifications. The
    /// defaults match the field initialisers.
    /// </summary>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        double x = st.GetElementValue("OffsetX", 0.0);
        double y = st.GetElementValue("OffsetY", 0.0);
        this.offset = new Vector(x, y);
        this.rotation = st.GetElementValue("Rotation", 0.0);
        this.scaleX = st.GetElementValue("ScaleX", 1.0);
        this.scaleY = st.GetElementValue("ScaleY", 1.0);
    }

    #endregion // Instance Methods
}
