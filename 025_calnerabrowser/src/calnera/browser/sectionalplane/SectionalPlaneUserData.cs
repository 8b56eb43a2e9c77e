using System;
using System.Collections.Generic;

namespace calnera.browser.sectionalplane
{
    /// <summary>
    /// The sectional planes of a document, kept once in its user data; Changed tells the views
    /// that show them when the list changes.
    /// </summary>
    public partial class SectionalPlaneUserData
    {
        private const string UserDataKey = "sectionalplane.documentuserdata";

        private readonly List<SectionalPlane> m_planes = new List<SectionalPlane>();

        public event EventHandler Changed;

        /// <summary>
        /// The planes of the document, made on first use; null without a document.
        /// </summary>
        public static SectionalPlaneUserData GetInstance(Document document)
        {
            if (document == null)
                return null;
            lock (document.UserData)
            {
                if (!document.UserData.GetData(UserDataKey, out SectionalPlaneUserData data))
                {
                    data = new SectionalPlaneUserData();
                    document.UserData.SetData(UserDataKey, data);
                }
                return data;
            }
        }

        public SectionalPlane[] GetAll()
        {
            lock (m_planes)
            {
                return m_planes.ToArray();
            }
        }
    }
}
