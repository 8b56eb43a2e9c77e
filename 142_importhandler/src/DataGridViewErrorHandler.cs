/*
 * Turns DataGridView data errors into messages. Depending on the mode, each one is shown at once
 * in a message box, collected for a later combined report, or ignored. In List mode, messages
 * carry a one-based row number, and ShowErrorList later shows what was gathered and can clear it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

using static calnera.Browser;
using BrowserControls;

namespace importhandler
{
	class DataGridViewErrorHandler
	{
		public enum ErrorMode
		{
			None,
			Messagebox,
			List
		};

		private List<string> m_errorList;
		private ErrorMode m_mode;

		public DataGridViewErrorHandler()
		{
			m_errorList = new List<string>();
			m_mode = ErrorMode.Messagebox;
		}

		public ErrorMode Mode
		{
			get { return m_mode; }
			set { m_mode = value; }
		}

		public List<string> ErrorList
		{
			get { return m_errorList; }
		}

		public void ResetErrorList()
		{
			m_errorList.Clear();
		}

		public void HandleError(IWin32Window parent, DataGridView gridView, DataGridViewDataErrorEventArgs e)
		{
			if (e == null || gridView == null)
				return;

			// Only List messages get a row prefix; None matches no case below, so the error is
			// dropped.
			bool includeRowInfo = (m_mode == ErrorMode.List);

			string message = GetErrorMessage(gridView, e, includeRowInfo);
			switch (m_mode) {
				case ErrorMode.Messagebox:
					ShowMessageBox(parent, message);
					break;
				case ErrorMode.List:
					m_errorList.Add(message);
					break;
			}
		}

		public void ShowErrorList(IWin32Window parent, bool clearErrorList)
		{
			if (m_errorList.Count == 0)
				return;
			// A single error is shown as a plain message box; two or more go into a details dialog
			// with one line per error.
			if (m_errorList.Count == 1) {
				ShowMessageBox(parent, m_errorList[0]);
			} else {
				DetailsDialog dlg = new DetailsDialog();
				dlg.Text = "Error";
				dlg.MessageIcon = SystemIcons.Error;
				dlg.MessageHeader = "Multiple errors during update operation";
				dlg.MessageDescription = string.Format("{0} errors found. Click Details for more information.", m_errorList.Count);
				dlg.DetailsLines = m_errorList.ToArray();
				dlg.AddCloseButton();
				dlg.ShowDialog(parent);
			}

			if (clearErrorList)
				ResetErrorList();
		}

		private string GetErrorMessage(DataGridView gridView, DataGridViewDataErrorEventArgs e, bool includeRowInfo)
		{
			// Builds "Row 3: Header: text" for RowIndex 2 in List mode. Each part sits in its own
			// try, so a part that throws is left out; the cell indexer throws for out-of-range
			// indices, which skips the header part. If the exception text cannot be read, "Unknown
			// error" ends the message.
			string message = string.Empty;
			if (includeRowInfo) {
				try {
					message = string.Format("Row {0}: ", e.RowIndex + 1);
				} catch {
				}
			}
			try {
				var cell = gridView[e.ColumnIndex, e.RowIndex];
				string headerText = gridView.Columns[e.ColumnIndex].HeaderText;

				message = message + headerText + ": ";
			} catch {
			}
			try {
				return message + e.Exception.Message;
			} catch {
			}
			return message + "Unknown error";
		}

		private void ShowMessageBox(IWin32Window parent, string message)
		{
			try {
				System.Windows.Forms.MessageBox.Show(parent, message);
			} catch {
			}
		}
	}
}
