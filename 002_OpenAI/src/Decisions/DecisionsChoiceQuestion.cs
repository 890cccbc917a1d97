/*
 * Models a choice question made of choices, instructions and an optional name, and reads and
 * writes it as JSON through the ModelReaderWriter interfaces. Only the "J" format is accepted.
 * Deserialization walks the object's properties, builds each choice from its own bytes, and sends
 * instructions through a hook. Any property it does not recognize is kept in a JsonPatch under
 * "$.<name>". Writing lets the base class go first, then emits each array unless the patch
 * replaces or removes it, and skips elements marked removed. Both data-bearing constructors
 * register PropagateGet and PropagateSet, so patch paths beneath choices or instructions reach the
 * element objects' own patches.
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions
{
    /// <summary>
    /// The serialization attribute routes reading of the instructions property to
    /// DeserializeInstructionsValue instead of a plain per-item loop.
    /// </summary>
    [Experimental("OPENAI001")]
    [CodeGenSerialization(nameof(Instructions), DeserializationValueHook = nameof(DeserializeInstructionsValue))]
    public class DecisionsChoiceQuestion : DecisionsQuestion, IJsonModel<DecisionsChoiceQuestion>, IPersistableModel<DecisionsChoiceQuestion>
    {
        /// <summary>
        /// Hands the helper two converters: one that wraps a bare string into a single
        /// DecisionsInputTextInstructionsPart, and the per-part deserializer for structured items.
        /// The result replaces whatever list was passed in by reference.
        /// </summary>
        private static void DeserializeInstructionsValue(JsonProperty property, ref IList<DecisionsInstructionsPart> instructions, ModelReaderWriterOptions options = null)
        {
            instructions = DecisionsSerializationHelpers.DeserializeTextOrParts(
                property,
                text => new DecisionsInputTextInstructionsPart { Text = text },
                DecisionsInstructionsPart.DeserializeDecisionsInstructionsPart,
                options);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceQuestion"/>. </summary>
        /// <param name="choices"> The choices that the user must select from. </param>
        /// <param name="instructions"> The instructions shown to the user. Strings and text parts are accepted. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="choices"/> or <paramref name="instructions"/> was null. </exception>
        public DecisionsChoiceQuestion(IEnumerable<DecisionsChoice> choices, IEnumerable<DecisionsInstructionsPart> instructions) : base(DecisionsQuestionKind.Choice)
        {
            Argument.AssertNotNull(choices, nameof(choices));
            Argument.AssertNotNull(instructions, nameof(instructions));

            // ToList builds new lists, so later changes to the caller's sequences do not alter
            // this question's Choices or Instructions.
            Choices = choices.ToList();
            Instructions = instructions.ToList();
            // Registered after the lists are assigned because both handlers index into Choices and
            // Instructions when the patch resolves nested paths.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceQuestion"/> for deserialization. </summary>
        internal DecisionsChoiceQuestion(DecisionsQuestionKind kind, in JsonPatch patch, IList<DecisionsChoice> choices, IList<DecisionsInstructionsPart> instructions, string name) : base(kind, patch)
        {
            // Null lists become empty ChangeTrackingLists, so after this constructor Choices and
            // Instructions are never null. Only the parameterless constructor leaves them unset.
            Choices = choices ?? new ChangeTrackingList<DecisionsChoice>();
            Instructions = instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>();
            Name = name;
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceQuestion"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsChoiceQuestion()
        {
        }

        /// <summary> The choices that the user must select from. </summary>
        public IList<DecisionsChoice> Choices { get; }
        /// <summary> The instructions shown to the user. Strings and text parts are accepted. </summary>
        public IList<DecisionsInstructionsPart> Instructions { get; }
        /// <summary> An optional name for the question. </summary>
        public string Name { get; set; }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsQuestion PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // A "W" request resolves through GetFormatFromOptions, which returns "J", so only "W"
            // and "J" get past the check and every other format throws.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceQuestion)} does not support reading '{options.Format}' format.");
            }
            using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
            // The original bytes are passed along so the new instance's patch is seeded with them.
            return DeserializeDecisionsChoiceQuestion(document.RootElement, data, options);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceQuestion)} does not support writing '{options.Format}' format.");
            }
            // ModelReaderWriter calls back into this type's IJsonModel Write to produce the bytes.
            return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsChoiceQuestion>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> Declares how the data is parsed. </param>
        DecisionsChoiceQuestion IPersistableModel<DecisionsChoiceQuestion>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsChoiceQuestion)PersistableModelCreateCore(data, options);
        /// <param name="options"> The options to define the expected data format when persisting.</param>
        string IPersistableModel<DecisionsChoiceQuestion>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The options to control the writer behavior. </param>
        void IJsonModel<DecisionsChoiceQuestion>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root "$" replaces the whole object, so its stored JSON is
            // written raw and no property is written from the fields.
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
            // Re-checked here because derived or base callers can reach this core writer without
            // passing through the persistable entry point.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceQuestion)} does not support writing '{format}' format.");
            }

            // The base writes its properties first, so this class's properties follow inside the
            // same open object.
            base.JsonModelWriteCore(writer, options);
            // A patch value for the whole "$.choices" path overrides the in-memory list. If that
            // entry is a removal the property is omitted; otherwise the patched JSON is written in
            // place of the list.
            if (Patch.Contains("$.choices"u8))
            {
                if (!Patch.IsRemoved("$.choices"u8))
                {
                    writer.WritePropertyName("choices"u8);
                    Patch.WriteTo(writer, "$.choices"u8);
                }
            }
            else
            {
                writer.WritePropertyName("choices"u8);
                writer.WriteStartArray();
                // Computed once so the loop only does per-index removal lookups when the patch
                // holds something under choices.
                bool hasChoicesPatch = Patch.Contains("$"u8, "choices"u8);
                for (int i = 0; i < Choices.Count; i++)
                {
                    // For example, with three choices and "$.choices[1]" marked removed, only
                    // elements 0 and 2 are written. An element whose own root patch is removed is
                    // skipped too, while a null element is still handed to WriteObjectValue.
                    if (!hasChoicesPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.choices[{i}]")))
                    {
                        if (Choices[i] == null || !Choices[i].Patch.IsRemoved("$"u8))
                        {
                            writer.WriteObjectValue(Choices[i], options);
                        }
                    }
                }
                // Writes whatever the patch holds for the choices array while the array is still
                // open, so it lands inside it before the closing bracket.
                Patch.WriteTo(writer, "$.choices"u8);
                writer.WriteEndArray();
            }
            // Same override-or-filter logic as for choices, applied to the instructions array.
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
                bool hasInstructionsPatch = Patch.Contains("$"u8, "instructions"u8);
                for (int i = 0; i < Instructions.Count; i++)
                {
                    // Index-based removal paths refer to positions in the current Instructions
                    // list, so removing an item from the list shifts which index a stored removal
                    // applies to.
                    if (!hasInstructionsPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
                    {
                        if (Instructions[i] == null || !Instructions[i].Patch.IsRemoved("$"u8))
                        {
                            writer.WriteObjectValue(Instructions[i], options);
                        }
                    }
                }
                Patch.WriteTo(writer, "$.instructions"u8);
                writer.WriteEndArray();
            }
            // Name is skipped when unset or when the patch has its own "$.name" entry. In that
            // case the patched value is emitted by the final WriteTo.
            if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(Name);
            }
            // Writes the remaining root-level patch entries, including unrecognized properties
            // captured during deserialization, so they round-trip into the output.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsChoiceQuestion IJsonModel<DecisionsChoiceQuestion>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsChoiceQuestion)JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsQuestion JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            // Same "W"-to-"J" resolution as the other entry points.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceQuestion>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceQuestion)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // A reader supplies no BinaryData, so the patch of a question built this way starts
            // empty.
            return DeserializeDecisionsChoiceQuestion(document.RootElement, null, options);
        }

        internal static DecisionsChoiceQuestion DeserializeDecisionsChoiceQuestion(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null produces a null question rather than an empty instance.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsQuestionKind kind = default;
            // The patch is seeded with the source bytes when they are available, and with empty
            // memory otherwise.
            JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            IList<DecisionsChoice> choices = default;
            IList<DecisionsInstructionsPart> instructions = default;
            string name = default;
            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("type"u8))
                {
                    // The discriminator is copied from "type" into the kind passed to the base
                    // constructor.
                    kind = new DecisionsQuestionKind(property.Value.GetString());
                    continue;
                }
                if (property.NameEquals("choices"u8))
                {
                    List<DecisionsChoice> array = new List<DecisionsChoice>();
                    foreach (var item in property.Value.EnumerateArray())
                    {
                        // Each choice gets the bytes of its own element, so that choice's patch
                        // covers only its element.
                        array.Add(DecisionsChoice.DeserializeDecisionsChoice(item, item.GetUtf8Bytes(), options));
                    }
                    choices = array;
                    continue;
                }
                if (property.NameEquals("instructions"u8))
                {
                    // The hook accepts either a string or an array for instructions; see
                    // DeserializeInstructionsValue.
                    DeserializeInstructionsValue(property, ref instructions, options);
                    continue;
                }
                if (property.NameEquals("name"u8))
                {
                    name = property.Value.GetString();
                    continue;
                }
                // An unknown property is stored as raw bytes under "$.<name>". For example,
                // {"extra":5} leaves a patch entry "$.extra" holding 5, which the root WriteTo
                // emits again later.
                patch.Set([.. "$."u8, .. Encoding.UTF8.GetBytes(property.Name)], property.Value.GetUtf8Bytes());
            }
            // A missing "choices" or "instructions" property yields an empty list, not null.
            return new DecisionsChoiceQuestion(kind, patch, choices ?? new ChangeTrackingList<DecisionsChoice>(), instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>(), name);
        }

        /// <summary>
        /// Resolves patch reads that point into this model's arrays, with the path trimmed to start
        /// at the property name. A bare "choices" or "instructions" returns the serialized active
        /// array. An indexed path is forwarded to that element's patch. For a remainder of "[2].x"
        /// after "choices", TryGetIndex yields index 2, and the read becomes "$.x" on
        /// Choices[2].Patch.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            jsonPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            if (jsonPath.StartsWith("choices"u8))
            {
                // The byte length of "choices", so the slice begins right after the property name.
                const int Length = 7;
                var current = jsonPath.Slice(Length);
                if (Choices == null)
                {
                    value = default;
                    return false;
                }
                if (current.IsEmpty)
                {
                    return TryResolveChoicesArray(out value);
                }
                // An index at or beyond Count, or a remainder that is not an index, resolves to
                // nothing.
                if (current.TryGetIndex(out var choicesIndex, out var choicesConsumed) && choicesIndex < Choices.Count)
                {
                    if (Choices[choicesIndex] == null)
                    {
                        value = default;
                        return false;
                    }
                    ref var choicesPatch = ref Choices[choicesIndex].Patch;
                    return choicesPatch.TryGetEncodedValue([.. "$"u8, ..current.Slice(choicesConsumed)], out value);
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            if (jsonPath.StartsWith("instructions"u8))
            {
                // The byte length of "instructions".
                const int Length = 12;
                var current = jsonPath.Slice(Length);
                if (Instructions == null)
                {
                    value = default;
                    return false;
                }
                if (current.IsEmpty)
                {
                    return TryResolveInstructionsArray(out value);
                }
                if (current.TryGetIndex(out var instructionsIndex, out var instructionsConsumed) && instructionsIndex < Instructions.Count)
                {
                    if (Instructions[instructionsIndex] == null)
                    {
                        value = default;
                        return false;
                    }
                    ref var instructionsPatch = ref Instructions[instructionsIndex].Patch;
                    return instructionsPatch.TryGetEncodedValue([.. "$"u8, ..current.Slice(instructionsConsumed)], out value);
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Only indexed paths into an existing non-null element are handled. Such a value is
        /// written into that element's patch with the remainder rooted at "$", and true is
        /// returned. A path naming the whole array, an out-of-range index or any other property
        /// returns false.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            jsonPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            if (jsonPath.StartsWith("choices"u8))
            {
                const int Length = 7;
                var current = jsonPath.Slice(Length);
                if (Choices == null)
                {
                    return false;
                }
                if (current.TryGetIndex(out var choicesIndex, out var choicesConsumed) && choicesIndex < Choices.Count)
                {
                    if (Choices[choicesIndex] == null)
                    {
                        return false;
                    }
                    ref var choicesPatch = ref Choices[choicesIndex].Patch;
                    // For a remainder of "[0].label" the element receives "$.label". Storing it
                    // there keeps the change with the element object and out of this question's
                    // own patch.
                    choicesPatch.Set([.. "$"u8, ..current.Slice(choicesConsumed)], value);
                    return true;
                }
                return false;
            }
            if (jsonPath.StartsWith("instructions"u8))
            {
                const int Length = 12;
                var current = jsonPath.Slice(Length);
                if (Instructions == null)
                {
                    return false;
                }
                if (current.TryGetIndex(out var instructionsIndex, out var instructionsConsumed) && instructionsIndex < Instructions.Count)
                {
                    if (Instructions[instructionsIndex] == null)
                    {
                        return false;
                    }
                    ref var instructionsPatch = ref Instructions[instructionsIndex].Patch;
                    instructionsPatch.Set([.. "$"u8, ..current.Slice(instructionsConsumed)], value);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the array value for a whole-array read. The active choices are serialized, placed
        /// into a temporary patch at "$", and read back in encoded form, so removed elements are
        /// absent from the result.
        /// </summary>
        private bool TryResolveChoicesArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData bytes = ModelReaderWriter.Write(ActiveChoices(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch patch = default;
            patch.Set("$"u8, bytes.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Applies the same filter as the write loop: it drops indices removed in this patch and
        /// elements whose own root patch is removed. An undefined collection yields no elements.
        /// </summary>
        private IEnumerable<DecisionsChoice> ActiveChoices()
        {
            if (!Optional.IsCollectionDefined(Choices))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "choices"u8);
            for (int i = 0; i < Choices.Count; i++)
            {
                if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.choices[{i}]")))
                {
                    if (Choices[i] == null || !Choices[i].Patch.IsRemoved("$"u8))
                    {
                        yield return Choices[i];
                    }
                }
            }
        }

        /// <summary>
        /// Same whole-array resolution as TryResolveChoicesArray, applied to the active
        /// instructions.
        /// </summary>
        private bool TryResolveInstructionsArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData bytes = ModelReaderWriter.Write(ActiveInstructions(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch patch = default;
            patch.Set("$"u8, bytes.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Mirrors ActiveChoices for instructions, so a patch read of the array matches what
        /// JsonModelWriteCore would emit.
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
                if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
                {
                    if (Instructions[i] == null || !Instructions[i].Patch.IsRemoved("$"u8))
                    {
                        yield return Instructions[i];
                    }
                }
            }
        }

    }
}
