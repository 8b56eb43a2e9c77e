  /*
   * Rewrites channel references in a stored analysis document: each operation's numeric channel
   * settings become references to the output channels of earlier operations. Run wraps every
   * operation element in an OperationInfo, whose type-specific ChannelAccessors read the old
   * channel numbers from XML attributes or from JSON held in element text. Run then gives output
   * channels to selection operations and walks the operations in document order. For each
   * operation it resolves every old number against the nearest earlier voxel operation's outputs,
   * records the operation's own outputs for later ones, and writes the new references back through
   * the same accessors.
   */
  using System;
  using System.Linq;
  using System.Xml;
  using calnera.analysis.core;
  using calnera.analysis.impl;
  using calnera.ImageAbstraction;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;

  namespace calnera.analysis.xml.migrations
  {
    internal class ChannelMigration_32_34
    {
      internal void Run(XmlDocument xmlDocument)
      {
        // Document order matters: FindChannel only looks backwards through this list, so an
        // operation can only pick up channels from operations listed before it.
        var operations = xmlDocument.SelectNodes("//operation").Cast<XmlElement>().Select(xml => new OperationInfo(xml)).ToList();

        // Scans from operationIndex back to the start and stops at the first voxel operation with
        // channel data whose flattened channel list holds oldChannel at a position that has an
        // output channel. Returns that output channel, or null if no operation matches.
        ChannelIdentifier FindChannel(int operationIndex, int oldChannel)
        {
          for (var i = operationIndex; i >= 0; i--)
          {
            var info = operations[i];
            if (info.IsVoxelOp && (info.Channels != null))
            {
              var index = 0;
              // The position among all accessor groups flattened together picks the output slot,
              // the same order the main loop below uses to fill OutputChannels.
              foreach (var ch in info.Channels.SelectMany(chs => chs))
              {
                if (ch == oldChannel)
                {
                  break;
                }

                index++;
              }

              if (index >= 0 && index < info.OutputChannels.Length)
              {
                return info.OutputChannels[index];
              }
            }
          }

          return null;
        }

        // Voxel-result operations were cleared while being read and so hold empty channel lists.
        // They take the channel lists of the first selection operation instead, and their
        // automatic channel choice is turned off.
        foreach (var info in operations.Where(x => x.TypeId == "calnera.analysis.voxelresult"))
        {
          info.Element.SetAttribute("autochannels", "false");
          info.Channels = operations.First(x => x.TypeId == "calnera.analysis.selection")?.Channels;
        }

        foreach (var info in operations.Where(x => x.TypeId == "calnera.analysis.selection"))
        {
          // A selection is the source of the chain, so its outputs come straight from its own
          // channel numbers. For example, operation "s" with channels [0, 1] gets ids "s.0.0" and
          // "s.0.1", named "Ch0" and "Ch1".
          info.OutputChannels = info.Channels[0].Select(ch => new ChannelIdentifier($"{info.Id}.0.{ch}", $"Ch{ch}", "selection", PixelType.Undefined, null, ch, $"{info.Id}.0.{ch}", null, false)).ToArray();
        }

        for (var i = 0; i < operations.Count; i++)
        {
          var info = operations[i];
          // Operations of unknown type have no channel data and are left untouched. Selections
          // already have their outputs.
          if ((info.Channels == null) || (info.TypeId == "calnera.analysis.selection"))
          {
            continue;
          }

          // An Ilastik filter exposes at most one output channel, however many channels it reads:
          // [[0, 2]] gives 1. Other operations get one output per channel read, summed over all
          // accessors: [[0], [1, 2]] gives 3.
          var numberOfOutputChannels = info.TypeId == "calnera.analysis.filter.Ilastik"
            ? Math.Min(1, info.Channels.Sum(chs => chs.Length))
            : info.Channels.Sum(chs => chs.Length);
          info.OutputChannels = new ChannelIdentifier[numberOfOutputChannels];
          // NewChannels keeps the shape of Channels, one array per accessor, because UpdateXml
          // pairs them by index.
          info.NewChannels = new InputId[info.Channels.Length][];

          // u counts channels across all accessor groups. Output slots exist only for the first
          // numberOfOutputChannels of them, so for an Ilastik filter only the first channel
          // produces an output.
          var u = 0;
          for (var j = 0; j < info.Channels.Length; j++)
          {
            info.NewChannels[j] = new InputId[info.Channels[j].Length];
            for (var k = 0; k < info.NewChannels[j].Length; k++)
            {
              var oldChannel = info.Channels[j][k];
              // Searching from i - 1 skips the operation itself. Outputs of earlier operations are
              // already set, because they were handled in earlier iterations or, for selections,
              // before this loop.
              var inputChannel = FindChannel(i - 1, oldChannel);
              if (inputChannel == null)
              {
                // A channel that cannot be traced back leaves both its new reference and its
                // output slot null.
                info.NewChannels[j][k] = null;
                if (u < numberOfOutputChannels)
                {
                  info.OutputChannels[u] = null;
                }
              }
              else
              {
                info.NewChannels[j][k] = (InputId)(InputIdentifier)inputChannel;
                if (u < numberOfOutputChannels)
                {
                  // The output keeps the source channel's name and original id and records the
                  // source's id, so later operations that resolve to it still trace back to the
                  // original channel.
                  info.OutputChannels[u] = new ChannelIdentifier($"{info.Id}.0.{u}", inputChannel.Name, "opname", default(PixelType), null, u, inputChannel.OriginalId, inputChannel.Id, true);
                }
              }

              u++;
            }
          }

          // Writes this operation's new references into its XML now. Its OutputChannels stay in
          // memory for the operations after it.
          info.UpdateXml();
        }
      }

      /// <summary>
      /// Knows where one channel list lives in an operation element. The value is either the whole
      /// text of an XML node or, when SelectJson is set, one property of the JSON object stored in
      /// that node's text.
      /// </summary>
      private class ChannelAccessor
      {
        public readonly bool ZeroBased;
        public readonly Func<XmlElement, XmlNode> SelectXml;
        public readonly Func<JObject, JProperty> SelectJson;

        /// <summary>
        /// Returns an empty array when the node is missing or empty, or when the JSON property is
        /// missing or empty. Otherwise the text is parsed as a zero-based or one-based channel
        /// range.
        /// </summary>
        public int[] GetChannels(OperationInfo info)
        {
          var s = SelectXml(info.Element)?.InnerText;
          if (string.IsNullOrEmpty(s))
          {
            return new int[0];
          }

          if (SelectJson != null)
          {
            var json = Newtonsoft.Json.Linq.JObject.Parse(s);
            var property = SelectJson(json);
            if (property == null)
            {
              return new int[0];
            }
            s = (string)property.Value;
            if (string.IsNullOrEmpty(s))
            {
              return new int[0];
            }
          }

          return ZeroBased ? ChannelRangeConverter.FromZeroBasedString(s) : ChannelRangeConverter.FromOneBasedString(s);
        }

        public ChannelAccessor(Func<XmlElement, XmlNode> xml, Func<JObject, JProperty> json = null, bool zeroBased = true)
        {
          this.SelectXml = xml;
          this.SelectJson = json;
          this.ZeroBased = zeroBased;
        }

        /// <summary>
        /// Writes the new references to the same place GetChannels read from. In the JSON case the
        /// property becomes a JSON array and the text is reformatted compactly. If the node is
        /// missing, the text is empty, or the property is missing, nothing is written.
        /// </summary>
        public void UpdateChannels(OperationInfo info, InputId[] value)
        {
          var xmlNode = this.SelectXml(info.Element);
          if (xmlNode == null)
          {
            return;
          }

          if (SelectJson != null)
          {
            if (!string.IsNullOrEmpty(xmlNode.InnerText))
            {
              var json = Newtonsoft.Json.Linq.JObject.Parse(xmlNode.InnerText);
              var property = SelectJson(json);
              if (property != null)
              {
                property.Value = Newtonsoft.Json.Linq.JArray.FromObject(value);
                xmlNode.InnerText = json.ToString(Newtonsoft.Json.Formatting.None);
              }
            }
          }
          else
          {
            xmlNode.InnerText = InputId.SaveAsString(value);
          }
        }
      }

      /// <summary>
      /// Holds one operation element, its accessors, the channel numbers they read (Channels, one
      /// array per accessor in accessor order), and the outputs and new references computed by Run.
      /// </summary>
      private class OperationInfo
      {
        public XmlElement Element { get; }
        public string Id => this.Element.GetAttribute("id");
        public string TypeId => this.Element.GetAttribute("type-id");
        public ChannelAccessor[] Accessors { get; }
        public int[][] Channels { get; set; }
        public bool IsVoxelOp { get; }
        public ChannelIdentifier[] OutputChannels { get; set; }
        public InputId[][] NewChannels { get; set; }

        public OperationInfo(XmlElement xmlElement)
        {
          this.Element = xmlElement;

          this.IsVoxelOp = false;
          // The type id chooses where channels are stored and whether the operation is a voxel
          // operation. Only voxel operations can act as channel sources in FindChannel.
          // Segmentation types are read and rewritten but never used as sources, and unlisted
          // types get no accessors.
          switch (this.TypeId)
          {
            case "calnera.analysis.selection":
              this.IsVoxelOp = true;
              this.Accessors = new[] { new ChannelAccessor(x => x.SelectSingleNode("settings"), json => json.Property("Channels"), false) };
              break;

            case "calnera.analysis.filter.Background Correction":
            case "calnera.analysis.filter.Denoising":
            case "calnera.analysis.filter.Intensity":
            case "calnera.analysis.filter.Edge Detection":
            case "calnera.analysis.filter.Enhancement":
            case "calnera.analysis.voxel.LocalThreshold":
            case "calnera.analysis.filter.Morphology":
            case "calnera.analysis.volume.AnnotationMaskOperation":
              this.IsVoxelOp = true;
              this.Accessors = new[] { new ChannelAccessor(x => x.SelectSingleNode("settings"), json => json.Property("Channels"), zeroBased: true) };
              break;

            case "calnera.analysis.voxel.Morphology":
            case "calnera.analysis.voxel.DenoisingFilter":
            case "calnera.analysis.voxel.ShapeDetection":
            case "calnera.analysis.voxel.Denoising":
            case "calnera.analysis.voxel.Threshold":
            case "calnera.analysis.voxel.RestrictedDistanceMap":
            case "calnera.analysis.voxel.EdgeDetection":
            case "calnera.analysis.voxel.Normalization":
            case "calnera.analysis.voxel.Invert":
            case "calnera.analysis.voxel.MembraneEnhancement":
            case "calnera.analysis.voxel.MembraneDetection":
            case "calnera.analysis.voxel.RestorationFilter":
            case "calnera.analysis.voxel.ObjectnessMeasureFilter":
              this.IsVoxelOp = true;
              // These types may store channels in any of three places. Each accessor yields its
              // own list, and a missing location simply gives an empty one.
              this.Accessors = new[]
              {
                new ChannelAccessor(x => x.SelectSingleNode("settings/@channelrange")),
                new ChannelAccessor(x => x.SelectSingleNode("settings"), json => json.Property("Channels"), zeroBased: true),
                new ChannelAccessor(x => x.SelectSingleNode("settings"), json => json.Property("ChannelRange"), zeroBased: true),
              };
              break;

            case "calnera.analysis.voxel.BackgroundCorrection":
              this.IsVoxelOp = true;
              this.Accessors = new[] { new ChannelAccessor(x => x.SelectSingleNode("settings/@channels"), zeroBased: false) };
              break;

            case "calnera.analysis.filter.Ilastik":
              this.IsVoxelOp = true;
              var oldip = xmlElement.SelectSingleNode("settings/@MLFilterVersion")?.Value;
              // The filter channel is read as one-based only when MLFilterVersion is "3.4". Any
              // other value, or no value, is read as zero-based.
              this.Accessors = new[] { new ChannelAccessor(x => x.SelectSingleNode("settings/@filterchannel"), zeroBased: oldip != "3.4") };
              break;

            case "calnera.analysis.voxelresult":
              this.IsVoxelOp = true;
              this.Accessors = new[] { new ChannelAccessor(x => x.SelectSingleNode("settings/@channels")) };
              // The channels attribute is cleared before the read below, so this operation's
              // Channels is a single empty list until Run copies the selection's lists over it.
              if (xmlElement.SelectSingleNode("settings") is XmlElement)
              {
                (xmlElement.SelectSingleNode("settings") as XmlElement).SetAttribute("channels", string.Empty);
              }
              break;

            case "calnera.analysis.segmentation.SimpleWatershed":
            case "calnera.analysis.segmentation.MembraneWatershed":
            case "calnera.analysis.segmentation.BlobFinder":
            case "calnera.analysis.segmentation.LabelImage":
            case "calnera.analysis.segmentation.AutoThreshold":
            case "calnera.analysis.segmentation.DualThreshold":
            case "calnera.analysis.segmentation.SpotDetection":
            case "calnera.analysis.segmentation.IntensityThreshold":
              {
                this.Accessors = new[]
                {
                  new ChannelAccessor(x => x.SelectSingleNode("settings/labeler/@channel")),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/filter/filter0"), json => json.Property("Channel"), zeroBased: true),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/binarizer"), json => json.Property("Channel"), zeroBased: true),
                };
                break;
              }

            case "calnera.analysis.segmentation.SeededRegionGrowing":
              {
                this.Accessors = new[]
                {
                  new ChannelAccessor(x => x.SelectSingleNode("settings/seeding/labeler/@channel")),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/seeding/filter/filter0"), json => json.Property("Channel"), zeroBased: true),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/regiongrowing/labeler/@channel")),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/regiongrowing/filter/filter0"), json => json.Property("Channel"), zeroBased: true)
                };
                break;
              }

            case "calnera.analysis.segmentation.Ilastik":
              {
                this.Accessors = new[]
                {
                  new ChannelAccessor(x => x.SelectSingleNode("settings/labeler/@channels"), zeroBased: false),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/binarizer/settings"), json => json.Property("Channel"), zeroBased: true),
                };
                break;
              }

            case "calnera.analysis.segmentation.RegionGrowing":
              {
                this.Accessors = new[]
                {
                  new ChannelAccessor(x => x.SelectSingleNode("settings/regiongrowing/labeler/@channel")),
                  new ChannelAccessor(x => x.SelectSingleNode("settings/regiongrowing/filter/filter0"), json => json.Property("Channel"), zeroBased: true)
                };
                break;
              }
          }

          if (this.Accessors != null)
          {
            if (this.IsVoxelOp)
            {
              // Each accessor contributes one entry even when it finds nothing, so Channels always
              // has as many entries as Accessors.
              this.Channels = this.Accessors.Select(sel => sel.GetChannels(this)).ToArray();
            }
            else
            {
              this.Channels = this.Accessors.Select(sel => sel.GetChannels(this)).ToArray();
            }
          }
        }

        public void UpdateXml()
        {
          // NewChannels is null for operations Run skipped, so their XML stays as it was.
          if ((NewChannels == null) || (this.Accessors == null))
          {
            return;
          }

          for (var i = 0; i < this.Accessors.Length; i++)
          {
            this.Accessors[i].UpdateChannels(this, NewChannels[i]);
          }
        }
      }
    }
  }
