/*
 * Holds the editing state of a bleach correction on one multi-channel image. It keeps one
 * per-channel settings object for each channel of the source image, plus the chosen method, the
 * start frame, and the frame and plane shown in the preview. Views subscribe to PropertyChanged,
 * and the per-channel objects call back into the Notify methods so that threshold, fitting and
 * action edits reach the same event. The Create methods turn this state into job inputs:
 * CreateInput for the whole run, and CreatePreviewInput and CreatePreviewOutput for a preview.
 * CreatePreviewDocument must run before CreatePreviewOutput, and ReleasePreviewDocument ends the
 * preview.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.image;
using calnera.datatransformation.bleachcorrection;
using calnera.ImageAbstraction;

using System.ComponentModel;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class BleachCorrectionModel : INotifyPropertyChanged
    {
        public BleachCorrectionModel(Document sourceDocument, IImage5D sourceImage)
        {
            Document = sourceDocument;
            Image = sourceImage;
            // Creates one channel object per channel index from 0 to SizeC-1, and each receives
            // this model so it can raise notifications. An image with SizeC 3 yields channels 0, 1
            // and 2, and the list order matches the channel index.
            m_channelModels = Enumerable.Range(0, sourceImage.Bounds.SizeC).Select(channel => new BleachCorrectionChannel(this, channel)).ToList();
        }

        //*************************************************************************************
        #region === public =======================================================================================

        public void CreatePreviewDocument()
        {
            // The preview target copies the source pixel type but holds a single channel and a
            // single frame, so preview jobs render one plane of the preview channel at a time.
            ScopeDescription scopeDescription = new ScopeDescription()
            {
                PixelType = Image.PixelType,
                Channels = 1,   // only one channel to reduce memory consumption and increase calculation speed
                Frames = 1,     // only one time frame to reduce memory consumption and increase calculation speed
            };
            // Create the temporary image
            PreviewDocument = Browser.DocumentHandler.createTemporaryDocument(scopeDescription);
        }

        //-------------------------------------------------------------------------------------
        public void ReleasePreviewDocument()
        {
            // Does nothing when no preview document exists, so a second call, or a call without a
            // prior CreatePreviewDocument, has no effect.
            if (PreviewDocument != null)
            {
                // Release the image in a cleanup job
                CleanupJob job = new CleanupJob(this);
                // The job is built before PreviewDocument is cleared because its constructor reads
                // PreviewDocument; clearing first would hand it null. The release itself happens
                // later on the job manager, under the same family as the preview jobs.
                Browser.JobManager.schedule(job);
                PreviewDocument = null;
            }
        }

        //-------------------------------------------------------------------------------------
        public BleachCorrectionInput CreatePreviewInput()
        {
            // The preview covers only the preview channel; with none selected, the input carries
            // no channel settings.
            return CreateInputCore(m_previewChannelModel != null ? [m_previewChannelModel] : []);
        }

        //-------------------------------------------------------------------------------------
        public BleachCorrectionInput CreateInput(bool includeCopyChannels)
        {
            IEnumerable<BleachCorrectionChannel> channels;
            if (includeCopyChannels)
            {
                // Copy channels are included only on request; channels with any other action never
                // reach the input.
                channels = m_channelModels.Where(x => x.Action == ChannelAction.BleachCorrection || x.Action == ChannelAction.Copy);
            }
            else
            {
                channels = m_channelModels.Where(x => x.Action == ChannelAction.BleachCorrection);
            }

            return CreateInputCore(channels);
        }

        //-------------------------------------------------------------------------------------
        private BleachCorrectionInput CreateInputCore(IEnumerable<BleachCorrectionChannel> channels)
        {
            // Every input shares the document, the source image and the start frame; only the
            // channel list differs, with each channel contributing its own ToSettings snapshot.
            return new BleachCorrectionInput()
            {
                Document = Document,
                Scope = Image,
                StartFrame = StartFrame,
                ChannelSettings = channels.Select(x => x.ToSettings()).ToArray(),
            };
        }
        //-------------------------------------------------------------------------------------
        public PreviewOutput CreatePreviewOutput()
        {
            // Requires CreatePreviewDocument to have run, since PreviewDocument is dereferenced
            // here; the scope comes from the preview document's default image.
            return new PreviewOutput()
            {
                Document = PreviewDocument,
                Scope = PreviewDocument.ImageContainer.DefaultImage.TryGetScope(),
                SourcePlane = PreviewPlane,
                SourceFrame = PreviewFrame
            };
        }

        //*************************************************************************************
        public Document Document { get; private set; }
        public IImage5D Image { get; private set; }
        public Document PreviewDocument { get; private set; }
        public BleachCorrectionSettings Settings { get; set; }


        //-------------------------------------------------------------------------------------
        public List<BleachCorrectionChannel> Channels => m_channelModels;

        //-------------------------------------------------------------------------------------
        public BleachCorrectionChannel PreviewChannel => m_previewChannelModel;

        //-------------------------------------------------------------------------------------
        public BleachCorrectionMethod Method
        {
            get { return m_method; }
            set
            {
                // Like the other setters, this raises PropertyChanged only on an actual change, so
                // assigning the current value triggers no preview update.
                if (m_method != value)
                {
                    m_method = value;
                    OnPropertyChanged(Prop_Method);
                }
            }
        }

        //-------------------------------------------------------------------------------------
        public void SetPreviewChannel(BleachCorrectionChannel previewChannel)
        {
            // Null is accepted and means no preview channel. The event carries the name "Channel"
            // rather than the property name, and listeners compare against Prop_PreviewChannel.
            if (m_previewChannelModel != previewChannel)
            {
                m_previewChannelModel = previewChannel;
                OnPropertyChanged(Prop_PreviewChannel);
            }
        }

        //-------------------------------------------------------------------------------------
        public int StartFrame
        {
            get { return m_startFrame; }
            set
            {
                if (m_startFrame != value)
                {
                    m_startFrame = value;
                    OnPropertyChanged(Prop_StartFrame);
                }
            }
        }
        //-------------------------------------------------------------------------------------
        public int PreviewFrame
        {
            get { return m_previewFrame; }
            set
            {
                if (m_previewFrame != value)
                {
                    m_previewFrame = value;
                    OnPropertyChanged(Prop_PreviewFrame);
                }
            }
        }
        //-------------------------------------------------------------------------------------
        public int PreviewPlane
        {
            get { return m_previewPlane; }
            set
            {
                if (m_previewPlane != value)
                {
                    m_previewPlane = value;
                    OnPropertyChanged(Prop_PreviewPlane);
                }
            }
        }

        //-------------------------------------------------------------------------------------
        public object PreviewJobFamily => this;

        #endregion
        //*************************************************************************************
        #region === INotifyPropertyChanged =======================================================================
        //-------------------------------------------------------------------------------------
        // implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;
        //-------------------------------------------------------------------------------------
        protected void OnPropertyChanged(string propertyName)
        {
            // Handlers run synchronously before the setter returns, so a preview listener may
            // schedule jobs from inside a property assignment.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        //-------------------------------------------------------------------------------------
        internal void NotifyThresholdChanged()
        {
            // Threshold, fitting and action live on the channel objects, so those objects call
            // these methods to announce their edits through the model's single event.
            OnPropertyChanged(Prop_Threshold);
        }
        //-------------------------------------------------------------------------------------
        internal void NotifyFittingParameterChanged()
        {
            OnPropertyChanged(Prop_FittingParameter);
        }
        //-------------------------------------------------------------------------------------
        internal void NotifyActionChanged()
        {
            OnPropertyChanged(Prop_Action);
        }
        #endregion
        //*************************************************************************************
        #region === private ======================================================================================

        public const string Prop_StartFrame = nameof(StartFrame);
        public const string Prop_PreviewFrame = nameof(PreviewFrame);
        public const string Prop_PreviewPlane = nameof(PreviewPlane);
        /// <summary>
        /// These names have no matching model property, so listeners must compare against the
        /// constants rather than against property names.
        /// </summary>
        public const string Prop_Threshold = "Threshold";
        public const string Prop_PreviewChannel = "Channel";
        public const string Prop_Method = nameof(Method);
        public const string Prop_FittingParameter = "FittingParameter";
        public const string Prop_Action = "Action";

        private int m_startFrame;
        private int m_previewPlane;
        private int m_previewFrame;
        private List<BleachCorrectionChannel> m_channelModels = [];
        private BleachCorrectionChannel? m_previewChannelModel;
        /// <summary>
        /// A new model starts as Undefined, so views keyed on ExponentialFitting stay in their
        /// non-fitting state until a method is chosen.
        /// </summary>
        private BleachCorrectionMethod m_method = BleachCorrectionMethod.Undefined;

        #endregion
    }
}
