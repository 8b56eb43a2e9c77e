/*
 * Copies the objects of the selected input tags into a single merged output tag. The selection
 * lives in the input port connection, so there are no settings of its own and both settings
 * methods do nothing. Configure rejects an empty, duplicated or unresolved selection.
 * CreateOutputStorages makes the output share the input's voxel storage. RunCore then copies the
 * selected objects inside an object-update bracket on the output document.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.objectstore;
using System;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace calnera.analysisoperations.merge {

	[Operation(
		"calnera.analysis.volume.CombineOutputs",
		Name = "Combine Object Outputs",
		ShortName = "Combine Outputs",
		CategoryId = "operation.category.volume",
		HelpId = 1066)]
	public class CombineOutputsOperation : ObjectSourceOperationBase {

		public CombineOutputsOperation(OperationDescriptor descriptor)
			: base(descriptor) {
			CreateInputPort("Objects", StorageType.Object);
			CreateOutputPort("Merged Set", StorageType.Object);
		}

		public override bool SupportsObjectNamePattern()
		{
			return false;
		}

		protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

		/// <summary>
		/// Get or set the inputs (object ids)
		/// </summary>
		[Scriptable]
		[Obfuscation]
		public InputId[]? Inputs {
			get => GetPrimaryInputPort().ObjectTags;
			set {
				// Setting the same set of ids in another order is ignored, so no reconnection or
				// notification happens.
				if (InputId.AreEqualIgnoreOrder(value, Inputs)) {
					return;
				}
				GetPrimaryInputPort().SetConnection(value, notify: true);
			}
		}

	

		protected override OperationResult RunCore(IProgressMonitor monitor) {

			var inputStorage = GetInputStorage<ObjectStorage>(0);
			var outputStorage = GetOutputStorage<ObjectStorage>(0);

			try {

				calnera.analysis.AnalysisCore.Site.BeginObjectUpdate(outputStorage.Document, true);
				Selection selection = new();
				selection.SetTags(InputPorts[0].GetObjectTags());

				outputStorage.UpdateFromStorage(inputStorage, selection, outputStorage.Extent.ObjectTags.First(), monitor);
				if (monitor.IsCanceled)
					return OperationResult.Canceled();

			}
			finally {
				// In a finally block, so the update bracket is closed even after cancellation or
				// an exception, including the early Canceled return.
				calnera.analysis.AnalysisCore.Site.EndObjectUpdate(outputStorage.Document, true);
			}
			return OperationResult.Ok();
		}

		public override OperationResult Configure() {
			var result = base.Configure();
			if (result.IsError) {
				return result;
			}

			var inputPort = InputPorts[0];
			if (Inputs == null || Inputs.Length == 0) {
				return OperationResult.Error("No inputs defined.");
			}

			// Distinct drops repeats: inputs [a, b, a] count 2 distinct against length 3, which is
			// an error.
			if (Inputs.Distinct().Count() < Inputs.Length) {
				return OperationResult.Error("Duplicate inputs.");
			}

			// An id with no matching tag identifier resolves to null.
			if (StorageFactory.GetObjectTagIdentifiers(GetPrimaryInputPort(), Inputs)
				.Any(input => input == null)) {
				return OperationResult.Error("Missing input.");
			}

			return result;
		}



		public override void CreateOutputStorages() {
			if (Pipeline == null || !InputPorts[0].IsConnected) {
				throw new InvalidOperationException("Invalid port configuration.");
			}

			var objectStorage = GetInputStorage<ObjectStorage>(0);

			var outputPort = OutputPorts[0];
			outputPort.Storage = StorageFactory.CreateObjectStorage(Adapter, objectStorage.VoxelStorage, outputPort.Extent);
		}

		protected override int[] GetOutputObjectTypes(int index = 0) {
			// With no tags selected, every object type is reported; otherwise the result is the
			// union of the types of the resolved tags, without duplicates.
			if (InputPorts[index].ObjectTags == null ||InputPorts[index].ObjectTags.Length == 0) {
				return ObjectTypes.GetAll();
			}

			else return StorageFactory.GetObjectTagIdentifiers(InputPorts[index], InputPorts[index].ObjectTags!)
				.Where(objTag => objTag is not null)
				.SelectMany(objTag => objTag.ObjectTypes).Distinct().ToArray();
		}
		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
		}

		public override void SaveSettings(XmlElement element, SerializationContext context) {
		}
	}
}
