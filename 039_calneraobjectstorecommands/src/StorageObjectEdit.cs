/*
 * Undoable edit commands for objects in an object store: replacing segment geometry (with optional
 * merge or interpolation that can split the result into new objects), editing trace and track
 * layouts, swapping a surface mesh, moving objects, detaching group children and removing tags.
 * Most commands record the state they need for undo on their first execute, and in several execute
 * simply calls redo. Undo and redo then write the stored before or after state back through a
 * commands or updater scope. Change events are raised after each write, and events are raised
 * after the store scope is disposed wherever the write uses a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using imagecore.interop;

namespace calnera.objectstore.commands {

	/// <summary>
	/// Replaces an object's geometry. When preprocessing yields several masks, the first becomes
	/// the edited object's geometry and each further mask becomes a new segment object.
	/// </summary>
	public class EditSegmentCommand : AbstractEditObjectCommand {

		private ICollection<Geometry> m_geometries;
		/// <summary>
		/// Geometry as it was before the last replacement, or null. It stays null until execute or
		/// redo, and also when ReplaceGeometry finds no scope for the object; canUndo depends on
		/// it.
		/// </summary>
		private ICollection<Geometry> m_undoInfo;
		/// <summary>
		/// Ids of objects created from the second and later preprocessing masks. Redo clears their
		/// deleted flag and undo sets it again.
		/// </summary>
		private long[] m_addedObjects = Array.Empty<long>();

		public string Description { get; set; } = "Edit segment";

		public EditSegmentCommand(Document document, long objectId, ICollection<Geometry> geometries)
			: base(document, objectId) {
			this.m_geometries = geometries;
		}

		public GeometryPreprocessingMode Preprocessing { get; set; }
		public bool FillInclusionsDuringInterpolation { get; set; }

		public bool SameColorForAddedObjects { get; set; }
		public bool UseBaseNameOnlyForAddedObjects { get; set; }
		public string Tag { get; set; }

		/// <summary>
		/// Optional follow-up command: it is executed after the geometry is replaced and undone
		/// before the geometry is restored.
		/// </summary>
		public UndoableCommand StyleRuleCmd { get; set; }

		public override string getDescription() {
			return Description;
		}

		public override bool canExecute() {
			if (!base.canExecute()) {
				return false;
			}

			// Without any geometry there is nothing to replace, so execution is refused.
			if (m_geometries == null || m_geometries.Count == 0) {
				return false;
			}

			return true;
		}

		public override bool canUndo() {
			return m_undoInfo != null;
		}

		private enum TagMode {
			None = 0,
			Add = 1,
			Remove = 2
		}

		public override bool execute() {
			// Preprocessing happens only here and not in redo, so the split objects are created
			// once. Redo reuses the rewritten m_geometries and m_addedObjects.
			if (Preprocessing != GeometryPreprocessingMode.None) {
				RunPreprocessing();
			}

			if (m_addedObjects.Length > 0) {
				RaiseObjectsAdded(m_addedObjects);
			}

			// TagMode.Add attaches Tag to the object when Tag is not empty.
			m_undoInfo = ReplaceGeometry(m_geometries, TagMode.Add);

			if (StyleRuleCmd != null) {
				// A failing style rule makes execute return false after the geometry has already
				// been replaced and m_undoInfo set.
				if (!StyleRuleCmd.execute()) {
					return false;
				}
			}

			return true;
		}

		private void RunPreprocessing() {
			// Geometries are grouped by their lower Z bound, so geometries at Z1 = 0, 0 and 2 give
			// two plane entries, keys 0 and 2.
			var geometriesPerZ = m_geometries.GroupBy(x => x.Bounds.Z1).ToDictionary(g => g.Key, g => (ICollection<Geometry>)g.ToList());
			ISet<RegionMask3D> result = null;

			if (Preprocessing == GeometryPreprocessingMode.Merge) {
				var merger = new GeometriesMerger(geometriesPerZ);
				merger.ProcessPlaneGeometries(new NullProgressMonitor());
				result = merger.MergedGeometries;
			} else {
				// Any mode other than None and Merge goes to interpolation, which runs as a modal
				// job.
				result = InterpolateGeometriesJob.RunModal(geometriesPerZ, FillInclusionsDuringInterpolation);
			}

			// An empty result turns the edit into a replacement with no geometry and creates no
			// new objects.
			if (result == null || result.Count == 0) {
				m_geometries = new List<Geometry>();
				return;
			}

			m_geometries = result.First().RegionMasks.Select(entry => (Geometry)(new RegionMaskGeometry(entry.Value, entry.Key))).ToList();

			// A single resulting mask means no split, so no objects are added.
			if (result.Count == 1) {
				m_addedObjects = new long[0];
				return;
			}

			string name = "";
			ScopeID scopeId;
			int timeIndex = 0;
			int color = 0;
			// Tag seeds the filter tags; the source object's tag names are unioned in, which also
			// drops duplicates.
			string[] tags = string.IsNullOrWhiteSpace(Tag) ? new string[0] : new string[] { Tag };

			// Name, scope, start time index and color of the edited object are read here so that
			// split-off objects inherit them.
			using (IObjectStoreCommands commands = GetObjectStoreCommands()) {
				var obj = commands.GetObject(m_objectId);
				var info = new { obj.Name, obj.InternalScopeId, obj.Bounds.T1, obj.Tags, obj.Color };
				name = info.Name;
				scopeId = new ScopeID(info.InternalScopeId);
				timeIndex = info.T1;
				color = info.Color;
				if (info.Tags != null) {
					tags = tags.Union(info.Tags.Select(tag => tag.Name)).ToArray();
				}
			}

			var changedObjects = new List<long>();

			// Each extra mask becomes a new segment in the same scope and time index. With the
			// source named "Cell 4", names run "Cell 4 - Split 1", "Cell 4 - Split 2", or are just
			// "Cell" when UseBaseNameOnlyForAddedObjects is set. The counter uses successful
			// creations, so a failed one does not use up a number.
			foreach (var mask in result.Skip(1)) {
				var newGeometries = mask.RegionMasks.Select(entry => (Geometry)new RegionMaskGeometry(entry.Value, entry.Key)).ToList();
				string baseName;
				int nextIndex;
				ExtractBaseName(name, out baseName, out nextIndex);
				// The sub-command neither goes into history nor raises events. The created ids are
				// collected in m_addedObjects, and this command's undo and redo delete or restore
				// them.
				var cmd = new CreateSegmentCommand(m_document, newGeometries, timeIndex) {
					Name = UseBaseNameOnlyForAddedObjects ? baseName : $"{name} - Split {(changedObjects.Count + 1)}",
					FilterTags = tags,
					UseAnalysisStore = this.UseAnalysisStore,
					PutIntoHistory = false,
					RaiseEvents = false,
				};

				if (SameColorForAddedObjects) {
					cmd.SegmentColor = color;
				}

				cmd.SetScope(scopeId);

				// Only objects whose creation actually succeeded are recorded.
				if (cmd.canExecute() && m_document.executeCommand(cmd)) {
					changedObjects.Add(cmd.CreatedObjectId);
				}
			}

			m_addedObjects = changedObjects.ToArray();
		}

		/// <summary>
		/// Splits a trailing number, preceded by spaces and optional '#', off a name. "Nucleus #12"
		/// gives baseName "Nucleus" and nextIndex 13. A name without a trailing number is returned
		/// unchanged with nextIndex 1.
		/// </summary>
		private void ExtractBaseName(string name, out string baseName, out int nextIndex) {
			baseName = name;
			nextIndex = 1;
			var pattern = @"(?m)(.+) +#*(\d+)\s*$";
			var match = System.Text.RegularExpressions.Regex.Match(name, pattern, System.Text.RegularExpressions.RegexOptions.RightToLeft);
			if (match.Success && match.Groups.Count >= 2) {
				baseName = match.Groups[1].Value;
				if (match.Groups.Count >= 3 && int.TryParse(match.Groups[2].Value, out int res)) {
					nextIndex = res + 1;
				}
			}
		}

		/// <summary>
		/// Swaps in newGeometries and returns the geometry that was there before, for the next
		/// undo. It returns null without changes or events if the object has no scope. Add attaches
		/// Tag, while Remove looks Tag up by name and detaches it if present.
		/// </summary>
		private ICollection<Geometry> ReplaceGeometry(ICollection<Geometry> newGeometries, TagMode tagMode) {
			ISet<long> changedObjects;
			ICollection<Geometry> oldGeometries;


			using (var update = GetObjectStoreUpdater()) {
				if (update.Commands.GetScope(m_objectId) == null) {
					return null;
				}

				// The old geometry is copied into a list before ReplaceGeometries overwrites it.
				oldGeometries = update.Commands.GetGeometry(m_objectId).ToList();
				changedObjects = update.ReplaceGeometries(m_objectId, newGeometries);
				if (!string.IsNullOrEmpty(Tag)) {
					if (tagMode == TagMode.Add) {
						update.AddTag(m_objectId, Tag);
					} else if (tagMode == TagMode.Remove) {
						var tag = update.Commands.GetTags(m_objectId).FirstOrDefault(t => t.Name == Tag);
						if (tag != null) {
							update.Commands.RemoveTag(m_objectId, tag.Id);
						}
					}
				}
			}

			// The replacement reports the set of changed ids, and the event is raised only after
			// the updater scope has been disposed.
			RaiseObjectsChanged(changedObjects.ToArray());

			return oldGeometries;
		}

		public override bool redo() {
			// Split-off objects are restored before the geometry is reapplied, so listeners see
			// them added first.
			if (m_addedObjects.Length > 0) {
				using (var commands = GetObjectStoreCommands()) {
					commands.SetDeletedObjects(false, m_addedObjects);
				}
				RaiseObjectsAdded(m_addedObjects);
			}

			m_undoInfo = ReplaceGeometry(m_geometries, TagMode.Add);

			// Without a style rule command, redo succeeds once the geometry is replaced.
			return StyleRuleCmd?.redo() ?? true;
		}

		/// <summary>
		/// Steps run in reverse of execute: style rule undo, then deleting the added objects, then
		/// restoring the old geometry and removing Tag. m_undoInfo is kept, so undo can be called
		/// again.
		/// </summary>
		public override bool undo() {
			if (m_undoInfo == null) {
				return false;
			}

			if (StyleRuleCmd != null) {
				if (!StyleRuleCmd.undo()) {
					return false;
				}
			}

			if (m_addedObjects.Length > 0) {
				using (var commands = GetObjectStoreCommands()) {
					commands.SetDeletedObjects(true, m_addedObjects);
				}
				RaiseObjectsRemoved(m_addedObjects);
			}

			ReplaceGeometry(m_undoInfo, TagMode.Remove);

			return true;
		}

		/// <summary>
		/// Returns a copy, so callers cannot change the recorded ids.
		/// </summary>
		public List<long> GetAddedObjects() {
			return m_addedObjects.ToList();
		}
	}

	/// <summary>
	/// Replaces an object's trace layout. Execute captures the old layout and the image pixel size,
	/// then applies the new layout through redo; undo applies the layouts the other way round.
	/// </summary>
	public class EditTraceCommand : AbstractEditObjectCommand {
		private TraceLayout m_oldLayout;
		private TraceLayout m_newLayout;
		private PixelSize m_pixelSize;

		public EditTraceCommand(Document document, long objectId, TraceLayout layout)
			: base(document, objectId) {
			m_newLayout = layout;
		}

		public override bool execute() {
			using (var commands = GetObjectStoreCommands()) {

				var scope = commands.GetScope(m_objectId);
				if (scope == null) {
					return false;
				}

				m_oldLayout = commands.GetTraceLayout(m_objectId);
				var image = commands.GetImage(m_document.ImageContainer, scope.Value);
				// Pixel size converts the layout into bounds; without an image the default size is
				// used.
				m_pixelSize = image?.PixelSize ?? PixelSize.Default;
			}
			return redo();
		}

		public override string getDescription() {
			return "Edit trace";
		}

		/// <summary>
		/// Reconciles group children with the referenced ids of the two layouts. With old refs {3,
		/// 5} and new refs {5, 7}, child 3 is removed and child 7 inserted. Then it stores the
		/// layout, writes its bounding box and refreshes ancestor bounds.
		/// </summary>
		private bool ApplyTraceLayout(TraceLayout newLayout, TraceLayout oldLayout) {
			// The layout passed in is stamped with this object's id before it is stored.
			newLayout.Id = m_objectId;
			using (var commands = GetObjectStoreCommands()) {
				var oldRefIds = oldLayout.Trace.GetReferenceObjectIds().Distinct().ToArray();
				var newRefIds = newLayout.Trace.GetReferenceObjectIds().Distinct().ToArray();
				var removeRefs = oldRefIds.Except(newRefIds).ToArray();
				var insertRefs = newRefIds.Except(oldRefIds).ToArray();

				commands.RemoveGroupChildren(m_objectId, removeRefs);
				commands.InsertGroupChildren(m_objectId, insertRefs);

				commands.InsertOrReplaceTraceLayout(m_objectId, newLayout);

				var geom = commands.GetGeometry(m_objectId).ToArray();
				// An object without geometry gets a new bounding box parented to it; otherwise the
				// first geometry's box is updated in place by its id.
				if (geom.Length == 0) {
					commands.InsertGeometry(new BoundingBoxGeometry(newLayout?.GetBounds(m_pixelSize.X, m_pixelSize.Y, m_pixelSize.Z)) {
						Parent = new TraceObject { Id = m_objectId },
					});
				} else {
					commands.UpdateGeometry(new[] {
						new BoundingBoxGeometry(newLayout?.GetBounds(m_pixelSize.X, m_pixelSize.Y, m_pixelSize.Z)) {
							Id = geom[0].Id
						}
					});
				}
				commands.UpdateAncestorAndSelfBounds(m_objectId);
			}
			RaiseObjectChanged(m_objectId);

			return true;

		}

		public override bool redo() {
			return ApplyTraceLayout(m_newLayout, m_oldLayout);
		}

		public override bool undo() {
			return ApplyTraceLayout(m_oldLayout, m_newLayout);
		}
	}

	/// <summary>
	/// Replaces a track's layout, and NewLayout must be set before execute. Each change first reads
	/// the stored layout into oldLayout, so after any redo or undo it holds the layout the next
	/// undo returns to.
	/// </summary>
	public class EditTrackLayoutCommand : AbstractEditObjectCommand {

		public TrackLayout NewLayout { get; set; }

		private long m_trackId;
		private TrackLayout oldLayout;

		public EditTrackLayoutCommand(Document document, long objectId)
			: base(document, objectId) {
			m_trackId = objectId;
		}


		public override bool execute() {
			return redo();
		}

		public override string getDescription() {
			return "Edit track section";
		}

		private bool changeLayoutTo(TrackLayout newLayout) {
			newLayout.Id = m_trackId;
			using (var store = GetObjectStore()) {
				using (var commands = store.CreateCommands()) {
					oldLayout = commands.GetTrackLayout(m_trackId);

					// Spots with id 0 are left out of the diff, so they are never removed or
					// inserted as track spots. Example: old {1, 2} and new {2, 3} remove spot 1
					// and insert spot 3.
					var oldSpotsIds = oldLayout.Sections.SelectMany(x => x.Spots.Select(spot => spot.Id).Where(id => id != 0)).Distinct().ToArray();

					var newSpotIds = newLayout.Sections.SelectMany(x => x.Spots.Select(spot => spot.Id).Where(id => id != 0)).Distinct().ToArray();

					var toRemove = oldSpotsIds.Except(newSpotIds).ToArray();
					var toInsert = newSpotIds.Except(oldSpotsIds).ToArray();

					commands.RemoveTrackSpots(m_trackId, toRemove);
					commands.InsertTrackSpots(m_trackId, toInsert);
					commands.UpdateTrackLayout(newLayout);

					var bounds = newLayout.GetBounds();

					// Update track geometry bounds
					var geom = commands.GetGeometry(m_objectId).ToArray();

					if (geom.Length == 0) {
						commands.InsertGeometry(new BoundingBoxGeometry(bounds) {
							Parent = new TrackObject { Id = m_objectId },
						});
					} else {
						commands.UpdateGeometry(new[] {
						new BoundingBoxGeometry(bounds) {
							Id = geom[0].Id
						}
					});
					}
					// The track's own bounds are set to match the bounding box written to its
					// geometry.
					commands.SetBounds(m_trackId, bounds);

					// Ancestor bounds are refreshed only when the new layout has sections.
					if (newLayout.Sections.Count > 0) {
						commands.UpdateAncestorAndSelfBounds(m_trackId);
					}

					RaiseObjectChanged(m_trackId);
				}
			}
			return true;
		}

		public override bool redo() {
			return changeLayoutTo(NewLayout);
		}

		public override bool undo() {
			return changeLayoutTo(oldLayout);
		}
	}

	/// <summary>
	/// Swaps an object's surface mesh between the two meshes given to the constructor.
	/// </summary>
	public class ExchangeMeshCommand : AbstractObjectCommand {
		private long m_objectId;
		private Mesh m_originalMesh;
		private Mesh m_newMesh;
		public string Description = "Update mesh";

		public ExchangeMeshCommand(Document document, long objectId, Mesh originalMesh, Mesh newMesh)
			: base(document) {
			m_objectId = objectId;
			m_originalMesh = originalMesh;
			m_newMesh = newMesh;
		}

		public override string getDescription() {
			return Description;
		}

		public override bool execute() {
			return redo();
		}

		/// <summary>
		/// Both meshes and a non-zero object id are required. RunInternal checks this, so execute
		/// and redo also fail when it does not hold.
		/// </summary>
		public override bool canUndo() {
			if (m_objectId == 0) {
				return false;
			}
			if (m_originalMesh == null) {
				return false;
			}
			if (m_newMesh == null) {
				return false;
			}
			return true;
		}

		public override bool redo() {
			return RunInternal(m_newMesh);
		}

		public override bool undo() {
			return RunInternal(m_originalMesh);
		}

		protected bool RunInternal(Mesh mesh) {
			if (!canUndo()) {
				return false;
			}

			using (var commands = GetFactory().CreateCommands()) {
				commands.InsertOrReplaceSurfaceMesh(m_objectId, mesh);
			}

			RaiseObjectChanged(m_objectId);

			return true;
		}
	}

	/// <summary>
	/// Moves objects through MoveObjectsHelper. Redo records the previous scope, per-object undo
	/// entries and the ids the helper ignored.
	/// </summary>
	public class MoveObjectsCommand : AbstractMultiObjectCommand {

		private ObjectTranslation m_translation;

		private IDictionary<long, ObjectTranslationUndoEntry> m_undoInfo;
		private ScopeID m_previousScopeId;
		private long[] m_ignoredIds;

		public MoveObjectsCommand(Document document, ObjectTranslation translation)
			: base(document) {
			m_translation = translation;
		}

		public ObjectTranslation Translation {
			get { return m_translation; }
		}

		public long[] IgnoredObjectIds {
			get { return m_ignoredIds; }
		}

		public override bool canExecute() {
			if (!base.canExecute()) {
				return false;
			}

			if (m_translation.IsEmpty) {
				return false;
			}

			return base.canExecute();
		}

		public override bool execute() {
			return redo();
		}

		public override bool redo() {
			var helper = new MoveObjectsHelper();
			helper.Run(m_instanceIds, m_translation, GetFactory());
			m_previousScopeId = helper.PreviousScopeId;
			m_undoInfo = helper.UndoInfo;
			m_ignoredIds = helper.Ignored.ToArray();
			Notify(m_undoInfo.Keys, helper.UpdatedParents);
			return true;
		}

		public override bool canUndo() {
			return m_undoInfo != null;
		}

		public override bool undo() {
			if (m_undoInfo == null) {
				return false;
			}

			var helper = new MoveObjectsHelper();
			// The previous scope is restored only when the translation works on scopes.
			helper.Undo(m_undoInfo, m_translation.UseScope ? (ScopeID?)m_previousScopeId : null, GetFactory());
			Notify(m_undoInfo.Keys, helper.UpdatedParents);
			// Clearing the undo entries makes canUndo false, so a second undo returns false until
			// redo runs again.
			m_undoInfo = null;
			return true;
		}

		public override string getDescription() {
			if (m_instanceIds.Length <= 1) {
				return "Move object";
			} else {
				return "Move objects";
			}
		}

		/// <summary>
		/// Merges modified ids with updated parents so each id is reported once: modified {1, 2}
		/// and parents {2, 9} give {1, 2, 9}.
		/// </summary>
		private void Notify(ICollection<long> modified, ICollection<long> updatedParents) {
			long[] notifyArray;
			if (updatedParents != null && updatedParents.Count > 0) {
				var set = new HashSet<long>(modified);
				set.UnionWith(updatedParents);
				notifyArray = set.ToArray();
			} else {
				notifyArray = modified.ToArray();
			}
			RaiseObjectsChanged(notifyArray);
		}
	}

	/// <summary>
	/// Detaches children from a group object and refreshes the bounds of the parent and its
	/// ancestors.
	/// </summary>
	public class RemoveChildrenCommand : AbstractMultiObjectCommand {

		private long m_parentId;

		public RemoveChildrenCommand(Document document, long parent, long[] children)
			: base(document) {
			m_parentId = parent;
			m_instanceIds = children;
		}

		public override bool execute() {
			long[] updatedParents;
			using (var factory = GetObjectStore())
			using (var commands = factory.CreateCommands()) {
				var children = commands.GetChildrenIds(m_parentId).ToArray();
				// Requested ids are narrowed to actual children, so undo reinserts only those
				// really removed. Requested {4, 6, 8} with children {4, 8, 10} gives {4, 8}.
				m_instanceIds = m_instanceIds.Intersect(children).ToArray();
				commands.RemoveGroupChildren(m_parentId, m_instanceIds);
				updatedParents = commands.UpdateAncestorAndSelfBounds(m_parentId).ToArray();
			}
			RaiseObjectsChanged(updatedParents);

			return true;
		}

		public override string getDescription() {
			return "Remove children from an object";
		}

		public override bool redo() {
			long[] updatedParents;
			using (var factory = GetObjectStore())
			using (var commands = factory.CreateCommands()) {
				commands.RemoveGroupChildren(m_parentId, m_instanceIds);
				updatedParents = commands.UpdateAncestorAndSelfBounds(m_parentId).ToArray();
			}
			RaiseObjectsChanged(updatedParents);

			return true;
		}

		public override bool undo() {
			long[] updatedParents;
			using (var factory = GetObjectStore())
			using (var commands = factory.CreateCommands()) {
				commands.InsertGroupChildren(m_parentId, m_instanceIds);
				updatedParents = commands.UpdateAncestorAndSelfBounds(m_parentId).ToArray();
			}
			RaiseObjectsChanged(updatedParents);

			return true;
		}
	}

	/// <summary>
	/// Removes named tags from several objects. m_removedTags runs parallel to m_instanceIds: entry
	/// i holds the tag ids taken from object i.
	/// </summary>
	public class RemoveTagCommand : AbstractMultiObjectCommand {

		private List<string> m_tagNames = new List<string>();
		private List<long[]> m_removedTags = new List<long[]>();

		public RemoveTagCommand(Document document)
			: base(document) {
		}

		public void SetTagName(string tag) {
			m_tagNames.Clear();
			m_tagNames.Add(tag);
		}

		public void SetTagNames(List<string> tag) {
			m_tagNames.Clear();
			m_tagNames.AddRange(tag);
		}

		public override bool execute() {

			// With no tag names nothing changes and no events are raised. m_removedTags stays
			// empty, so redo and undo return false whenever there are object ids.
			if (m_tagNames.Count == 0) {
				return true;
			}

			using (var commands = GetFactory().CreateCommands()) {
				m_removedTags = new List<long[]>(m_instanceIds.Length);
				foreach (var objectId in m_instanceIds) {
					var removedTags = commands.GetTags(objectId).Where(t => (m_tagNames.Contains(t.Name))).Select(t => t.Id).ToArray();
					foreach (var tagId in removedTags) {
						commands.RemoveTag(objectId, tagId);
					}
					m_removedTags.Add(removedTags);
				}
			}

			RaiseObjectsChanged(ObjectModification.Tags);

			RaiseTagsChanged();

			return true;
		}

		public override bool redo() {
			// The per-object tag lists must line up with the object ids, or nothing is replayed.
			if ((m_removedTags == null) || (m_instanceIds.Length != m_removedTags.Count)) {
				return false;
			}

			using (var commands = GetFactory().CreateCommands()) {
				for (int index = 0; index < m_instanceIds.Length; index++) {
					long objectId = m_instanceIds[index];
					foreach (var tagId in m_removedTags[index]) {
						commands.RemoveTag(objectId, tagId);
					}
				}
			}

			RaiseObjectsChanged(ObjectModification.Tags);

			RaiseTagsChanged();

			return true;
		}

		public override bool undo() {
			if ((m_removedTags == null) || (m_instanceIds.Length != m_removedTags.Count)) {
				return false;
			}

			using (var commands = GetFactory().CreateCommands()) {
				// A single one-element id array is reused for each object, since AddTag takes an
				// array of object ids.
				var undoId = new long[1];
				for (int index = 0; index < m_instanceIds.Length; index++) {
					undoId[0] = m_instanceIds[index];
					foreach (var tagId in m_removedTags[index]) {
						commands.AddTag(undoId, tagId);
					}
				}
			}

			RaiseObjectsChanged(ObjectModification.Tags);

			RaiseTagsChanged();

			return true;
		}

		public override string getDescription() {
			return "Remove object tag(s)";
		}

		/// <summary>
		/// The audit entry lists the requested tag names separated by ", ".
		/// </summary>
		protected override AuditTrailEntry CreateAuditTrailEntry() {
			var entry = new AuditTrailEntry();
			entry.AddProperty("Tags", string.Join(", ", m_tagNames));

			return entry;
		}
	}
}
