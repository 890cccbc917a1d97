using System;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// Output goes through a custom deserialization hook so the wire may hold either plain text or an
/// array of content parts.
/// </summary>
[Experimental("OPENAI001")]
[CodeGenSerialization(nameof(Output), DeserializationValueHook = nameof(DeserializeOutputValue))]
public class DecisionsCustomToolCallOutputItem : DecisionsItem, IJsonModel<DecisionsCustomToolCallOutputItem>, IPersistableModel<DecisionsCustomToolCallOutputItem>
{
    private static void DeserializeOutputValue(JsonProperty property, ref IList<DecisionsInputContentPart> output, ModelReaderWriterOptions? options = null)
    {
        // A text value becomes one DecisionsInputTextContentPart; an array is read part by part.
        output = DecisionsSerializationHelpers.DeserializeTextOrParts<DecisionsInputContentPart>(
            property,
            static (string text) => new DecisionsInputTextContentPart { Text = text },
            DecisionsInputContentPart.DeserializeDecisionsInputContentPart,
            options);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="DecisionsCustomToolCallOutputItem"/>.
    /// </summary>
    /// <param name="callId">
    /// The unique ID of the custom tool call in the model-generated output that
    /// this result is a response to.
    /// </param>
    /// <param name="output">Text, image, or file output of the custom tool call.</param>
    /// <exception cref="ArgumentNullException"> <paramref name="callId"/> or <paramref name="output"/> is null. </exception>
    public DecisionsCustomToolCallOutputItem(string callId, IEnumerable<DecisionsInputContentPart> output)
        : base(DecisionsItemKind.CustomToolCallOutput)
    {
        Argument.AssertNotNull(callId, nameof(callId));
        Argument.AssertNotNull(output, nameof(output));

        CallId = callId;
        // The input is copied into a new list, so later changes to the caller's sequence do not
        // reach this item.
        Output = output.ToList();
        // Propagators let patch paths under "output" read and write the nested patch of each part.
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsCustomToolCallOutputItem"/>. </summary>
    /// <param name="kind"> The type of item. </param>
    /// <param name="patch"> Holds patches for any properties unmodeled by the .NET library. </param>
    /// <param name="callId"> The unique ID of the custom tool call in the model-generated output that this result is a response to. </param>
    /// <param name="output"> Text, image, or file output of the custom tool call. </param>
    /// <param name="id"> The unique ID of this custom tool call output when provided by the API. </param>
    /// <param name="status"> The status of the item. Populated when items are returned via API. </param>
    internal DecisionsCustomToolCallOutputItem(DecisionsItemKind kind, in JsonPatch patch, string callId, IList<DecisionsInputContentPart> output, string id, DecisionsCustomToolCallOutputStatus? status) : base(kind, in patch)
    {
        CallId = callId;
        // A null output becomes an empty change-tracking list, so Output is never null after
        // construction.
        Output = output ?? new ChangeTrackingList<DecisionsInputContentPart>();
        Id = id;
        Status = status;
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsCustomToolCallOutputItem"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal DecisionsCustomToolCallOutputItem()
    {
    }

    /// <summary> The unique ID of the custom tool call in the model-generated output that this result is a response to. </summary>
    public string CallId { get; set; }
    /// <summary> Text, image, or file output of the custom tool call. </summary>
    public IList<DecisionsInputContentPart> Output { get; }
    /// <summary> The unique ID of this custom tool call output when provided by the API. </summary>
    public string Id { get; set; }
    /// <summary> The status of the item. Populated when items are returned via API. </summary>
    public DecisionsCustomToolCallOutputStatus? Status { get; set; }

    /// <summary> Creates a new instance of <see cref="DecisionsCustomToolCallOutputItem"/> from the provided <see cref="BinaryData"/>. </summary>
    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <returns> A new <see cref="DecisionsItem"/> instance for the deserialized data. </returns>
    protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" means the format chosen by the model, which here is always "J"; any other format
        // throws.
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsCustomToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;

        switch (format)
        {
            case "J":
                {
                    using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                    return DeserializeDecisionsCustomToolCallOutputItem(document.RootElement, data, options);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsCustomToolCallOutputItem)} does not support reading '{format}' format.");
        }
    }

    /// <summary> Writes a <see cref="DecisionsCustomToolCallOutputItem"/> to a <see cref="BinaryData"/>. </summary>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <returns> A new <see cref="BinaryData"/> instance for the serialized data. </returns>
    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsCustomToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;

        switch (format)
        {
            case "J":
                {
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsCustomToolCallOutputItem)} does not support writing '{format}' format.");
        }
    }

    /// <param name="options"> The client options for reading and writing models. </param>
    BinaryData IPersistableModel<DecisionsCustomToolCallOutputItem>.Write(ModelReaderWriterOptions options)
    {
        return PersistableModelWriteCore(options);
    }

    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    DecisionsCustomToolCallOutputItem IPersistableModel<DecisionsCustomToolCallOutputItem>.Create(BinaryData data, ModelReaderWriterOptions options)
    {
        return (DecisionsCustomToolCallOutputItem)PersistableModelCreateCore(data, options);
    }

    /// <param name="options"> The client options for reading and writing models. </param>
    string IPersistableModel<DecisionsCustomToolCallOutputItem>.GetFormatFromOptions(ModelReaderWriterOptions options)
    {
        return "J";
    }

    /// <summary>
    /// Writes the current <see cref="DecisionsCustomToolCallOutputItem"/> instance using the specified <see cref="Utf8JsonWriter"/> to serialize its data in JSON format, considering the provided <see cref="ModelReaderWriterOptions"/>.
    /// </summary>
    /// <param name="writer">The <see cref="Utf8JsonWriter"/> to write the JSON data to.</param>
    /// <param name="options">The <see cref="ModelReaderWriterOptions"/> to consider when writing the data.</param>
    /// <exception cref="FormatException">Thrown when the specified format is not supported.</exception>
    void IJsonModel<DecisionsCustomToolCallOutputItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A patch on the root "$" replaces the whole object, so none of the modelled properties
        // are written.
        if (Patch.Contains("$"u8))
        {
            writer.WriteRawValue(Patch.GetJson("$"u8));
            return;
        }

        writer.WriteStartObject();
        JsonModelWriteCore(writer, options);
        writer.WriteEndObject();
    }

    /// <summary> Writes a <see cref="DecisionsCustomToolCallOutputItem"/> to the provided <see cref="Utf8JsonWriter"/>. </summary>
    /// <param name="writer"> The JSON writer. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsCustomToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsCustomToolCallOutputItem)} does not support writing '{format}' format.");
        }

        base.JsonModelWriteCore(writer, options);
        // A patched property is skipped here and written by Patch.WriteTo at the end, so it is not
        // written twice.
        if (!Patch.Contains("$.call_id"u8))
        {
            writer.WritePropertyName("call_id"u8);
            writer.WriteStringValue(CallId);
        }
        if (Patch.Contains("$.output"u8))
        {
            // When "$.output" was removed, the property is left out completely instead of being
            // written as null.
            if (!Patch.IsRemoved("$.output"u8))
            {
                writer.WritePropertyName("output"u8);
                Patch.WriteTo(writer, "$.output"u8);
            }
        }
        else
        {
            writer.WritePropertyName("output"u8);
            writer.WriteStartArray();
            // Computed once so the per-index removal lookups are skipped when no output element
            // has a patch.
            var hasPatch = Patch.Contains("$"u8, "output"u8);
            for (int i = 0; i < Output.Count; i++)
            {
                // Each index has its own path, for example "$.output[2]" for the third part; a
                // removed index is left out of the array.
                if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.output[{i}]")))
                {
                    continue;
                }
                if (Output[i] != null && Output[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                writer.WriteObjectValue(Output[i], options);
            }
            // Writes any array elements appended through the patch after the modelled parts, still
            // inside the array.
            Patch.WriteTo(writer, "$.output"u8);
            writer.WriteEndArray();
        }
        if (Optional.IsDefined(Id) && !Patch.Contains("$.id"u8))
        {
            writer.WritePropertyName("id"u8);
            writer.WriteStringValue(Id);
        }
        if (Optional.IsDefined(Status) && !Patch.Contains("$.status"u8))
        {
            writer.WritePropertyName("status"u8);
            writer.WriteStringValue(Status.Value.ToString());
        }
        // Writes patched and unknown properties last, which includes those the checks above
        // skipped.
        Patch.WriteTo(writer);
    }

    /// <summary> Creates a new instance of <see cref="DecisionsCustomToolCallOutputItem"/> from a <see cref="Utf8JsonReader"/>. </summary>
    /// <param name="reader"> The <see cref="Utf8JsonReader"/> to parse. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <returns> A new <see cref="DecisionsCustomToolCallOutputItem"/> instance for the deserialized data. </returns>
    DecisionsCustomToolCallOutputItem IJsonModel<DecisionsCustomToolCallOutputItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        return (DecisionsCustomToolCallOutputItem)JsonModelCreateCore(ref reader, options);
    }

    /// <summary> Creates a new instance of <see cref="DecisionsCustomToolCallOutputItem"/> from a <see cref="Utf8JsonReader"/>. </summary>
    /// <param name="reader"> The JSON reader. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    /// <returns> A new <see cref="DecisionsItem"/> instance for the deserialized data. </returns>
    /// <exception cref="FormatException"> The format is not supported. </exception>
    protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsCustomToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsCustomToolCallOutputItem)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        return DeserializeDecisionsCustomToolCallOutputItem(document.RootElement, null, options);
    }

    internal static DecisionsCustomToolCallOutputItem DeserializeDecisionsCustomToolCallOutputItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        DecisionsItemKind type = default;
        // Without raw data the patch starts empty; with data it keeps the original bytes as its
        // base.
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        string callId = default;
        IList<DecisionsInputContentPart> output = default;
        string id = default;
        DecisionsCustomToolCallOutputStatus? status = default;
        foreach (var property in element.EnumerateObject())
        {
            if (property.NameEquals("type"u8))
            {
                type = new DecisionsItemKind(property.Value.GetString());
                continue;
            }
            if (property.NameEquals("call_id"u8))
            {
                callId = property.Value.GetString();
                continue;
            }
            if (property.NameEquals("output"u8))
            {
                DeserializeOutputValue(property, ref output, options);
                continue;
            }
            if (property.NameEquals("id"u8))
            {
                if (property.Value.ValueKind == JsonValueKind.Null)
                {
                    id = null;
                }
                else
                {
                    id = property.Value.GetString();
                }
                continue;
            }
            if (property.NameEquals("status"u8))
            {
                if (property.Value.ValueKind == JsonValueKind.Null)
                {
                    status = null;
                }
                else
                {
                    status = new DecisionsCustomToolCallOutputStatus(property.Value.GetString());
                }
                continue;
            }
            // An unknown property is kept in the patch under "$." plus its name, for example
            // "$.foo", so it is written back on serialize.
            var jsonPathBytes = "$."u8;
            var nameBytes = System.Text.Encoding.UTF8.GetBytes(property.Name);
            int written = 0;
            var span = new byte[jsonPathBytes.Length + nameBytes.Length];
            jsonPathBytes.CopyTo(span.AsSpan().Slice(written, jsonPathBytes.Length));
            written += jsonPathBytes.Length;
            ((ReadOnlySpan<byte>)nameBytes).CopyTo(span.AsSpan().Slice(written, ((ReadOnlySpan<byte>)nameBytes).Length));
            written += nameBytes.Length;
            patch.Set((ReadOnlySpan<byte>)span, property.Value.GetUtf8Bytes());
        }
        return new DecisionsCustomToolCallOutputItem(
            type,
            patch,
            callId,
            output ?? new ChangeTrackingList<DecisionsInputContentPart>(),
            id,
            status);
    }

    /// <summary>
    /// Fetch encoded values from the backing JSON patch.
    /// </summary>
    /// <param name="jsonPath"> The JSON path to fetch data from. </param>
    /// <param name="value"> The encoded value representing the data. </param>
    private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
    {
        // The path is reduced to start at the property name, so "output" is matched against the
        // name rather than a leading "$.".
        jsonPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
        value = default;
        if (jsonPath.StartsWith("output"u8))
        {
            var subPath = jsonPath.Slice("output"u8.Length);

            if (Output == null)
            {
                return false;
            }

            // A bare "output" path resolves to the whole array, built from the active parts.
            if (subPath.IsEmpty)
            {
                return TryResolveOutputArray(out value);
            }

            if (!ModelSerializationExtensions.TryGetIndex(subPath, out int index, out int length))
            {
                return false;
            }
            // An index past the end resolves to nothing instead of throwing.
            if (index >= Output.Count)
            {
                return false;
            }

            if (Output[index] is null)
            {
                return false;
            }
            ref JsonPatch nestedPatch = ref Output[index].Patch;

            ReadOnlySpan<byte> root = "$"u8;
            // The part after the index is rerooted at "$", so "output[0].text" becomes "$.text" in
            // the part's own patch.
            ReadOnlySpan<byte> rest = subPath.Slice(length);
            var nestedPath = new byte[root.Length + rest.Length];
            root.CopyTo(nestedPath);
            rest.CopyTo(nestedPath.AsSpan(root.Length));

            return nestedPatch.TryGetEncodedValue(nestedPath, out value);
        }
        return false;
    }

    /// <summary>
    /// Write encoded values to the backing JSON patch.
    /// </summary>
    /// <param name="jsonPath"> The JSON path to write encoded data. </param>
    /// <param name="value"> The encoded value representing the data. </param>
    private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
    {
        jsonPath = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
        if (jsonPath.StartsWith("output"u8))
        {
            var subPath = jsonPath.Slice("output"u8.Length);

            if (Output == null)
            {
                return false;
            }

            // Setting the whole array is not handled here; only paths that have an index are
            // forwarded, and everything else returns false.
            if (!ModelSerializationExtensions.TryGetIndex(subPath, out int index, out int length))
            {
                return false;
            }
            if (index >= Output.Count)
            {
                return false;
            }

            if (Output[index] is null)
            {
                return false;
            }
            ref JsonPatch nestedPatch = ref Output[index].Patch;

            ReadOnlySpan<byte> root = "$"u8;
            ReadOnlySpan<byte> rest = subPath.Slice(length);
            var nestedPath = new byte[root.Length + rest.Length];
            root.CopyTo(nestedPath);
            rest.CopyTo(nestedPath.AsSpan(root.Length));

            // The value is stored on the part's patch, so it is serialized with that part and not
            // at the item level.
            nestedPatch.Set(nestedPath, value);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Resolves the collection into an encoded array value.
    /// </summary>
    /// <param name="value">The resolved value.</param>
    /// <returns>True for success.</returns>
    private bool TryResolveOutputArray(out JsonPatch.EncodedValue value)
    {
        value = default;
        // Serializes only the parts that are not removed, so the result matches what
        // JsonModelWriteCore writes for the array.
        var json = ModelReaderWriter.Write(ActiveOutput(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        JsonPatch patch = default;
        patch.Set("$"u8, json.ToMemory().Span);
        return patch.TryGetEncodedValue("$"u8, out value);
    }

    /// <summary> Gets the active list under consideration, see <see cref="Patch"/> for details on how this might differ from the original wire. </summary>
    private IEnumerable<DecisionsInputContentPart> ActiveOutput()
    {
        // The same skip rules as the write loop; the two must stay consistent.
        if (Optional.IsCollectionDefined(Output))
        {
            var hasPatch = Patch.Contains("$"u8, "output"u8);
            for (int i = 0; i < Output.Count; i++)
            {
                if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.output[{i}]")))
                {
                    continue;
                }
                if (Output[i] != null && Output[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                yield return Output[i];
            }
        }
    }
}
