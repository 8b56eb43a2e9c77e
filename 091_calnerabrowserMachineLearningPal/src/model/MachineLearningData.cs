/*
 * Keeps, per viewer, an in-memory map from class tags to the ids of document objects that carry
 * them. It answers id queries either from that map or straight from the document's object store.
 * Set attaches one instance to a ViewerContext's user data and subscribes it to the document's
 * command stack; Clear unsubscribes and detaches it; Get returns it or null. Two structures are
 * kept in step: classTagsOfAllTrainings lists every known tag, and objectIdsPerClass pairs each of
 * those tags with its id list. classTagsOfLoadedTraining is a separate list fed only by
 * AddExistingTag. ReloadIdList rebuilds the map and runs again when an id-reloading command is
 * undone or redone.
 */
using calnera.analysis.classifier;
using calnera.browser.image;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.browser.MachineLearningPalette.tool;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.browser.commands;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;
using static calnera.analysis.classifier.MachineLearningSerializer;

namespace calnera.browser.MachineLearningPalette.model
{
    internal class MachineLearningData
    {
        /// <summary>
        /// Key under which the instance sits in the viewer's user data; Get, Set and Clear all use
        /// it.
        /// </summary>
        private const string UserDataKey = "MachineLearningBrushToolData";

        /// <summary>
        /// Guards against subscribing the command-stack handler twice; ConnectEvent sets it and
        /// DisConnectEvent clears it.
        /// </summary>
        private bool eventsConnected;

        public const string NOTAG = "MISSINGTAG";


        /// <summary>
        /// Tags that have instances in the loaded classifier
        /// </summary>
        private List<string> classTagsOfLoadedTraining;

        /// <summary>
        /// Ids for each tag
        /// </summary>
        private List<Tuple<string, List<long>>> objectIdsPerClass;

        /// <summary>
        /// All class tags that have been added. Includes classifiers that are not used for prediction
        /// </summary>
        private List<String> classTagsOfAllTrainings;

        public PCPanelController? Controller { get; set; }

        public String SelectedTag { get; set; }
        public int SelectedColor { get; set; }
        public bool IsVisible { get; set; }
        public bool IsDirty { get; set; }

        /// <summary>
        /// TrainingName and IsDirty are copied only when both the controller and its view model
        /// exist; otherwise TrainingName stays null and IsDirty false. All lists start empty, so
        /// nothing is mapped until ReloadIdList or AddClassTag runs.
        /// </summary>
        public MachineLearningData(String tag, int color, bool isVisible, PCPanelController controller)
        {
            Controller = controller;
            SelectedTag = tag;
            SelectedColor = color;
            IsVisible = isVisible;
            eventsConnected = false;
            classTagsOfLoadedTraining = new List<string>();
            objectIdsPerClass = new List<Tuple<string, List<long>>>();
            classTagsOfAllTrainings = new List<string>();
            if (controller != null && controller.ViewModel != null)
            {
                IsDirty = controller.ViewModel.IsDirty;
                TrainingName = controller.ViewModel.TrainingName;
            }
        }

        /// <summary>
        /// Unsubscribes before removing, because once the entry is gone from user data, Get can no
        /// longer find the instance to unsubscribe it. A null context does nothing.
        /// </summary>
        public static void Clear(ViewerContext viewerContext)
        {
            if (viewerContext != null)
            {
                MachineLearningData? mlData = Get(viewerContext);
                if (mlData != null)
                {
                    mlData.DisConnectEvent(viewerContext);
                }
                
                viewerContext.UserData.RemoveData(UserDataKey);
            }
        }

        /// <summary>
        /// Check which tag each id of the idsToUpdate is matching. The return list has one match from the tagList per index in idsToUpdate
        /// </summary>
        public static List<String> MatchTagsToIds(ViewerContext viewerContext, List<long> idsToUpdate, List<string> tagList)
        {
            List<String> matchedTags = new List<string>();

            // One command session serves every lookup and is disposed when the loop ends.
            using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(viewerContext.getDocument(), DocumentStorageType.Objects).CreateCommands())
            {
                foreach (long id in idsToUpdate)
                {
                    var tagsForId = commands.GetTags(id);
                    List<String> matchingTag = new();
                    tagList.ForEach((tag) =>
                    {
                        if (tagsForId.Any(t => t.Name == tag))
                        {
                            matchingTag.Add(tag);
                        }
                    });
                    // An id gets String.Empty when zero or several entries of tagList match, or
                    // when its object no longer exists. For example, with tagList [A, B], an id
                    // tagged A and B gets an empty entry, while one tagged only B gets B.
                    if (matchingTag.Count != 1 || commands.GetObject(id) == null)
                    {
                        matchedTags.Add(String.Empty);
                    }
                    else
                    {
                        matchedTags.Add(matchingTag.FirstOrDefault());
                    }
                }
            }
            return matchedTags;
        }

        /// <summary>
        /// Keeps only the ids whose scope equals the image's scope, in input order.
        /// </summary>
        public static List<long> FilterIdListForImageSet(ViewerContext viewerContext, IImage5D imageID, List<long> ids)
        {
            return FilterIdsForImageSetInternal(viewerContext, imageID, ids);
        }

        /// <summary>
        /// Returns null both for a null context and when nothing has been stored yet.
        /// </summary>
        public static MachineLearningData? Get(ViewerContext viewerContext)
        {
            if (viewerContext == null)
            {
                return null;
            }
            MachineLearningData? data;
            if (viewerContext.UserData.GetData<MachineLearningData>(UserDataKey, out data))
            {
                return data;
            }
            return null;
        }
        /// <summary>
        /// Replaces any instance stored under the key and subscribes the new one; Set does not
        /// unsubscribe a previously stored instance, Clear does that.
        /// </summary>
        public static void Set(ViewerContext viewerContext, MachineLearningData MLdata)
        {
            if (viewerContext == null)
            {
                return;
            }
            viewerContext.UserData.SetData(UserDataKey, MLdata);

            MLdata.ConnectEvent(viewerContext);
        }

        #region Internal methods
        public String TrainingName { get; set; }

        /// <summary>
        /// Returns the live internal list, so changes made by the caller alter this instance's
        /// state.
        /// </summary>
        public List<string> GetAllExistingClassTags()
        {
            return classTagsOfAllTrainings;
        }

        /// <summary>
        /// Only this method and ClearExistingTags touch the loaded-training list that
        /// GetAllIdsForName checks; duplicates are ignored.
        /// </summary>
        public void AddExistingTag(string tag)
        {
            if (!classTagsOfLoadedTraining.Contains(tag))
            {
                classTagsOfLoadedTraining.Add(tag);
            }
        }
        public void ClearExistingTags()
        {
            classTagsOfLoadedTraining.Clear();
        }

        /// <summary>
        /// Removes the id from every class list, since nothing stops the same id from being listed
        /// under several tags.
        /// </summary>
        public void RemoveIdFromList(long id)
        {
            objectIdsPerClass.ForEach(list =>
            {
                list.Item2.Remove(id);
            });

        }
        /// <summary>
        /// Adds the id only under a tag that is already registered, so an unknown tag is silently
        /// ignored; an id already present is not added again.
        /// </summary>
        public void AddIdToList(long id, String tag)
        {
            objectIdsPerClass.ForEach(list =>
            {
                if (list.Item1 == tag && !(list.Item2.Contains(id)))
                {
                    list.Item2.Add(id);
                }
            });

        }

        /// <summary>
        /// Deletes every class whose tag starts with the tag built from an empty class name and the
        /// training name. Matches are collected first because DeleteClassTagInternal removes from
        /// objectIdsPerClass, which must not change while the foreach enumerates it.
        /// </summary>
        public void DeleteTrainingFromList(string trainingName)
        {
            string startString = CreateTag(String.Empty, trainingName);
            List<Tuple<String,  List<long>>> listToDelete = new List<Tuple<String, List<long>>> ();

            foreach (Tuple<String, List<long>> item in objectIdsPerClass)
            {
                if (item.Item1.StartsWith(startString))
                {
                    listToDelete.Add(item);
                }                
            }

            foreach (Tuple<String, List<long>> toDel in listToDelete)
            {
                DeleteClassTagInternal(toDel.Item1);
            }
        }

        public void AddClassTag(String tag)
        {
            AddClassTagInternal(tag);
        }        

        public void DeleteClassTag(string tag)
        {
            DeleteClassTagInternal(tag);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt(i) does not shift entries still to be visited, and so
        /// that renamed entries appended at the end are never revisited. The id list object is
        /// carried over, not copied, and each renamed entry moves to the end of both lists.
        /// </summary>
        public void TrainingNameChanged(String oldTrainingName, string newTrainingName)
        {
            for (int i = objectIdsPerClass.Count - 1; i >= 0; i--)
            {
                if (objectIdsPerClass[i].Item1.StartsWith(oldTrainingName + GetNameSeperator()))
                {
                    Tuple<String, List<long>> oldtuple = objectIdsPerClass[i];
                    // The StartsWith check guarantees that the first occurrence of the old name is
                    // at index 0, so only the training prefix is rewritten.
                    string newTag = ReplaceFirst(oldtuple.Item1, oldTrainingName, newTrainingName);
                    classTagsOfAllTrainings.Remove(oldtuple.Item1);
                    classTagsOfAllTrainings.Add(newTag);
                    objectIdsPerClass.Add(Tuple.Create<string, List<long>>(newTag, oldtuple.Item2));
                    objectIdsPerClass.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Renames a class tag in both lists, keeping its id list object and moving the entry to
        /// the end.
        /// </summary>
        public void ClassNameChanged(string oldClassTag, string newClassTag)
        {
            for (int i = 0; i < objectIdsPerClass.Count; i++)
            {
                if (objectIdsPerClass[i].Item1 == oldClassTag)
                {
                    classTagsOfAllTrainings.Remove(oldClassTag);
                    classTagsOfAllTrainings.Add(newClassTag);
                    objectIdsPerClass.Add(Tuple.Create<string, List<long>>(newClassTag, objectIdsPerClass[i].Item2));
                    objectIdsPerClass.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the map from scratch. It first adds the classes of every meta info from the
        /// controller's helper, then the view model's classes under its training name, and adds
        /// each tag only once.
        /// </summary>
        public void ReloadIdList()
        {
            ViewerContext? viewerContext = Controller.ViewerContext;
            if (viewerContext == null)
            {
                return;
            }
            // Clearing both lists first makes AddClassTagInternal append entries in exactly the
            // order tags enter tagList, and the index-based copy at the end depends on that.
            objectIdsPerClass.Clear();
            classTagsOfAllTrainings.Clear();

            RandomForestClassifierMetadata.Load(viewerContext.getDocument()).AsEnumerable().Reverse().ToList();


            List<String> tagList = new List<string>();

            // Add all classifiers used for predictions
            if (Controller?.MetaInfoHelper?.GetMetaInfos() != null)
            {
                // A tag already added from another meta info is skipped, so it is queried from
                // storage only once.
                foreach (var meta in Controller?.MetaInfoHelper?.GetMetaInfos())
                {
                    if (meta != null)
                    {
                        foreach (var item in meta.ClassList)
                        {
                            string tag = CreateTag(item.Name, meta.TrainingName);
                            if (!classTagsOfAllTrainings.Contains(tag))
                            {
                                tagList.Add(tag);
                                AddClassTagInternal(tag);
                            }
                        }
                    }
                }
            }

            Controller.ViewModel.Classes.ToList().ForEach(c =>
            {
                string tag = CreateTag(c.Name, Controller.ViewModel.TrainingName);
                if (!classTagsOfAllTrainings.Contains(tag))
                {
                    tagList.Add(tag);
                    AddClassTagInternal(tag);
                }
            });

            // Get the ids for each tag from the document
            List<List<long>> allIdsPerTag = GetAllIdsForTagFromStorage(viewerContext, tagList);
            // allIdsPerTag[i] belongs to tagList[i], which is also objectIdsPerClass[i] because
            // both were filled together after the clear. For example, tags [T1, T2] give two
            // entries in each list, copied pairwise. These lookups cover the whole document, not
            // one image.
            for (int i = 0; i < allIdsPerTag.Count; i++)
            {
                objectIdsPerClass[i].Item2.AddRange(allIdsPerTag[i]);
            }
        }

        #endregion

        #region Public Api
        /// <summary>
        /// Returns the cached list for the tag, which is the live internal list when the tag is
        /// known and a fresh empty list otherwise.
        /// </summary>
        public List<long> GetAllIdsForTag(String tag)
        {
         return GetAllIdsForTagInternal(tag);
        }

        /// <summary>
        /// Narrows the cached ids for the tag to the image's scope; the result is a new list.
        /// </summary>
        public List<long> GetAllIdsForTag(ViewerContext viewerContext, IImage5D image, String tag)
        {
            return GetAllIdsForTagInternal(viewerContext, image, tag);
        }

        /// <summary>
        /// Unlike GetAllExistingClassTags, returns the loaded-training list filled by
        /// AddExistingTag, again as the live internal list.
        /// </summary>
        public List<String> GetAllExistingTags()
        {
            return classTagsOfLoadedTraining;
        }

        /// <summary>
        /// Limited to the image's scope. Only objects that carry the class tag are returned.
        /// </summary>
        public List<long> GetAllIdsForTagFromStorage(ViewerContext viewerContext, IImage5D image, String tag)
        {
            // Queries the store rather than the cache, so it reflects the document even before
            // ReloadIdList runs; a null context or document yields an empty list.
            if (viewerContext ==  null)
            {
                return new List<long>();
            }
            if (viewerContext?.getDocument() != null)
            {
                using (IObjectStore objectStore = DocumentObjectStore.GetStore(viewerContext.getDocument(), DocumentStorageType.Objects).CreateStore())
                {
                    var findIDSelection = new FindObjectIdSelection
                    {
                        ScopeId = objectStore.GetScopeID(image),
                        Tags = new String[] { tag },
                        TagMode = TagSelectionMode.AnyTag,
                    };

                    return objectStore.FindObjectIds(findIDSelection).ToList();
                }
            }
            else
            {
                return new List<long>();
            }
        }

        /// <summary>
        /// Takes the ids from the cache, then drops any whose object is no longer in the store.
        /// Without a document the result is empty even if ids are cached.
        /// </summary>
        public List<MLObjectInfo> GetAllObjInfosForTag(ViewerContext viewerContext, String tag)
        {
            List<MLObjectInfo> objInfo = new List<MLObjectInfo>();
            List<long> ids = GetAllIdsForTagInternal(tag);
            if (viewerContext != null && viewerContext?.getDocument() != null)
            {
                using (IObjectStoreCommands objectStoreCommands = DocumentObjectStore.GetStore(viewerContext.getDocument(), DocumentStorageType.Objects).CreateCommands())
                {
                    foreach (long id in ids)
                    {
                        StorageObject? obj = objectStoreCommands.GetObject(id);
                        if (obj != null)
                        {
                            objInfo.Add(new MLObjectInfo() { ID = id, Name = obj.Name, ScopeID = obj.ScopeID });
                        }
                    }
                }
            }
            return objInfo;
        }

        /// <summary>
        /// Returns true when at least one given id is cached under a tag starting with TrainingName
        /// plus the name separator; null or empty input gives false. For example, ids [7, 9] give
        /// true if 9 is cached under such a tag.
        /// </summary>
        public bool IdsBelongToCurrentTraining(long[] ids)
        {
            if (ids == null || ids.Length == 0)
            {
                return false;
            }
            ISet<long> sortedIds = new SortedSet<long>(ids);
            List<String> relevantTags = classTagsOfAllTrainings.Where(tag => tag.StartsWith(TrainingName + GetNameSeperator())).ToList();

            return objectIdsPerClass.Any(x => relevantTags.Contains(x.Item1) && sortedIds.Overlaps(x.Item2));
        }

        /// <summary>
        /// Needs the tag both in the loaded-training list and in the cache; a tag known only to the
        /// cache yields an empty list. A found list is the live internal one.
        /// </summary>
        public List<long> GetAllIdsForName(ViewerContext viewerContext, string className)
        {
            string tag = CreateTag(className, TrainingName);
            if (classTagsOfLoadedTraining.Contains(tag))
            {
                int index = objectIdsPerClass.FindIndex(rfClass => rfClass.Item1 == tag);
                if (index >= 0)
                {
                    return objectIdsPerClass[index].Item2;
                }
            }
            return new List<long>();
        }

        #endregion

        #region General outside helper methods

        /// <summary>
        /// Returns one id list per tag, in tag order, so result index i matches tags[i].
        /// </summary>
        private static List<List<long>> GetAllIdsForTagFromStorage(ViewerContext viewerContext, List<String> tags)
        {
            List<List<long>> ids = new List<List<long>>();

            tags.ForEach(tag =>
            {
                ids.Add(GetAllIdsForTagFromStorage(viewerContext, tag));
            });

            return ids;
        }


        /// <summary>
        /// Unlike the public overload, sets no ScopeId, so it finds tagged objects of every image
        /// in the document.
        /// </summary>
        private static List<long> GetAllIdsForTagFromStorage(ViewerContext viewerContext, String tag)
        {
            if (viewerContext == null)
            {
                return new List<long>();
            }
            if (viewerContext?.getDocument() != null)
            {
                using (IObjectStore objectStore = DocumentObjectStore.GetStore(viewerContext.getDocument(), DocumentStorageType.Objects).CreateStore())
                {
                    var findIDSelection = new FindObjectIdSelection
                    {
                        Tags = new String[] { tag },
                        TagMode = TagSelectionMode.AnyTag,
                    };

                    return objectStore.FindObjectIds(findIDSelection).ToList();
                }
            }
            else
            {
                return new List<long>();
            }
        }

        /// <summary>
        /// Replaces only the first occurrence: text "t-a-t" with search "t" and replace "u" gives
        /// "u-a-t". If search is absent, the text is returned unchanged.
        /// </summary>
        private static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Compares each id's scope with the image's scope inside one command session and keeps
        /// only equal ones in input order; no context or document gives an empty list.
        /// </summary>
        private static List<long> FilterIdsForImageSetInternal(ViewerContext viewerContext, IImage5D image, List<long> ids)
        {
            List<long> result = new List<long>();
            if (viewerContext != null && viewerContext?.getDocument() != null)
            {
                using (IObjectStoreCommands objectStoreCommands = DocumentObjectStore.GetStore(viewerContext.getDocument(), DocumentStorageType.Objects).CreateCommands())
                {
                    ScopeID scopeIDForImage = objectStoreCommands.GetScopeID(image);
                    foreach (long id in ids)
                    {
                        if (scopeIDForImage == objectStoreCommands.GetScope(id))
                        {
                            result.Add(id);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Needs a document; without one nothing is subscribed and eventsConnected stays false, so
        /// a later Set tries again.
        /// </summary>
        private void ConnectEvent(ViewerContext viewerContext)
        {
            Document document = viewerContext.getDocument();
            if (document != null && !eventsConnected)
            {
                document.CommandStackChanged += MachineLearningData_CommandStackChanged;
                eventsConnected = true;
            }
        }

        /// <summary>
        /// Unsubscribes only from the document of the given context; without a document the flag
        /// stays set.
        /// </summary>
        private void DisConnectEvent(ViewerContext? viewerContext)
        {
            Document? document = viewerContext?.getDocument();
            if (document != null && eventsConnected)
            {
                document.CommandStackChanged -= MachineLearningData_CommandStackChanged;
                eventsConnected = false;
            }

        }

        /// <summary>
        /// Save notifications are ignored. Only undo or redo of a CombinedUndoableCommand flagged
        /// ReloadIds triggers a full reload from storage and then a recount in the controller;
        /// every other change leaves the cache as it is.
        /// </summary>
        private void MachineLearningData_CommandStackChanged(object sender, CommandStackEventArgs e)
        {
            if (e.Change == CommandStackChange.Saving)
            {
                return;
            }
            if (e.Command is CombinedUndoableCommand command)
            {
                if (command.ReloadIds)
                {
                    if (e.Change == CommandStackChange.Undone || e.Change == CommandStackChange.Redone)
                    {
                        // The object id list will definitely have changed. Update it.
                        ReloadIdList();
                        // Update object counts from possibly changed list
                        Controller?.UpdateObjectCounts();
                    }
                }
            }
        }

        /// <summary>
        /// Linear search in which the first entry with the tag wins.
        /// </summary>
        private List<long> GetAllIdsForTagInternal(string tag)
        {

            int index = objectIdsPerClass.FindIndex(rfClass => rfClass.Item1 == tag);
            if (index >= 0)
            {
                return objectIdsPerClass[index].Item2;
            }
            return new List<long>();
        }

        private List<long> GetAllIdsForTagInternal(ViewerContext viewerContext, IImage5D image, String tag)
        {
            List<long> ids = GetAllIdsForTagInternal(tag);


            return FilterIdsForImageSetInternal(viewerContext, image, ids);
        }

        /// <summary>
        /// Keeps the two lists in step: a new tag enters classTagsOfAllTrainings and gets an empty
        /// id list in objectIdsPerClass at the same time, while a known tag changes nothing.
        /// </summary>
        private void AddClassTagInternal(String tag)
        {
            if (!classTagsOfAllTrainings.Contains(tag))
            {
                classTagsOfAllTrainings.Add(tag);
                objectIdsPerClass.Add(Tuple.Create(tag, new List<long>()));
            }
        }

        /// <summary>
        /// Removes only the first entry with the tag, drops the tag from the tag list, then stops;
        /// an unknown tag changes nothing.
        /// </summary>
        private void DeleteClassTagInternal(String tag)
        {
            for (int i = 0; i < objectIdsPerClass.Count; i++)
            {
                if (objectIdsPerClass[i].Item1 == tag)
                {
                    objectIdsPerClass.RemoveAt(i);
                    classTagsOfAllTrainings.Remove(tag);
                    return;
                }
            }
        }

        #endregion
    }
}
