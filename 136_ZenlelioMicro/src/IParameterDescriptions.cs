/*
 * Supplies parameter descriptions for a given context string.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro
{
	public interface IParameterDescriptions
	{
		IEnumerable<global::Zenlelio.Micro.ParameterDescription> GetParameterDescriptions(string context);
	}
}
