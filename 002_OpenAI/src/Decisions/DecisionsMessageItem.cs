using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// An item representing a message in a decisions transcript.
/// Please note this is an experimental API which might contain breaking changes.
/// </summary>
[CodeGenVisibilityAttribute(nameof(Role), CodeGenVisibility.Public, new Type[] { })]
[PersistableModelProxy(typeof(UnknownDecisionsMessageItem))]
[Experimental("OPENAI001")]
public abstract class DecisionsMessageItem : DecisionsItem, IJsonModel<DecisionsMessageItem>, IPersistableModel<DecisionsMessageItem>
{
    /// <summary> Initializes a new instance of <see cref="DecisionsMessageItem"/>. </summary>
    /// <param name="role"> Identifies the specific role of the message as an assistant, system, user, or developer. </param>
    protected internal DecisionsMessageItem(DecisionsMessageRole role) : base(DecisionsItemKind.Message)
    {
        // The kind is always Message for items built in code; subclasses supply only the role.
        Role = role;
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsMessageItem"/> for deserialization. </summary>
    internal DecisionsMessageItem(DecisionsItemKind kind, in JsonPatch patch, DecisionsMessageRole role) : base(kind, in patch)
    {
        Role = role;
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsMessageItem"/> for deserialization. </summary>
    internal DecisionsMessageItem()
    {
    }

    /// <summary>
    /// Identifies the specific role of the message as an assistant, system, user, or developer.
    /// </summary>
    public DecisionsMessageRole Role { get; }

    /// <inheritdoc cref="DecisionsItem.PersistableModelCreateCore(BinaryData, ModelReaderWriterOptions)" />
    protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves to "J", so JSON is the only format accepted here.
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsMessageItem>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsMessageItem)} does not support reading '{options.Format}' format.");
        }

        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
        // Goes through the role switch, so the concrete subclass comes back instead of this
        // abstract type.
        return DeserializeDecisionsMessageItem(document.RootElement, data, options);
    }

    /// <inheritdoc cref="DecisionsItem.PersistableModelWriteCore(ModelReaderWriterOptions)" />
    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        if ((options.Format == "W" ? ((IPersistableModel<DecisionsMessageItem>)this).GetFormatFromOptions(options) : options.Format) != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsMessageItem)} does not support writing '{options.Format}' format.");
        }

        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
    }

    /// <inheritdoc />
    BinaryData IPersistableModel<DecisionsMessageItem>.Write(ModelReaderWriterOptions options)
    {
        return PersistableModelWriteCore(options);
    }

    /// <inheritdoc />
    DecisionsMessageItem IPersistableModel<DecisionsMessageItem>.Create(BinaryData data, ModelReaderWriterOptions options)
    {
        return (DecisionsMessageItem)PersistableModelCreateCore(data, options);
    }

    /// <inheritdoc />
    string IPersistableModel<DecisionsMessageItem>.GetFormatFromOptions(ModelReaderWriterOptions options)
    {
        return "J";
    }

    /// <inheritdoc cref="DecisionsMessageItem.Write(Utf8JsonWriter, ModelReaderWriterOptions)" />
    void IJsonModel<DecisionsMessageItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // The patch might have stored the original json for this instance. If so, just return it to avoid the cost of constructing it from its parts.
        if (Patch.Contains("$"u8))
        {
            // Stored root JSON is replayed as-is, so the role and other fields are not written
            // from the model.
            writer.WriteRawValue(Patch.GetJson("$"u8));
        }
        else
        {
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }
    }

    /// <inheritdoc cref="DecisionsItem.JsonModelWriteCore(Utf8JsonWriter, ModelReaderWriterOptions)" />
    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsMessageItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsMessageItem)} does not support writing '{format}' format.");
        }

        base.JsonModelWriteCore(writer, options);
        // A patched role is written by the patch instead, which stops the property from appearing
        // twice.
        if (!Patch.Contains("$.role"u8))
        {
            writer.WritePropertyName("role"u8);
            // The role's string form is the same value the reader switches on.
            writer.WriteStringValue(Role.ToString());
        }
    }

    /// <inheritdoc cref="DecisionsMessageItem.Create(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    DecisionsMessageItem IJsonModel<DecisionsMessageItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        return (DecisionsMessageItem)JsonModelCreateCore(ref reader, options);
    }

    /// <inheritdoc cref="DecisionsItem.JsonModelCreateCore(ref Utf8JsonReader, ModelReaderWriterOptions)" />
    protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsMessageItem>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsMessageItem)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        return DeserializeDecisionsMessageItem(document.RootElement, null, options);
    }

    // Dispatches on "role", not on "type": every subtype here shares the Message kind.
    internal static DecisionsMessageItem DeserializeDecisionsMessageItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        // A missing role, a non-matching role, or a role that is not a string all fall through to
        // the unknown item.
        if (element.TryGetProperty("role"u8, out JsonElement discriminator))
        {
            switch (discriminator.GetString())
            {
                // Role names are matched exactly, so a value that differs only in case counts as
                // unknown.
                case "assistant": return DecisionsAssistantMessageItem.DeserializeDecisionsAssistantMessageItem(element, data, options);
                case "developer": return DecisionsDeveloperMessageItem.DeserializeDecisionsDeveloperMessageItem(element, data, options);
                case "system": return DecisionsSystemMessageItem.DeserializeDecisionsSystemMessageItem(element, data, options);
                case "user": return DecisionsUserMessageItem.DeserializeDecisionsUserMessageItem(element, data, options);
            }
        }
        // Unrecognized roles still produce an object, which keeps the payload readable when new
        // roles appear.
        return UnknownDecisionsMessageItem.DeserializeUnknownDecisionsMessageItem(element, data, options);
    }
}
