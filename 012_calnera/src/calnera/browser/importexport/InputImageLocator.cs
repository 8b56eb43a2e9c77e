/*
 * Input locator that opens its image reader on demand and shares it by a reference count.
 * GetReader marks the input as most recently used in the definition's reader queue, which may
 * close the readers of other inputs beyond the queue limit. Pair each successful GetReader with
 * ReleaseReader, so the count can reach zero and CloseReader(false) can close the reader.
 */
using System;
using calnera.MediaHandler;

namespace calnera.browser.importexport
{
    public class InputImageLocator : ImageLocator
    {
        public InputImageLocator(ImportExportDefinition definition) :
            base(definition)
        {
            init(null);
        }

        public InputImageLocator(ImportExportDefinition definition, IMediaReaderFactory readerFactory)
            : base(definition)
        {
            init(readerFactory);
        }

        public IImageReader GetReader()
        {
            // The push happens before any check, so even a call that returns null moves this input
            // to the front of the queue.
            Definition.pushReader(this);

            //.. if reader is already open return it
            if (m_reader != null)
            {
                ++m_readerRefCount;
                return m_reader;
            }

            //.. if reader was not defined, we search for a registered one
            if (m_readerFactory == null)
            {
                IMediaHandlerRegistry registry = ImportExportCore.MediaHandlerRegistry;
                // Without a MediaHandlerId, the factory is chosen from the resource path. The
                // factory found is kept for later calls, even if opening fails.
                if (string.IsNullOrEmpty(MediaHandlerId))
                    m_readerFactory = registry.GetMediaReaderFactory(ResourcePath);
                else
                    m_readerFactory = registry.GetMediaReaderFactoryId(MediaHandlerId);

                if (m_readerFactory == null)
                {
                    return null;
                }
            }

            if (m_reader == null)
            {
                try
                {
                    m_reader = m_readerFactory.Open(ResourcePath, MediaHandlerParameter);
                }
                catch (Exception ex)
                {
                    // A failed open returns null and counts no reference.
                    return null;
                }
            }

            ++m_readerRefCount;
            return m_reader;
        }

        public void ReleaseReader()
        {
            --m_readerRefCount;
        }

        internal bool CloseReader(bool force)
        {
            if (m_readerFactory == null)
                return true;

            if (m_reader == null)
                return true;

            if (!force && m_readerRefCount != 0)
                return false;

            try
            {
                m_readerFactory.Close(m_reader);
            }
            catch { }

            // After Close, even one that threw, the reader is dropped and the count reset, so the
            // next GetReader opens the resource again.
            m_reader = null;
            m_readerRefCount = 0;
            return true;
        }

        private void init(IMediaReaderFactory? readerFactory)
        {
            m_reader = null;
            m_readerFactory = readerFactory;
            // A factory given at construction is used directly, and its Id is recorded as
            // MediaHandlerId.
            if (m_readerFactory != null)
                MediaHandlerId = m_readerFactory.Id;
        }

        private IImageReader? m_reader;
        private IMediaReaderFactory? m_readerFactory;
        private int m_readerRefCount;
    }
}
