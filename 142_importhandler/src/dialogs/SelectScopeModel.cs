/*
 * Serves the rows of the selection dialog from a list of ImportScopeInfo and sorts that list in
 * place by column. Rows are built on demand by OnRetrieveVirtualItem from the list entry at the
 * requested index, with sub-items in the same order as the dialog's nine columns. ApplySort
 * reorders the list with SelectScopeSorter, and SelectItems replaces the list's contents with the
 * chosen entries. Both change what an index refers to, so they clear the item cache and reset
 * ItemCount. The list is the caller's own object, so its changes are seen by the caller.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using BrowserControls;
using static calnera.Browser;
using calnera.MediaHandler;
using calnera.browser.importexport;
using importexportcore.util;


namespace importhandler.dialogs
{
    /// <summary>
    /// The public model of the SelectScopeDialog. 
    /// </summary>
    class SelectScopeModel : VirtualListViewModel
	{
		/// <summary>
		/// Same List instance the caller passed in; it is changed in place, never replaced.
		/// </summary>
		List<ImportScopeInfo> m_source;
		
		#region Constructor
		
		/// <summary>
		/// Initializes the model with a file information list.
		/// </summary>
		public SelectScopeModel( VirtualListView parent, 
								 List<ImportScopeInfo> source ) 
                               : base( parent )
		{
			m_source = source;
			
			ItemCount = m_source.Count;
		}
		#endregion

		#region Public methods
		
		/// <summary>
		/// Adds the selected items to the underlying import list.
		/// </summary>
		public void SelectItems( int[] selection )
		{
			// copy subset of selection into new list
            System.Collections.Generic.List<ImportScopeInfo> importList = new
                System.Collections.Generic.List<ImportScopeInfo>(selection.Length);
			// The subset is copied first because the source is cleared next; for example, five
			// items and a selection of [0, 3] leave the list holding the old items 0 and 3.
			foreach( int i in selection )
			{
				importList.Add( m_source[i] );
			}
			
			m_source.Clear();
            m_source.AddRange(importList);
				
			ClearItemCache();
			
			ItemCount = m_source.Count;
		}
		
    	/// <summary>
		/// Implements the virtual model base method from the VirtualListViewModel.
		/// </summary>
		public override void ApplySort(int columnIndex, SortOrder sortOrder)
		{
			bool tryToSort = sortOrder != SortOrder.None;
			// Valid indices 0 to 8 match the nine dialog columns. The sort state is recorded below
			// even when no sort happens.
			bool validColIndex = columnIndex >= 0 && columnIndex <= 8;
			
			if(tryToSort && validColIndex)
			{
				SelectScopeSorter sorter = 
                    new SelectScopeSorter(columnIndex, sortOrder);
				// List.Sort is not stable, so rows with equal keys may change their relative
				// order.
				m_source.Sort(sorter);
            
				ClearItemCache();
			}
			
			// update the base class with the sorted state:
			SortColumn = columnIndex;
			SortOrder = sortOrder;
		}
		
		/// <summary>
		/// Called every time when an item is realy needed.
		/// </summary>
		protected override void OnRetrieveVirtualItem( RetrieveVirtualItemEventArgs args )
		{
			ImportScopeInfo info = m_source[args.ItemIndex];
			args.Item = new ListViewItem();
			
			string filePath;
			string filename;
			try
			{
				// If the path is rejected, the directory column is left empty and the raw name, or
				// an empty string if it is null, is shown instead.
				filePath = System.IO.Path.GetDirectoryName(info.Filename);
				filename = System.IO.Path.GetFileName(info.Filename);
			}
			catch 
			{
				filePath = string.Empty;
				filename = info.Filename;
				if (null==filename)
					filename = string.Empty;
			}

			string planes = info.planes.ToString();
			string frames = info.frames.ToString();
			
			// A count is marked only when it is greater than 1; planes 5 and frames 1 show as "5*"
			// and "1". The star refers to the dialog's notice text.
			if (info.ambiguousStructure)
			{
				if (info.planes > 1)
				{
					planes += "*";
				}
				if (info.frames > 1)
				{
					frames += "*";
				}
			}

			args.Item.Text = filePath;
			args.Item.SubItems.Add(filename);
			if (info.multiscope)
			{
				// is part of a multiscope
				if (string.IsNullOrEmpty(info.Name))
					args.Item.SubItems.Add( String.Format("{0}", info.scope) );
				else
					args.Item.SubItems.Add( String.Format("{0}: {1}", info.scope, info.Name) );
			}
			else
			{
				// single file format
				args.Item.SubItems.Add( String.Empty );
			}
			// The remaining sub-items follow the column order Planes, Time Points, Channels,
			// Width, Height, PixelType.
			args.Item.SubItems.Add(planes);
			args.Item.SubItems.Add(frames);
			args.Item.SubItems.Add(info.channels.ToString());
      		args.Item.SubItems.Add(info.width.ToString());
			args.Item.SubItems.Add(info.height.ToString());
			args.Item.SubItems.Add(PixelTypeConverter.GetPixelTypeName(info.pixelType));
		}
		
		#endregion
	}
	
	/// <summary>
	/// Compares two entries by the column index given at construction. Descending order swaps the
	/// arguments instead of negating the result, and an unknown column treats all entries as equal.
	/// </summary>
	class SelectScopeSorter : IComparer<ImportScopeInfo>
	{	
		private int m_column;
		private SortOrder m_direction;
		
		#region Constructor
		
		public SelectScopeSorter( int column, SortOrder direction )
		{
			m_column = column;
			m_direction = direction;
		}
	
		#endregion
		
		#region Public Compare implementation from IComparer
		
		public virtual int Compare(ImportScopeInfo valueA, ImportScopeInfo valueB)
		{
			switch( m_column )
			{
			case 0: return CompareString( valueA.Directory, valueB.Directory );
			case 1: return CompareString( valueA.FilenameNoDirectory, valueB.FilenameNoDirectory );
			// The Image Set column sorts by scope number only, not by the name shown beside it.
			case 2: return CompareInt( valueA.scope, valueB.scope );
			case 3: return CompareInt( valueA.planes, valueB.planes );
			case 4: return CompareInt( valueA.frames, valueB.frames );
			case 5: return CompareInt( valueA.channels, valueB.channels );
			case 6: return CompareInt( valueA.width, valueB.width );
			case 7: return CompareInt( valueA.height, valueB.height );
			case 8: return CompareInt((int)valueA.pixelType, (int)valueB.pixelType );
			default: return 0;
			}
		}
		
		#endregion
			
		#region Private methods
		
		private int CompareString(string v1, string v2 )
		{
			if ( m_direction == SortOrder.Ascending )
				return LogicalStringCompare.StrCmpLogicalW( v1, v2 );
				
			return LogicalStringCompare.StrCmpLogicalW( v2, v1 );
		}
		
		private int CompareInt( int v1, int v2 )
		{
			if ( m_direction == SortOrder.Ascending )
				return v1.CompareTo( v2 );
	
			return v2.CompareTo( v1 );
		}		
							  
		#endregion
	}
}
