/*
 * Declares the request, response and event bodies exchanged with the debug adapter as nested
 * classes of one static class, plus a reflection-based registry over them. GetMessages scans the
 * nested types and maps each request's Command constant and each event's Name constant to its
 * type. Adding a message therefore means adding a nested class with that constant. Requests
 * deriving from RequestBody<T> name the body type expected in their reply, while the others carry
 * no such type. Field names follow the protocol's camelCase spelling.
 */
using System;
using System.Collections.Generic;
using calnera.scripting.ipc.debugadapterprotocol.transport;

// NOTE: Documentation can be found here https://microsoft.github.io/debug-adapter-protocol/overview
namespace calnera.scripting.ipc.debugadapterprotocol;

internal static class DAPMessages {
    /// <summary>
    /// Type.GetNestedTypes without flags returns only public nested types, so a private message
    /// class would be missed. Requests and events share one dictionary, so a command string equal
    /// to an event name throws just like two requests with the same command. GetRawConstantValue
    /// works only on const fields, so a static readonly Command would throw here. Nested types that
    /// are neither request nor event bodies are skipped, unless they derive from ProtocolMessage,
    /// which is refused.
    /// </summary>
    public static Dictionary<string, Type> GetMessages() {
        var foundMessages = new Dictionary<string, Type>();
        foreach (var bodyType in typeof(DAPMessages).GetNestedTypes()) {
            if (typeof(RequestBody).IsAssignableFrom(bodyType)) {
                // A request body without a public static Command field is left out of the map
                // without any error.
                var commandFieldInfo = bodyType.GetField("Command");
                if (commandFieldInfo != null && commandFieldInfo.IsStatic) {
                    var command = (string)commandFieldInfo.GetRawConstantValue();

                    if (foundMessages.TryGetValue(command, out Type? currentAssociatedType)) {
                        throw new ArgumentException($"Key '{command}' already used by {currentAssociatedType} and now {bodyType}");
                    }
                    foundMessages.Add(command, bodyType);                        
                }
            } else if (typeof(EventBody).IsAssignableFrom(bodyType)) {
                var eventNameFieldInfo = bodyType.GetField("Name");
                if (eventNameFieldInfo != null && eventNameFieldInfo.IsStatic) {
                    var eventName = (string)eventNameFieldInfo.GetRawConstantValue();

                    if (foundMessages.TryGetValue(eventName, out Type? currentAssociatedType)) {
                        throw new ArgumentException($"Key '{eventName}' already used by {currentAssociatedType} and now {bodyType}");
                    }
                    foundMessages.Add(eventName, bodyType);                        
                }
            } else if (typeof(ProtocolMessage).IsAssignableFrom(bodyType)) {
                throw new ArgumentException($"Type {bodyType} must not be declared here, only body and helper classes are OK");
            }
        }
        return foundMessages;
    }

    /// <summary>
    /// Sent first in the handshake, this request carries no fields, only its command.
    /// </summary>
    public sealed class PydevdAuthorizeRequest : RequestBody {
        public const string Command = "pydevdAuthorize";

        public override string CommandForSending => Command;
    }
    /// <summary>
    /// Sent after launch with the ideOS string and the multiThreadsSingleNotification flag.
    /// </summary>
    public sealed class SetDebuggerPropertyRequest : RequestBody {
        public const string Command = "setDebuggerProperty";
        public string ideOS;
        public bool multiThreadsSingleNotification;


        public override string CommandForSending => Command;
    }

    /// <summary>
    /// The boolean flags describe the client. DAPConnection sends 1-based lines and columns and
    /// "path" as the path format.
    /// </summary>
    public sealed class InitializeRequest : RequestBody<InitializeResponse> {
        public const string Command = "initialize";

        public string adapterID;
        public string clientID;
        public string clientName;
        public bool columnsStartAt1;
        public bool linesStartAt1;
        public string locale;
        public string pathFormat;
        public bool supportsInvalidatedEvent;
        public bool supportsProgressReporting;
        public bool supportsRunInTerminalRequest;
        public bool supportsVariablePaging;
        public bool supportsVariableType;

        public override string CommandForSending => Command;
    }
    /// <summary>
    /// The one capability read from the reply decides whether configurationDone is sent during the
    /// handshake.
    /// </summary>
    public sealed class InitializeResponse : ResponseBody {
        public bool supportsConfigurationDoneRequest;
    }
    public sealed class LaunchRequest : RequestBody {
        public const string Command = "launch";
        public bool noDebug;

        public override string CommandForSending => Command;
    }
    public sealed class ConfigurationDoneRequest : RequestBody {
        public const string Command = "configurationDone";

        public override string CommandForSending => Command;
    }
    /// <summary>
    /// Each entry in breakpoints holds a 1-based line, and source names the file by full path and
    /// file name.
    /// </summary>
    public sealed class SetBreakpointsRequest : RequestBody<SetBreakpointsResponse> {
        public const string Command = "setBreakpoints";
        public DAPStructures.Source source;
        public DAPStructures.SourceBreakpoint[] breakpoints;
        public int[] lines;
        public bool sourceModified;

        public override string CommandForSending => Command;
    }
    public sealed class SetBreakpointsResponse : ResponseBody {
        public DAPStructures.BreakPoint[] breakpoints;
    }
    /// <summary>
    /// threadId is a string so that "*" can be sent. The reply's allThreadsContinued is nullable,
    /// so an absent flag stays null.
    /// </summary>
    public sealed class ContinueRequest : RequestBody<ContinueResponse> {
        public const string Command = "continue";
        public string threadId;

        public override string CommandForSending => Command;
    }

    public sealed class ContinueResponse : ResponseBody {
        public bool? allThreadsContinued;
    }
    public sealed class PauseRequest : RequestBody {
        public const string Command = "pause";
        public string threadId;

        public override string CommandForSending => Command;
    }

    /// <summary>
    /// The step requests address one thread by its numeric id.
    /// </summary>
    public sealed class NextRequest : RequestBody {
        public const string Command = "next";
        public int threadId;

        public override string CommandForSending => Command;
    }

    public sealed class StepInRequest : RequestBody {
        public const string Command = "stepIn";
        public int threadId;

        public override string CommandForSending => Command;
    }

    public sealed class StepOutRequest : RequestBody {
        public const string Command = "stepOut";
        public int threadId;

        public override string CommandForSending => Command;
    }

    public sealed class ThreadsRequest : RequestBody<ThreadsResponse> {
        public const string Command = "threads";

        public override string CommandForSending => Command;
    }

    public sealed class ThreadsResponse : ResponseBody {
        public DAPStructures.Thread[] threads;
    }

    /// <summary>
    /// QueryFullState sends startFrame 0 and levels 1, asking only for the top frame.
    /// </summary>
    public sealed class StackTraceRequest : RequestBody<StackTraceResponse> {
        public const string Command = "stackTrace";

        public int threadId;
        public int startFrame;
        public int levels;

        public override string CommandForSending => Command;
    }

    public sealed class StackTraceResponse : ResponseBody {
        public DAPStructures.StackFrame[] stackFrames;
        public int totalFrames;
    }

    public sealed class ScopesRequest : RequestBody<ScopesResponse> {
        public const string Command = "scopes";

        public int frameId;

        public override string CommandForSending => Command;
    }

    public sealed class ScopesResponse : ResponseBody {
        public DAPStructures.Scope[] scopes;
    }

    /// <summary>
    /// variablesReference comes from a scope, and in a returned variable a zero value means it has
    /// no children.
    /// </summary>
    public sealed class VariablesRequest : RequestBody<VariablesResponse> {
        public const string Command = "variables";

        public int variablesReference;

        public override string CommandForSending => Command;
    }

    public sealed class VariablesResponse : ResponseBody {
        public DAPStructures.Variable[] variables;
    }
    /// <summary>
    /// frameId is nullable so an evaluation without a frame can be sent, and the caller sets
    /// context to "watch".
    /// </summary>
    public sealed class EvaluateRequest : RequestBody<EvaluateResponse> {
        public const string Command = "evaluate";

        public string expression;
        public int? frameId;
        public string context;

        public override string CommandForSending => Command;
    }

    public sealed class EvaluateResponse : ResponseBody {
        public string result;
        public string type;
        public int variablesReference;
    }

    /// <summary>
    /// Event bodies are keyed by their Name constant, which must not match any request's Command.
    /// </summary>
    public sealed class InitializedEvent : EventBody {
        public const string Name = "initialized";
    }

    /// <summary>
    /// reason and allThreadsStopped are passed on in DebuggeeStopped.
    /// </summary>
    public sealed class StoppedEvent : EventBody {
        public const string Name = "stopped";

        public string reason;
        public bool allThreadsStopped;
    }
    public sealed class ContinuedEvent : EventBody {
        public const string Name = "continued";

        public int threadId;
        public bool allThreadsStopped;
    }
    /// <summary>
    /// Receiving this event makes DAPConnection mark the upcoming disconnect as expected.
    /// </summary>
    public sealed class TerminatedEvent : EventBody {
        public const string Name = "terminated";

        public int threadId;
        public bool allThreadsStopped;
    }
}
