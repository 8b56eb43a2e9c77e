// Stand-in for ScintillaNET: the enums, style and marker numbers and event arguments the calnera
// editors use, with Scintilla's values.
using System;
using System.Drawing;

namespace ScintillaNET
{
    public enum Lexer { Container = 0, Null = 1, Python = 2, Xml = 5 }

    public enum MarginType { Symbol = 0, Number = 1, Text = 4 }

    public enum MarginCursor { Arrow = 2, ReverseArrow = 7 }

    public enum MarkerSymbol
    {
        Circle = 0, Arrow = 2, VLine = 9, LCorner = 10, TCorner = 11, BoxPlus = 12,
        BoxPlusConnected = 13, BoxMinus = 14, BoxMinusConnected = 15
    }

    [Flags]
    public enum AutomaticFold { None = 0, Show = 1, Click = 2, Change = 4 }

    public enum WhitespaceMode { Invisible = 0, VisibleAlways = 1, VisibleAfterIndent = 2, VisibleOnlyInIndent = 3 }

    public enum IndentView { None = 0, Real = 1, LookForward = 2, LookBoth = 3 }

    public enum WrapIndentMode { Fixed = 0, Same = 1, Indent = 2 }

    public enum Order { Presorted = 0, PerformSort = 1, Custom = 2 }

    public enum IndicatorStyle { Plain = 0, StraightBox = 8 }

    [Flags]
    public enum SearchFlags { None = 0, WholeWord = 2, MatchCase = 4 }

    [Flags]
    public enum UpdateChange { Content = 1, Selection = 2, VScroll = 4, HScroll = 8 }

    public class Style
    {
        public const int Default = 32;
        public const int BraceLight = 34;
        public const int BraceBad = 35;

        public static class Xml
        {
            public const int Tag = 1;
            public const int Attribute = 3;
            public const int DoubleString = 6;
            public const int Comment = 9;
            public const int CData = 17;
        }

        public string Font { get; set; } = "Verdana";
        public float Size { get; set; } = 8;
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.White;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool FillLine { get; set; }

        internal void CopyFrom(Style other)
        {
            Font = other.Font;
            Size = other.Size;
            ForeColor = other.ForeColor;
            BackColor = other.BackColor;
            Bold = other.Bold;
            Italic = other.Italic;
            FillLine = other.FillLine;
        }
    }

    public class Margin
    {
        public int Width { get; set; }
        public MarginType Type { get; set; }
        public uint Mask { get; set; }
        public bool Sensitive { get; set; }
        public MarginCursor Cursor { get; set; }
    }

    public class Marker
    {
        public const int FolderEnd = 25;
        public const int FolderOpenMid = 26;
        public const int FolderMidTail = 27;
        public const int FolderTail = 28;
        public const int FolderSub = 29;
        public const int Folder = 30;
        public const int FolderOpen = 31;
        public const uint MaskFolders = 0xFE000000;

        public MarkerSymbol Symbol { get; set; }
        public Color ForeColor { get; private set; } = Color.Black;
        public Color BackColor { get; private set; } = Color.White;

        public void SetForeColor(Color color) => ForeColor = color;
        public void SetBackColor(Color color) => BackColor = color;
    }

    public class Indicator
    {
        public IndicatorStyle Style { get; set; }
        public bool Under { get; set; }
        public Color ForeColor { get; set; }
        public int OutlineAlpha { get; set; }
        public int Alpha { get; set; }
    }

    public class CharAddedEventArgs : EventArgs
    {
        public CharAddedEventArgs(int ch) { Char = ch; }
        public int Char { get; }
    }

    public class InsertCheckEventArgs : EventArgs
    {
        public InsertCheckEventArgs(int position, string text) { Position = position; Text = text; }
        public int Position { get; }
        public string Text { get; set; }
    }

    public class ModificationEventArgs : EventArgs
    {
        public ModificationEventArgs(int position, string text) { Position = position; Text = text; }
        public int Position { get; }
        public string Text { get; }
    }

    public class UpdateUIEventArgs : EventArgs
    {
        public UpdateUIEventArgs(UpdateChange change) { Change = change; }
        public UpdateChange Change { get; }
    }

    public class MarginClickEventArgs : EventArgs
    {
        public MarginClickEventArgs(int margin, int position) { Margin = margin; Position = position; }
        public int Margin { get; }
        public int Position { get; }
    }
}
