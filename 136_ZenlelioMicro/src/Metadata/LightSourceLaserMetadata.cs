/*
 * Holds laser light source metadata as typed get/set wrappers over the base store, each with a
 * fallback for a missing value. Text falls back to an empty string, Double to NaN,
 * FrequencyMultiplication to int.MinValue, and the flags to false. Because false is also a real
 * value, the two Boolean flags have Has properties that report whether the element is actually
 * stored. Unlike the aim metadata, the setters here pass every value, sentinels included, on to
 * SetValue.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Metadata for light sources producing an amplified, coherent beam of light from a <see cref="Wavelength"/>.
    /// </summary>
    public class LightSourceLaserMetadata : MetadataStore
    {
        #region Strings

        public String Type
        {
            get
            {
                return GetValue(Names.Type, string.Empty);
            }

            set
            {
                SetValue(Names.Type, value);
            }
        }

        public String LaserMedium
        {
            get
            {
                return GetValue(Names.LaserMedium, string.Empty);
            }

            set
            {
                SetValue(Names.LaserMedium, value);
            }
        }

        #endregion

        #region Values

        public Double Wavelength
        {
            get
            {
                return GetValue(Names.Wavelength, Double.NaN);
            }

            set
            {
                // NaN is handed to SetValue like any other value; nothing here removes the
                // element.
                SetValue(Names.Wavelength, value);
            }
        }

        public Int32 FrequencyMultiplication
        {
            get
            {
                // int.MinValue means "not set", so compare against it rather than against zero.
                return GetValue(Names.FrequencyMultiplication, int.MinValue);
            }

            set
            {
                SetValue(Names.FrequencyMultiplication, value);
            }
        }

        public Boolean Tuneable
        {
            get
            {
                // A missing element reads as false, which looks the same as a stored false; use
                // HasTuneable to tell the two apart.
                return GetValue(Names.Tuneable, false);
            }

            set
            {
                SetValue(Names.Tuneable, value);
            }
        }

        public Boolean HasTuneable
        {
            get
            {
                // Checks whether a Tuneable element exists, whatever its value.
                return this.HasValue(Names.Tuneable);
            }
        }

        public String Pulse
        {
            get
            {
                return GetValue(Names.Pulse, string.Empty);
            }

            set
            {
                SetValue(Names.Pulse, value);
            }
        }

        public Boolean PockelCell
        {
            get
            {
                // As with Tuneable, a missing element and a stored false both read as false.
                return GetValue(Names.PockelCell, false);
            }

            set
            {
                SetValue(Names.PockelCell, value);
            }
        }

        public Boolean HasPockelCell
        {
            get
            {
                // Reports whether a PockelCell element is stored, so callers can tell a missing
                // value from a stored false.
                return HasValue(Names.PockelCell);
            }
        }

        public Double RepetitionRate
        {
            get
            {
                // A missing RepetitionRate reads as NaN.
                return GetValue(Names.RepetitionRate, Double.NaN);
            }

            set
            {
                SetValue(Names.RepetitionRate, value);
            }
        }

        #endregion

        #region Details

        public new LightSourceLaserMetadata Clone()
        {
            LightSourceLaserMetadata clone = new LightSourceLaserMetadata();
            // Copies the base store's items into a new LightSourceLaserMetadata, so the clone
            // keeps the derived type.
            AddClonedItems(clone);

            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { Names.LightSourceLaser };
        }

        #endregion
    }
}
