using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.preferences;
using Xunit;

namespace Host.Tests
{
    public class PreferencesTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "host-prefs-" + Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(m_file);
        }

        [Fact]
        public void ValuesPersistAndChangesAreHeardOnEveryNodeOfThePath()
        {
            FilePreferencesService service = new FilePreferencesService(m_file);
            IPreferencesNode node = service.getPreferences("module").getPreferencesNode("a/b");
            List<string> heard = new List<string>();
            service.getPreferencesRootNode("module").getPreferencesNode("a/b").Changed += (s, e) => heard.Add(e.Key);

            node.setDouble("d", 0.1);
            node.setStringArray("list", new[] { "x", "y" });
            node.setString("text", "broken");

            IPreferencesNode reread = new FilePreferencesService(m_file).getPreferencesRootNode("module").getPreferencesNode("a").getPreferencesNode("b");
            Assert.Equal(0.1, reread.getDouble("d", 0));
            Assert.Equal(new[] { "x", "y" }, reread.getStringArray("list", null));
            // A stored text that does not parse gives the default.
            Assert.Equal(7, reread.getInt32("text", 7));
            Assert.Equal(new[] { "d", "list", "text" }, heard);
        }

        [Fact]
        public void ChildNodesOfOneNameArePersistedInOrderAndRemovedWithTheirValues()
        {
            IPreferencesNode root = new FilePreferencesService(m_file).getPreferencesRootNode("hub");
            root.AddChild("Server").setString("Guid", "1");
            root.AddChild("Server").setString("Guid", "2");
            root.AddChild("Other");

            IPreferencesNode reread = new FilePreferencesService(m_file).getPreferencesRootNode("hub");
            Assert.Equal(new[] { "1", "2" }, reread.GetChildren("Server").Select(n => n.getString("Guid")));
            Assert.Equal("1", reread.GetFirstChild("Server").getString("Guid"));
            Assert.Null(reread.GetFirstChild("Other").getString("Guid"));

            reread.RemoveChild(reread.GetChildren("Server").Single(n => n.getString("Guid") == "1"));
            IPreferencesNode after = new FilePreferencesService(m_file).getPreferencesRootNode("hub");
            Assert.Equal(new[] { "2" }, after.GetChildren("Server").Select(n => n.getString("Guid")));
            // A node of another parent is not this node's child.
            Assert.Throws<ArgumentException>(() => after.GetFirstChild("Other").RemoveChild(after.GetFirstChild("Server")));
        }

        private class RecordingPage : PreferencePage
        {
            public readonly List<string> Calls = new List<string>();
            private readonly string m_path;

            public RecordingPage(string path) { m_path = path; }
            public Control getPreferencePageControl() { Calls.Add("control"); return new Panel(); }
            public string getPreferencePagePath() { return m_path; }
            public void onPreferencePageApply() { Calls.Add("apply"); }
            public void onPreferencePageClose() { Calls.Add("close"); }
        }

        [Fact]
        public void OkAppliesTheShownPagesBeforeClosingThem()
        {
            RecordingPage shown = new RecordingPage("Viewers/Scalebar"), other = new RecordingPage("Other");
            using (PreferencesDialog dialog = new PreferencesDialog(new PreferencePage[] { other, shown }, shown))
            {
                Button ok = dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK");
                dialog.Shown += (s, e) => ok.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            }

            Assert.Equal(new[] { "control", "apply", "close" }, shown.Calls);
            Assert.Empty(other.Calls);
        }
    }
}
