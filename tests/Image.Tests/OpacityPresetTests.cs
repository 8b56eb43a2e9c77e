using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.opacity;
using Xunit;

namespace Image.Tests
{
    /// <summary>
    /// The opacity panel's presets: "Save Preset..." and "Manage Presets..." (WinForms dialogs;
    /// the panel itself is WPF and is followed through its code).
    /// </summary>
    public class OpacityPresetTests
    {
        /// <summary>The presets as the eve viewer keeps them: custom ones by name.</summary>
        private class Presets : IOpacityPresetProvider
        {
            public readonly List<AtfPreset> Custom = new List<AtfPreset>();
            public event EventHandler CustomPresetCollectionChanged;
            public IEnumerable<AtfPreset> DefaultPresets => new AtfPreset[0];
            public IEnumerable<AtfPreset> CustomPresets => Custom.OrderBy(p => p.Name).ToArray();
            public void DeleteCustomPreset(AtfPreset preset) => Custom.RemoveAll(p => p.Id == preset.Id);
            public void AddCustomPreset(AtfPreset preset)
            {
                DeleteCustomPreset(preset);
                Custom.Add(preset);
                CustomPresetCollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static AtfPreset Preset(string name) =>
            new AtfPreset { Id = Guid.NewGuid(), Name = name, AllowEdit = true, AllowDelete = true, SamplePoints = new[] { new PointF(0, 0), new PointF(1, 1) } };

        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void SavePreset_WarnsOfAnExistingName_AndRefusesAnEmptyOne()
        {
            var presets = new Presets();
            presets.Custom.Add(Preset("Bones"));
            using (var dialog = new AddPresetDialog("New Preset", presets.CustomPresets))
            {
                dialog.Show();
                ComboBox name = Find<ComboBox>(dialog, "cbName");
                Button add = Find<Button>(dialog, "bAdd");
                Label warning = Find<Label>(dialog, "lWarning");

                name.Text = "Bones";
                Assert.True(warning.Visible);
                Assert.True(add.Enabled);
                name.Text = "";
                Assert.False(add.Enabled);
                name.Text = "Vessels";
                Assert.False(warning.Visible);
                Assert.Equal("Vessels", dialog.PresetName);
            }
        }

        [Fact]
        public void ManagePresets_RenamesTheSelectedPreset_KeepingItsId()
        {
            var presets = new Presets();
            AtfPreset bones = Preset("Bones");
            presets.Custom.Add(Preset("Vessels"));
            presets.Custom.Add(bones);
            using (var manager = new PresetManager(presets))
            {
                manager.Show();
                ListBox list = Find<ListBox>(manager, "lbPresets");
                TextBox name = Find<TextBox>(manager, "tbName");
                Button save = Find<Button>(manager, "bSave");
                Assert.Equal(new[] { "Bones", "Vessels" }, list.Items.Cast<object>().Select(i => i.ToString()));
                // Nothing to save or delete before a preset is chosen.
                Assert.False(save.Enabled);

                list.SelectedIndex = 0;
                Assert.Equal("Bones", name.Text);
                name.Text = "Skeleton";
                save.PerformClick();

                Assert.Equal(new[] { "Skeleton", "Vessels" }, presets.CustomPresets.Select(p => p.Name));
                Assert.Equal(bones.Id, presets.CustomPresets.First().Id);
                Assert.Equal("Skeleton", list.SelectedItem.ToString());
            }
        }

        [Fact]
        public void ManagePresets_KeepsTheRenamedPresetSelected_WhenItsNameSortsElsewhere()
        {
            var presets = new Presets();
            AtfPreset bones = Preset("Bones");
            presets.Custom.Add(bones);
            presets.Custom.Add(Preset("Vessels"));
            using (var manager = new PresetManager(presets))
            {
                manager.Show();
                ListBox list = Find<ListBox>(manager, "lbPresets");
                TextBox name = Find<TextBox>(manager, "tbName");
                Button save = Find<Button>(manager, "bSave");

                list.SelectedIndex = 0;
                name.Text = "Wrist";
                save.PerformClick();

                Assert.Equal(new[] { "Vessels", "Wrist" }, list.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("Wrist", list.SelectedItem.ToString());
                Assert.Equal("Wrist", name.Text);
            }
        }
    }
}
