/*
 * Wraps a file name in a Document that has no images, parts or stores of its own. The constructor
 * forces the name's extension to ".sis", and getFileName and getFilePath both derive from that
 * stored name. executeCommand runs a command at once without recording it, and
 * fireAcquisitionFinished passes the event arguments on to the base class.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.ImageAbstraction;
using imagecore.metadata;
using calnera.objectstore;
using System.IO;

namespace importcore.intern
{
    class DummyDocument : Document
    {
        /// <summary>
        /// Holds the caller's name with its extension already replaced, relative or absolute as it
        /// was passed in.
        /// </summary>
        string m_fileName;

        public DummyDocument(string fileName)
        {
            // Path.ChangeExtension replaces only the last extension, so "scan.tif" becomes
            // "scan.sis" and "scan.a.tif" becomes "scan.a.sis", while a name with no extension
            // gets ".sis" appended.
            m_fileName = Path.ChangeExtension(fileName, ".sis");
        }

        public override UserDataStore UserData
        {
            get { throw new System.NotImplementedException(); }
        }

        public override bool NeedsSaving
        {
            get { return false; }
        }

        public override IImageContainer ImageContainer
        {
            get { throw new System.NotImplementedException(); }
        }

        public override IImageFormat ImageFormat
        {
            get { throw new System.NotImplementedException(); }
        }

        public IRestorePointManager RestorePointManager
        {
            get { throw new System.NotImplementedException(); }
        }
        public override void AddDocumentPart(IDocumentPart part)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns the command's own result; nothing is pushed anywhere, which fits getCommandStack
        /// returning null, so such a command is not undoable through this document.
        /// </summary>
        public override bool executeCommand(Command command)
        {
            return command.execute();
        }

        public override void fireAcquisitionFinished(AcquisitionFinishedEventArgs args)
        {
            // Hands the arguments to the base class's OnAcquisitionFinished unchanged.
            base.OnAcquisitionFinished(args);
        }

        public override ICommandStack getCommandStack()
        {
            return null;
        }

        public Document getDocument()
        {
            return this;
        }

        public override IDocumentPart[] GetDocumentParts()
        {
            throw new System.NotImplementedException();
        }

        public override string getFileName()
        {
            // Only the last path segment is returned, for example "scan.sis" from "data\scan.sis".
            return Path.GetFileName(m_fileName);
        }

        public override string getFilePath()
        {
            // Path.GetFullPath resolves a relative name against the process's current directory,
            // so the same relative name gives a different result if that directory changes between
            // calls.
            return Path.GetFullPath(m_fileName);
        }

        public IMetadataStoreFactory GetMetadataStoreFactory()
        {
            throw new System.NotImplementedException();
        }

        public override IObjectStoreFactory GetObjectStoreFactory(DocumentStorageType storageType)
        {
            throw new System.NotImplementedException();
        }

        public override IObjectStoreDocumentPart GetObjectStoreDocumentPart(DocumentStorageType storageType)
        {
            throw new System.NotImplementedException();
        }

        public override void RemoveDocumentPart(IDocumentPart part)
        {
            throw new System.NotImplementedException();
        }

        public bool Save(IProgressMonitor monitor)
        {
            throw new System.NotImplementedException();
        }
    }
} // namespace
