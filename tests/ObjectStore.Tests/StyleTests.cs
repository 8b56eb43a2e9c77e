using System;
using System.IO;
using System.Linq;
using System.Threading;
using calnera.objectstore;
using calnera.objectstore.sqlite;
using calnera.objectstore.styles;
using Xunit;

namespace ObjectStore.Tests
{
    public class StyleTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objstyle-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        [Fact]
        public void StoredTagRuleColoursOnlyTheObjectsOfItsTag()
        {
            FeatureTests.Registry();
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long tagged, other, tagId;
                var scope = new ScopeID(1);
                using (var commands = factory.CreateCommands())
                {
                    tagged = commands.InsertObject(new SegmentObject { Name = "a", Bounds = new ObjectBounds(0, 1, 0, 1, 0, 0, 0, 0), ScopeID = scope });
                    other = commands.InsertObject(new SegmentObject { Name = "b", Bounds = new ObjectBounds(2, 3, 2, 3, 0, 0, 0, 0), ScopeID = scope });
                    tagId = commands.FindCreateTag("nuclei", scope).Id;
                    commands.AddTag(new[] { tagged }, tagId);
                    var ruleStyle = new ObjectStyle { DynamicColoring = new DynamicColoringOptions { Mode = ObjectColoringMode.FixedColor, FixedColor = unchecked((int)0xff00ff00) } };
                    commands.InsertStyleRule(tagId, scope, ruleStyle.ToJson());
                }

                using (var commands = factory.CreateCommands())
                {
                    var rule = new BasicEngineRule(commands.GetTagStyleRules(tagId).Single());
                    using (var context = new RuleContext(new TestDocument(factory), false, new IEngineRule[] { rule }, new[] { "c" }))
                    {
                        var taggedStyle = new ObjectStyle();
                        var otherStyle = new ObjectStyle();
                        Assert.True(rule.Apply(context, commands.GetObject(tagged), taggedStyle, CancellationToken.None));
                        Assert.False(rule.Apply(context, commands.GetObject(other), otherStyle, CancellationToken.None));

                        Assert.Equal(unchecked((int)0xff00ff00), taggedStyle.Color.ARGB);
                        Assert.Equal(StyleColorKind.Simple, taggedStyle.Color.Kind);
                        Assert.False(otherStyle.HasProperty("c"));
                    }
                }
            }
        }
    }
}
