using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;

namespace OpenAI.Decisions
{
    /// <summary>
    /// A function tool call emitted by the model, referenced via its <c>call_id</c>.
    /// 
    /// Please note this is an experimental API for the OpenAI decisions protocol and is subject to future changes.
    /// 
    /// Please note this <see cref="DecisionsItem"/> is part of a discriminated union of types.
    /// This class is a member of the union, discriminated by the 'type' property set to 'function_call'. See also <see cref="DecisionsItemKind"/> , which is the discriminator enum.
    /// 
    /// For the list of all supported item kinds, see <see cref="DecisionsItemKind"/>
    /// </summary>
    [Experimental("OPENAI001")]
    public class DecisionsFunctionToolCallItem : DecisionsItem, IJsonModel<DecisionsFunctionToolCallItem>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DecisionsFunctionToolCallItem"/> for deserialization.
        /// </summary>
        internal DecisionsFunctionToolCallItem(DecisionsItemKind kind, in JsonPatch patch, string arguments, string callId, string functionName, string id, string @namespace, DecisionsFunctionToolCallStatus? status) : base(kind, in patch)
        {
            // Assigned without null checks, so a deserialized item keeps whatever the payload
            // held, including null for required fields that were absent.
            Arguments = arguments;
            CallId = callId;
            FunctionName = functionName;
            Id = id;
            Namespace = @namespace;
            Status = status;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DecisionsFunctionToolCallItem"/>.
        /// </summary>
        /// <param name="arguments"> The serialized arguments of the function tool call. </param>
        /// <param name="callId"> An identifier used to correlate the function tool call with its corresponding output. </param>
        /// <param name="functionName"> The name of the function tool call. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="arguments"/>, <paramref name="callId"/>, or <paramref name="functionName"/> is null. </exception>
        public DecisionsFunctionToolCallItem(string arguments, string callId, string functionName) : base(DecisionsItemKind.FunctionToolCall)
        {
            // The required fields are checked only on this public path; the deserialization
            // constructor skips the checks.
            Argument.AssertNotNull(arguments, nameof(arguments));
            Argument.AssertNotNull(callId, nameof(callId));
            Argument.AssertNotNull(functionName, nameof(functionName));

            Arguments = arguments;
            CallId = callId;
            FunctionName = functionName;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsFunctionToolCallItem"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsFunctionToolCallItem()
        {
        }

        /// <summary>
        /// The serialized arguments of the function tool call.
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// An identifier used to correlate the function tool call with its corresponding output.
        /// </summary>
        public string CallId { get; set; }

        /// <summary>
        /// The name of the function tool call.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// The unique ID of the function tool call item.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The namespace of the function tool call.
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// <para>The status of the item. One of the following:</para><para> - <c>completed</c> </para><para> - <c>incomplete</c> </para><para> - <c>in_progress</c> </para>
        /// </summary>
        public DecisionsFunctionToolCallStatus? Status { get; set; }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" means the wire format, which this model resolves to "J"; any other explicit
            // format is rejected before parsing.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsFunctionToolCallItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsFunctionToolCallItem)} does not support reading '{format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            // The original bytes are passed along so the patch can keep a view of the source
            // payload for unknown properties.
            return DeserializeDecisionsFunctionToolCallItem(document.RootElement, data, options);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsFunctionToolCallItem>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    // Writing goes through the shared context, which calls back into the JSON
                    // write path below.
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsFunctionToolCallItem)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsFunctionToolCallItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because this model's create core always builds this type.
        /// </summary>
        DecisionsFunctionToolCallItem IPersistableModel<DecisionsFunctionToolCallItem>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsFunctionToolCallItem)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsFunctionToolCallItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsFunctionToolCallItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root "$" replaces the whole object, so the raw JSON is written
            // as is and no property here is emitted.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }

            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsFunctionToolCallItem>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsFunctionToolCallItem)} does not support writing '{format}' format.");
            }

            // The base writes the "type" discriminator first, so it leads the object before the
            // item's own fields.
            base.JsonModelWriteCore(writer, options);
            // A property that the patch sets is skipped here so that it is not written twice; the
            // patch writes it after the model's own fields.
            if (!Patch.Contains("$.arguments"u8))
            {
                // The required fields are written even when null, which produces a JSON null
                // instead of leaving the property out.
                writer.WritePropertyName("arguments"u8);
                writer.WriteStringValue(Arguments);
            }
            if (!Patch.Contains("$.call_id"u8))
            {
                writer.WritePropertyName("call_id"u8);
                writer.WriteStringValue(CallId);
            }
            if (!Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(FunctionName);
            }
            // Optional fields are left out entirely when unset, not written as null.
            if (Optional.IsDefined(Id) && !Patch.Contains("$.id"u8))
            {
                writer.WritePropertyName("id"u8);
                writer.WriteStringValue(Id);
            }
            if (Optional.IsDefined(Namespace) && !Patch.Contains("$.namespace"u8))
            {
                writer.WritePropertyName("namespace"u8);
                writer.WriteStringValue(Namespace);
            }
            if (Optional.IsDefined(Status) && !Patch.Contains("$.status"u8))
            {
                writer.WritePropertyName("status"u8);
                // The status is written with its original casing, because equality ignores case
                // but ToString returns the stored string.
                writer.WriteStringValue(Status.Value.ToString());
            }
            // This must come last so that unknown or overridden properties follow the known ones
            // in the same object.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsFunctionToolCallItem IJsonModel<DecisionsFunctionToolCallItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsFunctionToolCallItem)JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsFunctionToolCallItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsFunctionToolCallItem)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes exist when reading from a reader, so the patch starts empty.
            return DeserializeDecisionsFunctionToolCallItem(document.RootElement, null, options);
        }

        /// <summary> Deserializes the provided JSON into a model instance. </summary>
        internal static DecisionsFunctionToolCallItem DeserializeDecisionsFunctionToolCallItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives a null item, not an empty one.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsItemKind kind = default;
            // The patch is built over the source bytes when they are available, and over an empty
            // buffer otherwise.
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string arguments = default;
            string callId = default;
            string name = default;
            string id = default;
            string @namespace = default;
            DecisionsFunctionToolCallStatus? status = default;
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    // The kind comes from the payload, so the kind of a deserialized item can
                    // differ from FunctionToolCall.
                    kind = new DecisionsItemKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("arguments"u8))
                {
                    arguments = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("call_id"u8))
                {
                    callId = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("name"u8))
                {
                    name = prop.Value.GetString();
                    continue;
                }
                // The nullable properties accept an explicit JSON null and map it to null, because
                // calling GetString on a null value would also return null but would blur the
                // intent.
                if (prop.NameEquals("id"u8))
                {
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        id = null;
                        continue;
                    }
                    id = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("namespace"u8))
                {
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        @namespace = null;
                        continue;
                    }
                    @namespace = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("status"u8))
                {
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        status = null;
                        continue;
                    }
                    // The status accepts any string; values other than the three known ones are
                    // kept as they are.
                    status = new DecisionsFunctionToolCallStatus(prop.Value.GetString());
                    continue;
                }
                // Any property that is not recognized is stored under "$.<name>" so that it
                // survives a round trip; for example, "foo" becomes the path "$.foo".
                byte[] nameBytes = Encoding.UTF8.GetBytes(prop.Name);
                // The buffer has two bytes for the "$." prefix, followed by the UTF-8 bytes of the
                // name.
                byte[] path = new byte[2 + nameBytes.Length];
                "$."u8.CopyTo(path);
                nameBytes.CopyTo(path, 2);
                // When a property name is repeated, the last value wins, both for known fields and
                // in the patch.
                patch.Set(path, prop.Value.GetUtf8Bytes());
            }
            return new DecisionsFunctionToolCallItem(
                kind,
                patch,
                arguments,
                callId,
                name,
                id,
                @namespace,
                status);
        }
    }
}
