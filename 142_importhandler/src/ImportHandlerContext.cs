using calnera.browser;

namespace importhandler
{
	/// <summary>
	/// The document an import runs against (the viewer's), looked up when it is needed.
	/// </summary>
	public interface ImportHandlerContext
	{
		Document GetDocument();

		bool HasDocument();
	}
}
