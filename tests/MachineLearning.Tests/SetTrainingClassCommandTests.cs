using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using DeepLearningTrainer.commands;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The deep-learning trainer's undoable change of the training class of regions
    /// (009 SetTrainingClassCommand).
    /// </summary>
    [Collection("Browser")]
    public class SetTrainingClassCommandTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "dlclass-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public SetTrainingClassCommandTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.closeDocument(m_document);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private string[] Tags(long id)
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetTags(id).Select(t => t.Name).ToArray();
        }

        [Fact]
        public void AClassTagThatIsBothOldAndNewStaysOnTheRegionThroughUndoAndRedo()
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(2, 2, 4, 4), 0, 0) { FilterTags = new[] { "A" } };
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            long region = create.CreatedObjectId;

            var setClass = new SetTrainingClassCommand(m_document);
            setClass.SetObjectId(region);
            setClass.SetOldTagNames(new[] { "A", "B" });
            setClass.SetNewTagNames(new[] { "A" });
            Assert.True(setClass.execute());
            Assert.Contains("A", Tags(region));

            Assert.True(setClass.undo());
            Assert.Contains("A", Tags(region));
            Assert.True(setClass.redo());
            Assert.Contains("A", Tags(region));
        }
    }
}
