/*
 * Base for one key frame, holding its zero-based frame index and an editable flag. Persistence
 * writes these fields plus the concrete type's short name, then hands off to the derived class
 * through SaveToXmlCore and LoadFromXmlCore. KeyFrameDictionary reads the type name back to
 * recreate the right subclass.
 */
using Zenlelio.Micro.Instrumentation;



namespace Zenlelio.Micro.Graphics.Animation;



public abstract class KeyFrameDataBase : BindableObject, IXPersistable
{
    #region //  Instance Fields						
    private int keyFrameIndex;
    private bool isEditable = true;
    #endregion // Instance Fields

    protected KeyFrameDataBase(int keyIndex,bool isEditable)
    {
        keyFrameIndex = keyIndex;
        this.isEditable = isEditable;
    }


    #region //  Instance Properties						


    public int KeyFrameIndex
    {
        get { return keyFrameIndex; }
    }
    /// <summary>
    /// This is the one-based form for display; index 0 gives 1.
    /// </summary>
    public int KeyFrameNumber
    {
        get { return keyFrameIndex + 1; }
    }

    public bool IsEditable
    {
        get { return isEditable; }
    }
    public string Name
    {
        get { return "WTF???"; }
    }

    #endregion // Instance Properties


    #region //  Instance Methods						

    public void SaveToXml(IXStorage st)
    {
        st.SetElementValue("KeyFrameIndex", keyFrameIndex);
        // Only the short class name is stored. KeyFrameDictionary.LoadFromXml expands it within
        // this namespace.
        st.SetElementValue("DataType", GetType().Name);
        st.SetElementValue("IsEditable", isEditable);
        // save Derived class data
        SaveToXmlCore(st);    
    }

    protected abstract void SaveToXmlCore(IXStorage st);

    /// <summary>
    /// DataType is not read here. A missing index defaults to 0 and a missing flag to editable.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
        keyFrameIndex = st.GetElementValue("KeyFrameIndex", 0);
        isEditable = st.GetElementValue("IsEditable", true);
        // load derived class data
        LoadFromXmlCore(st);    
    }
    
    protected abstract void LoadFromXmlCore(IXStorage st);
	#endregion // Instance Methods
}
