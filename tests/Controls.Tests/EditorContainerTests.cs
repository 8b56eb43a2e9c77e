using System.Reflection;
using System.Windows.Forms;
using calnera.browser.EditorContainerFragment;
using Xunit;

namespace Controls.Tests
{
    public class EditorContainerTests
    {
        private static void Type(Control editor, string text)
        {
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char c in text)
                onKeyPress.Invoke(editor, new object[] { new KeyPressEventArgs(c) });
        }

        [Fact]
        public void PythonEditorClosesBracketsAndIndentsAfterAColon()
        {
            using (var form = new Form())
            {
                var container = new PythonEditorContainer();
                container.Parent = form;
                form.Show();

                Type(container.Editor, "if x:\r");
                Assert.Equal("if x:\n  ", container.Text);

                Type(container.Editor, "f(");
                Assert.Equal("if x:\n  f()", container.Text);
                Assert.Equal(10, container.CurrentPosition);

                // Typing the closer the editor added steps over it.
                Type(container.Editor, ")");
                Assert.Equal("if x:\n  f()", container.Text);
                Assert.Equal(11, container.CurrentPosition);
                form.Close();
            }
        }
    }
}
