/*
 * Holds EM stage metadata. The position values, a tilt-correction flag and its angle are stored as
 * inherited key/value entries, and an optional stage reference is kept in a private field. The
 * reference is created on first read and counts as present only when it has a non-empty Id. Save
 * and load call the base class first and then write or read the reference element. Cloning copies
 * the reference only when HasStageRef holds.
 */
namespace Zenlelio.Micro.Metadata
{
    public class EmChannelStageMetadata : MetadataStore
    {
        #region Private fields

        /// <summary>
        /// Stays null until StageRef is read, assigned or loaded.
        /// </summary>
        private ObjectReference stageRef = null;

        #endregion


        #region Public properties

        public ObjectReference StageRef
        {
            get
            {
                if (stageRef == null)
                    stageRef = new ObjectReference();
                return stageRef;
            }
            set
            {
                stageRef = value;
            }
        }

        public bool HasStageRef
        {
            get
            {
                // Requires both an object and a non-empty Id, so a reference created only by
                // reading StageRef reports false.
                return (stageRef != null) && !string.IsNullOrEmpty(stageRef.Id);
            }
        }

        public double PositionX
        {
            get
            {
                // Positions default to NaN, which keeps an unset coordinate apart from a real
                // zero.
                return GetValue(Keys.PositionX, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionX, value);
            }
        }

        public double PositionY
        {
            get
            {
                return GetValue(Keys.PositionY, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionY, value);
            }
        }

        public double PositionZ
        {
            get
            {
                return GetValue(Keys.PositionZ, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionZ, value);
            }
        }

        public double PositionR
        {
            get
            {
                return GetValue(Keys.PositionR, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionR, value);
            }
        }

        public double PositionT
        {
            get
            {
                return GetValue(Keys.PositionT, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionT, value);
            }
        }

        public double PositionM
        {
            get
            {
                return GetValue(Keys.PositionM, double.NaN);
            }
            set
            {
                SetValue(Keys.PositionM, value);
            }
        }

        public bool TiltCorrectionOn
        {
            get
            {
                return GetValue(Keys.TiltCorrectionOn, false);
            }
            set
            {
                SetValue(Keys.TiltCorrectionOn, value);
            }
        }

        public double StageTiltCorrectionAngle
        {
            get
            {
                // The angle defaults to NaN on its own, because this class does not tie it to
                // TiltCorrectionOn.
                return GetValue(Keys.StageTiltCorrectionAngle, double.NaN);
            }
            set
            {
                SetValue(Keys.StageTiltCorrectionAngle, value);
            }
        }
        #endregion


        #region Public methods 

        /// <summary>
        /// Clone this entity and all sub-entities.
        /// </summary>
        /// <returns>The copied clone</returns>
        public EmChannelStageMetadata Clone()
        {
            // The copy receives the base entries and, if HasStageRef holds, a clone of the
            // reference.
            EmChannelStageMetadata metadata = new EmChannelStageMetadata();
            AddClonedItems(metadata);
            return metadata;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "EmChannelStage" };
        }

        /// <summary>
        /// Add all clones of sub items to the specified store
        /// (this inoke will be overriden by derived classes, the base function will be called first).
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            EmChannelStageMetadata t = store as EmChannelStageMetadata;
            if (t != null)
            {
                // Unlike the scan store, this checks HasStageRef. A reference with an empty Id is
                // therefore not copied, and the clone's stageRef stays null until its getter
                // creates a fresh empty one.
                if (HasStageRef)
                    t.stageRef = stageRef.Clone();
            }
        }

        /// <summary>
        /// Stores all internal member data to the specified store (normally a XML node)
        /// </summary>
        /// <param name="st">Node to store data to</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // The field, which may be null, is passed without a Has flag, and a reference with an
            // empty Id is passed as it is.
            st.SaveElementDataOrRemoveElement(Keys.StageRef, stageRef);
        }

        /// <summary>
        /// Restores the member data from the specified XML node.
        /// </summary>
        /// <param name="st">The node to load from</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // When the element is missing, the reference is left as it is. When the element is
            // present, it is loaded into the reference that the property getter creates if needed.
            IXStorage store = st.GetElement(Keys.StageRef);
            if (store != null)
                store.LoadElementData(StageRef);
        }
        #endregion
    }
}
