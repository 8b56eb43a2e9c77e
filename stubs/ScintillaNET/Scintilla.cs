// Stand-in for ScintillaNET's Scintilla editor control, built on the WinForms RichTextBox: text,
// caret, selection, undo, clipboard, target search, brace matching, line markers and the editing
// events (character added, insert check, delete, UI update, save point) work on the text box.
// Lexing, folding, margins, indicators and auto-completion lists are kept as settings only: the
// stand-in draws plain text in the default style's font.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : RichTextBox
    {
        private readonly Dictionary<int, uint> m_lineMarkers = new Dictionary<int, uint>();
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();
        private readonly string[] m_keywords = new string[9];
        private bool m_leftSavePoint;
        private bool m_inserting;

        public Scintilla()
        {
            AcceptsTab = true;
            DetectUrls = false;
            WordWrap = false;
            Styles = new StyleCollection();
            Margins = new ItemCollection<Margin>(5);
            Markers = new ItemCollection<Marker>(32);
            Indicators = new ItemCollection<Indicator>(36);
            Lines = new LineCollection(this);
        }

        public event EventHandler<CharAddedEventArgs> CharAdded;
        public new event EventHandler<ModificationEventArgs> Delete;
        public event EventHandler<InsertCheckEventArgs> InsertCheck;
        public event EventHandler<UpdateUIEventArgs> UpdateUI;
        public event EventHandler<EventArgs> SavePointLeft;
        public event EventHandler<MarginClickEventArgs> MarginClick;

        public StyleCollection Styles { get; }
        public ItemCollection<Margin> Margins { get; }
        public ItemCollection<Marker> Markers { get; }
        public ItemCollection<Indicator> Indicators { get; }
        public new LineCollection Lines { get; }

        public Lexer Lexer { get; set; }
        public AutomaticFold AutomaticFold { get; set; }
        public int IndentWidth { get; set; }
        public int TabWidth { get; set; } = 8;
        public WhitespaceMode ViewWhitespace { get; set; }
        public IndentView IndentationGuides { get; set; }
        public WrapIndentMode WrapIndentMode { get; set; }
        public bool AutoCChooseSingle { get; set; }
        public Order AutoCOrder { get; set; }
        public bool AutoCIgnoreCase { get; set; }
        public bool AutoCAutoHide { get; set; } = true;
        public int IndicatorCurrent { get; set; }
        public int TargetStart { get; set; }
        public int TargetEnd { get; set; }
        public SearchFlags SearchFlags { get; set; }

        /// <summary>The words last offered for completion, as AutoCShow got them.</summary>
        public string AutoCList { get; private set; }

        /// <summary>The two highlighted braces, -1 for none.</summary>
        public int[] HighlightedBraces { get; private set; } = { -1, -1 };

        public int CurrentPosition
        {
            get { return SelectionStart + SelectionLength; }
            set { SetSelection(AnchorPosition, value); }
        }

        public int AnchorPosition
        {
            get { return SelectionStart; }
            set { SetSelection(value, CurrentPosition); }
        }

        public int SelectionEnd
        {
            get { return SelectionStart + SelectionLength; }
            set { SetSelection(SelectionStart, value); }
        }

        private void SetSelection(int anchor, int caret)
        {
            int start = Math.Max(0, Math.Min(anchor, caret));
            Select(start, Math.Min(TextLength, Math.Max(anchor, caret)) - start);
        }

        public void SetProperty(string name, string value) => m_properties[name] = value;

        public void SetKeywords(int set, string keywords) => m_keywords[set] = keywords;

        public void StyleResetDefault() => Styles[Style.Default].CopyFrom(new Style());

        /// <summary>Copies the default style to every style and shows the text in its font.</summary>
        public void StyleClearAll()
        {
            Style defaultStyle = Styles[Style.Default];
            for (int i = 0; i < Styles.Count; i++)
            {
                if (i != Style.Default)
                    Styles[i].CopyFrom(defaultStyle);
            }
            Font = new Font(defaultStyle.Font, defaultStyle.Size,
                (defaultStyle.Bold ? FontStyle.Bold : FontStyle.Regular) | (defaultStyle.Italic ? FontStyle.Italic : FontStyle.Regular));
            ForeColor = defaultStyle.ForeColor;
            BackColor = defaultStyle.BackColor;
        }

        public void SetSavePoint()
        {
            Modified = false;
            m_leftSavePoint = false;
        }

        public void EmptyUndoBuffer() => ClearUndo();

        public void GotoPosition(int position)
        {
            Select(Math.Max(0, Math.Min(position, TextLength)), 0);
            ScrollToCaret();
        }

        public int GetCharAt(int position)
        {
            string text = Text;
            return position >= 0 && position < text.Length ? text[position] : 0;
        }

        public string GetTextRange(int position, int length)
        {
            string text = Text;
            int start = Math.Max(0, Math.Min(position, text.Length));
            int end = Math.Max(start, Math.Min(position + length, text.Length));
            return text.Substring(start, end - start);
        }

        /// <summary>Inserts at a position (-1: the caret) and leaves the caret where it was, moved
        /// on by the insert when the insert lies before it.</summary>
        public void InsertText(int position, string text)
        {
            int selectionStart = SelectionStart, selectionLength = SelectionLength;
            if (position < 0)
                position = selectionStart;
            m_inserting = true;
            try
            {
                Select(position, 0);
                SelectedText = text;
            }
            finally
            {
                m_inserting = false;
            }
            if (selectionStart > position)
                selectionStart += text.Length;
            Select(selectionStart, selectionLength);
        }

        public void DeleteRange(int position, int length)
        {
            string removed = GetTextRange(position, length);
            int selectionStart = SelectionStart;
            Select(position, removed.Length);
            SelectedText = string.Empty;
            Select(selectionStart > position ? Math.Max(position, selectionStart - removed.Length) : selectionStart, 0);
            if (removed.Length > 0)
                Delete?.Invoke(this, new ModificationEventArgs(position, removed));
        }

        public int WordStartPosition(int position, bool onlyWordCharacters)
        {
            string text = Text;
            position = Math.Max(0, Math.Min(position, text.Length));
            if (position == 0)
                return 0;
            bool word = IsWordChar(text[position - 1]);
            if (onlyWordCharacters && !word)
                return position;
            while (position > 0 && IsWordChar(text[position - 1]) == word && (word || !char.IsWhiteSpace(text[position - 1])))
                position--;
            return position;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        public int LineFromPosition(int position) => GetLineFromCharIndex(Math.Max(0, Math.Min(position, TextLength)));

        /// <summary>Finds text between TargetStart and TargetEnd; a match becomes the target.</summary>
        public int SearchInTarget(string text)
        {
            string all = Text;
            int start = Math.Max(0, Math.Min(TargetStart, all.Length));
            int end = Math.Max(start, Math.Min(TargetEnd, all.Length));
            var comparison = (SearchFlags & SearchFlags.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int found = string.IsNullOrEmpty(text) ? -1 : all.IndexOf(text, start, end - start, comparison);
            if (found < 0)
                return -1;
            TargetStart = found;
            TargetEnd = found + text.Length;
            return found;
        }

        public void IndicatorClearRange(int position, int length)
        {
        }

        public void IndicatorFillRange(int position, int length)
        {
        }

        public void AutoCShow(int lengthEntered, string list) => AutoCList = list;

        /// <summary>The position of the brace matching the one at position, nesting counted; -1
        /// when there is none.</summary>
        public int BraceMatch(int position)
        {
            const string open = "([{<", close = ")]}>";
            string text = Text;
            if (position < 0 || position >= text.Length)
                return -1;
            char c = text[position];
            int kind = open.IndexOf(c), step = 1;
            char match;
            if (kind >= 0)
                match = close[kind];
            else if ((kind = close.IndexOf(c)) >= 0)
            {
                match = open[kind];
                step = -1;
            }
            else
                return -1;
            int depth = 0;
            for (int i = position; i >= 0 && i < text.Length; i += step)
            {
                if (text[i] == c)
                    depth++;
                else if (text[i] == match && --depth == 0)
                    return i;
            }
            return -1;
        }

        public void BraceHighlight(int position1, int position2) => HighlightedBraces = new[] { position1, position2 };

        public void BraceBadLight(int position) => HighlightedBraces = new[] { position, -1 };

        internal uint GetMarkers(int line) => m_lineMarkers.TryGetValue(line, out uint mask) ? mask : 0;

        internal void SetMarkers(int line, uint mask)
        {
            if (mask == 0)
                m_lineMarkers.Remove(line);
            else
                m_lineMarkers[line] = mask;
        }

        /// <summary>Typed characters go in through the insert check, then raise CharAdded; Enter,
        /// Tab and Backspace are edited here too, as Scintilla does whatever the key handlers say.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (ReadOnly)
                return;
            char c = e.KeyChar;
            if (c == '\b')
            {
                e.Handled = true;
                if (SelectionLength > 0)
                    DeleteRange(SelectionStart, SelectionLength);
                else if (SelectionStart > 0)
                    DeleteRange(SelectionStart - 1, 1);
                return;
            }
            if (c == '\r' || c == '\t' || (c >= 32 && !e.Handled))
            {
                e.Handled = true;
                string text = c == '\r' ? "\n" : c.ToString();
                var check = new InsertCheckEventArgs(SelectionStart, text);
                InsertCheck?.Invoke(this, check);
                m_inserting = true;
                try
                {
                    SelectedText = check.Text;
                }
                finally
                {
                    m_inserting = false;
                }
                CharAdded?.Invoke(this, new CharAddedEventArgs(c == '\r' ? '\n' : c));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && !ReadOnly && e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
            {
                e.Handled = true;
                DeleteRange(SelectionStart, Math.Max(1, SelectionLength));
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!m_leftSavePoint && Modified)
            {
                m_leftSavePoint = true;
                SavePointLeft?.Invoke(this, EventArgs.Empty);
            }
            if (!m_inserting)
                UpdateUI?.Invoke(this, new UpdateUIEventArgs(UpdateChange.Content | UpdateChange.Selection));
        }

        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!m_inserting)
                UpdateUI?.Invoke(this, new UpdateUIEventArgs(UpdateChange.Selection));
        }

        protected virtual void OnMarginClick(MarginClickEventArgs e) => MarginClick?.Invoke(this, e);
    }

    public class ItemCollection<T> where T : new()
    {
        private readonly T[] m_items;

        internal ItemCollection(int count)
        {
            m_items = new T[count];
            for (int i = 0; i < count; i++)
                m_items[i] = new T();
        }

        public T this[int index] => m_items[index];

        public int Count => m_items.Length;
    }

    public class StyleCollection : ItemCollection<Style>
    {
        internal StyleCollection() : base(256)
        {
        }
    }

    public class LineCollection
    {
        private readonly Scintilla m_editor;

        internal LineCollection(Scintilla editor)
        {
            m_editor = editor;
        }

        public int Count => Math.Max(1, m_editor.GetLineFromCharIndex(m_editor.TextLength) + 1);

        public Line this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return new Line(m_editor, index);
            }
        }
    }

    public class Line
    {
        private readonly Scintilla m_editor;

        internal Line(Scintilla editor, int index)
        {
            m_editor = editor;
            Index = index;
        }

        public int Index { get; }

        public int Position => Index == 0 ? 0 : m_editor.GetFirstCharIndexFromLine(Index);

        /// <summary>The start of the next line, or the end of the text on the last one.</summary>
        public int EndPosition => Index + 1 < m_editor.Lines.Count ? m_editor.GetFirstCharIndexFromLine(Index + 1) : m_editor.TextLength;

        public string Text => m_editor.GetTextRange(Position, EndPosition - Position);

        public void MarkerAdd(int marker) => m_editor.SetMarkers(Index, m_editor.GetMarkers(Index) | (1u << marker));

        public void MarkerDelete(int marker) => m_editor.SetMarkers(Index, m_editor.GetMarkers(Index) & ~(1u << marker));

        public uint MarkerGet() => m_editor.GetMarkers(Index);

        /// <summary>The first line from this one whose markers share a bit with mask; -1 for none.</summary>
        public int MarkerNext(uint mask)
        {
            for (int line = Index; line < m_editor.Lines.Count; line++)
            {
                if ((m_editor.GetMarkers(line) & mask) != 0)
                    return line;
            }
            return -1;
        }
    }
}
