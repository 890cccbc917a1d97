/*
 * Holds one option value and an optional description, and converts it to and from JSON through the
 * System.ClientModel reader/writer interfaces, supporting only the "J" format (a "W" request
 * resolves to "J"). Reading parses the data into a JsonDocument, and DeserializeDecisionsChoice
 * keeps "value" and "description" while storing every other property in a JsonPatch keyed by its
 * JSON path, so unknown data survives a round trip. Writing emits each known property unless the
 * patch already holds an entry for its path, then lets the patch write its own entries. A patch
 * entry at "$" replaces the whole object. The propagators registered in the constructors send
 * patch paths under "value" to the nested Value's own patch.
 */
#nullable disable

using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenAI.Decisions
{
    /// <summary> A choice made of an option value and an optional description. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsChoice : IJsonModel<DecisionsChoice>
    {
        /// <summary>
        /// Returned by reference through Patch, so edits made by callers land on this field and not
        /// on a copy.
        /// </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        /// <summary> Initializes a new instance of <see cref="DecisionsChoice"/>. </summary>
        /// <param name="value"> The option value. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsChoice(DecisionsChoiceValue value)
        {
            Argument.AssertNotNull(value, nameof(value));

            Value = value;
            // Registers the callbacks that let a path such as "$.value.x" be read or set on
            // Value's own patch instead of this one.
            _patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoice"/> for deserialization. </summary>
        /// <param name="value"> The option value. </param>
        /// <param name="description"> The option description. </param>
        /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
        internal DecisionsChoice(DecisionsChoiceValue value, string description, in JsonPatch patch)
        {
            Value = value;
            Description = description;
            _patch = patch;
            // Registered after the assignment above, because assigning the field replaces the
            // patch that would otherwise hold the callbacks.
            _patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoice"/>. </summary>
        public DecisionsChoice() { }

        /// <summary> Keeps track of any properties unknown to the library. </summary>
        [JsonIgnore, EditorBrowsable(EditorBrowsableState.Never)]
        [Experimental("SCME0001")]
        public ref JsonPatch Patch => ref _patch;

        /// <summary> Gets or sets the option value. </summary>
        public DecisionsChoiceValue Value { get; set; }

        /// <summary> Gets or sets the option description. </summary>
        public string Description { get; set; }

        protected virtual DecisionsChoice PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" is resolved through GetFormatFromOptions, which always answers "J", so "W" and
            // "J" both parse as JSON and any other format throws.
            switch ((options.Format == "W" ? ((IPersistableModel<DecisionsChoice>)this).GetFormatFromOptions(options) : options.Format))
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        // The original bytes are passed on so the patch can be built from them.
                        return DeserializeDecisionsChoice(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoice)} does not support reading '{options.Format}' format.");
            }
        }

        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoice>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        // ModelReaderWriter drives the IJsonModel Write method of this model,
                        // using the OpenAIContext.Default context.
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoice)} does not support writing '{options.Format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsChoice>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsChoice IPersistableModel<DecisionsChoice>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsChoice>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsChoice>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root replaces the whole object: its raw JSON is written and
            // none of the properties below are.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
            }
            else
            {
                writer.WriteStartObject();
                JsonModelWriteCore(writer, options);
                writer.WriteEndObject();
            }
        }

        /// <summary> The JSON writer. </summary>
        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoice>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoice)} does not support writing '{format}' format.");
            }

            // Empty branch: when the patch holds "$.value", Value is skipped here and the patch's
            // entry decides what is written for that path.
            if (Patch.Contains("$.value"u8))
            {
            }
            else
            {
                writer.WritePropertyName("value"u8);
                writer.WriteObjectValue(Value, options);
            }
            // Description is left out of the output entirely when it is not set.
            if (Optional.IsDefined(Description))
            {
                if (Patch.Contains("$.description"u8))
                {
                }
                else
                {
                    writer.WritePropertyName("description"u8);
                    writer.WriteStringValue(Description);
                }
            }
            // Writes the remaining patch entries, such as the unknown properties gathered during
            // deserialization.
            Patch.WriteTo(writer);
        }

        DecisionsChoice IJsonModel<DecisionsChoice>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <summary> The JSON reader. </summary>
        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected virtual DecisionsChoice JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoice>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoice)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes are available from a reader, so the patch starts from empty memory.
            return DeserializeDecisionsChoice(document.RootElement, null, options);
        }

        internal static DecisionsChoice DeserializeDecisionsChoice(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null produces a null model rather than an empty one.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }

            DecisionsChoiceValue value = default;
            string description = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("value"u8))
                {
                    // The nested value receives its own raw bytes so that its patch can keep any
                    // properties unknown to it.
                    value = DecisionsChoiceValue.DeserializeDecisionsChoiceValue(prop.Value, ModelSerializationExtensions.GetUtf8Bytes(prop.Value), options);
                    continue;
                }
                if (prop.NameEquals("description"u8))
                {
                    description = prop.Value.GetString();
                    continue;
                }
                // An unknown property is kept by path: for "rank": 3 the patch stores the raw
                // bytes of 3 at "$.rank", and Patch.WriteTo writes it back later.
                byte[] span = Encoding.UTF8.GetBytes($"$.{prop.Name}");
                patch.Set(span, ModelSerializationExtensions.GetUtf8Bytes(prop.Value));
            }
            // If "value" is absent, Value stays null, because this constructor does not check its
            // arguments.
            return new DecisionsChoice(value, description, patch);
        }

        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            // When slicing leaves "value.label", the nested path becomes "$" followed by ".label",
            // that is "$.label", and it is looked up in Value's patch.
            ReadOnlySpan<byte> slicedPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            value = default;
            if (slicedPath.StartsWith("value"u8))
            {
                // With no Value there is no nested patch to ask, so the lookup reports nothing
                // found.
                if (Value is null)
                {
                    return false;
                }
                byte[] valuePath = [.. "$"u8, .. slicedPath.Slice("value"u8.Length)];
                return Value.Patch.TryGetEncodedValue(valuePath, out value);
            }

            // Paths outside "value" are not forwarded and stay with this object's own patch.
            return false;
        }

        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> slicedPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            if (slicedPath.StartsWith("value"u8))
            {
                if (Value is null)
                {
                    return false;
                }
                byte[] valuePath = [.. "$"u8, .. slicedPath.Slice("value"u8.Length)];
                Value.Patch.Set(valuePath, value);
                // True signals that the nested patch took the value, so this patch need not store
                // it.
                return true;
            }

            return false;
        }
    }
}
