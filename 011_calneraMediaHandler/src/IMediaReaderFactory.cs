/*
 * Declares a factory that opens a file, with or without string properties, into an IImageReader
 * and receives that reader back through Close; options, callbacks and the enabled flag configure
 * it.
 */
using System.Collections.Generic;

namespace calnera.MediaHandler
{
    public interface IMediaReaderFactory
    {
        string Id { get; }

        string Name { get; }        

        bool IsEnabled { get; set; }

        IImageReader Open(string filename);
        IImageReader Open(string filename, IDictionary<string, string> properties);        

        void Close(IImageReader reader);

        void SetOption(string key, string value);

        void SetOpenCallback(Callbacks.OpenFile callback);

        void SetReleaseCallback(Callbacks.ReleaseFile callback);
    }
}
