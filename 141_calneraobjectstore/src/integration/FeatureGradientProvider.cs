/*
 * Supplies gradient descriptors from the browser's gradient registry: the default is the first
 * gradient registered for statistics use, or null when there is none, and lookups by id go
 * straight to the registry.
 */
using System.Linq;
using calnera.objectstore.features;
using static calnera.Browser;
using System;
using calnera.ImageAbstraction;
using calnera.browser.gradients;

namespace calnera.objectstore.integration
{
	internal class FeatureGradientProvider : IFeaturGradientProvider
	{
		public IGradientDescriptor GetDefaultGradient()
		{
			return Browser.GradientRegistry.GetGradients(UsageType.Statistics).FirstOrDefault();
		}

		public IGradientDescriptor GetGradientDescriptor(Guid id)
		{
			return Browser.GradientRegistry.GetGradient(id);
		}
	}
}
