/*
 * Describes a spectral pass band by integer cut-in and cut-out values with tolerances, plus a
 * Double transmittance. Missing integers read as int.MinValue and a missing transmittance as NaN.
 * On load, the element's whole content is copied into this object's Storage after the base load.
 * On save, that Storage is merged back, so the full element content is written out along with the
 * mapped values.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Metadata related to well defined transmit range. The actual numbers 
    /// do (typically) not represent wavelengths of light, but defines a band 
    /// or range of the spectrum.
    /// </summary>
    public class TransmittanceRangeMetadata : MetadataStore
    {
        #region Numerical values

        public int CutIn
        {
            get
            {
                // int.MinValue means "not set". For example, a band with no stored CutIn reads as
                // -2147483648, never 0. CutOut and both tolerances follow the same rule.
                return GetValue(Names.CutIn, int.MinValue);
            }

            set
            {
                SetValue(Names.CutIn, value);
            }
        }

        public int CutOut
        {
            get
            {
                return GetValue(Names.CutOut, int.MinValue);
            }

            set
            {
                SetValue(Names.CutOut, value);
            }
        }

        public int CutInTolerance
        {
            get
            {
                return GetValue(Names.CutInTolerance, int.MinValue);
            }

            set
            {
                SetValue(Names.CutInTolerance, value);
            }
        }

        public int CutOutTolerance
        {
            get
            {
                return GetValue(Names.CutOutTolerance, int.MinValue);
            }

            set
            {
                SetValue(Names.CutOutTolerance, value);
            }
        }

        public Double Transmittance
        {
            get
            {
                // A missing transmittance reads as NaN.
                return GetValue(Names.Transmittance, Double.NaN);
            }

            set
            {
                SetValue(Names.Transmittance, value);
            }
        }

        #endregion

        #region Details

        public new TransmittanceRangeMetadata Clone()
        {
            TransmittanceRangeMetadata clone = new TransmittanceRangeMetadata();
            // Copies the base store's items into a new instance of this derived type.
            AddClonedItems(clone);

            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The base load runs first, and the steps below then replace Storage wholesale.
            // Clearing Storage before the merge keeps content from an earlier load from lingering.
            base.LoadFromXmlCore(st);

            // Copy the content from the 'TransmittanceRange' element to self
            Storage.RemoveNodes();
            Storage.MergeXmlContent(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // The merge follows the base save, so the Storage content is added to what the base
            // class wrote.
            base.SaveToXmlCore(st);

            // Copy the content to the 'TransmittanceRange' element
            st.MergeXmlContent(Storage);
        }

        protected override string[] GetSchemaPath()
        {
            // Gives the single element name this metadata maps to in the schema.
            return new string[] { Names.TransmittanceRange };
        }

        #endregion
    }
}
