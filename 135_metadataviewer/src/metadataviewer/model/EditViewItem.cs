/*
 * View item that carries an edit callback, plus the modifications the viewer must allow before
 * editing is enabled.
 */
using calnera.browser;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using System;

namespace metadataviewer.model
{
    internal class EditViewItem : ViewItem
    {
        private readonly Action<ViewerContext, ViewItem> m_action;

        public EditViewItem(Action<ViewerContext, ViewItem> action)
        {
            m_action = action;
        }

        public Modifications RequiredModifications { get; set; }

        public void OnEdit(ViewerContext viewerContext)
        {
            // A null action makes OnEdit do nothing. Otherwise the callback receives the context
            // and this item.
            m_action?.Invoke(viewerContext, this);
        }

    }
}
