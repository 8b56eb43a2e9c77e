using System;
using System.IO;
using BrowserControls;
using calnera.browser.ui;
using Xunit;

namespace Controls.Tests
{
    public class SaveDialogPartTests
    {
        private static string Target(string extension) =>
            Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N") + extension);

        [Fact]
        public void FilterEntryAndTargetExtensionFollowEachOther()
        {
            var part = new SaveDialogPart { Filter = "PNG (*.png)|*.png|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg" };
            part.TargetPath = Target(".jpeg");
            Assert.Equal(2, part.FilterIndex);

            part.FilterIndex = 1;
            Assert.Equal(".png", Path.GetExtension(part.TargetPath));
            Assert.Null(part.Status);
        }

        [Fact]
        public void AnExtensionTheFilterDoesNotNameIsAnErrorUnlessNotChecked()
        {
            var part = new SaveDialogPart { Filter = "PNG (*.png)|*.png" };
            part.TargetPath = Target(".txt");
            Assert.Equal(StatusType.Error, part.Status.Type);

            part.DialogOptions = SaveDialogOption.NoExtensionCheck;
            part.TargetPath = Target(".txt");
            Assert.Null(part.Status);

            // An entry for all files takes any extension.
            var all = new SaveDialogPart { Filter = "PNG (*.png)|*.png|All files (*.*)|*.*" };
            all.TargetPath = Target(".txt");
            Assert.Null(all.Status);
            Assert.Equal(2, all.FilterIndex);
        }

        [Fact]
        public void RelativeTargetIsRefusedWhenDisallowed()
        {
            var part = new SaveDialogPart(SaveDialogOption.DisallowRelativeTarget);
            part.TargetFile = "result.png";
            part.TargetPath = "result.png";
            Assert.Equal(StatusType.Error, part.Status.Type);
        }
    }
}
