/*
 * Keeps pending edit text beside the committed Content and holds CanApply equal to whether the two
 * differ. The overridden OnPropertyChanged recomputes CanApply whenever either value changes, so
 * the flag follows both direct sets and SetAllContent.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using System;

namespace metadataviewer.model
{
    internal class InlineEditViewItem : EditViewItem
    {
        public InlineEditViewItem(Action<ViewerContext, ViewItem> action) : base(action)
        {
            // Both strings are still null here, so CanApply starts as false.
            m_canApply = Content != EditContent;
        }

        public bool IsReadOnly { get; set; }

        public bool CanApply { get => m_canApply; private set { if (m_canApply != value) { m_canApply = value; OnPropertyChanged(nameof(CanApply)); } } }

        public string EditContent
        {
            get
            {
                return m_editContent;
            }
            set
            {
                if (m_editContent != value)
                {
                    m_editContent = value;

                    OnPropertyChanged(nameof(EditContent));
                }
            }
        }

        /// <summary>
        /// Sets both values so that CanApply ends false. When the edit text already matches, only
        /// Content is set, and its own notification triggers the recompute.
        /// </summary>
        public void SetAllContent(string content)
        {
            if (m_editContent == content)
            {
                this.Content = content;
            }
            else
            {
                // The field is written directly so that the Content change below recomputes
                // CanApply with both values already equal.
                m_editContent = content;
                this.Content = content;
                OnPropertyChanged(nameof(EditContent));
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only these two properties affect CanApply. The CanApply notification itself falls
            // through here without recursing.
            if (propertyName == nameof(Content) || propertyName == nameof(EditContent))
            {
                CanApply = Content != EditContent;
            }
        }

        private string m_editContent;
        private bool m_canApply;
    }
}
