/*
 * Holds the S dimension's scene metadata and hooks it into the shared MetadataStore load, save,
 * clone and clear steps. The scene collection is created only on first access, so an untouched
 * instance keeps the field null. Saving and cloning check that field directly rather than forcing
 * a collection into existence.
 */
namespace Zenlelio.Micro.Metadata
{
    using Zenlelio.Micro;

    public class DimensionsSMetadata : MetadataStore
    {
        private DimensionSceneMetadataCollection? scenes;

        /// <summary>
        /// False both when no collection was ever created and when one exists but is empty.
        /// </summary>
        public bool HasScenes => scenes?.Count > 0;

        public DimensionSceneMetadataCollection Scenes
        {
            get
            {
                if (scenes == null)
                {
                    scenes = new DimensionSceneMetadataCollection();
                }

                return scenes;
            }
        }

        public DimensionsSMetadata Clone()
        {
            DimensionsSMetadata target = new DimensionsSMetadata();
            AddClonedItems(target);

            return target;
        }

        /// <summary>
        /// The base class gets the first chance at each element, and returning false for unknown
        /// names hands them back to the caller.
        /// </summary>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool isElementLoaded = true;

            string elementName = st1.Name;

            switch (elementName)
            {
                case "Scenes":
                    st1.LoadElementData(Scenes);
                    break;
                default:
                    isElementLoaded = false;
                    break;
            }

            return isElementLoaded;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is DimensionsSMetadata target)
            {
                if (scenes != null)
                {
                    // The target gets its own copy of the collection, and a null field stays null
                    // on the target.
                    target.scenes = scenes.Clone();
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // An absent or empty collection removes the element instead of writing an empty one.
            st.SaveElementDataOrRemoveElement("Scenes", scenes, HasScenes);
        }

        protected override void ClearCore()
        {
            base.ClearCore();

            // Dropping the reference lets the Scenes getter build a fresh empty collection on the
            // next access.
            scenes = null;
        }

        protected override string[] GetSchemaPath() => ["Dimensions", "S"];
    }
}
