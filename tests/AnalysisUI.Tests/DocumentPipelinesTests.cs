using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysisui.documents;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The pipelines kept inside a document: saving them into its metadata, deleting one, and undoing
    /// the delete through the document's command stack.
    /// </summary>
    public class DocumentPipelinesTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "pipelines-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
            {
                foreach (var l in Browser.DocumentHandler.getDocumentLocks(d))
                    l.Release();
                Browser.DocumentHandler.closeDocument(d);
            }
            File.Delete(m_file);
        }

        // A pipeline as the analysis writes it (an empty one is enough here).
        private const string Xml = "<Pipeline />";

        private Document NewDocument()
        {
            // The image container the program gives its .sis documents (it says what may be changed).
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            return Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        private static string[] Stored(Document document) => PipelineMetadata.Load(document).Select(p => p.Name).OrderBy(n => n).ToArray();

        private static string[] Listed(DocumentPipelines pipelines) => pipelines.Pipelines.Select(p => p.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void Added_pipelines_are_stored_in_the_document_and_deleting_or_adding_is_undone()
        {
            Document document = NewDocument();
            DocumentPipelines pipelines = DocumentPipelines.GetInstance(document);

            // Adding saves at once (as a command); a taken name gets a number.
            PipelineDescriptor cells = pipelines.AddNewPipeline("cells", Xml, true);
            Assert.Equal(cells.PipelineId, PipelineMetadata.GetActivePipelineId(document));
            pipelines.AddNewPipeline("cells", Xml, true);
            Assert.Equal(new[] { "cells", "cells 2" }, Stored(document));
            Assert.Equal(new[] { "cells", "cells 2" }, Listed(pipelines));
            Assert.NotEqual(PipelineMetadata.INVALID_ID, cells.PipelineId);
            Assert.False(cells.IsDirty);

            // Deleting a stored pipeline is a command too; undo stores it again.
            Assert.True(pipelines.DeletePipeline(cells));
            Assert.Equal(new[] { "cells 2" }, Stored(document));
            Assert.Equal(new[] { "cells 2" }, Listed(pipelines));
            Assert.True(CommandStack.Of(document).undo());
            Assert.Equal(new[] { "cells", "cells 2" }, Stored(document));
            Assert.Equal(new[] { "cells", "cells 2" }, Listed(pipelines));

            // Undoing the second add takes that pipeline out of the document again.
            Assert.True(CommandStack.Of(document).undo());
            Assert.Equal(new[] { "cells" }, Stored(document));
            Assert.Equal(new[] { "cells" }, Listed(pipelines));
        }
    }
}
