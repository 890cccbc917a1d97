using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenAI.Decisions
{
    /// <summary>
    /// Base model for the items of a decision's input.
    /// This class is a base model that can be derived into one of the following derived types, discriminated by the kind of item:
    /// <list type="bullet">
    /// <item>
    /// <description><see cref="DecisionsMessageItem"/>: the 'type' property set to 'message'.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsFunctionToolCallItem"/>: the 'type' property set to 'function_call'.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsFunctionToolCallOutputItem"/>: the 'type' property set to 'function_call_output'.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsCustomToolCallOutputItem"/>: the 'type' property set to 'custom_tool_call_output'.</description>
    /// </item>
    /// </list> Any other 'type' is read as an unknown value. See <see cref="DecisionsItemKind"/> for the discriminator values.
    /// </summary>
    [Experimental("OPENAI001")]
    [PersistableModelProxy(typeof(UnknownDecisionsItem))]
    public abstract class DecisionsItem : IJsonModel<DecisionsItem>
    {
        /// <summary> Keeps track of any properties unknown to the library. </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsItem"/>. </summary>
        /// <param name="kind"> The kind. </param>
        protected internal DecisionsItem(DecisionsItemKind kind)
        {
            // The kind is fixed at construction; derived types pass their discriminator here.
            Kind = kind;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsItem"/> for deserialization. </summary>
        /// <param name="kind"> The kind. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsItem(DecisionsItemKind kind, in JsonPatch patch)
        {
            Kind = kind;
            // The patch carries the unknown properties captured during deserialization so that
            // they can be written back.
            _patch = patch;
        }

        /// <summary> Gets or sets the patch. </summary>
        [JsonIgnore, EditorBrowsable(EditorBrowsableState.Never), Experimental("SCME0001")]
        public ref JsonPatch Patch => ref _patch;

        /// <summary> The kind, written as "type". </summary>
        public DecisionsItemKind Kind { get; }

        /// <summary> Initializes a new instance of <see cref="DecisionsItem"/> for deserialization. </summary>
        internal DecisionsItem()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves to "J", the only format this union supports.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsItem)} does not support reading '{format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            // The call dispatches to the concrete subtype based on the "type" discriminator.
            return DeserializeDecisionsItem(document.RootElement, data, options);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsItem>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    // The shared context calls back into the JSON writer, which dispatches to the
                    // override of the concrete subtype.
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsItem)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsItem IPersistableModel<DecisionsItem>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A root patch replaces the whole serialized object, so the subtype fields are not
            // written.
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
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsItem>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsItem)} does not support writing '{format}' format.");
            }
            // The discriminator is skipped when the patch overrides "type", so the property is not
            // written twice.
            if (!Patch.Contains("$.type"u8))
            {
                writer.WritePropertyName("type"u8);
                // The kind is written with the stored casing, not the canonical constant.
                writer.WriteStringValue(Kind.ToString());
            }
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsItem IJsonModel<DecisionsItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsItem)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // Without source bytes, the patch for unknown properties starts empty.
            return DeserializeDecisionsItem(document.RootElement, null, options);
        }

        /// <summary> Deserializes the provided JSON into a model instance. </summary>
        internal static DecisionsItem DeserializeDecisionsItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives null rather than an unknown value.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (element.TryGetProperty("type"u8, out JsonElement discriminator))
            {
                // The discriminator match is exact and case-sensitive, unlike the equality of the
                // kind struct; for example, "MESSAGE" falls through to the unknown type.
                switch (discriminator.GetString())
                {
                    case "message": return DecisionsMessageItem.DeserializeDecisionsMessageItem(element, data, options);
                    case "function_call": return DecisionsFunctionToolCallItem.DeserializeDecisionsFunctionToolCallItem(element, data, options);
                    case "function_call_output": return DecisionsFunctionToolCallOutputItem.DeserializeDecisionsFunctionToolCallOutputItem(element, data, options);
                    case "custom_tool_call_output": return DecisionsCustomToolCallOutputItem.DeserializeDecisionsCustomToolCallOutputItem(element, data, options);
                }
            }
            // A missing or unrecognized "type" still deserializes, into the unknown type, so new
            // kinds from the service do not fail.
            return UnknownDecisionsItem.DeserializeUnknownDecisionsItem(element, data, options);
        }
    }
}
