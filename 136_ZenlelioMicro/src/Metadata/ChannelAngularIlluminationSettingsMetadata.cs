/*
 * Extends the light-source settings store with angular illumination values kept as entries in the
 * inherited storage. Each numeric setter treats NaN as unset: it removes the element instead of
 * storing NaN, and the getters pass NaN as the default. A missing element and NaN therefore mean
 * the same thing. The pattern property follows the same rule, with AimPattern.Other as its unset
 * value. Clone, clear, save and load only defer to the base class, because all of this class's
 * state lives in the inherited storage.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ChannelAngularIlluminationSettingsMetadata : LightSourceSettingsMetadata
    {
        #region Private Variables
        /// <summary>
        /// The value Pattern reports when no element is stored. Assigning it makes the setter
        /// remove the element.
        /// </summary>
        private const Processing.AimPattern DefaultPattern = Processing.AimPattern.Other;
        #endregion
        #region Public Properties
        public double Brightness
        {
            get
            {
                return GetValue(Metadata.Keys.Brightness, double.NaN);
            }
            set
            {
                // NaN removes the element, so an unset brightness leaves nothing in the saved
                // data.
                if (double.IsNaN(value))
                    Storage.RemoveElement(Metadata.Keys.Brightness);
                else
                    SetValue(Metadata.Keys.Brightness, value);
            }
        }

        public double NumericalAperture
        {
            get
            {
                return GetValue(Metadata.Keys.NumericalAperture, double.NaN);
            }
            set
            {
                if (double.IsNaN(value))
                    Storage.RemoveElement(Metadata.Keys.NumericalAperture);
                else
                    SetValue(Metadata.Keys.NumericalAperture, value);
            }
        }

        public double InnerNA
        {
            get
            {
                return GetValue(Metadata.Keys.InnerNA, double.NaN);
            }
            set
            {
                if (double.IsNaN(value))
                    Storage.RemoveElement(Metadata.Keys.InnerNA);
                else
                    SetValue(Metadata.Keys.InnerNA, value);
            }
        }

        public double PatternAngle
        {
            get
            {
                return GetValue(Metadata.Keys.PatternAngle, double.NaN);
            }
            set
            {
                if (double.IsNaN(value))
                    Storage.RemoveElement(Metadata.Keys.PatternAngle);
                else
                    SetValue(Metadata.Keys.PatternAngle, value);
            }
        }

        public Processing.AimPattern Pattern
        {
            get
            {
                // The stored element is converted to the enum, with DefaultPattern as the
                // fallback.
                return Storage.GetConvertedElementValue(Metadata.Keys.Pattern, DefaultPattern);
            }
            set
            {
                // Assigning Other removes the element. For example, setting Other after a
                // different pattern was stored clears the entry, and the getter then reports Other
                // again.
                if (value == DefaultPattern)
                    Storage.RemoveElement(Metadata.Keys.Pattern);
                else
                    SetValue(Metadata.Keys.Pattern, value);
            }
        }
        #endregion
        #region Public Methods
        public ChannelAngularIlluminationSettingsMetadata Clone()
        {
            // The copy gets its values through the AddClonedItems chain, because this class has no
            // fields of its own to copy.
            var metadata = new ChannelAngularIlluminationSettingsMetadata();
            AddClonedItems(metadata);
            return metadata;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Removes all sub-entites from this instance (FeatureComponents->RemoveAll)
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
        }
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
        }
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Load a single sub node in this entity.
        /// </summary>
        /// <param name="st1">The storage node to load data from (this may have child nodes and sub nodes).</param>
        /// <returns>True, if the node has been accepted, else false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // This class adds no nodes of its own, so anything the base class rejects is reported
            // as not accepted.
            if (base.LoadSingleElement(st1))
                return true;

            return false;
        }
        #endregion
    }
}
