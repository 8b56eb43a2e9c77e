using Newtonsoft.Json.Linq;
using TeltaTec.Scripting;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.filter;
using calnera.analysisui;
using calnera.analysisui.actions;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.analysisui.scripting;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.units;
using calnera.analysis.utils;

namespace calnera.browser.analysis.scripting
{
    /// <summary>
    /// Represents a pipeline in the analysis framework. <para />
    /// An analysis pipeline consists of several operations connected together to
    /// solve a pre-processing, segmentation, tracking or a segment modification problem. <para />
    /// It is assigned to a document, but can be exported to a file to be used in
    /// another document. See the <see cref="Document"/> class for more pipeline management functions, e.g. to import a pipeline from a file.
    /// Note that you can only modify an active pipeline. Any calls to inactive pipelines may lead to problems.
    /// </summary> 
    [ScriptingType("calnera_analysis.Pipeline")]
    [ScriptingDoc("Represents a pipeline in the analysis framework.\nAn analysis pipeline consists of several operations connected together to solve a pre-processing, segmentation, tracking or a segment modification problem.\nIt is assigned to a document, but can be exported to a file to be used in another document. See the calnera_core.Document class for more pipeline management functions, e.g. to import a pipeline from a file. Note that you can only modify an active pipeline. Any calls to inactive pipelines may lead to problems.")]
    public class PyPipeline
    {
        /// <summary>
        /// Held rather than readonly only by convention; the experiment is always looked up through
        /// this document, so every call reflects the document's current analysis state.
        /// </summary>
        private Document document;
        private readonly PipelineDescriptor pipelineDescriptor;

        public PipelineDescriptor PipelineDescriptor
        {
            [ScriptingIgnore]
            get { return pipelineDescriptor; }
        }

        [ScriptingIgnore]
        public PyPipeline(PipelineDescriptor pipelineDescriptor, Document doc)
        {
            this.pipelineDescriptor = pipelineDescriptor;
            document = doc;
        }

        /// <summary>
        /// Equality is decided by the descriptor alone, so two wrappers created separately for the
        /// same pipeline compare equal.
        /// </summary>
        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            PyPipeline objPipeline = obj as PyPipeline;
            return objPipeline != null && objPipeline.PipelineDescriptor.Equals(PipelineDescriptor);
        }

        /// <summary>
        /// Uses object identity, so two equal wrappers can give different hash codes; hashed
        /// collections will not treat them as duplicates.
        /// </summary>
        [ScriptingIgnore]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Every public member goes through here, so a closed analysis UI or a document without an
        /// experiment raises an error before any pipeline access.
        /// </summary>
        [ScriptingIgnore]
        private Experiment GetExperiment()
        {
            IExperimentAdapter experimentAdapter = PipelineService.GetExperimentAdapter(document);
            if (experimentAdapter == null)
            {
                throw new System.Exception("The analysis ui needs to be open.");
            }
            Experiment experiment = experimentAdapter.Experiment;
            if (experiment == null)
            {
                throw new System.Exception("No active pipeline set.");
            }
            return experiment;
        }

        /// <summary>
        /// Returns True if this is the active pipeline.
        /// There cannot be more than one active pipeline in a document at the same time.
        /// 
        /// :return: True if this pipeline is active, False otherwise.
        /// </summary>
        [ScriptingDoc("Returns True if this is the active pipeline. There cannot be more than one active pipeline in a document at the same time.\r\n\r\n:return: True if this pipeline is active, False otherwise.")]
        public bool is_active()
        {
            // Compared by reference with ==, not Equals, so only the same descriptor instance
            // counts as active.
            return GetExperiment().PipelineDescriptor == PipelineDescriptor;
        }

        /// <summary>
        /// Returns the pipeline's id, which is its unique identifier. While multiple
        /// pipelines can have the same name, its ID is unique in a document.
        /// 
        /// :return: The pipeline id.
        /// </summary>
        [ScriptingDoc("Returns the pipeline's id, which is its unique identifier. While multiple pipelines can have the same name, its ID is unique in a document.\r\n\r\n:return: The pipeline id.")]
        public string get_id()
        {
            return PipelineDescriptor.PipelineId.ToString();
        }

        /// <summary>
        /// Returns the pipeline's name.
        /// 
        /// :return: The name of the pipeline.
        /// </summary>
        [ScriptingDoc("Returns the pipeline's name.\r\n\r\n:return: The name of the pipeline.")]
        public string get_name()
        {
            return PipelineDescriptor.Name;
        }

        /// <summary>
        /// Sets the pipeline's name.
        /// 
        /// :param name: The new pipeline name.
        /// </summary>
        [ScriptingDoc("Sets the pipeline's name.\r\n\r\n:param name: The new pipeline name.")]
        public void set_name(string name)
        {
            PipelineDescriptor.Name = name;
        }

        /// <summary>
        /// Adds an operation to a pipeline at the end of the category it belongs to.
        /// 
        /// :param descriptor: Operation descriptor of the operation to add.
        /// :return: The added operation
        /// </summary>
        [ScriptingDoc("Adds an operation to a pipeline at the end of the category it belongs to.\r\n\r\n:param descriptor: Operation descriptor of the operation to add.\r\n:return: The added operation")]
        public PyOperation add_operation(PyOperationDescriptor descriptor)
        {
            // Checked first because the experiment always works on the active pipeline; without
            // this, an inactive wrapper would silently edit another pipeline.
            if (!is_active())
            {
                throw new ArgumentException("The pipeline you are currently trying to edit is not the active pipeline.");
            }
            Experiment experiment = GetExperiment();
            // Returns the absolute index in the whole pipeline where the operation landed, or -1
            // on failure.
            int num = AnalysisCommands.AddOperation(experiment, descriptor.Descriptor);
            if (num == -1)
            {
                throw new System.Exception("Could not append operation to pipeline.");
            }
            // Index num is the absolute position returned above, so Items[num] is the new
            // operation.
            return new PyOperation(experiment.Pipeline.Items[num]);
        }

        /// <summary>
        /// Removes an operation from a pipeline.
        /// 
        /// :param operation: The operation to be removed.
        /// </summary>
        [ScriptingDoc("Removes an operation from a pipeline.\r\n\r\n:param operation: The operation to be removed.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use remove_operation instead!")]
        public void delete_operation(PyOperation operation)
        {
            remove_operation(operation);
        }

        [ScriptingDoc("Removes an operation from a pipeline.\r\n\r\n:param operation: The operation to be removed.")]
        public void remove_operation(PyOperation operation)
        {
            // Built-in operations such as Input ROI are refused here before any lookup.
            if (!operation.Operation.OperationDescriptor.IsUserOperation)
            {
                throw new ArgumentException("Cannot remove operation " + operation.get_name() + ".");
            }
            Experiment experiment = GetExperiment();
            // Not checked for -1 here; an operation from another pipeline is passed on as -1 and
            // left to DeleteOperator to reject.
            int index = experiment.Pipeline.IndexOf(operation.Operation);
            if (!AnalysisCommands.DeleteOperator(experiment, index))
            {
                throw new System.Exception("Could not remove operation '" + operation.get_name() + "'.");
            }
        }

        /// <summary>
        /// Exports this pipeline to a file. An error occurs, if the pipeline is not active.
        /// 
        /// :param filename: The file which to save the pipeline to. You can use either '/' or '\\' as the path separator.
        /// :param overwrite: Determines whether to overwrite an existing file. Default is False.
        /// </summary>
        [ScriptingDoc("Exports this pipeline to a file. An error occurs, if the pipeline is not active.\r\n\r\n:param filename: The file which to save the pipeline to. You can use either '/' or '\\\\' as the path separator.\r\n:param overwrite: Determines whether to overwrite an existing file. Default is False.")]
        public void export(string filename, bool overwrite = false)
        {
            // Called first so a closed UI or missing experiment fails before any file check.
            Experiment experiment = GetExperiment();
            // A bare file name gives an empty directory, which Directory.Exists reports as
            // missing, so a directory part is required.
            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                throw new System.Exception("Could not export pipeline - path does not exist.");
            }
            if (File.Exists(filename) && !overwrite)
            {
                throw new System.Exception("Could not export pipeline - file already exists.");
            }
            // text carries the failure reason and is appended to the error.
            if (!PipelineActions.SavePipelineToFile(filename, experiment.Pipeline, out string text))
            {
                throw new System.Exception("Could not export pipeline. " + text);
            }
        }

        /// <summary>
        /// Returns a pipeline's active operation. If there is no active operation in the pipeline, None is returned. An error occurs, if the pipeline is not active.
        /// 
        /// :return: The active operation or None
        /// </summary>
        [ScriptingDoc("Returns a pipeline's active operation. If there is no active operation in the pipeline, None is returned. An error occurs, if the pipeline is not active.\r\n\r\n:return: The active operation or None")]
        public PyOperation get_active_operation()
        {
            Experiment experiment = GetExperiment();
            if (experiment.Pipeline.ActiveOperation == null)
            {
                return null;
            }
            return new PyOperation(experiment.Pipeline.ActiveOperation);
        }

        /// <summary>
        /// Returns the number of operations in the pipeline. An error occurs, if the pipeline is not active.
        /// 
        /// :return: Number of operations in this pipeline.
        /// </summary>
        [ScriptingDoc("Returns the number of operations in the pipeline. An error occurs, if the pipeline is not active.\r\n\r\n:return: Number of operations in this pipeline.")]
        public int get_operation_count()
        {
            return GetExperiment().Pipeline.Count;
        }

        /// <summary>
        /// Returns all operations in this pipeline. An error occurs if the pipeline is not active.
        /// 
        /// :return: List of all operations in this pipeline.
        /// </summary>
        [ScriptingDoc("Returns all operations in this pipeline. An error occurs if the pipeline is not active.\r\n\r\n:return: List of all operations in this pipeline.")]
        public PyOperation[] get_operations()
        {
            Experiment experiment = GetExperiment();
            List<PyOperation> list = new List<PyOperation>();
            foreach (OperationAdapter item in experiment.Pipeline.Items)
            {
                list.Add(new PyOperation(item));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the operation which was previously run.
        /// If there is no active operation or the active operation is the first in the pipeline,
        /// None is returned. An error occurs if the pipeline is not active.
        /// 
        /// :return: Operation previously performed, or None.
        /// </summary>
        [ScriptingDoc("Returns the operation which was previously run. If there is no active operation or the active operation is the first in the pipeline, None is returned. An error occurs if the pipeline is not active.\r\n\r\n:return: Operation previously performed, or None.")]
        public PyOperation get_previous_operation()
        {
            Experiment experiment = GetExperiment();
            // Covers both no active operation and the active one being first, since neither has a
            // predecessor.
            if (experiment.Pipeline.ActiveOperationIndex <= 0)
            {
                return null;
            }
            return new PyOperation(experiment.Pipeline.Items[experiment.Pipeline.ActiveOperationIndex - 1]);
        }

        /// <summary>
        /// Returns the 'Input ROI' operation. This operation defines the region of interest for the entire pipeline.
        /// 
        /// :return: The 'input ROI' operation for this pipeline, or None.
        /// </summary>
        [ScriptingDoc("Returns the 'Input ROI' operation. This operation defines the region of interest for the entire pipeline.\r\n\r\n:return: The 'input ROI' operation for this pipeline, or None.")]
        public PyOperation get_roi()
        {
            // Matched by descriptor identifier, and only the first match is returned.
            OperationAdapter operationAdapter = GetExperiment().Pipeline.Items.FirstOrDefault((OperationAdapter op) => op.OperationDescriptor.Identifier == "calnera.analysis.selection");
            if (operationAdapter == null)
            {
                return null;
            }
            return new PyOperation(operationAdapter);
        }

        /// <summary>
        /// Returns the 'Result Storages' operation or None, if no voxel storage is present in the current pipeline.
        /// 
        /// :return: The 'Result Storages' operation for this pipeline, or None.
        /// </summary>
        [ScriptingDoc("Returns the 'Result Storages' operation or None, if no voxel storage is present in the current pipeline.\r\n\r\n:return: The 'Result Storages' operation for this pipeline, or None.")]
        public PyOperation get_result_storages()
        {
            OperationAdapter operationAdapter = GetExperiment().Pipeline.Items.FirstOrDefault((OperationAdapter op) => op.OperationDescriptor.Identifier == "calnera.analysis.voxelresult");
            if (operationAdapter == null)
            {
                return null;
            }
            return new PyOperation(operationAdapter);
        }

        /// <summary>
        /// Returns the 'Store Objects' operation or None, if no store objects operation is present in the current pipeline. 
        /// 
        /// :return: The 'Store Objects' operation or None.
        /// </summary>
        [ScriptingDoc("Returns the 'Store Objects' operation or None, if no store objects operation is present in the current pipeline.\r\n\r\n:return: The 'Store Objects' operation or None.")]
        public PyOperation get_store_objects()
        {
            OperationAdapter operationAdapter = GetExperiment().Pipeline.Items.FirstOrDefault((OperationAdapter op) => op.OperationDescriptor.Identifier == "calnera.analysis.store.StoreObjects");
            if (operationAdapter == null)
            {
                return null;
            }
            return new PyOperation(operationAdapter);
        }

        /// <summary>
        /// Inserts an operation into this pipeline at a specific position, relative for its category. The 
        /// index must be between 0 and the number of operations already existing in the operation's category, 
        /// excluding already executed operations. An error occurs in case of a problem.
        /// 
        /// :param descriptor: Operation descriptor for the operation to create and insert.
        /// :param index: Position where to insert the new operation, regarding its specified category.
        /// :return: New operation that has been inserted at the position.
        /// </summary>
        [ScriptingDoc("Inserts an operation into this pipeline at a specific position, relative for its category. The index must be between 0 and the number of operations already existing in the operation's category, excluding already executed operations. An error occurs in case of a problem.\r\n\r\n:param descriptor: Operation descriptor for the operation to create and insert.\r\n:param index: Position where to insert the new operation, regarding its specified category.\r\n:return: New operation that has been inserted at the position.")]
        public PyOperation insert_operation(PyOperationDescriptor descriptor, int index)
        {
            if (!is_active())
            {
                throw new ArgumentException("The pipeline you are currently trying to edit is not the active pipeline.");
            }
            Experiment experiment = GetExperiment();
            // First and Last are category-relative bounds, both inclusive, as the error message
            // states.
            PipelineInsertRange insertRange = experiment.Pipeline.GetInsertRange(descriptor.Descriptor);
            if (index < insertRange.First || index > insertRange.Last)
            {
                throw new ArgumentException("The index for the operation to be added is invalid. Valid indices must lie between (including) " + insertRange.First + " and " + insertRange.Last);
            }
            // Here the index is category-relative, yet Items[index] below reads the absolute
            // pipeline index; the two agree only when that category begins at position 0.
            if (!AnalysisCommands.AddOperation(experiment, descriptor.Descriptor, index))
            {
                throw new System.Exception("Could not add operation to pipeline.");
            }
            return new PyOperation(experiment.Pipeline.Items[index]);
        }

        /// <summary>
        /// Executes all pipeline operations, beginning with the active operation. An error occurs, if the pipeline is not active.
        /// </summary>
        [ScriptingDoc("Executes all pipeline operations, beginning with the active operation. An error occurs, if the pipeline is not active.")]
        public void run_all()
        {
            Experiment experiment = GetExperiment();
            AsyncPipelineRunner pipelineRunner = experiment.PipelineRunner;
            CancellationToken token = ScriptingSupport.Instance.ScriptRunner.Token;
            PipelineRunnerProxy.RunAndWait(pipelineRunner, runSingleStep: false, token);
            // Reaching the last operation counts as success; stopping earlier means an operation
            // failed or was cancelled, and its last result message is reported.
            if (experiment.Pipeline.ActiveOperationIndex < experiment.Pipeline.Count - 1)
            {
                throw new System.Exception(experiment.Pipeline.ActiveOperation.Name + ": " + experiment.Pipeline.ActiveOperation.LastResult.Message);
            }
        }

        /// <summary>
        /// Executes only the currently active operation of a pipeline. An error occurs, if the pipeline is not active.
        /// </summary>
        [ScriptingDoc("Executes only the currently active operation of a pipeline. An error occurs, if the pipeline is not active.")]
        public void run_next()
        {
            Experiment experiment = GetExperiment();
            AsyncPipelineRunner pipelineRunner = experiment.PipelineRunner;
            CancellationToken token = ScriptingSupport.Instance.ScriptRunner.Token;
            int activeOperationIndex = experiment.Pipeline.ActiveOperationIndex;
            // Already at the last operation there is nothing to run, so the call returns quietly
            // without error.
            if (activeOperationIndex == experiment.Pipeline.Count - 1)
            {
                return;
            }
            PipelineRunnerProxy.RunAndWait(pipelineRunner, runSingleStep: true, token);
            int activeOperationIndex2 = experiment.Pipeline.ActiveOperationIndex;
            // An unchanged index after a single step is the only failure signal, since RunAndWait
            // returns nothing.
            if (activeOperationIndex == activeOperationIndex2)
            {
                throw new System.Exception("Error while running operation or cancelled externally");
            }
        }

        /// <summary>
        /// Reverts the pipeline to the Input ROI operation, undoing all modifications and computations. An
        /// error occurs, if the pipeline is not active. This call is ignored, if there is nothing to undo.
        /// </summary>
        [ScriptingDoc("Reverts the pipeline to the Input ROI operation, undoing all modifications and computations. An error occurs, if the pipeline is not active. This call is ignored, if there is nothing to undo.")]
        public void undo_all()
        {
            Experiment experiment = GetExperiment();
            int activeOperationIndex = experiment.Pipeline.ActiveOperationIndex;
            if (activeOperationIndex != 0)
            {
                // Undoes exactly activeOperationIndex steps so the pipeline returns to index 0,
                // for example 3 steps from index 3.
                experiment.PipelineRunner.UndoN(activeOperationIndex);
                if (experiment.Pipeline.ActiveOperationIndex != 0)
                {
                    throw new System.Exception("Error while trying to execute undo on active pipeline.");
                }
            }
        }

        /// <summary>
        /// Reverts to the previous operation, undoing modifications and computations made by the previous operation. 
        /// An error occurs, if the pipeline is not active. This call is ignored, if there is nothing to undo.
        /// </summary>
        [ScriptingDoc("Reverts to the previous operation, undoing modifications and computations made by the previous operation. An error occurs, if the pipeline is not active. This call is ignored, if there is nothing to undo.")]
        public void undo_previous()
        {
            Experiment experiment = GetExperiment();
            int activeOperationIndex = experiment.Pipeline.ActiveOperationIndex;
            if (activeOperationIndex != 0)
            {
                experiment.PipelineRunner.Undo();
                // An unchanged index means the undo did not take effect.
                if (activeOperationIndex == experiment.Pipeline.ActiveOperationIndex)
                {
                    throw new System.Exception("Error while undo operation");
                }
            }
        }
    }
}
