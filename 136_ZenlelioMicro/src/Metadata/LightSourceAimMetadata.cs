/*
 * Stores aim light source metadata as optional values in the base store. A missing value reads
 * back as a sentinel, and assigning that sentinel deletes the element. The six Double properties
 * use NaN as the sentinel, and Pattern uses AimPattern.Other. IntensityMatrix is kept as a nested
 * element written straight into Storage through LightSourceLedMatrix. SaveToXmlCore merges Storage
 * into the output, so that element is saved along with the rest.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    using Zenlelio.Micro.Processing;

    #endregion

    /// <summary>
    /// Metadata for light sources used in endoscopy.
    /// </summary>
    public class LightSourceAimMetadata : MetadataStore
    {
        /// <summary>
        /// Serves as the value Pattern reports when nothing is stored and also as the value whose
        /// assignment removes the element. As a result, Other itself is never written out.
        /// </summary>
        private const AimPattern DefaultPattern = AimPattern.Other;

        #region Values

        public Double Brightness
        {
            get
            {
                return GetValue(Names.Brightness, Double.NaN);
            }

            set
            {
                // Assigning NaN deletes the element instead of storing it, so a later read falls
                // back to the NaN default. NaN therefore round-trips as "not set".
                // NumericalAperture, InnerNA, PatternAngle, LEDSampleDistance and LEDPitch follow
                // the same rule.
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.Brightness);
                }
                else
                {
                    SetValue(Names.Brightness, value);
                }
            }
        }

        public Double NumericalAperture
        {
            get
            {
                return GetValue(Names.NumericalAperture, Double.NaN);
            }

            set
            {
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.NumericalAperture);
                }
                else
                {
                    SetValue(Names.NumericalAperture, value);
                }
            }
        }

        public Double InnerNA
        {
            get
            {
                return GetValue(Names.InnerNA, Double.NaN);
            }

            set
            {
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.InnerNA);
                }
                else
                {
                    SetValue(Names.InnerNA, value);
                }
            }
        }

        public Double PatternAngle
        {
            get
            {
                return GetValue(Names.PatternAngle, Double.NaN);
            }

            set
            {
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.PatternAngle);
                }
                else
                {
                    SetValue(Names.PatternAngle, value);
                }
            }
        }

        public Double LEDSampleDistance
        {
            get
            {
                return GetValue(Names.LEDSampleDistance, Double.NaN);
            }

            set
            {
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.LEDSampleDistance);
                }
                else
                {
                    SetValue(Names.LEDSampleDistance, value);
                }
            }
        }

        public Double LEDPitch
        {
            get
            {
                return GetValue(Names.LEDPitch, Double.NaN);
            }

            set
            {
                if (Double.IsNaN(value))
                {
                    Storage.RemoveElement(Names.LEDPitch);
                }
                else
                {
                    SetValue(Names.LEDPitch, value);
                }
            }
        }

        public AimPattern Pattern
        {
            get
            {
                // A missing element reads as Other, which matches the setter below.
                return Storage.GetConvertedElementValue(Names.Pattern, DefaultPattern);
            }

            set
            {
                // Writing the default removes the element rather than storing it. For example,
                // setting Other after another pattern was set clears the stored value, and the
                // getter then returns Other.
                if (value == DefaultPattern)
                {
                    Storage.RemoveElement(Names.Pattern);
                }
                else
                {
                    SetValue(Names.Pattern, value);
                }
            }
        }

        public IXPersistable IntensityMatrix
        {
            get
            {
                // Returns null when no IntensityMatrix element exists. Otherwise it reads the
                // element through a LightSourceLedMatrix wrapper and returns the matrix that
                // wrapper holds.
                return Storage.HasElement(Names.IntensityMatrix) ? GetObject<LightSourceLedMatrix>(Names.IntensityMatrix).IntensityMatrix : null;
            }
            set
            {
                if (value == null)
                {
                    Storage.RemoveElement(Names.IntensityMatrix);
                }
                else
                {
                    // Reuses the existing element or adds one, so repeated assignments keep a
                    // single IntensityMatrix element. The wrapper then writes the matrix into that
                    // element by reflection.
                    IXStorage storage = Storage.GetElement(Names.IntensityMatrix) ?? Storage.AddElement(Names.IntensityMatrix);
                    var intensityMatrix = new LightSourceLedMatrix(value);
                    intensityMatrix.SaveToXml(storage);
                }
            }
        }

        #endregion

        #region Details

        public new LightSourceAimMetadata Clone()
        {
            LightSourceAimMetadata clone = new LightSourceAimMetadata();
            // AddClonedItems copies the base store's items into the new instance. The new Clone
            // returns the derived type.
            AddClonedItems(clone);

            return clone;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Runs after the base save and copies the raw Storage content into the target. This
            // includes the IntensityMatrix element that was written directly into Storage.
            st.MergeXmlContent(Storage);
        }

        protected override string[] GetSchemaPath()
        {
            // Gives the single element name under which this metadata sits in the schema.
            return new string[] { Names.LightSourceAim };
        }

        #endregion
    }
}
