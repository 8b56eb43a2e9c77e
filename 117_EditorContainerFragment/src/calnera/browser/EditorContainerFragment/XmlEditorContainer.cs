/*
 * Specializes the editor container for XML by selecting Scintilla's XML lexer. It colours
 * attributes red, tags dark red, comments green, double-quoted strings blue and CDATA sections
 * gray. No keyword lists, extra margins or breakpoint support are configured.
 */
using System;
using ScintillaNET;
using System.Drawing;

namespace calnera.browser.EditorContainerFragment
{
    [System.ComponentModel.DesignerCategory("Generic")]
    public class XmlEditorContainer : EditorContainer
    {
        public XmlEditorContainer() : this("","")
        {
        }

        public XmlEditorContainer(string fileName, string labelName) : base(fileName, labelName)
        {
            // Configure the default style
            editor.Lexer = Lexer.Xml;

            editor.Styles[ScintillaNET.Style.Xml.Attribute].ForeColor = Color.FromArgb(255, 0, 0);
            editor.Styles[ScintillaNET.Style.Xml.Tag].ForeColor = Color.FromArgb(163, 21, 21);
            editor.Styles[ScintillaNET.Style.Xml.Comment].ForeColor = Color.FromArgb(0, 100, 21);
            editor.Styles[ScintillaNET.Style.Xml.DoubleString].ForeColor = Color.FromArgb(0, 0, 255);
            editor.Styles[ScintillaNET.Style.Xml.CData].ForeColor = Color.FromArgb(128, 128, 128);
        }
    }
}
