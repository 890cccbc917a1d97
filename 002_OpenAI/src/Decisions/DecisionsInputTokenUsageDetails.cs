#pragma warning disable
using System;
using System.ClientModel.Primitives;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsInputTokenUsageDetails. </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsInputTokenUsageDetails : IJsonModel<DecisionsInputTokenUsageDetails>
    {
        /// <summary>
        /// Keeps properties other than "cached_tokens" so they are written back unchanged.
        /// </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTokenUsageDetails"/>. </summary>
        /// <param name="cachedTokenCount"> Input tokens that were read from the prompt cache. </param>
        internal DecisionsInputTokenUsageDetails(long cachedTokenCount)
        {
            // No range check; a negative count is stored and written as is.
            CachedTokenCount = cachedTokenCount;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTokenUsageDetails"/> for deserialization. </summary>
        /// <param name="cachedTokenCount"> Input tokens that were read from the prompt cache. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsInputTokenUsageDetails(long cachedTokenCount, in JsonPatch patch)
        {
            CachedTokenCount = cachedTokenCount;
            _patch = patch;
        }

        /// <summary>
        /// Returned by reference, so changes made through it go to this instance's stored patch.
        /// </summary>
        [JsonIgnore, EditorBrowsable(EditorBrowsableState.Never), Experimental("SCME0001")] public ref JsonPatch Patch => ref _patch;

        /// <summary> Input tokens that were read from the prompt cache. </summary>
        public long CachedTokenCount { get; set; }
        /// <summary> Initializes a new instance of <see cref="DecisionsInputTokenUsageDetails"/> for deserialization. </summary>
        public DecisionsInputTokenUsageDetails()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsInputTokenUsageDetails PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves to "J"; any other format throws FormatException.
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsInputTokenUsageDetails>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsInputTokenUsageDetails(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputTokenUsageDetails)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            switch ((options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsInputTokenUsageDetails>)this).GetFormatFromOptions(options)))
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputTokenUsageDetails)} does not support writing '{options.Format}' format.");
            }
        }

        /// <inheritdoc cref="IPersistableModel{T}.Write(ModelReaderWriterOptions)"/>
        BinaryData IPersistableModel<DecisionsInputTokenUsageDetails>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <inheritdoc cref="IPersistableModel{T}.Create(BinaryData, ModelReaderWriterOptions)"/>
        DecisionsInputTokenUsageDetails IPersistableModel<DecisionsInputTokenUsageDetails>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        /// <inheritdoc cref="IPersistableModel{T}.GetFormatFromOptions(ModelReaderWriterOptions)"/>
        string IPersistableModel<DecisionsInputTokenUsageDetails>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsInputTokenUsageDetails>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A root patch replaces the whole output, including "cached_tokens".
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTokenUsageDetails>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTokenUsageDetails)} does not support writing '{format}' format.");
            }

            // A patched "$.cached_tokens" overrides CachedTokenCount, so the typed value is
            // not written too.
            if (!Patch.Contains("$.cached_tokens"u8))
            {
                writer.WritePropertyName("cached_tokens"u8);
                // Written even when 0, because the count is a non-nullable long.
                writer.WriteNumberValue(CachedTokenCount);
            }
            // Extra properties from the patch follow the known one, preserving unknown fields on a
            // round trip.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsInputTokenUsageDetails IJsonModel<DecisionsInputTokenUsageDetails>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsInputTokenUsageDetails JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTokenUsageDetails>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTokenUsageDetails)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes here, so the patch starts empty.
            return DeserializeDecisionsInputTokenUsageDetails(document.RootElement, null, options);
        }

        internal static DecisionsInputTokenUsageDetails DeserializeDecisionsInputTokenUsageDetails(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null gives a null model.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            // If "cached_tokens" is missing, the count stays 0, indistinguishable from an
            // explicit 0.
            long cachedTokenCount = default;
            JsonPatch patch = new JsonPatch(data == null ? default : data.ToMemory());
            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("cached_tokens"u8))
                {
                    // GetInt64 throws if the value is not a number or does not fit in a long, such
                    // as 1.5 or a string.
                    cachedTokenCount = property.Value.GetInt64();
                    continue;
                }
                // Unknown properties are kept under "$.<name>", for example "$.audio_tokens" for an
                // "audio_tokens" property.
                patch.Set([.. "$."u8, .. Encoding.UTF8.GetBytes(property.Name)], property.Value.GetUtf8Bytes());
            }
            return new DecisionsInputTokenUsageDetails(cachedTokenCount, patch);
        }
    }
}
