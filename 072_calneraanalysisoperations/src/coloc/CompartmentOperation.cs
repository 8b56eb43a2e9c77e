using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.coloc;
using Newtonsoft.Json;
using static calnera.analysis.AnalysisCore;

namespace calnera.analysisoperations.coloc
{
  [Operation("calnera.analysis.volume.Compartmentalization",
    Name = "Compartments",
    CategoryId = "operation.category.volume",
    HelpId = 1055)]
  public class CompartmentOperation : ObjectSourceOperationBase, IFeatureProviderOperation, IFeatureOperation
  {
    private CompartmentNode m_rootNode;
    private CompartmentUndoInfo m_undoInfo;

    public CompartmentOperation(OperationDescriptor descriptor) : base(descriptor)
    {
      CreateInputPort("Subjects", StorageType.Objects);
      CreateOutputPort("Objects", StorageType.Objects);

      // The primary port accepts only these object types.
      InputPorts[0].SupportedObjectTypes = [30, 10, 20];
    }

    public void SetCompartmentHierarchy(CompartmentNode root)
    {
      // Input ids are captured before the root is swapped. The port is reconnected only when the
      // set of inputs changes; otherwise outputs are just announced as changed.
      var oldIds = m_rootNode?.ToFlatList().Select(x => x.Input);

      m_rootNode = root;
      OnPropertyChanged(nameof(RootNode));

      var newIds = m_rootNode?.ToFlatList().Select(x => x.Input).ToArray();

      if (!InputId.AreEqualIgnoreOrder(oldIds, newIds))
      {
        GetPrimaryInputPort().SetConnection(newIds, true);
      }
      else
      {
        Pipeline?.NotifyOperationOutputsChanged(Adapter);
      }
    }

    public CompartmentNode RootNode => m_rootNode;

    protected override OperationResult RunCore(ImageAbstraction.IProgressMonitor monitor)
    {
      if (m_rootNode == null)
      {
        return OperationResult.Ok();
      }
      
      // Feature descriptors must be resolved before the runner starts, because it writes values
      // against node.OverlapFeature and node.DistanceFeature.
      var error = PrepareStoredFeatures();
      
      if (error.IsError)
      {
        return error;
      }

      var output = GetOutputStorage<ObjectStorage>(0);

      using (var runner = new CompartmentRunner(Pipeline, m_rootNode, output))
      {
        runner.Run(monitor, InputPorts[0].Extent);
        // The undo info is kept even when the run was canceled, so Reset can remove the partial
        // results.
        m_undoInfo = runner.UndoInfo;
      }

      return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
    }

    private OperationResult PrepareStoredFeatures()
    {
      var compartmentNodes = m_rootNode.ToFlatList();
      
      foreach (var compartmentNode in compartmentNodes)
      {
        if (compartmentNode.Parent is null)
        {
          continue;
        }
        
        #region overlap feature descriptor
        // Overlap can only exist for the Intersecting mode, so the feature is set up only when
        // that mode is on as well.
        if (compartmentNode.Settings.ProvideOverlapAsFeature && compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Intersecting))
        {
          var overlapOutputName = $"{compartmentNode.Settings.OutputName} overlap";

          // The id is assigned only once. After that it is kept across renames of the output name,
          // so stored values stay under one feature.
          if (string.IsNullOrEmpty(compartmentNode.OverlapFeatureID))
          {
            // A feature registered under the same name is reused before a new id is made, so
            // repeated setups don't pile up duplicate features.
            var existingFeature = FeatureRegistry.Instance.Features.FirstOrDefault(x => x.Name == overlapOutputName);
            compartmentNode.OverlapFeatureID = existingFeature?.Id ?? Guid.NewGuid().ToString();
          }
          
          var overlapFeature = FeatureRegistry.Instance.GetFeatureDescriptor(compartmentNode.OverlapFeatureID);

          if (overlapFeature is null)
          {
            overlapFeature = OverlapFeature.CreateFeature(compartmentNode.OverlapFeatureID, overlapOutputName);
          }
          else
          {
            // An id that points to some other kind of feature stops the whole preparation instead
            // of writing overlap values into it.
            if (OverlapFeature.IsOverlapFeature(overlapFeature) == false)
            {
              return OperationResult.Error($"A Feature with the id '{compartmentNode.OverlapFeatureID}' exists but is not an overlap feature.");
            }
          }
          
          // if a custom feature we might need to rename it
          if (overlapFeature.Name != overlapOutputName)
          {
            // The cast yields null for a descriptor that is not a custom feature. What the
            // registry does in that case is decided inside RenameCustomFeature.
            FeatureRegistry.Instance.RenameCustomFeature(overlapFeature as ICustomFeatureDescriptor<IFeature>, overlapOutputName);
          }

          compartmentNode.OverlapFeature = overlapFeature;
        }
        #endregion
        
        #region distance feature descriptor
        // Distance values are measured only for the Close mode, so the feature depends on that
        // flag too.
        if (compartmentNode.Settings.ProvideDistanceAsFeature && compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Close))
        {
          var distanceOutputName = $"{compartmentNode.Settings.OutputName} distance";

          if (string.IsNullOrEmpty(compartmentNode.DistanceFeatureID))
          {
            var existingFeature = FeatureRegistry.Instance.Features.FirstOrDefault(x => x.Name == distanceOutputName);
            compartmentNode.DistanceFeatureID = existingFeature?.Id ?? Guid.NewGuid().ToString();
          }
          
          var distanceFeature = FeatureRegistry.Instance.GetFeatureDescriptor(compartmentNode.DistanceFeatureID);

          if (distanceFeature is null)
          {
            distanceFeature = DistanceFeature.CreateFeature(compartmentNode.DistanceFeatureID, distanceOutputName);
          }
          else
          {
            if (DistanceFeature.IsDistanceFeature(distanceFeature) == false)
            {
              return OperationResult.Error($"A Feature with the id '{compartmentNode.DistanceFeatureID}' exists but is not a distance feature.");
            }
          }
          
          // if a custom feature we might need to rename it
          if (distanceFeature.Name != distanceOutputName)
          {
            FeatureRegistry.Instance.RenameCustomFeature(distanceFeature as ICustomFeatureDescriptor<IFeature>, distanceOutputName);
          }

          compartmentNode.DistanceFeature = distanceFeature;
        }
        #endregion
      }

      return OperationResult.Ok();
    }

    public override OperationResult Configure()
    {
      var baseResult = base.Configure();

      if (baseResult.IsError)
      {
        return baseResult;
      }
      
      if (m_rootNode == null)
      {
        return OperationResult.Error("No compartments defined.");
      }

      if (m_rootNode.Children.Count == 0)
      {
        return OperationResult.Error("The root compartment must have at least one child compartment.");
      }

      var allowedObjectTypes = GetOutputObjectTypes();

      // Outputs are rebuilt from scratch on every configure, so tags from removed or renamed nodes
      // do not linger.
      OutputPorts[0].ClearOutputs(true);

      var resultBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);

      // The first tag is the operation's own combined output. Each child node then adds its main
      // tag and its filtered-for-parent tag.
      resultBuilder.AddNew(Adapter.Name, allowedObjectTypes, ModificationColorModes, ColorMode.CUSTOM, Color.Cyan, false, true);

      var allNodes = m_rootNode.ToFlatList();

      foreach (var compartmentNode in allNodes)
      {
        if (compartmentNode.Parent is null)
        {
          continue;
        }

        if (compartmentNode.Settings == null)
        {
          return OperationResult.Error("Compartment settings missing.");
        }
        
        compartmentNode.OutputTag = resultBuilder.AddNew(compartmentNode.Settings.OutputName, allowedObjectTypes, NoneColorModes, ColorMode.NONE, Color.Cyan, true, compartmentNode.Settings.ProvideAsOutput);
        compartmentNode.FilteredOutputForParentTag = resultBuilder.AddNew(compartmentNode.Settings.FilteredOutputForParentName, allowedObjectTypes, NoneColorModes, ColorMode.NONE, Color.Cyan, true, compartmentNode.Settings.ProvideAsFilteredOutputForParent);
      }

      OutputPorts[0].Extent.ObjectTags = resultBuilder.ToArray();

      // These checks come after the tags are published, so on an error the tags are already
      // replaced.
      foreach (var node in allNodes)
      {
        if (Pipeline.FindObjectOutputPort(node.Input) == null)
        {
          return OperationResult.Error("Missing input.");
        }

        // An input that appears again among its own ancestors would make a compartment contain
        // itself.
        if (node.GetAllParents().Any(p => p.Input == node.Input))
        {
          return OperationResult.Error("Compartments must not contain themselves.");
        }
      }

      return baseResult;
    }

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
      if (string.IsNullOrEmpty(json))
      {
        errorHandler.Error("No settings found, using default.");
        return;
      }

      var result = JsonConvert.DeserializeObject<CompartmentSettings>(json);

      if (result != null)
      {
        // On a null deserialization result the current hierarchy is kept unchanged.
        m_rootNode = result.ExtractCompartmentHierarchy(GetPrimaryInputPort());
      }
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
      var settings = CompartmentSettings.ExtractSettings(m_rootNode);

      element.InnerText = JsonConvert.SerializeObject(settings);
    }

    public override void Reset(bool revertChanges, bool saveChanges, ImageAbstraction.IProgressMonitor monitor)
    {
      if (revertChanges)
      {
        InternalRevert();
      }

      base.Reset(revertChanges, saveChanges, monitor);
    }

    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

    public override bool SupportsObjectNamePattern() => false;

    private void InternalRevert()
    {
      if (m_undoInfo == null)
      {
        return;
      }

      var storage = GetOutputStorage<ObjectStorage>(0);

      if (storage is null)
      {
        return;
      }

      using (var commands = Site.GetObjectStoreFactory(storage.Document, true).CreateCommands())
      {
        // Undo removes group links and refreshes bounds first, then tags, then stored distance and
        // overlap values.
        if (m_undoInfo.GroupChildren.Any())
        {
          foreach (var item in m_undoInfo.GroupChildren)
          {
            commands.RemoveGroupChildren(item.Key, item.Value.ToArray());
            commands.UpdateAncestorAndSelfBounds(item.Key);
          }
        }

        if (m_undoInfo.Tags.Any())
        {
          foreach (var item in m_undoInfo.Tags)
          {
            commands.RemoveTag(item.Value.ToArray(), item.Key);
          }
        }

        if (m_undoInfo.StoredDistanceValues.Any())
        {
          foreach (var item in m_undoInfo.StoredDistanceValues)
          {
            // Both the integrated and the maximum metric are removed for each feature, the same
            // pair for distance and overlap.
            var helper = new StoredFeatureHelper(commands, item.Key.Id);
            helper.RemoveFeatureValue(MetricType.Integrated, item.Value);
            helper.RemoveFeatureValue(MetricType.Maximum, item.Value);
          }
        }

        if (m_undoInfo.StoredOverlapValues.Any())
        {
          foreach (var item in m_undoInfo.StoredOverlapValues)
          {
            var helper = new StoredFeatureHelper(commands, item.Key.Id);
            helper.RemoveFeatureValue(MetricType.Integrated, item.Value);
            helper.RemoveFeatureValue(MetricType.Maximum, item.Value);
          }
        }
      }

      // Descriptors are cleared so the next run resolves them again. The feature ids are kept so
      // the same features are reused.
      if (m_rootNode != null)
      {
        foreach (var node in m_rootNode.ToFlatList())
        {
          node.OverlapFeature = null;
          node.DistanceFeature = null;
        }
      }

      m_undoInfo = null;
    }
    
    /// <summary>
    /// Only ids already assigned are reported. A node that has never run with a feature enabled
    /// adds nothing.
    /// </summary>
    IEnumerable<string> IFeatureOperation.GetFeatureIds()
    {
      if (m_rootNode is null)
      {
        yield break;
      }

      foreach (var node in m_rootNode.ToFlatList())
      {
        if (!string.IsNullOrEmpty(node.OverlapFeatureID))
        {
          yield return node.OverlapFeatureID;
        }
        
        if (!string.IsNullOrEmpty(node.DistanceFeatureID))
        {
          yield return node.DistanceFeatureID;
        }
      }
    }

    protected override int[] GetOutputObjectTypes(int index = 0)
    {
      // With no connected tags, every object type is allowed. Otherwise the allowed types are the
      // union of the types of all tags that resolve.
      if (InputPorts[index].ObjectTags == null || InputPorts[index].ObjectTags.Length == 0)
      {
        return ObjectTypes.GetAll();
      }

      return StorageFactory.GetObjectTagIdentifiers(InputPorts[index], InputPorts[index].ObjectTags).Where(objTag => objTag != null)
        .SelectMany(objTag => objTag.ObjectTypes).Distinct().ToArray();
    }

    #region IFeatureOperation

    void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
    { }

    #endregion

  }

  internal class EvaluatedCompartment
  {
    /// <summary>
    /// A shared static instance with infinite distance, so it never wins against a real distance.
    /// </summary>
    public static EvaluatedCompartment None = new() { Mode = CompartmentMode.None, Distance = double.PositiveInfinity };

    public long Id;
    public CompartmentItem Parent;
    public CompartmentMode Mode;
    public double Overlap;
    public double Distance;

    internal static EvaluatedCompartment GetCloser(EvaluatedCompartment item1, EvaluatedCompartment item2)
    {
      // A side with mode None loses to any real candidate. If both are None, item2 is returned.
      if (item1.Mode == CompartmentMode.None)
      {
        return item2;
      }

      if (item2.Mode == CompartmentMode.None)
      {
        return item1;
      }

      // A smaller distance wins. Overlap only breaks ties, and on a full tie item1 is kept.
      if (item1.Distance < item2.Distance)
      {
        return item1;
      }

      if (item2.Distance < item1.Distance)
      {
        return item2;
      }

      if (item1.Overlap > item2.Overlap)
      {
        return item1;
      }

      if (item2.Overlap > item1.Overlap)
      {
        return item2;
      }

      return item1;
    }
  }
}
