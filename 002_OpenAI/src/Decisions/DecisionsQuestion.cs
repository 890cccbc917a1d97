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
    /// Base model for the questions a decision answers.
    /// This class is a base model that can be derived into one of the following derived types, discriminated by the kind of item:
    /// <list type="bullet">
    /// <item>
    /// <description><see cref="DecisionsChoiceQuestion"/>: the 'type' property set to 'choice'.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsScoreQuestion"/>: the 'type' property set to 'score'.</description>
    /// </item>
    /// <item>
    /// <description><see cref="DecisionsPredicateQuestion"/>: the 'type' property set to 'predicate'.</description>
    /// </item>
    /// </list> Any other 'type' is read as an unknown value. See <see cref="DecisionsQuestionKind"/> for the discriminator values.
    /// </summary>
    [Experimental("OPENAI001")]
    [PersistableModelProxy(typeof(UnknownDecisionsQuestion))]
    public abstract class DecisionsQuestion : IJsonModel<DecisionsQuestion>
    {
        /// <summary> Keeps track of any properties unknown to the library. </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsQuestion"/>. </summary>
        /// <param name="kind"> The kind. </param>
        protected internal DecisionsQuestion(DecisionsQuestionKind kind)
        {
            // The kind is fixed at construction; derived types pass their discriminator here.
            Kind = kind;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsQuestion"/> for deserialization. </summary>
        /// <param name="kind"> The kind. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsQuestion(DecisionsQuestionKind kind, in JsonPatch patch)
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
        public DecisionsQuestionKind Kind { get; }

        /// <summary> Initializes a new instance of <see cref="DecisionsQuestion"/> for deserialization. </summary>
        internal DecisionsQuestion()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsQuestion PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves to "J", the only format this union supports.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support reading '{format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            // The call dispatches to the concrete subtype based on the "type" discriminator.
            return DeserializeDecisionsQuestion(document.RootElement, data, options);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    // The shared context calls back into the JSON writer, which dispatches to the
                    // override of the concrete subtype.
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsQuestion>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsQuestion IPersistableModel<DecisionsQuestion>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsQuestion>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsQuestion>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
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
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support writing '{format}' format.");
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
        DecisionsQuestion IJsonModel<DecisionsQuestion>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsQuestion JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // Without source bytes, the patch for unknown properties starts empty.
            return DeserializeDecisionsQuestion(document.RootElement, null, options);
        }

        /// <summary> Deserializes the provided JSON into a model instance. </summary>
        internal static DecisionsQuestion DeserializeDecisionsQuestion(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives null rather than an unknown value.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (element.TryGetProperty("type"u8, out JsonElement discriminator))
            {
                // The discriminator match is exact and case-sensitive, unlike the equality of the
                // kind struct; for example, "CHOICE" falls through to the unknown type.
                switch (discriminator.GetString())
                {
                    case "choice": return DecisionsChoiceQuestion.DeserializeDecisionsChoiceQuestion(element, data, options);
                    case "predicate": return DecisionsPredicateQuestion.DeserializeDecisionsPredicateQuestion(element, data, options);
                    case "score": return DecisionsScoreQuestion.DeserializeDecisionsScoreQuestion(element, data, options);
                }
            }
            // A missing or unrecognized "type" still deserializes, into the unknown type, so new
            // kinds from the service do not fail.
            return UnknownDecisionsQuestion.DeserializeUnknownDecisionsQuestion(element, data, options);
        }
    }
}
