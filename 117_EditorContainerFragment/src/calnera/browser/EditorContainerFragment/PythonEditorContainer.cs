/*
 * Specializes the editor container for Python and Cython source by selecting the Python lexer,
 * setting its properties and colours, and registering two keyword lists. With breakpoint support,
 * margin 1 becomes a clickable symbol margin. A click there toggles a breakpoint marker and raises
 * BreakpointsChanged, and a second marker shows the debugger's current line. Both markers are
 * located by scanning lines with a marker bit mask, shared by GetBreakpoints and DebuggerPos. With
 * support off, DebuggerPos reads null and ignores writes.
 */
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.EditorContainerFragment
{
    public class PythonEditorContainer : EditorContainer
    {
        /// <summary>
        /// Raised after each margin click that adds or removes a breakpoint; handlers read the new
        /// set through GetBreakpoints.
        /// </summary>
        public event EventHandler BreakpointsChanged;

        public PythonEditorContainer() : this("", "", true)
        {
        }

        /// <summary>
        /// supportBreakPoints decides whether the breakpoint margin and markers are configured and
        /// the click handler attached. When false, none of that happens and DebuggerPos does
        /// nothing.
        /// </summary>
        public PythonEditorContainer(string fileName, string labelName, bool supportBreakPoints = true) : base(fileName, labelName)
        {
            #region Configuration & Styling

            // use the python lexer
            editor.Lexer = Lexer.Python;

            // to tab usage (spaces <=> tabs) the same initially, makes using the editor a bit easier
            editor.SetProperty("tab.timmy.whinge.level", "1");
            // to activae folding
            editor.SetProperty("fold", "1");
            editor.SetProperty("indent.python.colon", "1");

            // first 6 are standard python styles
            editor.Styles[0].ForeColor = Color.FromArgb(128, 128, 128);                                 // Default => Gray
            editor.Styles[1].ForeColor = Color.Green; editor.Styles[1].Italic = true;                   // Comment => Italic Green
            editor.Styles[2].ForeColor = Color.Orange;                                                  // Number => Orange
            editor.Styles[3].ForeColor = Color.Red;                                                     // String => Red (default single quoted string)
            editor.Styles[4].ForeColor = Color.Red;                                                     // Character => Red (default double quoted string)
            editor.Styles[5].ForeColor = Color.Blue; editor.Styles[5].Bold = true;                      // Operator => Bold Blue
            // styles for first keyword list
            editor.Styles[6].ForeColor = Color.FromArgb(127, 0, 0);                                     
            editor.Styles[7].ForeColor = Color.FromArgb(127, 0, 0);
            editor.Styles[8].ForeColor = Color.FromArgb(0, 0, 255);   editor.Styles[8].Bold = true;     // Classname => Bold Blue
            editor.Styles[9].ForeColor = Color.FromArgb(0, 127, 127); editor.Styles[9].Bold = true;     // Defname => Bold Cyan
            editor.Styles[10].Bold = true;                                                              // unknown exclamations => bold AND default(black) color

            editor.Styles[12].ForeColor = Color.FromArgb(127, 127, 127); editor.Styles[12].Italic = true;
            // FillLine extends style 13's background colour to the window edge on lines that end
            // in that style.
            editor.Styles[13].ForeColor = Color.FromArgb(0, 0, 0); editor.Styles[13].BackColor = Color.FromArgb(224, 192, 224); editor.Styles[13].FillLine = true;
            editor.Styles[14].ForeColor = Color.FromArgb(64, 112, 144);                                 // Decorator => Petrol
            editor.Styles[15].ForeColor = Color.FromArgb(128, 80, 0);                                   // StringEOL => Texas Rose

            // define colours of the brackets
            editor.Styles[ScintillaNET.Style.BraceLight].BackColor = Color.LightGray;
            editor.Styles[ScintillaNET.Style.BraceLight].ForeColor = Color.BlueViolet;
            editor.Styles[ScintillaNET.Style.BraceBad].ForeColor = System.Drawing.Color.Red;
            // define keywords for pyscript
            string keywordlist1py = "and as " +
                                    "assert break class continue def del elif else except exec " +
                                    "finally for from global if import in is lambda not or pass print " +
                                    "raise return try while with yield";

            string keywordlist2py = "False None True and as assert break class continue def del elif else except " +
                                    "finally for from global if import in is lambda nonlocal not or pass raise " +
                                    "return try while with yield";

            string keywordlist1cy = "cdef cimport cpdef";

            // The Cython words are appended to list 0, so they are coloured like the Python
            // keywords in that list.
            editor.SetKeywords(0, keywordlist1py + " " +  keywordlist1cy);
            editor.SetKeywords(1, keywordlist2py);

            if (supportBreakPoints)
            {
                #region Breakpoints tracking:

                // Configure the Breakpoints Margin
                var margin = editor.Margins[BOOKMARK_MARGIN];
                margin.Width = 16;
                margin.Sensitive = true;
                margin.Type = MarginType.Symbol;
                // The inverse of the folder mask lets every non-folding marker appear here,
                // including the breakpoint and debugger markers.
                margin.Mask = ~Marker.MaskFolders; // all but folding

                // allow changing cursor
                margin.Cursor = MarginCursor.Arrow;

                // Configure the BreakPoint Marker
                var marker = editor.Markers[BOOKMARK_MARKER];
                marker.Symbol = MarkerSymbol.Circle;
                marker.SetBackColor(Color.Crimson);
                marker.SetForeColor(Color.Black);

                // Configure the Debugger Position Marker
                var debugMarker = editor.Markers[DEBUGGERPOSITION_MARKER];
                debugMarker.Symbol = MarkerSymbol.Arrow;
                debugMarker.SetForeColor(Color.DarkGoldenrod);

                // make sure that we will have notifications if a margin gets clicked
                editor.MarginClick += editor_MarginClick;

                #endregion
            }

            SupportBreakPoints = supportBreakPoints;
        }

        #endregion

        #region Breakpoints

        // Breakpoints are tracked using a margin and a margin marker
        private const int BOOKMARK_MARGIN = 1;
        /// <summary>
        /// Marker numbers 3 and 4 lie below the folder marker range, so the margin mask
        /// ~MaskFolders admits them.
        /// </summary>
        private const int BOOKMARK_MARKER = 3;
        /// <summary>
        /// Bit masks select marker numbers in MarkerGet and MarkerNext: 1 &lt;&lt; 3 = 8 selects
        /// breakpoints, and 1 &lt;&lt; 4 = 16 selects the debugger arrow.
        /// </summary>
        private const uint BREAKPOINT_MARKER_MASK = 1 << BOOKMARK_MARKER;
        private const int DEBUGGERPOSITION_MARKER = 4;
        private const int DEBUGGERPOSITION_MARKER_MASK = 1 << DEBUGGERPOSITION_MARKER;


        public bool SupportBreakPoints { get; }

        /// <summary>
        /// Zero-based index of the first line carrying the debugger marker, or null when there is
        /// none or support is off. Setting it removes the marker from every line, then adds it only
        /// when the value is in 0..Lines.Count-1. Null or out-of-range values just clear it;
        /// setting 5 in a 3-line text leaves no arrow.
        /// </summary>
        public int? DebuggerPos {
            get {
                if (!SupportBreakPoints)
                    return null;

                // Returning inside the loop means only the first marked line is reported.
                foreach (int curLine in GetLinesWithMask(DEBUGGERPOSITION_MARKER_MASK))
                    return curLine;
                return null;
            }
            set { 
                if (!SupportBreakPoints)
                    return;

                // remove markers
                foreach (int curLine in GetLinesWithMask(DEBUGGERPOSITION_MARKER_MASK))
                    editor.Lines[curLine].MarkerDelete(DEBUGGERPOSITION_MARKER);

                // add new marker at given position
                if (value != null)
                {
                    int pos = (int) value;
                    if (value >= 0 && pos < editor.Lines.Count)
                        editor.Lines[(int) value].MarkerAdd(DEBUGGERPOSITION_MARKER);
                }
            }
        }



        /// <summary>
        /// e.Position is a document offset and is converted to a line first. Clicks on any other
        /// margin, such as the fold margin, are ignored here.
        /// </summary>
        private void editor_MarginClick(object sender, MarginClickEventArgs e)
        {
            if(!SupportBreakPoints)
                return;

            if (e.Margin == BOOKMARK_MARGIN)
            {
                // Get Clicked Line
                var line = editor.Lines[editor.LineFromPosition(e.Position)];

                if (HasBookmark(line))
                {
                    line.MarkerDelete(BOOKMARK_MARKER);
                }
                else
                {
                    line.MarkerAdd(BOOKMARK_MARKER);
                }
                BreakpointsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static bool HasBookmark(Line line)
        {
            // MarkerGet returns the line's markers as a bit set. Example: markers 3 and 4 give 24,
            // and 24 & 8 = 8, so a breakpoint is present.
            return (line.MarkerGet() & BREAKPOINT_MARKER_MASK) > 0;
        }

        /// <summary>
        /// Get Lines that have the 'Break' marker set
        /// </summary>
        /// <returns>Zero Based Line IDs</returns>
        public IEnumerable<int> GetBreakpoints()
        {
            // Evaluated lazily, so the lines reflect the markers present when the result is
            // enumerated.
            return GetLinesWithMask(BREAKPOINT_MARKER_MASK);
        }

        private IEnumerable<int> GetLinesWithMask(uint mask)
        {
            int cur = 0;

            while (cur < editor.Lines.Count)
            {
                // -1 if not found
                int lineIndexThatHasMask = editor.Lines[cur].MarkerNext(mask);

                if (-1 == lineIndexThatHasMask)
                    yield break;

                yield return lineIndexThatHasMask;
                cur = lineIndexThatHasMask + 1;
            }
        }

        #endregion

    }
}
