#pragma warning disable
using System;
using System.ClientModel.Primitives;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace OpenAI.Decisions
{
    /// <summary> A refusal from the model, in place of output text. </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsRefusalContentPart : DecisionsOutputContentPart, IJsonModel<DecisionsRefusalContentPart>
    {
        /// <summary> Initializes a new instance of <see cref="DecisionsRefusalContentPart"/>. </summary>
        /// <param name="refusal"> The refusal explanation from the model. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="refusal"/> is null. </exception>
        public DecisionsRefusalContentPart(string refusal) : base(DecisionsOutputContentPartKind.Refusal)
        {
            // A null refusal is rejected on the public path, but deserialization can still leave
            // Refusal null when the "refusal" property is missing.
            Argument.AssertNotNull(refusal, nameof(refusal));

            Refusal = refusal;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsRefusalContentPart"/> for deserialization. </summary>
        /// <param name="kind"> The kind of content part. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        /// <param name="refusal"> The refusal explanation from the model. </param>
        internal DecisionsRefusalContentPart(DecisionsOutputContentPartKind kind, in JsonPatch patch, string refusal) : base(kind, patch)
        {
            // The deserializing path takes the kind read from "type" and does not check it against
            // Refusal.
            Refusal = refusal;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsRefusalContentPart"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsRefusalContentPart()
        {
        }

        /// <summary> The refusal explanation from the model. </summary>
        public string Refusal { get; set; }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsOutputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" becomes "J"; no other format is supported for reading.
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsRefusalContentPart>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsRefusalContentPart(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsRefusalContentPart)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsRefusalContentPart>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsRefusalContentPart)} does not support writing '{options.Format}' format.");
            }
        }

        /// <inheritdoc cref="IPersistableModel{T}.Write(ModelReaderWriterOptions)"/>
        BinaryData IPersistableModel<DecisionsRefusalContentPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <inheritdoc cref="IPersistableModel{T}.Create(BinaryData, ModelReaderWriterOptions)"/>
        DecisionsRefusalContentPart IPersistableModel<DecisionsRefusalContentPart>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsRefusalContentPart)PersistableModelCreateCore(data, options);

        /// <inheritdoc cref="IPersistableModel{T}.GetFormatFromOptions(ModelReaderWriterOptions)"/>
        string IPersistableModel<DecisionsRefusalContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsRefusalContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A whole-object patch replaces all output, including Kind and Refusal.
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsRefusalContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsRefusalContentPart)} does not support writing '{format}' format.");
            }

            // The base class writes "type" first, then this class adds "refusal", then the extra
            // properties from the patch.
            base.JsonModelWriteCore(writer, options);
            // A patched "$.refusal" overrides Refusal, so Refusal is left out to avoid writing the
            // property twice.
            if (!Patch.Contains("$.refusal"u8))
            {
                writer.WritePropertyName("refusal"u8);
                writer.WriteStringValue(Refusal);
            }
            // Unknown properties captured while reading are written back after the known ones, so
            // they survive a round trip.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsRefusalContentPart IJsonModel<DecisionsRefusalContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsRefusalContentPart)JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsOutputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            // Reading from a reader supports only "J"; "W" is mapped to it first.
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsRefusalContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsRefusalContentPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsRefusalContentPart(document.RootElement, null, options);
        }

        internal static DecisionsRefusalContentPart DeserializeDecisionsRefusalContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            // If "type" is absent, kind stays default with a null value.
            DecisionsOutputContentPartKind kind = default;
            // Without source bytes the patch starts empty; with them it can refer back to the
            // original bytes.
            JsonPatch patch = new JsonPatch(data == null ? default : data.ToMemory());
            string refusal = default;
            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("type"u8))
                {
                    // A JSON null "type" passes null to the constructor, which throws
                    // ArgumentNullException.
                    kind = new DecisionsOutputContentPartKind(property.Value.GetString());
                    continue;
                }
                if (property.NameEquals("refusal"u8))
                {
                    refusal = property.Value.GetString();
                    continue;
                }
                // Every other property is kept under "$.<name>" so that it is written back on
                // serialization; a property such as "extra" is stored at "$.extra".
                patch.Set([.. "$."u8, .. Encoding.UTF8.GetBytes(property.Name)], property.Value.GetUtf8Bytes());
            }
            return new DecisionsRefusalContentPart(kind, patch, refusal);
        }
    }
}
