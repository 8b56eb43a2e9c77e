/*
 * Gives scripts access to one object store of a document, either the document store or the
 * analysis store, chosen by a flag held in ObjectStoreBase. Instances come only from
 * GetObjectStore, which validates the store type before the private constructor turns it into that
 * flag. Reads open a short-lived store or command set from the base class for each call and
 * dispose it on return. Writes either let each storage object create itself in the chosen store,
 * or collect commands from the object and run them through Browser.ExecuteCommand. Style rules are
 * applied by running a flatten job with the script runner's token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.scripting.calnera_objects;
using calnera.objectstore.styles.commands;
// using calnera.ScriptingSupport; (a class, not a namespace: its ScriptRunner is named in full below)
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting
{
	[ScriptingTypeAttribute("calnera_objects.Store"), ScriptingDocAttribute("This class represents either a document or analysis store.")]
	public class PyStore : ObjectStoreBase
	{
		private const string CLASS_NAME = "calnera_objects.Store";

		/// <summary>
		/// These are static fields rather than constants, but GetObjectStore's switch tests the
		/// literals 1 and 2, so their values must stay 1 and 2.
		/// </summary>
		[ScriptingNameAttribute("DOCUMENT_STORE"), ScriptingDocAttribute("Constant for document object store")]
		public static int Const_DocumentStore = 1;

		[ScriptingNameAttribute("ANALYSIS_STORE"), ScriptingDocAttribute("Constant for analysis object store")]
		public static int Const_AnalysisStore = 2;

		/// <summary>
		/// Object-kind codes 1 to 5 are exposed to scripts as GROUP through TRACK. Their values
		/// overlap the store constants, so a store type and an object kind are not interchangeable.
		/// </summary>
		[ScriptingNameAttribute("GROUP"), ScriptingDocAttribute("Constant for group object")]
		public const int Const_Group = 1;

		[ScriptingNameAttribute("MARKER"), ScriptingDocAttribute("Constant for marker object")]
		public const int Const_Marker = 2;

		[ScriptingNameAttribute("REGION"), ScriptingDocAttribute("Constant for region object")]
		public const int Const_Region = 3;

		[ScriptingNameAttribute("SEGMENT"), ScriptingDocAttribute("Constant for segment object")]
		public const int Const_Segment = 4;

		[ScriptingNameAttribute("TRACK"), ScriptingDocAttribute("Constant for track object")]
		public const int Const_Track = 5;

		/// <summary>
		/// Private constructor.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="image">The image.</param>
		/// <param name="storeType">Type of the store.</param>
		private PyStore(calnera.browser.Document document, IImage5D image, int storeType) : base(document, image, storeType == Const_AnalysisStore)
		{
		}

		/// <summary>
		/// This is the only way to build a store. 1 (document) and 2 (analysis) are accepted and
		/// anything else throws ArgumentException; the constructor then keeps only whether the type
		/// equals 2.
		/// </summary>
		[ScriptingIgnoreAttribute]
		public static PyStore GetObjectStore(calnera.browser.Document document, IImage5D image, int storeType)
		{
			switch (storeType)
			{
				case 1:
				case 2:
					return new PyStore(document, image, storeType);
				default:
					throw new ArgumentException("The given store type is invalid.");
			}
		}

		[ScriptingNameAttribute("get_document"), ScriptingDocAttribute("Returns the document for this object store.@@return: The object store's document")]
		public calnera.browser.Document GetDocument()
		{
			return m_document;
		}

		[ScriptingIgnoreAttribute]
		public IImage5D GetImage()
		{
			return m_image;
		}

		[ScriptingNameAttribute("get_store_type"), ScriptingDocAttribute("Returns the type for this object store.@@return: The store type. This can be one of the ?_STORE constants of this class.")]
		public int GetStoreType()
		{
			// Rebuilds the script-facing code from the analysis flag, so a store made with 2
			// reports 2 and one made with 1 reports 1.
			return m_useAnalysisStore ? Const_AnalysisStore : Const_DocumentStore;
		}

		[ScriptingNameAttribute("get_object_ids"), ScriptingDocAttribute("Returns a list of object IDs. This list can be filtered by object tags.@@param tag_names: A comma-separated string of tag names or an empty string for all object IDs@@return: List of object's IDs")]
		public long[] GetObjectIds(string tag_names)
		{
			// Opens a fresh store for this query and disposes it when the query ends.
			using (calnera.objectstore.IObjectStore store = CreateObjectStore())
			{
				FindObjectIdSelection selection = new FindObjectIdSelection {ScopeId = this.m_scopeID};

				// A null or empty string means no tag filter, so every object ID in the scope is
				// returned. Otherwise the string is split on commas without trimming, so "a, b"
				// yields the tags "a" and " b".
				if (!string.IsNullOrEmpty(tag_names))
				{
					selection.Tags = tag_names.Split(new[] { ',' });
				}

				// ToArray runs inside the using block, so the IDs are fully read before the store
				// is disposed.
				return ObjectStoreHelper.FindObjectIds(store, selection).ToArray();
			}
		}

		[ScriptingNameAttribute("get_tags"), ScriptingDocAttribute("Returns a list of all tags in this store.@@return: List of all objects' tags")]
		public string[] GetTags()
		{
			using (calnera.objectstore.IObjectStoreCommands commands = m_factory.CreateCommands())
			{
				// Only tag names are returned, limited to this store's scope id.
				return commands.GetTagsForScope(this.m_scopeID).Select(tag => tag.Name).ToArray();
			}
		}
		
		/// <summary>
		/// Delegates to AddObjects with a one-element array.
		/// </summary>
		[ScriptingNameAttribute("add_object"), ScriptingDocAttribute("Adds a new object to this object store.@@param storage_object: Object to be added")]
		public void AddObject(PyStorageObject storage_object)
		{
			AddObjects(new[] {storage_object});
		}

		[ScriptingNameAttribute("add_objects"), ScriptingDocAttribute("Adds new objects to this object store.@@param storage_objects: List of objects to be added")]
		public void AddObjects(PyStorageObject[] storage_objects)
		{
			foreach (PyStorageObject storage_object in storage_objects)
			{
				// Track objects have Cleanup called before they are written to the store.
				if (storage_object is ScriptTrack)
				{
					(storage_object as ScriptTrack).Cleanup();
				}

				// Each object writes itself. The analysis path passes the document, image and
				// scope plus a trailing true; the document path passes no such flag.
				if (m_useAnalysisStore)
				{
					storage_object.CreateObjectInAnalysisStore(m_document, m_image, m_scopeID, true);
				}
				else
				{
					storage_object.CreateObjectInDocumentStore(m_document, m_image, m_scopeID);
				}
			}
		}

		[ScriptingNameAttribute("get_object"), ScriptingDocAttribute(@"Returns the object with the given id from this object store or None, if no object is found.

@@param id: The ID of the object
@@param with_geometry: A boolean determining whether the object's geometry should be returned as well.
@@return: The queried object, or None if no object was found.")]
		public PyStorageObject GetObject(long id, bool with_geometry)
		{
			// One command set is opened and disposed per call, and the inherited InternalGetObject
			// does the lookup.
			using (calnera.objectstore.IObjectStoreCommands commands = m_factory.CreateCommands())
			{
				return InternalGetObject(commands, id, with_geometry);
			}
		}
		
		[ScriptingNameAttribute("get_objects"), ScriptingDocAttribute("Returns several objects from the object store at once.@@param ids: The IDs of the objects@@param withGeometry: A boolean determining whether the objects' geometries should be returned as well.@@return: List of queried objects")]
		public PyStorageObject[] GetObjects(long[] ids, bool withGeometry)
		{
			// The result array matches ids in length and order. Every lookup shares one command
			// set.
			PyStorageObject[] objects = new PyStorageObject[ids.Length];

			using (calnera.objectstore.IObjectStoreCommands commands = m_factory.CreateCommands())
			{
				for (int i = 0; i < ids.Length; i++)
				{
					objects[i] = InternalGetObject(commands, ids[i], withGeometry);
				}
			}

			return objects;
		}
		
		[ScriptingNameAttribute("update_object"), ScriptingDocAttribute("Commits any changes made to the given object to the object store.@@param storage_object: The modified object")]
		public void UpdateObject(PyStorageObject storage_object)
		{
			List<Command> commands;

			// The two branches differ only in the last argument, which equals the analysis flag.
			if (!m_useAnalysisStore)
			{
				commands = storage_object.UpdateObject(m_document, m_image, m_scopeID, false);
			}
			else
			{
				commands = storage_object.UpdateObject(m_document, m_image, m_scopeID, true);
			}

			// The object's commands run in list order. Their boolean results are ignored, so a
			// false from one command does not stop the ones after it.
			foreach (Command command in commands)
			{
				Browser.ExecuteCommand(command);
			}
		}

		[ScriptingNameAttribute("update_objects"), ScriptingDocAttribute("Commits any changes made to the given objects to the object store.@@param storage_objects: List of modified objects")]
		public void UpdateObjects(PyStorageObject[] storage_objects)
		{
			// Each object is committed separately through UpdateObject, so commands run object by
			// object in array order.
			foreach (PyStorageObject storage_object in storage_objects)
			{
				UpdateObject(storage_object);
			}
		}
		
		[ScriptingNameAttribute("delete_object"), ScriptingDocAttribute("Deletes an object from the object store.@@param id: The ID of the object@@return: True if object has been deleted successfully, False otherwise.")]
		public bool DeleteObject(long id)
		{
			// The delete command is pointed at this store through UseAnalysisStore. The method
			// returns whatever ExecuteCommand reports.
			DeleteObjectsCommand command = new DeleteObjectsCommand(m_document);
			command.SetObjectId(id);
			command.UseAnalysisStore = m_useAnalysisStore;
			return Browser.ExecuteCommand(command);
		}
		
		[ScriptingNameAttribute("apply_style_rules"), ScriptingDocAttribute("Applys all the style rules (accroding to their priority order) to the existing objects.")]
		public void ApplyStyleRules()
		{
			// The flatten job runs for this scope and store kind. Its progress monitor is bound to
			// ScriptRunner.Token.
			FlattenStylesJob job = new FlattenStylesJob(m_document, m_scopeID, m_useAnalysisStore);
			NullProgressMonitor pm = new NullProgressMonitor(ScriptingSupport.ScriptRunner.Token);
			JobRunner.RunJob(job, pm);
		}
		
		#region Overrides

		[ScriptingIgnoreAttribute]
		public override bool Equals(object obj)
		{
			PyStore other = obj as PyStore;
			// Equality compares only the document and the store kind; scope and image play no
			// part.
			return other != null && (other.m_document == m_document && other.m_useAnalysisStore == m_useAnalysisStore);
		}
		
		[ScriptingIgnoreAttribute]
		public override int GetHashCode()
		{
			// Depends on the same two fields as Equals. Using the flag's hash separates the
			// document store and the analysis store of one document.
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(m_document) ^ m_useAnalysisStore.GetHashCode();
		}
		#endregion
	}
}
