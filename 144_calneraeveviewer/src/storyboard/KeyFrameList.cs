/*
 * Holds the storyboard's keyframes as an observable collection and moves them to and from JSON,
 * through a file or a string, using KeyframeSerializer. Loading always replaces the current
 * contents.
 */
using calnera.service.storyboard;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace calnera.eveviewer.storyboard
{
    class KeyFrameList : ObservableCollection<Keyframe>
    {
        public void SaveAs(string filename)
        {
            Keyframe[] keyframeArray = this.ToArray();

            KeyframeSerializer.SaveFile(filename, keyframeArray);
        }

        public void LoadFrom(string filename)
        {
            Keyframe[] keyframeArray = KeyframeSerializer.LoadFile(filename);

            LoadKeyframes(keyframeArray);
        }

        public string SaveJson()
        {
            return KeyframeSerializer.SaveJson(this.ToArray());
        }

        public void LoadJson(string json)
        {
            Keyframe[] keyframeArray = KeyframeSerializer.LoadJson(json);

            LoadKeyframes(keyframeArray);
        }

        /// <summary>
        /// Clears first, so a null or empty array leaves the collection empty. KeyframeSerializer
        /// returns null when a load fails. Each keyframe is added one at a time, raising a change
        /// notification per item.
        /// </summary>
        public void LoadKeyframes(Keyframe[] keyframeArray)
        {
            this.Clear();

            if (keyframeArray == null || keyframeArray.Length == 0)
                return;

            foreach (Keyframe keyframe in keyframeArray)
            {
                Add(keyframe);
            }
        }


    }
}
