/*
 * Holds token usage counts for a decision and converts them to and from JSON, and only JSON: the
 * "W" format resolves to "J", and any other format throws FormatException. Reading goes from
 * Create through PersistableModelCreateCore or JsonModelCreateCore into DeserializeDecisionsUsage,
 * which fills the known fields and stores every other property in a JsonPatch. Writing goes
 * through IJsonModel.Write and JsonModelWriteCore, where patch entries take priority over field
 * values. Through its propagators, the patch forwards paths that point inside the two detail
 * objects to those objects' own patches.
 */
using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace OpenAI.Decisions;

[Experimental("OPENAI001")]
public class DecisionsUsage : IJsonModel<DecisionsUsage>, IPersistableModel<DecisionsUsage>
{
    /// <summary>
    /// Holds JSON edits and unrecognized properties keyed by JSON path; it is written out after the
    /// known properties.
    /// </summary>
    [Experimental("SCME0001")]
    private JsonPatch _patch;

    /// <summary>
    /// Leaves _patch at its default and only registers the propagators, so nested detail paths
    /// still reach the child objects.
    /// </summary>
    internal DecisionsUsage(long inputTokenCount, DecisionsInputTokenUsageDetails inputTokenDetails, long outputTokenCount, DecisionsOutputTokenUsageDetails outputTokenDetails, long totalTokenCount)
    {
        InputTokenCount = inputTokenCount;
        InputTokenDetails = inputTokenDetails;
        OutputTokenCount = outputTokenCount;
        OutputTokenDetails = outputTokenDetails;
        TotalTokenCount = totalTokenCount;

        // Registering PropagateSet and PropagateGet lets Patch calls on paths under
        // input_tokens_details or output_tokens_details be handled by the matching detail object's
        // patch.
        _patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary>
    /// Used by DeserializeDecisionsUsage to carry the patch built from unrecognized properties; the
    /// propagators are set after the assignment so they apply to the stored patch.
    /// </summary>
    internal DecisionsUsage(long inputTokenCount, DecisionsInputTokenUsageDetails inputTokenDetails, long outputTokenCount, DecisionsOutputTokenUsageDetails outputTokenDetails, long totalTokenCount, in JsonPatch patch)
    {
        InputTokenCount = inputTokenCount;
        InputTokenDetails = inputTokenDetails;
        OutputTokenCount = outputTokenCount;
        OutputTokenDetails = outputTokenDetails;
        TotalTokenCount = totalTokenCount;
        _patch = patch;

        _patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary>
    /// Returns a reference, so callers edit _patch in place; System.Text.Json reflection ignores it
    /// and editors hide it.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [Experimental("SCME0001")]
    public ref JsonPatch Patch => ref _patch;

    /// <summary>
    /// Serialized as "input_tokens"; it stays 0 when the property is missing on read.
    /// </summary>
    public long InputTokenCount { get; set; }

    public DecisionsInputTokenUsageDetails InputTokenDetails { get; set; }

    public long OutputTokenCount { get; set; }

    public DecisionsOutputTokenUsageDetails OutputTokenDetails { get; set; }

    public long TotalTokenCount { get; set; }

    /// <summary>
    /// Counts start at 0 and both detail objects start as null.
    /// </summary>
    public DecisionsUsage() { }

    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <exception cref="FormatException"> The data is not in the expected format. </exception>
    protected virtual DecisionsUsage PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves through GetFormatFromOptions, which always returns "J"; an explicit "J"
        // takes the same path and any other value reaches the default branch.
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsUsage>)this).GetFormatFromOptions(options) : options.Format;
        switch (format)
        {
            case "J":
                using (JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions))
                {
                    // The raw data is passed along so the patch can keep the original bytes.
                    return DecisionsUsage.DeserializeDecisionsUsage(document.RootElement, data, options);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsUsage)} does not support reading '{options.Format}' format.");
        }
    }

    protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        // For "J", ModelReaderWriter with OpenAIContext.Default performs the write, which reaches
        // IJsonModel.Write for this type.
        return (options.Format == "W" ? ((IPersistableModel<DecisionsUsage>)this).GetFormatFromOptions(options) : options.Format) switch
        {
            "J" => ModelReaderWriter.Write(this, options, OpenAIContext.Default),
            _ => throw new FormatException($"The model {nameof(DecisionsUsage)} does not support writing '{options.Format}' format.")
        };
    }

    BinaryData IPersistableModel<DecisionsUsage>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

    DecisionsUsage IPersistableModel<DecisionsUsage>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

    string IPersistableModel<DecisionsUsage>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

    /// <param name="writer"> The JSON writer. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    void IJsonModel<DecisionsUsage>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A patch entry at the root "$" replaces the whole object, so none of the fields or other
        // patch entries are written.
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
    /// Writes only the object's properties; the caller opens and closes the braces.
    /// </summary>
    protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsUsage>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsUsage)} does not support writing '{format}' format.");
        }

        // Each known property is skipped when the patch holds its path, so a patched value is not
        // written twice; for example, after Patch.Set on "$.total_tokens", TotalTokenCount is
        // ignored and Patch.WriteTo emits the patched value instead.
        if (!Patch.Contains("$.input_tokens"u8))
        {
            writer.WritePropertyName("input_tokens"u8);
            writer.WriteNumberValue(InputTokenCount);
        }
        if (!Patch.Contains("$.input_tokens_details"u8))
        {
            writer.WritePropertyName("input_tokens_details"u8);
            writer.WriteObjectValue(InputTokenDetails, options);
        }
        if (!Patch.Contains("$.output_tokens"u8))
        {
            writer.WritePropertyName("output_tokens"u8);
            writer.WriteNumberValue(OutputTokenCount);
        }
        if (!Patch.Contains("$.output_tokens_details"u8))
        {
            writer.WritePropertyName("output_tokens_details"u8);
            writer.WriteObjectValue(OutputTokenDetails, options);
        }
        if (!Patch.Contains("$.total_tokens"u8))
        {
            writer.WritePropertyName("total_tokens"u8);
            writer.WriteNumberValue(TotalTokenCount);
        }
        // Emits the patch entries after the known properties, including any unknown properties
        // collected on read.
        Patch.WriteTo(writer);
    }

    DecisionsUsage IJsonModel<DecisionsUsage>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

    protected virtual DecisionsUsage JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsUsage>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsUsage)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // Passing default data makes the patch start from empty bytes because no source buffer
        // exists here.
        return DeserializeDecisionsUsage(document.RootElement, default, options);
    }

    internal static DecisionsUsage DeserializeDecisionsUsage(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        // A JSON null yields a null model rather than an instance with zero counts.
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // Properties absent from the JSON keep these defaults: counts of 0 and null detail
        // objects.
        long inputTokenCount = default;
        DecisionsInputTokenUsageDetails inputTokenDetails = default;
        long outputTokenCount = default;
        DecisionsOutputTokenUsageDetails outputTokenDetails = default;
        long totalTokenCount = default;
        JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        foreach (var prop in element.EnumerateObject())
        {
            if (prop.NameEquals("input_tokens"u8))
            {
                // GetInt64 throws when the value is not an integer that fits in a long.
                inputTokenCount = prop.Value.GetInt64();
                continue;
            }
            if (prop.NameEquals("input_tokens_details"u8))
            {
                // The detail object gets its own value bytes, so its patch tracks its own
                // sub-object JSON.
                inputTokenDetails = DecisionsInputTokenUsageDetails.DeserializeDecisionsInputTokenUsageDetails(prop.Value, prop.Value.GetUtf8Bytes(), options);
                continue;
            }
            if (prop.NameEquals("output_tokens"u8))
            {
                outputTokenCount = prop.Value.GetInt64();
                continue;
            }
            if (prop.NameEquals("output_tokens_details"u8))
            {
                outputTokenDetails = DecisionsOutputTokenUsageDetails.DeserializeDecisionsOutputTokenUsageDetails(prop.Value, prop.Value.GetUtf8Bytes(), options);
                continue;
            }
            if (prop.NameEquals("total_tokens"u8))
            {
                totalTokenCount = prop.Value.GetInt64();
                continue;
            }
            // Any other property is stored under "$." plus its name; for example, a property
            // "extra": 5 becomes path "$.extra" with raw bytes "5", and Patch.WriteTo writes it
            // back unchanged.
            ReadOnlySpan<byte> prefix = "$."u8;
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(prop.Name);
            byte[] propertyPath = new byte[prefix.Length + nameBytes.Length];
            prefix.CopyTo(propertyPath);
            nameBytes.CopyTo(propertyPath, prefix.Length);
            patch.Set(propertyPath, prop.Value.GetUtf8Bytes());
        }
        // Uses the patch-taking constructor, so the collected unknown properties and the
        // propagators are kept together.
        return new DecisionsUsage(inputTokenCount, inputTokenDetails, outputTokenCount, outputTokenDetails, totalTokenCount, patch);
    }

    /// <summary>
    /// Answers patch reads for paths inside a detail object by rebuilding the path relative to that
    /// object and querying its patch.
    /// </summary>
    private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
    {
        // The slice begins at the property name, which is then checked against the two detail
        // property names.
        var slice = jsonPath.SliceToStartOfPropertyName();
        value = default;
        if (slice.StartsWith("input_tokens_details"u8))
        {
            // With no detail object, there is no patch to read from, so the path is reported as
            // not found.
            if (InputTokenDetails is null)
            {
                return false;
            }
            ref JsonPatch patch = ref InputTokenDetails.Patch;
            ReadOnlySpan<byte> parent = "$"u8;
            // The child part is whatever follows the property name; for a slice
            // "input_tokens_details.cached_tokens", the child is ".cached_tokens".
            ReadOnlySpan<byte> child = slice.Slice("input_tokens_details"u8.Length);
            int destIndex = 0;
            // Joins "$" and the child into one buffer; in the example above this gives
            // "$.cached_tokens", which is looked up in InputTokenDetails.Patch.
            byte[] copiedBytes = new byte[parent.Length + child.Length];
            parent.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, parent.Length));
            destIndex += parent.Length;
            child.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, child.Length));
            destIndex += child.Length;
            return patch.TryGetEncodedValue(copiedBytes, out value);
        }
        // Follows the same steps as the input branch, applied to OutputTokenDetails.
        if (slice.StartsWith("output_tokens_details"u8))
        {
            if (OutputTokenDetails is null)
            {
                return false;
            }
            ref JsonPatch patch = ref OutputTokenDetails.Patch;
            ReadOnlySpan<byte> parent = "$"u8;
            ReadOnlySpan<byte> child = slice.Slice("output_tokens_details"u8.Length);
            int destIndex = 0;
            byte[] copiedBytes = new byte[parent.Length + child.Length];
            parent.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, parent.Length));
            destIndex += parent.Length;
            child.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, child.Length));
            destIndex += child.Length;
            return patch.TryGetEncodedValue(copiedBytes, out value);
        }
        // Paths that point inside neither detail object are not forwarded.
        return false;
    }

    /// <summary>
    /// Mirrors PropagateGet for writes: a value aimed inside a detail object is stored in that
    /// object's patch instead of this one.
    /// </summary>
    private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
    {
        var slice = jsonPath.SliceToStartOfPropertyName();
        if (slice.StartsWith("input_tokens_details"u8))
        {
            if (InputTokenDetails is null)
            {
                // Returns false when there is no detail object to hold the value.
                return false;
            }
            ref JsonPatch patch = ref InputTokenDetails.Patch;
            ReadOnlySpan<byte> parent = "$"u8;
            ReadOnlySpan<byte> child = slice.Slice("input_tokens_details"u8.Length);
            int destIndex = 0;
            byte[] copiedBytes = new byte[parent.Length + child.Length];
            parent.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, parent.Length));
            destIndex += parent.Length;
            child.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, child.Length));
            destIndex += child.Length;
            // Stores the value under the rebuilt relative path; for example,
            // "input_tokens_details.cached_tokens" becomes "$.cached_tokens" in
            // InputTokenDetails.Patch.
            patch.Set(copiedBytes, value);
            // Returning true reports that the child's patch has taken the value.
            return true;
        }
        if (slice.StartsWith("output_tokens_details"u8))
        {
            if (OutputTokenDetails is null)
            {
                return false;
            }
            // Follows the same steps for OutputTokenDetails, which the output_tokens_details path
            // reaches.
            ref JsonPatch patch = ref OutputTokenDetails.Patch;
            ReadOnlySpan<byte> parent = "$"u8;
            ReadOnlySpan<byte> child = slice.Slice("output_tokens_details"u8.Length);
            int destIndex = 0;
            byte[] copiedBytes = new byte[parent.Length + child.Length];
            parent.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, parent.Length));
            destIndex += parent.Length;
            child.CopyTo(new Span<byte>(copiedBytes).Slice(destIndex, child.Length));
            destIndex += child.Length;
            patch.Set(copiedBytes, value);
            return true;
        }
        // Paths that match neither detail property are reported as not forwarded.
        return false;
    }
}
