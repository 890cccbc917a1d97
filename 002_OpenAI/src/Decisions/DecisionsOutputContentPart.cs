#pragma warning disable
using System;
using System.ClientModel.Primitives;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsOutputContentPart. </summary>
    [PersistableModelProxy(typeof(UnknownDecisionsOutputContentPart))]
    [Experimental("OPENAI001")]
    public abstract partial class DecisionsOutputContentPart : IJsonModel<DecisionsOutputContentPart>
    {
        /// <summary>
        /// Unknown JSON properties read from the wire are stored here, and entries here override
        /// the typed properties when writing.
        /// </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsOutputContentPart"/>. </summary>
        /// <param name="kind"> The kind of content part. </param>
        protected internal DecisionsOutputContentPart(DecisionsOutputContentPartKind kind)
        {
            // Subclasses pass their fixed kind here; it becomes the "type" discriminator when
            // writing.
            Kind = kind;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsOutputContentPart"/> for deserialization. </summary>
        /// <param name="kind"> The kind of content part. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsOutputContentPart(DecisionsOutputContentPartKind kind, in JsonPatch patch)
        {
            Kind = kind;
            _patch = patch;
        }

        [JsonIgnore, EditorBrowsable(EditorBrowsableState.Never), Experimental("SCME0001")] public ref JsonPatch Patch => ref _patch;

        /// <summary> The kind of content part. </summary>
        public DecisionsOutputContentPartKind Kind { get; }
        /// <summary> Initializes a new instance of <see cref="DecisionsOutputContentPart"/> for deserialization. </summary>
        internal DecisionsOutputContentPart()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsOutputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" means wire format, which this model maps to "J"; any other format reaches the
            // default branch and throws.
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsOutputContentPart>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        // The raw data is passed on so the patch can refer back to the original
                        // bytes.
                        return DeserializeDecisionsOutputContentPart(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsOutputContentPart)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsOutputContentPart>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsOutputContentPart)} does not support writing '{options.Format}' format.");
            }
        }

        /// <inheritdoc cref="IPersistableModel{T}.Write(ModelReaderWriterOptions)"/>
        BinaryData IPersistableModel<DecisionsOutputContentPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <inheritdoc cref="IPersistableModel{T}.Create(BinaryData, ModelReaderWriterOptions)"/>
        DecisionsOutputContentPart IPersistableModel<DecisionsOutputContentPart>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        /// <inheritdoc cref="IPersistableModel{T}.GetFormatFromOptions(ModelReaderWriterOptions)"/>
        string IPersistableModel<DecisionsOutputContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsOutputContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch on the root path replaces the whole object, so its stored JSON is written
            // verbatim and the typed properties are skipped.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }

            // Subclasses add their own properties inside this object by overriding
            // JsonModelWriteCore and calling the base first.
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsOutputContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsOutputContentPart)} does not support writing '{format}' format.");
            }

            // A patched "type" wins over Kind, so writing "type" here as well would produce a
            // duplicate property.
            if (!Patch.Contains("$.type"u8))
            {
                writer.WritePropertyName("type"u8);
                writer.WriteStringValue(Kind.ToString());
            }
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsOutputContentPart IJsonModel<DecisionsOutputContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsOutputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsOutputContentPart>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsOutputContentPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes exist when reading from a reader, so null is passed and the patch
            // starts empty.
            return DeserializeDecisionsOutputContentPart(document.RootElement, null, options);
        }

        internal static DecisionsOutputContentPart DeserializeDecisionsOutputContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives a null model rather than an exception.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            // The "type" value chooses the subclass; a missing, unrecognized or differently cased
            // "type" falls through to the unknown part, because the switch compares exactly.
            if (element.TryGetProperty("type"u8, out JsonElement discriminator))
            {
                switch (discriminator.GetString())
                {
                    case "output_text":
                        {
                            return DecisionsOutputTextContentPart.DeserializeDecisionsOutputTextContentPart(element, data, options);
                        }

                    case "refusal":
                        {
                            return DecisionsRefusalContentPart.DeserializeDecisionsRefusalContentPart(element, data, options);
                        }
                }
            }
            // The fallback keeps parts of unrecognized kinds instead of failing the whole
            // response.
            return UnknownDecisionsOutputContentPart.DeserializeUnknownDecisionsOutputContentPart(element, data, options);
        }
    }
}
