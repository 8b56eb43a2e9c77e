/*
 * Shows a list of landmark annotation ids as a column: each list position becomes a row labelled
 * by the controller, and six actions add, remove or reorder entries. Adding and removing go
 * through the landmark controller, which is handed the adapter itself, and after a success the
 * adapter reports the new item count. Moving up or down is done here by swapping neighbouring
 * entries in the list, then refreshing, telling the controller the order changed and moving the
 * selection along. The two small action classes only set icon, text and button visibility for the
 * bulk entries.
 */
using calnera.browser.columncontrol;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser.scopefusion
{
    class AddAllAction : BaseAction
    {
        public AddAllAction(string itemName, ItemActionHandler actionHandler, ItemActionEnabler actionEnabler) :
            base(itemName, actionHandler, actionEnabler)
        {
            Descriptor.Icon = ItemActionsResources.Add;
            Descriptor.Label = "Add All Objects as Landmarks";
            Descriptor.ToolTip = "Add all objects of the image set as landmarks.";
            Descriptor.VisibleAsButton = false;
        }
    }

    class RemoveAllAction : BaseAction
    {
        public RemoveAllAction(string itemName, ItemActionHandler actionHandler, ItemActionEnabler actionEnabler) :
            base(itemName, actionHandler, actionEnabler)
        {
            Descriptor.Icon = ItemActionsResources.Remove;
            Descriptor.Label = "Remove All Landmarks";
            Descriptor.ToolTip = "Remove all landmarks from the list of this image set.";
            Descriptor.VisibleAsButton = false;
        }
    }

    class LandmarkColumnAdapter : ColumnAdapter
    {
        private ILandmarkListController LandmarkListController;
        /// <summary>
        /// The list instance given to the constructor and returned by LandmarkList; row count,
        /// labels and moves all read or change it directly.
        /// </summary>
        private IList<long> m_landmarkList;

        #region public
        public LandmarkColumnAdapter(IList<long> landmarkList, ILandmarkListController landmarkListController)
        {
            m_landmarkList = landmarkList;
            LandmarkListController = landmarkListController;

            Name = "Landmarks";

            // All six actions get the item name "Landmark"; the single add is hidden as a button,
            // like the two bulk actions.
            var addItemAction = new AddItemAction("Add Selected Object as", "Landmark", handleAddLandmark, addLandmarkPossible);
            addItemAction.Descriptor.VisibleAsButton = false;
            Actions.Add(addItemAction);
            Actions.Add(new AddAllAction("Landmark", handleAddAllLandmarks, addLandmarksPossible));
            Actions.Add(new RemoveItemAction("Landmark", handleRemoveLandmark));
            Actions.Add(new RemoveAllAction("Landmark", handleRemoveAllLandmarks, removeLandmarksPossible));
            Actions.Add(new MoveUpItemAction("Landmark", handleMoveUpLandmark));
            Actions.Add(new MoveDownItemAction("Landmark", handleMoveDownLandmark));

            // Populates the column from the list as it is at construction.
            refresh();
        }

        public IList<long> LandmarkList
        {
            get
            {
                return m_landmarkList;
            }
        }

        public long[] GetAnnotationIds(int[] indices)
        {
            // Maps row indices to the ids at those positions, e.g. indices [1] on [10,20] give
            // [20].
            return indices.Select(index => m_landmarkList[index]).ToArray();
        }
        #endregion

        #region private
        /// <summary>
        /// The enable checks ignore the selection and ask the controller, except remove-all, which
        /// only needs a non-empty list.
        /// </summary>
        private bool addLandmarkPossible(ItemAction action, ListView.SelectedIndexCollection selection)
        {
            return LandmarkListController.IsAddLandmarkPossible(this);
        }

        private bool addLandmarksPossible(ItemAction action, ListView.SelectedIndexCollection selection)
        {
            return LandmarkListController.IsAddAllLandmarksPossible(this);
        }

        private bool removeLandmarksPossible(ItemAction action, ListView.SelectedIndexCollection selection)
        {
            return m_landmarkList.Count > 0;
        }

        public override ColumnItem createItem(int idx)
        {
            // A row index past the end of the list gets null instead of an item.
            if (idx < m_landmarkList.Count)
                return new ColumnItem(LandmarkListController.getLandmarkLabel(this, idx));
            else
                return null;
        }

        public override int ItemCount
        {
            get { return m_landmarkList.Count; }
        }

        public bool handleAddLandmark(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            // The count event fires only when the controller reports success, and passes the count
            // read after the call.
            if (LandmarkListController != null && LandmarkListController.AddLandmark(this))
            {
                OnItemCountChanged(ItemCount);
                return true;
            }
            return false;
        }

        public bool handleAddAllLandmarks(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            if (LandmarkListController != null && LandmarkListController.AddAllLandmarks(this))
            {
                OnItemCountChanged(ItemCount);
                return true;
            }
            return false;
        }

        public bool handleRemoveLandmark(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            if (LandmarkListController != null && LandmarkListController.RemoveLandmark(this))
            {
                OnItemCountChanged(ItemCount);
                return true;
            }
            return false;
        }

        public bool handleRemoveAllLandmarks(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            // Repeats the non-empty rule of removeLandmarksPossible, so an empty list never
            // reaches the controller.
            if (LandmarkListController != null && m_landmarkList.Count > 0 && LandmarkListController.RemoveAllLandmarks(this))
            {
                OnItemCountChanged(ItemCount);
                return true;
            }
            return false;
        }

        public bool handleMoveUpLandmark(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            if (selection.Count > 0)
            {
                var index = selection[0];
                // The first row cannot move up; list [a,b,c] with row 2 selected becomes [a,c,b]
                // and row 1 is then selected.
                if (index != 0 && index < m_landmarkList.Count)
                {
                    var foo = m_landmarkList[index];
                    m_landmarkList.RemoveAt(index);
                    m_landmarkList.Insert(index - 1, foo);
                    // The column is refreshed before the controller hears of the new order, and
                    // the selection is set last so it lands on the moved entry.
                    refresh();
                    LandmarkListController.OnOrderChange(this);

                    setSelection((uint)(index - 1));
                    return true;
                }
            }
            return false;
        }

        public bool handleMoveDownLandmark(ItemAction action, ListView.SelectedIndexCollection selection, object parameters)
        {
            if (selection.Count > 0)
            {
                int index = selection[0];
                // The last row cannot move down; row 0 of [a,b,c] gives [b,a,c] with row 1
                // selected.
                if (index >= 0 && index != m_landmarkList.Count - 1)
                {
                    long foo = m_landmarkList[index];
                    m_landmarkList.RemoveAt(index);
                    m_landmarkList.Insert(index + 1, foo);
                    refresh();
                    LandmarkListController.OnOrderChange(this);

                    setSelection((uint)(index + 1));
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
