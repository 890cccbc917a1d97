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
    /// Base model for input chat message contents.
    /// 
    /// Please note this is an experimental API for the OpenAI decisions protocol and is subject to future changes.Please note this <see cref="DecisionsInputContentPart"/> is part of a discriminated union of types.
    /// This class is a base model that can be derived into one of the following derived types, discriminated by the kind of item:
    /// <list type="bullet">
    /// <item>
    /// <description><see cref="DecisionsInputImageContentPart"/>: Image content. Please note this <see cref="DecisionsInputContentPart"/> is part of a discriminated union of types. This class is a member of the union, distinguished by the 'type' property set to 'input_image'. See also <see cref="DecisionsInputContentPartKind"/> , which is the discriminator enum.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsInputJsonContentPart"/>: JSON content. Please note this <see cref="DecisionsInputContentPart"/> is part of a discriminated union of types. This class is a member of the union, distinguished by the 'type' property set to 'input_json'. See also <see cref="DecisionsInputContentPartKind"/> , which is the discriminator enum.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsInputTextContentPart"/>: Text content. Please note this <see cref="DecisionsInputContentPart"/> is part of a discriminated union of types. This class is a member of the union, distinguished by the 'type' property set to 'input_text'. See also <see cref="DecisionsInputContentPartKind"/> , which is the discriminator enum.</description>
    /// </item>
    /// </list> For the set of enums that are discriminators and the values they discriminate, see <see cref="DecisionsInputContentPartKind"/> for all supported types.
    /// </summary>
    [Experimental("OPENAI001")]
    [PersistableModelProxy(typeof(UnknownDecisionsInputContentPart))]
    public abstract class DecisionsInputContentPart : IJsonModel<DecisionsInputContentPart>
    {
        /// <summary> Keeps track of any properties unknown to the library. </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsInputContentPart"/>. </summary>
        /// <param name="kind"> The kind. </param>
        protected internal DecisionsInputContentPart(DecisionsInputContentPartKind kind)
        {
            // The kind is fixed at construction; derived types pass their discriminator here.
            Kind = kind;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputContentPart"/> for deserialization. </summary>
        /// <param name="kind"> The kind. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsInputContentPart(DecisionsInputContentPartKind kind, in JsonPatch patch)
        {
            Kind = kind;
            // The patch carries the unknown properties captured during deserialization so that
            // they can be written back.
            _patch = patch;
        }

        /// <summary> Gets or sets the patch. </summary>
        [JsonIgnore, EditorBrowsable(EditorBrowsableState.Never), Experimental("SCME0001")]
        public ref JsonPatch Patch => ref _patch;

        /// <summary> The type of content item. </summary>
        public DecisionsInputContentPartKind Kind { get; }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputContentPart"/> for deserialization. </summary>
        internal DecisionsInputContentPart()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsInputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves to "J", the only format this union supports.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsInputContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputContentPart)} does not support reading '{format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            // The call dispatches to the concrete subtype based on the "type" discriminator.
            return DeserializeDecisionsInputContentPart(document.RootElement, data, options);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsInputContentPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    // The shared context calls back into the JSON writer, which dispatches to the
                    // override of the concrete subtype.
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputContentPart)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsInputContentPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsInputContentPart IPersistableModel<DecisionsInputContentPart>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsInputContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsInputContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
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
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsInputContentPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputContentPart)} does not support writing '{format}' format.");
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
        DecisionsInputContentPart IJsonModel<DecisionsInputContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsInputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsInputContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputContentPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // Without source bytes, the patch for unknown properties starts empty.
            return DeserializeDecisionsInputContentPart(document.RootElement, null, options);
        }

        /// <summary> Deserializes the provided JSON into a model instance. </summary>
        internal static DecisionsInputContentPart DeserializeDecisionsInputContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives null rather than an unknown part.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (element.TryGetProperty("type"u8, out JsonElement discriminator))
            {
                // The discriminator match is exact and case-sensitive, unlike the equality of the
                // kind struct; for example, "INPUT_TEXT" falls through to the unknown type.
                switch (discriminator.GetString())
                {
                    case "input_image": return DecisionsInputImageContentPart.DeserializeDecisionsInputImageContentPart(element, data, options);
                    case "input_json": return DecisionsInputJsonContentPart.DeserializeDecisionsInputJsonContentPart(element, data, options);
                    case "input_text": return DecisionsInputTextContentPart.DeserializeDecisionsInputTextContentPart(element, data, options);
                }
            }
            // A missing or unrecognized "type" still deserializes, into the unknown part, so new
            // kinds from the service do not fail.
            return UnknownDecisionsInputContentPart.DeserializeUnknownDecisionsInputContentPart(element, data, options);
        }
    }
}
