/*
 * Gives typed access to the hardware-setting and channel parts of an image's metadata by resolving
 * named child elements (microscope, objective, optovar, reflector, camera, LSM, condenser,
 * eyepiece and others) under one metadata node and caching each element it finds. Reinitialize
 * picks that node for a channel and keeps the document only through a weak reference, which the
 * channel-setting and channel-node lookups need. Get methods only read and return null when an
 * element is absent, while Open methods create the missing element. Changer-based elements are
 * chosen by Position minus MinPosition. Setting ImageNode or ChannelIndex, or calling
 * Reinitialize, clears every cached element.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Imaging.View;

    /// <summary>
    /// Convenience wrapper for hardware and channel information stored in ImageDocument metadata.
    /// </summary>
    internal class HardwareDataHelper
    {
        /// <summary>
        /// Element names used under the hardware storages. Within this class, DepthOfFieldName is
        /// read from the eyepiece element and NumericalApertureName from the current objective
        /// element.
        /// </summary>
        public const string MagnificationName = "Magnification";
        public const string NumericalApertureName = "NumericalAperture";
        public const string ImmersionsName = "Immersions";
        public const string WorkingDistanceName = "WorkingDistance";
        public const string PinholeSizeName = "PinholeSize";
        public const string DepthOfFieldName = "DepthOfField";
        public const string ContrastMethodName = "ObjectiveContrastMethod";
        public const string LSMScanningMode = "ScanningMode";
        public const string LSMZoom = "Zoom";
        public const string LSMRotation = "Rotation";
        public const string LSMPixelPeriod = "PixelTime";
        public const string LSMDetectorType = "DetectorType";

        /// <summary>
        /// Node that every storage lookup starts from. While it is null, each Get and Open method
        /// returns null and the name setters do nothing.
        /// </summary>
        private ImageMetadataNodeStore imageNode;
        /// <summary>
        /// -1 means the whole-document node is used. Channel-setting lookups treat any negative
        /// value as channel 0.
        /// </summary>
        private int channelIndex = -1;

        /// <summary>
        /// Cached result of GetChannelSetting. Only a non-null result stays cached, so a missing
        /// document or channel is checked again on each access.
        /// </summary>
        private ChannelSetting channelSetting;
        /// <summary>
        /// Lazily filled element caches. Each holds the element returned by the first successful
        /// Get or Open call until ResetCachedStorages clears it, and the metadata is not read again
        /// in between.
        /// </summary>
        private IXStorage hardwareSettingStorage;
        private IXStorage microscopeStorage;
        private IXStorage objectiveStorage;
        private IXStorage optovarStorage;
        private IXStorage condenserContrastStorage;
        private IXStorage reflectorStorage;
        private IXStorage cameraStorage;
        private IXStorage cameraAdapterStorage;
        private IXStorage lsmStorage;
        private IXStorage condenserStorage;
        private IXStorage eyePieceStorage;
        private IXStorage experimentStorage;
        /// <summary>
        /// Weak, so the helper does not keep the document alive. Once the document is collected,
        /// channel settings come back null and GetChannelImageNodes falls back to a single empty
        /// node.
        /// </summary>
        private WeakReference imageDocumentReference;

        /// <summary>
        /// Starts with no node and no document. Every lookup returns null until ImageNode is set or
        /// Reinitialize is called.
        /// </summary>
        public HardwareDataHelper()
        {
        }

        /// <summary>
        /// No document reference is kept here, so ChannelSetting, Emission and Excitation stay null
        /// or NaN, and only the storage lookups work.
        /// </summary>
        public HardwareDataHelper(ImageMetadataNodeStore node)
        {
            this.imageNode = node;
        }

        public HardwareDataHelper(ImageMetadataNodeStore node, int channelIndex)
        {
            this.imageNode = node;
            this.channelIndex = channelIndex;
        }

        /// <summary>
        /// A null document leaves the helper empty. A negative index selects the whole-document
        /// metadata.
        /// </summary>
        public HardwareDataHelper(ImageDocument imageDocument, int channelIndex = -1)
        {
            this.Reinitialize(imageDocument, channelIndex);
        }

        public ImageMetadataNodeStore ImageNode
        {
            get
            {
                return this.imageNode;
            }
            set
            {
                // Clears the caches before switching nodes, so elements resolved from the previous
                // node are not returned for the new one.
                this.ResetCachedStorages();
                this.imageNode = value;
            }
        }

        public int ChannelIndex
        {
            get
            {
                return this.channelIndex;
            }
            set
            {
                // The storages and the channel setting depend on the channel, so they are dropped
                // before the index changes.
                this.ResetCachedStorages();
                this.channelIndex = value;
            }
        }

        public ChannelSetting ChannelSetting
        {
            get
            {
                if (this.channelSetting != null)
                {
                    return this.channelSetting;
                }

                // Example: with channelIndex -1, channel 0's display setting is returned and kept
                // for later calls.
                var channelIndex = this.channelIndex >= 0 ? this.channelIndex : 0;
                this.channelSetting = this.GetChannelSetting(channelIndex);
                return this.channelSetting;
            }
        }

        public bool HasMicroscopeName
        {
            get
            {
                var microscopeStorage = this.GetMicroscopeStorage();
                // Matches the getter's fallback order, so this is true exactly when MicroscopeName
                // can return a stored value.
                var isAvailable = microscopeStorage != null && (microscopeStorage.HasAttribute("Name") || microscopeStorage.HasElement("Model"));
                return isAvailable;
            }
        }

        public string MicroscopeName
        {
            get
            {
                var value = string.Empty;
                var microscopeStorage = this.GetMicroscopeStorage();
                if (microscopeStorage != null)
                {
                    // The Name attribute wins over the Model element. Example: when both exist,
                    // the attribute value is returned and Model is ignored.
                    if (microscopeStorage.HasAttribute("Name"))
                    {
                        return microscopeStorage.GetAttributeValue("Name", value);
                    }

                    if (microscopeStorage.HasElement("Model"))
                    {
                        return microscopeStorage.GetElementValue("Model", value);
                    }
                }

                return value;
            }

            set
            {
                // Opening creates the Microscope element if it is absent. With no image node the
                // value is silently dropped.
                var objectiveStorage = this.OpenMicroscopeStorage();
                if (objectiveStorage != null)
                {
                    objectiveStorage.SetAttributeValue("Name", value);
                }
            }
        }

        public bool HasObjectiveName
        {
            get
            {
                var objectiveStorage = this.GetObjectiveStorage();
                // The objective is the changer item selected by position, so a Name on another
                // objective in the changer does not count.
                var isAvailable = objectiveStorage != null && (objectiveStorage.HasAttribute("Name") || objectiveStorage.HasElement("Model"));
                return isAvailable;
            }
        }

        public string ObjectiveName
        {
            get
            {
                var value = string.Empty;
                var objectiveStorage = this.GetObjectiveStorage();
                if (objectiveStorage != null)
                {
                    if (objectiveStorage.HasAttribute("Name"))
                    {
                        return objectiveStorage.GetAttributeValue("Name", value);
                    }

                    if (objectiveStorage.HasElement("Model"))
                    {
                        return objectiveStorage.GetElementValue("Model", value);
                    }
                }

                return value;
            }

            set
            {
                // May add an Objective item to an empty changer collection before writing the
                // name.
                var objectiveStorage = this.OpenObjectiveStorage();
                if (objectiveStorage != null)
                {
                    objectiveStorage.SetAttributeValue("Name", value);
                }
            }
        }

        public bool HasDepthOfField
        {
            get
            {
                // Tests the same conditions as DepthOfField in the same order. It is true exactly
                // when that getter returns a number rather than NaN.
                var hasDepthOfField = false;
                var eyePiece = this.GetEyePieceStorage();
                if (eyePiece != null)
                {
                    var depthOfField = eyePiece.GetElementValue(DepthOfFieldName, double.NaN);
                    hasDepthOfField = !double.IsNaN(depthOfField) && depthOfField > 0.0;
                }

                if (!hasDepthOfField)
                {
                    var objective = this.GetObjectiveStorage();
                    if (objective != null)
                    {
                        var numberAperture = objective.GetElementValue(NumericalApertureName, double.NaN);
                        hasDepthOfField = !double.IsNaN(numberAperture) && numberAperture > 0.0;
                    }
                }

                return hasDepthOfField;
            }
        }

        public double DepthOfField
        {
            get
            {
                var eyePiece = this.GetEyePieceStorage();
                if (eyePiece != null)
                {
                    // A positive stored eyepiece value is used as is. A zero, negative or missing
                    // value falls through to the aperture formula.
                    var depthOfField = eyePiece.GetElementValue(DepthOfFieldName, double.NaN);
                    if (!double.IsNaN(depthOfField) && depthOfField > 0.0)
                    {
                        return depthOfField;
                    }
                }

                var objective = this.GetObjectiveStorage();
                if (objective != null)
                {
                    var numberAperture = objective.GetElementValue(NumericalApertureName, double.NaN);
                    if (!double.IsNaN(numberAperture) && numberAperture > 0.0)
                    {
                        // Example: a numerical aperture of 0.5 gives 0.55 / 0.25 = 2.2, and 1.4
                        // gives 0.55 / 1.96, about 0.281.
                        var depthOfField = 0.55 / (numberAperture * numberAperture);
                        return depthOfField;
                    }
                }

                // Reached when the eyepiece value is unusable and there is no positive aperture on
                // the current objective.
                return double.NaN;
            }
        }

        public bool HasEmission
        {
            get
            {
                // Reads the channel setting directly, without using or filling the ChannelSetting
                // cache, but applies the same negative-to-0 index rule.
                var channelIndex = this.channelIndex >= 0 ? this.channelIndex : 0;
                var ch = this.GetChannelSetting(channelIndex);
                var emission = GetEmission(ch);
                return !double.IsNaN(emission);
            }
        }

        public double Emission
        {
            get
            {
                // NaN when there is no channel setting or its emission maximum is not positive.
                return GetEmission(this.ChannelSetting);
            }
        }

        public bool HasExcitation
        {
            get
            {
                var channelIndex = this.channelIndex >= 0 ? this.channelIndex : 0;
                var ch = this.GetChannelSetting(channelIndex);
                var exitation = GetExcitation(ch);
                return !double.IsNaN(exitation);
            }
        }

        public double Excitation
        {
            get
            {
                return GetExcitation(this.ChannelSetting);
            }
        }

        /// <summary>
        /// Initialize the helper with a new instance of ImageDocument.
        /// </summary>
        /// <param name="imageDocument"> A new instance of ImageDocument. </param>
        /// <param name="channelIndex"> The channel index. </param>
        public void Reinitialize(ImageDocument imageDocument, int channelIndex = -1)
        {
            // The caches and the old document reference are dropped first, so nothing from a
            // previous document survives, even when the new document is null.
            this.ResetCachedStorages();
            this.imageDocumentReference = null;

            if (imageDocument == null)
            {
                // Goes through the property setters, which clear the caches again before storing
                // the empty values.
                this.ImageNode = null;
                this.ChannelIndex = -1;
                return;
            }

            this.imageDocumentReference = new WeakReference(imageDocument);

            if (channelIndex < 0)
            {
                // A negative index means the whole image, so no per-channel node is looked up.
                this.imageNode = imageDocument.Metadata;
                this.channelIndex = -1;
                return;
            }

            // Only StartC is set on the bounds. The first node returned for that exact subset
            // becomes the node. If there is none, the whole-document metadata is used instead.
            var subsetBounds = new SubsetBounds() { StartC = channelIndex };
            var nodes = imageDocument.Metadata.MetadataNodes.GetExactSubset(subsetBounds);
            if (nodes != null && nodes.Count > 0)
            {
                this.imageNode = nodes[0];
            }
            else
            {
                this.imageNode = imageDocument.Metadata;
            }

            // The requested index is kept even when the whole-document node was used as a
            // fallback. Channel settings then follow this index, while the storages come from the
            // shared node.
            this.channelIndex = channelIndex;
        }

        /// <summary>
        /// Returns a list of image component nodes.
        /// Each image component has a corresponding image node.
        /// </summary>
        /// <returns> A list of image node. </returns>
        public List<ImageMetadataNodeStore> GetChannelImageNodes()
        {
            // Builds one node per channel, in channel order, so list index n corresponds to
            // channel n.
            var result = new List<ImageMetadataNodeStore>();

            if (this.imageDocumentReference != null)
            {
                var imageDocument = this.imageDocumentReference.Target as ImageDocument;
                if (imageDocument != null)
                {
                    var startC = 0;
                    // endC is the last channel, inclusive. The loop always starts at 0, so it
                    // produces endC + 1 entries. Example: StartC 0 and SizeC 3 give endC 2 and
                    // nodes for channels 0, 1 and 2.
                    var endC = imageDocument.Bounds.StartC + imageDocument.Bounds.SizeC - 1;

                    var subsetBounds = new SubsetBounds()
                    {
                        SizeC = 1,
                        StartC = startC,
                    };

                    while (subsetBounds.StartC <= endC)
                    {
                        var nodes = imageDocument.Metadata.MetadataNodes.GetExactSubset(subsetBounds);
                        if (nodes != null && nodes.Count > 0)
                        {
                            result.Add(nodes[0]);
                        }
                        else
                        {
                            // Channels without their own node share the whole-document metadata,
                            // which keeps each entry at its channel's position.
                            result.Add(imageDocument.Metadata);
                        }

                        subsetBounds.StartC++;
                    }
                }
            }

            // The list is never empty. With no document reference, or after the document is
            // collected, it holds one new empty node.
            if (result.Count == 0)
            {
                var node = new ImageMetadataNodeStore();
                result.Add(node);
            }

            return result;
        }

        public IXStorage GetHardwareSettingStorage()
        {
            // Guarded by HasHardwareSettingStorage, so a node without hardware settings yields
            // null. Because null is not cached, later calls check again.
            if (this.hardwareSettingStorage == null && this.imageNode != null && this.imageNode.HasHardwareSettingStorage)
            {
                this.hardwareSettingStorage = this.imageNode.HardwareSettingStorage;
            }

            return this.hardwareSettingStorage;
        }

        public IXStorage OpenHardwareSettingStorage()
        {
            // Unlike the Get variant, this reads HardwareSettingStorage without the
            // HasHardwareSettingStorage check. The Open methods use it as the parent in which they
            // create missing elements.
            if (this.hardwareSettingStorage == null && this.imageNode != null)
            {
                this.hardwareSettingStorage = this.imageNode.HardwareSettingStorage;
            }

            return this.hardwareSettingStorage;
        }

        public IXStorage GetMicroscopeStorage()
        {
            if (this.microscopeStorage == null)
            {
                // Uses the read-only parent lookup, so merely asking for the microscope never adds
                // a hardware-setting element.
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    this.microscopeStorage = hardwareSettingStorage.GetElement("Microscope");
                }
            }

            return this.microscopeStorage;
        }

        public IXStorage OpenMicroscopeStorage()
        {
            // An existing element is reused. Only when it is absent does the parent get opened and
            // the Microscope child opened inside it.
            var microscopeStorage = this.GetMicroscopeStorage();
            if (microscopeStorage != null)
            {
                return microscopeStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.microscopeStorage = hardwareSettingStorage.OpenElement("Microscope");
            }

            return this.microscopeStorage;
        }

        public IXStorage GetObjectiveStorage()
        {
            if (this.objectiveStorage == null)
            {
                // Not a fixed child: it is the item in the ChangerElements collection that the
                // changer's position points to, resolved by GetCurrentStorage.
                this.objectiveStorage = this.GetCurrentStorage("ObjectiveChanger", "ChangerElements");
            }

            return this.objectiveStorage;
        }

        public IXStorage OpenObjectiveStorage()
        {
            var objectiveStorage = this.GetObjectiveStorage();
            if (objectiveStorage != null)
            {
                return objectiveStorage;
            }

            // Creates the changer and a first Objective item only when the changer has no
            // ChangerElements collection yet.
            this.objectiveStorage = this.CreateCurrentStorage("ObjectiveChanger", "ChangerElements", "Objective");
            return this.objectiveStorage;
        }

        public IXStorage GetOptovarStorage()
        {
            if (this.optovarStorage == null)
            {
                this.optovarStorage = this.GetCurrentStorage("OptovarChanger", "ChangerElements");
            }

            return this.optovarStorage;
        }

        public IXStorage OpenOptovarStorage()
        {
            var optovarStorage = this.GetOptovarStorage();
            if (optovarStorage != null)
            {
                return optovarStorage;
            }

            this.optovarStorage = this.CreateCurrentStorage("OptovarChanger", "ChangerElements", "OptovarLens");
            if (this.optovarStorage != null)
            {
                // The Type attribute is written only on the create path. An optovar found by
                // GetOptovarStorage is returned unchanged.
                this.optovarStorage.SetAttributeValue("Type", "Optovar");
            }

            return this.optovarStorage;
        }

        public IXStorage GetReflectorStorage()
        {
            if (this.reflectorStorage == null)
            {
                this.reflectorStorage = this.GetCurrentStorage("ReflectorChanger", "ChangerElements");
            }

            return this.reflectorStorage;
        }

        public IXStorage OpenReflectorStorage()
        {
            var reflectorStorage = this.GetReflectorStorage();
            if (reflectorStorage != null)
            {
                return reflectorStorage;
            }

            // Reflector items are created as generic ChangerElement entries and get no Type
            // attribute.
            this.reflectorStorage = this.CreateCurrentStorage("ReflectorChanger", "ChangerElements", "ChangerElement");
            return this.reflectorStorage;
        }

        public IXStorage GetCondenserContrastStorage()
        {
            if (this.condenserContrastStorage == null)
            {
                this.condenserContrastStorage = this.GetCurrentStorage("CondenserContrastChanger", "ChangerElements");
            }

            return this.condenserContrastStorage;
        }

        public IXStorage OpenCondenserContrastStorage()
        {
            var conderserContratStorage = this.GetCondenserContrastStorage();
            if (conderserContratStorage != null)
            {
                return conderserContratStorage;
            }

            this.condenserContrastStorage = this.CreateCurrentStorage("CondenserContrastChanger", "ChangerElements", "Contrast");
            if (this.condenserContrastStorage != null)
            {
                // As with the optovar, only an element reached through the create path is marked
                // with Type Contrast.
                this.condenserContrastStorage.SetAttributeValue("Type", "Contrast");
            }

            return this.condenserContrastStorage;
        }

        public IXStorage GetCameraStorage()
        {
            if (this.cameraStorage == null)
            {
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    this.cameraStorage = hardwareSettingStorage.GetElement("Camera");
                }
            }

            return this.cameraStorage;
        }

        public IXStorage OpenCameraStorage()
        {
            var cameraStorage = this.GetCameraStorage();
            if (cameraStorage != null)
            {
                return cameraStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.cameraStorage = hardwareSettingStorage.OpenElement("Camera");
            }

            return this.cameraStorage;
        }

        public IXStorage GetCameraAdapterStorage()
        {
            if (this.cameraAdapterStorage == null)
            {
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    this.cameraAdapterStorage = hardwareSettingStorage.GetElement("CameraAdapter");
                }
            }

            return this.cameraAdapterStorage;
        }

        public IXStorage OpenCameraAdapterStorage()
        {
            var cameraAdapterStorage = this.GetCameraAdapterStorage();
            if (cameraAdapterStorage != null)
            {
                return cameraAdapterStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.cameraAdapterStorage = hardwareSettingStorage.OpenElement("CameraAdapter");
            }

            return this.cameraAdapterStorage;
        }

        public IXStorage GetLSMStorage()
        {
            if (this.lsmStorage == null)
            {
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    this.lsmStorage = hardwareSettingStorage.GetElement("LSM");
                }
            }

            return this.lsmStorage;
        }

        public IXStorage OpenLSMStorage()
        {
            var lsmStorage = this.GetLSMStorage();
            if (lsmStorage != null)
            {
                return lsmStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.lsmStorage = hardwareSettingStorage.OpenElement("LSM");
            }

            return this.lsmStorage;
        }

        public IXStorage GetCondenserStorage()
        {
            if (this.condenserStorage == null)
            {
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    // The condenser data lives in the TransmittedLightApertureStop element of the
                    // hardware settings.
                    this.condenserStorage = hardwareSettingStorage.GetElement("TransmittedLightApertureStop");
                }
            }

            return this.condenserStorage;
        }

        public IXStorage OpenCondenserStorage()
        {
            var condenserStorage = this.GetCondenserStorage();
            if (condenserStorage != null)
            {
                return condenserStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.condenserStorage = hardwareSettingStorage.OpenElement("TransmittedLightApertureStop");
            }

            return this.condenserStorage;
        }

        public IXStorage GetEyePieceStorage()
        {
            if (this.eyePieceStorage == null)
            {
                var hardwareSettingStorage = this.GetHardwareSettingStorage();
                if (hardwareSettingStorage != null)
                {
                    this.eyePieceStorage = hardwareSettingStorage.GetElement("EyePiece");
                }
            }

            return this.eyePieceStorage;
        }

        public IXStorage OpenEyePieceStorage()
        {
            var eyePieceStorage = this.GetEyePieceStorage();
            if (eyePieceStorage != null)
            {
                return eyePieceStorage;
            }

            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage != null)
            {
                this.eyePieceStorage = hardwareSettingStorage.OpenElement("EyePiece");
            }

            return this.eyePieceStorage;
        }

        public IXStorage GetExperimentStorage()
        {
            if (this.experimentStorage == null && this.imageNode != null)
            {
                // Experiment data sits under the node's general Storage, not under the hardware
                // settings, so it does not depend on HardwareSettingStorage existing.
                this.experimentStorage = this.imageNode.Storage.GetElement("Experiment");
            }

            return this.experimentStorage;
        }

        public IXStorage OpenExperimentStorage()
        {
            if (this.experimentStorage == null && this.imageNode != null)
            {
                // Creates the Experiment element when it is missing. Once cached, it is returned
                // until the caches are reset.
                this.experimentStorage = this.imageNode.Storage.OpenElement("Experiment");
            }

            return this.experimentStorage;
        }

        private static double GetEmission(ChannelSetting channelSetting)
        {
            if (channelSetting == null)
            {
                return double.NaN;
            }

            // A non-positive maximum counts as missing. Example: 0 becomes NaN, while 520 is
            // returned as is. A NaN stays NaN because the comparison is false.
            var emission = channelSetting.DyeMaxEmission;
            if (emission <= 0.0)
            {
                emission = double.NaN;
            }

            return emission;
        }

        private static double GetExcitation(ChannelSetting channelSetting)
        {
            if (channelSetting == null)
            {
                return double.NaN;
            }

            // Same rule as emission: a zero or negative excitation maximum is reported as NaN.
            var excitation = channelSetting.DyeMaxExcitation;
            if (excitation <= 0.0)
            {
                excitation = double.NaN;
            }

            return excitation;
        }

        private IXStorage GetCurrentStorage(string rootName, string collectionName)
        {
            var hardwareSettingStorage = this.GetHardwareSettingStorage();
            if (hardwareSettingStorage == null)
            {
                return null;
            }

            IXStorage currentStorage = null;
            var changerStorage = hardwareSettingStorage.GetElement(rootName);
            if (changerStorage != null)
            {
                var collection = changerStorage.GetElement(collectionName);
                if (collection != null)
                {
                    // The collection's child elements are indexed by the changer's position, so
                    // their stored order decides which item is current.
                    var objectiveStorages = collection.GetElements(null);
                    var storageCount = objectiveStorages.LongLength;
                    if (storageCount > 0L)
                    {
                        // Both values default to 1 when absent. Example: MinPosition 1 and
                        // Position 3 give index 2, the third item. With both missing the index is
                        // 0. Position 5 with three items gives index 4, which is out of range, so
                        // the result is null.
                        var minPosition = changerStorage.GetElementValue("MinPosition", 1);
                        var position = changerStorage.GetElementValue("Position", 1);
                        var positionIndex = position - minPosition;
                        if (positionIndex >= 0 && positionIndex < storageCount)
                        {
                            currentStorage = objectiveStorages[positionIndex];
                        }
                    }
                }
            }

            return currentStorage;
        }

        private IXStorage CreateCurrentStorage(string rootName, string collectionName, string itemName)
        {
            var hardwareSettingStorage = this.OpenHardwareSettingStorage();
            if (hardwareSettingStorage == null)
            {
                return null;
            }

            // The root changer element is opened, which creates it if absent. An item is added
            // only when the root has no collection element yet.
            var rootStorage = hardwareSettingStorage.OpenElement(rootName);
            var elements = rootStorage.GetElements(collectionName);
            if (elements.Length == 0)
            {
                rootStorage.OpenElement(collectionName).AddElement(itemName);
            }

            // The result is resolved again through the position rule. On a fresh changer, the
            // default Position and MinPosition give index 0, the item just added. If the
            // collection already existed, nothing is added and the result can still be null.
            return this.GetCurrentStorage(rootName, collectionName);
        }

        private void ResetCachedStorages()
        {
            // Clears every cache, including the channel setting. The node, channel index and
            // document reference are left as they are.
            this.channelSetting = null;
            this.hardwareSettingStorage = null;
            this.microscopeStorage = null;
            this.objectiveStorage = null;
            this.optovarStorage = null;
            this.condenserContrastStorage = null;
            this.reflectorStorage = null;
            this.cameraStorage = null;
            this.cameraAdapterStorage = null;
            this.lsmStorage = null;
            this.condenserStorage = null;
            this.eyePieceStorage = null;
            this.experimentStorage = null;
        }

        private ChannelSetting GetChannelSetting(int channelIndex)
        {
            // Returns null for a negative index, or when the helper was built from a node without
            // a document.
            if (channelIndex < 0 || this.imageDocumentReference == null)
            {
                return null;
            }

            var imageDocument = this.imageDocumentReference.Target as ImageDocument;
            if (imageDocument == null)
            {
                return null;
            }

            // An index past the display channels gives null instead of an out-of-range exception.
            // Example: with two channels, index 2 returns null.
            if (channelIndex >= imageDocument.Metadata.DisplaySetting.Channels.Count)
            {
                return null;
            }

            return imageDocument.Metadata.DisplaySetting.Channels[channelIndex];
        }
    }
}
