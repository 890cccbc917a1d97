/*
 * Represents the choice kind of DecisionsAnswer, holding a chosen value, a confidence, a nullable
 * name and a list of per-option probabilities, and converts it to and from JSON in the "J" format
 * only. DeserializeDecisionsChoiceAnswer reads "type", "choice", "confidence", "name" and
 * "probabilities", stores every other property in the JsonPatch inherited from the base by path,
 * and hands kind and patch to the base constructor. Writing first calls the base writer, then
 * writes each property unless the patch holds an entry for its path, writes name as JSON null when
 * unset, and drops probability items that a patch marks as removed. The propagators route paths
 * under "choice" to Choice's patch and "probabilities[i]" to the patch of item i, and answer a
 * bare "probabilities" by serializing the items that are still active.
 */
#nullable disable

using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace OpenAI.Decisions
{
    /// <summary> An answer holding the chosen option, a confidence, an optional name and the probabilities of the considered options. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsChoiceAnswer : DecisionsAnswer, IJsonModel<DecisionsChoiceAnswer>
    {
        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceAnswer"/>. </summary>
        internal DecisionsChoiceAnswer(DecisionsChoiceValue choice, float confidence, string name, IEnumerable<DecisionsChoiceProbability> probabilities) : base(DecisionsAnswerKind.Choice)
        {
            Choice = choice;
            Confidence = confidence;
            Name = name;
            // ToList copies the caller's sequence into a new list, so later changes to that
            // sequence are not seen; a null sequence makes ToList throw.
            Probabilities = probabilities.ToList();
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceAnswer"/> for deserialization. </summary>
        internal DecisionsChoiceAnswer(DecisionsAnswerKind kind, in JsonPatch patch, DecisionsChoiceValue choice, float confidence, string name, IList<DecisionsChoiceProbability> probabilities) : base(kind, in patch)
        {
            Choice = choice;
            Confidence = confidence;
            Name = name;
            // A missing list becomes an empty ChangeTrackingList, so Probabilities is never null
            // after this constructor.
            Probabilities = probabilities ?? new ChangeTrackingList<DecisionsChoiceProbability>();
            // Set after the base constructor has stored the patch, so the callbacks attach to the
            // patch this object keeps.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsChoiceAnswer"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsChoiceAnswer()
        {
        }

        /// <summary> The chosen answer option. </summary>
        public DecisionsChoiceValue Choice { get; set; }

        /// <summary> How confident the system is about choosing this answer option. </summary>
        public float Confidence { get; set; }

        /// <summary> An optional name of the answer option. </summary>
        public string Name { get; set; }

        /// <summary> The estimated probability of each considered answer option. </summary>
        public IList<DecisionsChoiceProbability> Probabilities { get; }

        /// <summary>
        /// Declared to return DecisionsAnswer to override the base method; the explicit Create
        /// below casts the result back.
        /// </summary>
        protected override DecisionsAnswer PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            switch ((options.Format == "W" ? ((IPersistableModel<DecisionsChoiceAnswer>)this).GetFormatFromOptions(options) : options.Format))
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsChoiceAnswer(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoiceAnswer)} does not support reading '{options.Format}' format.");
            }
        }

        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceAnswer>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsChoiceAnswer)} does not support writing '{options.Format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsChoiceAnswer>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because the core method returns what DeserializeDecisionsChoiceAnswer
        /// built.
        /// </summary>
        DecisionsChoiceAnswer IPersistableModel<DecisionsChoiceAnswer>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsChoiceAnswer)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsChoiceAnswer>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsChoiceAnswer>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A root patch entry replaces the whole object, including the properties written by
            // the base class.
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
        protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceAnswer)} does not support writing '{format}' format.");
            }

            // The base properties are written first, inside the same JSON object, ahead of this
            // type's properties.
            base.JsonModelWriteCore(writer, options);
            // Empty branch: a patch entry at "$.choice" takes the place of Choice, so nothing is
            // written for it here.
            if (Patch.Contains("$.choice"u8))
            {
            }
            else
            {
                writer.WritePropertyName("choice"u8);
                writer.WriteObjectValue(Choice, options);
            }
            if (Patch.Contains("$.confidence"u8))
            {
            }
            else
            {
                writer.WritePropertyName("confidence"u8);
                // Confidence is always written as a number, so an unset value appears as 0.
                writer.WriteNumberValue(Confidence);
            }
            if (Optional.IsDefined(Name))
            {
                if (Patch.Contains("$.name"u8))
                {
                }
                else
                {
                    writer.WritePropertyName("name"u8);
                    writer.WriteStringValue(Name);
                }
            }
            else
            {
                if (Patch.Contains("$.name"u8))
                {
                }
                else
                {
                    // Unlike an unset optional string elsewhere, an unset name is written as an
                    // explicit JSON null, unless the patch holds an entry for "$.name".
                    writer.WriteNull("name"u8);
                }
            }
            // A patch entry for the whole array wins: its JSON is written in place of the list,
            // and if that entry marks a removal, the property is left out altogether.
            if (Patch.Contains("$.probabilities"u8))
            {
                if (!Patch.IsRemoved("$.probabilities"u8))
                {
                    writer.WritePropertyName("probabilities"u8);
                    Patch.WriteTo(writer, "$.probabilities"u8);
                }
            }
            else
            {
                writer.WritePropertyName("probabilities"u8);
                writer.WriteStartArray();
                // Checked once before the loop, so the per-index paths are only encoded and looked
                // up when this is true.
                bool hasPatch = Patch.Contains("$"u8, "probabilities"u8);
                for (int i = 0; i < Probabilities.Count; i++)
                {
                    // An index removed through the patch is skipped: with three items and
                    // "$.probabilities[1]" removed, only items 0 and 2 are written.
                    if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.probabilities[{i}]")))
                    {
                        continue;
                    }
                    // An item whose own patch marks its root as removed is also skipped; null
                    // items are still passed to the writer.
                    if (Probabilities[i] is not null && Probabilities[i].Patch.IsRemoved("$"u8))
                    {
                        continue;
                    }
                    writer.WriteObjectValue(Probabilities[i], options);
                }

                // Writes the patch's entries for this array inside it, after the surviving items
                // and before the closing bracket.
                Patch.WriteTo(writer, "$.probabilities"u8);
                writer.WriteEndArray();
            }
            // Writes the patch entries left over, such as unknown properties captured during
            // deserialization.
            Patch.WriteTo(writer);
        }

        DecisionsChoiceAnswer IJsonModel<DecisionsChoiceAnswer>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsChoiceAnswer)JsonModelCreateCore(ref reader, options);

        /// <summary> The JSON reader. </summary>
        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsAnswer JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsChoiceAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsChoiceAnswer)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // A reader gives no source bytes, so the patch starts from empty memory.
            return DeserializeDecisionsChoiceAnswer(document.RootElement, null, options);
        }

        internal static DecisionsChoiceAnswer DeserializeDecisionsChoiceAnswer(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }

            // If "type" is absent, kind stays at its default value.
            DecisionsAnswerKind kind = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            DecisionsChoiceValue choice = default;
            float confidence = default;
            string name = default;
            IList<DecisionsChoiceProbability> probabilities = default;
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsAnswerKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("choice"u8))
                {
                    choice = DecisionsChoiceValue.DeserializeDecisionsChoiceValue(prop.Value, ModelSerializationExtensions.GetUtf8Bytes(prop.Value), options);
                    continue;
                }
                if (prop.NameEquals("confidence"u8))
                {
                    // GetSingle throws when the value is not a JSON number.
                    confidence = prop.Value.GetSingle();
                    continue;
                }
                if (prop.NameEquals("name"u8))
                {
                    // An explicit null name is kept as null and is later written back as null.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        name = null;
                    }
                    else
                    {
                        name = prop.Value.GetString();
                    }
                    continue;
                }
                if (prop.NameEquals("probabilities"u8))
                {
                    // Each array element is deserialized with its own raw bytes, so every item's
                    // patch can keep properties unknown to it.
                    List<DecisionsChoiceProbability> array = new List<DecisionsChoiceProbability>();
                    foreach (var item in prop.Value.EnumerateArray())
                    {
                        array.Add(DecisionsChoiceProbability.DeserializeDecisionsChoiceProbability(item, ModelSerializationExtensions.GetUtf8Bytes(item), options));
                    }
                    probabilities = array;
                    continue;
                }
                byte[] span = Encoding.UTF8.GetBytes($"$.{prop.Name}");
                patch.Set(span, ModelSerializationExtensions.GetUtf8Bytes(prop.Value));
            }
            // A missing "probabilities" property becomes an empty ChangeTrackingList rather than
            // null.
            return new DecisionsChoiceAnswer(kind, in patch, choice, confidence, name, probabilities ?? new ChangeTrackingList<DecisionsChoiceProbability>());
        }

        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> slicedPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            value = default;
            if (slicedPath.StartsWith("choice"u8))
            {
                if (Choice is null)
                {
                    return false;
                }
                // When slicing leaves "choice.x", the nested path becomes "$.x" and is looked up
                // in Choice's patch; a null Choice gives no match.
                byte[] valuePath = [.. "$"u8, .. slicedPath.Slice("choice"u8.Length)];
                return Choice.Patch.TryGetEncodedValue(valuePath, out value);
            }

            if (slicedPath.StartsWith("probabilities"u8))
            {
                // What follows the name is the index part: with "probabilities[2].x", sliceIndex
                // is "[2].x".
                ReadOnlySpan<byte> sliceIndex = slicedPath.Slice("probabilities"u8.Length);
                if (Probabilities is null)
                {
                    return false;
                }
                if (sliceIndex.IsEmpty)
                {
                    // A bare "probabilities" path with nothing after it asks for the whole array,
                    // which is built from the items still active.
                    return TryResolveProbabilitiesArray(out value);
                }
                // If no index can be read, or the index is past the end (for example 5 with three
                // items), the lookup fails instead of indexing out of range.
                if (!ModelSerializationExtensions.TryGetIndex(sliceIndex, out int index, out int indexEnd) || index >= Probabilities.Count)
                {
                    return false;
                }
                if (Probabilities[index] is null)
                {
                    return false;
                }
                // If TryGetIndex yields index 2 with indexEnd just past the bracket, the remaining
                // ".x" becomes "$.x" in item 2's patch.
                byte[] valuePath = [.. "$"u8, .. sliceIndex.Slice(indexEnd)];
                return Probabilities[index].Patch.TryGetEncodedValue(valuePath, out value);
            }

            return false;
        }

        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> slicedPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            if (slicedPath.StartsWith("choice"u8))
            {
                if (Choice is null)
                {
                    return false;
                }
                byte[] valuePath = [.. "$"u8, .. slicedPath.Slice("choice"u8.Length)];
                Choice.Patch.Set(valuePath, value);
                return true;
            }

            if (slicedPath.StartsWith("probabilities"u8))
            {
                ReadOnlySpan<byte> sliceIndex = slicedPath.Slice("probabilities"u8.Length);
                if (Probabilities is null)
                {
                    return false;
                }
                // There is no branch for an empty index here, so setting a bare "probabilities"
                // path is not forwarded and returns false.
                if (!ModelSerializationExtensions.TryGetIndex(sliceIndex, out int index, out int indexEnd) || index >= Probabilities.Count)
                {
                    return false;
                }
                if (Probabilities[index] is null)
                {
                    return false;
                }
                byte[] valuePath = [.. "$"u8, .. sliceIndex.Slice(indexEnd)];
                Probabilities[index].Patch.Set(valuePath, value);
                // True signals that the item's own patch took the value.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serializes the active items as a JSON array, stores those bytes at "$" in a fresh local
        /// patch, and reads them back as an encoded value, so the result already leaves out removed
        /// items.
        /// </summary>
        private bool TryResolveProbabilitiesArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData data = ModelReaderWriter.Write<IEnumerable<DecisionsChoiceProbability>>(ActiveProbabilities(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch patch = default;
            patch.Set("$"u8, data.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Lazily applies the same filter as the write loop, so the resolved array and the written
        /// array skip the same items.
        /// </summary>
        private IEnumerable<DecisionsChoiceProbability> ActiveProbabilities()
        {
            // Yields nothing when Optional.IsCollectionDefined rejects the list.
            if (!Optional.IsCollectionDefined(Probabilities))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "probabilities"u8);
            for (int i = 0; i < Probabilities.Count; i++)
            {
                if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.probabilities[{i}]")))
                {
                    continue;
                }
                if (Probabilities[i] is not null && Probabilities[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                yield return Probabilities[i];
            }
        }
    }
}
