/*
 * Stores per-sub-block metadata mostly as strings in a tag collection, with typed properties
 * converting doubles, dates and flags to and from text. Tags, the data schema and the attachment
 * schema are created on first access. The Has properties test the fields directly, so cloning,
 * merging and saving skip parts that were never touched. An owning sub block, held weakly, is
 * notified after LoadFromXml and before SaveToXml.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using System.Globalization;
using System.Linq;
using System.Text;

#endregion //Using Directives


namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// This class provides access to known sub block metadata.
	/// Custom metadata can be stored via the Tags property.
	/// </summary>
	public class ImageSubBlockMetadata : IXPersistable
	{
		/// <summary>
		/// Custom numeric format with positive, negative and zero sections (sign, twelve integer
		/// digits, four decimals), so 1.5 becomes "+000000000001.5000" and values are rounded to
		/// four decimal places.
		/// </summary>
		private const string FixedSizeMetaData = @"+000000000000.0000;-000000000000.0000;+000000000000.0000";
		private CustomAttributeElementCollection tags;
		private ImageSubBlockDataSchema dataSchema;
		private ImageSubBlockAttachmentSchema attachmentSchema;

		/// <summary>
		/// Held weakly, so the metadata does not keep its sub block alive; Clone does not carry it
		/// over, and a copy needs SetOwner to get owner callbacks.
		/// </summary>
		private WeakReference ownerReference;


		//---[ Constructor ]-------------------------
		public ImageSubBlockMetadata() { }


		public ImageSubBlockMetadata(ImageSubBlock owner)
		{
			ownerReference = new WeakReference(owner);
		}


		//---[ Properties ]-------------------------
		/// <summary>
		/// Position in Z
		/// </summary>
		public double FocusPosition
		{
			get { return this.GetTagAsDouble("FocusPosition"); }
			set { this.SetTag("FocusPosition", value); }
		}


		/// <summary>
		/// Physical position of stage in X  (in meters).
		/// </summary>
		public double StageXPosition
		{
			get { return this.GetTagAsDouble("StageXPosition"); }
			set { this.SetTag("StageXPosition", value); }
		}

		/// <summary>
		/// Physical position of stage in Y (in meters).
		/// </summary>
		public double StageYPosition
		{
			get { return this.GetTagAsDouble("StageYPosition"); }
			set { this.SetTag("StageYPosition", value); }
		}


		public double RoiCenterOffsetX
		{
			get { return this.GetTagAsDouble("RoiCenterOffsetX"); }
			set { this.SetTag("RoiCenterOffsetX", value); }
		}


		public double RoiCenterOffsetY
		{
			get { return this.GetTagAsDouble("RoiCenterOffsetY"); }
			set { this.SetTag("RoiCenterOffsetY", value); }
		}


		public double RoiRotation
		{
			get { return this.GetTagAsDouble("RoiRotation"); }
			set { this.SetTag("RoiRotation", value); }
		}


		public DateTime AcquisitionTime
		{
			get
			{
				string ret = this.Tags["AcquisitionTime"];

				if (string.IsNullOrEmpty(ret))
				{
					//some implementations use a specific tag for the camera 
					//so check if this tag exists
					ret = this.Tags["CameraImageAcquisitionTime"];

					if (!string.IsNullOrEmpty(ret))
					{
						//if the camera acquisition time is set copy the time to the 
						//corresponding property
						this.Tags["AcquisitionTime"] = ret;
					}
				}

				// When neither tag has text, DateTime.MinValue is returned; DateTime.MinValue is
				// also passed to the converter as its parse default.
				if (!string.IsNullOrEmpty(ret))
				{
					DateTime dateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(ret, DateTime.MinValue);

					return dateTime;
				}

				return DateTime.MinValue;
			}

			set
			{
				string dateTime = PropertyConverter.GetRoundTripFormatStringFromDateTime(value);

				// Shorter formatted strings are padded with trailing spaces to 28 characters, so
				// each stored value is at least 28 characters long.
				if (dateTime.Length < 28)
				{
					dateTime = dateTime.PadRight(28, ' ');
				}

				this.Tags["AcquisitionTime"] = dateTime;
			}
		}


		public DateTime[] AcquisitionTimes
		{
			get
			{
				string ret = this.Tags["AcquisitionTimes"];

				if (!string.IsNullOrEmpty(ret))
				{
					// Entries are separated by single spaces, matching the setter's join; a
					// missing or empty tag gives null, not an empty array.
					DateTime[] dateTimeArray = ret.Split(' ').Select(x => PropertyConverter.GetDateTimeFromRoundTripFormatString(x, DateTime.MinValue)).ToArray();

					return dateTimeArray;
				}

				return null;
			}

			set
			{
				// value must not be null; each date uses the same round-trip converter as
				// AcquisitionTime, but without padding.
				this.Tags["AcquisitionTimes"] = string.Join(@" ", value.Select(PropertyConverter.GetRoundTripFormatStringFromDateTime).ToArray());
			}
		}


		/// <summary>
		/// distance between front lense and the object in meters
		/// </summary>
		public double WorkingDistance
		{
			get { return this.GetTagAsDouble("WorkingDistance"); }
			set { this.SetTag("WorkingDistance", value); }
		}


		/// <summary>
		///  (in radians).
		/// </summary>
		public double PhaseAngle
		{
			get { return this.GetTagAsDouble("PhaseAngle"); }
			set { this.SetTag("PhaseAngle", value); }
		}


		public bool IsValid
		{
			get
			{
				string available = this.Tags["IsValid"];

				// Only the exact text "0" reads as false; any other text reads as true.
				return (available != "0");

			}
			set
			{
				this.Tags["IsValid"] = (value ? "1" : "0");
			}
		}


		public double MinimumValueData
		{
			get { return this.GetTagAsDouble("MinimumValueData"); }
			set { this.SetTag("MinimumValueData", value); }
		}


		public double MaximumValueData
		{
			get { return this.GetTagAsDouble("MaximumValueData"); }
			set { this.SetTag("MaximumValueData", value); }
		}


		/// <summary>
		/// Created on first access, so even a typed getter allocates an empty collection; HasTags
		/// stays false until a tag is added.
		/// </summary>
		public CustomAttributeElementCollection Tags
		{
			get
			{
				if (tags == null)
					tags = new CustomAttributeElementCollection();

				return tags;
			}
		}


		public ImageSubBlockDataSchema DataSchema
		{
			get
			{
				if (dataSchema == null)
					dataSchema = new ImageSubBlockDataSchema();

				return dataSchema;
			}
		}


		public ImageSubBlockAttachmentSchema AttachmentSchema
		{
			get
			{
				if (attachmentSchema == null)
					attachmentSchema = new ImageSubBlockAttachmentSchema();

				return attachmentSchema;
			}
		}


		public string Xml
		{
			get
			{
				return XPersistableExtensions.GetXmlString(this, "METADATA");
			}
		}


		/// <summary>
		/// Tests the field rather than the property, so the check itself never creates the
		/// collection.
		/// </summary>
		public bool HasTags
		{
			get
			{
				return (tags != null && tags.Count > 0);
			}
		}


		public bool HasAttachmentSchema
		{
			get
			{
				return (attachmentSchema != null);
			}
		}


		public bool HasDataSchema
		{
			get
			{
				return (dataSchema != null);
			}
		}


		//---[ Methods ]-----------------------------
		public void SetOwner(ImageSubBlock owner)
		{
			ownerReference = new WeakReference(owner);
		}


		//---[ Copy Method ]-------------------------
		public ImageSubBlockMetadata Clone()
		{
			// The clone gets its own copies of tags and schemas but no owner reference.
			ImageSubBlockMetadata newOne = new ImageSubBlockMetadata();

			if (this.HasTags)
				newOne.tags = this.tags.Clone();
			if (this.HasDataSchema)
				newOne.dataSchema = this.dataSchema.Clone();
			if (this.HasAttachmentSchema)
				newOne.attachmentSchema = this.attachmentSchema.Clone();

			return newOne;
		}


		//---[ Methods ]----------------------------
		public void Merge(ImageSubBlockMetadata other)
		{
			// Tags are merged into this instance's collection, while a data or attachment schema
			// present in other replaces this one with a clone.
			if (other.HasTags)
			{
				this.Tags.Merge(other.Tags);
			}

			if (other.HasDataSchema)
			{
				this.dataSchema = other.dataSchema.Clone();
			}

			if (other.HasAttachmentSchema)
			{
				this.attachmentSchema = other.attachmentSchema.Clone();
			}
		}


		//---[ IXPersistable Interface ]-------------
		#region IXPersistable Interface


		public void LoadFromXml(IXStorage st)
		{
			foreach (IXStorage element in st.GetElements(null))
			{
				switch (element.Name)
				{
					// Both element names load into the same tag collection; SaveToXml writes only
					// "Tags".
					case "CustomAttributes":
					case "Tags":
						element.LoadElementData(this.Tags);
						break;
					case "DataSchema":
						element.LoadElementData(this.DataSchema);
						break;
					case "AttachmentSchema":
						element.LoadElementData(this.AttachmentSchema);
						break;
				}
			}


			// The owner hook runs after every element is loaded, and only if the owner is still
			// alive.
			if (ownerReference != null)
			{
				ImageSubBlock imageSubBlock = ownerReference.Target as ImageSubBlock;

				if (imageSubBlock != null)
					imageSubBlock.PostLoadMetadata();
			}
		}


		public void SaveToXml(IXStorage st)
		{
			// Called before anything is written, so changes the owner makes in PreSaveMetadata are
			// included in the output.
			if (ownerReference != null)
			{
				ImageSubBlock imageSubBlock = ownerReference.Target as ImageSubBlock;

				if (imageSubBlock != null)
					imageSubBlock.PreSaveMetadata();
			}

			if (this.HasTags)
			{
				st.SaveElementData("Tags", this.tags);
			}
			if (this.HasDataSchema)
			{
				st.SaveElementData("DataSchema", this.dataSchema);
			}
			if (this.HasAttachmentSchema)
			{
				st.SaveElementData("AttachmentSchema", this.attachmentSchema);
			}
		}


		#endregion //IXPersistable Interface


		//---[ Overrides ]--------------------------
		public override string ToString()
		{
			StringBuilder outStr = new StringBuilder();

			// Builds text such as "X: 12.35; Y: 3; Z: 0.5" with four significant digits per value
			// and "; " only between present parts. NaN or missing positions are left out, and if
			// none is present the full XML is returned instead.
			if (!Double.IsNaN(this.StageXPosition))
				outStr.Append("X: ").AppendFormat("{0:G4}", this.StageXPosition);

			if (!Double.IsNaN(this.StageYPosition))
			{
				if (outStr.Length != 0)
					outStr.Append("; ");
				outStr.Append("Y: ").AppendFormat("{0:G4}", this.StageYPosition);
			}

			if (!Double.IsNaN(this.FocusPosition))
			{
				if (outStr.Length != 0)
					outStr.Append("; ");
				outStr.Append("Z: ").AppendFormat("{0:G4}", this.FocusPosition);
			}

			if (outStr.Length == 0)
				outStr.Append(this.Xml);

			return outStr.ToString();
		}


		//---[ Private Methods ]----------------------
		private double GetTagAsDouble(string key)
		{
			string value = this.Tags[key];

			// Missing or empty tags read as NaN, which pairs with SetTag removing a tag set to
			// NaN, so NaN round-trips as absence.
			if (!string.IsNullOrEmpty(value))
				return ObjectToConverters.ObjectToDouble(value, true);

			return double.NaN;
		}


		private void SetTag(string key, double value)
		{
			if (Double.IsNaN(value))
			{
				Tags.Remove(key);
				return;
			}

			Tags[key] =
				 value.ToString(FixedSizeMetaData, CultureInfo.InvariantCulture);
		}

	} //end of class ImageSubBlockMetadata
} //end of namespace Zenlelio.Micro.Imaging
