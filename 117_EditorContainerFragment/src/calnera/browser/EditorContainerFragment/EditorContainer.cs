/*
 * Wraps a ScintillaNET editor in an abstract WinForms Control and forwards text, caret, undo,
 * docking, parenting and two events to it, so subclasses only add language styling. The
 * constructor sets shared fonts, margins, folding markers and completion options, then wires the
 * editor's typing, delete, key, insert-check and UI-update events to private handlers. A typed dot
 * opens a list supplied by the CreateAutoCompletionDictionary callback. An opening bracket or
 * quote gets a closing partner. Other characters build a completion list from earlier words.
 * OnInsertCheck and OnKeyDown keep those auto-inserted closers consistent, and OnUpdateUI
 * refreshes word and brace highlighting whenever the selection moves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using ScintillaNET;

namespace calnera.browser.EditorContainerFragment
{	
	/// <summary>
	/// Supplies extra text for completion. After a dot its result is shown directly as the list.
	/// Otherwise its words are extracted and filtered together with the document's words.
	/// </summary>
	public delegate string CreateAutoCompletionList(string enteredText, string parent);

	/// <summary>
	/// Every member dereferences editor, which this base constructor creates before any subclass
	/// constructor body runs. Subclasses then adjust lexer, styles and margins on it.
	/// </summary>
	public abstract class EditorContainer : Control
	{
		#region member variables

		/// <summary>
		/// Parent and Dock are redirected to this control, so it is what ends up on screen.
		/// XmlEditorDialog, for example, adds Editor rather than the container to its Controls.
		/// </summary>
		protected	Scintilla	editor;

		#endregion

		#region properties

	    public Control Editor => editor;

        public string FileName { get; set; }

	    public string LabelName { get; set; }

	    /// <summary>
	    /// Setting false places a save point, so the current text counts as unmodified. Setting
	    /// true does nothing; only an edit after the save point makes Modified true again.
	    /// </summary>
	    public bool Modified
		{
			get { return editor.Modified; }
			set { if (!value) editor.SetSavePoint(); }
		}
		
		public int CurrentPosition
		{
			get { return editor.CurrentPosition; }
			set { editor.CurrentPosition = value; }
		}

		/// <summary>
		/// Hides Control.Parent, so assigning a parent through this type moves the inner editor
		/// rather than the container.
		/// </summary>
		public new Control Parent 
		{
			get { return editor.Parent; }
			set { editor.Parent = value; }
		}	

		/// <summary>
		/// Like Parent, docking applies to the inner editor.
		/// </summary>
		public new DockStyle Dock
		{
			get { return editor.Dock; }
			set { editor.Dock = value; }
		}

		// Undo redo
		public bool CanUndo => editor.CanUndo;

        public bool CanRedo => editor.CanRedo;

        /// <summary>
        /// Unlike LoadText, setting Text this way neither empties the undo buffer nor resets the
        /// save point.
        /// </summary>
        public override string Text
		{
			get { return editor.Text; }
			set { editor.Text = value; }
		}

        public bool ReadOnly
        {
            get => editor.ReadOnly;
            set => editor.ReadOnly = value;
        }

        #endregion

        #region events

        /// <summary>
        /// Scintilla raises this on the first edit after a save point, the moment Modified turns
        /// true. Handlers are attached directly to the editor.
        /// </summary>
        public new event EventHandler<EventArgs> SavePointLeft  {
		  add	{editor.SavePointLeft+=value;}
		  remove{editor.SavePointLeft-=value;}
		}

        // pass drop validation to ScintillaNET object
        public new event DragEventHandler DragDrop
        {
            // WinForms raises DragDrop only when DragEnter left a non-None effect, so only
            // file-list drops accepted by OnDragEnter arrive here.
            add { editor.DragDrop += value; }
            remove { editor.DragDrop -= value; }
        }
		#endregion

		#region auto completion

        /// <summary>
        /// Optional. With no handler, completion uses only words from the document, and a typed dot
        /// or a word after a dot shows no list.
        /// </summary>
        public event CreateAutoCompletionList CreateAutoCompletionDictionary;
		#endregion

		#region constructor

		/// <summary>
		/// Styles are set up in a fixed order: StyleResetDefault, then the Default font, then
		/// StyleClearAll, then the margins and markers.
		/// </summary>
		public EditorContainer (string fileName, string labelName)
		{
		    FileName = fileName;
		    LabelName = labelName;

            // inialize scintilla
            editor = new Scintilla(); 

			// Init Config options
			editor.StyleResetDefault();

		    editor.Styles[ScintillaNET.Style.Default].Font = "Courier New";
		    editor.Styles[ScintillaNET.Style.Default].Size = 10;

            // Copies the Default style just configured to every other style. It must run after the
            // font lines and before any per-style colours, which it would otherwise overwrite.
            editor.StyleClearAll();

			// Left hand bar width
			editor.Margins[0].Width = 40;			

			// setup folding
			editor.Margins[2].Type		 = MarginType.Symbol;
			// Margin 2 shows only folder markers and is click-sensitive, which AutomaticFold.Click
			// needs in order to toggle folds.
			editor.Margins[2].Mask		 = Marker.MaskFolders;
			editor.Margins[2].Sensitive = true;
			editor.Margins[2].Width		 = 20;

			// FolderEnd through FolderOpen is the contiguous range of folder marker numbers. The
			// loop therefore colours every fold symbol before the lines below override some back
			// colours.
			for (int i = Marker.FolderEnd; i <= Marker.FolderOpen; i++)
			{
				editor.Markers[i].SetForeColor(SystemColors.ControlLightLight);
				editor.Markers[i].SetBackColor(SystemColors.ControlDark);
			}

			editor.Markers[Marker.Folder].Symbol			= MarkerSymbol.BoxPlus;
			editor.Markers[Marker.Folder].SetBackColor(SystemColors.ControlText);
			editor.Markers[Marker.FolderOpen].Symbol			= MarkerSymbol.BoxMinus;
			editor.Markers[Marker.FolderEnd].Symbol			= MarkerSymbol.BoxPlusConnected;
			editor.Markers[Marker.FolderEnd].SetBackColor(SystemColors.ControlText);
			editor.Markers[Marker.FolderMidTail].Symbol		= MarkerSymbol.TCorner;
			editor.Markers[Marker.FolderOpenMid].Symbol		= MarkerSymbol.BoxMinusConnected;
			editor.Markers[Marker.FolderSub].Symbol			= MarkerSymbol.VLine;
			editor.Markers[Marker.FolderTail].Symbol			= MarkerSymbol.LCorner;
			// Lets Scintilla itself toggle folds on margin clicks, update fold state as text
			// changes, and unfold when hidden lines must be shown.
			editor.AutomaticFold = (AutomaticFold.Click | AutomaticFold.Change | AutomaticFold.Show);


			// setup editor options
			editor.IndentWidth				 = 2;
			editor.ViewWhitespace = WhitespaceMode.VisibleOnlyInIndent;
			editor.IndentationGuides		 = IndentView.Real;
			editor.WrapIndentMode			 = WrapIndentMode.Indent;

			// setup autocompletetion
			editor.AutoCChooseSingle		 = false;
			// Scintilla sorts the list and matches it case-insensitively, so the word lists built
			// below may arrive unsorted and in any case.
			editor.AutoCOrder				 = Order.PerformSort;
			editor.AutoCIgnoreCase			 = true;
            editor.AllowDrop = true; // make sure drag + drop is allowed

		    // These handlers implement completion, auto-closing of brackets and quotes,
		    // auto-indentation, and word and brace highlighting.
		    editor.CharAdded += new EventHandler<CharAddedEventArgs>(OnCharAdded);
		    editor.Delete += new EventHandler<ModificationEventArgs>(OnDelete);
		    editor.DragEnter += new DragEventHandler(OnDragEnter);
		    editor.InsertCheck += new EventHandler<InsertCheckEventArgs>(OnInsertCheck);
		    editor.KeyPress += new KeyPressEventHandler(OnKeyPress);
		    editor.KeyDown += new KeyEventHandler(OnKeyDown);
		    editor.UpdateUI += new EventHandler<UpdateUIEventArgs>(OnUpdateUI);

            editor.AutoCChooseSingle = false;
            editor.AutoCOrder = Order.PerformSort;
            editor.AutoCIgnoreCase = true;
            editor.AllowDrop = true; // make sure drag + drop is allowed
 
            editor.WrapIndentMode = WrapIndentMode.Indent;
            editor.BorderStyle = BorderStyle.None;

        }

		#endregion

		#region actions

		// Undo, Redo, Copy, Paste, Cut...
		public void AppendText(string text)
		{
			editor.AppendText(text);
		}

		public void Copy()
		{
			editor.Copy();
		}

		public void Cut()
		{
			editor.Cut();
		}

		public void Paste()
		{
			editor.Paste();
		}

		public void Undo()
		{
			editor.Undo();
		}

		public void Redo()
		{
			editor.Redo();
		}

		public void SelectAll()
		{
			editor.SelectAll();
		}

        public void InsertText(int position, string text)
        {
            editor.InsertText(position, text);
        }

        /// <summary>
        /// Use this instead of Text when opening content. Emptying the undo buffer stops Undo from
        /// reverting to earlier content, and the save point makes Modified start as false.
        /// </summary>
        public void LoadText(string text)
        {
            Text = text;
            editor.EmptyUndoBuffer();
            editor.SetSavePoint(); // no changes yet
        }
		#endregion

		#region special functions

		/// <summary>
		/// lineNumber is one-based, so 1 selects the first line. GotoPosition scrolls the line into
		/// view before the selection spans it from Position to EndPosition.
		/// </summary>
		public void SelectWholeLine(int lineNumber)
		{
		    var line = editor.Lines[lineNumber - 1];
		    editor.GotoPosition(line.Position);
		    editor.SelectionStart = line.Position;
		    editor.SelectionEnd = line.EndPosition;
		}

        #endregion

        #region editor events functions
        /// <summary>
        /// Runs after the character is in the document, so CurrentPosition is just past it. A dot
        /// triggers callback suggestions, and an opening bracket or quote may get a closer. Any
        /// other character refreshes word completion.
        /// </summary>
        private void OnCharAdded(object sender, CharAddedEventArgs e)
        {
            if ((char)e.Char == '.')
            {
                doAutoSuggest();
            }
            else if ((char)e.Char == '(' || (char)e.Char == '[' || (char)e.Char == '"' || (char)e.Char == '\'')
            {
                // check if we have to add a closing "brace"
                char charAtCursorPos = (char)editor.GetCharAt(editor.CurrentPosition);
                // Trim turns whitespace into an empty string but keeps '\0', which GetCharAt
                // yields at the end of the text; hence the second comparison. Closers are added
                // only before whitespace or at the end, so typing ( right before "x" inserts
                // nothing.
                string charAtCursor = charAtCursorPos.ToString().Trim();
                if (charAtCursor == "" || charAtCursor == '\0'.ToString())
                {
                    if ((char)e.Char == '(')
                    {
                        editor.InsertText(editor.CurrentPosition, ")");
                    }
                    if ((char)e.Char == '[')
                    {
                        editor.InsertText(editor.CurrentPosition, "]");
                    }
                    // CurrentPosition - 2 is the character before the quote just typed. When that
                    // is also a quote, no closing quote is added.
                    if ((char)e.Char == '"' && editor.GetCharAt(editor.CurrentPosition - 2) != '"')
                    {
                        editor.InsertText(editor.CurrentPosition, @""""); 
                    }
                    if ((char)e.Char == '\'' && editor.GetCharAt(editor.CurrentPosition - 2) != '\'')
                    {
                        editor.InsertText(editor.CurrentPosition, "'");
                    }
                }

                // Updates brace highlighting straight away for the new bracket and any closer just
                // inserted.
                MatchBraces(); // match braces or brackets on new input
            }
            else
            {
                doAutoComplete();
            }
        }

        /// <summary>
        /// Reads the word ending just before the dot and passes it to the callback as parent, with
        /// an empty prefix. The callback's text is then shown unfiltered.
        /// </summary>
        private void doAutoSuggest()
        {
            // Keeps the list open even when later typing matches none of its entries;
            // doAutoComplete switches auto-hide back on.
            editor.AutoCAutoHide = false;
            int currentPos = editor.CurrentPosition;
            var wordStartPos = editor.WordStartPosition(currentPos - 1, false);
            // Example: for "obj." with the caret at 4, WordStartPosition(3) returns 0 and the
            // range is 3 characters long, giving "obj".
            string enteredText = editor.GetTextRange(wordStartPos, (currentPos - 1) - wordStartPos);

            if (!string.IsNullOrEmpty(enteredText) && CreateAutoCompletionDictionary != null)
            {
                string autoCompleteList = CreateAutoCompletionDictionary(string.Empty, enteredText);
                // A length of 0 means nothing typed is replaced, so a chosen entry is inserted
                // right after the dot.
                editor.AutoCShow(0, autoCompleteList.Trim());
            }
        }

        /// <summary>
        /// Recomputes the completion list for the shortened word after a deletion.
        /// </summary>
        private void OnDelete(object sender, ModificationEventArgs e)
        {
            doAutoComplete();
        }

        /// <summary>
        /// Collects candidate text, appends the callback's text, and keeps each distinct identifier
        /// that starts with the typed prefix. It then shows the list, or returns early when no word
        /// is being typed or a '#' precedes the caret on the line.
        /// </summary>
        private void doAutoComplete()
        {
            editor.AutoCAutoHide = true;
            int currentPos = editor.CurrentPosition;
            // With onlyWordCharacters true, the scan walks back over word characters only.
            // Example: in "x = foo" with the caret at 7 the start is 4, so lenEntered is 3.
            var wordStartPos = editor.WordStartPosition(currentPos, true);

            // Display the autocompletion list
            var lenEntered = currentPos - wordStartPos;
            // Zero when the caret follows a space, an operator or other non-word character, so no
            // list appears.
            if (lenEntered == 0)
            {
                return;
            }

            /* Look up current line's content for # symbol and check position of cursor to satisfy: # symbol is before entered text */
            var lineNumber = editor.LineFromPosition(currentPos);
            string line = editor.Lines[lineNumber].Text;
            if (line.Contains('#'))
            {
                // Line Position plus the index of the first '#' gives that character's document
                // offset. Completion stops only if the '#' lies before the caret.
                if (editor.Lines[lineNumber].Position + line.IndexOf('#') < currentPos)
                {
                    return;
                }
            }

            var enteredText = editor.GetTextRange(wordStartPos, lenEntered); // entered text
            var parentText = "";
            var text = "";

            // When the word follows a dot, the word before the dot becomes parentText and no
            // document text is collected, so only the callback supplies candidates. Example:
            // "obj.fo" gives enteredText "fo" and parentText "obj".
            if (editor.GetTextRange(wordStartPos - 1, 1) == ".")
            {
                var wordStartPos2 = editor.WordStartPosition(wordStartPos - 1, false);
                parentText = editor.GetTextRange(wordStartPos2, wordStartPos - 1 - wordStartPos2);
            }
            else
            {
                // get file content for suggestions
                text = editor.GetTextRange(0, wordStartPos);
            }

            // add references added by inherting classes
            if (CreateAutoCompletionDictionary != null)
            {
                // The callback's words pass through the same prefix filter and duplicate check as
                // document words.
                text += CreateAutoCompletionDictionary(enteredText, parentText);
            }

            // get unqiue words from text
            string matchPattern = @"\b[a-zA-Z][\w]+";
            string autoCompleteList = "";
            Regex pattern = new Regex(matchPattern);

            for (Match m = pattern.Match(text); m.Success; m = m.NextMatch())
            {
                // The prefix test ignores case, in line with AutoCIgnoreCase. The duplicate test
                // looks for the word plus a trailing space in the list so far, keeping the first
                // spelling seen.
                if (m.Value.Length > 1 && m.Value.ToLower().StartsWith(enteredText.ToLower()) && !autoCompleteList.Contains(m.Value + " "))
                {
                    // Entries are space-separated, the separator AutoCShow uses by default.
                    autoCompleteList += m.Value + " ";
                }
            }

            if (autoCompleteList.Length > 0)
            {
                // lenEntered tells Scintilla how many typed characters precede the caret, so
                // choosing an entry replaces the typed prefix.
                editor.AutoCShow(lenEntered, autoCompleteList.Trim());
            }
        }

        /// <summary>
        /// Accepts only file-list drags, with a copy effect. Text and other formats get None, so
        /// DragDrop is not raised for them.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Runs before Scintilla inserts e.Text and may rewrite it. A line break gets the current
        /// line's leading whitespace, plus two spaces after a trailing colon. A closer that already
        /// follows the caret is swallowed, and the caret steps over it.
        /// </summary>
        private void OnInsertCheck(object sender, InsertCheckEventArgs e)
        {
            // if inserted text is a newline, add indentation to newline that has been inserted
            if (e.Text.EndsWith("\r") || e.Text.EndsWith("\n"))
            {
                // startPos holds the caret's line index and curLineNum the offset where that line
                // starts. curLineText is the line up to the insertion point.
                var startPos   = editor.LineFromPosition(editor.CurrentPosition);
                var curLineNum = editor.Lines[startPos].Position;
                var endPos     = e.Position;
                var curLineText = editor.GetTextRange(curLineNum, endPos - curLineNum);
                // [ \t]* always matches at the start, possibly empty. Example: for "    if x:" it
                // matches four spaces and the colon adds two more, so the new line starts at
                // column six.
                System.Text.RegularExpressions.Match indent = System.Text.RegularExpressions.Regex.Match(curLineText, @"[ \t]*");
                e.Text = e.Text + indent.Value;

                // before some keyword that required indendation, add a tabulator
                if (curLineText.EndsWith(":"))
                {
                    // Two spaces, regardless of the IndentWidth a subclass sets;
                    // MatlabEditorContainer uses 4.
                    e.Text = e.Text + "  ";
                }
            }
            // Is the inserted text a closing "bracket"?
            else if (e.Text == ")" || e.Text == "]" || e.Text == "\"" || e.Text == "'")
            {
                // if the closing "bracket" is already at the next pos (because we added already), replace it with an empty text
                if (editor.GetTextRange(e.Position,1) == e.Text)
                {
                    // An empty text cancels the insertion, and moving caret and anchor together
                    // steps over the existing closer without selecting it. Example: typing ) in
                    // "f(|)" gives "f()|".
                    e.Text = "";
                    editor.CurrentPosition++;
                    editor.AnchorPosition++;
                }
            }
        }

        /// <summary>
        /// Values below 32 are control codes, such as those produced by Ctrl+letter, and marking
        /// them handled keeps them out of the text.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < 32)
            {
                // Don't chew up the newline or tabs we just want to stop it being
                // added to the buffer.
                e.Handled = true; 
                return;       
            }
        }

        /// <summary>
        /// When the caret sits inside an empty pair, the closer to its right is deleted here, and
        /// the backspace itself then removes the opener, so "f(|)" becomes "f|". At the start of
        /// the text, GetCharAt(-1) yields 0, which matches no pair.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // check if we have to remove a closing "bracket"
            if (e.KeyCode == Keys.Back)
            {

                // get char at current caret - 1 position
                var cursorPos = editor.GetCharAt(editor.CurrentPosition - 1);
                // get char at current caret position
                var cursorPos2 = editor.GetCharAt(editor.CurrentPosition);

                if ((cursorPos == '(' && cursorPos2 == ')') || (cursorPos == '[' && cursorPos2 == ']') || (cursorPos == '"' && cursorPos2 == '"') || (cursorPos == '\'' && cursorPos2 == '\''))
                {
                    editor.DeleteRange(editor.CurrentPosition, 1);
                }
            }
        }

        /// <summary>
        /// Reacts only when the change is exactly a selection change, or selection plus content.
        /// Content-only and scroll updates are ignored.
        /// </summary>
        private void OnUpdateUI(object sender, UpdateUIEventArgs args)
        {
            if (args.Change == UpdateChange.Selection || args.Change == (UpdateChange.Content | UpdateChange.Selection))
            {
                HighlightWord(editor.SelectedText); // highlight selected word
                MatchBraces(); // find matching braces on new marker position
            }
        }

        /// <summary>
        /// Clears indicator 8 over the whole text, then marks every occurrence of the selected text
        /// with a translucent green box. An empty selection, as after a plain caret move, only
        /// removes earlier marks.
        /// </summary>
        private void HighlightWord(string text)
        {
            // IndicatorClearRange and IndicatorFillRange act on the current indicator, so it must
            // be set first.
            editor.IndicatorCurrent = 8;
            editor.IndicatorClearRange(0, editor.TextLength);

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            editor.Indicators[8].Style = IndicatorStyle.StraightBox;
            editor.Indicators[8].Under = true;
            editor.Indicators[8].ForeColor = Color.Green;
            editor.Indicators[8].OutlineAlpha = 50;
            editor.Indicators[8].Alpha = 30;

            // Search the document
            editor.TargetStart = 0;
            editor.TargetEnd = editor.TextLength;
            // None means a case-sensitive substring search, so selecting "in" also marks it inside
            // "print".
            editor.SearchFlags = SearchFlags.None;

            // SearchInTarget narrows the target to each match, and restarting from the match end
            // continues without overlaps. Example: "aa" in "aaaa" is marked twice.
            while (editor.SearchInTarget(text) != -1)
            {
                // Mark the search results with the current indicator
                editor.IndicatorFillRange(editor.TargetStart, editor.TargetEnd - editor.TargetStart);

                // Search the remainder of the document
                editor.TargetStart = editor.TargetEnd;
                editor.TargetEnd = editor.TextLength;
            }
        }

        /// <summary>
        /// Looks for a brace just before the caret, otherwise just after it, and asks BraceMatch
        /// for its partner. A lone brace gets the BraceBad style and a pair gets BraceLight. With
        /// no brace near the caret, BraceHighlight(-1, -1) clears the highlight.
        /// </summary>
        private void MatchBraces()
        {
            // Check for matched braces
            var braceAtCaret = -1;
            var braceOpposite = -1;
            var charBefore = '\0';
            int caretPos = editor.CurrentPosition;

            // Check before
            if (caretPos > 0)
            {
                charBefore = (char)editor.GetCharAt(caretPos - 1);
            }

            // The character before the caret wins, so in ")|(" the ")" is the one matched.
            if (charBefore != '\0' && IsBrace(charBefore))
            {
                braceAtCaret = caretPos - 1;
            }
            else
            {
                // Check after
                if (IsBrace((char)editor.GetCharAt(caretPos)))
                    braceAtCaret = caretPos;
            }

            if (braceAtCaret >= 0)
            {
                braceOpposite = editor.BraceMatch(braceAtCaret);
            }

            if (braceAtCaret != -1 && braceOpposite == -1)
            {
                editor.BraceBadLight(braceAtCaret);
            }
            else
            {
                editor.BraceHighlight(braceAtCaret, braceOpposite);
            }
        }

        /// <summary>
        /// Angle brackets count as braces too, so &lt; and &gt; in expressions are paired or
        /// flagged like any other bracket.
        /// </summary>
        private bool IsBrace(int characterValue)
        {
            char c = (char)characterValue;
            switch (c)
            {
                case '{':
                case '}':
                case '[':
                case ']':
                case '(':
                case ')':
                case '<':
                case '>':
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
