/*
 * Contract for a vigra-side preview operation: its settings live in a VigraConfiguration, with
 * input channel ids and flags for auto-matching warnings and configuration auto-loading.
 */
using System.Collections.Concurrent;
// using calnera.analysis.operation;
// using calnera.analysis.operation.workflow;
// using ProcessingCore;
using calnera.ipl;
using calnera.analysis.preview;
// using calnera.version;
using calnera.analysis.core;
// using ImageCore;
using calnera.analysis.classifier.operation.vigra;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.operation.scikit;
using calnera.machinelearning.core;

namespace calnera.analysis.classifier.operation.vigra
{
    public interface IIlastikImageMLOperation : ISimplePreviewOperation
    {
        /// <summary>
        /// This property has a setter, so callers can replace the whole configuration object;
        /// IImageMLOperation instead exposes its configuration read-only.
        /// </summary>
        VigraConfiguration Configuration { get; set; }

        InputId[] Channels { get; set; }

        bool AutoMatchingWarning { get; set; }

        bool AutoLoadConfiguration { get; set; }
    }
}
