/*
 * Models the request body for a /decisions call and turns it into JSON and back, with a JsonPatch
 * that can override, remove or add properties without changing the typed members. The constructors
 * register PropagateSet and PropagateGet on the patch, so patch paths that reach into input,
 * questions or prompt_cache_options are routed to the patch of the matching child model. When
 * writing, each property first checks the patch: a patched or removed path takes precedence over
 * the typed value. Reading keeps every unrecognised property in the patch as raw JSON, so it is
 * written back out by the final Patch.WriteTo. The implicit BinaryContent conversion is the path
 * used to send the request body.
 */
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.TypeSpec.Generator.Customizations;

#pragma warning disable SCME0001

namespace OpenAI.Decisions;

/// <summary>
/// Describes a request to create a /decisions model response.
/// </summary>
[Experimental("OPENAI001")]
[CodeGenSerialization(nameof(InputItems), DeserializationValueHook = nameof(DeserializeInputValue))]
public class DecisionCreationOptions : IJsonModel<DecisionCreationOptions>, IPersistableModel<DecisionCreationOptions>
{
    /// <summary>
    /// JsonPatch is a struct held by value in this field, which is why Patch below hands it out by
    /// ref instead of by value.
    /// </summary>
    [Experimental("SCME0001")]
    private JsonPatch _patch;

    /// <summary>
    /// Hook named in CodeGenSerialization for the "input" property. The helper gets two callbacks:
    /// a text value becomes one user message holding a single input text part, and other items go
    /// through DecisionsItem.DeserializeDecisionsItem.
    /// </summary>
    private static void DeserializeInputValue(JsonProperty property, ref IList<DecisionsItem> input, ModelReaderWriterOptions options = default)
    {
        input = DecisionsSerializationHelpers.DeserializeTextOrParts(
            property,
            static text => new DecisionsUserMessageItem([new DecisionsInputTextContentPart() { Text = text }]),
            DecisionsItem.DeserializeDecisionsItem,
            options);
    }

    /// <summary>
    /// Each argument must be non-null. ToList copies both sequences into new lists, so later
    /// changes to the caller's sequences do not reach this instance.
    /// </summary>
    public DecisionCreationOptions(IEnumerable<DecisionsItem> inputItems, string model, IEnumerable<DecisionsQuestion> questions)
    {
        Argument.AssertNotNull(inputItems, nameof(inputItems));
        Argument.AssertNotNull(model, nameof(model));
        Argument.AssertNotNull(questions, nameof(questions));

        InputItems = inputItems.ToList();
        Model = model;
        Questions = questions.ToList();
        // Registering the propagators here and in the internal constructor lets patch operations
        // on nested paths reach child models. The parameterless constructor registers nothing.
        _patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary>
    /// Used by DeserializeDecisionCreationOptions. Null lists become empty ChangeTrackingLists, and
    /// the patch parsed from the source JSON is copied into the field before the propagators are
    /// attached.
    /// </summary>
    internal DecisionCreationOptions(IList<DecisionsItem> inputItems, string model, IList<DecisionsQuestion> questions, string promptCacheKey, DecisionsPromptCacheOptions promptCacheOptions, string safetyIdentifier, in JsonPatch patch)
    {
        InputItems = inputItems ?? new ChangeTrackingList<DecisionsItem>();
        Model = model;
        Questions = questions ?? new ChangeTrackingList<DecisionsQuestion>();
        PromptCacheKey = promptCacheKey;
        PromptCacheOptions = promptCacheOptions;
        SafetyIdentifier = safetyIdentifier;
        _patch = patch;
        _patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionCreationOptions"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal DecisionCreationOptions()
    {
    }

    /// <summary>
    /// Returned by ref so that calls such as Patch.Set change this instance's field and not a
    /// temporary copy of the struct.
    /// </summary>
    [JsonIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Experimental("SCME0001")]
    public ref JsonPatch Patch => ref _patch;

    /// <summary>
    /// The list has no setter and cannot be replaced, but its items can be added, removed or
    /// changed in place.
    /// </summary>
    public IList<DecisionsItem> InputItems { get; }

    public string Model { get; set; }

    public IList<DecisionsQuestion> Questions { get; }

    public string PromptCacheKey { get; set; }

    public DecisionsPromptCacheOptions PromptCacheOptions { get; set; }

    public string SafetyIdentifier { get; set; }

    protected virtual DecisionCreationOptions PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" resolves through GetFormatFromOptions, which always returns "J". An input of "W" or
        // "J" therefore parses as JSON, and any other format throws.
        string format = options.Format == "W" ? ((IPersistableModel<DecisionCreationOptions>)this).GetFormatFromOptions(options) : options.Format;
        if (format == "J")
        {
            using (JsonDocument document = JsonDocument.Parse(data.ToMemory(), ModelSerializationExtensions.JsonDocumentOptions))
            {
                return DeserializeDecisionCreationOptions(document.RootElement, data, options);
            }
        }
        // The message shows the format the caller asked for, not the resolved one.
        throw new FormatException($"The model {nameof(DecisionCreationOptions)} does not support reading '{options.Format}' format.");
    }

    protected virtual BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionCreationOptions>)this).GetFormatFromOptions(options) : options.Format;
        if (format == "J")
        {
            // ModelReaderWriter calls back into IJsonModel.Write, with OpenAIContext.Default
            // supplying type information.
            return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
        }
        throw new FormatException($"The model {nameof(DecisionCreationOptions)} does not support writing '{options.Format}' format.");
    }

    BinaryData IPersistableModel<DecisionCreationOptions>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

    DecisionCreationOptions IPersistableModel<DecisionCreationOptions>.Create(BinaryData data, ModelReaderWriterOptions options) => PersistableModelCreateCore(data, options);

    string IPersistableModel<DecisionCreationOptions>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

    /// <summary>
    /// A null options object converts to null content. Otherwise the content is built with the
    /// library's wire options, so it goes through the same Write path as any other serialization.
    /// </summary>
    public static implicit operator BinaryContent(DecisionCreationOptions decisionCreationOptions)
    {
        if (decisionCreationOptions == null)
        {
            return null;
        }
        return BinaryContent.Create(decisionCreationOptions, ModelSerializationExtensions.WireOptions);
    }

    void IJsonModel<DecisionCreationOptions>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A patch entry at the root "$" replaces the entire object. Its raw JSON is written as-is
        // and no typed property is emitted.
        if (Patch.Contains("$"u8))
        {
            writer.WriteRawValue((ReadOnlySpan<byte>)Patch.GetJson("$"u8), false);
            return;
        }

        writer.WriteStartObject();
        JsonModelWriteCore(writer, options);
        writer.WriteEndObject();
    }

    protected virtual void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionCreationOptions>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionCreationOptions)} does not support writing '{format}' format.");
        }

        // An explicit $.input entry wins. If that entry is marked removed, the "input" property is
        // left out entirely; otherwise the patched value is written in place of InputItems.
        if (Patch.Contains("$.input"u8))
        {
            if (!Patch.IsRemoved("$.input"u8))
            {
                writer.WritePropertyName("input"u8);
                Patch.WriteTo(writer, "$.input"u8);
            }
        }
        else
        {
            writer.WritePropertyName("input"u8);
            writer.WriteStartArray();
            // This check runs once before the loop, so the per-index IsRemoved lookups run only
            // when it passes; each of those lookups encodes a new path string.
            bool inputHasPatch = Patch.Contains("$"u8, "input"u8);
            for (int i = 0; i < InputItems.Count; i++)
            {
                // Indexes refer to positions in InputItems. For example, with three items and
                // $.input[1] removed, items 0 and 2 are written and the array has two elements.
                if (inputHasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.input[{0}]", i))))
                {
                    continue;
                }
                // An item can also drop itself by marking its own root "$" as removed. Null items
                // are not checked here and go on to WriteObjectValue.
                if (InputItems[i] != null && InputItems[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                ModelSerializationExtensions.WriteObjectValue(writer, InputItems[i], options);
            }
            // This runs while the array is still open, so any patch content for $.input is written
            // inside the array, after the typed items.
            Patch.WriteTo(writer, "$.input"u8);
            writer.WriteEndArray();
        }

        // If the patch holds $.model, the Model property is skipped here, and the patch's entry
        // decides what is written for "model".
        if (!Patch.Contains("$.model"u8))
        {
            writer.WritePropertyName("model"u8);
            writer.WriteStringValue(Model);
        }

        // Same rules as input: an explicit $.questions entry replaces the list or, if removed,
        // omits the property, and individual elements can be dropped by index or by their own root
        // removal.
        if (Patch.Contains("$.questions"u8))
        {
            if (!Patch.IsRemoved("$.questions"u8))
            {
                writer.WritePropertyName("questions"u8);
                Patch.WriteTo(writer, "$.questions"u8);
            }
        }
        else
        {
            writer.WritePropertyName("questions"u8);
            writer.WriteStartArray();
            bool questionsHavePatch = Patch.Contains("$"u8, "questions"u8);
            for (int i = 0; i < Questions.Count; i++)
            {
                if (questionsHavePatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.questions[{0}]", i))))
                {
                    continue;
                }
                if (Questions[i] != null && Questions[i].Patch.IsRemoved("$"u8))
                {
                    continue;
                }
                ModelSerializationExtensions.WriteObjectValue(writer, Questions[i], options);
            }
            Patch.WriteTo(writer, "$.questions"u8);
            writer.WriteEndArray();
        }

        // The optional properties are written only when they are set and the patch has no entry
        // for their path. A null PromptCacheKey therefore produces no "prompt_cache_key" property,
        // rather than a JSON null.
        if (Optional.IsDefined(PromptCacheKey) && !Patch.Contains("$.prompt_cache_key"u8))
        {
            writer.WritePropertyName("prompt_cache_key"u8);
            writer.WriteStringValue(PromptCacheKey);
        }

        if (Optional.IsDefined(PromptCacheOptions) && !Patch.Contains("$.prompt_cache_options"u8))
        {
            writer.WritePropertyName("prompt_cache_options"u8);
            ModelSerializationExtensions.WriteObjectValue(writer, PromptCacheOptions, options);
        }

        if (Optional.IsDefined(SafetyIdentifier) && !Patch.Contains("$.safety_identifier"u8))
        {
            writer.WritePropertyName("safety_identifier"u8);
            writer.WriteStringValue(SafetyIdentifier);
        }

        // Writes the remaining patch entries at the object level, including unknown properties
        // kept during deserialization.
        Patch.WriteTo(writer);
    }

    DecisionCreationOptions IJsonModel<DecisionCreationOptions>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => JsonModelCreateCore(ref reader, options);

    protected virtual DecisionCreationOptions JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionCreationOptions>)this).GetFormatFromOptions(options) : options.Format;
        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionCreationOptions)} does not support reading '{format}' format.");
        }

        // ParseValue reads only the value at the reader's position. Null data is passed, so the
        // resulting patch starts with no backing bytes.
        using (JsonDocument document = JsonDocument.ParseValue(ref reader))
        {
            return DeserializeDecisionCreationOptions(document.RootElement, null, options);
        }
    }

    /// <summary>
    /// A JSON null gives a null result. Any other value is read as an object. Properties not listed
    /// below do not fail; they are kept in the patch.
    /// </summary>
    internal static DecisionCreationOptions DeserializeDecisionCreationOptions(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }

        IList<DecisionsItem> inputItems = null;
        string model = null;
        IList<DecisionsQuestion> questions = null;
        string promptCacheKey = null;
        DecisionsPromptCacheOptions promptCacheOptions = null;
        string safetyIdentifier = null;
        // The patch is backed by the original bytes when they are known, or by empty memory when
        // called from JsonModelCreateCore.
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());

        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (property.NameEquals("input"u8))
            {
                DeserializeInputValue(property, ref inputItems, options);
            }
            else if (property.NameEquals("model"u8))
            {
                // GetString returns null for a JSON null, so "model": null leaves Model null.
                model = property.Value.GetString();
            }
            else if (property.NameEquals("questions"u8))
            {
                // Each question is given its own raw bytes, so its own patch can hold that
                // element's unknown properties. EnumerateArray throws if "questions" is not an
                // array.
                List<DecisionsQuestion> list = new List<DecisionsQuestion>();
                foreach (JsonElement item in property.Value.EnumerateArray())
                {
                    list.Add(DecisionsQuestion.DeserializeDecisionsQuestion(item, ModelSerializationExtensions.GetUtf8Bytes(item), options));
                }
                questions = list;
            }
            else if (property.NameEquals("prompt_cache_key"u8))
            {
                // An explicit JSON null and an absent property both leave the value null, so on
                // the next write the property is omitted.
                promptCacheKey = property.Value.ValueKind == JsonValueKind.Null ? null : property.Value.GetString();
            }
            else if (property.NameEquals("prompt_cache_options"u8))
            {
                promptCacheOptions = property.Value.ValueKind == JsonValueKind.Null
                    ? null
                    : DecisionsPromptCacheOptions.DeserializeDecisionsPromptCacheOptions(property.Value, ModelSerializationExtensions.GetUtf8Bytes(property.Value), options);
            }
            else if (property.NameEquals("safety_identifier"u8))
            {
                safetyIdentifier = property.Value.ValueKind == JsonValueKind.Null ? null : property.Value.GetString();
            }
            else
            {
                // Builds the path "$." + name. For example, an unknown "extra": 5 is stored under
                // $.extra with the raw bytes of 5, and the closing Patch.WriteTo writes it again.
                ReadOnlySpan<byte> prefix = "$."u8;
                byte[] nameBytes = Encoding.UTF8.GetBytes(property.Name);
                byte[] path = new byte[prefix.Length + nameBytes.Length];
                prefix.CopyTo(path);
                nameBytes.CopyTo(path, prefix.Length);
                patch.Set(new ReadOnlySpan<byte>(path), ModelSerializationExtensions.GetUtf8Bytes(property.Value));
            }
        }

        // A request missing "input" or "questions" still gets empty lists, so InputItems and
        // Questions are never null after a read.
        return new DecisionCreationOptions(
            inputItems ?? new ChangeTrackingList<DecisionsItem>(),
            model,
            questions ?? new ChangeTrackingList<DecisionsQuestion>(),
            promptCacheKey,
            promptCacheOptions,
            safetyIdentifier,
            in patch);
    }

    /// <summary>
    /// Answers patch reads for nested paths by asking the child model's patch. The path is trimmed
    /// with SliceToStartOfPropertyName and matched by prefix. The rest of the path is rebased onto
    /// "$"; for example, a local path of prompt_cache_options.x becomes $.x on
    /// PromptCacheOptions.Patch.
    /// </summary>
    private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
    {
        ReadOnlySpan<byte> local = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
        value = default;

        if (local.StartsWith("prompt_cache_options"u8))
        {
            // With no child object there is nothing to delegate to, so the read reports not found.
            if (PromptCacheOptions == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = local.Slice("prompt_cache_options"u8.Length);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            return PromptCacheOptions.Patch.TryGetEncodedValue(new ReadOnlySpan<byte>(path), out value);
        }

        if (local.StartsWith("input"u8))
        {
            ReadOnlySpan<byte> indexPart = local.Slice("input"u8.Length);
            if (InputItems == null)
            {
                return false;
            }
            // A path of just "input" with no index asks for the whole array. That value is built
            // from the items that are not removed.
            if (indexPart.IsEmpty)
            {
                return TryResolveInputItemsArray(out value);
            }
            // TryGetIndex parses the bracketed index and reports how many bytes it used. For
            // example, input[2].content gives index 2 and remainder .content, which becomes
            // $.content on item 2. An index at or past Count fails.
            if (!ModelSerializationExtensions.TryGetIndex(indexPart, out int index, out int bytesConsumed) || index >= InputItems.Count)
            {
                return false;
            }
            if (InputItems[index] == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = indexPart.Slice(bytesConsumed);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            return InputItems[index].Patch.TryGetEncodedValue(new ReadOnlySpan<byte>(path), out value);
        }

        if (local.StartsWith("questions"u8))
        {
            ReadOnlySpan<byte> indexPart = local.Slice("questions"u8.Length);
            if (Questions == null)
            {
                return false;
            }
            if (indexPart.IsEmpty)
            {
                return TryResolveQuestionsArray(out value);
            }
            if (!ModelSerializationExtensions.TryGetIndex(indexPart, out int index, out int bytesConsumed) || index >= Questions.Count)
            {
                return false;
            }
            if (Questions[index] == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = indexPart.Slice(bytesConsumed);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            return Questions[index].Patch.TryGetEncodedValue(new ReadOnlySpan<byte>(path), out value);
        }

        return false;
    }

    /// <summary>
    /// Routes patch writes to child models with the same path rules as PropagateGet. It returns
    /// true once the value is handed to a child, and false to leave the value in this patch. Unlike
    /// PropagateGet, it has no branch for a bare array path without an index.
    /// </summary>
    private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
    {
        ReadOnlySpan<byte> local = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);

        if (local.StartsWith("prompt_cache_options"u8))
        {
            if (PromptCacheOptions == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = local.Slice("prompt_cache_options"u8.Length);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            // Setting a path such as $.prompt_cache_options.x stores it in the child's patch as
            // $.x, so it is written when the child is written.
            PromptCacheOptions.Patch.Set(new ReadOnlySpan<byte>(path), value);
            return true;
        }

        if (local.StartsWith("input"u8))
        {
            ReadOnlySpan<byte> indexPart = local.Slice("input"u8.Length);
            if (InputItems == null)
            {
                return false;
            }
            if (!ModelSerializationExtensions.TryGetIndex(indexPart, out int index, out int bytesConsumed) || index >= InputItems.Count)
            {
                return false;
            }
            if (InputItems[index] == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = indexPart.Slice(bytesConsumed);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            InputItems[index].Patch.Set(new ReadOnlySpan<byte>(path), value);
            return true;
        }

        if (local.StartsWith("questions"u8))
        {
            ReadOnlySpan<byte> indexPart = local.Slice("questions"u8.Length);
            if (Questions == null)
            {
                return false;
            }
            if (!ModelSerializationExtensions.TryGetIndex(indexPart, out int index, out int bytesConsumed) || index >= Questions.Count)
            {
                return false;
            }
            if (Questions[index] == null)
            {
                return false;
            }
            ReadOnlySpan<byte> remainder = indexPart.Slice(bytesConsumed);
            byte[] path = new byte[1 + remainder.Length];
            "$"u8.CopyTo(path);
            remainder.CopyTo(new Span<byte>(path).Slice(1));
            Questions[index].Patch.Set(new ReadOnlySpan<byte>(path), value);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Serializes the active items as a JSON array and passes it through a temporary JsonPatch,
    /// which gives the EncodedValue form that PropagateGet must return.
    /// </summary>
    private bool TryResolveInputItemsArray(out JsonPatch.EncodedValue value)
    {
        value = default;
        BinaryData data = ModelReaderWriter.Write<IEnumerable<DecisionsItem>>(ActiveInputItems(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        JsonPatch arrayPatch = default;
        arrayPatch.Set("$"u8, data.ToMemory().Span);
        return arrayPatch.TryGetEncodedValue("$"u8, out value);
    }

    /// <summary>
    /// A lazy iterator that applies the same skip rules as JsonModelWriteCore: removal by
    /// $.input[i] or by the item's own root. The array seen through the patch therefore matches
    /// what would be written.
    /// </summary>
    private IEnumerable<DecisionsItem> ActiveInputItems()
    {
        // An input list that is not defined yields no items instead of throwing.
        if (!Optional.IsCollectionDefined(InputItems))
        {
            yield break;
        }

        bool hasPatch = Patch.Contains("$"u8, "input"u8);
        for (int i = 0; i < InputItems.Count; i++)
        {
            if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.input[{0}]", i))))
            {
                continue;
            }
            if (InputItems[i] != null && InputItems[i].Patch.IsRemoved("$"u8))
            {
                continue;
            }
            yield return InputItems[i];
        }
    }

    /// <summary>
    /// The questions counterpart of TryResolveInputItemsArray, built from ActiveQuestions.
    /// </summary>
    private bool TryResolveQuestionsArray(out JsonPatch.EncodedValue value)
    {
        value = default;
        BinaryData data = ModelReaderWriter.Write<IEnumerable<DecisionsQuestion>>(ActiveQuestions(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        JsonPatch arrayPatch = default;
        arrayPatch.Set("$"u8, data.ToMemory().Span);
        return arrayPatch.TryGetEncodedValue("$"u8, out value);
    }

    /// <summary>
    /// Uses the same skip rules as the questions loop in JsonModelWriteCore, so a question removed
    /// by index or by its own root patch is skipped here as well.
    /// </summary>
    private IEnumerable<DecisionsQuestion> ActiveQuestions()
    {
        if (!Optional.IsCollectionDefined(Questions))
        {
            yield break;
        }

        bool hasPatch = Patch.Contains("$"u8, "questions"u8);
        for (int i = 0; i < Questions.Count; i++)
        {
            if (hasPatch && Patch.IsRemoved(Encoding.UTF8.GetBytes(string.Format("$.questions[{0}]", i))))
            {
                continue;
            }
            if (Questions[i] != null && Questions[i].Patch.IsRemoved("$"u8))
            {
                continue;
            }
            yield return Questions[i];
        }
    }
}
