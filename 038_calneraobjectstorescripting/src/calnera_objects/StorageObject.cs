using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using calnera;
using calnera.objectstore.features;
// using calnera.ObjectStorage; (not in this code base; nothing of it is used here)
// using calnera.ObjectStorage.arvCore; (not in this code base; nothing of it is used here)
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
// using calnera.objectstore.dbifc; (not in this code base; nothing of it is used here)
// using calnera.ObjectStorage.arvCore.ImageSize; (not in this code base; nothing of it is used here)
// using calnera.objectstore.objects; (not in this code base; nothing of it is used here)
using calnera.objectstore.scripting.calnera_objects;
using calnera.units;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects
{
    /// <summary>
    /// This is the base class for storage objects, such as Groups, Markers, Regions, Segments, and Tracks.
    /// </summary>
    [ScriptingType("calnera_objects.StorageObject")]
    [ScriptingDoc("This is the base class for storage objects, such as Groups, Markers, Regions, Segments, and Tracks.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public abstract class PyStorageObject
    {
        ///<summary>If you want to color objects automatically by segment, use this constant for color.</summary>
        [ScriptingDoc("If you want to color objects automatically by segment, use this constant for color.")]
        public const int COLOR_BY_SEGMENT = 1;
        ///<summary>If you want to color objects automatically by time, use this constant for color.</summary>
        [ScriptingDoc("If you want to color objects automatically by time, use this constant for color.")]
        public const int COLOR_BY_TIME = 2;
        internal const string CLASS_NAME = "calnera_objects.StorageObject";
        private const string SCRIPT_TAG = "Script";

        protected readonly HashSet<long> m_newChildren = new HashSet<long>();
        protected readonly HashSet<long> m_removedChildren = new HashSet<long>();

        protected long m_id = -1;
        protected StorageObject m_object = null;
        protected string m_name;
        protected int m_color;
        protected Bounds4D m_bounds;
        protected List<string> m_tags;
        protected List<DbFeature> m_features;
        protected List<long> m_children;
        protected bool m_isEdited = false;

        [ScriptingIgnore]
        protected abstract AbstractCreateObjectCommand CreateSpecificObject(Document document,
            IImage5D image, ScopeID scopeId, bool useAnalysis);
        [ScriptingIgnore]
        protected abstract List<Command> UpdateObjectCore(Document document, IImage5D image,
            ScopeID scopeId, bool useAnalysis);

        public abstract bool ChildrenAllowed
        {
            [ScriptingIgnore]
            get;
        }

        protected internal PyStorageObject()
        {
            m_bounds = new Bounds4D();
            m_tags = new List<string>();
            m_features = new List<DbFeature>();
            m_children = new List<long>();

            m_object = null;
            m_name = "";
            m_color = 0;
        }

        /// <summary>
        /// Tags are copied by name after SetObject. A null storageObject leaves every default from
        /// the parameterless constructor in place, including ID -1.
        /// </summary>
        protected internal PyStorageObject(StorageObject storageObject) : this()
        {
            SetObject(storageObject);
            if (storageObject?.Tags != null)
            {
                m_tags = storageObject.Tags.Select(x => x.Name).ToList();
            }
        }

        public StorageObject Object
        {
            [ScriptingIgnore]
            get { return m_object; }
        }

        /// <summary>
        /// Equality compares only m_id. Two unsaved objects (ID -1) are therefore equal to each
        /// other.
        /// </summary>
        [ScriptingIgnore]
        public override bool Equals(Object obj)
        {
            PyStorageObject storageObject = obj as PyStorageObject;
            return storageObject != null && storageObject.m_id == this.m_id;
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            // The hash code does not follow Equals, because it is reference-based while Equals
            // compares IDs. Equal objects can hash differently in sets and dictionaries.
            return base.GetHashCode();
        }

        /// <summary>
        /// Gets the ID of this storage object.
        /// 
        /// :return: Storage object's ID
        /// </summary>
        [ScriptingName("get_id")]
        [ScriptingDoc("Gets the ID of this storage object.\r\n\r\n:return: Storage object's ID")]
        public long GetId()
        {
            return m_id;
        }

        /// <summary>
        /// Gets the name of this storage object.
        /// 
        /// :return: Storage object's name
        /// </summary>
        [ScriptingName("get_name")]
        [ScriptingDoc("Gets the name of this storage object.\r\n\r\n:return: Storage object's name")]
        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Sets the name of this storage object.
        /// 
        /// :param name: New name for storage object
        /// </summary>
        [ScriptingName("set_name")]
        [ScriptingDoc("Sets the name of this storage object.\r\n\r\n:param name: New name for storage object")]
        public void SetName(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Gets the bounds of this storage object.
        /// 
        /// :return: Bounds of this storage object
        /// </summary>
        [ScriptingName("get_bounds")]
        [ScriptingDoc("Gets the bounds of this storage object.\r\n\r\n:return: Bounds of this storage object")]
        public Bounds4D GetBounds()
        {
            return m_bounds;
        }

        /// <summary>
        /// Sets the bounds of this storage object.
        /// 
        /// :param bounds: New bounds for the storage object
        /// </summary>
        [ScriptingName("set_bounds")]
        [ScriptingDoc("Sets the bounds of this storage object.\r\n\r\n:param bounds: New bounds for the storage object")]
        public void SetBounds(Bounds4D bounds)
        {
            m_bounds = bounds;
        }

        /// <summary>
        /// Gets the color of this storage object.
        /// Values 1 and 2 are the representation of calnera_objects.StorageObjects.COLOR_BY_SEGMENT and objects.StorageObjects.COLOR_BY_TIME respectively.
        /// 
        /// :return: Integer value representing the color of this storage object
        /// </summary>
        [ScriptingName("get_color")]
        [ScriptingDoc("Gets the color of this storage object.\nValues 1 and 2 are the representation of calnera_objects.StorageObjects.COLOR_BY_SEGMENT and objects.StorageObjects.COLOR_BY_TIME respectively.\r\n\r\n:return: Integer value representing the color of this storage object")]
        public int GetColor()
        {
            return m_color;
        }

        /// <summary>
        /// Sets the color of the storage object.
        /// If you want to color objects automatically by segment or time, use the constant values COLOR_BY_SEGMENT or COLOR_BY_TIME provided in StorageObjects.
        /// 
        /// :param color: Integer value representing the custom color for the object
        /// </summary>
        [ScriptingName("set_color")]
        [ScriptingDoc("Sets the color of the storage object.\nIf you want to color objects automatically by segment or time, use the constant values COLOR_BY_SEGMENT or COLOR_BY_TIME provided in StorageObjects.\r\n\r\n:param color: Integer value representing the custom color for the object")]
        public void SetColor(int color)
        {
            m_color = color;
        }

        /// <summary>
        /// Gets the time point of this object.
        /// 
        /// :return: Time point of this storage object
        /// </summary>
        [ScriptingName("get_timepoint")]
        [ScriptingDoc("Gets the time point of this object.\r\n\r\n:return: Time point of this storage object")]
        public int GetFrame()
        {
            return m_bounds.T1;
        }

        /// <summary>
        /// Sets the time point for this storage object.
        /// 
        /// :param timepoint: New time point for the object
        /// </summary>
        [ScriptingName("set_timepoint")]
        [ScriptingDoc("Sets the time point for this storage object.\r\n\r\n:param timepoint: New time point for the object")]
        public void SetFrame(int timepoint)
        {
            // A single time point sets both ends of the time range. Example: set_timepoint(4)
            // gives T1 = T2 = 4. GetFrame reads only T1, so for a multi-frame object it returns
            // the start frame.
            m_bounds.T1 = timepoint;
            m_bounds.T2 = timepoint;
        }

        /// <summary>
        /// Gets all tags of this storage object.
        /// 
        /// :return: List of all tags of the storage object.
        /// </summary>
        [ScriptingName("get_tags")]
        [ScriptingDoc("Gets all tags of this storage object.\r\n\r\n:return: List of all tags of the storage object.")]
        public string[] GetTags()
        {
            return m_tags.ToArray();
        }

        /// <summary>
        /// Sets A list of tags for this storage object, overwriting any previous tags.
        /// 
        /// :param tags: List of tag names
        /// </summary>
        [ScriptingName("set_tags")]
        [ScriptingDoc("Sets A list of tags for this storage object, overwriting any previous tags.\r\n\r\n:param tags: List of tag names")]
        public void SetTags(string[] tags)
        {
            // Replaces the list with a copy. A null array throws ArgumentNullException from
            // ToList.
            m_tags = tags.ToList();
        }

        /// <summary>
        /// Adds a tag to this object's list of tags.
        /// 
        /// :param name: Tag to be added
        /// </summary>
        [ScriptingName("add_tag")]
        [ScriptingDoc("Adds a tag to this object's list of tags.\r\n\r\n:param name: Tag to be added")]
        public void AddTag(string name)
        {
            m_tags.Add(name);
        }

        /// <summary>
        /// Removes a tag from this object's list of tags.
        /// 
        /// :param name: Tag to be removed
        /// </summary>
        [ScriptingName("remove_tag")]
        [ScriptingDoc("Removes a tag from this object's list of tags.\r\n\r\n:param name: Tag to be removed")]
        public void RemoveTag(string name)
        {
            // Only the first matching entry is removed. Removing a name that is not present does
            // nothing.
            m_tags.Remove(name);
        }

        /// <summary>
        /// Checks whether this object has children.
        /// 
        /// :return: True if the object has children, False otherwise
        /// </summary>
        [ScriptingName("has_children")]
        [ScriptingDoc("Checks whether this object has children.\r\n\r\n:return: True if the object has children, False otherwise")]
        public bool HasChildren()
        {
            // Types that disallow children always report false, even if child IDs were added.
            if (this.ChildrenAllowed && this.GetChildrenIds().Length != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns all children IDs for this storage object.
        /// 
        /// :return: List of children IDs
        /// </summary>
        [ScriptingName("get_children_ids")]
        [ScriptingDoc("Returns all children IDs for this storage object.\r\n\r\n:return: List of children IDs")]
        public long[] GetChildrenIds()
        {
            // Effective child list: stored children plus pending additions, minus pending
            // removals. A removal wins over an addition of the same ID. Example: stored {1,2}, new
            // {3}, removed {2,3} returns {1}.
            return m_children.Union(m_newChildren).Except(m_removedChildren).ToArray();
        }

        /// <summary>
        /// Adds an object to this object's set of children.
        /// 
        /// :param child: ID of the child to be added
        /// </summary>
        [ScriptingName("add_child")]
        [ScriptingDoc("Adds an object to this object's set of children.\r\n\r\n:param child: ID of the child to be added")]
        public void AddChild(long child)
        {
            // Additions are only recorded here. They reach the store only when UpdateObject turns
            // them into an AddChildrenCommand.
            m_newChildren.Add(child);
        }

        /// <summary>
        /// Adds objects to this object's set of children.
        /// 
        /// :param children: List of IDs of the children to be added
        /// </summary>
        [ScriptingName("add_children")]
        [ScriptingDoc("Adds objects to this object's set of children.\r\n\r\n:param children: List of IDs of the children to be added")]
        public void AddChildren(long[] children)
        {
            foreach (long item in children)
            {
                m_newChildren.Add(item);
            }
        }

        /// <summary>
        /// Removes an object from this object's set of children.
        /// 
        /// :param child: The ID of the child to be removed.
        /// </summary>
        [ScriptingName("remove_child")]
        [ScriptingDoc("Removes an object from this object's set of children.\r\n\r\n:param child: The ID of the child to be removed.")]
        public void RemoveChild(long child)
        {
            m_removedChildren.Add(child);
        }

        /// <summary>
        /// Removes objects from this object's set of children.
        /// 
        /// :param children: List of IDs of the children to be removed.
        /// </summary>
        [ScriptingName("remove_children")]
        [ScriptingDoc("Removes objects from this object's set of children.\r\n\r\n:param children: List of IDs of the children to be removed.")]
        public void RemoveChildren(long[] children)
        {
            foreach (long item in children)
            {
                m_removedChildren.Add(item);
            }
        }
        [ScriptingIgnore]
        private void SetObject(StorageObject storageObject)
        {
            // With null input the current state is kept unchanged, including m_object, which may
            // still be null.
            if (storageObject == null)
            {
                return;
            }
            m_object = storageObject;
            m_id = storageObject.Id;
            m_name = storageObject.Name;
            m_color = storageObject.Color;
            // The bounds are copied field by field into a new Bounds4D. Script edits through
            // set_bounds or set_timepoint therefore leave storageObject.Bounds unchanged, and the
            // two can be compared.
            m_bounds = new Bounds4D()
            {
                X1 = storageObject.Bounds.X1,
                X2 = storageObject.Bounds.X2,
                Y1 = storageObject.Bounds.Y1,
                Y2 = storageObject.Bounds.Y2,
                Z1 = storageObject.Bounds.Z1,
                Z2 = storageObject.Bounds.Z2,
                T1 = storageObject.Bounds.T1,
                T2 = storageObject.Bounds.T2
            };

        }

        [ScriptingIgnore]
        public void InternalSetChildren(IEnumerable<long> children)
        {
            // Replaces the stored child baseline. Pending additions and removals are kept.
            m_children = children.ToList();
        }

        [ScriptingIgnore]
        private AbstractCreateObjectCommand GetCreateObjectCommand(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            var command = CreateSpecificObject(document, image, scopeId, useAnalysis);

            // objects created without a current script context get the script tag
            var context = ScriptingSupport.Instance.ScriptRunner.GetScriptCurrentContext();
            // The script tag is added to m_tags itself, not to a copy. Later tag diffs in
            // UpdateObject therefore see it as a wanted tag. The Contains check keeps it from
            // being added twice when a create command is built more than once.
            if (!m_tags.Contains(SCRIPT_TAG) && context == null)
            {
                m_tags.Add(SCRIPT_TAG);
            }
            // The tag list is copied into the command, so later tag edits on this object do not
            // change the command.
            command.FilterTags = m_tags.ToArray();

            command.SetScope(scopeId);
            command.Color = m_color;

            return command;
        }

        [ScriptingIgnore]
        public void CreateObjectInDocumentStore(Document document, IImage5D image, ScopeID scopeId)
        {
            // An object that already has an ID (not -1) is never created again in the document
            // store. The analysis-store variant below has no such guard.
            if (m_id != -1)
            {
                return;
            }
            var command = GetCreateObjectCommand(document, image, scopeId, false);
            if (Browser.ExecuteCommand(command))
            {
                // Only a successful command rebinds this wrapper, taking ID, name, colour and a
                // copy of the bounds from the created object. On failure m_id stays -1.
                SetObject(command.CreatedStorageObject);
            }
        }

        [ScriptingIgnore]
        public void CreateObjectInAnalysisStore(Document document, IImage5D image, ScopeID scopeId, bool putInHistory = true)
        {
            var command = GetCreateObjectCommand(document, image, scopeId, true);
			command.UseAnalysisStore = true;
            command.PutIntoHistory = putInHistory;
            if (Browser.ExecuteCommand(command))
            {
                SetObject(command.CreatedStorageObject);
            }
        }

        [ScriptingIgnore]
        public virtual List<Command> UpdateObject(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            var commands = UpdateObjectCore(document, image, scopeId, useAnalysis);

            // intersection of new children and removed children should be ignored (as the child did not really exist in the first place)
            var ignoredChildren = m_newChildren.Intersect(m_removedChildren).ToList();
            foreach (var ignoredChild in ignoredChildren)
            {
                m_newChildren.Remove(ignoredChild);
                m_removedChildren.Remove(ignoredChild);
            }

            if (m_newChildren.Count > 0)
            {
                commands.Add(new AddChildrenCommand(document, m_id, m_newChildren.ToArray()));
            }
            if (m_removedChildren.Count > 0)
            {
                commands.Add(new RemoveChildrenCommand(document, m_id, m_removedChildren.ToArray()));
            }

            // m_object is dereferenced without a null check. UpdateObject therefore requires an
            // object that was loaded from a StorageObject or successfully created, and m_id must
            // be its real ID.
            if (m_object.Color != m_color)
            {
                var setColorCommand = new SetColorCommand(document)
                {
                    Color = m_color,
                };
                setColorCommand.SetObjectId(m_id);
                commands.Add(setColorCommand);
            }

            if (m_object.Name != m_name)
            {
                var renameCommand = new RenameObjectsCommand(document)
                {
                    ObjectName = m_name,
                };
                renameCommand.SetObjectId(m_id);
                commands.Add(renameCommand);
            }


            // currentTags is a lazy query over m_object.Tags. It is enumerated separately by each
            // Except call below.
            var currentTags = m_object.Tags.Select(t => t.Name);
            // Tags are compared by name only. Duplicate names in m_tags collapse because Except
            // returns distinct values.
            var newTags = m_tags.Except(currentTags).ToList();
            var deletedTags = currentTags.Except(m_tags).ToList();
            if (newTags.Count > 0)
            {
                var addCommand = new AddObjectTagCommand(document);
                addCommand.SetObjectId(m_object.Id);
                addCommand.SetTags(newTags);
                commands.Add(addCommand);
            }
            if (deletedTags.Count > 0)
            {
                var removeCommand = new RemoveTagCommand(document);
                removeCommand.SetObjectId(m_object.Id);
                removeCommand.SetTagNames(deletedTags);
                commands.Add(removeCommand);
            }


            // Every command in the list must be an AbstractObjectStoreCommand, including those
            // returned by UpdateObjectCore. Otherwise this cast throws InvalidCastException.
            if (useAnalysis)
            {
                foreach (var command in commands)
                {
                    ((AbstractObjectStoreCommand)command).UseAnalysisStore = true;
                }
            }

            return commands;
        }
    }

    public struct PyStyleRule
    {
        public long Id { get; set; }
        public string TagName { get; set; }
        public int Order { get; set; }
        public string Style { get; set; }

        public StyleRule ToStyleRule(ScopeID scopeId, long styleId = 0)
        {
            return new StyleRule
            {
                Id = styleId,
                Tag = TagName == null ? null : new ObjectTag() {Name = TagName, ScopeID = scopeId},
                Order = Order,
                Style = Style,
                ScopeID = scopeId,
            };
        }
    }

    public static class PythonObjectFactory
    {
        public static PyStorageObject CreateScriptObject(StorageObject obj)
        {
            // The runtime type must match NumericTypeId. If it does not, the as cast passes null
            // and the ScriptTrace constructor throws. Unknown type IDs throw.
            switch (obj.NumericTypeId)
            {
                case ObjectTypes.Group:
                    return new PyGroup(obj as GroupObject);
                case ObjectTypes.Marker:
                    return new PyMarker(obj as MarkerObject);
                case ObjectTypes.Region:
                    return new PyRegion(obj as RegionObject);
                case ObjectTypes.Segment:
                    return new PySegment(obj as SegmentObject);
                case ObjectTypes.Track:
                    return new ScriptTrack(obj as TrackObject);
                case ObjectTypes.Trace:
                    return new ScriptTrace(obj as TraceObject);
                case ObjectTypes.Line3D:
                    return new PyPolyline(obj as Line3DObject);
                case ObjectTypes.Surface:
                    return new PyIsoSurface(obj as SurfaceObject);
                default:
                    throw new Exception("Type not found");
            }
        }
    }

    [ScriptingType("calnera_objects.Trace", BaseType = "calnera_objects.StorageObject")]
    [ScriptingDoc("This type represents a trace object.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("array")]
    [ScriptingImport("calnera_tracing")]
    public class ScriptTrace : PyStorageObject
    {
        private TraceLayout m_currentData;

        [ScriptingDoc("Creates a new instance. Please note that you cannot store an empty trace. Therefore when you create a new calnera_objects.Trace object and want to add it to an calnera_objects.Store, first call set_data to configure some actual trace data.")]
        public ScriptTrace() : base()
        {
            m_currentData = TraceLayoutFactory.Empty();
        }

        public ScriptTrace(TraceObject obj) : base(obj)
        {
            // The base constructor runs first and already accepts null. The trace-specific layout,
            // however, needs a real object.
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            m_currentData = obj.Layout;
        }

        [ScriptingDoc("Gets the trace data.\r\n\r\n:return: calnera_tracing.TraceData; The trace data.")]
        [ScriptingCustomCode("def get_data(self) -> 'calnera_tracing.TraceData':", " \r\n" +
            "    bin_data = array.array('B')\r\n" +
            "    CallRemote.call_on_object(self.instance_id, self.TYPENAME, \"get_data\", [], raw_output_data_destination=bin_data, check_return_type=None)\r\n" +
            "    from calnera_tracing._private_.Serialization import deserialize_trace\r\n" +
            "    trace = deserialize_trace(bin_data)\r\n" +
            "    return trace\r\n")]
        public void get_data(ScriptingRawOutputData outputData)
        {
            outputData.Data = ScriptTraceSerializer.Write(m_currentData.Trace);
            m_currentData.Data = m_currentData.Data;
        }

        [ScriptingDoc("Sets the trace data to prepare the object store update.\r\n\r\n:param new_data: calnera_tracing.TraceData; The new trace data.")]
        [ScriptingCustomCode("def set_data(self, new_data: 'calnera_tracing.TraceData') -> None:", " \r\n" +
            "    assert isinstance(new_data, calnera_tracing.TraceData), \"new_data is not TraceData\"\r\n" +
            "    from calnera_tracing._private_.Serialization import serialize_trace\r\n" +
            "    bin_data = serialize_trace(new_data)\r\n" +
            "    CallRemote.call_on_object(self.instance_id, self.TYPENAME, \"set_data\", [], raw_data=bin_data, check_return_type=None)\r\n")]
        public void set_data(ScriptingRawInputData inputData)
        {
            if (!inputData.Data.HasValue)
                throw new ArgumentException("Input data missing");

            var segm = inputData.Data.Value;
            // The segment is copied out, so the layout never references the caller's buffer.
            var data = new byte[segm.Count];
            Buffer.BlockCopy(segm.Array, segm.Offset, data, 0, data.Length);

            // The incoming bytes are deserialized, then normalized, then analysed. Structural
            // information must be rebuilt after normalization so that it matches the final layout.
            m_currentData.Trace = ScriptTraceSerializer.Read(data);
            calnera.objectstore.commands.trace.TraceStructureNormalizer.Normalize(m_currentData);
            calnera.objectstore.trace.TraceStructureAnalyzer.ReinitializeStructuralInformation(m_currentData);
            m_currentData.Data = m_currentData.Data;
        }

        public override bool ChildrenAllowed => false;

        protected override AbstractCreateObjectCommand CreateSpecificObject(calnera.browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            // The trace is created from the current layout, which is empty unless set_data was
            // called first.
            var command = new CreateTraceCommand(document, m_currentData, 0);
            command.Name = m_name;
            return command;
        }

        protected override List<Command> UpdateObjectCore(calnera.browser.Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
        {
            return new List<Command>
            {
                new EditTraceCommand(document, GetId(), m_currentData),
            };
        }
    }

    /// <summary>
    /// An enum. Each value represents a valid unit type for feature values.
    /// </summary>
    [ScriptingType("calnera_objects.UnitType")]
    [ScriptingDoc("An enum. Each value represents a valid unit type for feature values.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class PyUnitType
    {
        ///<summary>Indicates that a unit is of type length.</summary>
        [ScriptingDoc("Indicates that a unit is of type length.")]
        public static string LENGTH = KnownMeasureInfos.Length.Name;
        ///<summary>Indicates that a unit is of type time.</summary>
        [ScriptingDoc("Indicates that a unit is of type time.")]
        public static string TIME = KnownMeasureInfos.Time.Name;
        ///<summary>Indicates that a unit is of type area.</summary>
        [ScriptingDoc("Indicates that a unit is of type area.")]
        public static string AREA = KnownMeasureInfos.Area.Name;
        ///<summary>Indicates that a unit is of type volume.</summary>
        [ScriptingDoc("Indicates that a unit is of type volume.")]
        public static string VOLUME = KnownMeasureInfos.Volume.Name;
    }

    /// <summary>
    /// This type represents a value from an calnera_objects.FeatureDescriptor.
    /// </summary>
    [ScriptingType("calnera_objects.ValueDescriptor")]
    [ScriptingDoc("This type represents a value from an calnera_objects.FeatureDescriptor.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [Obfuscation]
    public class PyValueDescriptor
    {
        internal const string CLASS_NAME = "calnera_objects.ValueDescriptor";

        ///<summary>Indicates that a unit is of type length.</summary>
        [ScriptingDoc("Indicates that a unit is of type length.")]
        public static string UNIT_LENGTH = KnownMeasureInfos.Length.Name;
        ///<summary>Indicates that a unit is of type time.</summary>
        [ScriptingDoc("Indicates that a unit is of type time.")]
        public static string UNIT_TIME = KnownMeasureInfos.Time.Name;
        ///<summary>Indicates that a unit is of type area.</summary>
        [ScriptingDoc("Indicates that a unit is of type area.")]
        public static string UNIT_AREA = KnownMeasureInfos.Area.Name;
        ///<summary>Indicates that a unit is of type volume.</summary>
        [ScriptingDoc("Indicates that a unit is of type volume.")]
        public static string UNIT_VOLUME = KnownMeasureInfos.Volume.Name;

        ///<summary>a 32bit integer value</summary>
        [ScriptingDoc("a 32bit integer value")]
        public static int TYPE_INT = (int)ValueDataType.Int32;
        ///<summary>a 64bit integer value</summary>
        [ScriptingDoc("a 64bit integer value")]
        public static int TYPE_LONG = (int)ValueDataType.Int64;
        ///<summary>a floating point value</summary>
        [ScriptingDoc("a floating point value")]
        public static int TYPE_FLOAT = (int)ValueDataType.Float;
        ///<summary>a string value</summary>
        [ScriptingDoc("a string value")]
        public static int TYPE_STRING = (int)ValueDataType.String;
        ///<summary>a 32bit integer value representing a color</summary>
        [ScriptingDoc("a 32bit integer value representing a color")]
        public static int TYPE_COLOR = (int)ValueDataType.Color;
        ///<summary>a 64bit integer value representing an object ID</summary>
        [ScriptingDoc("a 64bit integer value representing an object ID")]
        public static int TYPE_ID = (int)ValueDataType.Id;

        private String name;
        private ValueDataType type;
        private String unit;

        internal PyValueDescriptor(string name, ValueDataType type, MeasureInfo measureInfo)
        {
            this.name = name;
            this.type = type;
            // A missing measure gives an empty unit string rather than null.
            if (measureInfo != null)
            {
                this.unit = measureInfo.Name;
            }
            else
            {
                this.unit = "";
            }
        }

        /// <summary>
        /// The parameterless constructor leaves name and unit null, and sets the type to the enum's
        /// zero value.
        /// </summary>
        public PyValueDescriptor()
        {
        }

        /// <summary>
        /// Gets the name of this value descriptor.
        /// 
        /// :return: Name of the value descriptor
        /// </summary>
        [ScriptingName("get_name")]
        [ScriptingDoc("Gets the name of this value descriptor.\r\n\r\n:return: Name of the value descriptor")]
        public String get_name()
        {
            return this.name;
        }

        /// <summary>
        /// Sets a custom name for this value descriptor.
        /// 
        /// :param name: Custom name
        /// </summary>
        [ScriptingName("set_name")]
        [ScriptingDoc("Sets a custom name for this value descriptor.\r\n\r\n:param name: Custom name")]
        public void set_name(String name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the unit of this value descriptor. The returned unit is one of the UNIT_? constants of this class.
        /// 
        /// :return: Unit for the value descriptor
        /// </summary>
        [ScriptingName("get_unit")]
        [ScriptingDoc("Gets the unit of this value descriptor. The returned unit is one of the UNIT_? constants of this class.\r\n\r\n:return: Unit for the value descriptor")]
        public String get_unit()
        {
            return this.unit;
        }

        /// <summary>
        /// Sets a unit for this value descriptor.
        /// 
        /// :param unit: New unit. Use one of the UNIT_? constants of this class.
        /// </summary>
        [ScriptingName("set_unit")]
        [ScriptingDoc("Sets a unit for this value descriptor.\r\n\r\n:param unit: New unit. Use one of the UNIT_? constants of this class.")]
        public void set_unit(String unit)
        {
            this.unit = unit;
        }

        /// <summary>
        /// Gets the type of this value descriptor. The returned type is one of the TYPE_? constants of this class.
        /// 
        /// :return: The value descriptor's type
        /// </summary>
        [ScriptingName("get_type")]
        [ScriptingDoc("Gets the type of this value descriptor. The returned type is one of the TYPE_? constants of this class.\r\n\r\n:return: The value descriptor's type")]
        public int get_type()
        {
            return (int)this.type;
        }

        /// <summary>
        /// Sets the type of this value descriptor
        /// 
        /// :param type: Custom type for this value descriptor. Use one of the TYPE_? constants of this class.
        /// </summary>
        [ScriptingName("set_type")]
        [ScriptingDoc("Sets the type of this value descriptor\r\n\r\n:param type: Custom type for this value descriptor. Use one of the TYPE_? constants of this class.")]
        public void set_type(int type)
        {
            // Only well-known data types are accepted. Any other integer throws, and the previous
            // type stays unchanged.
            if (ValueDataTypeUtil.IsWellKnown((ValueDataType)type))
            {
                this.type = (ValueDataType)type;
            }
            else
            {
                throw new ArgumentException("Invalid type");
            }
        }

        internal StoredFeatureParameterValue ToParameterValue()
        {
            return new StoredFeatureParameterValue
            {
                Name = name,
                Unit = unit,
                DataType = type,
            };
        }
    }

    /// <summary>
    /// An enum. Each value represents a valid value type for feature values.
    /// </summary>
    [ScriptingType("calnera_objects.ValueType")]
    [ScriptingDoc("An enum. Each value represents a valid value type for feature values.")]
    [ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class PyValueType
    {
        ///<summary>a 64bit integer value</summary>
        [ScriptingDoc("a 64bit integer value")]
        public static int INT = (int)ValueDataType.Int64;
        ///<summary>a floating point value</summary>
        [ScriptingDoc("a floating point value")]
        public static int FLOAT = (int)ValueDataType.Float;
        ///<summary>a string value</summary>
        [ScriptingDoc("a string value")]
        public static int STRING = (int)ValueDataType.String;
        ///<summary>a 32bit integer value representing a color</summary>
        [ScriptingDoc("a 32bit integer value representing a color")]
        public static int COLOR = (int)ValueDataType.Color;
        ///<summary>a 64bit integer value representing an object ID</summary>
        [ScriptingDoc("a 64bit integer value representing an object ID")]
        public static int ID = (int)ValueDataType.Id;
    }
}
