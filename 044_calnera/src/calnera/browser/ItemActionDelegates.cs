/*
 * Delegate signatures shared by actions and list controls. Enablers and handlers receive the
 * action and the current ListView selection, and handlers also get an arbitrary parameter object.
 * The listener delegates carry the sender plus the changed value.
 */
namespace calnera.browser
{
	public delegate bool ItemActionEnabler(ItemAction action, System.Windows.Forms.ListView.SelectedIndexCollection selection);
	public delegate bool ItemActionHandler(ItemAction action, System.Windows.Forms.ListView.SelectedIndexCollection selection, object @params);

	public delegate void ItemActionEnablementChangedListener(ItemAction action, bool enabled);

	public delegate void SetSelectionEventListener(object sender, uint[] indices);
	public delegate void RefreshListener(object sender);
	public delegate void SelectionChangedListener(object sender, System.Windows.Forms.ListView.SelectedIndexCollection selection);
	public delegate void SelectionDoubleClickedListener(object sender, System.Windows.Forms.ListView.SelectedIndexCollection selection);
	public delegate void ReadOnlyChangedListener(object sender, bool readOnly);
	public delegate void ItemCountChangedListener(object sender, int itemCount);
}
