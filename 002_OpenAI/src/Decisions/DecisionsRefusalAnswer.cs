#pragma warning disable SCME0001
namespace OpenAI.Decisions
{
    /// <summary> An answer the model refused to give, with its explanation. </summary>
    [System.Diagnostics.CodeAnalysis.Experimental("OPENAI001")]
    public class DecisionsRefusalAnswer : DecisionsAnswer, System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsRefusalAnswer>, System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>
    {
        /// <summary>
        /// Refusals come only from the service, so deserialisation keeps whatever "type" the
        /// payload carried.
        /// </summary>
        internal DecisionsRefusalAnswer(OpenAI.Decisions.DecisionsAnswerKind kind, in System.ClientModel.Primitives.JsonPatch patch, string name, string refusal) : base(kind, in patch)
        {
            Name = name;
            Refusal = refusal;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsRefusalAnswer"/> for reads through <see cref="System.ClientModel.Primitives.ModelReaderWriter"/>. </summary>
        internal DecisionsRefusalAnswer()
        {
        }
        /// <summary> The name of the question that was refused. </summary>
        public string Name { get; set; }
        /// <summary> The refusal explanation from the model. </summary>
        public string Refusal { get; set; }
        protected override OpenAI.Decisions.DecisionsAnswer PersistableModelCreateCore(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            // "W" asks the model for its preferred format, which is always "J" here. Any other
            // format is rejected before parsing.
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsRefusalAnswer does not support reading '" + options.Format + "' format.");
            }
            // The document is disposed after deserialisation. The patch copies values out with
            // GetUtf8Bytes, so nothing keeps a reference into the pooled document.
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionsRefusalAnswer(document.RootElement, data, options);
            }
        }
        protected override System.BinaryData PersistableModelWriteCore(System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsRefusalAnswer does not support writing '" + options.Format + "' format.");
            }
            return System.ClientModel.Primitives.ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }
        System.BinaryData System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>.Write(System.ClientModel.Primitives.ModelReaderWriterOptions options) => PersistableModelWriteCore(options);
        /// <summary>
        /// The base returns DecisionsAnswer. The cast holds because
        /// DeserializeDecisionsRefusalAnswer only constructs this type or returns null.
        /// </summary>
        OpenAI.Decisions.DecisionsRefusalAnswer System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>.Create(System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (OpenAI.Decisions.DecisionsRefusalAnswer)PersistableModelCreateCore(data, options);
        string System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>.GetFormatFromOptions(System.ClientModel.Primitives.ModelReaderWriterOptions options) => "J";
        /// <summary>
        /// When the patch holds a value for the root path "$", that raw JSON is written in place of
        /// the whole object. None of the model's own properties are emitted in that case.
        /// </summary>
        void System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsRefusalAnswer>.Write(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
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
        /// Writes only the property bodies; the caller supplies the braces. The base writes its
        /// members first. A member whose path is present in the patch is skipped so the patched
        /// value is not written twice. Patch.WriteTo runs last and adds patched and preserved
        /// unknown properties.
        /// </summary>
        protected override void JsonModelWriteCore(System.Text.Json.Utf8JsonWriter writer, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsRefusalAnswer does not support writing '" + format + "' format.");
            }
            base.JsonModelWriteCore(writer, options);
            // An unset Name is written as an explicit JSON null rather than omitted. This holds
            // unless "$.name" is patched, in which case neither branch writes it.
            if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
            {
                writer.WritePropertyName("name"u8);
                writer.WriteStringValue(Name);
            }
            else if (!Patch.Contains("$.name"u8))
            {
                writer.WriteNull("name"u8);
            }
            // Refusal is always written unless patched, as a JSON null when unset.
            if (!Patch.Contains("$.refusal"u8))
            {
                writer.WritePropertyName("refusal"u8);
                writer.WriteStringValue(Refusal);
            }
            Patch.WriteTo(writer);
        }
        OpenAI.Decisions.DecisionsRefusalAnswer System.ClientModel.Primitives.IJsonModel<OpenAI.Decisions.DecisionsRefusalAnswer>.Create(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options) => (OpenAI.Decisions.DecisionsRefusalAnswer)JsonModelCreateCore(ref reader, options);
        protected override OpenAI.Decisions.DecisionsAnswer JsonModelCreateCore(ref System.Text.Json.Utf8JsonReader reader, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((System.ClientModel.Primitives.IPersistableModel<OpenAI.Decisions.DecisionsRefusalAnswer>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new System.FormatException("The model DecisionsRefusalAnswer does not support reading '" + format + "' format.");
            }
            // ParseValue reads exactly one JSON value and advances the caller's reader past it.
            using (System.Text.Json.JsonDocument document = System.Text.Json.JsonDocument.ParseValue(ref reader))
            {
                return DeserializeDecisionsRefusalAnswer(document.RootElement, null, options);
            }
        }
        /// <summary>
        /// Builds an answer from a parsed JSON object. A JSON null yields a null result rather than
        /// an empty model. Fields "type", "name" and "refusal" map to members. Every other
        /// property is kept in the patch so it survives a later write.
        /// </summary>
        internal static OpenAI.Decisions.DecisionsRefusalAnswer DeserializeDecisionsRefusalAnswer(System.Text.Json.JsonElement element, System.BinaryData data, System.ClientModel.Primitives.ModelReaderWriterOptions options)
        {
            if (element.ValueKind == System.Text.Json.JsonValueKind.Null)
            {
                return null;
            }
            // If "type" is absent, kind keeps its default value. A "name" or "refusal" that is
            // absent or null leaves the member null.
            OpenAI.Decisions.DecisionsAnswerKind kind = default;
            // The patch is backed by the original payload when one is given. It is empty when
            // called from the reader path, which passes null.
            System.ClientModel.Primitives.JsonPatch patch = new System.ClientModel.Primitives.JsonPatch(data is null ? System.ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string name = null;
            string refusal = null;
            foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("type"u8))
                {
                    kind = new OpenAI.Decisions.DecisionsAnswerKind(property.Value.GetString());
                }
                else if (property.NameEquals("name"u8))
                {
                    name = property.Value.ValueKind == System.Text.Json.JsonValueKind.Null ? null : property.Value.GetString();
                }
                else if (property.NameEquals("refusal"u8))
                {
                    refusal = property.Value.ValueKind == System.Text.Json.JsonValueKind.Null ? null : property.Value.GetString();
                }
                else
                {
                    // An unrecognised property is stored under the path "$." plus its UTF-8 name.
                    // For example, "code": 5 is stored at "$.code" with the raw bytes 5.
                    // JsonModelWriteCore then emits it again through Patch.WriteTo.
                    System.ReadOnlySpan<byte> prefix = "$."u8;
                    byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(property.Name);
                    byte[] path = new byte[prefix.Length + nameBytes.Length];
                    prefix.CopyTo(path);
                    nameBytes.CopyTo(path, prefix.Length);
                    patch.Set(path, ModelSerializationExtensions.GetUtf8Bytes(property.Value));
                }
            }
            return new OpenAI.Decisions.DecisionsRefusalAnswer(kind, in patch, name, refusal);
        }
    }
}
