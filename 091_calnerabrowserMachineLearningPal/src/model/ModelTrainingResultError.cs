/*
 * Immutable result of a training attempt: an error kind with a short message and an optional long
 * one. The private constructor forces creation through the factories, which pick the kind.
 * SimpleError and SimpleWarning leave the long message empty, and NoError is a single shared
 * instance.
 */
using calnera.analysis.classifier;
using System;

namespace calnera.browser.MachineLearningPalette.model
{
    public class ModelTrainingResultError
    {       
        public ClassifierTrainingErrorType Type { get; }
        public string ErrorMessageShort { get; }
        public string ErrorMessageLong { get; }

        private ModelTrainingResultError(ClassifierTrainingErrorType type, string errorMessageShort, string errorMessageLong)
        {
            Type = type;
            ErrorMessageShort = errorMessageShort;
            ErrorMessageLong = errorMessageLong;
        }

        public static ModelTrainingResultError SimpleError(string shortMsg)
        {
            return new ModelTrainingResultError(ClassifierTrainingErrorType.SimpleError, shortMsg,string.Empty);
        }

        /// <summary>
        /// Only this factory fills the long message, which the training executor shows in a message
        /// box.
        /// </summary>
        public static ModelTrainingResultError ComplexError(string shortMsg, string longerMsg)
        {
            return new ModelTrainingResultError(ClassifierTrainingErrorType.ErrorWithMessageBox, shortMsg, longerMsg);

        }

        public static ModelTrainingResultError SimpleWarning(string shortMsg)
        {
            return new ModelTrainingResultError(ClassifierTrainingErrorType.Warning, shortMsg, string.Empty);
        }

        /// <summary>
        /// Shared instance with both messages empty; its properties are get-only, so no caller can
        /// alter it.
        /// </summary>
        public static readonly ModelTrainingResultError NoError = new ModelTrainingResultError(ClassifierTrainingErrorType.NoError, string.Empty, string.Empty);

    }
}
