/*
 * List row for one restore point, copying its id, name, description, restorability and creation
 * time once in the constructor. The name becomes the row text, and one sub-item shows the creation
 * time in local time. The setters only change fields, so assigning a property later does not
 * update the displayed text.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser
{
    internal class SnapshotItem : ListViewItem
    {
        private string m_description;

        private DateTime m_snapshotTime;

        /// <summary>
        /// Same id that RestoreSnapshotJob receives as ulong when this point is restored.
        /// </summary>
        private long m_snapshotId;

        private bool m_isRestorable;

        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        public DateTime SnapshotTime
        {
            get
            {
                return m_snapshotTime;
            }
            set
            {
                m_snapshotTime = value;
            }
        }

        public long SnapshotId
        {
            get
            {
                return m_snapshotId;
            }
            set
            {
                m_snapshotId = value;
            }
        }

        public bool IsRestorable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isRestorable;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isRestorable = value;
            }
        }

        public SnapshotItem(RestorePoint restorePoint)
        {
            SnapshotId = restorePoint.Id;
            base.Text = restorePoint.Name;
            Description = restorePoint.Description;
            IsRestorable = restorePoint.IsRestorable;
            SnapshotTime = restorePoint.CreationTime;
            // A Local time is left as is; a Utc or Unspecified time is treated as UTC, so noon UTC
            // shows as 14:00 on a machine at UTC+2.
            SnapshotTime = SnapshotTime.ToLocalTime();
            DateTime snapshotTime = SnapshotTime;
            DateTime snapshotTime2 = SnapshotTime;
            // Shows the short date, a comma and space, then the short time, formatted by the
            // current culture.
            base.SubItems.Add(snapshotTime2.ToShortDateString() + ", " + snapshotTime.ToShortTimeString());
            GC.KeepAlive(this);
        }
    }
}
