using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using imagecore.metadata;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The pixel classifier palette's undoable save of a training into the document's metadata
    /// (091 SaveTrainingMetadataCommand).
    /// </summary>
    [Collection("Browser")]
    public class SaveTrainingMetadataCommandTests : IDisposable
    {
        private readonly Document m_document;

        public SaveTrainingMetadataCommandTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 4));
            m_document = Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scope));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.releaseTemporaryDocument(m_document);
        }

        [Fact]
        public void UndoingTheSaveOfATrainingThatIsNotActiveRestoresItsPreviousContent()
        {
            var active = new RandomForestClassifierDescriptor("Nuclei", "<nuclei/>");
            var other = new RandomForestClassifierDescriptor("Cells", "<cells/>");
            Assert.True(RandomForestClassifierMetadata.Create(m_document, active));
            Assert.True(RandomForestClassifierMetadata.Create(m_document, other));
            Assert.True(RandomForestClassifierMetadata.UpdateActiveTraining(m_document, active.MetaDataId));

            // The user edits the other training and saves it, then undoes the save.
            var edited = new RandomForestClassifierDescriptor(other.MetaDataId, "Cells");
            edited.Restore("Cells", "<cells edited=\"true\"/>");
            var save = new SaveTrainingMetadataCommand(m_document, edited, false);
            Assert.True(save.execute());
            Assert.True(save.undo());

            using (IMetadataStore store = m_document.CreateMetadataStore())
            {
                MetadataEntry entry = store.GetMetadataById(other.MetaDataId, MetadataEntryParts.All);
                Assert.NotNull(entry);
                Assert.Equal("Cells", entry.Name);
                Assert.Equal("<cells/>", entry.StringValue);
            }
        }

        [Fact]
        public void UndoingTheDuplicationOfATrainingsObjectsRemovesTheCopiesLast()
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(1, 1, 2, 2), 0, 0) { FilterTags = new[] { "Nuclei - Cells" } };
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));

            var duplicate = new DuplicateClassObjectsCommand(m_document);
            duplicate.ClassDuplicationInfos.Add(new ClassDuplicationInfo("Copy - Cells", "Nuclei - Cells", new List<long> { create.CreatedObjectId }));
            Assert.True(duplicate.execute());

            var events = new List<ObjectEventArgs>();
            m_document.ObjectChanged += (s, e) => events.Add(e);
            Assert.True(duplicate.undo());

            // The copies get their tags back before they are removed, so nothing acts on them after.
            Assert.Equal(ObjectChangeType.Removed, events.Last().Change);
        }
    }
}
