/*
 * Models an instructions part of kind InputJson whose payload is a list of raw JSON values, and
 * implements JSON and persistable serialization for it on top of DecisionsInstructionsPart. Both
 * read entry points parse their input and call DeserializeDecisionsInputJsonInstructionsPart. That
 * method sets the kind from "type", fills Data through the DeserializeDataValue hook and records
 * all remaining properties in a JsonPatch shared with the base class. Writing goes through
 * IJsonModel.Write, which replays a stored root from the patch if there is one; otherwise
 * JsonModelWriteCore emits the base properties, the data array adjusted by patch edits, and then
 * any extra patch entries. Only the "J" format is supported.
 */
using System;
using System.Collections.Generic;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// A decisions input JSON instructions part.
/// Please note this is an experimental API which might contain breaking changes.
/// </summary>
[Experimental("OPENAI001")]
[CodeGenSerialization(nameof(Data), DeserializationValueHook = nameof(DeserializeDataValue))]
public class DecisionsInputJsonInstructionsPart : DecisionsInstructionsPart, IJsonModel<DecisionsInputJsonInstructionsPart>, IPersistableModel<DecisionsInputJsonInstructionsPart>
{
    /// <summary>
    /// The CodeGenSerialization attribute points generated deserialization at this method. It
    /// replaces the list reference with whatever
    /// DecisionsSerializationHelpers.DeserializeJsonObjects returns for the property.
    /// </summary>
    private static void DeserializeDataValue(JsonProperty property, ref IList<BinaryData> data, ModelReaderWriterOptions options = null)
    {
        data = DecisionsSerializationHelpers.DeserializeJsonObjects(property);
    }

    /// <summary>
    /// Initializes a new instance of <see cref="DecisionsInputJsonInstructionsPart"/>.
    /// </summary>
    /// <param name="data"> A list of raw JSON objects. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="data"/> is null. </exception>
    public DecisionsInputJsonInstructionsPart(IEnumerable<BinaryData> data) : base(DecisionsInstructionsPartKind.InputJson)
    {
        // A null argument is rejected with ArgumentNullException. Individual null items are
        // allowed and serialize as JSON null.
        Argument.AssertNotNull(data, nameof(data));

        // Copying into a new list makes Data independent of the caller's sequence while leaving it
        // mutable.
        Data = data.ToList();
    }

    internal DecisionsInputJsonInstructionsPart(DecisionsInstructionsPartKind kind, in JsonPatch patch, IList<BinaryData> data) : base(kind, in patch)
    {
        // Substituting an empty ChangeTrackingList for null keeps Data non-null for instances
        // created here.
        Data = data ?? new ChangeTrackingList<BinaryData>();
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsInputJsonInstructionsPart"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal DecisionsInputJsonInstructionsPart()
    {
    }

    /// <summary>
    /// A list of raw JSON objects.
    /// </summary>
    public IList<BinaryData> Data { get; }

    /// <inheritdoc cref="DecisionsInstructionsPart.PersistableModelCreateCore(BinaryData, ModelReaderWriterOptions)" />
    protected override DecisionsInstructionsPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // The "W" wire format maps to "J" through GetFormatFromOptions. Any other value, such as
        // "X", throws, and the exception text shows the value that was passed in.
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonInstructionsPart>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonInstructionsPart)} does not support reading '{options.Format}' format.");
        }

        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
        // Handing over the raw bytes lets the deserializer give the patch the original JSON.
        return DeserializeDecisionsInputJsonInstructionsPart(document.RootElement, data, options);
    }

    /// <inheritdoc cref="DecisionsInstructionsPart.PersistableModelWriteCore(ModelReaderWriterOptions)" />
    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonInstructionsPart>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonInstructionsPart)} does not support writing '{options.Format}' format.");
        }

        // The write is routed back through this model's IJsonModel.Write via the
        // OpenAIContext.Default context.
        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
    }

    /// <inheritdoc />
    BinaryData IPersistableModel<DecisionsInputJsonInstructionsPart>.Write(ModelReaderWriterOptions options)
    {
        return PersistableModelWriteCore(options);
    }

    /// <inheritdoc />
    DecisionsInputJsonInstructionsPart IPersistableModel<DecisionsInputJsonInstructionsPart>.Create(BinaryData data, ModelReaderWriterOptions options)
    {
        // The cast holds because PersistableModelCreateCore builds this type from the
        // deserializer.
        return (DecisionsInputJsonInstructionsPart)PersistableModelCreateCore(data, options);
    }

    /// <inheritdoc />
    string IPersistableModel<DecisionsInputJsonInstructionsPart>.GetFormatFromOptions(ModelReaderWriterOptions options)
    {
        // A constant "J" is what makes "W" behave like "J" in every format check in this class.
        return "J";
    }

    /// <inheritdoc cref="DecisionsInputJsonInstructionsPart.Write(Utf8JsonWriter, ModelReaderWriterOptions)" />
    void IJsonModel<DecisionsInputJsonInstructionsPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // The patch might have stored the original json for this instance. If so, just return it to avoid the cost of constructing it from its parts.
        if (Patch.Contains("$"u8))
        {
            // The stored root is written verbatim, bypassing Data and any changes made to it.
            writer.WriteRawValue(Patch.GetJson("$"u8));
        }
        else
        {
            // The braces are written here because JsonModelWriteCore emits only the properties
            // inside the object.
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
    }

    /// <inheritdoc cref="DecisionsInstructionsPart.JsonModelWriteCore(Utf8JsonWriter, ModelReaderWriterOptions)" />
    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonInstructionsPart)} does not support writing '{format}' format.");
        }

        // The base class writes its own properties before data is added.
        base.JsonModelWriteCore(writer, options);
        // When the patch replaces data as a whole, Data is ignored. A removal drops the property,
        // and any other patched value is written as the data value.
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
            // This checks once whether the patch touches anything under data, so the per-index
            // path strings are built only when needed.
            bool skipFirstData = Patch.Contains("$"u8, "data"u8);
            for (int i = 0; i < Data.Count; i++)
            {
                // Indices removed in the patch are left out. For example, removing $.data[0] from
                // a two-item list writes only the second item.
                if (skipFirstData && Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.data[{i}]")))
                {
                    continue;
                }

                // A null item becomes JSON null in the array.
                if (Data[i] == null)
                {
                    writer.WriteNullValue();
                }
                else
                {
                    using JsonDocument document = JsonDocument.Parse(Data[i]);
                    // The item is parsed before writing, so bytes that are not valid JSON raise a
                    // JsonException at this point.
                    JsonSerializer.Serialize(writer, document.RootElement);
                }
            }
            // Patch entries for $.data are written after the list items and before the array is
            // closed.
            Patch.WriteTo(writer, "$.data"u8);
            writer.WriteEndArray();
        }
        // Extra properties captured by the patch, including unrecognized ones from
        // deserialization, are written last.
        Patch.WriteTo(writer);
    }

    /// <inheritdoc cref="DecisionsInputJsonInstructionsPart.Create(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    DecisionsInputJsonInstructionsPart IJsonModel<DecisionsInputJsonInstructionsPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        return (DecisionsInputJsonInstructionsPart)JsonModelCreateCore(ref reader, options);
    }

    /// <inheritdoc cref="DecisionsInstructionsPart.JsonModelCreateCore(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    protected override DecisionsInstructionsPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputJsonInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsInputJsonInstructionsPart)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // With no source bytes available from a reader, the patch begins empty.
        return DeserializeDecisionsInputJsonInstructionsPart(document.RootElement, null, options);
    }

    internal static DecisionsInputJsonInstructionsPart DeserializeDecisionsInputJsonInstructionsPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        // A JSON null input produces a null result.
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // The kind stays at its default when no type property is present.
        var kind = default(DecisionsInstructionsPartKind);
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        // This remains null when data is missing, and the constructor call below turns that into
        // an empty list.
        IList<BinaryData> data0 = null;
        foreach (var property in element.EnumerateObject())
        {
            if (property.NameEquals("type"u8))
            {
                kind = new DecisionsInstructionsPartKind(property.Value.GetString());
                continue;
            }
            if (property.NameEquals("data"u8))
            {
                DeserializeDataValue(property, ref data0, options);
                continue;
            }
            // Unrecognized properties are stored in the patch at "$." plus the property name, for
            // example $.id for an "id" property, so that writing can reproduce them.
            patch.Set(Encoding.UTF8.GetBytes($"$.{property.Name}"), property.Value.GetUtf8Bytes());
        }
        return new DecisionsInputJsonInstructionsPart(kind, in patch, data0 ?? new ChangeTrackingList<BinaryData>());
    }
}
