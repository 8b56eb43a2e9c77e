/*
 * Holds the settings of a two-image registration on a document: which image sets are base and
 * moving, their frames, the landmark annotation ids, a manual transformation, the target name and
 * the channel handling. It also holds the resulting 3x3 matrix and offset. Nearly every setter
 * calls validate(), which checks the document, then the source scopes, then the transformation,
 * recomputing the transformation along the way. Each failing check stores an error message and
 * raises ErrorStateChanged. Document events and changes to the landmark lists feed back into the
 * same validation, so the object keeps itself consistent as images and annotations come and go.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    /// <summary>
    /// A 3x3 linear part plus a translation offset. A new instance is the identity matrix with zero
    /// offset.
    /// </summary>
    public class RegistrationTransformation
    {
        public RegistrationTransformation()
        {
            Matrix = new double[3, 3];
            Offset = new double[3];
            Matrix[0, 0] = 1.0;
            Matrix[1, 1] = 1.0;
            Matrix[2, 2] = 1.0;
        }

        /// <summary>
        /// Lists the matrix row by row, with rows separated by '|', followed by the three offset
        /// values.
        /// </summary>
        public override string ToString()
        {
            string result = String.Format
            ("Matrix: ({0} {1} {2} | {3} {4} {5} | {6} {7} {8}), Offset: ({9}, {10}, {11})",
             Matrix[0, 0], Matrix[0, 1], Matrix[0, 2],
             Matrix[1, 0], Matrix[1, 1], Matrix[1, 2],
             Matrix[2, 0], Matrix[2, 1], Matrix[2, 2],
             Offset[0], Offset[1], Offset[2]);

            return result;
        }

        public double[,] Matrix;
        public double[] Offset;
    }


   /// <summary>
   /// One value per axis for each parameter. Defaults are no rotation, no translation and unit
   /// scaling.
   /// </summary>
   public class ManualTransformation
   {
       public ManualTransformation()
       {
           Rotation = new double[3];
           Scaling = new double[3];
           Translation = new double[3];
           Scaling[0] = 1;
           Scaling[1] = 1;
           Scaling[2] = 1;
       }

       public double[] Rotation;
       public double[] Scaling;
       public double[] Translation;
   }

    public partial class RegistrationDescriptor
    {
        /// <summary>
        /// Starts with no scopes known (count 0, both indices -1) and Landmark registration. Both
        /// landmark lists are observable, so any add, remove or clear re-runs validation. The
        /// subscriptions to the document's scope and object events are undone by
        /// RemoveFromDocumentEvents.
        /// </summary>
        public RegistrationDescriptor(calnera.browser.Document document)
        {
            m_document = document;
            m_scopeCount = 0;
            m_baseScopeIdx = -1;
            m_movingScopeIdx = -1;
            m_targetDocument = document;
            m_registrationType = RegistrationType.Landmark;
            ObservableCollection<long> baseCollection = new ObservableCollection<long>();
            baseCollection.CollectionChanged += handleAnnotationListChanged;
            m_baseScopeLandmarkAnnotations = baseCollection;

            ObservableCollection<long> movingCollection = new ObservableCollection<long>();
            movingCollection.CollectionChanged += handleAnnotationListChanged;
            m_movingScopeLandmarkAnnotations = movingCollection;

            m_manualTransformation = new ManualTransformation();
            clearTransformation();
            if (m_document != null)
            {
                m_document.ScopeAdded += handleScopeAdded;
                m_document.ScopeRemoved += handleScopeRemoved;
                m_document.ObjectChanged += handleAnnotationDeleted;
            }
            m_targetScopeName = "FusedVolume";
            // With at least two image sets, setting BaseScopeIdx to 0 also picks 1 as the moving
            // index, because the moving index is still -1 at this point.
            if (validateDocument())
                BaseScopeIdx = 0;
        }

        public RegistrationDescriptor Clone()
        {
            // Builds a fresh descriptor on the same document, then writes the indices straight
            // into the fields. This bypasses the setters, so the copied landmark lists are not
            // cleared. Each landmark Add fires the list handler and revalidates, and the manual
            // arrays are cloned so the copy and the original do not share them.
            RegistrationDescriptor clone = new RegistrationDescriptor(m_document);

            clone.m_baseScopeIdx = m_baseScopeIdx;
            clone.m_movingScopeIdx = m_movingScopeIdx;
            clone.m_registrationType = m_registrationType;

            foreach (long id in m_baseScopeLandmarkAnnotations)
                clone.m_baseScopeLandmarkAnnotations.Add(id);

            foreach (long id in m_movingScopeLandmarkAnnotations)
                clone.m_movingScopeLandmarkAnnotations.Add(id);

            clone.m_manualTransformation.Rotation = (double[])m_manualTransformation.Rotation.Clone();
            clone.m_manualTransformation.Scaling = (double[])m_manualTransformation.Scaling.Clone();
            clone.m_manualTransformation.Translation = (double[])m_manualTransformation.Translation.Clone();

            // Recomputes the transformation and the error state from the copied inputs.
            clone.validate();

            return clone;
        }


        public calnera.browser.Document Document { get { return m_document; } }

        /// <summary>
        /// Until this is called, the document's event lists hold a reference to this descriptor and
        /// keep calling its handlers.
        /// </summary>
        public void RemoveFromDocumentEvents()
        {
            if (m_document != null)
            {
                m_document.ScopeAdded -= handleScopeAdded;
                m_document.ScopeRemoved -= handleScopeRemoved;
                m_document.ObjectChanged -= handleAnnotationDeleted;
            }
        }

        /// <summary>
        /// Descriptors indexed like the document's images, rebuilt by validateDocument when the
        /// image count changes.
        /// </summary>
        public calnera.browser.labelprovider.ScopeDescriptor[] AllScopes { get { return m_existingScopes; } }

        public int BaseScopeIdx
        {
            get { return m_baseScopeIdx; }
            set
            {
                // Ignores an unchanged value or one at or above the scope count; negative values,
                // including -1, pass. A new base clears its landmarks and frame. If the moving
                // index is unset or equals the new base, the next index is taken and wraps to 0:
                // with 3 scopes and base 2, moving becomes 3, then 0. With a single scope the wrap
                // lands on the base again, so moving becomes -1.
                if (m_baseScopeIdx != value && value < m_scopeCount)
                {
                    m_baseScopeIdx = value;
                    m_baseScopeLandmarkAnnotations.Clear();
                    m_baseFrame = 0;
                    
                    var baseIndex = m_baseScopeIdx;
                    var movingIndex = m_movingScopeIdx;
                    if (baseIndex != -1 && (baseIndex == movingIndex || movingIndex == -1))
                        {
                            var count = m_scopeCount;
                            if (baseIndex < count)
                                m_movingScopeIdx = baseIndex + 1;
                            if (m_movingScopeIdx >= count)
                                m_movingScopeIdx = 0;
                            if (m_movingScopeIdx == baseIndex)
                                m_movingScopeIdx = -1; // Don't register an image with itself!
                            m_movingScopeLandmarkAnnotations.Clear();
                        }
                    // validate may clamp both indices further; InputScopeChanged fires after that.
                    validate();
                    onInputScopeChanged();
                }
            }
        }

        public int BaseFrame
        {
            get { return m_baseFrame; }
            set
            {
                if (m_baseFrame != value)
                {
                    IImage5D scope = BaseScope;
                    // Accepts frames from 0 to the base scope's MaxT, or any non-negative frame
                    // while there is no base scope. Out-of-range values are dropped without an
                    // event.
                    if (value >= 0 && (scope == null || value <= scope.Bounds.MaxT))
                    {
                        m_baseFrame = value;
                        onInputScopeChanged();
                    }
                }
            }
        }

        
        public calnera.browser.labelprovider.ScopeDescriptor BaseScopeDescriptor {
            get
            {
                var baseIdx = m_baseScopeIdx;
                // Returns null for -1 or for an index past the known scope count, so there is no
                // descriptor before validation has loaded the descriptors.
                return baseIdx >= 0 && baseIdx < m_scopeCount ? m_existingScopes[baseIdx] : null;
            }
        }
        
        public IImage5D BaseScope
        {
            get
            {
                var baseIdx = m_baseScopeIdx;
                if (baseIdx >= 0 && baseIdx < m_scopeCount)
                {
                    // Fetched from the document on every call rather than cached, so it always
                    // follows the current index.
                    var result = m_document.ImageContainer.GetImageAt(baseIdx);
                    System.GC.KeepAlive(this);
                    return result;
                }
                return null;
            }
        }

        public calnera.geometry.transformation.VolumeData BaseVolume { 
            get { return m_baseVolume; } 
            set { m_baseVolume = value; } 
        }

        public int MovingScopeIdx
        {
            get { return m_movingScopeIdx; }
            set
            {
                // Mirror of the BaseScopeIdx setter with the roles swapped. The moving landmarks
                // and frame reset, and the base index moves off the moving index when they collide
                // or when base is unset.
                if (m_movingScopeIdx != value && value < m_scopeCount)
                {
                    m_movingScopeIdx = value;
                    m_movingScopeLandmarkAnnotations.Clear();
                    m_movingFrame = 0;
                    
                    var movingIndex = m_movingScopeIdx;
                    var baseIndex = m_baseScopeIdx;
                    if (movingIndex != -1 && (movingIndex == baseIndex || baseIndex == -1))
                        {
                            var count = m_scopeCount;
                            if (movingIndex < count)
                                m_baseScopeIdx = movingIndex + 1;
                            if (m_baseScopeIdx >= count)
                                m_baseScopeIdx = 0;
                            if (m_baseScopeIdx == movingIndex)
                                m_baseScopeIdx = -1; // Don't register an image with itself!
                            m_baseScopeLandmarkAnnotations.Clear();
                        }
                    validate();
                    onInputScopeChanged();
                }
            }
        }

        public int MovingFrame
        {
            get { return m_movingFrame; }
            set
            {
                if (m_movingFrame != value)
                {
                    IImage5D scope = MovingScope;
                    // Same range rule as BaseFrame, checked against the moving scope's MaxT.
                    if (value >= 0 && (scope == null || value <= scope.Bounds.MaxT))
                    {
                        m_movingFrame = value;
                        onInputScopeChanged();
                    }
                }
            }
        }
        
        public calnera.browser.labelprovider.ScopeDescriptor MovingScopeDescriptor {
            get
            {
                var movingIdx = m_movingScopeIdx;
                return movingIdx >= 0 && movingIdx < m_scopeCount ? m_existingScopes[movingIdx] : null;
            }
        }
        
        public IImage5D MovingScope
        {
            get
            {
                var movingIdx = m_movingScopeIdx;
                if (movingIdx >= 0 && movingIdx < m_scopeCount)
                {
                    var result = m_document.ImageContainer.GetImageAt(movingIdx);
                    System.GC.KeepAlive(this);
                    return result;
                }
                return null;
            }
        }
        
        public calnera.geometry.transformation.VolumeData MovingVolume { 
            get { return m_movingVolume; } 
            set { m_movingVolume = value; } 
        }

        public double Zoom
        {
            get { return m_zoom; }
            set { m_zoom = value; }
        }

        public RegistrationType ActiveRegistrationType
        {
            get { return m_registrationType; }
            set
            {
                // A change of type recomputes the transformation in validate and raises
                // TransformationChanged even when validation fails.
                if (m_registrationType != value)
                {
                    m_registrationType = value;
                    validate();
                    onTransformationChanged();
                }
            }
        }
    
        public IList<long> BaseScopeLandmarkAnnotations { get { return m_baseScopeLandmarkAnnotations; } }
        public IList<long> MovingScopeLandmarkAnnotations { get { return m_movingScopeLandmarkAnnotations; } }

        public void setManualTransformation(ManualTransformation transformation) {
            setManualTransformation(transformation.Rotation, transformation.Scaling, transformation.Translation);
        }

        /// <summary>
        /// Stores the given arrays themselves rather than copies, so later edits by the caller
        /// reach this descriptor.
        /// </summary>
        public void setManualTransformation(double[] rotation, double[] scaling, double[] translation)
        {
            m_manualTransformation.Rotation = rotation;
            m_manualTransformation.Scaling = scaling;
            m_manualTransformation.Translation = translation;
            validate();
            onTransformationChanged();
        }

        public void transferLandmarksToManualTransformation()
        {
            // Passes the ManualTransformation returned by extractLandmarkTransformation through
            // the normal setter, so validation and TransformationChanged follow.
            setManualTransformation(extractLandmarkTransformation());
        }


        public ManualTransformation ManualTransform { get { return m_manualTransformation; } set { setManualTransformation(value); } }

        public RegistrationTransformation Transformation {
            get {
                var t = new RegistrationTransformation();
                var matrix = t.Matrix;
                // Returns a copy so callers cannot change the stored transformation. Array.Copy
                // walks the 3x3 array in row-major order, 9 elements in all.
                System.Array.Copy(m_transformation.Matrix, 0, matrix, 0, t.Matrix.Length);
            m_transformation.Offset.CopyTo(t.Offset, 0);
            System.GC.KeepAlive(this);
            return t;
            }
        }

        public calnera.browser.Document TargetDocument {
            get { return m_targetDocument; }
            set { m_targetDocument = value; }
        }

        public string TargetScopeName {
            get { return m_targetScopeName; }
            set { 
            // Null and the current name are both ignored; only a real change validates and raises
            // ParameterChanged.
            if( value != null && ! value.Equals( m_targetScopeName )){
                m_targetScopeName = value;
                validate();
                onParameterChanged();
            }
            }
        }

        public string TargetDocumentPath {
            get { return m_targetDocumentPath; }
            set {
            // While no path is set, any assignment counts as a change, including null again. After
            // that, only a different value does.
            if (m_targetDocumentPath == null || (m_targetDocumentPath != null && !m_targetDocumentPath.Equals(value)))
            {
                m_targetDocumentPath = value;
                validate();
                onParameterChanged();
            }
            }
        }

        public ChannelHandling Channels
        {
            get { return m_channelHandling; }
            set
            {
                // Has no equality check, so every assignment revalidates and raises
                // ParameterChanged. Separate handling adds a channel-count check in
                // validateSourceScopes.
                m_channelHandling = value;
                validate();
                onParameterChanged();
            }
        }
        
        public bool HasError {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
			  // True exactly when a message is stored; clearErrorMessage resets the message to
			  // null.
			  var result = m_errorMessage != null;
            System.GC.KeepAlive(this);
            return result;
        }}
        public string ErrorMessage { get { return m_errorMessage; } }

        public event EventHandler ErrorStateChanged;
        public event EventHandler InputScopeChanged;
        public event EventHandler ParameterChanged;
        public event EventHandler TransformationChanged;
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validate()
        {
            // Short-circuits: source scopes are checked only once the document passes, and the
            // transformation only once both pass. An empty target name makes the result false
            // without setting an error message.
            if (validateDocument() && validateSourceScopes() && validateTransformation())
                return !string.IsNullOrEmpty(m_targetScopeName);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validateDocument()
        {
            var doc = m_document;
            if (doc == null)
            {
                m_errorMessage = "A document with at least two image sets is needed!";
                onErrorStateChanged();
                return false;
            }
            // Re-reads the image count on every call. The descriptor array is rebuilt only when
            // the count differs from the last one seen, which is why the constructor starts the
            // count at 0.
            var oldScopeCount = m_scopeCount;
            var newScopeCount = doc.ImageContainer.ImageCount;
            m_scopeCount = newScopeCount;
            if (newScopeCount != oldScopeCount)
                m_existingScopes = calnera.browser.labelprovider.ScopeLabelProvider.GetAllScopeDescriptors(m_document, true);
            if (m_scopeCount < 2)
            {
                m_errorMessage = "At least two image sets are needed!";
                onErrorStateChanged();
                return false;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validateSourceScopes()
        {
            var doc = m_document;
            if (doc == null) return false;

            var scopeCount = m_scopeCount;
            // Clamps the indices into range before comparing them: with 3 scopes, base 5 becomes
            // 2, and moving -1 becomes base+1 = 3, which wraps to 0. These direct writes bypass
            // the setters, so the landmarks are kept and no InputScopeChanged is raised.
            if (m_baseScopeIdx >= scopeCount)
                m_baseScopeIdx = scopeCount - 1;
            if (m_baseScopeIdx < 0)
                m_baseScopeIdx = 0;
            if (m_movingScopeIdx < 0)
                m_movingScopeIdx = m_baseScopeIdx + 1;
            if (m_movingScopeIdx >= scopeCount)
                m_movingScopeIdx = 0;
            var baseIdx = m_baseScopeIdx;
            var movingIdx = m_movingScopeIdx;
            // Can still happen after clamping: with 2 scopes, base 0 and a stale moving index of 3
            // wraps to 0.
            if (baseIdx == movingIdx)
            {
                m_errorMessage = "Select two different image sets!";
                onErrorStateChanged();
                return false;
            }
            IImage5D baseScope = doc.ImageContainer.GetImageAt(baseIdx);
            IImage5D movingScope = m_document.ImageContainer.GetImageAt(movingIdx);
            // Both images must share a pixel type. Channel counts only have to match when channels
            // are handled separately.
            if (baseScope.PixelType != movingScope.PixelType)
            {
                m_errorMessage = "The two image sets have different pixel types!";
                onErrorStateChanged();
                return false;
            }
            if (m_channelHandling == ChannelHandling.Separate && baseScope.Bounds.SizeC != movingScope.Bounds.SizeC)
            {
                m_errorMessage = "The two image sets have different channel counts!";
                onErrorStateChanged();
                return false;
            }
            if (!baseScope.Bounds.Bounds2D.IsEmpty && !movingScope.Bounds.Bounds2D.IsEmpty)
            {
                // This success path is the only one in the validation chain that clears an earlier
                // error message.
                clearErrorMessage();
                return true;
            }
            m_errorMessage = "Both image sets must not be empty!";
            onErrorStateChanged();
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validateTargetScope()
        {
            return !string.IsNullOrEmpty(m_targetScopeName);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validateLandmarkAnnotations()
        {
            // Zero pairs is accepted. Otherwise both lists need equal counts and at least three
            // ids each, so 1 or 2 pairs fail.
            int movingCount = m_movingScopeLandmarkAnnotations.Count;
            if (m_baseScopeLandmarkAnnotations.Count != movingCount)
            {
                m_errorMessage = "Please define the same count of landmarks for both image sets.";
                onErrorStateChanged();
                return false;
            }
            if (m_baseScopeLandmarkAnnotations.Count > 0 && m_baseScopeLandmarkAnnotations.Count < 3)
            {
                m_errorMessage = "Not enough landmark pairs. Please define at least 3 landmarks for both image sets.";
                onErrorStateChanged();
                return false;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool validateTransformation()
        {
            // Only Landmark and Manual recompute m_transformation; any other type keeps the last
            // one. A landmark count error returns before the matrix is recomputed.
            switch (m_registrationType)
            {
                case RegistrationType.Landmark:
                    if (!validateLandmarkAnnotations()) return false;
                    m_transformation = calculateLandmarkTransformation();
                    break;
                
                case RegistrationType.Manual:
                    m_transformation = calculateManualTransformation();
                    break;
            }
            // A non-empty m_lastMatrixError becomes the visible error message, even when the
            // switch recomputed nothing.
            if (!string.IsNullOrEmpty(m_lastMatrixError)) {
                m_errorMessage = m_lastMatrixError;
                onErrorStateChanged();
                return false;
            }
            return true;
        }

        protected void setErrorMessage(string errorMessage)
        {
            // Raises ErrorStateChanged on every call, even when the message is unchanged.
            m_errorMessage = errorMessage;
            onErrorStateChanged();
        }

        protected void clearErrorMessage()
        {
            // Raises the event only when a message was present, so repeated successful validations
            // stay quiet.
            var hadError = m_errorMessage != null;
            m_errorMessage = null;
            if (hadError) onErrorStateChanged();
        }

        protected virtual void onErrorStateChanged()
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot lead to a call through null. The other three raisers follow the same
            // pattern.
            EventHandler handler = ErrorStateChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void onInputScopeChanged()
        {
            EventHandler handler = InputScopeChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void onParameterChanged()
        {
            EventHandler handler = ParameterChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void onTransformationChanged()
        {
            EventHandler handler = TransformationChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected void handleAnnotationListChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add, remove or clear of either landmark list. A Clear in an index
            // setter or an Add in Clone therefore triggers a full revalidation.
            clearTransformation();
            validate();
        }
        protected void handleAnnotationDeleted(object sender, calnera.browser.ObjectEventArgs args)
        {
            if (m_baseScopeLandmarkAnnotations.Count == 0 && m_movingScopeLandmarkAnnotations.Count == 0)
                return;  // None of the deleted objects interfere with our stored registration objects.

            // Skips events that carry UseAnalysis and every change other than a deletion.
            if (args.UseAnalysis)
                return;

            if (args.Change != calnera.browser.ObjectChangeType.ObjectDeleted)
                return;
            var objs = args.ObjectIds;
            var len = objs.Length;
            var changed = false;
            for (int i = 0; i < len; i++)
            {
                var obj = objs[i];
                // The || stops at the first list that held the id, so an id is removed from the
                // base list, or else from the moving one. Each successful Remove already
                // revalidates through the list handler; ParameterChanged is raised once for the
                // whole batch.
                if (m_baseScopeLandmarkAnnotations.Remove(obj) || m_movingScopeLandmarkAnnotations.Remove(obj))
                    changed = true;
            }
            if (changed)
                onParameterChanged();
        }


        protected void handleScopeAdded(object sender, calnera.browser.ScopeEventArgs args)
        {
            if (m_document != null)
            {
                // Existing indices are kept. validate refreshes the scope count and descriptors
                // and recomputes the transformation.
                validate();
                onParameterChanged();
            }
        }
        protected void handleScopeRemoved(object sender, calnera.browser.ScopeEventArgs args)
        {
            if (m_document != null)
            {
                // The index of the removed image is not used: both selections and their landmarks
                // are dropped. Resetting the indices to -1 makes validateSourceScopes reselect
                // base 0 and moving 1 when at least two images remain.
                m_movingScopeLandmarkAnnotations.Clear();
                m_movingScopeIdx = -1;
                m_baseScopeLandmarkAnnotations.Clear();
                m_baseScopeIdx = -1;
                validate();
                onParameterChanged();
            }
        }

        private calnera.browser.Document m_document;
        private calnera.browser.labelprovider.ScopeDescriptor[] m_existingScopes;
        /// <summary>
        /// Image count seen by the last validateDocument call.
        /// </summary>
        private int m_scopeCount;
        private int m_baseScopeIdx;
        private int m_movingScopeIdx;
        private int m_baseFrame;
        private int m_movingFrame;
        private calnera.geometry.transformation.VolumeData m_baseVolume;
        private calnera.geometry.transformation.VolumeData m_movingVolume;
        private double m_zoom;
        private calnera.browser.Document m_targetDocument;
        private string m_targetScopeName;
        private string m_targetDocumentPath;
        private RegistrationType m_registrationType;
        private ChannelHandling m_channelHandling;
        private IList<long> m_baseScopeLandmarkAnnotations;
        private IList<long> m_movingScopeLandmarkAnnotations;
        private ManualTransformation m_manualTransformation;
        /// <summary>
        /// Result of the last recompute in validateTransformation; the Transformation property
        /// hands out copies of it.
        /// </summary>
        private RegistrationTransformation m_transformation;
        private string m_errorMessage;
        /// <summary>
        /// Read by validateTransformation: a non-empty value makes validation fail with this text.
        /// </summary>
        private string m_lastMatrixError;
    }
}
