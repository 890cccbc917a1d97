#nullable disable

using System;
using System.ClientModel.Primitives;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions
{
    /// <summary>
    /// A choice value that is either a string or a boolean and is written as a bare JSON scalar,
    /// not as an object.
    /// </summary>
    [Experimental("OPENAI001")]
    [CodeGenVisibility(nameof(Patch), CodeGenVisibility.Internal)]
    [CodeGenVisibility(nameof(DecisionsChoiceValue), CodeGenVisibility.Internal)]
    public class DecisionsChoiceValue : IJsonModel<DecisionsChoiceValue>, IPersistableModel<DecisionsChoiceValue>
    {
        /// <summary> The JSON patch for this instance. </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceValue"/> for deserialization. </summary>
        internal DecisionsChoiceValue()
        {
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceValue"/>. </summary>
        internal DecisionsChoiceValue(string stringValue, bool? booleanValue, in JsonPatch patch)
        {
            StringValue = stringValue;
            BooleanValue = booleanValue;
            _patch = patch;
        }

        /// <summary> Initializes a new string-backed choice value. </summary>
        public DecisionsChoiceValue(string stringValue)
        {
            // Null is rejected here, since a value with neither field set cannot be serialized.
            Argument.AssertNotNull(stringValue, nameof(stringValue));
            StringValue = stringValue;
        }

        /// <summary> Initializes a new boolean-backed choice value. </summary>
        public DecisionsChoiceValue(bool booleanValue)
        {
            BooleanValue = booleanValue;
        }

        /// <summary> The string value of a choice. </summary>
        [CodeGenMember("StringValue")]
        public string StringValue { get; }
        /// <summary> The boolean value of a choice. </summary>
        [CodeGenMember("BooleanValue")]
        public bool? BooleanValue { get; }

        /// <summary> Converts a string to a <see cref="DecisionsChoiceValue"/>. </summary>
        public static implicit operator DecisionsChoiceValue(string value)
        {
            // A null string converts to a null reference rather than throwing as the constructor
            // would.
            if (value == null)
            {
                return null;
            }
            return new DecisionsChoiceValue(value);
        }

        /// <summary> Converts a boolean to a <see cref="DecisionsChoiceValue"/>. </summary>
        public static implicit operator DecisionsChoiceValue(bool value)
            => new DecisionsChoiceValue(value);

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The options to control the writer behavior. </param>
        void IJsonModel<DecisionsChoiceValue>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch at the root replaces the whole scalar.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }
            JsonModelWriteCore(writer, options);
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The options to control the writer behavior. </param>
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceValue>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceValue)} does not support writing '{format}' format.");
            }
            // The string takes precedence when both are set; with neither set, writing throws.
            if (StringValue != null)
            {
                writer.WriteStringValue(StringValue);
                return;
            }
            if (BooleanValue.HasValue)
            {
                writer.WriteBooleanValue(BooleanValue.Value);
                return;
            }
            throw new InvalidOperationException("A decision choice value must contain a string or a boolean.");
        }

        /// <summary>
        /// Accepts only a string, true or false; a JSON null gives null and any other kind throws
        /// JsonException.
        /// </summary>
        internal static DecisionsChoiceValue DeserializeDecisionsChoiceValue(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            string stringValue = null;
            bool? booleanValue = default;
            if (element.ValueKind == JsonValueKind.String)
            {
                stringValue = element.GetString();
            }
            else if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False)
            {
                booleanValue = element.GetBoolean();
            }
            else
            {
                throw new JsonException($"Expected a decision choice value to be a string or a boolean but found {element.ValueKind}.");
            }
            JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            return new DecisionsChoiceValue(stringValue, booleanValue, patch);
        }

        /// <summary> The JSON patch for this instance. </summary>
        [Experimental("SCME0001")]
        [JsonIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal ref JsonPatch Patch => ref _patch;

        /// <summary>
        /// "W" resolves to "J", the only format supported for reading and writing.
        /// </summary>
        protected virtual DecisionsChoiceValue PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceValue>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceValue)} does not support reading '{format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            return DeserializeDecisionsChoiceValue(document.RootElement, data, options);
        }

        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceValue>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceValue)} does not support writing '{format}' format.");
            }
            return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsChoiceValue>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> Declares how the data is parsed. </param>
        DecisionsChoiceValue IPersistableModel<DecisionsChoiceValue>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);
        /// <param name="options"> The options to define the expected data format when persisting.</param>
        string IPersistableModel<DecisionsChoiceValue>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsChoiceValue IJsonModel<DecisionsChoiceValue>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsChoiceValue JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceValue>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceValue)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsChoiceValue(document.RootElement, null, options);
        }
    }
}
