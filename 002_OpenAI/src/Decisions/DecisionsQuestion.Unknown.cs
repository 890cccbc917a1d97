using System;
using System.ClientModel.Primitives;
using System.Text.Json;

namespace OpenAI.Decisions;

/// <summary> Represents an unknown value of <see cref="DecisionsQuestion"/>, which can be a new value added to the service that this library doesn't know about. </summary>
internal class UnknownDecisionsQuestion : DecisionsQuestion, IJsonModel<DecisionsQuestion>, IPersistableModel<DecisionsQuestion>
{
    /// <summary> Initializes a new instance of <see cref="UnknownDecisionsQuestion"/>. </summary>
    /// <param name="kind"> The model type. </param>
    /// <param name="patch"> The JSON Patch mechanism to support lossless round-trip of the original JSON. </param>
    internal UnknownDecisionsQuestion(DecisionsQuestionKind kind, in JsonPatch patch) : base(kind == default ? "unknown" : kind, patch)
    {
    }

    /// <summary> Initializes a new instance of <see cref="UnknownDecisionsQuestion"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal UnknownDecisionsQuestion()
    {
    }

    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <exception cref="FormatException"> The data is not in the expected format. </exception>
    protected override DecisionsQuestion PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves to "J", the only format this model reads.
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;
        switch (format)
        {
            case "J":
                using (JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
                {
                    // The base deserializer picks the subtype from "type", so data that names a
                    // known kind is not held as unknown.
                    return DecisionsQuestion.DeserializeDecisionsQuestion(document.RootElement, data, options);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support reading '{options.Format}' format.");
        }
    }

    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        return (options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format) switch
        {
            "J" => ModelReaderWriter.Write(this, options, OpenAIContext.Default),
            _ => throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support writing '{options.Format}' format.")
        };
    }

    BinaryData IPersistableModel<DecisionsQuestion>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

    DecisionsQuestion IPersistableModel<DecisionsQuestion>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

    string IPersistableModel<DecisionsQuestion>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

    /// <param name="writer"> The JSON writer. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    void IJsonModel<DecisionsQuestion>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A patch entry at the root path is written in place of the whole object.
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
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support writing '{format}' format.");
        }

        // Only the shared fields are typed here; all the rest comes from the patch, so the
        // patch must be written after the base fields.
        base.JsonModelWriteCore(writer, options);
        Patch.WriteTo(writer);
    }

    DecisionsQuestion IJsonModel<DecisionsQuestion>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

    protected override DecisionsQuestion JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsQuestion>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsQuestion)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // Reading from a reader gives the patch no source bytes to start from.
        return DeserializeDecisionsQuestion(document.RootElement, default, options);
    }

    internal static UnknownDecisionsQuestion DeserializeUnknownDecisionsQuestion(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // When "type" is missing the kind stays "unknown"; the constructor also maps a default
        // kind to "unknown".
        DecisionsQuestionKind kind = "unknown";
        JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        foreach (var prop in element.EnumerateObject())
        {
            if (prop.NameEquals("type"u8))
            {
                // A non-string "type" makes GetString throw; a JSON null gives a null string.
                kind = new DecisionsQuestionKind(prop.Value.GetString());
                continue;
            }
            // Each unrecognised property is stored at "$." plus its UTF-8 name, for example
            // "$.data" for a property named data, and is written back under that name.
            ReadOnlySpan<byte> prefix = "$."u8;
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(prop.Name);
            byte[] propertyPath = new byte[prefix.Length + nameBytes.Length];
            prefix.CopyTo(propertyPath);
            nameBytes.CopyTo(propertyPath, prefix.Length);
            patch.Set(propertyPath, prop.Value.GetUtf8Bytes());
        }
        return new UnknownDecisionsQuestion(kind, patch);
    }
}
