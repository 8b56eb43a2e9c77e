/*
 * Non-editable, owner-drawn combo box whose entries are DropDownItem objects holding an image, a
 * label and tooltip text. AddItem wraps the three values into one item, and OnDrawItem paints each
 * entry's image on the left with its label beside it.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrowserControls
{
	[DesignerCategory("Generic")]
	public class ImageComboBox : ComboBox
	{
		public ImageComboBox()
		{
			DrawMode=DrawMode.OwnerDrawFixed;
			DropDownStyle=ComboBoxStyle.DropDownList;
		}
		public void AddItem(Image icon,string text,string tooltip)
		{
			DropDownItem itm=new DropDownItem{Image=icon,Text=text,TooltipText=tooltip};
			Items.Add(itm);

			// A count of one means the list was empty before this call, so the first item added is
			// selected and later additions keep the current selection.
			if(Items.Count==1)
				SelectedItem=Items[0];

		}
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if(e.Index >= 0)
			{
				e.DrawBackground();
				e.DrawFocusRectangle();
				DropDownItem itm=Items[e.Index] as DropDownItem;
				if(itm != null)
				{
					SizeF szf=e.Graphics.MeasureString(itm.Text,e.Font);
					int leftPadding=5;
					// Vertical offset that centres the label on the image: a 16-pixel image with
					// 12-pixel text gives (16-12)/2 = 2; text taller than the image gives a
					// negative offset.
					int textYOverImage=itm.Image==null?0:(itm.Image.Height-((int)szf.Height))/2;
					if(itm.Image!=null)
						e.Graphics.DrawImage(itm.Image,e.Bounds.Left+leftPadding,e.Bounds.Top);
					e.Graphics.DrawString(itm.Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left+leftPadding+(itm.Image==null?0:itm.Image.Width+leftPadding), e.Bounds.Top+textYOverImage);
				}

			}
			base.OnDrawItem(e);

		}
	}
	public class DropDownItem
	{
		private string m_text;
		private string m_tooltipText;
		private System.Drawing.Image m_Image;
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}
		public string TooltipText
		{
			get
			{
				return m_tooltipText;
			}
			set
			{
				m_tooltipText = value;
			}
		}
		public System.Drawing.Image Image
		{
			get
			{
				return m_Image;
			}
			set
			{
				m_Image = value;
			}
		}
		public DropDownItem()
		{
		}
	}
}
