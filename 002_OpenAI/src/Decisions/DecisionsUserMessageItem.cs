/*
 * Models a message item with the User role and serializes it to and from JSON, handling only the
 * "J" format. Content may arrive as a single string or as an array of part objects. Properties
 * that are not read are captured in the inherited JsonPatch and written back on output. On write,
 * patch entries win over model state: a root patch replaces everything, a "$.content" entry
 * replaces or omits the array, and removed indexes are skipped. Propagators set in each
 * constructor connect paths like "content[i]..." to the patch of the matching element.
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

[Experimental("OPENAI001")]
[CodeGenSerialization(nameof(Content), DeserializationValueHook = nameof(DeserializeContentValue))]
public class DecisionsUserMessageItem : DecisionsMessageItem, IJsonModel<DecisionsUserMessageItem>
{
    /// <summary>
    /// Delegates with an empty array, so the list starts empty and the propagators are still
    /// registered.
    /// </summary>
    public DecisionsUserMessageItem()
        : this(Array.Empty<DecisionsInputContentPart>())
    {}

    /// <summary>
    /// Registered by the attribute above as the Content value hook. A string is wrapped in one text
    /// part, and array objects are read through
    /// DecisionsInputContentPart.DeserializeDecisionsInputContentPart.
    /// </summary>
    private static void DeserializeContentValue(JsonProperty property, ref IList<DecisionsInputContentPart> content, ModelReaderWriterOptions options = null)
    {
        content = DecisionsSerializationHelpers.DeserializeTextOrParts(property, text => new DecisionsInputTextContentPart() { Text = text }, DecisionsInputContentPart.DeserializeDecisionsInputContentPart, options);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsUserMessageItem"/>. </summary>
    /// <param name="content"> The message contents. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="content"/> is null. </exception>
    public DecisionsUserMessageItem(IEnumerable<DecisionsInputContentPart> content) : base(DecisionsMessageRole.User)
    {
        Argument.AssertNotNull(content, nameof(content));

        // The copy made by ToList means later edits to the caller's sequence do not affect
        // Content.
        Content = content.ToList();
        // These callbacks send patch traffic for "content" paths into the element patches, which
        // otherwise could not be reached from this item.
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsUserMessageItem"/> for deserialization. </summary>
    internal DecisionsUserMessageItem(DecisionsItemKind kind, in JsonPatch patch, DecisionsMessageRole role, IList<DecisionsInputContentPart> content) : base(kind, patch, role)
    {
        // Content stays non-null: an absent value is replaced with an empty ChangeTrackingList.
        Content = content ?? new ChangeTrackingList<DecisionsInputContentPart>();
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    public IList<DecisionsInputContentPart> Content { get; }

    protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // GetFormatFromOptions returns "J", so "W" maps to "J"; any other format falls to the
        // default branch and throws.
        switch (options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsUserMessageItem>)this).GetFormatFromOptions(options))
        {
            case "J":
                {
                    using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                    // Passing the source bytes lets the patch be built over them.
                    return DeserializeDecisionsUserMessageItem(document.RootElement, data, options);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsUserMessageItem)} does not support reading '{options.Format}' format.");
        }
    }

    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        switch (options.Format != "W" ? options.Format : ((IPersistableModel<DecisionsUserMessageItem>)this).GetFormatFromOptions(options))
        {
            case "J":
                {
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                }
            default:
                throw new FormatException($"The model {nameof(DecisionsUserMessageItem)} does not support writing '{options.Format}' format.");
        }
    }

    BinaryData IPersistableModel<DecisionsUserMessageItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options) ;

    DecisionsUserMessageItem IPersistableModel<DecisionsUserMessageItem>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsUserMessageItem)PersistableModelCreateCore(data, options);

    string IPersistableModel<DecisionsUserMessageItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

    void IJsonModel<DecisionsUserMessageItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A root patch value is emitted verbatim instead of the object, skipping all property
        // serialization.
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
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsUserMessageItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsUserMessageItem)} does not support writing '{format}' format.");
        }
        // Inherited properties are written by the base class first.
        base.JsonModelWriteCore(writer, options);
        // A "$.content" patch overrides the list: it is written directly, or the property is
        // dropped if marked removed.
        if (Patch.Contains("$.content"u8))
        {
            if (!Patch.IsRemoved("$.content"u8))
            {
                writer.WritePropertyName("content"u8);
                Patch.WriteTo(writer, "$.content"u8);
            }
        }
        else
        {
            writer.WritePropertyName("content"u8);
            writer.WriteStartArray();
            // Computed once so that building a "$.content[i]" path for each index only happens
            // when the patch has entries under content.
            var hasPatch = Patch.Contains("$"u8, "content"u8);
            for (int i = 0; i < Content.Count; i++)
            {
                if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.content[{i}]")))
                {
                    continue;
                }
                // Elements whose own patch removes their root are left out; for indexes 0 to 2
                // with index 0 removed, only 1 and 2 are written.
                if (Content[i] is not null && Content[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                writer.WriteObjectValue(Content[i], options);
            }

            // Writes any patch entries held for the array itself before it is closed.
            Patch.WriteTo(writer, "$.content"u8);
            writer.WriteEndArray();
        }
        // Writes leftover patch properties, such as unknown ones captured while reading, so they
        // are not lost on a round trip.
        Patch.WriteTo(writer);
    }

    DecisionsUserMessageItem IJsonModel<DecisionsUserMessageItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsUserMessageItem)JsonModelCreateCore(ref reader, options);

    protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsUserMessageItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsUserMessageItem)} does not support reading '{format}' format.");
        }
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // With only a reader there are no source bytes, so the patch begins empty.
        return DeserializeDecisionsUserMessageItem(document.RootElement, null, options);
    }

    internal static DecisionsUserMessageItem DeserializeDecisionsUserMessageItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        // JSON null produces a null item.
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        DecisionsItemKind kind = default;
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        DecisionsMessageRole role = default;
        IList<DecisionsInputContentPart> content = default;
        // Properties may appear in any order, and a repeated known name keeps its last value.
        foreach (var prop in element.EnumerateObject())
        {
            if (prop.NameEquals("type"u8))
            {
                kind = new DecisionsItemKind(prop.Value.GetString());
                continue;
            }
            if (prop.NameEquals("role"u8))
            {
                role = new DecisionsMessageRole(prop.Value.GetString());
                continue;
            }
            if (prop.NameEquals("content"u8))
            {
                DeserializeContentValue(prop, ref content, options);
                continue;
            }
            // Unrecognised properties are kept in the patch at "$.<name>"; for example, "foo":true
            // becomes "$.foo", which is emitted again on write.
            patch.Set([.. "$."u8, .. System.Text.Encoding.UTF8.GetBytes(prop.Name)], prop.Value.GetUtf8Bytes());
        }
        // Without a content property, the item gets an empty tracking list.
        return new DecisionsUserMessageItem(kind, patch, role, content ?? new ChangeTrackingList<DecisionsInputContentPart>());
    }

    private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
    {
        // Example: "$.content[0].text" slices to "content[0].text" and after becomes "[0].text".
        // TryGetIndex gives index 0 and the offset of ".text", so element 0's patch is queried at
        // "$.text".
        var slice = jsonPath.SliceToStartOfPropertyName();
        value = default;
        if (slice.StartsWith("content"u8))
        {
            var after = slice.Slice("content"u8.Length);
            if (Content is null)
            {
                return false;
            }
            if (after.IsEmpty)
            {
                // A request for the whole array is answered from the serialized active parts.
                return TryResolveContentArray(out value);
            }
            // Indexes past the end, non-index suffixes and null elements report false.
            if (!after.TryGetIndex(out int index, out int rest) || index >= Content.Count)
            {
                return false;
            }
            var element = Content[index];
            if (element is null)
            {
                return false;
            }
            ref var elementPatch = ref element.Patch;
            if(!elementPatch.TryGetEncodedValue([.. "$"u8, ..after.Slice(rest)], out value))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
    {
        var slice = jsonPath.SliceToStartOfPropertyName();
        // There is no whole-array branch here, so setting "content" itself or an out-of-range
        // index returns false.
        if (slice.StartsWith("content"u8))
        {
            var after = slice.Slice("content"u8.Length);
            if (Content is null)
            {
                return false;
            }
            if (!after.TryGetIndex(out int index, out int rest) || index >= Content.Count)
            {
                return false;
            }
            var element = Content[index];
            if (element is null)
            {
                return false;
            }
            ref var elementPatch = ref element.Patch;
            // The value is stored in the element's own patch at the remaining path and appears
            // when that element is written.
            elementPatch.Set([.. "$"u8, ..after.Slice(rest)], value);
            return true;
        }
        return false;
    }

    private bool TryResolveContentArray(out JsonPatch.EncodedValue value)
    {
        value = default;
        // Serializing the active parts, loading them at the root of a temporary patch and reading
        // them back gives an encoded array without removed entries.
        BinaryData serialized = ModelReaderWriter.Write(ActiveContent(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        JsonPatch arrayPatch = default;
        arrayPatch.Set("$"u8, serialized.ToMemory().Span);
        bool _valueResult = arrayPatch.TryGetEncodedValue("$"u8, out value);
        return _valueResult;
    }

    private IEnumerable<DecisionsInputContentPart> ActiveContent()
    {
        // Yields nothing when the content collection is undefined.
        if (!Optional.IsCollectionDefined(Content))
        {
            yield break;
        }
        // Same skipping rules as JsonModelWriteCore, so the array PropagateGet returns matches the
        // list elements that writing emits.
        var hasPatch = Patch.Contains("$"u8, "content"u8);
        for (int _idx = 0; _idx < Content.Count; _idx++)
        {
            if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.content[{_idx}]")))
            {
                continue;
            }
            if (Content[_idx] is not null && Content[_idx].Patch.IsRemoved("$"u8))
            {
                continue;
            }
            yield return Content[_idx];
        }
    }
}
