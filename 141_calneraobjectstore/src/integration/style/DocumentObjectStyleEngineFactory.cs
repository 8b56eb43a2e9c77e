using calnera.objectstore.styles;
using calnera.objectstore.styles.intern;

namespace calnera.objectstore.integration.style
{
	/// <summary>
	/// Given to ObjectStyleEngineFactory at startup so that style engines follow document events.
	/// </summary>
	internal class DocumentObjectStyleEngineFactory : IObjectStyleEngineFactory
	{
		/// <summary>
		/// Create a new instance of the <see cref="DocumentObjectStyleEngine"/>
		/// </summary>
		public IObjectStyleEngine Create()
		{
			return new DocumentObjectStyleEngine();
		}
	}
}
