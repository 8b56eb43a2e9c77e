/*
 * Prompts for a new tag name and checks it when the text box validates; a blank name or a name
 * already used by another tag puts an error status on the part. InitTagNames supplies the current
 * name and the existing names and prefills the text box. Without that call the set of existing
 * names is empty, so only blank names are caught.
 */
using BrowserControls;
using BrowserControls.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
	[DesignerCategory("Generic")]
	class RenameTagDialog : StatusDialog
	{
		TextBoxDialogPart m_namePart;

		public RenameTagDialog()
		{
			m_namePart = new TextBoxDialogPart();
			m_namePart.Name = "Name:";
			m_namePart.Validating += On_namePart_Validating;

			AddPart(m_namePart);
			CreatePartControls();

			Text = "Rename Tag";
			MinimumSize = new System.Drawing.Size(400, 150);
			Size = new System.Drawing.Size(400, 150);
			InfoPanel.Visible = false;
			StartPosition = FormStartPosition.CenterParent;
			FinishButtonText = "OK";
		}

		string m_currentName = string.Empty;
		HashSet<string> m_allNames = new HashSet<string>();

		public void InitTagNames(string currentName, string[] allNames)
		{
			m_currentName = currentName;
			m_allNames = new HashSet<string>(allNames);
			TagName = m_currentName;
		}

		public string TagName
		{
			get { return m_namePart.Text; }
			set { m_namePart.Text = value; }
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(5023);
			hevent.Handled = true;
		}

		private void On_namePart_Validating(object sender, CancelEventArgs e)
		{
			var name = m_namePart.Text;
			if (string.IsNullOrWhiteSpace(name))
			{
				m_namePart.UpdateStatus(Status.Error("The tag name must not be empty."));
				return;
			}
			// Keeping the current name is allowed. The set uses the default case-sensitive
			// comparer, so with current "A" and names {"A","B"}, "A" passes, "B" fails and "b"
			// passes.
			if (m_currentName != name && m_allNames.Contains(name))
			{
				m_namePart.UpdateStatus(Status.Error("A tag with that name already exists."));
				return;
			}
			// A valid name clears any earlier error shown on the part.
			m_namePart.UpdateStatus(null);
		}
	}
}
