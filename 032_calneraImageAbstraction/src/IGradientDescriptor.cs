using System;
using Newtonsoft.Json;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// An gradient descriptor that included unique Id and the gradient itself.
	/// </summary>
	public interface IGradientDescriptor
	{

		/// <summary>
		/// Gets descriptor's unique identifier.
		/// </summary>
		/// <value>The identifier.</value>
		Guid Id { get; }

		/// <summary>
		/// Gets color gradient that is described by this gradient descriptor.
		/// </summary>
		/// <value>The gradient.</value>
		ColorGradient Gradient { get; }
	}
}
