/*
 * Holds value-range, format, name and raw-decoder settings for a sub block's data and persists
 * them as XML child elements. Unset doubles are NaN and an unset bit depth is 0, and SaveToXml
 * writes only set values. LoadFromXml assigns only elements it finds, so fields missing from the
 * XML keep their current values.
 */
#region Using Directives



#endregion



namespace Zenlelio.Micro.Imaging
{
	public class ImageSubBlockDataSchema : IXPersistable
	{
		//---[ Properties ]------------------------
		public int ValidBitsPerPixel
		{
			get { return this.validBitsPerPixel; }
			set { this.validBitsPerPixel = value; }
		}


		public double LowValue
		{
			get { return this.lowValue; }
			set { this.lowValue = value; }
		}


		public double HighValue
		{
			get { return this.highValue; }
			set { this.highValue = value; }
		}


		public double MinValue
		{
			get { return this.minValue; }
			set { this.minValue = value; }
		}


		public double MaxValue
		{
			get { return this.maxValue; }
			set { this.maxValue = value; }
		}


		public string DataFormat
		{
			get { return this.dataFormat; }
			set { this.dataFormat = value; }
		}


		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}


		public IXStorage RawDecoderParameters
		{
			get { return this.rawDecoderParameters; }
			set { this.rawDecoderParameters = value; }
		}


		public string RawDecoderContextId
		{
			get { return this.rawDecoderContextId; }
			set { this.rawDecoderContextId = value; }
		}


		//---[ Clone ]-----------------------------
		public ImageSubBlockDataSchema Clone()
		{
			// Field-by-field copy: strings are immutable, but RawDecoderParameters ends up as the
			// same storage object in both instances, not a copy.
			ImageSubBlockDataSchema newOne = new ImageSubBlockDataSchema();

			newOne.highValue = this.highValue;
			newOne.lowValue = this.lowValue;
			newOne.minValue = this.minValue;
			newOne.maxValue = this.maxValue;
			newOne.dataFormat = this.dataFormat;
			newOne.name = this.name;
			newOne.validBitsPerPixel = this.validBitsPerPixel;
			newOne.rawDecoderContextId = this.rawDecoderContextId;
			newOne.rawDecoderParameters = this.rawDecoderParameters;

			return newOne;
		}


		//---[ IXPersistable Interface ]-----------
		#region IXPersistable Interface
		
		public void LoadFromXml(IXStorage st)
		{
			// Each child element is matched by name, and unknown names are ignored.
			// ValidBitsPerPixel is restored only when SaveToXml wrote it.
			foreach (IXStorage element in st.GetElements(null))
			{
				switch (element.Name)
				{
					case "DataFormat":
						this.DataFormat = st.GetElementValue(element.Name, string.Empty);
						break;
					case "ValidBitsPerPixel":
						// The stored value is read as a double and cast, so a fractional value
						// such as 12.7 is truncated to 12.
						this.ValidBitsPerPixel = (int)st.GetElementValue(element.Name, 0.0);
						break;
					case "Name":
						this.Name = st.GetElementValue(element.Name, string.Empty);
						break;
					case "MinValue":
						this.MinValue = st.GetElementValue(element.Name, double.NaN);
						break;
					case "MaxValue":
						this.MaxValue = st.GetElementValue(element.Name, double.NaN);
						break;
					case "LowValue":
						this.LowValue = st.GetElementValue(element.Name, double.NaN);
						break;
					case "HighValue":
						this.HighValue = st.GetElementValue(element.Name, double.NaN);
						break;
					case "RawDecoderParameters":
						// Only the first child under RawDecoderParameters is kept; a missing
						// element or one with no children leaves the property unchanged.
						IXStorage valueElement = st.GetElement(element.Name);

						if (valueElement == null)
							break;

						IXStorage[] valueCollection = valueElement.GetElements(null);

						if (valueCollection.Length == 0)
							break;

						this.RawDecoderParameters = valueCollection[0];
						break;
					case "RawDecoderContextId":
						this.RawDecoderContextId = st.GetElementValue(element.Name, string.Empty);
						break;
				}
			}
		}
		
		
		public void SaveToXml(IXStorage st)
		{
			// Null, empty or whitespace-only strings and NaN doubles are not written, so they do
			// not appear in the XML at all.
			if (!string.IsNullOrWhiteSpace(this.dataFormat))
				st.SetElementValue("DataFormat", this.dataFormat);
			if (!string.IsNullOrWhiteSpace(this.name))
				st.SetElementValue("Name", this.name);
			if (!double.IsNaN(this.minValue))
				st.SetElementValue("MinValue", this.minValue);
			if (!double.IsNaN(this.maxValue))
				st.SetElementValue("MaxValue", this.maxValue);
			if (!double.IsNaN(this.lowValue))
				st.SetElementValue("LowValue", this.lowValue);
			if (!double.IsNaN(this.highValue))
				st.SetElementValue("HighValue", this.highValue);
			// A bit depth of 0 or below counts as unset and is omitted.
			if (this.validBitsPerPixel > 0)
				st.SetElementValue("ValidBitsPerPixel", this.validBitsPerPixel);
			// The parameters are nested under a RawDecoderParameters element, which LoadFromXml
			// expects as that element's first child.
			if (this.rawDecoderParameters != null)
				st.OpenElement("RawDecoderParameters").SetValue(this.rawDecoderParameters);
			// Unlike Name and DataFormat, the context id is written whenever it is non-null, even
			// when empty.
			if (this.rawDecoderContextId != null)
				st.SetElementValue("RawDecoderContextId", this.rawDecoderContextId);
		}
		
		
		#endregion


		/// <summary>
		/// NaN marks a range value as unset, and SaveToXml checks for it.
		/// </summary>
		private double minValue = double.NaN;
		private double maxValue = double.NaN;
		private double lowValue = double.NaN;
		private double highValue = double.NaN;

		private string dataFormat;
		private string name;

		/// <summary>
		/// Zero marks the bit depth as unset.
		/// </summary>
		private int validBitsPerPixel;

		private IXStorage rawDecoderParameters;
		private string rawDecoderContextId;
	} //end of class ImageSubBlockDataSchema
} //end of namespace Zenlelio.Micro.Imaging
