/*
 * Represents a decisions instructions content part that carries a list of raw JSON values, and
 * converts it to and from JSON through the System.ClientModel IJsonModel and IPersistableModel
 * interfaces. When reading, PersistableModelCreateCore or JsonModelCreateCore checks the format,
 * parses the input and hands the root element to DeserializeDecisionsInputJsonContentPart. That
 * method routes "type" to the kind, routes "data" to the hook and keeps every other property in a
 * JsonPatch. When writing, IJsonModel.Write either replays JSON stored in the patch or builds the
 * object through JsonModelWriteCore, which merges Data with the patch edits. "J" is the only
 * accepted format, and "W" resolves to it.
 */
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// A decisions input JSON content part.
/// Please note this is an experimental API which might contain breaking changes.
/// </summary>
[Experimental("OPENAI001")]
[CodeGenSerialization(nameof(Data), DeserializationValueHook = nameof(DeserializeDataValue))]
public class DecisionsInputJsonContentPart : DecisionsInputContentPart, IJsonModel<DecisionsInputJsonContentPart>, IPersistableModel<DecisionsInputJsonContentPart>
{
    /// <summary>
    /// This is the deserialization hook named by the CodeGenSerialization attribute. It overwrites
    /// the incoming list with the one DecisionsSerializationHelpers.DeserializeJsonObjects builds
    /// from the property, so the rules for parsing each element live in that helper.
    /// </summary>
    private static void DeserializeDataValue(JsonProperty property, ref IList<BinaryData> data, ModelReaderWriterOptions options = null)
    {
        data = DecisionsSerializationHelpers.DeserializeJsonObjects(property);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="DecisionsInputJsonContentPart"/>.
    /// </summary>
    /// <param name="data"> A list of raw JSON objects. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="data"/> is null. </exception>
    public DecisionsInputJsonContentPart(IEnumerable<BinaryData> data) : base(DecisionsInputContentPartKind.InputJson)
    {
        // A null sequence throws ArgumentNullException before anything is copied. Null elements
        // inside the sequence are accepted and are later written as JSON null.
        Argument.AssertNotNull(data, nameof(data));

        // ToList copies the sequence into a new list, so later changes to the caller's sequence do
        // not reach Data, while callers can still add to or remove from Data itself.
        Data = data.ToList();
    }

    internal DecisionsInputJsonContentPart(DecisionsInputContentPartKind kind, in JsonPatch patch, IList<BinaryData> data) : base(kind, in patch)
    {
        // A null list becomes an empty ChangeTrackingList, so instances built by this constructor
        // never have a null Data.
        Data = data ?? new ChangeTrackingList<BinaryData>();
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsInputJsonContentPart"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal DecisionsInputJsonContentPart()
    {
    }

    /// <summary>
    /// A list of raw JSON objects.
    /// </summary>
    public IList<BinaryData> Data { get; }

    /// <inheritdoc cref="DecisionsInputContentPart.PersistableModelCreateCore(BinaryData, ModelReaderWriterOptions)" />
    protected override DecisionsInputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves through GetFormatFromOptions to "J", which is the only format accepted. For
        // example, "W" passes and "X" throws. The message reports the requested format, not the
        // resolved one.
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonContentPart>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonContentPart)} does not support reading '{options.Format}' format.");
        }

        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
        // The original bytes are passed along so that the deserializer can seed the JsonPatch with
        // them.
        return DeserializeDecisionsInputJsonContentPart(document.RootElement, data, options);
    }

    /// <inheritdoc cref="DecisionsInputContentPart.PersistableModelWriteCore(ModelReaderWriterOptions)" />
    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonContentPart>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonContentPart)} does not support writing '{options.Format}' format.");
        }

        // ModelReaderWriter uses OpenAIContext.Default to reach this model's IJsonModel.Write,
        // which produces the actual bytes.
        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
    }

    /// <inheritdoc />
    BinaryData IPersistableModel<DecisionsInputJsonContentPart>.Write(ModelReaderWriterOptions options)
    {
        return PersistableModelWriteCore(options);
    }

    /// <inheritdoc />
    DecisionsInputJsonContentPart IPersistableModel<DecisionsInputJsonContentPart>.Create(BinaryData data, ModelReaderWriterOptions options)
    {
        return (DecisionsInputJsonContentPart)PersistableModelCreateCore(data, options);
    }

    /// <inheritdoc />
    string IPersistableModel<DecisionsInputJsonContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options)
    {
        return "J";
    }

    /// <inheritdoc cref="DecisionsInputJsonContentPart.Write(Utf8JsonWriter, ModelReaderWriterOptions)" />
    void IJsonModel<DecisionsInputJsonContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // The patch might have stored the original json for this instance. If so, just return it to avoid the cost of constructing it from its parts.
        if (Patch.Contains("$"u8))
        {
            // This branch never consults Data, so edits made to Data after a read that stored the
            // root are not reflected in the output.
            writer.WriteRawValue(Patch.GetJson("$"u8));
        }
        else
        {
            // JsonModelWriteCore writes only properties, so the enclosing object braces are added
            // here.
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
    }

    /// <inheritdoc cref="DecisionsInputContentPart.JsonModelWriteCore(Utf8JsonWriter, ModelReaderWriterOptions)" />
    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonContentPart>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonContentPart)} does not support writing '{format}' format.");
        }

        // The base properties are written first, so the output order is base fields, then data,
        // then the leftover patch entries.
        base.JsonModelWriteCore(writer, options);
        // A patch entry for the whole data path overrides Data entirely. If that entry marks data
        // as removed, the property is omitted; otherwise the patched value is written in place of
        // the list.
        if (Patch.Contains("$.data"u8))
        {
            if (!Patch.IsRemoved("$.data"u8))
            {
                writer.WritePropertyName("data"u8);
                Patch.WriteTo(writer, "$.data"u8);
            }
        }
        else
        {
            writer.WritePropertyName("data"u8);
            writer.WriteStartArray();
            // The per-element removal checks run only when the patch holds something under data.
            // In the common case this avoids building a UTF-8 path for every element.
            bool skipFirstData = Patch.Contains("$"u8, "data"u8);
            for (int i = 0; i < Data.Count; i++)
            {
                // Elements removed through the patch are skipped. For example, with three items
                // and $.data[1] removed, only items 0 and 2 are written.
                if (skipFirstData && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.data[{i}]")))
                {
                    continue;
                }

                // A null entry is written as JSON null instead of failing.
                if (Data[i] == null)
                {
                    writer.WriteNullValue();
                }
                else
                {
                    using JsonDocument document = JsonDocument.Parse(Data[i]);
                    // Each element is parsed and re-emitted rather than written raw, so an entry
                    // that is not valid JSON throws a JsonException here.
                    JsonSerializer.Serialize(writer, document.RootElement);
                }
            }
            // Patch entries under $.data go into the open array after the elements taken from
            // Data.
            Patch.WriteTo(writer, "$.data"u8);
            writer.WriteEndArray();
        }
        // This writes the remaining patch entries, including properties the deserializer did not
        // recognize, so they survive a read-then-write round trip.
        Patch.WriteTo(writer);
    }

    /// <inheritdoc cref="DecisionsInputJsonContentPart.Create(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    DecisionsInputJsonContentPart IJsonModel<DecisionsInputJsonContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        return (DecisionsInputJsonContentPart)JsonModelCreateCore(ref reader, options);
    }

    /// <inheritdoc cref="DecisionsInputContentPart.JsonModelCreateCore(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    protected override DecisionsInputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonContentPart>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonContentPart)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // A reader supplies no original bytes, so the patch starts empty.
        return DeserializeDecisionsInputJsonContentPart(document.RootElement, null, options);
    }

    internal static DecisionsInputJsonContentPart DeserializeDecisionsInputJsonContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        // A JSON null yields a null model rather than an instance.
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // If the object has no type property, the kind keeps its default value.
        var kind = default(DecisionsInputContentPartKind);
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        // This stays null when the data property is absent and is replaced by an empty list at
        // construction.
        IList<BinaryData> data0 = null;
        foreach (var property in element.EnumerateObject())
        {
            if (property.NameEquals("type"u8))
            {
                kind = new DecisionsInputContentPartKind(property.Value.GetString());
                continue;
            }
            if (property.NameEquals("data"u8))
            {
                DeserializeDataValue(property, ref data0, options);
                continue;
            }
            // Any property other than type and data is kept in the patch under its JSON path. For
            // example, an extra "id" is stored as $.id, and JsonModelWriteCore writes it back
            // later.
            patch.Set(Encoding.UTF8.GetBytes($"$.{property.Name}"), property.Value.GetUtf8Bytes());
        }
        return new DecisionsInputJsonContentPart(kind, in patch, data0 ?? new ChangeTrackingList<BinaryData>());
    }
}
