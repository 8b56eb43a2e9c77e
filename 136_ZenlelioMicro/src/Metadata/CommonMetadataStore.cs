using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	/// definition <summary>
	/// 
	///   The common metadata store encapsulates the common part of metadata.
	/// 
	/// </summary>
	/// definition
	public class CommonMetadataStore : MetadataStore
	{
		/// <summary>
		/// The current information metadata.
		/// </summary>
		private InformationMetadata information;

		/// definition <summary>
		/// 
		///   gets a value indicating whether information metadata is available.
		/// 
		/// </summary>
		/// definition
		public bool HasInformation => information != null;

		/// definition <summary>
		/// 
		///   Gets the information metadata.
		/// 
		/// </summary>
		/// definition
		public InformationMetadata Information
		{
			// Lazily created, so reading this property makes HasInformation true; use
			// HasInformation to test without creating.
			get
			{
				if (information == null)
				{
					information = new InformationMetadata();
				}

				return information;
			}
		}

		/// definition <summary>
		/// 
		///   gets a value indicating whether a hardware setting storage is available.
		/// 
		/// </summary>
		/// definition
		public bool HasHardwareSettingStorage => base.Storage.HasElement("HardwareSetting");

		/// definition <summary>
		/// 
		///  Gets or sets the hardware setting storage.
		/// 
		/// </summary>
		/// 
		/// <remarks>
		///  setting a storage with null will remove the current storage.
		///  Otherwise the property will have no effect.
		/// </remarks>
		/// definition
		public IXStorage HardwareSettingStorage
		{
			get => base.Storage.OpenElement("HardwareSetting");
			// The existing element is always removed first, so a null value or a value with the
			// wrong element name ends up clearing the storage.
			set
			{
				base.Storage.RemoveElement("HardwareSetting");
				if (value != null && value.Name == "HardwareSetting")
				{
					base.Storage.SetElement(value);
				}
			}
		}

		/// definition <summary>
		/// 
		///   gets a value indicating whether a experiment storage is available.
		/// 
		/// </summary>
		/// definition
		public bool HasExperimentStorage => base.Storage.HasElement("Experiment");

		/// definition <summary>
		/// 
		///  Gets or sets the experiment setting setting storage.
		/// 
		/// </summary>
		/// 
		/// <remarks>
		///  setting a storage with null will remove the current storage.
		///  Otherwise the property will have no effect.
		/// </remarks>
		/// definition
		public IXStorage ExperimentStorage
		{
			// Same rule as HardwareSettingStorage: assigning a value not named "Experiment"
			// removes the stored element.
			get => base.Storage.OpenElement("Experiment");
			set
			{
				base.Storage.RemoveElement("Experiment");
				if (value != null && value.Name == "Experiment")
				{
					base.Storage.SetElement(value);
				}
			}
		}

		/// definition <summary>
		/// 
		///   Creates a copy of the current instance.
		/// 
		/// </summary>
		/// 
		/// <returns>
		///   The cloned copy.
		/// </returns>
		/// definition
		public CommonMetadataStore Clone()
		{
			CommonMetadataStore commonMetadataStore = new CommonMetadataStore();
			AddClonedItems(commonMetadataStore);
			return commonMetadataStore;
		}

		/// <summary>
		/// Called when adding the cloned items of this instance to the clone.
		/// </summary>
		/// <param name="store">The clone instance, which these items should be added to.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			// Information is cloned only when it exists, so the clone keeps HasInformation false
			// when the source has it false.
			if (store is CommonMetadataStore commonMetadataStore && information != null)
			{
				commonMetadataStore.information = information.Clone();
			}
		}

		/// definition <summary>
		/// 
		///   Loads the element from the storage.
		/// 
		/// </summary>
		/// 
		/// <param name="st1">The instance implementing IXStorage from which the element
		///                   should be loaded.
		/// </param>
		/// 
		/// <returns>
		///   <c>true</c> if element has been read,
		/// <c>false</c> if not.
		///   </returns>
		/// definition
		protected override bool LoadSingleElement(IXStorage st1)
		{
			// Base element names take priority, and only names the base does not handle are tried
			// here.
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;
			switch (st1.Name)
			{
				case "Information":
					st1.LoadElementData(Information);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		/// definition <summary>
		/// 
		///   Stores the required element in the given <b>IXStorage</b>.
		/// 
		///   If some of the no-nullable data has not been set when implementing this class,
		///   we suggest to implement this Save-method storing a null for the not stored data.
		/// 
		/// </summary>
		/// 
		/// <param name="st">The <b>IXStorage</b> in which this element should
		///                  be stored.</param>
		/// definition
		protected override void SaveToXmlCore(IXStorage st)
		{
			// A null information removes any stale "Information" element rather than writing an
			// empty one.
			st.SaveElementDataOrRemoveElement("Information", information);
		}

		/// <summary>
		/// Called when the target instance should be merged with the other metadata instance.
		/// </summary>
		/// <param name="other">The other metadata instance.</param>
		protected override void MergeCore(MetadataStore other)
		{
			base.MergeCore(other);
			if (other is CommonMetadataStore source)
			{
				// Both Information getters create instances on demand, so merging always leaves
				// this store, and also source, holding non-null information.
				Information.Merge(source.Information);
			}
		}
	}
}
