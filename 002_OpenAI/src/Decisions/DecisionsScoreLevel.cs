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
    /// <summary> The DecisionsScoreLevel. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsScoreLevel : IJsonModel<DecisionsScoreLevel>
    {
        /// <summary>
        /// The patch is a mutable struct; it is exposed by reference below so callers change this
        /// field and not a copy.
        /// </summary>
        [Experimental("SCME0001")]
        private System.ClientModel.Primitives.JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreLevel"/>. </summary>
        /// <param name="label"> The label. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="label"/> is null. </exception>
        public DecisionsScoreLevel(string label)
        {
            // Only this public constructor rejects a null label; the parameterless and
            // deserialization constructors can leave Label null.
            Argument.AssertNotNull(label, nameof(label));

            Label = label;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreLevel"/> for deserialization. </summary>
        /// <param name="label"> The label. </param>
        /// <param name="description"> The description. </param>
        /// <param name="patch">Patch tracking changes to the serialized properties of this model.</param>
        internal DecisionsScoreLevel(string label, string description, in System.ClientModel.Primitives.JsonPatch patch)
        {
            Label = label;
            Description = description;
            // The patch holds the unknown properties read from JSON and must be kept so they are
            // written back.
            _patch = patch;
        }

        /// <summary> Patch tracking changes to the serialized properties of this model. </summary>
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Experimental("SCME0001")]
        public ref System.ClientModel.Primitives.JsonPatch Patch => ref _patch;

        /// <summary> The label. </summary>
        public string Label { get; set; }
        /// <summary> The description. </summary>
        public string Description { get; set; }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreLevel"/>. </summary>
        public DecisionsScoreLevel()
        {
        }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsScoreLevel PersistableModelCreateCore(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreLevel>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsScoreLevel(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsScoreLevel)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreLevel>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsScoreLevel)} does not support writing '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsScoreLevel>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreLevel IPersistableModel<DecisionsScoreLevel>.Create(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        /// <param name="options"> The client options for reading and writing models. </param>
        string IPersistableModel<DecisionsScoreLevel>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            return "J";
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsScoreLevel>.Write(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // A root patch replaces the whole object and nothing else is written.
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreLevel>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreLevel)} does not support writing '{format}' format.");
            }

            // Label is written even when null, producing a JSON null, unless the patch overrides
            // it.
            if (!Patch.Contains("$.label"u8))
            {
                writer.WritePropertyName("label"u8);
                writer.WriteStringValue(Label);
            }
            // Description is optional: a null value is omitted rather than written as null.
            if (Optional.IsDefined(Description) && !Patch.Contains("$.description"u8))
            {
                writer.WritePropertyName("description"u8);
                writer.WriteStringValue(Description);
            }
            // Patched and unknown properties are written after the known ones.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreLevel IJsonModel<DecisionsScoreLevel>.Create(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsScoreLevel JsonModelCreateCore(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreLevel>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreLevel)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsScoreLevel(document.RootElement, null, options);
        }

        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The data to deserialize. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsScoreLevel DeserializeDecisionsScoreLevel(JsonElement element, BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            string label = default;
            string description = default;
            // With no source bytes, as when reading from a reader, the patch starts empty.
            var patch = new System.ClientModel.Primitives.JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("label"u8))
                {
                    label = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("description"u8))
                {
                    description = prop.Value.GetString();
                    continue;
                }
                // An unknown property is kept at "$.<name>" so it survives a round trip. For
                // example "color" is stored at "$.color".
                byte[] propertyName = Encoding.UTF8.GetBytes(prop.Name);
                byte[] path = new byte[2 + propertyName.Length];
                "$."u8.CopyTo(path);
                propertyName.CopyTo(path, 2);
                patch.Set(path, prop.Value.GetUtf8Bytes());
            }
            // A missing label stays null here, which the public constructor would have rejected.
            return new DecisionsScoreLevel(label, description, patch);
        }
    }
}
