using System;
using System.IO;
using System.Threading;
using calnera.objectstore;
using calnera.objectstore.sqlite;
using calnera.objectstore.styles;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// The preview the object style dialog (082) hands the style engine (034) while rules are edited: one rule per edited
    /// style, for the selection under a new tag or for an existing tag, the first that applies wins and nothing after it.
    /// </summary>
    public class StylePreviewTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "stylepreview-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        private static ObjectStyle Colour(uint argb) => new ObjectStyle { Color = new StyleColor(unchecked((int)argb)) };

        [Fact]
        public void SelectionRuleComesBeforeTagRuleAndThePreviewHidesLaterRules()
        {
            FeatureTests.Registry();
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long selected, tagged, neither;
                var scope = new ScopeID(1);
                using (var commands = factory.CreateCommands())
                {
                    selected = commands.InsertObject(new SegmentObject { Name = "a", Bounds = new ObjectBounds(0, 1, 0, 1, 0, 0, 0, 0), ScopeID = scope });
                    tagged = commands.InsertObject(new SegmentObject { Name = "b", Bounds = new ObjectBounds(2, 3, 2, 3, 0, 0, 0, 0), ScopeID = scope });
                    neither = commands.InsertObject(new SegmentObject { Name = "c", Bounds = new ObjectBounds(4, 5, 4, 5, 0, 0, 0, 0), ScopeID = scope, Color = unchecked((int)0xff0000ff) });
                    commands.AddTag(new[] { selected, tagged }, commands.FindCreateTag("nuclei", scope).Id);
                }

                var preview = new MultiPreviewRule("Object Style Editor", new IEngineRule[]
                {
                    new PreviewRule(Colour(0xffff0000), new[] { selected }),
                    new PreviewRule(Colour(0xff00ff00), "nuclei"),
                }, true);
                using (var commands = factory.CreateCommands())
                using (var context = new RuleContext(new TestDocument(factory), false, new IEngineRule[] { preview }, new[] { "c" }))
                {
                    ObjectStyle Style(long id)
                    {
                        var style = new ObjectStyle();
                        // The preview ends the chain for every object, so the stored rules behind it are not asked.
                        Assert.True(preview.Apply(context, commands.GetObject(id), style, CancellationToken.None));
                        return style;
                    }

                    // Selected and tagged: the selection's rule comes first.
                    Assert.Equal(unchecked((int)0xffff0000), Style(selected).Color.ARGB);
                    Assert.Equal(unchecked((int)0xff00ff00), Style(tagged).Color.ARGB);
                    // An object no edited rule takes shows its own colour, not that of a stored rule.
                    Assert.Equal(unchecked((int)0xff0000ff), Style(neither).Color.ARGB);
                }
            }
        }
    }
}
