#pragma warning disable 1591

namespace calnera.scripting.ipc.codegenerator {
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Base class of the preprocessed text template PythonModuleTemplate: collects the written text
    /// and turns the values the template writes into text with the invariant culture.
    /// </summary>
    public class PythonModuleTemplateBase {
        private StringBuilder generationEnvironmentField;
        private ToStringInstanceHelper toStringHelperField = new ToStringInstanceHelper();

        protected StringBuilder GenerationEnvironment {
            get {
                if (this.generationEnvironmentField == null) {
                    this.generationEnvironmentField = new StringBuilder();
                }
                return this.generationEnvironmentField;
            }
            set {
                this.generationEnvironmentField = value;
            }
        }

        public void Write(string textToAppend) {
            if (string.IsNullOrEmpty(textToAppend)) {
                return;
            }
            this.GenerationEnvironment.Append(textToAppend);
        }

        public ToStringInstanceHelper ToStringHelper => this.toStringHelperField;

        public class ToStringInstanceHelper {
            private IFormatProvider formatProviderField = CultureInfo.InvariantCulture;

            public string ToStringWithCulture(object objectToConvert) {
                if (objectToConvert == null) {
                    throw new ArgumentNullException(nameof(objectToConvert));
                }
                Type t = objectToConvert.GetType();
                MethodInfo method = t.GetMethod("ToString", new Type[] { typeof(IFormatProvider) });
                if (method == null) {
                    return objectToConvert.ToString();
                }
                return (string)method.Invoke(objectToConvert, new object[] { this.formatProviderField });
            }
        }
    }
}
