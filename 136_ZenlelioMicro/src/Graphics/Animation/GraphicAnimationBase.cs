using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Graphics.Animation;

/// <summary>
/// The animation of a graphic element over an image dimension (time, z ...).
/// </summary>
public abstract class GraphicAnimationBase : IXPersistable, ICloneable
{
    public object Clone()
    {
        return CloneCore();
    }

    protected abstract GraphicAnimationBase CloneCore();

    public abstract void LoadFromXml(IXStorage st);

    public abstract void SaveToXml(IXStorage st);
}

/// <summary>
/// An animation given by key frames: per image dimension, the key frame data by frame index.
/// Between the keys the values are interpolated as <see cref="Interpolation"/> says.
/// </summary>
public abstract class GraphicAnimationKeyFrameBase : GraphicAnimationBase
{
    private readonly Dictionary<ImageDimension, KeyFrameDictionary> keyFrameStorage = new Dictionary<ImageDimension, KeyFrameDictionary>();

    public KeyFrameInterpolationMode Interpolation { get; set; } = KeyFrameInterpolationMode.Linear;

    /// <summary>The easing of the progress between two key frames (linear by default).</summary>
    public System.Windows.Media.Animation.KeySpline KeySpline { get; set; } = new System.Windows.Media.Animation.KeySpline();

    /// <summary>The key frames per dimension.</summary>
    protected Dictionary<ImageDimension, KeyFrameDictionary> KeyFrameStorage
    {
        get
        {
            return keyFrameStorage;
        }
    }

    /// <summary>True when the dimension has key frames.</summary>
    public bool HasData(ImageDimension imageDimension)
    {
        return keyFrameStorage.TryGetValue(imageDimension, out KeyFrameDictionary dictionary) && dictionary.Count > 0;
    }

    public bool ContainsKey(ImageDimension imageDimension, int frameIndex)
    {
        return keyFrameStorage.TryGetValue(imageDimension, out KeyFrameDictionary dictionary) && dictionary.ContainsKey(frameIndex);
    }

    /// <summary>The highest key frame index of the dimension, or -1 when it has none.</summary>
    public int GetMaxKey(ImageDimension imageDimension)
    {
        return HasData(imageDimension) ? keyFrameStorage[imageDimension].Keys.Last() : -1;
    }

    /// <summary>The key frame data at the frame: the key itself, else values interpolated between the keys around it.</summary>
    public abstract KeyFrameDataBase CreateKeyAt(ImageDimension imageDimension, int frameIndex);

    /// <summary>The data of frame 0 that every key frame list starts with.</summary>
    protected abstract KeyFrameDataBase CreateStartFrameData();

    /// <summary>Copies the interpolation and the key frames (as copies) into the target.</summary>
    protected void CloneValues(GraphicAnimationKeyFrameBase target)
    {
        target.Interpolation = Interpolation;
        target.KeySpline = (System.Windows.Media.Animation.KeySpline)KeySpline.Clone();
        target.keyFrameStorage.Clear();
        foreach (KeyValuePair<ImageDimension, KeyFrameDictionary> pair in keyFrameStorage)
        {
            XStorage st = new XStorage("KeyFrames");
            pair.Value.SaveToXml(st);
            KeyFrameDictionary copy = new KeyFrameDictionary(pair.Key);
            copy.LoadFromXml(st);
            target.keyFrameStorage[pair.Key] = copy;
        }
    }

    public override void LoadFromXml(IXStorage st)
    {
        Interpolation = st.GetConvertedElementValue("Interpolation", KeyFrameInterpolationMode.Linear);
        keyFrameStorage.Clear();
        foreach (IXStorage item in st.GetElements("KeyFrames"))
        {
            KeyFrameDictionary dictionary = new KeyFrameDictionary(ImageDimension.T);
            dictionary.LoadFromXml(item);
            keyFrameStorage[dictionary.AnimationDimension] = dictionary;
        }
    }

    public override void SaveToXml(IXStorage st)
    {
        st.RemoveNodes();
        st.SetConvertedElementValue("Interpolation", Interpolation);
        foreach (KeyFrameDictionary dictionary in keyFrameStorage.Values)
        {
            st.SaveAddElementData("KeyFrames", dictionary);
        }
    }
}
