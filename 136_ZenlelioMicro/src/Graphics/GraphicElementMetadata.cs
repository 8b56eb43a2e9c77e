using System.Linq;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// The GraphicElementMetadata class defines the appearance and the feature of a graphic graph element
	/// </summary>
	public sealed class GraphicElementMetadata : IXPersistable
	{
		#region GraphicElementFeatures: Flags

		/// <summary>
		/// Features of GraphicElementMetadata
		/// </summary>
		/// <remarks>
		/// <para>
		/// Because graphic elements should be dynamic, there exits a GraphicElementMetadata class which describes the features of a element.
		/// A feature simply shows a modifying ability of an element.
		/// For example, a element is supporting the feature "Line", which means you can draw a line and modifies its appearance.
		/// </para>
		/// </remarks>
		[System.Flags]
		public enum GraphicElementFeatures
		{
			/// <summary>
			/// None
			/// </summary>
			None = 0x0000,

			/// <summary>
			/// Line
			/// </summary>
			HasLines = 0x0001,

			/// <summary>
			/// Fill
			/// </summary>
			HasFill = 0x0002,

			/// <summary>
			/// Text
			/// </summary>
			HasText = 0x0004,

			/// <summary>
			/// LineBegin
			/// </summary>
			HasLineBegin = 0x0008,

			/// <summary>
			/// LineEnd
			/// </summary>
			HasLineEnd = 0x0010,

			/// <summary>
			/// Measure
			/// </summary>
			HasMeasure = 0x0020,

			/// <summary>
			/// All Annotation
			/// </summary>
			HasAnnotation = 0x0040,
			
			/// <summary>
			/// Do the element has no text alignment support
			/// </summary>
			HasNoTextAlignmentMode = 0x0080,

			/// <summary>
			/// Do the element has no text rotation support
			/// </summary>
			HasNoTextRotationBehavior = 0x0100,

			/// <summary>
			/// Hide TextAlignmentMode: InsideHorizontal & InsideVertical with PolarRight/PolarLeft and Left/Right
			/// </summary>
			HasNoInsideAlignment = 0x0200,

			/// <summary>
			/// Hide TextAlignmentMode: Center on obly for Keep Horizontal Rotation
			/// </summary>
			HasOnlyCenterAlignmentOnKeepHorizontal = 0x0400
		}

		#endregion

		#region Private defines

		private const string FeatureStringElementName = "FeatureString";

		#endregion


		#region Private member

		private GraphicElementFeatures features;
		private CombinedMetadataCollection additionalValues = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		public GraphicElementMetadata(GraphicElementFeatures features)
		{
			this.features = features;
		}

		#endregion


		#region Public attributes

		/// <summary>
		/// Returns true if the features are set to none
		/// </summary>
		public bool HasNone => this.features == GraphicElementFeatures.None;

		/// <summary>
		/// Returns true if lines are supported
		/// </summary>
		public bool HasLines => this.features.HasFlag(GraphicElementFeatures.HasLines);

		/// <summary>
		/// Returns true if line begin features are supported
		/// </summary>
		public bool HasLineBegin => this.features.HasFlag(GraphicElementFeatures.HasLineBegin);

		/// <summary>
		/// Returns true if line end features are supported
		/// </summary>
		public bool HasLineEnd => this.features.HasFlag(GraphicElementFeatures.HasLineEnd);

		/// <summary>
		/// Returns true if fill attribute is supported
		/// </summary>
		public bool HasFill => this.features.HasFlag(GraphicElementFeatures.HasFill);

		/// <summary>
		/// Returns true if text draw is supported
		/// </summary>
		public bool HasText => this.features.HasFlag(GraphicElementFeatures.HasText);

		/// <summary>
		/// Returns true if text draw and/or measurement are supported
		/// </summary>
		public bool HasAnnotation => this.features.HasFlag(GraphicElementFeatures.HasAnnotation);

		/// <summary>
		/// Returns true if measurement is supported
		/// </summary>
		public bool HasMeasure
		{
			// HasMeasure is the only feature that can be changed after construction; every other
			// flag is fixed by the constructor argument.
			get => this.features.HasFlag(GraphicElementFeatures.HasMeasure);
			set
			{
				if (value)
					this.features |= GraphicElementFeatures.HasMeasure;
				else
					this.features &= ~GraphicElementFeatures.HasMeasure;
			}
		}

		/// <summary>
		/// Returns if text alignment modes are supported
		/// </summary>
		public bool HasTextAlignmentMode => !this.features.HasFlag(GraphicElementFeatures.HasNoTextAlignmentMode);

		/// <summary>
		/// Returns if text rotation behavior is supported
		/// </summary>
		public bool HasTextRotationBehavior => !this.features.HasFlag(GraphicElementFeatures.HasNoTextRotationBehavior);

		/// <summary>
		/// Returns if [InsideHorizontal, InsideCenter, InsideVertical] and [PolarRight/PolarLeft and Left/Right]
		/// are supported
		/// </summary>
		public bool HasInsideAlignment => !this.features.HasFlag(GraphicElementFeatures.HasNoInsideAlignment);

		/// <summary>
		/// Gets/Sets the ElementFeatureInfo object representing the user-selected measurement features for this element
		/// </summary>
		public ElementFeatureInfo ElementInfo { get; set; }

		/// <summary>
		/// Gets/Sets a value indicating whether the ElementFeatureInfo is disabled
		/// </summary>
		public bool DisableElementInfo { get; set; } = false;

		/// <summary>
		/// Returns true if the current settings are the same as the default settings (independent from a real element object)
		/// </summary>
		public bool IsDefault => this.features == (GraphicElementFeatures.HasLines | GraphicElementFeatures.HasFill | GraphicElementFeatures.HasText) && this.ElementInfo == null;


		/// <summary>
		/// Provides access to additional metadata attributes
		/// </summary>
		public CombinedMetadataCollection AdditionalValues
		{
			// Created on first access, so reading AdditionalValues always returns a collection and
			// never null.
			get
			{
				if (this.additionalValues == null)
				{
					this.additionalValues = new CombinedMetadataCollection();
				}

				return additionalValues;
			}
		}

		/// <summary>
		/// Returns true if only Center text alignment is supported for Keep Horizontal rotation
		/// </summary>
		public bool HasOnlyCenterAlignmentOnKeepHorizontal => this.features.HasFlag(GraphicElementFeatures.HasOnlyCenterAlignmentOnKeepHorizontal);

		#endregion


		#region Methods

		/// <summary>
		/// Saves the measurement features defined in the <see cref="ElementInfo"/> property to XML.
		/// This method should be usable on server side.
		/// </summary>
		/// <param name="st">The destination storage where the values will be added.</param>
		public void SaveToXml(IXStorage st)
		{
			// With no ElementInfo nothing is written, not even an empty "Features" element, so
			// LoadFromXml on that storage returns early and leaves ElementInfo as it was.
			if (this.ElementInfo == null)
			{
				return;
			}

			if (ElementInfo.FeaturesString != null)
			{
				st.AddElementValue(FeatureStringElementName, ElementInfo.FeaturesString);
			}

			// SelectedFeatures serves as the lock object so that saving does not enumerate the
			// list while LoadFromXml, under the same lock, clears and refills it.
			lock (this.ElementInfo.SelectedFeatures)
			{
				var featuresStorage = st.AddElement("Features");
				foreach (var feature in this.ElementInfo.SelectedFeatures)
				{
					var propertyStorage = featuresStorage.AddElement("Feature");
					propertyStorage.AddElementValue("Name", feature.Name);

					// Don't save localized name if it is the same from the app resources.
					// This prevents the features with Unicode special characters (e.g. μ) from being shown incorrectly in different Windows languages.
					string defaultFeatureName = StringPool.GetString("Feature_" + feature.Name, feature.Name, ResourceStrings.ResourceManager);

					// A stored "LocalizedName" always overrides the resource lookup on load, so it
					// is written only when it differs from what the resources would give;
					// otherwise the reader localizes again in its own language.
					if (feature.LocalizedName != defaultFeatureName)
					{
						propertyStorage.AddElementValue("LocalizedName", feature.LocalizedName);
					}

					// The expression is written only for user-defined features, while loading
					// reads "Expression" whenever it is present.
					if (feature.IsUserDefined)
					{
						propertyStorage.AddElementValue("IsUserDefined", feature.IsUserDefined);
						propertyStorage.AddElementValue("Expression", feature.Expression);
					}

					if (!string.IsNullOrEmpty(feature.DisplayUnit))
					{
						propertyStorage.AddElementValue("DisplayUnit", feature.DisplayUnit);
					}

					if (feature.NumberOfDigits != null)
					{
						propertyStorage.AddElementValue("NumberOfDigits", feature.NumberOfDigits);
					}

					if (feature.ExpectedValue != null)
					{
						propertyStorage.AddElementValue("ExpectedValue", feature.ExpectedValue);
					}

					if (feature.LowerTolerance != null)
					{
						propertyStorage.AddElementValue("LowerTolerance", feature.LowerTolerance);
					}

					if (feature.UpperTolerance != null)
					{
						propertyStorage.AddElementValue("UpperTolerance", feature.UpperTolerance);
					}

					if (feature.IsDisplayEnabled)
					{
						propertyStorage.AddElementValue("IsDisplayEnabled", feature.IsDisplayEnabled);
					}

					// Only non-default flag values are written; this one is written when false,
					// the others below when true. LoadFromXml assigns a flag only when its element
					// exists, so a missing element keeps the FeatureItem default, which this
					// pairing assumes is true here and false for the others.
					if (!feature.IsNameIncludedInResult)
					{
						propertyStorage.AddElementValue("IsNameIncludedInResult", feature.IsNameIncludedInResult);
					}

					if (feature.IsHiddenInResultTable)
					{
						propertyStorage.AddElementValue("IsHiddenInResultTable", feature.IsHiddenInResultTable);
					}

					if (feature.IsHiddenOnTool)
					{
						propertyStorage.AddElementValue("IsHiddenOnTool", feature.IsHiddenOnTool);
					}
				}
			}
		}

		/// <summary>
		/// Loads the measurement features defined in the storage into the <see cref="ElementInfo"/> property.
		/// This method should be usable on server side.
		/// </summary>
		/// <param name="st">The storage from where the features will be loaded.</param>
		public void LoadFromXml(IXStorage st)
		{
			// The feature string and the feature list are independent: either one alone is enough
			// to create ElementInfo, and a missing feature string sets FeaturesString to null even
			// on an existing ElementInfo.
			string featureString = st.GetElementValue<string>(FeatureStringElementName, null);
			IXStorage propertiesStorage = st.GetElement("Features");
			if (propertiesStorage == null && featureString == null)
				return;

			if (ElementInfo == null)
			{
				ElementInfo = new ElementFeatureInfo();
			}
			// This runs before the list check, so storage holding only a feature string still
			// replaces FeaturesString but keeps the current SelectedFeatures.
			ElementInfo.FeaturesString = featureString;

			var featuresStorage = propertiesStorage?.GetElements("Feature");
			if (featuresStorage == null)
				return;

			lock (this.ElementInfo.SelectedFeatures)
			{
				// Existing entries are discarded before loading, so the stored list replaces the
				// selection rather than merging with it; an empty "Features" element leaves the
				// selection empty.
				this.ElementInfo.SelectedFeatures.Clear();
				foreach (var propertyStorage in featuresStorage)
				{
					var feature = new FeatureItem();
					// The stored name passes through MeasurementFeatureNameConverter before
					// localization, so the resource key is built from the converted name, not the
					// stored one.
					feature.Name = MeasurementFeatureNameConverter.ChangeName(
						propertyStorage.GetElementValue("Name", feature.Name));

					// Without the element, IsUserDefined is set to false explicitly rather than
					// keeping the FeatureItem default.
					if (propertyStorage.GetElement("IsUserDefined") != null)
						feature.IsUserDefined = propertyStorage.GetElementValue("IsUserDefined", feature.IsUserDefined);
					else
						feature.IsUserDefined = false;

					// An absent or empty stored name falls back to the resource lookup below, so
					// an empty localized name never survives a save and load.
					string localizedName = string.Empty;
					if (propertyStorage.GetElement("LocalizedName") != null)
						localizedName = propertyStorage.GetElementValue("LocalizedName", feature.LocalizedName);
					if (!string.IsNullOrEmpty(localizedName))
					{
						feature.LocalizedName = localizedName;
					}
					else
					{
						// We may not save the localized names, so we may try to do a new localization.
						feature.LocalizedName = StringPool.GetString("Feature_" + feature.Name, feature.Name, ResourceStrings.ResourceManager);
					}

					if (propertyStorage.GetElement("Expression") != null)
						feature.Expression = propertyStorage.GetElementValue("Expression", feature.Expression);

					if (propertyStorage.GetElement("DisplayUnit") != null)
						feature.DisplayUnit = propertyStorage.GetElementValue("DisplayUnit", feature.DisplayUnit);

					if (propertyStorage.GetElement("NumberOfDigits") != null)
					{
						// The -1 default marks "present but unreadable", which leaves
						// NumberOfDigits at its FeatureItem default instead of storing -1.
						int numberOfDigits = propertyStorage.GetElementValue("NumberOfDigits", -1);
						if (numberOfDigits != -1)
							feature.NumberOfDigits = numberOfDigits;
					}

					if (propertyStorage.GetElement("ExpectedValue") != null)
					{
						// NaN plays the same role for the doubles: a stored value that cannot be
						// read leaves the property unchanged rather than setting it to NaN.
						double expectedValue = propertyStorage.GetElementValue("ExpectedValue", double.NaN);
						if (!double.IsNaN(expectedValue))
							feature.ExpectedValue = expectedValue;
					}

					if (propertyStorage.GetElement("LowerTolerance") != null)
					{
						double lowerTolerance = propertyStorage.GetElementValue("LowerTolerance", double.NaN);
						if (!double.IsNaN(lowerTolerance))
							feature.LowerTolerance = lowerTolerance;
					}

					if (propertyStorage.GetElement("UpperTolerance") != null)
					{
						double upperTolerance = propertyStorage.GetElementValue("UpperTolerance", double.NaN);
						if (!double.IsNaN(upperTolerance))
							feature.UpperTolerance = upperTolerance;
					}

					if (propertyStorage.GetElement("IsDisplayEnabled") != null)
						feature.IsDisplayEnabled = propertyStorage.GetElementValue("IsDisplayEnabled", feature.IsDisplayEnabled);

					if (propertyStorage.GetElement("IsNameIncludedInResult") != null)
						feature.IsNameIncludedInResult = propertyStorage.GetElementValue("IsNameIncludedInResult", feature.IsNameIncludedInResult);

					if (propertyStorage.GetElement("IsHiddenInResultTable") != null)
						feature.IsHiddenInResultTable = propertyStorage.GetElementValue("IsHiddenInResultTable", feature.IsHiddenInResultTable);

					if (propertyStorage.GetElement("IsHiddenOnTool") != null)
						feature.IsHiddenOnTool = propertyStorage.GetElementValue("IsHiddenOnTool", feature.IsHiddenOnTool);

					this.ElementInfo.SelectedFeatures.Add(feature);
				}
			}
		}

		#endregion

		#region Another objects

		/// <summary>
		/// A single shared instance is returned to every caller, so setting HasMeasure or
		/// ElementInfo on it changes it for all of them.
		/// </summary>
		private static GraphicElementMetadata _fillLineMetadata = new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill | GraphicElementMetadata.GraphicElementFeatures.HasText);

		/// <summary>
		/// Supports Lines, Fill and Text
		/// </summary>
		public static GraphicElementMetadata FillLineTextMetadata => _fillLineMetadata;

		#endregion
	}
}
