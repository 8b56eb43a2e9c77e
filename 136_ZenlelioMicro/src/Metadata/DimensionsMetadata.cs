using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <para>Pattern info or well information of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/\*/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions.</para>
    /// </summary>
    public class DimensionsMetadata : MetadataStore
    {
        #region Private Fields
        /// <summary>
        /// All sub-dimensions are created lazily by their getters; the Has properties check these
        /// fields so that reading a getter does not count as presence.
        /// </summary>
        private DimensionChannelMetadataCollection? channels;
        private DimensionTrackMetadataCollection? tracks;
        private DimensionsXMetadata? dimensionX;
        private DimensionsYMetadata? dimensionY;
        private DimensionsTMetadata? dimensionT;
        private DimensionsZMetadata? dimensionZ;
        private DimensionsSMetadata? dimensionS;
        private DimensionsHMetadata? dimensionH;
        private DimensionsIMetadata? dimensionI;
        private DimensionsRMetadata? dimensionR;
        private DimensionsVMetadata? dimensionV;
        #endregion Private Fields

        #region Public Properties / Public Indexers
        /// <summary>
        /// Returns a value indicating whether any channel infos are available.
        /// </summary>
        public bool HasChannels
        {
            get
            {
                // An allocated but empty channel collection counts as absent, and SaveToXmlCore
                // then removes the element.
                return this.channels != null && this.channels.Count > 0;
            }
        }

        /// <summary>
        /// Channel information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/C.
        /// </summary>
        /// <value>The dimension channel metadata collection.</value>
        public DimensionChannelMetadataCollection Channels
        {
            get
            {
                if (this.channels == null)
                {
                    this.channels = new();
                }

                return this.channels;
            }
        }

        /// <summary>
        /// Returns a value indicating whether any track infos are available.
        /// </summary>
        public bool HasTracks
        {
            get
            {
                return this.tracks != null && this.tracks.Count > 0;
            }
        }

        /// <summary>
        /// Track information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/C.
        /// </summary>
        /// <value>The dimension track metadata collection.</value>
        public DimensionTrackMetadataCollection Tracks
        {
            get
            {
                if (this.tracks == null)
                {
                    this.tracks = new();
                }

                return this.tracks;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="X" /> is available.
        /// </summary>
        public bool HasX
        {
            get
            {
                return this.dimensionX != null;
            }
        }

        /// <summary>
        /// X information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/X.
        /// </summary>
        /// <value>The X dimension metadata.</value>
        public DimensionsXMetadata X
        {
            get
            {
                if (this.dimensionX == null)
                {
                    this.dimensionX = new();
                }

                return this.dimensionX;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="Y" /> is available.
        /// </summary>
        public bool HasY
        {
            get
            {
                return this.dimensionY != null;
            }
        }

        /// <summary>
        /// Y information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/Y.
        /// </summary>
        /// <value>The Y dimension metadata.</value>
        public DimensionsYMetadata Y
        {
            get
            {
                if (this.dimensionY == null)
                {
                    this.dimensionY = new();
                }

                return this.dimensionY;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="T" /> is available.
        /// </summary>
        public bool HasT
        {
            get
            {
                return this.dimensionT != null;
            }
        }

        /// <summary>
        /// T information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/T.
        /// </summary>
        /// <value>The T dimension metadata.</value>
        public DimensionsTMetadata T
        {
            get
            {
                if (this.dimensionT == null)
                {
                    this.dimensionT = new();
                }

                return this.dimensionT;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="Z" /> is available.
        /// </summary>
        public bool HasZ
        {
            get
            {
                return this.dimensionZ != null;
            }
        }

        /// <summary>
        /// Z information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/Z.
        /// </summary>
        /// <value>The Z dimension metadata.</value>
        public DimensionsZMetadata Z
        {
            get
            {
                if (this.dimensionZ == null)
                {
                    this.dimensionZ = new();
                }

                return this.dimensionZ;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="S" /> is available.
        /// </summary>
        public bool HasS
        {
            get
            {
                return this.dimensionS != null;
            }
        }

        /// <summary>
        /// S information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S.
        /// </summary>
        /// <value>The S dimension metadata.</value>
        public DimensionsSMetadata S
        {
            get
            {
                if (this.dimensionS == null)
                {
                    this.dimensionS = new();
                }

                return this.dimensionS;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="H" /> is available.
        /// </summary>
        public bool HasH
        {
            get
            {
                return this.dimensionH != null;
            }
        }

        /// <summary>
        /// H information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/H.
        /// </summary>
        /// <value>The H dimension metadata.</value>
        public DimensionsHMetadata H
        {
            get
            {
                if (this.dimensionH == null)
                {
                    this.dimensionH = new();
                }

                return this.dimensionH;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="I" /> is available.
        /// </summary>
        public bool HasI
        {
            get
            {
                return this.dimensionI != null;
            }
        }

        /// <summary>
        /// I information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/I.
        /// </summary>
        /// <value>The I dimension metadata.</value>
        public DimensionsIMetadata I
        {
            get
            {
                if (this.dimensionI == null)
                {
                    this.dimensionI = new();
                }

                return this.dimensionI;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="R" /> is available.
        /// </summary>
        public bool HasR
        {
            get
            {
                return this.dimensionR != null;
            }
        }

        /// <summary>
        /// R information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/R.
        /// </summary>
        /// <value>The R dimension metadata.</value>
        public DimensionsRMetadata R
        {
            get
            {
                if (this.dimensionR == null)
                {
                    this.dimensionR = new();
                }

                return this.dimensionR;
            }
        }

        /// <summary>
        /// Returns a value indicating whether <see cref="V" /> is available.
        /// </summary>
        public bool HasV
        {
            get
            {
                return this.dimensionV != null;
            }
        }

        /// <summary>
        /// V information. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/V.
        /// </summary>
        /// <value>The V dimension metadata.</value>
        public DimensionsVMetadata V
        {
            get
            {
                if (this.dimensionV == null)
                {
                    this.dimensionV = new();
                }

                return this.dimensionV;
            }
        }
        #endregion Public Properties / Public Indexers

        #region Public Methods
        /// <summary>
        /// Clears the <see cref="R" /> information.
        /// </summary>
        public void ClearR()
        {
            this.dimensionR = null;
        }

        /// <summary>
        /// Clears the <see cref="H" /> information.
        /// </summary>
        public void ClearH()
        {
            this.dimensionH = null;
        }

        /// <summary>
        /// Clears the <see cref="V" /> information.
        /// </summary>
        public void ClearV()
        {
            this.dimensionV = null;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The clone.</returns>
        public DimensionsMetadata Clone()
        {
            DimensionsMetadata store = new();
            this.AddClonedItems(store);

            return store;
        }

        /// <summary>
        /// Synchronizes the specified image container.
        /// </summary>
        /// <param name="imageContainer">The image container.</param>
        /// <param name="bounds">The bounds.</param>
        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds? bounds)
        {
            // Channels are always synchronized, and this creates the collection even if no
            // channels were loaded.
            this.Channels.SynchronizeFrom(imageContainer, bounds);

            // Only T metadata that already exists is synchronized first; the fallbacks below read
            // this.T and may create it.
            if (this.HasT)
            {
                this.T.SynchronizeFrom(imageContainer);
            }

            // Fallback: take the per-plane time stamps from the "TimeStamps" attachment when T
            // data is still missing.
            if (imageContainer.Bounds.SizeT > 0 && !this.T.HasValidData && imageContainer.Attachments.Count > 0)
            {
                var synchronizeRelativeTimeStampBinaryData = imageContainer.Attachments.Find("TimeStamps");
                if (synchronizeRelativeTimeStampBinaryData != null)
                {
                    int endTSize = imageContainer.Bounds.StartT + imageContainer.Bounds.SizeT;
                    // The attachment is read as an 8-byte header followed by one 8-byte value per
                    // plane; 808 bytes give 100 planes.
                    int readTSize = (int)((synchronizeRelativeTimeStampBinaryData.Length - 8) / 8);
                    // The attachment is used only if it covers every plane up to StartT + SizeT.
                    // With StartT 5 and SizeT 96, it needs at least 101 entries.
                    if (endTSize <= readTSize)
                    {
                        this.T.Positions.BinaryList.Data = synchronizeRelativeTimeStampBinaryData;
                    }
                }
            }

            // if there is still no valid T infos but more than one T plane, set StartTime and accumulated time of each plane
            if (imageContainer.Bounds.SizeT > 1 && !this.T.HasValidData)
            {
                int subBlocks = imageContainer.SubBlocks.Count;
                if (subBlocks > 0)
                {
                    // end is the last plane index; with StartT 2 and SizeT 5, planes 2 to 6 are
                    // used.
                    int start = imageContainer.Bounds.StartT;
                    int end = start + imageContainer.Bounds.SizeT - 1;

                    var startAccessor = imageContainer.CreateAccessor(new SubsetBounds { StartT = start });
                    var endAccessor = imageContainer.CreateAccessor(new SubsetBounds { StartT = end });
                    DateTime startTime = startAccessor.AcquisitionTime;
                    DateTime endTime = endAccessor.AcquisitionTime;

                    // The interval is derived only from the two end planes, so any uneven spacing
                    // between them is not captured.
                    this.T.ModifyTimeInterval(start, startTime, end, endTime);
                    this.T.StartTime = startTime;
                }
            }

            if (this.HasZ)
            {
                this.Z.SynchronizeFrom(imageContainer);
            }

            // if there is still no valid Z infos but more than one Z plane, set start position and focus increment of each plane
            if (imageContainer.Bounds.SizeZ > 1 && !this.Z.HasValidData)
            {
                int subBlocks = imageContainer.SubBlocks.Count;
                if (subBlocks > 0)
                {
                    var startAccessor = imageContainer.CreateAccessor(new SubsetBounds { StartZ = imageContainer.Bounds.StartZ });
                    var endAccessor = imageContainer.CreateAccessor(new SubsetBounds { StartZ = imageContainer.Bounds.StartZ + imageContainer.Bounds.SizeZ - 1 });
                    double startPos = startAccessor.FocusPosition;
                    double endPos = endAccessor.FocusPosition;
                    // Z is left unchanged if either end plane has no focus position.
                    if (!double.IsNaN(startPos) && !double.IsNaN(endPos))
                    {
                        // SizeZ > 1 was checked above, so the divisor is never zero. From 100 to
                        // 104 over 5 planes, the step is 1.
                        double increment = (endPos - startPos) / (imageContainer.Bounds.SizeZ - 1);
                        // Positions are stored relative to the stack centre. In that example the
                        // centre is 102 and the first offset is -2, so the planes lie at 100, 101,
                        // 102, 103 and 104.
                        double sizeCenter = (endPos + startPos) / 2;
                        double f = -((imageContainer.Bounds.SizeZ - 1) / 2.0) * increment;
                        this.Z.StartPosition = sizeCenter;
                        this.Z.Positions.Interval.Start = f;
                        this.Z.Positions.Interval.Increment = increment;
                    }
                }
            }

            if (this.HasR)
            {
                this.R.SynchronizeFrom(imageContainer);
            }

            if (this.HasI)
            {
                this.I.SynchronizeFrom(imageContainer);
            }
        }
        #endregion Public Methods

        #region Protected Methods
        /// <summary>
        /// Adds a clone of the items to the specified store instance.
        /// </summary>
        /// <param name="store">The clone instance.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // Each sub-dimension is deep-cloned only if it exists, so the clone keeps the same Has
            // flags as the source.
            if (store is DimensionsMetadata clone)
            {
                if (this.channels != null)
                {
                    clone.channels = this.channels.Clone();
                }

                if (this.tracks != null)
                {
                    clone.tracks = this.tracks.Clone();
                }

                if (this.dimensionX != null)
                {
                    clone.dimensionX = this.dimensionX.Clone();
                }

                if (this.dimensionY != null)
                {
                    clone.dimensionY = this.dimensionY.Clone();
                }

                if (this.dimensionZ != null)
                {
                    clone.dimensionZ = this.dimensionZ.Clone();
                }

                if (this.dimensionT != null)
                {
                    clone.dimensionT = this.dimensionT.Clone();
                }

                if (this.dimensionS != null)
                {
                    clone.dimensionS = this.dimensionS.Clone();
                }

                if (this.dimensionH != null)
                {
                    clone.dimensionH = this.dimensionH.Clone();
                }

                if (this.dimensionI != null)
                {
                    clone.dimensionI = this.dimensionI.Clone();
                }

                if (this.dimensionR != null)
                {
                    clone.dimensionR = this.dimensionR.Clone();
                }

                if (this.dimensionV != null)
                {
                    clone.dimensionV = this.dimensionV.Clone();
                }
            }
        }

        /// <summary>
        /// Loads single xml element.
        /// </summary>
        /// <param name="st1">The XStorage instance.</param>
        /// <returns>True if the item was loaded.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var retValue = true;
            switch (st1.Name)
            {
                // Each case goes through its property so the target is created lazily and then
                // filled in place.
                case "Channels":
                    {
                        st1.LoadElementData(this.Channels);
                        break;
                    }

                case "Tracks":
                    {
                        st1.LoadElementData(this.Tracks);
                        break;
                    }

                case "X":
                    {
                        st1.LoadElementData(this.X);
                        break;
                    }

                case "Y":
                    {
                        st1.LoadElementData(this.Y);
                        break;
                    }

                case "T":
                    {
                        st1.LoadElementData(this.T);
                        break;
                    }

                case "Z":
                    {
                        st1.LoadElementData(this.Z);
                        break;
                    }

                case "S":
                    {
                        st1.LoadElementData(this.S);
                        break;
                    }

                case "H":
                    {
                        st1.LoadElementData(this.H);
                        break;
                    }

                case "I":
                    {
                        st1.LoadElementData(this.I);
                        break;
                    }

                case "R":
                    {
                        st1.LoadElementData(this.R);
                        break;
                    }

                case "V":
                    {
                        st1.LoadElementData(this.V);
                        break;
                    }

                default:
                    {
                        retValue = false;
                        break;
                    }
            }

            return retValue;
        }

        /// <summary>
        /// Saves as XML.
        /// </summary>
        /// <param name="st">The XStorage instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Channels and tracks are removed when empty; the other dimensions are written
            // whenever their object exists, even if it is empty.
            st.SaveElementDataOrRemoveElement("Channels", this.channels, this.HasChannels);
            st.SaveElementDataOrRemoveElement("Tracks", this.tracks, this.HasTracks);
            st.SaveElementDataOrRemoveElement("X", this.dimensionX);
            st.SaveElementDataOrRemoveElement("Y", this.dimensionY);
            st.SaveElementDataOrRemoveElement("T", this.dimensionT);
            st.SaveElementDataOrRemoveElement("Z", this.dimensionZ);
            st.SaveElementDataOrRemoveElement("S", this.dimensionS);
            st.SaveElementDataOrRemoveElement("H", this.dimensionH);
            st.SaveElementDataOrRemoveElement("I", this.dimensionI);
            st.SaveElementDataOrRemoveElement("R", this.dimensionR);
            st.SaveElementDataOrRemoveElement("V", this.dimensionV);
        }

        /// <summary>
        /// Clears all member fields.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            this.channels = null;
            this.tracks = null;
            this.dimensionX = null;
            this.dimensionY = null;
            this.dimensionT = null;
            this.dimensionZ = null;
            this.dimensionS = null;
            this.dimensionH = null;
            this.dimensionI = null;
            this.dimensionR = null;
            this.dimensionV = null;
        }
        #endregion Protected Methods

        #region Protected virtual Methods
        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>The schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            return ["Dimensions"];
        }
        #endregion Protected virtual Methods
    }
}
