/*
 * User control that edits a SaveFileInfo held in a dependency property. Each change of that
 * property is passed to the inner grid as its DataContext. The browse button opens a save dialog
 * prefilled from the model and writes the chosen path back to TargetFile.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Vision.Wpf.Controls.Parts
{
	public partial class SaveFilePart : UserControl
	{
		/// <summary>
		/// Every SaveFilePart that never sets the property gets its own instance from the
		/// constructor.
		/// </summary>
		public static readonly DependencyProperty SaveFileInfoProperty = DependencyProperty.Register("SaveFileInfo", typeof(SaveFileInfo), typeof(SaveFilePart), new FrameworkPropertyMetadata(null, OnSaveFileInfoChanged));

		public SaveFilePart()
		{
			InitializeComponent();
			// SetCurrentValue leaves the property's value source as it was, so a style or binding
			// can still supply the model later.
			SetCurrentValue(SaveFileInfoProperty, new SaveFileInfo());
			// Without a set model the grid keeps the inherited DataContext, as callers rely on.
			m_grid.ClearValue(DataContextProperty);
		}

		public SaveFileInfo SaveFileInfo
		{
			get
			{
				return (SaveFileInfo)GetValue(SaveFileInfoProperty);
			}
			set
			{
				SetValue(SaveFileInfoProperty, value);
			}
		}

		/// <summary>
		/// Runs on every change, including to null; a null model leaves the grid with a local null
		/// DataContext rather than an inherited one.
		/// </summary>
		private static void OnSaveFileInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SaveFilePart)d).m_grid.DataContext = e.NewValue;
		}

		private void OnBrowseButton_Click(object sender, RoutedEventArgs e)
		{
			// With no model, the button does nothing.
			if (SaveFileInfo != null)
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.InitialDirectory = SaveFileInfo.TargetFolder;
				dialog.FileName = SaveFileInfo.TargetFile;
				dialog.Filter = FileType.AsFilter(SaveFileInfo.FileTypes);
				dialog.FilterIndex = FileType.GetFilterIndex(SaveFileInfo.TargetFile, SaveFileInfo.FileTypes);
				// ShowDialog returns a nullable bool, and only an explicit true with a non-empty
				// name updates the model, so cancelling changes nothing. Setting TargetFile splits
				// it into folder and name and revalidates.
				if (dialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dialog.FileName))
				{
					SaveFileInfo.TargetFile = dialog.FileName;
				}
			}
		}

	}
}
