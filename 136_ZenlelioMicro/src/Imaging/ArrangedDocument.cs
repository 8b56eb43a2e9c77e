/*
 * Holds one image document's place in a grid (row and column) together with its viewer state:
 * zoom, viewport origin, subset bounds and display settings. Property setters report changes
 * through the inherited OnPropertyChanged, but the auto-properties further down do not.
 * Persistence runs through the explicitly implemented IXPersistable methods. Saving writes nothing
 * unless a document is set. Loading reopens the document from its stored path and reads the viewer
 * settings only if that file exists, and only then sets the flag exposed as
 * AreViewerSettingsAvailable.
 */
using System.IO;
using Zenlelio.Micro.SharedPatterns;
using Zenlelio.Micro.Utilities;

using PropertyConverter = Zenlelio.Micro.Utilities.PropertyConverter;

namespace Zenlelio.Micro.Imaging
{
    public class ArrangedDocument : BindableObject, IXPersistable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrangedDocument"/> class.
        /// </summary>

        public ArrangedDocument() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrangedDocument"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>

        public ArrangedDocument(ImageDocument document, int row, int column)
        {
            // This constructor and the next leave isSuperposed true and shaderOpacity 1 from the
            // field initializers. This one also leaves isActive false.
            this.document = document;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Zenlelio.Micro.Imaging.ArrangedDocument"/> class.
        /// </summary>
        /// <param name="document">Document.</param>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        /// <param name="isActive">If set to <c>true</c> is active.</param>

        public ArrangedDocument(ImageDocument document, int row, int column, bool isActive)
        {
            this.document = document;
            this.row = row;
            this.column = column;
            this.isActive = isActive;
        }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        /// <value>The document.</value>

        public ImageDocument Document
        {
            get => document;
            set
            {
                // Setting the value it already holds raises no change notification. Row, Column,
                // IsActive, Viewer and the other guarded setters below work the same way.
                if (document != value)
                {
                    document = value;
                    OnPropertyChanged(nameof(Document));
                }
            }
        }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>The row.</value>

        public int Row
        {
            get => row;
            set
            {
                if (row != value)
                {
                    row = value;
                    OnPropertyChanged(nameof(Row));
                }
            }
        }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>The column.</value>

        public int Column
        {
            get => column;
            set
            {
                if (column != value)
                {
                    column = value;
                    OnPropertyChanged(nameof(Column));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        /// <summary>
        /// Gets or sets the opacity of shading - Used in Learning dialog to visualize training data
        /// </summary>
        public double ShaderOpacity
        {
            get => shaderOpacity;
            set
            {
                // Unlike the guarded setters, this one raises a notification on every assignment,
                // even when the value is unchanged. PixelPositionInfo behaves the same way.
                shaderOpacity = value;
                OnPropertyChanged(nameof(ShaderOpacity));
            }
        }

        /// <summary>
        /// Gets or sets the pixel position information.
        /// </summary>
        /// <value>The pixel position info.</value>

        public Zenlelio.Micro.Imaging.View.PixelPositionInfo PixelPositionInfo
        {
            get => pixelPositionInfo;
            set
            {
                pixelPositionInfo = value;
                OnPropertyChanged(nameof(PixelPositionInfo));
            }
        }

        /// <summary>
        /// Gets or sets the viewer.
        /// </summary>
        /// <value>The viewer.</value>

        public object Viewer
        {
            get => viewer;
            set
            {
                if (viewer != value)
                {
                    viewer = value;
                    OnPropertyChanged(nameof(Viewer));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is pixel position data displayed.
        /// </summary>
        /// <value><c>true</c> if this instance is pixel position data displayed; otherwise, <c>false</c>.</value>

        public bool IsPixelPositionDataDisplayed
        {
            get => isPixelPositionDataDisplayed;
            set
            {
                if (isPixelPositionDataDisplayed != value)
                {
                    isPixelPositionDataDisplayed = value;
                    OnPropertyChanged(nameof(IsPixelPositionDataDisplayed));
                }
            }
        }

        /// <summary>
        /// Defaults to true through its field initializer, so new and copied instances start
        /// superposed.
        /// </summary>
        public bool IsSuperposed
        {
            get => isSuperposed;
            set
            {
                if (isSuperposed != value)
                {
                    isSuperposed = value;
                    OnPropertyChanged(nameof(IsSuperposed));
                }
            }
        }

        /// <summary>
        /// LoadFromXml sets this when the stored path cannot be opened, so the path is kept even
        /// though Document stays null.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        public string DisplayName
        {
            // Falls back to the document's Name when no explicit name is set, and yields null if
            // both are null. The setter compares against the backing field rather than this
            // getter, so assigning the document's own name still stores it explicitly.
            get => displayName ?? Document?.Name;

            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>
        /// Becomes true only when LoadFromXml runs to its end, which happens only after a document
        /// was opened. Nothing resets it.
        /// </summary>
        public bool AreViewerSettingsAvailable => areViewerSettingsLoaded;

        /// <summary>
        /// This and the auto-properties below raise no change notifications. They are mainly filled
        /// and read by the XML persistence methods.
        /// </summary>
        public View.DisplaySetting DisplaySetting { get; set; }

        public double Zoom { get; set; }

        public bool IsAutoZoom { get; set; }

        public System.Windows.Point ViewportOrigin { get; set; }

        public bool IsInterpolationEnabled { get; set; }

        public SubsetBounds CurrentBounds { get; set; }

        public bool IsSceneVisualDimension { get; set; }

        /// <summary>
        /// Copies only Document, Viewer, the raw display name field, Row and Column. Because the
        /// display name field can stay null, the copy keeps the fallback to the document name.
        /// Zoom, bounds, display settings and IsActive are left at their defaults.
        /// </summary>
        public ArrangedDocument CreateShallowCopy()
        {
            // no image data is copied!
            ArrangedDocument ret = new ArrangedDocument
            {
                Document = document,
                Viewer = viewer,
                DisplayName = displayName,
                Row = row,
                Column = column
            };

            return ret;
        }

        /// <summary>
        /// Explicit implementation, so it can only be called through an IXPersistable reference.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Without a document nothing at all is written, so reloading such an entry gives Row
            // and Column 0 and no document.
            if (document != null)
            {
                // save file name
                string fullName = document.FileInfo != null ? document.FileInfo.FullName : document.FileName;
                // Uses FileInfo.FullName when FileInfo is available, otherwise FileName.
                st.SetAttributeValue("FullName", fullName);

                // save row/ column
                st.SetAttributeValue("Row", PropertyConverter.GetInvariantStringFromInt32(row));
                st.SetAttributeValue("Column", PropertyConverter.GetInvariantStringFromInt32(column));

                // save viewer settings
                if (IsAutoZoom)
                {
                    // Written only when true. Since the loader defaults to false, a missing
                    // attribute means false.
                    st.SetAttributeValue("IsAutoZoom", true);
                }

                // A zoom of 0 is not written, and the loader then substitutes 1.0. So 0 comes back
                // as 1.0.
                if (Zoom != 0.0)
                {
                    st.SetAttributeValue("Zoom", PropertyConverter.GetInvariantStringFromDouble(Zoom));
                }

                // Always written. The loader's default of true therefore applies only to data that
                // lacks this attribute.
                st.SetAttributeValue("IsInterpolationEnabled", PropertyConverter.GetInvariantStringFromBoolean(IsInterpolationEnabled));

                // The origin is skipped if either coordinate is infinite or if both are zero. For
                // example (0, 5) is stored, but (0, 0) is not.
                if (!double.IsInfinity(ViewportOrigin.X) && !double.IsInfinity(ViewportOrigin.Y) && (ViewportOrigin.X != 0.0 || ViewportOrigin.Y != 0.0))
                {
                    IXStorage viewportOriginElement = st.OpenElement("ViewportOrigin");
                    viewportOriginElement.SetAttributeValue("X", ViewportOrigin.X);
                    viewportOriginElement.SetAttributeValue("Y", ViewportOrigin.Y);
                }

                // Bounds are saved only when GetContainedDimensions(false) reports at least one
                // dimension.
                if (CurrentBounds != null && CurrentBounds.GetContainedDimensions(false).Length > 0)
                {
                    st.SaveElementData("CurrentBounds", CurrentBounds);
                }

                if (IsSceneVisualDimension)
                {
                    st.SetAttributeValue("IsSceneVisualDimension", true);
                }

                // `is object` is a null test.
                if(DisplaySetting is object)
                {
                    st.SaveElementData("DisplaySetting", DisplaySetting);
                }
            }
        }

        /// <summary>
        /// Row and Column are read before the document check, so they are restored even when the
        /// file is missing.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // load row/column
            Row = st.GetAttributeValue("Row", 0);
            Column = st.GetAttributeValue("Column", 0);

            // load document
            string fullName = st.GetAttributeValue("FullName", string.Empty);
            // The path must be non-empty and exist on disk. Otherwise it is kept in FileName and
            // loading stops, leaving every viewer setting at its default and
            // AreViewerSettingsAvailable false.
            if (!string.IsNullOrEmpty(fullName) && File.Exists(fullName))
            {
                this.Document = new ImageDocument();
                // Document is assigned before Open, so its change notification fires before the
                // file content has been read.
                Document.Open(fullName);
            }
            else
            {
                //if document was not loaded, other load operations are pointless
                FileName = fullName;
                return;
            }

            // load viewer settings
            IsAutoZoom = st.GetAttributeValue("IsAutoZoom", false);
            Zoom = st.GetAttributeValue("Zoom", 1.0);
            IsInterpolationEnabled = st.GetAttributeValue("IsInterpolationEnabled", true);

            CurrentBounds = new SubsetBounds();
            // If either legacy attribute is present, both are read with a default of 1 and any
            // CurrentBounds element is ignored.
            if (st.HasAttribute("StartZ") || st.HasAttribute("StartT"))
            {
                // backward compatibility to older versions
                CurrentBounds.StartZ = st.GetAttributeValue("StartZ", (int)1);
                CurrentBounds.StartT = st.GetAttributeValue("StartT", (int)1);
            }
            else
            {
                // Otherwise bounds come from the CurrentBounds element into the fresh SubsetBounds
                // created above.
                st.LoadElementData("CurrentBounds", CurrentBounds);
            }


            IsSceneVisualDimension = st.GetAttributeValue("IsSceneVisualDimension", false);

            // A new DisplaySetting is always created first, so the property is non-null after any
            // load that gets this far, even when the element is absent.
            DisplaySetting = new View.DisplaySetting();
            st.LoadElementData("DisplaySetting", DisplaySetting);

            // add viewer rotation for backward compatibility
            if (st.HasAttribute("ViewerRotation") && !DisplaySetting.HasViewerRotations)
            {
                int viewerRotation = st.GetAttributeValue("ViewerRotation", (int)0);
                // s starts at -1. The upper bound is SizeS, reduced by one when the document is
                // not multi-scene. For example, SizeS 3 with multi-scene gives s = -1, 0, 1, 2.
                // SizeS 1 without multi-scene gives length 0, so only s = -1 runs.
                for (int s = -1, length = (document?.Bounds.SizeS ?? 0) + (document?.Bounds.IsMultiScene ?? false ? 0 : -1); s < length; s++)
                {
                    DisplaySetting.SetViewerRotation(viewerRotation, s);
                }
            }

            // load viewport origin
            IXStorage viewportOriginElement = st.GetElement("ViewportOrigin");
            if (viewportOriginElement != null)
            {
                double x = viewportOriginElement.GetAttributeValue("X", 0.0);
                double y = viewportOriginElement.GetAttributeValue("Y", 0.0);
                ViewportOrigin = new System.Windows.Point(x, y);
            }

            // Reached only on the path where a document was opened.
            areViewerSettingsLoaded = true;
        }

        /// <summary>
        /// Backing fields for the notifying properties. Only isSuperposed and shaderOpacity have
        /// non-default initial values.
        /// </summary>
        private ImageDocument document;
        private bool isSuperposed = true;
        private int row;
        private int column;
        private bool isActive;
        private double shaderOpacity = 1;
        private object viewer;
        private Zenlelio.Micro.Imaging.View.PixelPositionInfo pixelPositionInfo;
        private bool isPixelPositionDataDisplayed;
        private string fileName;
        private string displayName;
        private bool areViewerSettingsLoaded;
    }
}
