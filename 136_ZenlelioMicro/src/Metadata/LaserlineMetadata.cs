/*
 * Stores one laser line as a wavelength and an intensity in the MetadataStore value storage.
 * Values either come from the two-argument constructor or stay unset, in which case both read as
 * NaN. Clone relies on the base AddClonedItems, since this class declares no override of it.
 */
using Zenlelio.Micro;


namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// This class manages the laser line metadata.
    /// </summary>
    public class LaserlineMetadata : MetadataStore
    {
        public LaserlineMetadata(double wavelength, double intensity)
        {
            this.Wavelength = wavelength;
            this.Intensity = intensity;
        }

        public LaserlineMetadata()
        {
        }

        public double Intensity
        {
            get
            {
                return GetValue<double>(nameof(Intensity), double.NaN);
            }
            set
            {
                SetValue(nameof(Intensity), value);
            }
        }

       
        public double Wavelength
        {
            get
            {
                return GetValue<double>(nameof(Wavelength), double.NaN);
            }
            set
            {
                SetValue(nameof(Wavelength), value);
            }
        }

        public LaserlineMetadata Clone()
        {
            LaserlineMetadata store = new LaserlineMetadata();
            AddClonedItems(store);
            return store;
        }
    }
}
