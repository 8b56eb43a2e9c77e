using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection;

/// <summary>
/// Instance register and id resolver for scripting data
/// </summary>
public class ScriptingInstanceManager
    : IScriptingInstanceResolver
    , IDisposable
{
	/// <summary>
	/// The logger of this class.
	/// </summary>
	private static readonly ILogger Log = LogManager.GetLogger(typeof(ScriptingInstanceManager));

	/// <summary>
	/// Initializes a new instance of the <see cref="ScriptingInstanceManager"/> class.
	/// </summary>
	public ScriptingInstanceManager(IWrapperTypeManager wrapperTypeManager)
    {
        this.wrapperTypeManager = wrapperTypeManager;
    }

    /// <summary>
    /// Returns true for every type that is neither directly serializable nor object, after asking
    /// the wrapper manager about the type; the result of that question is not used.
    /// </summary>
    public bool NeedsIdMapping(Type t)
    {
        if(wrapperTypeManager.CanBeDirectlySerialized(t))
        { return false; }
        if (t == typeof(object))
        {
            // system.object is a no-op
            return false;
        }
        wrapperTypeManager.NeedsAWrapper(t);
        return true;
    }

    public bool GetObjectForId(uint instanceId, out object foundInstance)
    {
        // Wrappers are checked first, then registered instances by id.
        if (allWrappers.TryGetValue(instanceId, out foundInstance))
        {
            return true;
        }
        return idToObjectInstance.TryGetValue(instanceId, out foundInstance);
    }

    /// <summary>
    /// Id 0 with an empty Python type means nothing was registered, either for null input or for a
    /// wrapper that declined to be scripted.
    /// </summary>
    public void RegisterOrGetIdForObject(object instance, out uint instanceId, out string pythonTypeToCreate)
    {
        if (instance is null)
        {
            instanceId = 0;
            pythonTypeToCreate = string.Empty;
            return;
        }
        var t = instance.GetType();

        var isSupported = wrapperTypeManager.IsTypeDirectlySupported(t, out var unusedCtorName);
        if (isSupported)
        {
			// Check if this object has already been registered.
			if (objectInstanceToId.TryGetValue(instance, out instanceId))
			{
				pythonTypeToCreate = objectInstanceToPythonType[instance];
				return;
			}
		}
        else
        {
			// An object wrapped before reuses its wrapper's id, because the registration is keyed
			// by the wrapper and not by the object.
			if (allWrappers.TryGetValue(instance, out var s))
			{
				instanceId = objectInstanceToId[s];
				pythonTypeToCreate = objectInstanceToPythonType[s];
				return;
			}
            // See if we can create a wrapper for this type
			if (!wrapperTypeManager.TryCreateWrapperFor(instance, out var w, out unusedCtorName))
            {
				// Throws when the type is neither directly supported nor wrappable; no id is
				// consumed and no registration is made.
				throw new ArgumentException($"{instance.GetType()} is not a directly supported type and we couldn't create wrapper for it");
			}
            // A wrapper can signal that it shouldn't be scripted (kind of like a void*) by returning null
            if(w == null)
            {
                instanceId = 0;
                pythonTypeToCreate = string.Empty;
                return;
			}
            ((IScriptingTypeWrapper)w).InvalidateWrapper += ScriptingInstanceManager_InvalidateWrapper;
            allWrappers[instance] = w;
            instance = w; // swap out for the wrapper for all registration
            statWrappersRegistered++;
		}

        // NextId is a uint and wraps after uint.MaxValue; the retry skips 0, which is reserved for
        // "no instance".
        instanceId = NextId++;
        if(0 == instanceId)
        {
            // never allow id 0 to be used since that is a do-not-use value
            instanceId = NextId++;
        }
		idToObjectInstance[instanceId] = instance;
        objectInstanceToId[instance] = instanceId;
        // The constructor name from the supported-type check or from wrapper creation is stored
        // per instance so later lookups return the same Python type.
        objectInstanceToPythonType[instance] = unusedCtorName;
        pythonTypeToCreate = unusedCtorName;
        statInstancesRegistered++;
    }

    /// <summary>
    /// Unknown ids are logged and counted, not thrown, so one stale id does not stop the rest of
    /// the batch.
    /// </summary>
    public void DropInstanceIds(uint[] instanceIds)
    {
        foreach (var id in instanceIds)
        {
            if(idToObjectInstance.TryGetValue(id, out var instance))
            {
                idToObjectInstance.Remove(id);
                objectInstanceToId.Remove(instance);
                objectInstanceToPythonType.Remove(instance);
                // Only wrappers are kept in allWrappers, so only they are removed there.
                if(instance is IScriptingTypeWrapper ins)
                {
                    allWrappers.RemoveWrapper(ins);
				}
                DropObject(instance);
				Log4NetCompatibility.DebugFormat(Log, "Instance dropped: {0} is a {1}", id, instance?.GetType());
				statInstancesDroppedFromClient++;
			}
			else
			{
				Log4NetCompatibility.InfoFormat(Log, "Instance id not found for for dropping: {0}", id);
                statDropIssues++;
			}
		}
        statDropCalls++;
    }

    /// <summary>
    /// Removal failures are logged and swallowed because this runs inside the wrapper's event.
    /// </summary>
    private void ScriptingInstanceManager_InvalidateWrapper(IScriptingTypeWrapper obj)
    {
        try
        {
			allWrappers.RemoveWrapper(obj);
		}
		catch (Exception e)
        {
            Log4NetCompatibility.Error(Log, "Internal problem in IPC wrapper instance management", e);
        }
    }

    /// <summary>
    /// Checks if the instance is a <see cref="IDisposable"/> and calls dispose, logging any exceptions
    /// </summary>
    /// <param name="trackedObject"></param>
    private void DropObject(object trackedObject)
    {
		if (trackedObject is IScriptingTypeWrapper ins)
		{
            // when dropping the object, stop listening for its it finalizing.
			ins.InvalidateWrapper -= ScriptingInstanceManager_InvalidateWrapper;
		}
		if (trackedObject is IDisposable disp)
        {
            // The object inside the wrapper that we are keeping alive is disposable
            // and could be holding on to something important so drop that now.
			try
            {
                disp.Dispose();
            }
			catch (Exception ex)
			{
				Log4NetCompatibility.Warn(Log, "Scripting object cleanup problem", ex);
			}
		}
	}

    public void Dispose()
    {
        // At shutdown every still-tracked object is released, meaning the wrappers for wrapped
        // objects.
        foreach (var trackedObject in objectInstanceToId.Keys)
        {
            DropObject(trackedObject);
        }
        Log4NetCompatibility.InfoFormat(Log, "Instance Statistics: now={0} reg={1} wrap={2} drop={3} dcall={4} diss={5}", idToObjectInstance.Count, statInstancesRegistered, statWrappersRegistered, statInstancesDroppedFromClient, statDropCalls, statDropIssues);
	}

    public object GetNullValueForWrappedType(Type t)
    {
        return wrapperTypeManager.GetNullValueForWrappedType(t);
	}

	public bool NeedsAWrapper(Type type)
    {
        return wrapperTypeManager.NeedsAWrapper(type);
	}

	/// <summary>
	/// A wrapper dictionary that assumes all keys are objects, probably inbuilt c# types
	/// and all values are of a wrapper type.
	/// </summary>
	private class WrapperDictionary
    {
		private readonly object lockThis = new();
		/// <summary>
		/// Allows us to lock all operations per dictionary allowing multiple threads to use
		/// multiple wrappers without blocking each other.
		/// </summary>
		private readonly IDictionary<object, object> dict = new Dictionary<object, object>(ReferenceEqualsComparer.Instance);

        public object this[object key] { 
            get {
				lock(lockThis)
                {
					return dict[key];
				}
			}
            set
            {
				lock (lockThis)
				{
					dict[key] = value;
				}
			}
        }

        /// <summary>
        /// Linear scan by value under the lock; only the first entry holding this wrapper is
        /// removed. Returning right after Remove keeps the enumeration from continuing over a
        /// changed dictionary.
        /// </summary>
        public void RemoveWrapper(IScriptingTypeWrapper wrapper)
        {
            lock (lockThis)
            {
				foreach (var tmp in dict)
				{
					if (tmp.Value == wrapper)
					{
						dict.Remove(tmp.Key);
						return;
					}
				}
			}
        }

		public bool TryGetValue(object key, out object value)
		{
			lock (lockThis)
			{
				return dict.TryGetValue(key, out value);
			}
		}
	}

    /// <summary>
    /// Compares by identity, so objects that override Equals or GetHashCode still map to their own
    /// id.
    /// </summary>
    private class ReferenceEqualsComparer : IEqualityComparer<object>
    {
        private ReferenceEqualsComparer()
        {
            
        }
        bool IEqualityComparer<object>.Equals(object x, object y)
        {
            return x == y;
        }

        int IEqualityComparer<object>.GetHashCode(object obj)
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        public static readonly ReferenceEqualsComparer Instance = new ReferenceEqualsComparer();
    }

    /// <summary>
    /// A thread-safe dictionary from instances to the wrappers created for them.
    /// </summary>
    private readonly WrapperDictionary allWrappers = new WrapperDictionary();
    private uint NextId = 1;
    /// <summary>
    /// Instances we track for other languages/subprocesses to use
    /// </summary>
    private readonly Dictionary<uint, object> idToObjectInstance = new();
    /// <summary>
    /// We track the inverse also so we can lookup instance hits
    /// </summary>
    private readonly Dictionary<object, uint> objectInstanceToId = new(ReferenceEqualsComparer.Instance);
    /// <summary>
    /// We cache the python type so we can send it in the response to client.
    /// </summary>
    private readonly Dictionary<object, string> objectInstanceToPythonType = new(ReferenceEqualsComparer.Instance);
    private readonly IWrapperTypeManager wrapperTypeManager;
    private int statInstancesRegistered = 0;
    private int statWrappersRegistered = 0;
    private int statInstancesDroppedFromClient = 0;
    private int statDropCalls = 0;
    private int statDropIssues = 0;
}
