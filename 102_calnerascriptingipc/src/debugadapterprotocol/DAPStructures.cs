// Contains structures from https://microsoft.github.io/debug-adapter-protocol/specification

namespace calnera.scripting.ipc.debugadapterprotocol {

    /// <summary>
    /// Plain data holders shaped like debug adapter protocol objects; they carry public fields only
    /// and no logic.
    /// </summary>
    public static class DAPStructures {

        /// <summary>
        /// verified is false when the breakpoint could not be placed.
        /// </summary>
        public sealed class BreakPoint {
            public bool verified;
            public Source source;
        }

        public sealed class Source {
            public string name;
            public string path;
        }

        public sealed class SourceBreakpoint {
            public int line;
        }

        public sealed class Thread {
            public int id;
            public string name;
        }

        /// <summary>
        /// StackFrame, Scope and Variable are not sealed, unlike the classes above.
        /// </summary>
        public class StackFrame {
            public int id;
            public string name;
            public int line;
            public int column;
            public Source source;
        }

        public class Scope {
            public string name;
            /// <summary>
            /// Zero means the scope has no children; a positive value is the handle a client sends
            /// back to fetch its variables.
            /// </summary>
            public int variablesReference;
            public bool expensive;
            public string presentationHint;
        }

        public class Variable {
            public string name;
            public string value;
            public string type;
            public int variablesReference;
        }
    }
}
