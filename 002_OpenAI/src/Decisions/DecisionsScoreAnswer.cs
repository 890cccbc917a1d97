/*
 * Models a scored decision answer with a confidence, a name, a score and a list of per-label
 * probabilities, and converts it to and from JSON in the "J" format, with "W" resolving to "J".
 * Reading goes through DeserializeDecisionsScoreAnswer, which keeps the known properties as fields
 * and stores any other property in a JsonPatch under its "$.name" path. Writing emits each known
 * property unless the patch has an entry at that path, then lets the patch write its own entries.
 * The two value-taking constructors register PropagateGet and PropagateSet, so patch paths under
 * "$.probabilities[i]" are forwarded to the patch of the matching element. The write loop and
 * ActiveProbabilities use the same filter to leave out elements marked as removed.
 */
using System;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using OpenAI;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsScoreAnswer. </summary>
    [Experimental("OPENAI001")]
    public class DecisionsScoreAnswer : DecisionsAnswer, IJsonModel<DecisionsScoreAnswer>
    {
        /// <summary> Initializes a new instance of <see cref="DecisionsScoreAnswer"/>. </summary>
        /// <param name="confidence"> The confidence. </param>
        /// <param name="name"> The name. </param>
        /// <param name="probabilities"> The probabilities. </param>
        /// <param name="score"> The score. </param>
        internal DecisionsScoreAnswer(float confidence, string name, IEnumerable<DecisionsScoreProbability> probabilities, double score) : base(DecisionsAnswerKind.Score)
        {
            Confidence = confidence;
            Name = name;
            // ToList copies the caller's sequence into a new list, so later changes to that
            // sequence do not show up in Probabilities; a null sequence throws here.
            Probabilities = probabilities.ToList();
            Score = score;
            // Registering the propagators is what lets a path such as "$.probabilities[0].label"
            // reach an element's own patch; the parameterless constructor does not register them.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreAnswer"/> for deserialization. </summary>
        /// <param name="kind"> The kind. </param>
        /// <param name="patch">Patch tracking changes to the serialized properties of this model.</param>
        /// <param name="confidence"> The confidence. </param>
        /// <param name="name"> The name. </param>
        /// <param name="probabilities"> The probabilities. </param>
        /// <param name="score"> The score. </param>
        internal DecisionsScoreAnswer(DecisionsAnswerKind kind, in System.ClientModel.Primitives.JsonPatch patch, float confidence, string name, IList<DecisionsScoreProbability> probabilities, double score) : base(kind, in patch)
        {
            Confidence = confidence;
            Name = name;
            // A null list is replaced with an empty change-tracking list, so Probabilities is
            // never null after this constructor.
            Probabilities = probabilities ?? new ChangeTrackingList<DecisionsScoreProbability>();
            Score = score;
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsScoreAnswer"/> for reads through <see cref="System.ClientModel.Primitives.ModelReaderWriter"/>. </summary>
        internal DecisionsScoreAnswer()
        {
        }

        /// <summary> The confidence. </summary>
        public float Confidence { get; set; }

        /// <summary> The name. </summary>
        public string Name { get; set; }

        /// <summary> The probabilities. </summary>
        public IList<DecisionsScoreProbability> Probabilities { get; }

        /// <summary> The score. </summary>
        public double Score { get; set; }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsAnswer PersistableModelCreateCore(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // "W" resolves through GetFormatFromOptions, which returns "J", so both "W" and "J"
            // are read as JSON and every other format throws.
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreAnswer>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsScoreAnswer(document.RootElement, data, options);
                    }
                default:
                    // The message reports the requested format rather than the resolved one.
                    throw new FormatException($"The model {nameof(DecisionsScoreAnswer)} does not support reading '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            switch (options.Format == "W" ? ((IPersistableModel<DecisionsScoreAnswer>)this).GetFormatFromOptions(options) : options.Format)
            {
                case "J":
                    // The serialization is handed to ModelReaderWriter together with the library's
                    // OpenAIContext.Default.
                    return System.ClientModel.Primitives.ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsScoreAnswer)} does not support writing '{options.Format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsScoreAnswer>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreAnswer IPersistableModel<DecisionsScoreAnswer>.Create(BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (DecisionsScoreAnswer)PersistableModelCreateCore(data, options);

        /// <param name="options"> The client options for reading and writing models. </param>
        string IPersistableModel<DecisionsScoreAnswer>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // JSON is the only wire format this model has, so "W" always maps to it.
            return "J";
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsScoreAnswer>.Write(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // If the patch replaces the whole object at "$", that JSON is written as it stands and
            // none of the fields are serialized.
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
        protected override void JsonModelWriteCore(Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreAnswer)} does not support writing '{format}' format.");
            }

            // The base class writes its share of the object before this type adds its own
            // properties.
            base.JsonModelWriteCore(writer, options);
            // A patch entry at a property's path suppresses the field's own value, and
            // Patch.WriteTo at the end writes the patched value instead, so the property appears
            // only once.
            if (!Patch.Contains("$.confidence"u8))
            {
                writer.WritePropertyName("confidence"u8);
                writer.WriteNumberValue(Confidence);
            }
            // Name is written as a string when it is set and as an explicit JSON null otherwise;
            // neither happens if the patch covers "$.name".
            if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(Name);
            }
            else if (!Patch.Contains("$.name"u8))
            {
                writer.WriteNull("name"u8);
            }
            // When the patch holds the whole array, the array is written from the patch, unless it
            // is marked removed, in which case the property is left out entirely.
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
                // This checks once whether any patch entry lies under probabilities, so the
                // per-index removal lookups are only made when one might match.
                bool patchContainsProbabilities = Patch.Contains("$"u8, "probabilities"u8);
                for (int i = 0; i < Probabilities.Count; i++)
                {
                    // The index is the element's position in Probabilities; for example, if
                    // "$.probabilities[1]" is removed, element 1 is skipped and elements 0 and 2
                    // are still written in order.
                    if (patchContainsProbabilities && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.probabilities[{i}]")))
                    {
                        continue;
                    }
                    // A null element is still passed to WriteObjectValue, while a non-null element
                    // whose own patch marks "$" as removed is dropped.
                    if (Probabilities[i] == null || !Probabilities[i].Patch.IsRemoved("$"u8))
                    {
                        writer.WriteObjectValue(Probabilities[i], options);
                    }
                }
                // Patch entries held under "$.probabilities" are written inside the array before
                // it is closed.
                Patch.WriteTo(writer, "$.probabilities"u8);
                writer.WriteEndArray();
            }
            if (!Patch.Contains("$.score"u8))
            {
                writer.WritePropertyName("score"u8);
                writer.WriteNumberValue(Score);
            }
            // This writes the remaining patch entries, including unknown properties captured
            // during deserialization, so they survive a round trip.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsScoreAnswer IJsonModel<DecisionsScoreAnswer>.Create(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (DecisionsScoreAnswer)JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsAnswer JsonModelCreateCore(ref Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsScoreAnswer)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // With no raw data available, the patch built during deserialization starts over empty
            // memory.
            return DeserializeDecisionsScoreAnswer(document.RootElement, null, options);
        }

        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The data to deserialize. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsScoreAnswer DeserializeDecisionsScoreAnswer(JsonElement element, BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // A JSON null produces a null model rather than an exception.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsAnswerKind kind = default;
            // When the original bytes are available, the patch is built over them.
            var patch = new System.ClientModel.Primitives.JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            float confidence = default;
            string name = default;
            IList<DecisionsScoreProbability> probabilities = default;
            double score = default;
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    // The kind comes from the "type" property and stays at its default if that
                    // property is absent.
                    kind = new DecisionsAnswerKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("confidence"u8))
                {
                    // GetSingle throws if the value is not a number that fits in a float.
                    confidence = prop.Value.GetSingle();
                    continue;
                }
                if (prop.NameEquals("name"u8))
                {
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
                    List<DecisionsScoreProbability> array = new List<DecisionsScoreProbability>();
                    foreach (var item in prop.Value.EnumerateArray())
                    {
                        // Each element is given its own raw bytes, so that element's patch is
                        // built over them.
                        array.Add(DecisionsScoreProbability.DeserializeDecisionsScoreProbability(item, item.GetUtf8Bytes(), options));
                    }
                    probabilities = array;
                    continue;
                }
                if (prop.NameEquals("score"u8))
                {
                    score = prop.Value.GetDouble();
                    continue;
                }
                // An unknown property such as "extra" gets the path bytes "$.extra", and its raw
                // JSON value is stored in the patch so it can be written back out later.
                byte[] propertyName = Encoding.UTF8.GetBytes(prop.Name);
                byte[] path = new byte[2 + propertyName.Length];
                "$."u8.CopyTo(path);
                propertyName.CopyTo(path, 2);
                patch.Set(path, prop.Value.GetUtf8Bytes());
            }
            // A missing probabilities array becomes an empty change-tracking list, and a missing
            // confidence or score stays 0.
            return new DecisionsScoreAnswer(kind, patch, confidence, name, probabilities ?? new ChangeTrackingList<DecisionsScoreProbability>(), score);
        }

        /// <summary>
        /// This resolves reads for paths whose first segment starts with "probabilities". The bare
        /// name returns the whole array built from the active elements, while
        /// "probabilities[2].label" is rewritten to "$.label" and looked up in element 2's patch.
        /// Any other property name, a bad or out-of-range index, or a null element returns false.
        /// </summary>
        private bool PropagateGet(System.ReadOnlySpan<byte> jsonPath, out System.ClientModel.Primitives.JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> first = jsonPath.SliceToStartOfPropertyName();
            value = default;
            if (first.StartsWith("probabilities"u8))
            {
                var second = first.Slice("probabilities"u8.Length);
                if (Probabilities == null)
                {
                    return false;
                }
                if (second.IsEmpty)
                {
                    return TryResolveProbabilitiesArray(out value);
                }
                // TryGetIndex parses the bracketed index, and offset marks where the rest of the
                // path begins; an index past Count fails instead of throwing.
                if (!second.TryGetIndex(out var i, out var offset) || i >= Probabilities.Count)
                {
                    return false;
                }
                if (Probabilities[i] == null)
                {
                    return false;
                }
                ReadOnlySpan<byte> rest = second.Slice(offset);
                // The path is rebuilt relative to the element, so a rest of ".label" becomes
                // "$.label".
                byte[] path = new byte[1 + rest.Length];
                "$"u8.CopyTo(path);
                rest.CopyTo(path.AsSpan(1));
                return Probabilities[i].Patch.TryGetEncodedValue(path, out value);
            }
            return false;
        }

        /// <summary>
        /// This routes writes the same way as PropagateGet but has no whole-array case, so a path
        /// of just "probabilities" fails TryGetIndex and returns false.
        /// </summary>
        private bool PropagateSet(System.ReadOnlySpan<byte> jsonPath, System.ClientModel.Primitives.JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> first = jsonPath.SliceToStartOfPropertyName();
            if (first.StartsWith("probabilities"u8))
            {
                var second = first.Slice("probabilities"u8.Length);
                if (Probabilities == null)
                {
                    return false;
                }
                if (!second.TryGetIndex(out var i, out var offset) || i >= Probabilities.Count)
                {
                    return false;
                }
                if (Probabilities[i] == null)
                {
                    return false;
                }
                ReadOnlySpan<byte> rest = second.Slice(offset);
                byte[] path = new byte[1 + rest.Length];
                "$"u8.CopyTo(path);
                rest.CopyTo(path.AsSpan(1));
                // The value is stored in the element's own patch, so it is serialized together
                // with that element.
                Probabilities[i].Patch.Set(path, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The filtered elements are serialized to JSON, placed at "$" in a temporary patch and
        /// read back, which turns them into the encoded value the caller expects.
        /// </summary>
        private bool TryResolveProbabilitiesArray(out System.ClientModel.Primitives.JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData data = ModelReaderWriter.Write(ActiveProbabilities(), System.ClientModel.Primitives.ModelReaderWriterOptions.Json, OpenAIContext.Default);
            System.ClientModel.Primitives.JsonPatch patch = default;
            patch.Set("$"u8, data.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// This applies the same filter as the write loop, so a read of the whole array matches
        /// what serialization would write.
        /// </summary>
        private IEnumerable<DecisionsScoreProbability> ActiveProbabilities()
        {
            // An undefined collection yields no elements at all.
            if (!Optional.IsCollectionDefined(Probabilities))
            {
                yield break;
            }
            bool patchContainsProbabilities = Patch.Contains("$"u8, "probabilities"u8);
            for (int i = 0; i < Probabilities.Count; i++)
            {
                if (patchContainsProbabilities && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.probabilities[{i}]")))
                {
                    continue;
                }
                if (Probabilities[i] == null || !Probabilities[i].Patch.IsRemoved("$"u8))
                {
                    yield return Probabilities[i];
                }
            }
        }
    }
}
