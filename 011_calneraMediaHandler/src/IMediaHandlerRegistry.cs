/*
 * Declares the registry that resolves a file name to a content type or reader factory, lists
 * content types and factories, and finds a factory by id, with an ignore list of factory ids. It
 * is IDisposable, so its owner must dispose it when finished.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace calnera.MediaHandler
{
    public interface IMediaHandlerRegistry : IDisposable
    {
        void SetIgnoreList(IList<string> factoryIds);

        IList<ContentType> GetAllContentTypes(bool enabledOnly);
        IList<ContentType> GetAllContentTypes(IMediaReaderFactory factory);
        IMediaReaderFactory[] GetAllFactories(ContentType contentType);
        IMediaReaderFactory[] GetAllReaders();
        IMediaReaderFactory GetMediaReaderFactory(string fileName);
        IMediaReaderFactory GetMediaReaderFactory(string fileName, IDictionary<string, string> properties);
        IMediaReaderFactory GetMediaReaderFactoryId(string id);
        bool HasReader(string fileName);
        ContentType ResolveContentType(string fileName);
    }
}
