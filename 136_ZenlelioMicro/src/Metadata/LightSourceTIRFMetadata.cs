/*
 * Records the minimum and maximum angles of a TIRF light source, each read as NaN when missing.
 * Has properties report whether each angle is actually stored. The setters store whatever value
 * they are given.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Metadata for light sources used for TIRF imaging.
    /// </summary>
    public class LightSourceTIRFMetadata : MetadataStore
    {
        #region Values

        public Boolean HasMaxAngle
        {
            get
            {
                // Use this to test whether an angle is present, instead of comparing MaxAngle with
                // NaN.
                return HasValue(Names.MaxAngle);
            }
        }

        public Double MaxAngle
        {
            get
            {
                return GetValue(Names.MaxAngle, Double.NaN);
            }

            set
            {
                SetValue(Names.MaxAngle, value);
            }
        }

        public Boolean HasMinAngle
        {
            get
            {
                // Presence test for MinAngle, independent of its value.
                return HasValue(Names.MinAngle);
            }
        }

        public Double MinAngle
        {
            get
            {
                return GetValue(Names.MinAngle, Double.NaN);
            }

            set
            {
                SetValue(Names.MinAngle, value);
            }
        }
        #endregion

        #region Details

        public new LightSourceTIRFMetadata Clone()
        {
            LightSourceTIRFMetadata clone = new LightSourceTIRFMetadata();
            // Copies the base store's items into a new instance of this derived type.
            AddClonedItems(clone);

            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { Names.LightSourceTIRF };
        }

        #endregion
    }
}
