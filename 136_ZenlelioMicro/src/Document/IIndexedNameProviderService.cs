/*
 * Service contract that hands out indexed names per naming category, optionally tied to a target
 * document, and builds new display or file names from a category, document, extra token and
 * original name. The two reset methods clear either the current index or the whole name set.
 */
using global::Zenlelio.Micro.Interfaces;
using global::Zenlelio.Micro.Persist;

namespace Zenlelio.Micro.Document
{
	public interface IIndexedNameProviderService : IService
	{
		IndexedNameCollection IndexedNames { get; }

		IndexedName GetIndexedName(string namingCategory);

		IndexedName GetIndexedName(string namingCategory, DocumentBase targetDocument);

		void ResetCurrentIndexForIndexedNames();

		void ResetIndexedNames();

		string CreateNewName(string namingCategory, DocumentBase targetDocument, string additionalToken, string originalName);

		string CreateNewFileName(string namingCategory, DocumentBase targetDocument, string additionalToken, string originalName, string folderPath, string fileExtension, bool checkTempFile = false);

		string CreateNewFileName(string namingCategory, DocumentBase targetDocument, string additionalToken, string originalName, string folderPath, string fileExtension, bool checkTempFile, string alternativePrefix, bool isSmartCounterUpdate, bool checkSamePrefix = false);
	}
}
