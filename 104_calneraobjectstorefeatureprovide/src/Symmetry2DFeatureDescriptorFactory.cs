/*
 * Creates Symmetry 2D descriptors from a channel, a radial and an angular dependency, whether they
 * are built in, parsed from JSON or passed as a parameter object. Each of these paths ends in
 * CreateDescriptor, which derives the id and display name from the three numbers, so equal
 * parameters always give the same id. CreateDefaultInstances yields a fixed set of descriptors for
 * each channel and clears the categories of some of them.
 */
using System.Collections.Generic;
using System.Globalization;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
	public class Symmetry2DFeatureDescriptorFactory :
		FeatureDescriptorFactory<Symmetry2DFeature>
	{
		/// <summary>
		/// Base id. GetFeatureId appends the parameters in brackets, and the descriptor reports
		/// this constant as its FactoryID.
		/// </summary>
		public const string ID = "calnera.analysis.features.symmetry2d";

		public Symmetry2DFeatureDescriptorFactory() :
			base(Symmetry2DFeatureDescriptorFactory.ID, "Symmetry 2D")
		{

		}

		public override string Category
		{
			get { return "Segments"; }
		}

        public override string Description
        {
            get { return "Symmetry 2D for a specific channel with a radial and angular dependency"; }
        }

        /// <summary>
        /// The id encodes all three parameters, e.g. channel 0, radial 1, angular 2 gives
        /// "calnera.analysis.features.symmetry2d [0,1,2]".
        /// </summary>
        public static string GetFeatureId(int channel, int radial, int angular)
        {
	        var ch = channel.ToString(CultureInfo.InvariantCulture);
            var ra = radial.ToString(CultureInfo.InvariantCulture);
            var an = angular.ToString(CultureInfo.InvariantCulture);
            return $"{ID} [{@ch},{ra},{an}]";
        }

        /// <summary>
        /// Display names number channels from 1, e.g. channel 0, radial 1, angular 2 gives
        /// "Intensity Symmetry 2D #1 (Radius Dependency:1 Angular Dependency:2)". A negative
        /// channel gets a shape name without a channel number, and an angular value of zero or less
        /// picks the radial form.
        /// </summary>
        public static string GetFeatureName(int channel, int radial, int angular)
        {
            if (channel >= 0)
            {
                if (angular > 0)
                {
                    if (radial != 0)
                    {
                        return string.Format("Intensity Symmetry 2D #{0} (Radius Dependency:{1} Angular Dependency:{2})", channel + 1, radial, angular);
                    }
                    else
                    {
                        return string.Format("Angular Intensity Symmetry 2D #{0} (Angular Dependency:{1})", channel + 1, angular);
                    }
                }
                else
                {
                    return string.Format("Radial Intensity Symmetry 2D #{0} (Radius Dependency:{1})", channel + 1, radial);
                }
            }
            else
            {
                if (angular > 0)
                {
                    if (radial != 0)
                    {
                        return string.Format("Shape Symmetry 2D (Radius Dependency:{0} Angular Dependency:{1})", radial, angular);
                    }
                    else
                    {
                        return string.Format("Angular Shape Symmetry 2D (Angular Dependency:{0})", angular);
                    }
                }
                else
                {
                    return string.Format("Radial Shape Symmetry 2D (Radius Dependency:{0})", radial);
                }
            }
        }

        public ICustomFeatureDescriptor<Symmetry2DFeature> CreateDescriptor(string featureId, string name, Symmetry2DFeatureParameter parsedParameter)
        {
            var channel = parsedParameter.Channel;
            var radial = parsedParameter.RadialDependency;
            var angular = parsedParameter.AngularDependency;

            // The featureId and name passed in are discarded and rebuilt from the parameters.
            featureId = GetFeatureId(channel, radial, angular);

            name = GetFeatureName(channel, radial, angular);

            return new Symmetry2DFeatureDescriptor(featureId, name, channel, radial, angular);
        }

        public override IEnumerable<ICustomFeatureDescriptor<Symmetry2DFeature>> CreateDefaultInstances()
		{
            // Channels -1 (shape) through 14 with seven descriptors each, 112 in all, yielded
            // lazily.
            for (var channel = -1; channel < 15; channel++)
            {
                yield return CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 0, AngularDependency = 1 });
                yield return CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 0, AngularDependency = 2 });
                var hiddenFeatureDescriptor = (Symmetry2DFeatureDescriptor)CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 0, AngularDependency = 3 });
                // The angular-3 variants and the purely radial variant get empty categories,
                // replacing the constructor's Advanced.
                hiddenFeatureDescriptor.Categories = new string[0];
                yield return hiddenFeatureDescriptor;

                hiddenFeatureDescriptor = (Symmetry2DFeatureDescriptor)CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 1, AngularDependency = 0 });
                hiddenFeatureDescriptor.Categories = new string[0];
                yield return hiddenFeatureDescriptor;

                yield return CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 1, AngularDependency = 1 });
                yield return CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 1, AngularDependency = 2 });
                hiddenFeatureDescriptor = (Symmetry2DFeatureDescriptor)CreateDescriptor(null, null, new Symmetry2DFeatureParameter { Channel = channel, RadialDependency = 1, AngularDependency = 3 });
                hiddenFeatureDescriptor.Categories = new string[0];
                yield return hiddenFeatureDescriptor;
            }
        }

        public override ICustomFeatureDescriptor<Symmetry2DFeature> CreateFromJson(string featureId, string name, string parameter, string version)
		{
			// Unparsable JSON gives null. The version argument is not used.
			var p = Symmetry2DFeatureParameter.FromJSON(parameter);
            if (p == null)
				return null;

            return this.CreateDescriptor(featureId, name, p);
		}

        public override ICustomFeatureDescriptor<Symmetry2DFeature> CreateFromObject(string featureId, string name, object parameter)
        {
	        // A parameter of any other type gives null.
	        if (!(parameter is Symmetry2DFeatureParameter p))
		        return null;
	        return this.CreateDescriptor(featureId, name, p);
        }
    }
}
