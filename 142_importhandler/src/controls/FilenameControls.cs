// BrowserControls' filename boxes and list view with embedded controls, as the import dialogs use
// them; only importhandler calls them, so they are built here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>A text box holding a file or folder name; <see cref="FilenameChanged"/> follows every change.</summary>
    public class FilenameTextBox : TextBox
    {
        public event EventHandler FilenameChanged;

        public string Filename
        {
            get { return Text; }
            set { Text = value ?? string.Empty; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            FilenameChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A combo box holding a folder or file name, with earlier names in its list.</summary>
    public class FilenameComboBox : ComboBox
    {
        public event EventHandler FilenameChanged;

        public string Filename
        {
            get { return Text; }
            set { Text = value ?? string.Empty; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            FilenameChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A details list view that shows controls in its cells. A control follows its item when rows
    /// move and goes away with it.
    /// </summary>
    public class ListViewEmbedded : ListView
    {
        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public ListViewItem Item;
            public DockStyle Dock;
        }

        private readonly List<EmbeddedControl> m_embedded = new List<EmbeddedControl>();

        public void AddEmbeddedControl(Control control, int column, int row, DockStyle dock)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            if (column < 0 || column >= Columns.Count || row < 0 || row >= Items.Count)
                throw new ArgumentOutOfRangeException();
            m_embedded.Add(new EmbeddedControl { Control = control, Column = column, Item = Items[row], Dock = dock });
            Controls.Add(control);
            PlaceControls();
        }

        private void PlaceControls()
        {
            for (int i = m_embedded.Count - 1; i >= 0; i--)
            {
                EmbeddedControl embedded = m_embedded[i];
                if (embedded.Item.ListView != this)
                {
                    // The item was removed: its controls go with it.
                    Controls.Remove(embedded.Control);
                    m_embedded.RemoveAt(i);
                    continue;
                }
                Rectangle cell = CellBounds(embedded.Item, embedded.Column);
                if (embedded.Dock == DockStyle.Fill)
                {
                    embedded.Control.Bounds = cell;
                }
                else
                {
                    embedded.Control.Location = new Point(cell.X, cell.Y + Math.Max(0, (cell.Height - embedded.Control.Height) / 2));
                }
            }
        }

        private Rectangle CellBounds(ListViewItem item, int column)
        {
            Rectangle row = item.Bounds;
            int x = row.X;
            for (int c = 0; c < column; c++)
                x += Columns[c].Width;
            return new Rectangle(x, row.Y, Columns[column].Width, row.Height);
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceControls();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            PlaceControls();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            PlaceControls();
            base.OnPaint(e);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // WM_PAINT: list views paint natively, so the controls are placed after each paint.
            if (m.Msg == 0x000F)
                PlaceControls();
        }
    }
}
