/*
 * Keeps an element's animation kind together with the matching animation object, and persists and
 * clones the pair. Assigning a different AnimationType replaces the animation with a fresh, empty
 * one. Unknown kinds fall back to None with no animation. Loading sets the kind first so that the
 * animation object exists before its data is read into it.
 */
using System;
using Zenlelio.Micro.Instrumentation;



namespace Zenlelio.Micro.Graphics.Animation;



public sealed class GraphicElementAnimationData : IXPersistable, ICloneable
{
    private AnimationType animationType;
    private GraphicAnimationBase animation;

    public AnimationType AnimationType
    {
        get { return this.animationType; }
        set
        {
            // Re-assigning the same kind keeps the existing animation and its keys.
            if (value == this.animationType)
                return;
            this.animationType = value;
            switch (this.animationType)
            {
                case AnimationType.None:
                    this.animation = null;
                    break;
                case AnimationType.KeyFrameBasicTransform:
                    this.animation = new GraphicAnimationKeyFrameTransform();
                    break;
                default:
                    this.animation = null;
                    this.animationType = AnimationType.None;
                    break;
            }
        }
    }

    public GraphicAnimationBase Animation
    {
        get { return this.animation; }
    }

    /// <summary>
    /// When there is no animation, a stale Animation element is removed so it cannot be reloaded
    /// later.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
        st.SetElementValue("AnimationType", this.animationType);
        if (this.animation != null)
            st.SaveElementData("Animation", this.animation);
        else
            st.RemoveElement("Animation");
    }

    public void LoadFromXml(IXStorage st)
    {
        // A missing element yields an empty string, which is not a defined name and so gives None.
        // The name match is case-sensitive.
        string animationTypeString = st.GetElementValue("AnimationType", string.Empty);
        if (Enum.IsDefined(typeof(AnimationType), animationTypeString))
            this.AnimationType = (AnimationType)Enum.Parse(typeof(AnimationType), animationTypeString);
        else
            this.AnimationType = AnimationType.None;

        // The data loads into the object created by the setter, or into the existing one if the
        // kind was unchanged.
        if (this.animation != null)
            st.LoadElementData("Animation", this.animation);
    }

    public object Clone()
    {
        GraphicElementAnimationData data = new();
        // Setting the kind creates a fresh animation, which is then replaced by a clone of this
        // one.
        data.AnimationType = animationType;
        if (animation != null)
            data.animation = (GraphicAnimationBase) animation.Clone();
        return data;
    }
}
