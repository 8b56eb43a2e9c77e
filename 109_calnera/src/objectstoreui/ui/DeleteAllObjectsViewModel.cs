/*
 * Holds the image sets offered for deletion, each starting checked. SelectItemCommand flips the
 * check of the ImageSetItem passed as its parameter and ignores any other argument; each item
 * notifies the view when its check changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.ui;

internal class ImageSetItem : PropertyChangedModel
{
	public string Id { get; set; }

	public string Name { get; set; }

	public bool IsChecked
	{
		get
		{
			return _isChecked;
		}
		set
		{
			if (_isChecked != value)
			{
				_isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}
	}

	private bool _isChecked = true;
}

internal class DeleteAllObjectsViewModel
{
	public ICommand SelectItemCommand { get; }

	public List<ImageSetItem> ImageSets { get; set; }

	public DeleteAllObjectsViewModel()
	{
		SelectItemCommand = new RelayCommand(SelectItem_Execute);
	}

	private void SelectItem_Execute(object obj)
	{
		if (obj is ImageSetItem imageSet)
		{
			imageSet.IsChecked = !imageSet.IsChecked;
		}
	}
}
