#pragma warning disable SCME0001
namespace OpenAI.Decisions
{
    /// <summary>
    /// An answer of kind Predicate that adds a name and a probability to what DecisionsAnswer
    /// holds. It overrides the base class's serialization hooks so that one write covers the base
    /// fields and its own two properties. Its read path collects the kind and the patch that the
    /// base constructor takes.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public class DecisionsPredicateAnswer : DecisionsAnswer, System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPredicateAnswer>, System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>
    {
        /// <summary>
        /// Used when the library builds an answer itself: the kind is fixed to Predicate here,
        /// while the other constructor takes whatever kind the JSON carried.
        /// </summary>
        internal DecisionsPredicateAnswer(string name, float probability) : base(OpenAI.Decisions.DecisionsAnswerKind.Predicate)
        {
            Name = name;
            Probability = probability;
        }
        /// <summary>
        /// Deserialization calls this constructor; kind comes from the "type" property, so if the
        /// JSON has no "type" the kind stays at its default rather than Predicate, and the patch
        /// already holds every unrecognised property.
        /// </summary>
        internal DecisionsPredicateAnswer(OpenAI.Decisions.DecisionsAnswerKind kind, in System.ClientModel.Primitives.JsonPatch patch, string name, float probability) : base(kind, in patch)
        {
            Name = name;
            Probability = probability;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsPredicateAnswer"/> for reads through <see cref="System.ClientModel.Primitives.ModelReaderWriter"/>. </summary>
        internal DecisionsPredicateAnswer()
        {
        }
        /// <summary>
        /// May be null; the writer then emits an explicit "name": null instead of leaving the
        /// property out.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Defaults to 0 when the JSON had no probability property, and it is always written unless
        /// the patch overrides "$.probability".
        /// </summary>
        public float Probability { get; set; }
        /// <summary>
        /// Creates a model from a whole payload. The format must resolve to "J", the bytes are
        /// parsed with the shared document options, and the root element goes to the static
        /// deserializer together with the original data, so the patch can be built over those
        /// bytes.
        /// </summary>
        protected override OpenAI.Decisions.DecisionsAnswer PersistableModelCreateCore(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // Only "W" is remapped, through GetFormatFromOptions, which returns "J". Example:
            // Format "W" becomes "J" and passes, while Format "X" stays "X" and throws below.
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPredicateAnswer does not support reading '" + options.Format + "' format.");
            }
            // The document is disposed when this block ends, so everything the model keeps must be
            // taken out during the deserializer call.
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionsPredicateAnswer(document.RootElement, data, options);
            }
        }
        /// <summary>
        /// Serializes to BinaryData after the same format check and hands the byte output to
        /// ModelReaderWriter, with OpenAIContext.Default as the context for this type.
        /// </summary>
        protected override System.BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPredicateAnswer does not support writing '" + options.Format + "' format.");
            }
            return System.ClientModel.Primitives.ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }
        System.BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        /// <summary>
        /// The cast is needed because the core method is typed to the base class; a JSON null root
        /// gives null, and the cast passes null through.
        /// </summary>
        OpenAI.Decisions.DecisionsPredicateAnswer System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>.Create(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (OpenAI.Decisions.DecisionsPredicateAnswer)PersistableModelCreateCore(data, options);
        /// <summary>
        /// Always "J"; this is how every "W" request in this class is resolved.
        /// </summary>
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options) => "J";
        /// <summary>
        /// Writes the full object. If the patch holds a replacement for the root "$", that raw JSON
        /// is written in place of the model and nothing else runs. Otherwise the braces are written
        /// here and the properties come from JsonModelWriteCore.
        /// </summary>
        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPredicateAnswer>.Write(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Writes the properties without the surrounding braces, after its own format check. The
        /// order is base-class fields, then name, then probability, then whatever remains in the
        /// patch.
        /// </summary>
        protected override void JsonModelWriteCore(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPredicateAnswer does not support writing '" + format + "' format.");
            }
            // The base part is written first, so the base-class fields come ahead of this class's
            // fields inside the same object.
            base.JsonModelWriteCore(writer, options);
            // A patch entry for "$.name" skips both branches, so the value that Patch.WriteTo
            // writes later is the only "name" in the output.
            if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(Name);
            }
            else if (!Patch.Contains("$.name"u8))
            {
                writer.WriteNull("name"u8);
            }
            // As with name, a patched "$.probability" stops the model value from being written,
            // which avoids a duplicate key.
            if (!Patch.Contains("$.probability"u8))
            {
                writer.WritePropertyName("probability"u8);
                writer.WriteNumberValue(Probability);
            }
            // Emits the stored patch entries after the known properties, including the unknown
            // properties captured at read time.
            Patch.WriteTo(writer);
        }
        OpenAI.Decisions.DecisionsPredicateAnswer System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPredicateAnswer>.Create(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (OpenAI.Decisions.DecisionsPredicateAnswer)JsonModelCreateCore(ref reader, options);
        /// <summary>
        /// Creates a model from a reader. JsonDocument.ParseValue reads only the current JSON value
        /// and moves the reader past it. No source bytes are passed, so the patch starts empty
        /// before unknown properties are added.
        /// </summary>
        protected override OpenAI.Decisions.DecisionsAnswer JsonModelCreateCore(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPredicateAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPredicateAnswer does not support reading '" + format + "' format.");
            }
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionsPredicateAnswer(document.RootElement, null, options);
            }
        }
        /// <summary>
        /// Shared by both create paths. It returns null for a JSON null root; otherwise it walks
        /// each property once, puts known ones into locals and stores the rest in the patch, then
        /// builds the model with the internal constructor.
        /// </summary>
        internal static OpenAI.Decisions.DecisionsPredicateAnswer DeserializeDecisionsPredicateAnswer(System.Text.Json.JsonElement element, System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == System.Text.Json.JsonValueKind.Null)
            {
                return null;
            }
            OpenAI.Decisions.DecisionsAnswerKind kind = default;
            // With data present, the patch is built over the original bytes; on the reader path
            // data is null and an empty buffer is used instead.
            System.ClientModel.Primitives.JsonPatch patch = new System.ClientModel.Primitives.JsonPatch(data is null ? System.ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string name = null;
            float probability = 0f;
            foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("type"u8))
                {
                    // A JSON string is expected; GetString throws for numbers, objects and arrays,
                    // which makes the whole read fail.
                    kind = new OpenAI.Decisions.DecisionsAnswerKind(property.Value.GetString());
                }
                else if (property.NameEquals("name"u8))
                {
                    // JSON null maps to a null Name, which matches how the writer emits null for
                    // an unset Name, so the round trip keeps null.
                    name = property.Value.ValueKind == System.Text.Json.JsonValueKind.Null ? null : property.Value.GetString();
                }
                else if (property.NameEquals("probability"u8))
                {
                    // GetSingle throws when the value is not a JSON number or cannot be
                    // represented as a float.
                    probability = property.Value.GetSingle();
                }
                else
                {
                    // Any other property is kept instead of dropped. Its patch path is "$."
                    // followed by the UTF-8 name. Example: a property "score": 0.5 is stored at
                    // "$.score" with its raw value bytes, and Patch.WriteTo writes it back when
                    // serializing.
                    System.ReadOnlySpan<byte> prefix = "$."u8;
                    byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(property.Name);
                    // The path length is the 2 prefix bytes plus the encoded name bytes, e.g.
                    // "score" gives a 7-byte path.
                    byte[] path = new byte[prefix.Length + nameBytes.Length];
                    prefix.CopyTo(path);
                    nameBytes.CopyTo(path, prefix.Length);
                    patch.Set(path, ModelSerializationExtensions.GetUtf8Bytes(property.Value));
                }
            }
            // The collected patch goes by in-reference to the constructor, which hands it to the
            // base class together with the kind.
            return new OpenAI.Decisions.DecisionsPredicateAnswer(kind, in patch, name, probability);
        }
    }
    /// <summary>
    /// A prompt-cache breakpoint that carries a single Mode. It is a standalone model with its own
    /// patch field and does not derive from another model in this file.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public class DecisionsPromptCacheBreakpoint : System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>, System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>
    {
        /// <summary>
        /// Holds replacement values and unknown properties for this instance; Patch returns it by
        /// reference so callers change this field in place rather than a copy.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.Experimental("SCME0001")]
        private System.ClientModel.Primitives.JsonPatch _patch;
        /// <summary>
        /// Takes the mode up front, while the parameterless public constructor leaves Mode at the
        /// default struct value.
        /// </summary>
        public DecisionsPromptCacheBreakpoint(OpenAI.Decisions.DecisionsPromptCacheBreakpointMode mode)
        {
            Mode = mode;
        }
        /// <summary>
        /// Deserialization calls this constructor with the mode it read and the patch that already
        /// holds the unrecognised properties.
        /// </summary>
        internal DecisionsPromptCacheBreakpoint(OpenAI.Decisions.DecisionsPromptCacheBreakpointMode mode, in System.ClientModel.Primitives.JsonPatch patch)
        {
            Mode = mode;
            _patch = patch;
        }
        /// <summary>
        /// Hidden from editors and from System.Text.Json serialization. The root check and the
        /// property checks in the writers all read the same stored entries through this property.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.Experimental("SCME0001")]
        public ref System.ClientModel.Primitives.JsonPatch Patch => ref _patch;
        public OpenAI.Decisions.DecisionsPromptCacheBreakpointMode Mode { get; set; }
        /// <summary>
        /// Leaves Mode at the default struct value until a caller assigns it.
        /// </summary>
        public DecisionsPromptCacheBreakpoint() { }
        /// <summary>
        /// Virtual, so a derived type can supply its own reading; the format rule and the parsing
        /// follow the same steps as the other models in this file.
        /// </summary>
        protected virtual OpenAI.Decisions.DecisionsPromptCacheBreakpoint PersistableModelCreateCore(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheBreakpoint does not support reading '" + options.Format + "' format.");
            }
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionsPromptCacheBreakpoint(document.RootElement, data, options);
            }
        }
        /// <summary>
        /// Checks the format, then hands the byte output to ModelReaderWriter with
        /// OpenAIContext.Default.
        /// </summary>
        protected virtual System.BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheBreakpoint does not support writing '" + options.Format + "' format.");
            }
            return System.ClientModel.Primitives.ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }
        System.BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        OpenAI.Decisions.DecisionsPromptCacheBreakpoint System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>.Create(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options) => "J";
        /// <summary>
        /// As in the other models, a patch entry at "$" replaces the whole object, and nothing from
        /// the model itself is written.
        /// </summary>
        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>.Write(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Unlike the optional properties of DecisionsPromptCacheOptions, mode is written on every
        /// call unless "$.mode" is patched, using the string held by the mode struct.
        /// </summary>
        protected virtual void JsonModelWriteCore(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheBreakpoint does not support writing '" + format + "' format.");
            }
            if (!Patch.Contains("$.mode"u8))
            {
                writer.WritePropertyName("mode"u8);
                writer.WriteStringValue(Mode.ToString());
            }
            Patch.WriteTo(writer);
        }
        OpenAI.Decisions.DecisionsPromptCacheBreakpoint System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>.Create(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);
        /// <summary>
        /// Reader-based creation: parses the current value and deserializes it with no source
        /// bytes, so the patch starts empty.
        /// </summary>
        protected virtual OpenAI.Decisions.DecisionsPromptCacheBreakpoint JsonModelCreateCore(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheBreakpoint>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheBreakpoint does not support reading '" + format + "' format.");
            }
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionsPromptCacheBreakpoint(document.RootElement, null, options);
            }
        }
        /// <summary>
        /// Returns null for a JSON null root; a payload without "mode" leaves mode at the default
        /// struct, and every other property goes into the patch.
        /// </summary>
        internal static OpenAI.Decisions.DecisionsPromptCacheBreakpoint DeserializeDecisionsPromptCacheBreakpoint(System.Text.Json.JsonElement element, System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == System.Text.Json.JsonValueKind.Null)
            {
                return null;
            }
            OpenAI.Decisions.DecisionsPromptCacheBreakpointMode mode = default;
            System.ClientModel.Primitives.JsonPatch patch = new System.ClientModel.Primitives.JsonPatch(data is null ? System.ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("mode"u8))
                {
                    // The value must be a JSON string. For JSON null, GetString returns null, and
                    // the mode constructor then checks that null with Argument.AssertNotNull.
                    mode = new OpenAI.Decisions.DecisionsPromptCacheBreakpointMode(property.Value.GetString());
                }
                else
                {
                    // Unknown properties are stored under "$." plus their UTF-8 name, in the same
                    // way as in the predicate answer, so they are written again on serialization.
                    System.ReadOnlySpan<byte> prefix = "$."u8;
                    byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(property.Name);
                    byte[] path = new byte[prefix.Length + nameBytes.Length];
                    prefix.CopyTo(path);
                    nameBytes.CopyTo(path, prefix.Length);
                    patch.Set(path, ModelSerializationExtensions.GetUtf8Bytes(property.Value));
                }
            }
            return new OpenAI.Decisions.DecisionsPromptCacheBreakpoint(mode, in patch);
        }
    }
    /// <summary>
    /// String-backed extensible mode: any string is accepted, Explicit is the one predefined value,
    /// and comparisons ignore case.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public readonly struct DecisionsPromptCacheBreakpointMode : System.IEquatable<OpenAI.Decisions.DecisionsPromptCacheBreakpointMode>
    {
        /// <summary>
        /// Null only for default(DecisionsPromptCacheBreakpointMode); every instance made through
        /// the constructor holds a non-null string.
        /// </summary>
        private readonly string _value;
        private const string ExplicitValue = "explicit";
        public DecisionsPromptCacheBreakpointMode(string value)
        {
            // The non-nullable implicit conversion passes its string straight to this constructor,
            // so converting a null string fails this check; the nullable conversion returns null
            // instead.
            Argument.AssertNotNull(value, nameof(value));
            _value = value;
        }
        public static OpenAI.Decisions.DecisionsPromptCacheBreakpointMode Explicit { get; } = new OpenAI.Decisions.DecisionsPromptCacheBreakpointMode(ExplicitValue);
        /// <summary>
        /// Uses invariant-culture, case-insensitive comparison, so "EXPLICIT" equals Explicit. Two
        /// default instances are equal because string.Equals treats two nulls as equal.
        /// </summary>
        public bool Equals(OpenAI.Decisions.DecisionsPromptCacheBreakpointMode other) => string.Equals(_value, other._value, System.StringComparison.InvariantCultureIgnoreCase);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is OpenAI.Decisions.DecisionsPromptCacheBreakpointMode other && Equals(other);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);
        public static bool operator ==(OpenAI.Decisions.DecisionsPromptCacheBreakpointMode left, OpenAI.Decisions.DecisionsPromptCacheBreakpointMode right) => left.Equals(right);
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheBreakpointMode (string value) => new OpenAI.Decisions.DecisionsPromptCacheBreakpointMode(value);
        /// <summary>
        /// Lets a nullable mode be assigned from a string, mapping null to no value instead of
        /// running the constructor check.
        /// </summary>
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheBreakpointMode? (string value) => value == null ? (OpenAI.Decisions.DecisionsPromptCacheBreakpointMode?)null : new OpenAI.Decisions.DecisionsPromptCacheBreakpointMode(value);
        public static bool operator !=(OpenAI.Decisions.DecisionsPromptCacheBreakpointMode left, OpenAI.Decisions.DecisionsPromptCacheBreakpointMode right) => !left.Equals(right);
        /// <summary>
        /// Returns the stored string as given, keeping the caller's letter case; this is the text
        /// the JSON writer emits for "mode".
        /// </summary>
        public override string ToString() => _value;
    }
    /// <summary>
    /// Uses the same string-backed pattern as the breakpoint mode, with two predefined values,
    /// Explicit and Implicit; DecisionsPromptCacheOptions uses it as its optional mode.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public readonly struct DecisionsPromptCacheMode : System.IEquatable<OpenAI.Decisions.DecisionsPromptCacheMode>
    {
        private readonly string _value;
        private const string ExplicitValue = "explicit";
        private const string ImplicitValue = "implicit";
        public DecisionsPromptCacheMode(string value)
        {
            Argument.AssertNotNull(value, nameof(value));
            _value = value;
        }
        public static OpenAI.Decisions.DecisionsPromptCacheMode Explicit { get; } = new OpenAI.Decisions.DecisionsPromptCacheMode(ExplicitValue);
        public static OpenAI.Decisions.DecisionsPromptCacheMode Implicit { get; } = new OpenAI.Decisions.DecisionsPromptCacheMode(ImplicitValue);
        /// <summary>
        /// Comparison ignores case, so "Implicit" and "implicit" are the same mode, while
        /// "explicit" and "implicit" stay distinct.
        /// </summary>
        public bool Equals(OpenAI.Decisions.DecisionsPromptCacheMode other) => string.Equals(_value, other._value, System.StringComparison.InvariantCultureIgnoreCase);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is OpenAI.Decisions.DecisionsPromptCacheMode other && Equals(other);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);
        public static bool operator ==(OpenAI.Decisions.DecisionsPromptCacheMode left, OpenAI.Decisions.DecisionsPromptCacheMode right) => left.Equals(right);
        /// <summary>
        /// A null string fails the constructor's null check here; use the nullable conversion below
        /// to map null to an unset value.
        /// </summary>
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheMode (string value) => new OpenAI.Decisions.DecisionsPromptCacheMode(value);
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheMode? (string value) => value == null ? (OpenAI.Decisions.DecisionsPromptCacheMode?)null : new OpenAI.Decisions.DecisionsPromptCacheMode(value);
        public static bool operator !=(OpenAI.Decisions.DecisionsPromptCacheMode left, OpenAI.Decisions.DecisionsPromptCacheMode right) => !left.Equals(right);
        public override string ToString() => _value;
    }
    /// <summary>
    /// Prompt-cache settings with an optional mode and an optional time-to-live. Both are nullable,
    /// so an unset value is left out of the JSON entirely.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public class DecisionsPromptCacheOptions : System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheOptions>, System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>
    {
        [System.Diagnostics.CodeAnalysis.Experimental("SCME0001")]
        private System.ClientModel.Primitives.JsonPatch _patch;
        public DecisionsPromptCacheOptions() { }
        /// <summary>
        /// Deserialization calls this constructor with either value possibly unset and the patch
        /// holding unrecognised properties.
        /// </summary>
        internal DecisionsPromptCacheOptions(System.Nullable<OpenAI.Decisions.DecisionsPromptCacheMode> mode, System.Nullable<OpenAI.Decisions.DecisionsPromptCacheTimeToLive> timeToLive, in System.ClientModel.Primitives.JsonPatch patch)
        {
            Mode = mode;
            TimeToLive = timeToLive;
            _patch = patch;
        }
        [System.Text.Json.Serialization.JsonIgnore]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.Experimental("SCME0001")]
        public ref System.ClientModel.Primitives.JsonPatch Patch => ref _patch;
        public System.Nullable<OpenAI.Decisions.DecisionsPromptCacheMode> Mode { get; set; }
        /// <summary>
        /// Named "ttl" in JSON; null means the property is not written.
        /// </summary>
        public System.Nullable<OpenAI.Decisions.DecisionsPromptCacheTimeToLive> TimeToLive { get; set; }
        protected virtual OpenAI.Decisions.DecisionsPromptCacheOptions PersistableModelCreateCore(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheOptions does not support reading '" + options.Format + "' format.");
            }
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionsPromptCacheOptions(document.RootElement, data, options);
            }
        }
        protected virtual System.BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheOptions does not support writing '" + options.Format + "' format.");
            }
            return System.ClientModel.Primitives.ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }
        System.BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        OpenAI.Decisions.DecisionsPromptCacheOptions System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>.Create(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options) => "J";
        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheOptions>.Write(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Writes only the properties that are set and not overridden by the patch, then the patch
        /// entries; an options object with nothing set and an empty patch gives {}.
        /// </summary>
        protected virtual void JsonModelWriteCore(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheOptions does not support writing '" + format + "' format.");
            }
            // Mode is written only when set and not patched. Example: Mode = Implicit with no
            // patch gives "mode":"implicit", while Mode = null writes nothing for it.
            if (Optional.IsDefined(Mode) && !Patch.Contains("$.mode"u8))
            {
                writer.WritePropertyName("mode"u8);
                writer.WriteStringValue(Mode.Value.ToString());
            }
            // The C# name is TimeToLive but the JSON name is "ttl", and the patch check uses that
            // JSON path, "$.ttl".
            if (Optional.IsDefined(TimeToLive) && !Patch.Contains("$.ttl"u8))
            {
                writer.WritePropertyName("ttl"u8);
                writer.WriteStringValue(TimeToLive.Value.ToString());
            }
            Patch.WriteTo(writer);
        }
        OpenAI.Decisions.DecisionsPromptCacheOptions System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsPromptCacheOptions>.Create(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);
        /// <summary>
        /// Reader-based creation: parses only the current value and deserializes it with an empty
        /// source buffer for the patch.
        /// </summary>
        protected virtual OpenAI.Decisions.DecisionsPromptCacheOptions JsonModelCreateCore(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsPromptCacheOptions>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsPromptCacheOptions does not support reading '" + format + "' format.");
            }
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionsPromptCacheOptions(document.RootElement, null, options);
            }
        }
        /// <summary>
        /// Returns null for a JSON null root. Otherwise it reads "mode" and "ttl" into nullable
        /// locals and stores every other property in the patch before building the options.
        /// </summary>
        internal static OpenAI.Decisions.DecisionsPromptCacheOptions DeserializeDecisionsPromptCacheOptions(System.Text.Json.JsonElement element, System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == System.Text.Json.JsonValueKind.Null)
            {
                return null;
            }
            System.Nullable<OpenAI.Decisions.DecisionsPromptCacheMode> mode = default;
            System.Nullable<OpenAI.Decisions.DecisionsPromptCacheTimeToLive> timeToLive = default;
            System.ClientModel.Primitives.JsonPatch patch = new System.ClientModel.Primitives.JsonPatch(data is null ? System.ReadOnlyMemory<byte>.Empty : data.ToMemory());
            foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("mode"u8))
                {
                    // A JSON null mode becomes an unset Mode, so a null value and a missing
                    // property read back the same way.
                    mode = property.Value.ValueKind == System.Text.Json.JsonValueKind.Null
                        ? default(System.Nullable<OpenAI.Decisions.DecisionsPromptCacheMode>)
                        : new OpenAI.Decisions.DecisionsPromptCacheMode(property.Value.GetString());
                }
                else if (property.NameEquals("ttl"u8))
                {
                    // A JSON null "ttl" leaves timeToLive unset; any other value must be a string,
                    // because GetString throws for other kinds.
                    if (property.Value.ValueKind != System.Text.Json.JsonValueKind.Null)
                    {
                        timeToLive = new OpenAI.Decisions.DecisionsPromptCacheTimeToLive(property.Value.GetString());
                    }
                }
                else
                {
                    // Unrecognised properties keep their raw JSON under "$." plus the name, so
                    // writing the options again reproduces them after mode and ttl.
                    System.ReadOnlySpan<byte> prefix = "$."u8;
                    byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(property.Name);
                    byte[] path = new byte[prefix.Length + nameBytes.Length];
                    prefix.CopyTo(path);
                    nameBytes.CopyTo(path, prefix.Length);
                    patch.Set(path, ModelSerializationExtensions.GetUtf8Bytes(property.Value));
                }
            }
            return new OpenAI.Decisions.DecisionsPromptCacheOptions(mode, timeToLive, in patch);
        }
    }
    /// <summary>
    /// String-backed time-to-live value: any string is accepted, ThirtyMinutes is the predefined
    /// value, and the string is written unchanged under "ttl".
    /// </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public readonly struct DecisionsPromptCacheTimeToLive : System.IEquatable<OpenAI.Decisions.DecisionsPromptCacheTimeToLive>
    {
        private readonly string _value;
        /// <summary>
        /// Stored and compared only as text; this struct never parses the value into a time span.
        /// </summary>
        private const string ThirtyMinutesValue = "30m";
        public DecisionsPromptCacheTimeToLive(string value)
        {
            // Null is rejected, so the non-nullable string conversion fails for null, while the
            // nullable conversion maps null to an unset value.
            Argument.AssertNotNull(value, nameof(value));
            _value = value;
        }
        public static OpenAI.Decisions.DecisionsPromptCacheTimeToLive ThirtyMinutes { get; } = new OpenAI.Decisions.DecisionsPromptCacheTimeToLive(ThirtyMinutesValue);
        /// <summary>
        /// Values that differ only in letter case are equal, using the invariant culture, and two
        /// default instances are equal because both hold null.
        /// </summary>
        public bool Equals(OpenAI.Decisions.DecisionsPromptCacheTimeToLive other) => string.Equals(_value, other._value, System.StringComparison.InvariantCultureIgnoreCase);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is OpenAI.Decisions.DecisionsPromptCacheTimeToLive other && Equals(other);
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);
        public static bool operator ==(OpenAI.Decisions.DecisionsPromptCacheTimeToLive left, OpenAI.Decisions.DecisionsPromptCacheTimeToLive right) => left.Equals(right);
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheTimeToLive (string value) => new OpenAI.Decisions.DecisionsPromptCacheTimeToLive(value);
        public static implicit operator OpenAI.Decisions.DecisionsPromptCacheTimeToLive? (string value) => value == null ? (OpenAI.Decisions.DecisionsPromptCacheTimeToLive?)null : new OpenAI.Decisions.DecisionsPromptCacheTimeToLive(value);
        public static bool operator !=(OpenAI.Decisions.DecisionsPromptCacheTimeToLive left, OpenAI.Decisions.DecisionsPromptCacheTimeToLive right) => !left.Equals(right);
        /// <summary>
        /// Returns the stored text unchanged; DecisionsPromptCacheOptions writes this string as the
        /// "ttl" value.
        /// </summary>
        public override string ToString() => _value;
    }
}
