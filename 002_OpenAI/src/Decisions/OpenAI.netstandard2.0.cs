/*
 * Defines the JSON models for a decisions result: a resource holding a list of polymorphic
 * answers, a model name and a usage object, plus two string-backed value types used as open-ended
 * enumerations. Reads go through ModelReaderWriter or IJsonModel into the static Deserialize
 * methods. Known properties fill fields, and every other property is stored in a per-object
 * JsonPatch keyed by its JSON path. Writes emit known properties unless the patch overrides them
 * at the same path, then let the patch write its own entries. On the resource, patch paths under
 * "usage" or "answers[i]" are routed into the matching child's own patch by two propagator
 * callbacks.
 */
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenAI.Decisions
{
    /// <summary>
    /// Top-level model; JsonModelWriteCore and ActiveAnswers both consult the patch so that removed
    /// answers are left out.
    /// </summary>
    [Experimental("OPENAI001")]
    public class DecisionResource : IJsonModel<DecisionResource>, IPersistableModel<DecisionResource>
    {
        /// <summary>
        /// Holds patch entries and properties not mapped to fields; Patch returns it by ref so that
        /// callers edit this field directly, not a copy of the struct.
        /// </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;
        /// <summary>
        /// Copies the answers with ToList, so later changes to the caller's sequence are not seen
        /// here; a null sequence makes ToList throw. Registers the propagators so that paths under
        /// usage and answers reach the child objects.
        /// </summary>
        internal DecisionResource(IEnumerable<DecisionsAnswer> answers, string model, DecisionsUsage usage)
        {
            Answers = answers.ToList();
            Model = model;
            Usage = usage;
            _patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary>
        /// Used by deserialization; a null list becomes an empty ChangeTrackingList, so Answers is
        /// never null after this constructor.
        /// </summary>
        internal DecisionResource(IList<DecisionsAnswer> answers, string model, DecisionsUsage usage, in JsonPatch patch)
        {
            Answers = answers ?? new ChangeTrackingList<DecisionsAnswer>();
            Model = model;
            Usage = usage;
            // The incoming struct is copied into the field first; propagators are then set on the
            // field itself, because setting them on the parameter would not affect the stored
            // copy.
            _patch = patch;
            _patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionResource"/> for reads through <see cref="System.ClientModel.Primitives.ModelReaderWriter"/>. </summary>
        internal DecisionResource()
        {
        }

        [JsonIgnore]
        [Experimental("SCME0001")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ref JsonPatch Patch => ref _patch;

        /// <summary>
        /// Get-only, but the list is mutable; added or removed items are what the writer
        /// serializes.
        /// </summary>
        public IList<DecisionsAnswer> Answers { get; }
        public string Model { get; set; }
        public DecisionsUsage Usage { get; set; }

        /// <summary>
        /// Format "W" is resolved through GetFormatFromOptions to "J", so both "W" and "J" are
        /// accepted and any other value, for example "X", throws FormatException.
        /// </summary>
        protected virtual DecisionResource PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionResource>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionResource does not support reading '" + options.Format + "' format.");
            }
            // Passes the raw bytes along so that the new object's patch is seeded with the
            // original payload.
            using (JsonDocument document = JsonDocument.Parse((ReadOnlyMemory<byte>)data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionResource(document.RootElement, data, options);
            }
        }
        /// <summary>
        /// Same format rule as reading; the actual JSON comes from ModelReaderWriter using
        /// OpenAIContext.Default, which reaches IJsonModel.Write below.
        /// </summary>
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionResource>)this).GetFormatFromOptions(options) : options.Format;
            if (format == "J")
            {
                return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
            }
            throw new FormatException("The model DecisionResource does not support writing '" + options.Format + "' format.");
        }
        BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionResource>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        DecisionResource System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionResource>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionResource>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <summary>
        /// Parses the body of the raw HTTP response with the wire options; a JSON null body yields
        /// null rather than an instance.
        /// </summary>
        public static explicit operator DecisionResource(ClientResult result)
        {
            BinaryData data = result.GetRawResponse().Content;
            using (JsonDocument document = JsonDocument.Parse((ReadOnlyMemory<byte>)data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionResource(document.RootElement, data, ModelSerializationExtensions.WireOptions);
            }
        }

        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionResource>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch value at the root "$" replaces the whole object: that raw JSON is written as
            // is and no field is serialized.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue((ReadOnlySpan<byte>)Patch.GetJson("$"u8), false);
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Each known property is written from its field only when the patch has no entry at its
        /// path; otherwise the patch supplies it. The final Patch.WriteTo emits the remaining patch
        /// entries, including unknown properties captured on read.
        /// </summary>
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionResource>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionResource does not support writing '" + format + "' format.");
            }
            // A patch entry for the whole "$.answers" array wins: if it marks removal the property
            // is omitted entirely, otherwise the patch writes the replacement array.
            if (Patch.Contains("$.answers"u8))
            {
                if (!Patch.IsRemoved("$.answers"u8))
                {
                    writer.WritePropertyName("answers"u8);
                    Patch.WriteTo(writer, "$.answers"u8);
                }
            }
            else
            {
                writer.WritePropertyName("answers"u8);
                writer.WriteStartArray();
                // Checked once, so index paths are only built and looked up when the patch holds
                // something under answers.
                bool hasPatch = Patch.Contains("$"u8, "answers"u8);
                for (int i = 0; i < Answers.Count; i++)
                {
                    // Indices are positions in Answers, so a removal at "$.answers[2]" skips the
                    // third stored answer even if earlier ones were also skipped.
                    if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.answers[{0}]", i))))
                    {
                        continue;
                    }
                    // An answer whose own patch marks its root as removed is dropped from the
                    // array as well.
                    if (Answers[i] != null && Answers[i].Patch.IsRemoved("$"u8))
                    {
                        continue;
                    }
                    writer.WriteObjectValue(Answers[i], options);
                }
                // Writes any patch entries for the array inside it, before the closing bracket.
                Patch.WriteTo(writer, "$.answers"u8);
                writer.WriteEndArray();
            }
            if (!Patch.Contains("$.model"u8))
            {
                writer.WritePropertyName("model"u8);
                writer.WriteStringValue(Model);
            }
            if (!Patch.Contains("$.usage"u8))
            {
                writer.WritePropertyName("usage"u8);
                writer.WriteObjectValue(Usage, options);
            }
            Patch.WriteTo(writer);
        }

        DecisionResource System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionResource>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        /// <summary>
        /// Reads one JSON value from the reader. No raw bytes are available here, so the resource's
        /// patch starts empty, while each answer still gets its own element bytes.
        /// </summary>
        protected virtual DecisionResource JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionResource>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionResource does not support reading '" + format + "' format.");
            }
            using (JsonDocument document = JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionResource(document.RootElement, null, options);
            }
        }

        /// <summary>
        /// Returns null for a JSON null. Property names are matched by exact UTF-8 bytes; if a name
        /// repeats, the later value replaces the earlier one.
        /// </summary>
        internal static DecisionResource DeserializeDecisionResource(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            IList<DecisionsAnswer> answers = null;
            string model = null;
            DecisionsUsage usage = null;
            // When the caller has the original bytes, the patch is built over them; otherwise it
            // starts from empty memory.
            JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("answers"u8))
                {
                    List<DecisionsAnswer> array = new List<DecisionsAnswer>();
                    foreach (JsonElement item in property.Value.EnumerateArray())
                    {
                        // Each answer receives its own element's bytes, so its patch is seeded
                        // independently of the parent.
                        array.Add(DecisionsAnswer.DeserializeDecisionsAnswer(item, item.GetUtf8Bytes(), options));
                    }
                    answers = array;
                    continue;
                }
                if (property.NameEquals("model"u8))
                {
                    model = property.Value.GetString();
                    continue;
                }
                if (property.NameEquals("usage"u8))
                {
                    usage = DecisionsUsage.DeserializeDecisionsUsage(property.Value, property.Value.GetUtf8Bytes(), options);
                    continue;
                }
                // Any unmatched property is kept in the patch under "$." plus its name with its
                // raw JSON, e.g. {"id":"x"} stores "\"x\"" at "$.id", so it is written back out
                // unchanged.
                ReadOnlySpan<byte> prefix = "$."u8;
                byte[] name = Encoding.UTF8.GetBytes(property.Name);
                byte[] path = new byte[prefix.Length + name.Length];
                prefix.CopyTo(path);
                name.AsSpan().CopyTo(path.AsSpan(prefix.Length));
                patch.Set(path, property.Value.GetUtf8Bytes());
            }
            // A missing "answers" property still produces an empty list, not null.
            return new DecisionResource(answers ?? new ChangeTrackingList<DecisionsAnswer>(), model, usage, in patch);
        }

        /// <summary>
        /// Called by the patch to read a path it does not hold itself. For "$.answers[1].type",
        /// local is "answers[1].type", rest is "[1].type"; TryGetIndex yields index 1, the
        /// remaining ".type" becomes "$.type", and Answers[1].Patch is asked for it.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> local = jsonPath.SliceToStartOfPropertyName();
            value = default;
            // A usage path is rebased onto the usage object's root, so "usage.total" becomes
            // "$.total" on Usage.Patch; a null Usage gives no value.
            if (local.StartsWith("usage"u8))
            {
                if (Usage == null)
                {
                    return false;
                }
                byte[] path = CombinePath(local.Slice("usage"u8.Length));
                return Usage.Patch.TryGetEncodedValue(path, out value);
            }
            if (local.StartsWith("answers"u8))
            {
                ReadOnlySpan<byte> rest = local.Slice("answers"u8.Length);
                if (Answers == null)
                {
                    return false;
                }
                // A bare "answers" path with no index resolves to the whole array, as built from
                // the answers that have not been removed.
                if (rest.IsEmpty)
                {
                    return TryResolveAnswersArray(out value);
                }
                // An index that cannot be parsed or is past the end, for example 3 with three
                // answers, reports no value instead of throwing.
                if (!rest.TryGetIndex(out int index, out int bytesConsumed) || index >= Answers.Count)
                {
                    return false;
                }
                if (Answers[index] == null)
                {
                    return false;
                }
                byte[] path = CombinePath(rest.Slice(bytesConsumed));
                return Answers[index].Patch.TryGetEncodedValue(path, out value);
            }
            return false;
        }

        /// <summary>
        /// The write-side counterpart: a set under usage or answers[i] is stored in that child's
        /// patch and true is returned to say it was handled. Unlike PropagateGet there is no branch
        /// for a bare "answers" path.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> local = jsonPath.SliceToStartOfPropertyName();
            if (local.StartsWith("usage"u8))
            {
                if (Usage == null)
                {
                    return false;
                }
                byte[] path = CombinePath(local.Slice("usage"u8.Length));
                Usage.Patch.Set(path, value);
                return true;
            }
            if (local.StartsWith("answers"u8))
            {
                ReadOnlySpan<byte> rest = local.Slice("answers"u8.Length);
                if (Answers == null)
                {
                    return false;
                }
                if (!rest.TryGetIndex(out int index, out int bytesConsumed) || index >= Answers.Count)
                {
                    return false;
                }
                if (Answers[index] == null)
                {
                    return false;
                }
                byte[] path = CombinePath(rest.Slice(bytesConsumed));
                Answers[index].Patch.Set(path, value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefixes the remainder with "$" to form a child-root path: ".type" gives "$.type", and
        /// an empty remainder gives "$", the child's root.
        /// </summary>
        private static byte[] CombinePath(ReadOnlySpan<byte> rest)
        {
            ReadOnlySpan<byte> root = "$"u8;
            byte[] path = new byte[root.Length + rest.Length];
            root.CopyTo(path);
            rest.CopyTo(path.AsSpan(root.Length));
            return path;
        }

        /// <summary>
        /// Serializes the filtered answers to JSON, stores them at the root of a temporary patch
        /// and reads them back, because an EncodedValue is taken from a patch. The array is
        /// re-serialized on every call.
        /// </summary>
        private bool TryResolveAnswersArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData data = ModelReaderWriter.Write(ActiveAnswers(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch patch = default;
            patch.Set("$"u8, data.ToMemory().Span);
            return patch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Applies the same two removal checks as the answers loop in JsonModelWriteCore; the two
        /// must stay in step or a read through Patch would differ from what is written. The
        /// iterator is lazy and runs only when enumerated.
        /// </summary>
        private IEnumerable<DecisionsAnswer> ActiveAnswers()
        {
            // An undefined collection yields no answers at all.
            if (!Optional.IsCollectionDefined(Answers))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "answers"u8);
            for (int i = 0; i < Answers.Count; i++)
            {
                if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.answers[{0}]", i))))
                {
                    continue;
                }
                if (Answers[i] != null && Answers[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                yield return Answers[i];
            }
        }
    }

    /// <summary>
    /// Abstract base for answers; the proxy attribute lets ModelReaderWriter create
    /// UnknownDecisionsAnswer when asked for this abstract type. The concrete subtype is picked by
    /// the "type" discriminator.
    /// </summary>
    [Experimental("OPENAI001")]
    [PersistableModelProxy(typeof(UnknownDecisionsAnswer))]
    public abstract class DecisionsAnswer : IJsonModel<DecisionsAnswer>, IPersistableModel<DecisionsAnswer>
    {
        /// <summary>
        /// Each answer's own patch; the parent rebases paths into it and checks its "$" entry to
        /// detect removal.
        /// </summary>
        [Experimental("SCME0001")]
        private JsonPatch _patch;

        protected internal DecisionsAnswer(DecisionsAnswerKind kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// Used by deserialization; unlike the resource, no propagators are registered here.
        /// </summary>
        internal DecisionsAnswer(DecisionsAnswerKind kind, in JsonPatch patch)
        {
            Kind = kind;
            _patch = patch;
        }

        [JsonIgnore]
        [Experimental("SCME0001")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ref JsonPatch Patch => ref _patch;

        public DecisionsAnswerKind Kind { get; }

        internal DecisionsAnswer() { }

        /// <summary>
        /// Same format rule as the resource: "W" means "J", anything else throws.
        /// </summary>
        protected virtual DecisionsAnswer PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionsAnswer does not support reading '" + options.Format + "' format.");
            }
            using (JsonDocument document = JsonDocument.Parse((ReadOnlyMemory<byte>)data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionsAnswer(document.RootElement, data, options);
            }
        }
        protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format == "J")
            {
                return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
            }
            throw new FormatException("The model DecisionsAnswer does not support writing '" + options.Format + "' format.");
        }
        BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsAnswer>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        DecisionsAnswer System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsAnswer>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsAnswer>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsAnswer>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A root patch value replaces the whole answer, so this is also how a single element
            // of the answers array can be rewritten.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue((ReadOnlySpan<byte>)Patch.GetJson("$"u8), false);
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The base writes only the "type" discriminator from Kind, and skips it when the patch
        /// holds "$.type".
        /// </summary>
        protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionsAnswer does not support writing '" + format + "' format.");
            }
            if (!Patch.Contains("$.type"u8))
            {
                writer.WritePropertyName("type"u8);
                writer.WriteStringValue(Kind.ToString());
            }
        }

        DecisionsAnswer System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsAnswer>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

        protected virtual DecisionsAnswer JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException("The model DecisionsAnswer does not support reading '" + format + "' format.");
            }
            using (JsonDocument document = JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionsAnswer(document.RootElement, null, options);
            }
        }

        /// <summary>
        /// A JSON null gives null. The switch is case-sensitive, so "Choice" or a missing "type"
        /// falls through to UnknownDecisionsAnswer even though DecisionsAnswerKind compares without
        /// case. A "type" that is not a JSON string makes GetString throw
        /// InvalidOperationException.
        /// </summary>
        internal static DecisionsAnswer DeserializeDecisionsAnswer(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (element.TryGetProperty("type"u8, out JsonElement discriminator))
            {
                switch (discriminator.GetString())
                {
                    case "choice":
                        return DecisionsChoiceAnswer.DeserializeDecisionsChoiceAnswer(element, data, options);
                    case "predicate":
                        return DecisionsPredicateAnswer.DeserializeDecisionsPredicateAnswer(element, data, options);
                    case "refusal":
                        return DecisionsRefusalAnswer.DeserializeDecisionsRefusalAnswer(element, data, options);
                    case "score":
                        return DecisionsScoreAnswer.DeserializeDecisionsScoreAnswer(element, data, options);
                }
            }
            return UnknownDecisionsAnswer.DeserializeUnknownDecisionsAnswer(element, data, options);
        }
    }

    /// <summary>
    /// Open-ended kind: any string is accepted, and the four static values cover the discriminators
    /// the deserializer dispatches on.
    /// </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsAnswerKind : IEquatable<DecisionsAnswerKind>
    {
        private readonly string _value;
        private const string ChoiceValue = "choice";
        private const string PredicateValue = "predicate";
        private const string RefusalValue = "refusal";
        private const string ScoreValue = "score";

        /// <summary>
        /// Null is rejected; a default-constructed instance still has a null value.
        /// </summary>
        public DecisionsAnswerKind(string value)
        {
            Argument.AssertNotNull(value, nameof(value));
            _value = value;
        }

        public static DecisionsAnswerKind Choice { get; } = new DecisionsAnswerKind(ChoiceValue);

        public static DecisionsAnswerKind Predicate { get; } = new DecisionsAnswerKind(PredicateValue);

        public static DecisionsAnswerKind Refusal { get; } = new DecisionsAnswerKind(RefusalValue);

        public static DecisionsAnswerKind Score { get; } = new DecisionsAnswerKind(ScoreValue);

        public static bool operator ==(DecisionsAnswerKind left, DecisionsAnswerKind right) => left.Equals(right);

        public static bool operator !=(DecisionsAnswerKind left, DecisionsAnswerKind right) => !left.Equals(right);

        /// <summary>
        /// Converting a null string this way throws through the constructor; the Nullable
        /// conversion below maps null to null instead.
        /// </summary>
        public static implicit operator DecisionsAnswerKind(string value) => new DecisionsAnswerKind(value);

        public static implicit operator Nullable<DecisionsAnswerKind>(string value) => value == null ? null : new DecisionsAnswerKind(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsAnswerKind other && Equals(other);

        /// <summary>
        /// Comparison ignores case under the invariant culture, so "SCORE" equals Score; two
        /// default instances are equal because both values are null.
        /// </summary>
        public bool Equals(DecisionsAnswerKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value) : 0;

        /// <summary>
        /// Returns the stored string with its original casing; this is what the answer writer emits
        /// as "type".
        /// </summary>
        public override string ToString() => _value;
    }

    /// <summary>
    /// Same open-ended string pattern, with two predefined phases and the same case-insensitive
    /// equality and hashing.
    /// </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsAssistantMessagePhase
        : IEquatable<DecisionsAssistantMessagePhase>
    {
        private readonly string _value;
        private const string CommentaryValue = "commentary";
        private const string FinalAnswerValue = "final_answer";

        public DecisionsAssistantMessagePhase(string value)
        {
            Argument.AssertNotNull(value, nameof(value));
            _value = value;
        }

        public static DecisionsAssistantMessagePhase Commentary { get; } = new DecisionsAssistantMessagePhase(CommentaryValue);

        public static DecisionsAssistantMessagePhase FinalAnswer { get; } = new DecisionsAssistantMessagePhase(FinalAnswerValue);

        public static bool operator ==(DecisionsAssistantMessagePhase left, DecisionsAssistantMessagePhase right) => left.Equals(right);

        public static bool operator !=(DecisionsAssistantMessagePhase left, DecisionsAssistantMessagePhase right) => !left.Equals(right);

        public static implicit operator DecisionsAssistantMessagePhase(string value) => new DecisionsAssistantMessagePhase(value);

        /// <summary>
        /// Lets a null string become a null nullable phase rather than reaching the constructor's
        /// null check.
        /// </summary>
        public static implicit operator Nullable<DecisionsAssistantMessagePhase>(string value) => value == null ? null : new DecisionsAssistantMessagePhase(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsAssistantMessagePhase other && Equals(other);

        /// <summary>
        /// "Final_Answer" equals FinalAnswer here, since case is ignored.
        /// </summary>
        public bool Equals(DecisionsAssistantMessagePhase other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value) : 0;

        public override string ToString() => _value;
    }
}
