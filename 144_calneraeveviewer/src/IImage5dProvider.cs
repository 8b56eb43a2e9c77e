/*
 * Contract that supplies callers with an IImage5D scope and a Document.
 */
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.eveviewer
{
	internal interface IImage5dProvider
	{
		IImage5D getScope();
		Document getDocument();
	}
}
