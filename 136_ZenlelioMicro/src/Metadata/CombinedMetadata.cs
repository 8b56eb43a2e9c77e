using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro
{
    /// <summary>An extra value kept with the metadata of a graphic element.</summary>
    public class CombinedMetadata : ICloneable
    {
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>The extra values of a graphic element's metadata.</summary>
    public class CombinedMetadataCollection : ObservableCollection<CombinedMetadata>
    {
    }
}
