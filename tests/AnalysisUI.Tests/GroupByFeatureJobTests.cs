using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysisoperations.grouping;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// "Objects > Manage > Group by feature...": the shipped plug-ins offer the action (and the split
    /// segments action beside it), and its job puts each object into the group whose volume range
    /// holds it (by the object id feature), leaving out an empty group.
    /// </summary>
    public class GroupByFeatureJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "groupby-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "groupby-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments().Cast<Document>().ToArray())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), m_preferencesFile })
                File.Delete(file);
        }

        private static long Segment(Document document, Bounds2D bounds)
        {
            var create = new CreateSegmentCommand(document, new List<Geometry> { new RegionMaskGeometry(RegionMask.Full(bounds), 0) }, 0);
            Assert.True(document.executeCommand(create));
            return create.CreatedObjectId;
        }

        [Fact]
        public void ObjectsAreGroupedByTheirVolumeRange()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal("Group by feature...", BrowserUI.ActionManager.getAction("analysisuics.actions.GroupByFeature").label);
            Assert.Equal("Split Segments...", BrowserUI.ActionManager.getAction("imagefilterui.actions.objectShapeBasedSplit").label);

            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            long small = Segment(document, new Bounds2D(1, 1, 2, 2));
            long large = Segment(document, new Bounds2D(10, 10, 19, 19));

            var settings = new GroupByFeatureJobSettings
            {
                // the object id feature (the built-in one every host has)
                FeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(IdFeatureDescriptor.ID),
                GroupingDefinitions = new[]
                {
                    // ranges are half-open: the first object's id ends the first range
                    new FeatureGroupingJobDefinition { GroupName = "small", Start = 0, End = small + 0.5 },
                    new FeatureGroupingJobDefinition { GroupName = "medium", Start = small + 0.5, End = large - 0.5 },
                    new FeatureGroupingJobDefinition { GroupName = "large", Start = large - 0.5, End = large + 1000 },
                },
                CreateGroups = true,
            };
            var factory = document.GetObjectStoreFactory(false);
            var job = new GroupByFeatureJob(document, factory.GetScopeID(document.ImageContainer.DefaultImage), factory,
                FeatureRegistry.Instance.StorageProvider.GetFeatureStoreFactory(document, false), new[] { small, large }, settings);

            Assert.Equal(JobResult.Succeeded, job.run(new NullProgressMonitor()));

            Assert.Equal(new[] { small }, settings.GroupingDefinitions[0].ChildIds);
            Assert.Empty(settings.GroupingDefinitions[1].ChildIds);
            Assert.Equal(new[] { large }, settings.GroupingDefinitions[2].ChildIds);
            long[] groups = job.Runner.CreatedGroupIds;
            Assert.Equal(0, groups[1]);
            using (var commands = factory.CreateCommands())
            {
                Assert.Equal("small", commands.GetObject(groups[0]).Name);
                Assert.Equal("large", commands.GetObject(groups[2]).Name);
            }
        }
    }
}
