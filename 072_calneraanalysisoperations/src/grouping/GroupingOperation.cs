using System;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.ImageAbstraction;

namespace calnera.analysisoperations.grouping {
	/// <summary>
	/// Creates one object group per input object tag.
	/// </summary>
	/// <remarks>This operation assigns object groups based on the input object tags.
	/// Different inputs tags can be assigned to the same group.
	/// </remarks>
	[Operation("calnera.analysis.volume.ObjectGrouping",
	Name = "Create Object Groups",
	ShortName = "Create Groups",
	CategoryId = "operation.category.volume",
	HelpId = 1063)]
	public class GroupingOperation : ObjectSourceOperationBase {
		public GroupingOperation(OperationDescriptor descriptor)
			: base(descriptor) {
			Settings = GroupingSettings.CreateDefault();

			CreateInputPort("Subjects", StorageType.Mask);
			CreateOutputPort("Objects", StorageType.Mask);
		}

		#region Nugget properties

		[Scriptable]
		public InputId[] Inputs {
			get { return GetPrimaryInputPort().ObjectTags; }
			set {
				// Reconnects the port only when the set of inputs actually changes, which avoids
				// needless reconfiguration.
				if (InputId.AreEqual(Inputs, value)) {
					return;
				}

				GetPrimaryInputPort().SetConnection(value, true);
			}
		}

		[Scriptable]
		public bool CreateAGroupPerTimePoint {
			get { return Settings.CreateAGroupPerTimePoint; }
			set {
				if (Settings.CreateAGroupPerTimePoint != value) {
					Settings.CreateAGroupPerTimePoint = value;
					OnPropertyChanged("CreateAGroupPerTimePoint");
				}
			}
		}

		[Scriptable]
		public bool CreateAGroupPerZ {
			get { return Settings.CreateAGroupPerZ; }
			set {
				if (Settings.CreateAGroupPerZ != value) {
					Settings.CreateAGroupPerZ = value;
					OnPropertyChanged("CreateAGroupPerZ");
				}
			}
		}

		[Scriptable(Name="GroupPerInput")]
		public bool CreateAGroupPerInput {
			get { return Settings.CreateAGroupPerInput; }
			set {
				if (Settings.CreateAGroupPerInput != value) {
					Settings.CreateAGroupPerInput = value;
					OnPropertyChanged("CreateAGroupPerInput");
				}
			}
		}

		[Scriptable(Name="MaintainEmptyGroups")]
		public bool CreateEmptyGroups {
			get { return Settings.CreateEmptyGroups; }
			set {
				if (Settings.CreateEmptyGroups != value) {
					Settings.CreateEmptyGroups = value;
					OnPropertyChanged("CreateEmptyGroups");
				}
			}
		}
		#endregion // Nugget properties

		public override bool SupportsObjectNamePattern()
		{
			return false;
		}

		/// <summary>
		/// Only tagging is declared here, although the output consists of group objects.
		/// </summary>
		protected override ObjectOperationType OperationType {
			get { return ObjectOperationType.ObjectModification; }
		}

		private GroupingSettings Settings { get; set; }

		public override OperationResult Configure()
		{
			var result = base.Configure();
			if (result.IsError) {
				return result;
			}
			if (Inputs == null || Inputs.Length == 0) {
				return OperationResult.Error("No inputs defined.");
			}
			// Each input may appear only once, because each input maps to its own group.
			if (Inputs.Distinct().Count() < Inputs.Length) {
				return OperationResult.Error("Duplicate inputs.");
			}

			// An input id that no longer resolves to a tag identifier is reported as missing.
			if (GetPrimaryInputPort().GetObjectTagIdentifiers(Inputs).Any(input => input == null)) {
				return OperationResult.Error("Missing input.");
			}

			return result;
		}

		protected override OperationResult RunCore(IProgressMonitor monitor)
		{
			// The runner is disposed even when Run throws; the exception is not caught here and
			// goes up to the caller.
			using (var gop = new GroupingRunner(GetPrimaryInputPort().GetObjectTagIdentifiers(Inputs).ToArray(), this)) {
				gop.Run(monitor);
			}

			return monitor.IsCanceled
				? OperationResult.Canceled()
				: OperationResult.Ok();
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			element.InnerText = JsonConvert.SerializeObject(Settings);
		}

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			Settings = LoadJsonSettings(json, errorHandler, GroupingSettings.CreateDefault);
		}

		/// <summary>
		/// This operation only ever outputs group objects (type 60).
		/// </summary>
		protected override int[] GetOutputObjectTypes(int index = 0) => new[] { 60 };
	}
}
