/*
 * Holds the editable fields of one well entry as strings, validates them into a WellDescriptor and
 * exposes error and warning state for binding. The setters of Well, Name, Field, ImageType and
 * ProjectionType each store the value, call Validate and then raise change notification, so the
 * derived descriptor is already current when listeners react. Validate parses the well text and
 * checks the one-based field number. Only when no error is found does it replace WellDescriptor,
 * which IsModified compares with the ground truth. Reset and InitializeWithWell change several
 * fields under suspended validation, so Validate runs once at the end.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Vision.Wpf.Controls;
using calnera.ImageAbstraction;
using WellPlateEditor.Properties;

namespace WellPlateEditor.dialog
{
    internal class WellEntryModel : PropertyChangedModel
    {
        private bool m_hasWarning;
        private string? m_warningMessage;
        private bool m_hasError;
        private string? m_errorMessage;
        
        /// <summary>
        /// While true, Validate returns at once without touching error state or the descriptor.
        /// </summary>
        private bool m_validationSuspended;
        
        // backing fields
        private string? m_name;
        private readonly string? m_imagesetId;
        
        private string? m_imagesetName;
        private string? m_well;
        private string? m_field;
        private string? m_imageType;
        private string? m_projectionType;
        /// <summary>
        /// Entry the user started from: Reset restores it, IsModified compares against it, and its
        /// FieldName and PlateId are carried into every descriptor Validate builds.
        /// </summary>
        private WellDescriptor? m_groundTruth;
        /// <summary>
        /// Last descriptor produced by a validation without error; it stays unchanged while the
        /// fields hold an error.
        /// </summary>
        private WellDescriptor? m_wellDescriptor;

        /// <summary>
        /// Alphabet of 36 characters used by GetRandomName.
        /// </summary>
        private const string RandomChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        
        public WellEntryModel(string imageSetId)
        {
            m_imagesetId = imageSetId;
            ResetCommand = new RelayCommand(Reset_Execute, Reset_CanExecute);
            // With no ground truth yet, Reset leaves Well, Name, ImageType and ProjectionType null
            // and Field "1", which validates to no error and a null descriptor.
            Reset();
        }

        public void InitializeWithWell(WellDescriptor? wellDescriptor, WellDescriptor? groundTruth = null)
        {
            // The ground truth is kept even when wellDescriptor is null; in that case the current
            // fields stay as they are.
            m_groundTruth = groundTruth;
            
            if (wellDescriptor == null) return;
            
            // While suspended, the five setters below do not validate partly updated fields;
            // resuming triggers a single Validate.
            SuspendValidation();
            Well = wellDescriptor.Position.WellName;
            Name = wellDescriptor.WellName;
            Field = wellDescriptor.Position.FieldName;
            ImageType = wellDescriptor.Position.ImageType;
            ProjectionType = wellDescriptor.Position.ProjectionType;
            ResumeValidation();
        }
        
        public ICommand ResetCommand { get; }
        
        private bool Reset_CanExecute(object? parameter) {
            // The command parameter must be this model itself, so a binding has to pass the entry
            // as CommandParameter; the command is enabled only while the descriptor differs from
            // the ground truth.
            return IsModified && parameter == this;
        }
        
        private void Reset_Execute(object? parameter)
        {
            if(parameter == this) this.Reset();
        }
        
        public void Reset()
        {
            SuspendValidation();
            Well = m_groundTruth?.Position.ToString();
            Name = m_groundTruth?.WellName;
            // Ground-truth fields are zero-based and the text is one-based: stored field 2 becomes
            // "3", and with no ground truth the result is "1".
            Field = ((m_groundTruth?.Position.Field ?? 0) + 1).ToString();
            ImageType = m_groundTruth?.Position.ImageType;
            ProjectionType = m_groundTruth?.Position.ProjectionType;
            ResumeValidation();
        }
        
        public string? Name {
            get { return m_name; }
            set {  
                if (m_name != value) {
                    m_name = value;
                    Validate();
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Returns the image-set resource text whenever IsImageset holds, which includes every case
        /// of a null descriptor; otherwise it returns the descriptor's own label.
        /// </summary>
        public string Label
        {
            get
            {
                if (IsImageset) return StringResources.WellEntry_ImageSet_Label;
                else if (WellDescriptor == null) return GetRandomName();
                else return WellDescriptor.Label;
            }
        }

        /// <summary>
        /// True when there is no descriptor, as after an empty Well, or when the descriptor's
        /// position is undefined.
        /// </summary>
        public bool IsImageset
        {
            get { return WellDescriptor == null || WellDescriptor.Position.IsUndefined(); }
        }

        public string? Well {
            get { 
                return m_well;
            }
            set { 
                if (m_well != value) {
                    // If Name currently mirrors the old well text, it follows the new well text,
                    // so an entry named after its position keeps that name in step.
                    bool preserveName = m_well != null && m_well.Equals(m_name); 
                    if(value != null)
                    {
                        // Text that parses to a defined position is replaced by that position's
                        // ToString form; the recursive assignment stores it, so the outer call
                        // must return. Text that parses to an undefined position is stored as
                        // typed and left for Validate to report.
                        var wellDescriptor = WellPos.Parse(value);
                        if(!wellDescriptor.IsUndefined())
                        {
                            string normalized = wellDescriptor.ToString();
                            if (!value.Equals(normalized)) 
                            {
                                // the normalized value is stored by the nested call
                                Well = normalized;
                                return;
                            }
                            
                        }
                    }
                    
                    m_well = value;
                    // m_name is written directly, bypassing the Name setter, so the Name
                    // notification is raised separately after Validate and the Well notification.
                    if(m_well != null && preserveName) m_name = m_well;
                    Validate();
                    OnPropertyChanged(nameof(Well));
                    if(m_well != null && preserveName) OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string? Field {
            get { 
                return m_field;
            }
            set { 
                if (m_field != value) {
                    m_field = value;
                    Validate();
                    OnPropertyChanged(nameof(Field));
                    OnPropertyChanged(nameof(FieldNumber));
                }
            }
        }

        /// <summary>
        /// Zero-based field of the last valid descriptor, or 0 when there is none. The Field setter
        /// validates before raising this, so changing Field to "4" reports 3 once the entry is
        /// valid.
        /// </summary>
        public int FieldNumber {
            get { 
                if (m_wellDescriptor == null || !m_wellDescriptor.IsValid) return 0;
                return m_wellDescriptor.Position.Field;
            }
        }
        
        public string? ImagesetId
        {
            get { return m_imagesetId; }
        }

        public string? Imageset
        {
            get { 
                return m_imagesetName;
            }
            set { 
                if (m_imagesetName != value) {
                    m_imagesetName = value;
                    // A null or empty value is replaced by the default unnamed image-set text.
                    if(string.IsNullOrEmpty(m_imagesetName)) m_imagesetName = StringResources.WellEntry_Unnamed_ImageSet_Default;
                    OnPropertyChanged(nameof(Imageset));
                }
            }
        }

        public string? WarningMessage
        {
            get
            {
                return m_warningMessage;
            }

            private set
            {
                if (m_warningMessage != value)
                {
                    m_warningMessage = value;
                    OnPropertyChanged(nameof(WarningMessage));
                }
            }
        }

        public bool HasWarning
        {
            get
            {
                return m_hasWarning;
            }

            private set
            {
                if (m_hasWarning != value)
                {
                    m_hasWarning = value;
                    OnPropertyChanged(nameof(HasWarning));
                }
            }
        }
        
        public string? ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }

            private set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public bool HasError
        {
            get
            {
                return m_hasError;
            }

            private set
            {
                if (m_hasError != value)
                {
                    m_hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        /// <summary>
        /// Can also be set from outside through SetError, for example to WellEntryAlreadyExists,
        /// which Validate itself never produces.
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }
        
        public bool IsModified { 
            // Compares the current descriptor with the ground truth using the != operator of
            // WellDescriptor; when both are null, the entry is unmodified.
            get { return WellDescriptor != m_groundTruth; }
        }
        
        public WellDescriptor? WellDescriptor {
            get { return m_wellDescriptor; }
            // Setting the descriptor also raises IsModified and Label, since both are derived from
            // it.
            private set {  
                if (m_wellDescriptor != value) {
                    m_wellDescriptor = value;
                    OnPropertyChanged(nameof(IsModified));
                    OnPropertyChanged(nameof(Label));
                    OnPropertyChanged(nameof(WellDescriptor));
                }
            }
        }

        public string? ImageType {
            get { return m_imageType; }
            set {  
                if (m_imageType != value) {
                    m_imageType = value;
                    Validate();
                    OnPropertyChanged(nameof(ImageType));
                }
            }
        }
        
        public string? ProjectionType {
            get { return m_projectionType; }
            set {  
                if (m_projectionType != value) {
                    m_projectionType = value;
                    Validate();
                    OnPropertyChanged(nameof(ProjectionType));
                }
            }
        }

        /// <summary>
        /// Required init-only members: a WellEntryModel can only be created with an object
        /// initializer that sets both collections.
        /// </summary>
        public required ObservableCollection<string> KnownProjectionTypes { get; init; }
        
        public required ObservableCollection<string> KnownImageTypes { get; init; }

        private void SuspendValidation()
        {
            ValidationSuspended = true;
        }

        private void ResumeValidation()
        {
            // The flag is a bool, not a counter, so one ResumeValidation ends the suspension even
            // after several SuspendValidation calls.
            ValidationSuspended = false;
        }

        private bool ValidationSuspended
        {
            get
            {
                return m_validationSuspended;
            }

            set
            {
                if (m_validationSuspended != value)
                {
                    m_validationSuspended = value;
                    // Only the change to false validates, catching up on any setter calls that
                    // were skipped while suspended.
                    if (!m_validationSuspended) Validate();
                }
            }
        }

        private void Validate()
        {
            // do nothing if validation is currently suspended, 
            // used if more than one field is changed. 
            if (ValidationSuspended) return;

            // Every validation clears any warning, so a warning set through SetWarning lasts only
            // until the next field change.
            ClearWarning();
            
            ErrorCode errorCode = ErrorCode.NoError;
            WellPos wellPos = WellPos.Undefined();
            int field = 0;
            
            // An empty Well skips all checks and leaves no error with an undefined position, which
            // yields a null descriptor, that is, an image-set entry.
            if (!String.IsNullOrEmpty(this.Well))
            {
                try
                {
                    wellPos = WellPos.Parse(this.Well); 
                    wellPos.ProjectionType = ProjectionType;
                    wellPos.ImageType = ImageType;
                    
                    // An empty Field means field 1, and non-numeric text is an error.
                    if (string.IsNullOrEmpty(Field)) field = 1;
                    else if (!int.TryParse(Field, out field)) errorCode = ErrorCode.NotAValidFieldNumber;
                }
                catch (Exception)
                {
                    // Any exception thrown while parsing or assigning counts as unparsable well
                    // text.
                    errorCode = ErrorCode.UnableToParse;
                }

                if(errorCode == ErrorCode.NoError)
                {
                    if (wellPos.IsUndefined())
                    {
                        errorCode = ErrorCode.NotAValidPosition;
                    }
                    else if (field < 1 || field > 150)
                    {
                        // Field text is one-based and must lie in 1..150, so "0" or "151" fails
                        // here.
                        errorCode = ErrorCode.NotAValidFieldNumber;
                    }
                    else
                    {
                        // converted to zero based
                        wellPos.Field = (field - 1);
                    }
                }

            }

            // The error state is updated even on success, which clears an earlier error message.
            this.SetError(errorCode);
            
            // On error the previous descriptor is kept, so IsModified and Label go on reflecting
            // the last valid input.
            if (errorCode == ErrorCode.NoError)
            {
                // The image set id comes from the constructor, and FieldName and PlateId come from
                // the ground truth rather than from the edited fields.
                this.WellDescriptor = (wellPos.IsUndefined()) ? null : new WellDescriptor(wellPos, ImagesetId, Name, m_groundTruth?.FieldName, m_groundTruth?.PlateId);
            }
        }
        
        internal bool SetWarning(string? warningMessage)
        {
            // Null or empty text means no warning; the method returns whether a warning is now
            // shown.
            HasWarning = !string.IsNullOrEmpty(warningMessage);
            WarningMessage = warningMessage;
            return HasWarning;
        }

        internal bool SetError(ErrorCode errorCode)
        {
            HasError = errorCode != ErrorCode.NoError;
            this.ErrorCode = errorCode;
            // Messages are formatted from the current Well, Field or Label, so these must already
            // hold the values being reported.
            switch (errorCode)
            {
                case ErrorCode.NoError: 
                    ErrorMessage = null;
                    break;
                case ErrorCode.UnableToParse:
                    ErrorMessage = StringResources.ErrorMessage_UnableToParse;
                    break;
                case ErrorCode.NotAValidPosition:
                    ErrorMessage = String.Format(StringResources.ErrorMessage_NotAValidPosition, Well);
                    break;
                case ErrorCode.NotAValidFieldNumber:
                    ErrorMessage = String.Format(StringResources.ErrorMessage_NotAValidFieldNumber, Field ?? String.Empty);
                    break;
                case ErrorCode.WellEntryAlreadyExists:
                    ErrorMessage = String.Format(StringResources.ErrorMessage_WellEntryAlreadyExists, Label);
                    break;
            }
            return HasError;
        }
        
        internal void ClearWarning()
        {
            SetWarning(null);
        }
        
        internal void ClearError()
        {
            SetError(ErrorCode.NoError);
        }
        
        private string GetRandomName()
        {
            int stringLength = 6;  
                  
            Random random = new Random();
            // Six characters are drawn independently from RandomChars and inserted into the
            // resource format; each call yields a new name.
            string resultString = (new string(Enumerable.Repeat(RandomChars, stringLength).Select(s => s[random.Next(s.Length)]).ToArray()));
            return String.Format(StringResources.WellEntry_RandomName, resultString);
        }

       

    }
}
