using calnera.browser.ui;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Handles files dragged over or dropped onto the program. The handlers are asked in the order
    /// they were registered.
    /// </summary>
    public interface FileDragDropRequestHandler
    {
        /// <summary>Sets <see cref="FileDragRequest.Accept"/> when the handler takes the files.</summary>
        void handleFileDragRequest(FileDragRequest fileDragRequest);

        /// <summary>Marks the files it takes as <see cref="DroppedFile.Handled"/>.</summary>
        void handleFileDropRequest(FileDropRequest fileDropRequest);

        void initializeRequestHandler();
    }

    /// <summary>A plug-in that registers file drag and drop handlers.</summary>
    public interface IFileDragDropRequestHandlerPlugin
    {
        void registerFileDragDropRequestHandler(FileDragDropRegistry registry);
    }

    /// <summary>One dropped file or folder.</summary>
    public class DroppedFile
    {
        public DroppedFile(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; }

        /// <summary>Set by the handler that took the file, so no other handler takes it again.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>Files dragged over a viewer or the main window.</summary>
    public class FileDragRequest
    {
        public FileDragRequest(ViewerContext viewerContext, string[] filenames)
        {
            ViewerContext = viewerContext;
            Filenames = filenames ?? new string[0];
        }

        /// <summary>The viewer the files are over; null over the main window.</summary>
        public ViewerContext ViewerContext { get; }

        public string[] Filenames { get; }

        /// <summary>Whether the drop would be taken.</summary>
        public bool Accept { get; set; }
    }

    /// <summary>Files dropped onto a viewer or the main window.</summary>
    public class FileDropRequest
    {
        public FileDropRequest(ViewerContext viewerContext, string[] filenames)
        {
            ViewerContext = viewerContext;
            Files = System.Array.ConvertAll(filenames ?? new string[0], f => new DroppedFile(f));
        }

        /// <summary>The viewer the files were dropped onto; null for the main window.</summary>
        public ViewerContext ViewerContext { get; }

        public DroppedFile[] Files { get; }
    }
}
