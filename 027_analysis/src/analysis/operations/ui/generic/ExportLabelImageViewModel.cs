/*
 * Edits the settings of an ExportLabelImageOperation through five property models: the input
 * ports, the file format, the file path, the conversion mode and skip-empty-planes. Changes are
 * copied both ways. Each model's PropertyChanged handler writes the new value into the operation,
 * and OperationChanged pushes the operation's values back into the models. FormatChanged ties
 * three settings together: a format change toggles skip-empty-planes and rewrites the extension of
 * the file path. InitializeProperties must run in the constructor before any operation change is
 * reflected, because OperationChanged and FormatChanged use the models it creates.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.utils;
using calnera.analysisoperations.labelimage;
using static calnera.Browser;
using calnera.browser.runtime;
using calnera.ImageExport;
using calnera.ObjectLabelImageConversion;
using analysis.operations.ui.Resources;

namespace analysis.operations.ui.generic
{
    internal class ExportLabelImageViewModel : GenericViewModelBase<ExportLabelImageOperation>
    {
        #region Fields

        /// <summary>
        /// Receives every property model in InitializeProperties and is exposed as ToolModel; it is
        /// disposed with the view model.
        /// </summary>
        private readonly ToolsAdapter m_toolsAdapter;
        private InputAdapter m_inputAdapter;
        private MultipleOptionsPropertyModel<InputIdentifier> m_inputs;
        private OptionsPropertyModel<FileFormat> m_format;
        private FilePropertyModel m_filePath;
        private OptionsPropertyModel<ConversionMode> m_mode;
        private BooleanPropertyModel m_skipEmptyPlanes;

        /// <summary>
        /// Index order matters: the first entry takes the first operation format and the second the
        /// next. GetFilterForFileFormat falls back to the same second format.
        /// </summary>
        private static readonly OptionItem<FileFormat>[] FormatItems = {
            new OptionItem<FileFormat>
            {
                Name = ResourceStrings.ExportLabelImage_Format_OmeTiff,
                Value = ExportLabelImageOperation.FileFormats.First(),
            },
            new OptionItem<FileFormat>
            {
                Name = ResourceStrings.ExportLabelImage_Format_MultipleTiff,
                Value = ExportLabelImageOperation.FileFormats.ElementAt(1),
            },
        };

        private static readonly OptionItem<ConversionMode>[] ModeItems = {
            new OptionItem<ConversionMode>
            {
                Name = ResourceStrings.ExportLabelImage_Mode_Masks,
                Value = ConversionMode.MaskImage,
            },
            new OptionItem<ConversionMode>
            {
                Name = ResourceStrings.ExportLabelImage_Mode_Labels,
                Value = ConversionMode.LabeledImage,
            },
        };

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportLabelImageViewModel"/> class.
        /// </summary>
        /// <param name="experiment">The experiment.</param>
        /// <param name="operation">The operation.</param>
        public ExportLabelImageViewModel(Experiment experiment, ExportLabelImageOperation operation)
            : base(experiment, operation)
        {
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
        }

        /// <summary>
        /// Disposes both adapters after the base cleanup; the null checks cover disposal of a
        /// partly built instance.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_toolsAdapter?.Dispose();
            m_inputAdapter?.Dispose();
        }

        #endregion Ctor

        #region GenericViewModelBase implementation

        public override IToolsViewModel ToolModel => m_toolsAdapter;


        public override void InitializeOperation()
        {
            // Connects the primary input port first, then fills in a default file path only when
            // none is set.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.GetPrimaryInputPort());
            if (string.IsNullOrWhiteSpace(Operation.FilePath))
            {
                try
                {
                    // Builds the default path from the experiment's document, the results location
                    // and the extension of the matching format, or of the first format. If
                    // resolving throws, the exception is dropped and FilePath stays blank.
                    Operation.FilePath = LocationService.ResolveDocumentRelatedFilePath(Experiment?.SourceDocument, KnownPaths.Results, FormatItems.FindMatchingOrFirst(Operation.FileFormat).Value.Extension, ResourceStrings.ExportLabelImage_FilePath_DefaultPostfix);                }
                catch { }
            }
        }

        /// <inheritdoc/>
        protected override void OperationChanged(string propertyName)
        {
            // Pushes the operation's state back into the models. Assigning a model value can fire
            // its handler, which writes the same value back into the operation.
            m_inputAdapter.SelectedInputs = Operation.InputPorts[0].ObjectTags;
            m_format.SelectedTypedOption = FormatItems.FindMatchingOrFirst(Operation.FileFormat);
            // Runs after the format selection is set, so skip-empty-planes is enabled or disabled
            // and the path extension is rewritten before the path text is copied below.
            FormatChanged();
            m_filePath.ValueAsString = Operation.FilePath ?? string.Empty;
            m_filePath.Filter = GetFilterForFileFormat(Operation.FileFormat);
            m_mode.SelectedTypedOption = ModeItems.FindMatchingOrFirst(Operation.ConversionMode);
            m_skipEmptyPlanes.Value = Operation.SkipEmptyPlanes;
        }

        #endregion GenericViewModelBase implementation

        #region Methods

        /// <summary>
        /// Initializes all the properties with the operation.
        /// </summary>
        private void InitializeProperties()
        {
            m_inputs = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "InputPorts",
                Name = ResourceStrings.ExportLabelImage_Inputs_Label,
                OptionType = "Input",
                Description = ResourceStrings.ExportLabelImage_Inputs_Description
            };
            // Binds the first input port to the inputs model; later selections are written back
            // with SetConnection.
            m_inputAdapter = new InputAdapter(
                Operation.InputPorts[0],
                m_inputs)
            {
                SelectedInputs = Operation.InputPorts[0].ObjectTags
            };
            m_inputs.PropertyChanged += Update(
                nameof(m_inputs.SelectedTypedOptions), delegate
                {
                    Operation.InputPorts[0].SetConnection(m_inputAdapter.SelectedInputs);
                });

            m_format = new OptionsPropertyModel<FileFormat>
            {
                Id = "FileFormat",
                Name = ResourceStrings.ExportLabelImage_Format_Label,
                Description = ResourceStrings.ExportLabelImage_Format_Description,
                AvailableTypedOptions = FormatItems,
                SelectedTypedOption = FormatItems.FindMatchingOrFirst(Operation.FileFormat),
            };
            // This handler also uses m_filePath, which is assigned further down. That only works
            // because the delegate reads the field when a selection changes, not when it is
            // attached.
            m_format.PropertyChanged += Update(nameof(m_format.SelectedTypedOption),
                delegate
                {
                    Operation.FileFormat = m_format.SelectedTypedOption.Value;
                    m_filePath.Filter = GetFilterForFileFormat(Operation.FileFormat);
                    FormatChanged();
                });

            m_filePath = new FilePropertyModel
            {
                Id = "FilePath",
                Name = ResourceStrings.ExportLabelImage_FilePath_Label,
                Description = ResourceStrings.ExportLabelImage_FilePath_Description,
                Filter = GetFilterForFileFormat(Operation.FileFormat),
                DefaultPostfix = ResourceStrings.ExportLabelImage_FilePath_DefaultPostfix,
                Title = ResourceStrings.ExportLabelImage_FilePath_Title,
                IsExport = true,
                Document = Experiment.SourceDocument,
                ValueAsString = Operation.FilePath,
            };
            m_filePath.PropertyChanged += Update(nameof(m_filePath.ValueAsString),
                delegate
                {
                    Operation.FilePath = m_filePath.ValueAsString;
                });

            m_mode = new OptionsPropertyModel<ConversionMode>
            {
                Id = "ConversionMode",
                Name = ResourceStrings.ExportLabelImage_Mode_Label,
                Description = ResourceStrings.ExportLabelImage_Mode_Description,
                AvailableTypedOptions = ModeItems,
                SelectedTypedOption = ModeItems.FindMatchingOrFirst(Operation.ConversionMode),
            };
            // Listens for the mode model's SelectedTypedOption change; nameof yields only the
            // member name, so it matches that property.
            m_mode.PropertyChanged += Update(nameof(m_format.SelectedTypedOption),
                delegate
                {
                    Operation.ConversionMode = m_mode.SelectedTypedOption.Value;
                });

            m_skipEmptyPlanes = new BooleanPropertyModel
            {
                Id = "SkipEmptyPlanes",
                Name = ResourceStrings.ExportLabelImage_SkipEmptyPlanes_Label,
                Description = ResourceStrings.ExportLabelImage_SkipEmptyPlanes_Description,
                IsEnabled = Operation.FileFormat?.IsStructured == false,
                Value = Operation.SkipEmptyPlanes,
            };
            m_skipEmptyPlanes.PropertyChanged += Update(nameof(m_skipEmptyPlanes.Value),
                delegate
                {
                    Operation.SkipEmptyPlanes = m_skipEmptyPlanes.Value;
                });

            // The array order is the order the tools adapter receives the items.
            Items = new PropertyModelBase[]
            {
                m_inputs,
                m_format,
                m_filePath,
                m_mode,
                m_skipEmptyPlanes,
            };
            m_toolsAdapter.AddTools(Items);
        }

        /// <summary>
        /// Structured formats force skip-empty-planes off and lock it. The extension swap is
        /// skipped when the operation has no path.
        /// </summary>
        private void FormatChanged()
        {
            if (m_format?.SelectedTypedOption?.Value?.IsStructured == true)
            {
                m_skipEmptyPlanes.Value = false;
                m_skipEmptyPlanes.IsEnabled = false;
            }
            else
            {
                m_skipEmptyPlanes.IsEnabled = true;
            }

            if (string.IsNullOrEmpty(Operation.FilePath))
            {
                return;
            }

            // remove last extension
            string lastExtension = m_format.AvailableTypedOptions.Select(ff => "." + ff.Value.Extension)
                .OrderByDescending(e => e.Length)
                .FirstOrDefault(e => Operation.FilePath.EndsWith(e));
            string newExtension = "." + m_format?.SelectedTypedOption?.Value?.Extension;
            // When no known extension ends the path, Path.ChangeExtension replaces whatever
            // follows the last dot, so "out.png" becomes "out.d". It adds the extension when there
            // is none.
            if (lastExtension == null)
            {
                m_filePath.ValueAsString = Path.ChangeExtension(m_filePath.ValueAsString, newExtension);
                Operation.FilePath = Path.ChangeExtension(Operation.FilePath, newExtension);
            }
            else
            {
                string newPath = Operation.FilePath.Remove(Operation.FilePath.Length - lastExtension.Length);

                // Setting the model text may already write the path into the operation through its
                // handler; the next line sets it explicitly either way.
                m_filePath.ValueAsString = newPath + newExtension;
                Operation.FilePath = newPath + newExtension;
            }
        }

        private static string GetFilterForFileFormat(FileFormat format)
        {
            // A null format uses the second format. A format named N with extension E yields the
            // dialog filter "N (*.E)|*.E".
            format ??= ExportLabelImageOperation.FileFormats[1];
            return $"{format.Name} (*.{format.Extension})|*.{format.Extension}";
        }

        #endregion Methods
    }
}
