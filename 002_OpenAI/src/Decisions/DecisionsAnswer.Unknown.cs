using System;
using System.ClientModel.Primitives;
using System.Text.Json;

namespace OpenAI.Decisions;

/// <summary> Represents an unknown value of <see cref="DecisionsAnswer"/>, which can be a new value added to the service that this library doesn't know about. </summary>
internal class UnknownDecisionsAnswer : DecisionsAnswer, IJsonModel<DecisionsAnswer>, IPersistableModel<DecisionsAnswer>
{
    /// <summary> Initializes a new instance of <see cref="UnknownDecisionsAnswer"/>. </summary>
    /// <param name="kind"> The model type. </param>
    /// <param name="patch"> The JSON Patch mechanism to support lossless round-trip of the original JSON. </param>
    internal UnknownDecisionsAnswer(DecisionsAnswerKind kind, in JsonPatch patch) : base(kind == default ? "unknown" : kind, patch)
    {
    }

    /// <summary> Initializes a new instance of <see cref="UnknownDecisionsAnswer"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal UnknownDecisionsAnswer()
    {
    }

    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <exception cref="FormatException"> The data is not in the expected format. </exception>
    protected override DecisionsAnswer PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves to "J", the only format this model reads.
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
        switch (format)
        {
            case "J":
                using (JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
                {
                    // The base deserializer is used, not the unknown one, so a known "type" value
                    // still yields its own subtype.
                    return DecisionsAnswer.DeserializeDecisionsAnswer(document.RootElement, data, options);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsAnswer)} does not support reading '{options.Format}' format.");
        }
    }

    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        return (options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format) switch
        {
            "J" => ModelReaderWriter.Write(this, options, OpenAIContext.Default),
            _ => throw new FormatException($"The model {nameof(DecisionsAnswer)} does not support writing '{options.Format}' format.")
        };
    }

    BinaryData IPersistableModel<DecisionsAnswer>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

    DecisionsAnswer IPersistableModel<DecisionsAnswer>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

    string IPersistableModel<DecisionsAnswer>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

    /// <param name="writer"> The JSON writer. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    void IJsonModel<DecisionsAnswer>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A root-level patch entry replaces the whole output object.
        if (Patch.Contains("$"u8))
        {
            writer.WriteRawValue(Patch.GetJson("$"u8));
            return;
        }
        writer.WriteStartObject();
        JsonModelWriteCore(writer, options);
        writer.WriteEndObject();
    }

    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsAnswer)} does not support writing '{format}' format.");
        }

        // The base writes the shared fields, including the kind; every other field the service
        // sent lives only in the patch and is written after them.
        base.JsonModelWriteCore(writer, options);
        Patch.WriteTo(writer);
    }

    DecisionsAnswer IJsonModel<DecisionsAnswer>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

    protected override DecisionsAnswer JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsAnswer>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsAnswer)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // No source bytes are available from a reader, so the patch starts empty.
        return DeserializeDecisionsAnswer(document.RootElement, default, options);
    }

    internal static UnknownDecisionsAnswer DeserializeUnknownDecisionsAnswer(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // "unknown" is kept when the JSON has no "type" property.
        DecisionsAnswerKind kind = "unknown";
        JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        foreach (var prop in element.EnumerateObject())
        {
            if (prop.NameEquals("type"u8))
            {
                // GetString returns null for a JSON null and throws for any other non-string
                // value.
                kind = new DecisionsAnswerKind(prop.Value.GetString());
                continue;
            }
            // Every property other than "type" is kept under "$." plus its name, so an answer of a
            // kind the library does not know still writes back in full.
            ReadOnlySpan<byte> prefix = "$."u8;
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(prop.Name);
            byte[] propertyPath = new byte[prefix.Length + nameBytes.Length];
            prefix.CopyTo(propertyPath);
            nameBytes.CopyTo(propertyPath, prefix.Length);
            patch.Set(propertyPath, prop.Value.GetUtf8Bytes());
        }
        return new UnknownDecisionsAnswer(kind, patch);
    }
}
