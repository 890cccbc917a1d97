using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.TypeSpec.Generator.Customizations;
using OpenAI;
using OpenAI.Decisions;

namespace OpenAI.Decisions
{
    /// <summary>
    /// A predicate question.
    ///
    /// Serialization Notes:
    /// `instructions` accepts either a string or an array of structured instruction parts.
    /// </summary>
    [CodeGenSerialization("Instructions", DeserializationValueHook = "DeserializeInstructionsValue")]
    [Experimental("OPENAI001")]
    public class DecisionsPredicateQuestion : DecisionsQuestion, IJsonModel<DecisionsPredicateQuestion>
    {
        /// <summary>
        /// Accepts either form of "instructions": a bare string becomes a single
        /// DecisionsInputTextInstructionsPart holding that text, and anything else is read as
        /// structured parts through DecisionsInstructionsPart.DeserializeDecisionsInstructionsPart.
        /// </summary>
        private static void DeserializeInstructionsValue(JsonProperty property, ref IList<DecisionsInstructionsPart> instructions, ModelReaderWriterOptions options = null)
        {
            instructions = DecisionsSerializationHelpers.DeserializeTextOrParts<DecisionsInstructionsPart>(property,
                text => new DecisionsInputTextInstructionsPart { Text = text },
                DecisionsInstructionsPart.DeserializeDecisionsInstructionsPart,
                options);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsPredicateQuestion"/>. </summary>
        /// <param name="instructions"> The instructions. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="instructions"/> is null. </exception>
        public DecisionsPredicateQuestion(IEnumerable<DecisionsInstructionsPart> instructions) : base(DecisionsQuestionKind.Predicate)
        {
            Argument.AssertNotNull(instructions, nameof(instructions));

            Instructions = instructions.ToList();
            // Propagators let a patch path such as "$.instructions[2].text" be read or written
            // through the matching item's own Patch instead of being stored only at this level.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsPredicateQuestion"/>. </summary>
        /// <param name="kind"> The kind. </param>
        /// <param name="patch"> The patch. </param>
        /// <param name="instructions"> The instructions. </param>
        /// <param name="name"> The optional name. </param>
        internal DecisionsPredicateQuestion(DecisionsQuestionKind kind, in JsonPatch patch, IList<DecisionsInstructionsPart> instructions, string name) : base(kind, in patch)
        {
            Instructions = instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>();
            Name = name;
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsPredicateQuestion"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsPredicateQuestion()
        {
        }

        /// <summary> The instructions. </summary>
        public IList<DecisionsInstructionsPart> Instructions { get; }

        /// <summary> The optional name. </summary>
        public string Name { get; set; }

        /// <summary> The core data reader. </summary>
        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsQuestion PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsPredicateQuestion>)this).GetFormatFromOptions(options) : options.Format;
            switch (format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsPredicateQuestion(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsPredicateQuestion)} does not support reading '{format}' format.");
            }
        }

        /// <summary> The core data writer. </summary>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsPredicateQuestion>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsPredicateQuestion)} does not support writing '{format}' format.");
            }
        }

        /// <summary> Writes the model. </summary>
        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsPredicateQuestion>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary> Reads the model. </summary>
        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsPredicateQuestion IPersistableModel<DecisionsPredicateQuestion>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsPredicateQuestion)PersistableModelCreateCore(data, options);

        /// <summary> The format we want to use. </summary>
        /// <param name="options"> The client options for reading and writing models. </param>
        string IPersistableModel<DecisionsPredicateQuestion>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <summary> The write method. </summary>
        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsPredicateQuestion>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch on the root "$" replaces the whole object, so its raw JSON is written as-is
            // and no property of the model is serialized.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <summary> The core write method. </summary>
        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        /// <exception cref="FormatException"> The format is not supported. </exception>
        protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsPredicateQuestion>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsPredicateQuestion)} does not support writing '{format}' format.");
            }

            // The base writes the shared "type" discriminator before the properties of this type.
            base.JsonModelWriteCore(writer, options);

            // A patch that sets "$.instructions" as a whole wins over the list, and a patch that
            // removes it leaves the property out entirely, even though Instructions may hold
            // items.
            if (Patch.Contains("$.instructions"u8))
            {
                if (!Patch.IsRemoved("$.instructions"u8))
                {
                    writer.WritePropertyName("instructions"u8);
                    Patch.WriteTo(writer, "$.instructions"u8);
                }
            }
            else
            {
                writer.WritePropertyName("instructions"u8);
                writer.WriteStartArray();

                // Checked once so that the per-index removal lookups, which each allocate a path
                // string, only run when some patch touches the instructions.
                bool hasPatch = Patch.Contains("$"u8, "instructions"u8);
                for (int i = 0; i < Instructions.Count; i++)
                {
                    // Items are skipped, not renumbered, so index i always refers to the position
                    // in Instructions; removing "$.instructions[1]" from three items writes items
                    // 0 and 2.
                    if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
                    {
                        continue;
                    }
                    // An item whose own Patch removes its root is treated as deleted and left out
                    // of the array.
                    if (Instructions[i] != null && Instructions[i].Patch.IsRemoved("$"u8))
                    {
                        continue;
                    }
                    writer.WriteObjectValue(Instructions[i], options);
                }
                // Written inside the array before it closes, so patched values under
                // "$.instructions" are emitted as extra array entries after the listed items.
                Patch.WriteTo(writer, "$.instructions"u8);
                writer.WriteEndArray();
            }

            // A patch on "$.name" takes precedence; the property value is written only when no
            // patch covers it, and the final Patch.WriteTo emits the patched value.
            if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(Name);
            }

            // Writes remaining patched or unknown properties, including those captured during
            // deserialization, so they survive a round trip.
            Patch.WriteTo(writer);
        }

        /// <summary> The read-create method. </summary>
        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        /// <exception cref="FormatException"> The format is not supported. </exception>
        DecisionsPredicateQuestion IJsonModel<DecisionsPredicateQuestion>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsPredicateQuestion)JsonModelCreateCore(ref reader, options);

        /// <summary> The core read-create method. </summary>
        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        /// <exception cref="FormatException"> The format is not supported. </exception>
        protected override DecisionsQuestion JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsPredicateQuestion>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsPredicateQuestion)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsPredicateQuestion(document.RootElement, default(BinaryData), options);
        }

        /// <summary> Deserializes the JSON element. </summary>
        /// <param name="element"> The data to parse. </param>
        /// <param name="data"> The raw data. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsPredicateQuestion DeserializeDecisionsPredicateQuestion(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsQuestionKind kind = default;
            // Keeps the raw payload as the backing store of the patch; when reading from a
            // Utf8JsonReader no raw data exists and the patch starts empty.
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            IList<DecisionsInstructionsPart> instructions = default;
            string name = default;
            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("type"u8))
                {
                    kind = new DecisionsQuestionKind(property.Value.GetString());
                    continue;
                }
                if (property.NameEquals("instructions"u8))
                {
                    DeserializeInstructionsValue(property, ref instructions, options);
                    continue;
                }
                if (property.NameEquals("name"u8))
                {
                    name = property.Value.GetString();
                    continue;
                }
                // Any property not recognized here is stored under "$.<name>" with its raw JSON
                // bytes, so unknown fields are written back unchanged.
                patch.Set(new byte[] { (byte)'$', (byte)'.' }.Concat(System.Text.Encoding.UTF8.GetBytes(property.Name)).ToArray(), property.Value.GetUtf8Bytes());
            }
            // A payload without "instructions" still yields an empty list, never null, so
            // Instructions is always safe to enumerate.
            return new DecisionsPredicateQuestion(kind, in patch, instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>(), name);
        }

        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            // Reduces the path to start at the property name, so "$.instructions[0].text" is
            // compared as "instructions[0].text".
            var slicedPath = jsonPath.SliceToStartOfPropertyName();
            value = default;
            if (slicedPath.StartsWith("instructions"u8))
            {
                var propertyLength = "instructions"u8.Length;
                var propertyPath = slicedPath.Slice(propertyLength);
                if (Instructions == null)
                {
                    return false;
                }
                // A path naming "instructions" itself resolves to the whole array as currently
                // written, with removed items left out.
                if (propertyPath.IsEmpty)
                {
                    return TryResolveInstructionsArray(out value);
                }
                // A missing, unparsable or out-of-range index is not handled here and returns
                // false; an index equal to Count is also rejected.
                if (!propertyPath.TryGetIndex(out var index, out var nextSlash) || index >= Instructions.Count)
                {
                    return false;
                }
                if (Instructions[index] is null)
                {
                    return false;
                }
                // The remainder after the index is rebased onto the item's root: for
                // "instructions[0].text" the remainder ".text" becomes "$.text" in the item's
                // Patch.
                ReadOnlySpan<byte> remainder = propertyPath.Slice(nextSlash);
                byte[] itemPath = new byte[1 + remainder.Length];
                itemPath[0] = (byte)'$';
                remainder.CopyTo(new Span<byte>(itemPath).Slice(1));
                return Instructions[index].Patch.TryGetEncodedValue(itemPath, out value);
            }
            return false;
        }

        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            var slicedPath = jsonPath.SliceToStartOfPropertyName();
            if (slicedPath.StartsWith("instructions"u8))
            {
                var propertyLength = "instructions"u8.Length;
                var propertyPath = slicedPath.Slice(propertyLength);
                if (Instructions == null)
                {
                    return false;
                }
                // Unlike the getter, setting the whole "instructions" array falls through here as
                // a failed index parse, so that value stays on this model's Patch.
                if (!propertyPath.TryGetIndex(out var index, out var nextSlash) || index >= Instructions.Count)
                {
                    return false;
                }
                if (Instructions[index] is null)
                {
                    return false;
                }
                ReadOnlySpan<byte> remainder = propertyPath.Slice(nextSlash);
                byte[] itemPath = new byte[1 + remainder.Length];
                itemPath[0] = (byte)'$';
                remainder.CopyTo(new Span<byte>(itemPath).Slice(1));
                Instructions[index].Patch.Set(itemPath, value);
                // True signals the value now lives in the item's Patch and must not also be
                // recorded at this level.
                return true;
            }
            return false;
        }

        private bool TryResolveInstructionsArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            var activeInstructions = ActiveInstructions();
            // Serializes only the active items so a read of "$.instructions" matches what
            // JsonModelWriteCore would emit for the list.
            BinaryData serialized = ModelReaderWriter.Write(activeInstructions, ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch patch = new JsonPatch();
            patch.Set("$"u8, serialized.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Applies the same skip rules as the array writer: an index removed by this model's Patch,
        /// or an item whose Patch removes its own root, is omitted. Yields nothing when
        /// Instructions is undefined.
        /// </summary>
        private IEnumerable<DecisionsInstructionsPart> ActiveInstructions()
        {
            if (!Optional.IsCollectionDefined(Instructions))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "instructions"u8);
            for (int i = 0; i < Instructions.Count; i++)
            {
                if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
                {
                    continue;
                }
                if (Instructions[i] != null && Instructions[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                yield return Instructions[i];
            }
        }
    }
}
