/*
 * Holds bookmarks and storyboard JSON keyed by scope id, plus three visibility flags, for a
 * document or a viewer context. One instance lives in the owner's UserData under a fixed key.
 * GetInstance returns that instance, creating and storing one if none is there, while
 * TryGetInstance only reads and returns null when it is absent. Passing null to GetInstance gives
 * a fresh instance that is stored nowhere, so changes made to it are not kept.
 */
using System.Collections.Generic;
using calnera.browser;
using calnera.browser.annotations;
using calnera.browser.database;
using calnera.browser.drawing;
using calnera.eveviewer.bookmarks;
using Newtonsoft.Json;

namespace calnera.eveviewer.viewer
{
	class EveUserData
	{
		/// <summary>
		/// Keyed by scope id with the default ordinal string comparer, so keys are case-sensitive.
		/// </summary>
		private Dictionary<string, Bookmark> m_bookmarks = new Dictionary<string, Bookmark>();
		private Dictionary<string, string> m_storyboards = new Dictionary<string, string>();
		/// <summary>
		/// Documents and viewer contexts use the same key, each in its own UserData store.
		/// </summary>
		private static string UserDataKey = "eveviewer.documentuserdata";

		public bool BookmarksVisible { get; internal set; }
		public bool StoryboardVisible { get; internal set; }

		public bool IsScalebarVisible { get; internal set; }

		/// <summary>
		/// The private constructor means instances only come from Create and the GetInstance
		/// methods.
		/// </summary>
		private EveUserData() { }

		internal static EveUserData Create()
		{
			return new EveUserData();
		}

        public static EveUserData GetInstance(Document document)
        {
            if (document is null)
                return new EveUserData();

            document.UserData.GetData(EveUserData.UserDataKey, out object userData);
            EveUserData eveUserData = userData as EveUserData;

            // A stored value of another type also yields null here and is overwritten with a new
            // instance.
            if (eveUserData == null)
            {
				eveUserData = new EveUserData();
                document.UserData.SetData(EveUserData.UserDataKey, eveUserData);
            }

            return eveUserData;
        }

        public static EveUserData GetInstance(ViewerContext viewerContext)
        {
            if (viewerContext is null)
                return new EveUserData();

            viewerContext.UserData.GetData(EveUserData.UserDataKey, out object userData);
            EveUserData eveUserData = userData as EveUserData;

            if (eveUserData == null)
            {
                eveUserData = new EveUserData();
                viewerContext.UserData.SetData(EveUserData.UserDataKey, eveUserData);
            }

            return eveUserData;
        }

        public static EveUserData TryGetInstance(Document document)
        {
            if (document is null)
                return null;

            document.UserData.GetData(EveUserData.UserDataKey, out object userData);
            return userData as EveUserData;
        }

        public static EveUserData TryGetInstance(ViewerContext viewerContext)
        {
            if (viewerContext is null)
                return null;

            viewerContext.UserData.GetData(EveUserData.UserDataKey, out object userData);
            return userData as EveUserData;
        }

        public Bookmark GetBookmark(string scopeId)
        {
            // An unknown scope id returns null; a null scope id makes the dictionary throw.
            m_bookmarks.TryGetValue(scopeId, out Bookmark bookmark);
            return bookmark;
        }

        public void SetBookmark(string scopeId, Bookmark bookmark)
        {
            // A null bookmark removes the scope's entry, and removing a missing entry does
            // nothing.
            if (bookmark == null)
            {
                m_bookmarks.Remove(scopeId);
                return;
            }

            m_bookmarks[scopeId] = bookmark;
        }

        public string GetStoryboardJson(string scopeId)
        {
            m_storyboards.TryGetValue(scopeId, out string storyboard);
            return storyboard;
        }

        public void SetStoryboardJson(string scopeId, string storyboardJson)
        {
            // Null removes the entry, the same way as for bookmarks.
            if (storyboardJson == null)
            {
                (m_storyboards as IDictionary<string, string>).Remove(scopeId);
                return;
            }

            m_storyboards[scopeId] = storyboardJson;
        }

        /// <summary>
        /// Only storyboards are cleared; bookmarks and flags stay as they are.
        /// </summary>
        public void ClearStoryboards()
        {
            m_storyboards.Clear();
        }
	}
}
