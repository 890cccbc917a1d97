using System;
using System.ClientModel.Primitives;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using OpenAI;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsScoreProbability. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsScoreProbability : IJsonModel<DecisionsScoreProbability>
    {
        /// <summary>
        /// Exposed by reference through Patch, so edits apply to this field; the parent answer also
        /// writes into it through its propagators.
        /// </summary>
        [Experimental("SCME0001")]
        private System.ClientModel.Primitives.JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreProbability"/>. </summary>
        /// <param name="label"> The label. </param>
        /// <param name="probability"> The probability. </param>
        /// <param name="value"> The value. </param>
        internal DecisionsScoreProbability(string label, float probability, long value)
        {
            Label = label;
            Probability = probability;
            Value = value;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreProbability"/> for deserialization. </summary>
        /// <param name="label"> The label. </param>
        /// <param name="probability"> The probability. </param>
        /// <param name="value"> The value. </param>
        /// <param name="patch">Patch tracking changes to the serialized properties of this model.</param>
        internal DecisionsScoreProbability(string label, float probability, long value, in System.ClientModel.Primitives.JsonPatch patch)
        {
            Label = label;
            Probability = probability;
            Value = value;
            _patch = patch;
        }

        /// <summary> Patch tracking changes to the serialized properties of this model. </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Experimental("SCME0001")]
        public ref System.ClientModel.Primitives.JsonPatch Patch => ref _patch;

        /// <summary> The label. </summary>
        public string Label { get; set; }
        /// <summary> The probability. </summary>
        public float Probability { get; set; }
        /// <summary> The value. </summary>
        public long Value { get; set; }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreProbability"/>. </summary>
        public DecisionsScoreProbability()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsScoreProbability PersistableModelCreateCore(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreProbability>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsScoreProbability(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsScoreProbability)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreProbability>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsScoreProbability)} does not support writing '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsScoreProbability>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreProbability IPersistableModel<DecisionsScoreProbability>.Create(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        /// <param name="options"> The client options for reading and writing models. </param>
        string IPersistableModel<DecisionsScoreProbability>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            return "J";
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsScoreProbability>.Write(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // A root patch replaces the whole item; the parent writes one as removed by skipping
            // the item.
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
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreProbability>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreProbability)} does not support writing '{format}' format.");
            }

            // All three properties are always written, Label as null if unset, unless the patch
            // overrides that path.
            if (!Patch.Contains("$.label"u8))
            {
                writer.WritePropertyName("label"u8);
                writer.WriteStringValue(Label);
            }
            if (!Patch.Contains("$.probability"u8))
            {
                writer.WritePropertyName("probability"u8);
                writer.WriteNumberValue(Probability);
            }
            if (!Patch.Contains("$.value"u8))
            {
                writer.WritePropertyName("value"u8);
                writer.WriteNumberValue(Value);
            }
            // Patched and unknown properties follow the known ones.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreProbability IJsonModel<DecisionsScoreProbability>.Create(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsScoreProbability JsonModelCreateCore(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreProbability>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreProbability)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsScoreProbability(document.RootElement, null, options);
        }

        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The data to deserialize. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsScoreProbability DeserializeDecisionsScoreProbability(JsonElement element, BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            string label = default;
            float probability = default;
            long value = default;
            // The parent passes each item's own bytes, so paths here are rooted at the item.
            var patch = new System.ClientModel.Primitives.JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("label"u8))
                {
                    label = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("probability"u8))
                {
                    // GetSingle throws if the number is not representable as a float or the value
                    // is not a number.
                    probability = prop.Value.GetSingle();
                    continue;
                }
                if (prop.NameEquals("value"u8))
                {
                    // GetInt64 throws on a fractional number or one outside the long range.
                    value = prop.Value.GetInt64();
                    continue;
                }
                // Unknown properties are kept at "$.<name>" so they are written back. For example
                // "rank" is stored at "$.rank".
                byte[] propertyName = Encoding.UTF8.GetBytes(prop.Name);
                byte[] path = new byte[2 + propertyName.Length];
                "$."u8.CopyTo(path);
                propertyName.CopyTo(path, 2);
                patch.Set(path, prop.Value.GetUtf8Bytes());
            }
            return new DecisionsScoreProbability(label, probability, value, patch);
        }
    }
}
