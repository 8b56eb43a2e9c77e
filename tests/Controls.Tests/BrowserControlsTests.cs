using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;
using BrowserControls.SegmentedControl;
using Xunit;

namespace Controls.Tests
{
    public class BrowserControlsTests
    {
        private class WheelComboBox : SafeComboBox
        {
            public void Wheel(int delta) => OnMouseWheel(new HandledMouseEventArgs(MouseButtons.None, 0, 5, 5, delta));
        }

        [Fact]
        public void SafeComboBoxAndEnterValueControlOnAForm()
        {
            using (var form = new Form { Size = new Size(300, 200) })
            {
                var combo = new WheelComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(new object[] { "one", "two", "three" });
                var anchor = new Button { Location = new Point(0, 40) };
                form.Controls.Add(combo);
                form.Controls.Add(anchor);
                form.Show();
                Application.DoEvents();

                int changes = 0;
                combo.SelectedIndexChanged += (s, e) => changes++;
                combo.SelectedIndex = 1;
                Assert.Equal(1, changes);

                // The wheel over the closed box must not move the selection.
                combo.Wheel(-120);
                combo.Wheel(120);
                Assert.Equal(1, combo.SelectedIndex);
                Assert.Equal(1, changes);

                var edit = new EnterValueControl();
                var popup = new PopupControl.Popup(edit);
                edit.ParentPopup = popup;
                bool closed = false;
                popup.Closed += (s, e) => closed = true;
                popup.Show(anchor, anchor.ClientRectangle);
                Application.DoEvents();
                edit.TextBox.Text = "42";
                var apply = edit.Controls.OfType<TableLayoutPanel>().Single()
                    .Controls.OfType<Button>().Single(b => b.Text == "Apply");
                apply.PerformClick();
                Application.DoEvents();

                Assert.True(closed);
                Assert.Equal(DialogResult.OK, edit.DialogResult);
                Assert.Equal("42", edit.TextBox.Text);
                form.Close();
            }
        }

        [Fact]
        public void CancelLeavesTheEnteredValueUnapplied()
        {
            using (var form = new Form())
            {
                form.Show();
                var edit = new EnterValueControl();
                var popup = new PopupControl.Popup(edit);
                edit.ParentPopup = popup;
                popup.Show(form, form.ClientRectangle);
                Application.DoEvents();
                edit.TextBox.Text = "7";
                edit.Controls.OfType<TableLayoutPanel>().Single()
                    .Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
                Application.DoEvents();
                Assert.False(popup.Visible);
                Assert.Equal(DialogResult.Cancel, edit.DialogResult);
            }
        }

        private class FixedPart : StatusDialogPart
        {
            public override StatusDialogLayoutInfo LayoutInfo => new StatusDialogLayoutInfo();
            public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo fullLayoutInfo) { }
        }

        private class Panel2 : StatusDialogPanel { }

        [Fact]
        public void PanelWorstStatusSkipsDisabledParts()
        {
            var panel = new Panel2();
            var warn = new FixedPart();
            var error = new FixedPart();
            panel.AddPart(warn);
            panel.AddPart(error);

            warn.UpdateStatus(Status.Warning("w"));
            error.UpdateStatus(Status.Error("e"));
            Assert.Equal(StatusType.Error, panel.WorstStatus.Type);

            // Disabling clears the part's status, so only the warning remains.
            error.Enabled = false;
            Assert.Equal(StatusType.Warning, panel.WorstStatus.Type);
        }

        [Theory]
        [InlineData(".sis", null, null)]
        [InlineData(".czi", FileSaveCapabilities.VolumeFusion, StatusType.Error)]
        [InlineData(".SIS", FileSaveCapabilities.BleachCorrection, StatusType.Error)]
        [InlineData(".sis", FileSaveCapabilities.BleachCorrection, null)]
        public void SaveFilePartChecksTheFormatCapability(string extension, FileSaveCapabilities? required, StatusType? expected)
        {
            var part = new SaveFileDialogPart { RequiredFileSaveCapability = required };
            part.Path = Path.Combine(Path.GetTempPath(), "controls-" + Guid.NewGuid().ToString("N") + extension);
            Assert.Equal(expected, part.Status?.Type);
        }

        [Fact]
        public void SaveFilePartWarnsOnExistingAndRejectsBlankPath()
        {
            var file = Path.GetTempFileName();
            try
            {
                var part = new SaveFileDialogPart();
                part.Path = file;
                Assert.Equal(StatusType.Warning, part.Status.Type);
                part.Path = "";
                Assert.Equal(StatusType.Error, part.Status.Type);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SegmentedControlKeepsOneSelection()
        {
            var control = new SegmentedControl { Size = new Size(120, 20) };
            control.Segments.Add(new Segment { Label = "A", Width = 40 });
            control.Segments.Add(new Segment { Label = "B", Width = 40 });
            control.Segments.Add(new Segment { Label = "C", Width = 40 });
            var seen = new System.Collections.Generic.List<(int, int)>();
            control.SelectionChanged += (s, a) => seen.Add((a.OldSelectionIndex, a.NewSelectionIndex));

            control.SelectedIndex = 0;
            control.Segments[2].Selected = true;
            control.SelectedIndex = -1;

            Assert.Equal(new[] { (-1, 0), (0, 2), (2, -1) }, seen);
            Assert.False(control.Segments.Any(x => x.Selected));
            Assert.Same(control.Segments[1], control.FindSegmentAt(new Point(50, 10)));
        }

        [Fact]
        public void SplitControlSelectsClickedPanelAndKeepsItWithinRange()
        {
            var split = new BrowserControls.SplitControl.SplitControl { Size = new Size(200, 200) };
            split.Dimension = new Size(2, 2);
            Assert.Equal(4, split.Panels.Length);

            BrowserControls.SplitControl.SubPanel newSelection = null;
            split.SelectedPanelChanged += (s, a) => newSelection = a.NewSelection;
            split.Panels[3].Selected = true;
            Assert.Same(split.Panels[3], split.SelectedPanel);
            Assert.Same(split.Panels[3], newSelection);
            Assert.False(split.Panels[0].Selected);

            // Shrinking below the selected index moves the selection back to panel 0.
            split.Dimension = new Size(1, 1);
            Assert.Single(split.Panels);
            Assert.Same(split.Panels[0], split.SelectedPanel);
            Assert.True(split.Panels[0].Selected);
        }

        [Fact]
        public void InfoPanelDrawsItsMessageWithTheStylesIcon()
        {
            foreach (InfoPanelMessageStyle style in new[] { InfoPanelMessageStyle.Error, InfoPanelMessageStyle.Warning, InfoPanelMessageStyle.Info })
                using (var panel = new InfoPanel { Size = new Size(300, 60), HeaderText = "Import", MessageText = "The folder does not exist.", MessageStyle = style })
                using (var bitmap = new Bitmap(300, 60))
                    panel.DrawToBitmap(bitmap, new Rectangle(0, 0, 300, 60));
        }

        [Fact]
        public void ImageButtonKeepsAnOwnedImageThatIsAssignedAgain()
        {
            using (var image = new Bitmap(16, 16))
            using (var button = new ImageButton { OwnsImages = true, Size = new Size(20, 20) })
            using (var bitmap = new Bitmap(20, 20))
            {
                button.ImageNormal = image;
                button.ImageNormal = image;
                button.DrawToBitmap(bitmap, new Rectangle(0, 0, 20, 20));
                Assert.Equal(16, image.Width);
            }
        }

        [Fact]
        public void ClearingTheSegmentsClearsTheSelection()
        {
            var control = new SegmentedControl { Size = new Size(120, 20) };
            control.Segments.Add(new Segment { Label = "A", Width = 40 });
            control.Segments.Add(new Segment { Label = "B", Width = 40 });
            control.SelectedIndex = 1;

            control.Segments.Clear();

            Assert.Equal(-1, control.SelectedIndex);
            Assert.Null(control.SelectedSegment);
        }

        [Fact]
        public void SvgDrawnAtItsOwnHeightKeepsItsWidth()
        {
            var svg = SvgSupport.CreateSvgDocument(System.Text.Encoding.UTF8.GetBytes(
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"10\" height=\"20\"><rect width=\"10\" height=\"20\"/></svg>"));
            using (Bitmap bitmap = SvgSupport.GetBitmapFromSVG(svg, new Size(40, 20)))
                Assert.Equal(new Size(10, 20), bitmap.Size);
        }
    }
}
