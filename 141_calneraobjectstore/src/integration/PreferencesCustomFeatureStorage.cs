/*
 * Keeps user custom feature definitions in the preferences under one root node. The root holds a
 * format version string, plus one child node per feature carrying its factory id, feature id, name
 * and parameter strings. Reading and writing share the same key constants, so renaming a key makes
 * features written before the change unreadable.
 */
using System.Collections.Generic;
using calnera.objectstore.features;
using static calnera.Browser;
using calnera.browser;
using System;

namespace calnera.objectstore.integration
{
	/// <summary>
	/// Register custom feature definitions in the preferences.
	/// </summary>
	internal class PreferencesCustomFeatureStorage : ICustomFeatureStorage
	{
		private const string Pref_ID						= "objectstore.features";

		private const string Pref_FeatureNode				= "feature";

		private const string Pref_FactoryID					= "factoryid";
		private const string Pref_FeatureID					= "featureid";
		private const string Pref_FeatureName				= "name";
		private const string Pref_FeatureParams				= "parameter";

		private const string Pref_Version					= "version";

		/// <summary>
		/// Returns a list of user custom features as defined in the preferences.
		/// </summary>
		public IEnumerable<CustomFeatureDefinition> GetCustomFeatures()
		{
			var pref = PreferencesService.getPreferencesRootNode(Pref_ID);
			// A root without a version reads as "3.0", and every definition read gets the root's
			// version rather than one of its own.
			var version = pref.getString( Pref_Version, "3.0");
			// The read is lazy: the preferences are read only when the result is enumerated, and
			// missing attributes come back null.
			foreach (var child in pref.GetChildren(Pref_FeatureNode))
			{
				yield return new CustomFeatureDefinition
				{
					FactoryId = child.getString(Pref_FactoryID, null),
					FeatureId = child.getString(Pref_FeatureID, null),
					Name = child.getString(Pref_FeatureName, null),
					Parameter = child.getString(Pref_FeatureParams, null),
					Version = version
				};
			}
		}

		public void SetCustomFeatures(IEnumerable<CustomFeatureDefinition> customFeatures)
		{
			var pref = PreferencesService.getPreferencesRootNode( Pref_ID);
			// Writing replaces everything: all children are removed first, so features absent from
			// the list are deleted, and the version is always set to "3.1".
			pref.RemoveAllChildren();
			pref.setString( Pref_Version, "3.1");
			foreach (var feature in customFeatures)
			{
				var child = pref.AddChild( Pref_FeatureNode );
				child.setString(Pref_FactoryID, feature.FactoryId);
				child.setString(Pref_FeatureID, feature.FeatureId);
				child.setString(Pref_FeatureName, feature.Name);
				child.setString(Pref_FeatureParams, feature.Parameter);
			}
		}
	}
}
