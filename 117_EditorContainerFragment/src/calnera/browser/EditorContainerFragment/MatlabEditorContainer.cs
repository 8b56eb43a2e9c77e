/*
 * Configures the editor container with folding enabled, light gray and violet brace highlighting,
 * red unmatched braces, four-column indent and tab width, and invisible whitespace, all applied
 * over the base constructor's defaults.
 */
using ScintillaNET;
using System.Drawing;

namespace calnera.browser.EditorContainerFragment
{
    public class MatlabEditorContainer : EditorContainer
    {
        public MatlabEditorContainer() : this("", "")
        {
        }

        public MatlabEditorContainer(string fileName, string labelName) : base(fileName, labelName)
        {
            editor.SetProperty("fold", "1");

            editor.Styles[Style.BraceLight].BackColor = Color.LightGray;
            editor.Styles[Style.BraceLight].ForeColor = Color.BlueViolet;
            editor.Styles[Style.BraceBad].ForeColor = System.Drawing.Color.Red; 

            editor.IndentWidth = 4;
            editor.TabWidth = 4;

            editor.ViewWhitespace = WhitespaceMode.Invisible;
        }
    }
}
