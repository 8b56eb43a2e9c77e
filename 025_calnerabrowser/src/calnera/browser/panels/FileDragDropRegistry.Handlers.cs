using System.Collections.Generic;
using System.IO;
using calnera.browser.runtime;

namespace calnera.browser.ui
{
    /// <summary>
    /// The drag and drop handlers the plug-ins register. While one is registered, dropped files go
    /// to the handlers instead of being opened as documents.
    /// </summary>
    public partial class FileDragDropRegistry
    {
        /// <summary>Id of the extension point the drag and drop handler plug-ins are asked on.</summary>
        public const string ExtensionPointId = "calnera.browser.filedragdrop";

        private List<FileDragDropRequestHandler> m_handlers;

        private IExtensionRegistry m_collectedFrom;

        /// <summary>
        /// The registered handlers; the plug-ins are asked for theirs on first use, and again once
        /// the program runs other plug-ins.
        /// </summary>
        public IList<FileDragDropRequestHandler> Handlers
        {
            get
            {
                IExtensionRegistry registry = Browser.ExtensionRegistry;
                if (m_handlers == null || !ReferenceEquals(m_collectedFrom, registry))
                {
                    m_handlers = new List<FileDragDropRequestHandler>();
                    m_collectedFrom = registry;
                    ExtensionHelper.InitExtensions<IFileDragDropRequestHandlerPlugin>(ExtensionPointId, p => p.registerFileDragDropRequestHandler(this));
                }
                return m_handlers.AsReadOnly();
            }
        }

        public void registerFileDragDropRequestHandler(FileDragDropRequestHandler handler)
        {
            // The plug-ins' handlers are collected first, so this one is kept with them.
            if (Handlers != null && handler != null && !m_handlers.Contains(handler))
                m_handlers.Add(handler);
        }

        /// <summary>Whether a drop of the files would be taken: by a handler, or opened when none is registered.</summary>
        public bool HandleFileDragRequest(ViewerContext viewerContext, string[] filenames)
        {
            if (filenames == null || filenames.Length == 0)
                return false;
            if (Handlers.Count == 0)
                return true;
            FileDragRequest request = new FileDragRequest(viewerContext, filenames);
            foreach (FileDragDropRequestHandler handler in Handlers)
                handler.handleFileDragRequest(request);
            return request.Accept;
        }

        /// <summary>
        /// Files dropped onto the main window (no viewer) or a viewer: the handlers take them, else
        /// each file is opened as a document.
        /// </summary>
        public void HandleFileDropRequest(ViewerContext viewerContext, string[] filenames)
        {
            if (filenames == null || DispatchFileDrop(viewerContext, filenames))
                return;
            foreach (string file in filenames)
            {
                if (File.Exists(file))
                    Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(file, new ViewerContextReference(viewerContext)));
            }
        }

        /// <summary>Gives the drop to the registered handlers; false when there are none.</summary>
        private bool DispatchFileDrop(ViewerContext viewerContext, string[] filenames)
        {
            if (Handlers.Count == 0)
                return false;
            // Without a viewer the handlers get a viewer context showing no document.
            FileDropRequest request = new FileDropRequest(viewerContext ?? new ViewerContext(), filenames);
            foreach (FileDragDropRequestHandler handler in Handlers)
                handler.handleFileDropRequest(request);
            return true;
        }
    }
}
