/*
 * Settings record holding the feature references to persist; a null Features means none.
 */
using calnera.objectstore.features;
using System.Collections.Generic;
using System.Reflection;

namespace calnera.analysisoperations.store {
	[Obfuscation]
	public record PersistentFeaturesSettings {

		public IReadOnlyList<FeatureMemberReference>? Features { get; init; }

	}

}
