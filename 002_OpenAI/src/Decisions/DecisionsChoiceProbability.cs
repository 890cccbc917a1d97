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
    /// <summary> The DecisionsChoiceProbability. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsChoiceProbability : IJsonModel<DecisionsChoiceProbability>
    {
        /// <summary>
        /// Exposed by reference through Patch, so edits apply to this field; the parent answer also
        /// writes into it through its propagators.
        /// </summary>
        [Experimental("SCME0001")]
        private System.ClientModel.Primitives.JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceProbability"/>. </summary>
        /// <param name="value"> The choice value. </param>
        /// <param name="probability"> The probability. </param>
        internal DecisionsChoiceProbability(DecisionsChoiceValue value, float probability)
        {
            Value = value;
            Probability = probability;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceProbability"/> for deserialization. </summary>
        /// <param name="value"> The choice value. </param>
        /// <param name="probability"> The probability. </param>
        /// <param name="patch">Patch tracking changes to the serialized properties of this model.</param>
        internal DecisionsChoiceProbability(DecisionsChoiceValue value, float probability, in System.ClientModel.Primitives.JsonPatch patch)
        {
            Value = value;
            Probability = probability;
            _patch = patch;
        }

        /// <summary> Patch tracking changes to the serialized properties of this model. </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Experimental("SCME0001")]
        public ref System.ClientModel.Primitives.JsonPatch Patch => ref _patch;

        /// <summary> The choice value. </summary>
        public DecisionsChoiceValue Value { get; set; }
        /// <summary> The probability. </summary>
        public float Probability { get; set; }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceProbability"/>. </summary>
        public DecisionsChoiceProbability()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsChoiceProbability PersistableModelCreateCore(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsChoiceProbability>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsChoiceProbability(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoiceProbability)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsChoiceProbability>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoiceProbability)} does not support writing '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsChoiceProbability>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsChoiceProbability IPersistableModel<DecisionsChoiceProbability>.Create(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        /// <param name="options"> The client options for reading and writing models. </param>
        string IPersistableModel<DecisionsChoiceProbability>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            return "J";
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsChoiceProbability>.Write(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceProbability>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceProbability)} does not support writing '{format}' format.");
            }

            // Both properties are always written, Value as null if unset, unless the patch
            // overrides that path.
            if (!Patch.Contains("$.value"u8))
            {
                writer.WritePropertyName("value"u8);
                writer.WriteObjectValue(Value, options);
            }
            if (!Patch.Contains("$.probability"u8))
            {
                writer.WritePropertyName("probability"u8);
                writer.WriteNumberValue(Probability);
            }
            // Patched and unknown properties follow the known ones.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsChoiceProbability IJsonModel<DecisionsChoiceProbability>.Create(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsChoiceProbability JsonModelCreateCore(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceProbability>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceProbability)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsChoiceProbability(document.RootElement, null, options);
        }

        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The data to deserialize. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsChoiceProbability DeserializeDecisionsChoiceProbability(JsonElement element, BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsChoiceValue value = default;
            float probability = default;
            // The parent passes each item's own bytes, so paths here are rooted at the item.
            var patch = new System.ClientModel.Primitives.JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("value"u8))
                {
                    value = DecisionsChoiceValue.DeserializeDecisionsChoiceValue(prop.Value, prop.Value.GetUtf8Bytes(), options);
                    continue;
                }
                if (prop.NameEquals("probability"u8))
                {
                    // GetSingle throws if the number is not representable as a float or the value
                    // is not a number.
                    probability = prop.Value.GetSingle();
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
            return new DecisionsChoiceProbability(value, probability, patch);
        }
    }
}
