/*
 * Maps frame indices to key-frame data for one image dimension. The sorted order is what the
 * interpolation's previous/next key scan relies on. Saving writes the dimension and each entry in
 * ascending index order. Loading clears the map and recreates every entry from its stored type
 * name by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Instrumentation;


namespace Zenlelio.Micro.Graphics.Animation;



public class KeyFrameDictionary : SortedDictionary<int, KeyFrameDataBase>, IXPersistable
{
	#region //  Initialization						

	public KeyFrameDictionary(ImageDimension animationDimension)
	{
		this.animationDimension = animationDimension;
	}



    [Obsolete("Don't use, but required for XML serialisation")]
    public KeyFrameDictionary()
    {
        animationDimension = ImageDimension.None;
    }
    #endregion //  Initialization



    #region //  Instance Properties						
    private ImageDimension animationDimension;

    public ImageDimension AnimationDimension
	{
		get { return animationDimension; }
	}
	#endregion //  Instance Properties




    #region //  Instance Methods						

    /// <summary>
    /// A missing or unknown dimension name loads as T, unlike the parameterless constructor, which
    /// uses None.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
        string animationDimensionString = st.GetElementValue("AnimationDimension", string.Empty);
        if (Enum.IsDefined(typeof(ImageDimension), animationDimensionString))
        {
            animationDimension = (ImageDimension)Enum.Parse(typeof(ImageDimension), animationDimensionString);
        }
        else
        {
            animationDimension = ImageDimension.T;
        }
        Clear();

        foreach (IXStorage item in st.GetElements("KeyFrameData"))
        {
            string typeName = item.GetElementValue("DataType", string.Empty);
            if (string.IsNullOrEmpty(typeName))
                continue;
            Type type = typeof(KeyFrameDataBase);
            // The stored short name replaces the base class name in its full name. Example:
            // "KeyFrameDataTransform" becomes this namespace plus that name. Because the type name
            // has no assembly, Type.GetType searches only the calling assembly and the core
            // library.
            typeName = type.FullName.Replace(type.Name, typeName);
            Type dataType = Type.GetType(typeName);
            // Entries whose type cannot be resolved are skipped silently.
            if (dataType == null)
                continue;
            const BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public |
                                              BindingFlags.Instance;
            // Uses the parameterless constructor, public or not, so every key-frame type needs
            // one.
            KeyFrameDataBase data = (KeyFrameDataBase)Activator.CreateInstance(dataType, bindingFlags, null, null, null);
            data.LoadFromXml(item);
            // Entries are keyed by their loaded index. A duplicate index makes Add throw an
            // ArgumentException.
            Add(data.KeyFrameIndex, data);
        }
    }

    public void SaveToXml(IXStorage st)
    {
        st.RemoveNodes();
        st.SetElementValue("AnimationDimension", animationDimension);
        foreach (KeyFrameDataBase data in Values)
        {
            st.SaveAddElementData("KeyFrameData", data);
        }
    }
    #endregion // Instance Methods
}
