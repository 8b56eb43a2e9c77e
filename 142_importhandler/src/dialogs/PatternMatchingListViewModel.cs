/*
 * Feeds a virtual list view with one row per DataRow, showing an index and a file-name column
 * followed by values a regex pulls out of each file name. DataRows sets the rows, and ApplyRegex
 * fills a results array that runs parallel to them. Items are built only when the list asks for
 * them in OnRetrieveVirtualItem. There, updateItem appends columns according to the selector names
 * recorded by ApplyRegex. ApplyRegex must have run before items are drawn, because updateItem
 * reads those selectors even for rows without a result.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;

using BrowserControls;

namespace importhandler.dialogs
{
	internal class PatternMatchingListViewModel: VirtualListViewModel
	{	
		BrowserControls.VirtualListView	m_parent;
		/// <summary>
		/// Each entry becomes one list item; its index is the item index and also the index into
		/// m_patternResults.
		/// </summary>
		DataRow[]						m_rows;
		/// <summary>
		/// Parallel to m_rows; a null entry means the file name produced no result or ApplyRegex
		/// has not run since the rows were set.
		/// </summary>
		PatternResult[]					m_patternResults;
		/// <summary>
		/// Passed to every Get* call on a result, so displayed numbers are the matched values
		/// adjusted by these offsets.
		/// </summary>
		PatternOffsets					m_offsets;
        /// <summary>
        /// Selector names that decide which extra columns updateItem appends and in what order.
        /// </summary>
        StringCollection                m_foundSelectors;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">VirtualListView</param>
		public PatternMatchingListViewModel(BrowserControls.VirtualListView parent):
                base(parent)
		{
			m_parent = parent;
		}
			
		public DataRow[] DataRows
		{
			get
			{
				return m_rows;	
			}
			// Replacing the rows discards earlier matches: the results array is recreated at the
			// new length with all entries null.
			set
			{
				m_rows = value;	
                m_patternResults = new PatternResult[m_rows.Length];
				ClearItemCache();
				ItemCount = 0;
				ItemCount = m_rows.Length;
			}
		}	

        public PatternResult[] PatternResults
        {
            get
            {
                return m_patternResults;
            }
        }

		/// <summary>
		/// Results are stored before the offsets and selectors, and the item cache is cleared only
		/// after all three are in place, so no item is rebuilt from a half-applied state.
		/// </summary>
		public void ApplyRegex(Regex regex, PatternOffsets patternOffsets, StringCollection foundSelectors)
		{

			for (int i = 0; i < m_rows.Length; i++)
			{
				DataRow dataRow = m_rows[i];
				
				PatternResult result = PatternMatching.ApplyRegex(dataRow["file"].ToString(), regex);
				m_patternResults[i] = result;
				
				if (result != null)
				{
					// Back-link used by updateItem to read the row's "in_c" channel array for
					// channel groups.
					result.Row = dataRow;
				}
			}

			m_offsets = patternOffsets;
			m_foundSelectors = foundSelectors; 

			ClearItemCache();
			NotifyModelChanged();
		}
        
      

		protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs args)
		{
			DataRow row = m_rows[args.ItemIndex];
			ListViewItem displayedItem = createItem(row);

			PatternResult result = m_patternResults[args.ItemIndex];
			
			updateItem(displayedItem, result);

			// Pads with empty cells so every column has a sub-item even when the selectors
			// produced fewer columns.
			while (displayedItem.SubItems.Count < m_parent.Columns.Count)
			{
				displayedItem.SubItems.Add(string.Empty);
			}

			args.Item = displayedItem;
		}


		private ListViewItem createItem(DataRow row)
		{

			string index = row["index"].ToString();
			string fileName = row["file"].ToString();

			//add the neccessary subitems for column browser to work correctly
			ListViewItem item = new ListViewItem(index);
			item.SubItems.Add(fileName);


			return item;
		}

		private void addSubItem(ListViewItem listViewItem, int value)
		{
			// UseItemStyleForSubItems must be false, otherwise the red ForeColor on the sub-item
			// is ignored.
			if (value < 0)
			{
			  ListViewItem.ListViewSubItem subItem = listViewItem.SubItems.Add(value.ToString());

			  listViewItem.UseItemStyleForSubItems = false;
			  subItem.ForeColor = System.Drawing.Color.Red;
			}
			else
			  listViewItem.SubItems.Add(value.ToString());	
		}

		/// <summary>
		/// Red "?" marks a value that could not be extracted.
		/// </summary>
		private void addErrorSubItem(ListViewItem listViewItem)
		{
		  ListViewItem.ListViewSubItem subItem = listViewItem.SubItems.Add("?");

		  listViewItem.UseItemStyleForSubItems = false;
		  subItem.ForeColor = System.Drawing.Color.Red;
		}

		private void updateItem(ListViewItem item, PatternResult result)
		{
			// A row without a match gets one red "?" per selector entry rather than per displayed
			// column.
			if (result == null)
			{
                for (int i = 0; i < m_foundSelectors.Count; i++ )
                  addErrorSubItem(item);

				return;
			}


            // "x" and "gx" share one column: X wins, GridX is the fallback, "-" if neither
            // matched.
            if ((m_foundSelectors.Contains("x")) || (m_foundSelectors.Contains("gx")))
            {
                //if X is available
                if (result.X != null)
                    item.SubItems.Add(result.GetX(m_offsets).ToString());

                //if X is not available but GridX we use GridX as X factor  
                else if (result.GridX != null)
                    item.SubItems.Add(result.GetGridX(m_offsets).ToString());

                else
                    item.SubItems.Add("-");
            }


            if ((m_foundSelectors.Contains("y")) || (m_foundSelectors.Contains("gy")))
            {
                //if Y is available
                if (result.Y != null)
                    item.SubItems.Add(result.GetY(m_offsets).ToString());

                //if Y is not available but GridY we use GridY as Y factor 
                else if (result.GridY != null)
                    item.SubItems.Add(result.GetGridY(m_offsets).ToString());

                else
                    item.SubItems.Add("-");
            }

            // Channel group takes precedence over a plain channel; both never appear together.
            if (m_foundSelectors.Contains("gc"))
            {
                //if ChannelGroup is available
                if (result.ChannelGroup != null)
                {
                    ChannelArray channelArray = result.Row["in_c"] as ChannelArray;
                    ChannelArray channels = new ChannelArray(new int[channelArray.Channels.Length]);

                    int index = result.GetChannelGroup(m_offsets);

                    if (index < 0)
                    {
                        ListViewItem.ListViewSubItem subItem2 = item.SubItems.Add(index.ToString());
                        item.UseItemStyleForSubItems = false;
                        subItem2.ForeColor = System.Drawing.Color.Red;
                    }
                    else {
                        for (int ci = 0; ci < channelArray.Channels.Length; ci++)
                        {
                            // Each source channel is shifted by group index times channel count,
                            // e.g. channels {0,1,2} with group 2 become {6,7,8}; a negative group
                            // is shown alone in red instead.
                            channels.Channels[ci] = index * channelArray.Channels.Length + channelArray.Channels[ci];
                        }
                        item.SubItems.Add(channels.ToString());
                    }
                }
                else
                    item.SubItems.Add("-");
            }
            else if (m_foundSelectors.Contains("c"))
            {
                //if Channel is available
                if (result.Channel != null)
                    addSubItem(item, result.GetChannel(m_offsets));
                else
                    item.SubItems.Add("-");
            }

            // Plane, frame and scope follow the same rule: a red cell for negative values, "-"
            // when absent.
            if (m_foundSelectors.Contains("p"))
            {
                //if Plane is available
                if (result.Plane != null)
                    addSubItem(item, result.GetPlane(m_offsets));
                else
                    item.SubItems.Add("-");
            }

            if (m_foundSelectors.Contains("f"))
            {
                //if Frame is available
                if (result.Frame != null)
                    addSubItem(item, result.GetFrame(m_offsets));
                else
                    item.SubItems.Add("-");
            }

            if (m_foundSelectors.Contains("s"))
            {
                //if Scope is available
                if (result.Scope != null)
                    addSubItem(item, result.GetScope(m_offsets));
                else
                    item.SubItems.Add("-");
            }
		}


		
	}
}
