/*
 * Base implementation that keeps one StatusList instance for its whole life and replaces its
 * contents through setStatus. Subclasses call setStatus, and StatusChanged is raised only when the
 * contents may have changed.
 */
namespace DynamicsModule
{
    public class StatusOwnerBase : StatusOwner
    {
        public dynamics.model.StatusList Status { get { return m_statusList; } }

        public event StatusChangedEventHandler StatusChanged;

        protected void FireStatusChanged()
        {
            if (null != StatusChanged)
            {
                StatusChanged(this);
            }
        }
        protected void setStatus(dynamics.model.StatusList statusList)
        {
            if (null == statusList)
            {
                statusList = new dynamics.model.StatusList();
            }
            // A null argument counts as an empty list. Two empty lists return without firing.
            // Non-empty input is always copied and fires, even when it matches the current
            // contents.
            if (statusList.IsEmpty && m_statusList.IsEmpty)
            {
                return;
            }
            // Passing the owned list itself returns early; otherwise Clear would empty it before
            // AddAll copied from it.
            if (m_statusList == statusList)
            {
                return;
            }
            m_statusList.Clear();
            m_statusList.AddAll(statusList);
            FireStatusChanged();
        }

        protected dynamics.model.StatusList m_statusList = new dynamics.model.StatusList();
    }
}
