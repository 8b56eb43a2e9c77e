namespace Zenlelio.Micro.Interfaces;

using Zenlelio.Micro.Document;

/// <summary>
/// Implemented by a document to trap the save process
/// </summary>
public interface IPrepareSave
{
    /// <summary>
    /// Called before the document is actually saved. This method might change its internal state.
    /// </summary>
    /// <param name="document">The document to be saved.</param>
    void PrepareSave(DocumentBase document);
}
