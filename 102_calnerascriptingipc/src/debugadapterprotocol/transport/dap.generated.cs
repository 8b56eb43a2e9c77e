/*
 * Defines the debug adapter protocol message model and the converter that picks a concrete .NET
 * type for each incoming JSON message. Every message is a ProtocolMessage with a seq and is a
 * request, an event or a response; the generic subclasses add typed arguments or a typed body. A
 * request body type links itself to its response body type by deriving from
 * RequestBody<TResponse>, so a response can be decoded by the name of the command it answers. The
 * converter reads the type field and looks up the command or event name in a supplied dictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace calnera.scripting.ipc.debugadapterprotocol.transport
{
    /// <summary> base class of any request or response </summary>
    abstract class ProtocolMessage
    {
        /// <summary> Sequence number (messages will be received in order) </summary>
        public int seq;
        /// <summary>Message type "request" or "response" </summary>
        public abstract string type { get; }
    }

    /// <summary> base request message (each concrete request is derived from this) </summary>
    class Request : ProtocolMessage
    {
        /// <summary>
        /// The converter switches on this same string, and the type property is serialized, so
        /// outgoing requests carry it.
        /// </summary>
        public const string Type = "request";
        public override string type => Type;

        /// <summary> The command to execute </summary>
        public string command;
    }

    /// <summary> specialized request message including typed arguments </summary>
    class Request<T> : Request where T : RequestBody
    {
        /// <summary>Body of the response/request</summary>
        public T arguments;
    }

    /// <summary>
    /// Event carrying only its name; the converter falls back to it when the event name has no
    /// registered EventBody type.
    /// </summary>
    class EventBase : ProtocolMessage
    {
        public const string Type = "event";

        public override string type => Type;

        /// <summary> Type of event (derived from EventBody) </summary>
        public string @event;
    }

    class Event<T> : EventBase where T : EventBody
    {
        /// <summary>Body of the response/request</summary>
        public T body;
    }

    /// <summary> base response message (each concrete response is derived from this) </summary>
    class Response : ProtocolMessage
    {
        public const string Type = "response";
        public override string type => Type;

        /// <summary> sequence number of associated request </summary>
        public int request_seq;

        /// <summary> command of the associated request </summary>
        public string command;

        /// <summary> indicatation wether the request was executed successfully </summary>
        public bool success;

        /// <summary> error message </summary>
        public string message;
    }

    /// <summary> specialized response message including typed body - you can inherit this class if you need to add more fields the the protocol specified response </summary>
    class Response<T> : Response where T : ResponseBody
    {
        /// <summary>Body of the response/request</summary>
        public T body;
    }

    /// <summary> base request message </summary>
    abstract class RequestBody
    {
        /// <summary> Command reported with this request </summary>
        [JsonIgnore]
        public abstract string CommandForSending { get; }
    }

    /// <summary> base request message class providing type info so sender can detect response type based on sent request type </summary>
    abstract class RequestBody<T> : RequestBody where T : ResponseBody
    {

    }

    /// <summary> base response message </summary>
    abstract class ResponseBody
    {
    }

    class ErrorResponseBody : ResponseBody
    {
        public string error;
    }

    /// <summary> base event </summary>
    abstract class EventBody
    {
    }

    /// <summary> JSON converter that does not convert but extracts the message types from the stream </summary>
    class ProtocolMessageConverter : JsonConverter
    {
        /// <summary>
        /// Maps command and event names to body types; one lookup table serves requests, responses
        /// and events.
        /// </summary>
        private readonly IReadOnlyDictionary<string, System.Type> Types;

        /// <summary> indicator that we have extracted one message - so that we can delegate the JSON deserialization to ProtocolMessage.ReadJson (avoid recursion by each object being hit by the JsonConverter) </summary>
        bool done;

        /// <summary> JSON converter to quickly extract command/event types from json stream </summary>
        public ProtocolMessageConverter(IReadOnlyDictionary<string, System.Type> types)
        {
            Types = types;
        }

        /// <summary> Indicate next message is expected </summary>
        public void Reset()
        {
            done = false;
        }

        public override bool CanConvert(System.Type objectType)
        {
            // Once the top-level message has been handled, every type is declined, so nested
            // objects and the ToObject call below use normal deserialization instead of
            // re-entering ReadJson.
            if (done) return false;
            return true;
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            done = true;//converting single message at top level

            // Loading the whole object first lets the type and name fields be read wherever they
            // appear in the JSON.
            JObject jo = JObject.Load(reader);

            string type = (string)jo["type"];
            switch (type)
            {
                case "request":
                    {
                        string command = (string)jo["command"];
                        System.Type bodyType = typeof(Request);
                        // A name mapped to a type that is not a RequestBody leaves the plain
                        // Request, which has no arguments field.
                        if (Types.TryGetValue(command, out var specializedType) && specializedType.IsSubclassOf(typeof(RequestBody)))
                        {
                            bodyType = typeof(Request<>).MakeGenericType(specializedType);
                        }

                        return jo.ToObject(bodyType, serializer);
                    }
                case "event":
                    {
                        string eventType = (string)jo["event"];
                        System.Type bodyType = typeof(EventBase);
                        if (Types.TryGetValue(eventType, out var specializedType) && specializedType.IsSubclassOf(typeof(EventBody)))
                        {
                            bodyType = typeof(Event<>).MakeGenericType(specializedType);
                        }

                        return jo.ToObject(bodyType, serializer);
                    }
                case "response":
                    {
                        string command = (string)jo["command"];
                        System.Type bodyType = typeof(Response);
                        // Only a request type whose direct base is RequestBody<T> qualifies. For a
                        // class X : RequestBody<XResponse>, a response with command X becomes
                        // Response<XResponse>; anything else stays a plain Response without a
                        // body.
                        if (Types.TryGetValue(command, out var specializedType) && specializedType.BaseType.IsGenericType && specializedType.BaseType.GetGenericTypeDefinition() == typeof(RequestBody<>))
                        {
                            bodyType = typeof(Response<>).MakeGenericType(specializedType.BaseType.GenericTypeArguments);
                        }

                        return jo.ToObject(bodyType, serializer);
                    }
                default:
                    // Any other type value, including a missing one, throws; in DebugConnection
                    // this ends the receive thread.
                    throw new System.ArgumentException("unsupported type " + type);
            }
        }

        /// <summary>
        /// The converter only reads; Json.NET does not call WriteJson while CanWrite is false.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
