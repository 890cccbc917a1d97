using System;
using System.ClientModel.Primitives;
using static System.ClientModel.Primitives.JsonPatch;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// The ScoreQuestion.
/// </summary>
[CodeGenSerialization(nameof(Instructions), DeserializationValueHook = nameof(DeserializeInstructionsValue))]
[Experimental("OPENAI001")]
public class DecisionsScoreQuestion : DecisionsQuestion, IJsonModel<DecisionsScoreQuestion>
{
    /// <summary>
    /// Accepts either a plain string, turned into a single text part, or an array of parts, via the
    /// shared helper.
    /// </summary>
    private static void DeserializeInstructionsValue(JsonProperty property, ref IList<DecisionsInstructionsPart> instructions, ModelReaderWriterOptions options = null)
        => instructions = DecisionsSerializationHelpers.DeserializeTextOrParts(property, text => new DecisionsInputTextInstructionsPart { Text = text }, DecisionsInstructionsPart.DeserializeDecisionsInstructionsPart, options);

    /// <summary> Initializes a new instance of <see cref="DecisionsScoreQuestion"/>. </summary>
    /// <param name="instructions"> Instructions of the question, written in Markdown format. This content is displayed to the user. </param>
    /// <param name="levels"> Levels of the question, each with a defined value. The value is used to calculate the score. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="instructions"/> or <paramref name="levels"/> is null. </exception>
    public DecisionsScoreQuestion(IEnumerable<DecisionsInstructionsPart> instructions, IEnumerable<DecisionsScoreLevel> levels) : base(DecisionsQuestionKind.Score)
    {
        Argument.AssertNotNull(instructions, nameof(instructions));
        Argument.AssertNotNull(levels, nameof(levels));

        // Copies the inputs so later changes to the caller's sequences do not affect this model.
        Instructions = instructions.ToList();
        Levels = levels.ToList();
        // Registers the propagators so patch paths that reach into list elements are routed to
        // each element's own patch.
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsScoreQuestion"/> for deserialization. </summary>
    /// <param name="kind">
    /// The question kind of the question.
    /// This is used to identify the type of question when it is part of a union.
    /// </param>
    /// <param name="patch"> Keeps track of any properties unknown to the library. </param>
    /// <param name="instructions"> Instructions of the question, written in Markdown format. This content is displayed to the user. </param>
    /// <param name="levels"> Levels of the question, each with a defined value. The value is used to calculate the score. </param>
    /// <param name="name"> Name of the question. This name is never displayed to the user and is used for you to identify the question within the survey response. </param>
    internal DecisionsScoreQuestion(DecisionsQuestionKind kind, in JsonPatch patch, IList<DecisionsInstructionsPart> instructions, IList<DecisionsScoreLevel> levels, string name) : base(kind, in patch)
    {
        Instructions = instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>();
        Levels = levels ?? new ChangeTrackingList<DecisionsScoreLevel>();
        Name = name;
        // Registered here as well because this constructor does not chain to the public one.
        Patch.SetPropagators(PropagateSet, PropagateGet);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsScoreQuestion"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
    internal DecisionsScoreQuestion()
    {
    }

    /// <summary> Instructions of the question, written in Markdown format. This content is displayed to the user. </summary>
    public IList<DecisionsInstructionsPart> Instructions { get; }
    /// <summary> Levels of the question, each with a defined value. The value is used to calculate the score. </summary>
    public IList<DecisionsScoreLevel> Levels { get; }
    /// <summary> Name of the question. This name is never displayed to the user and is used for you to identify the question within the survey response. </summary>
    public string Name { get; set; }

    /// <param name="data"> The data to parse. </param>
    /// <param name="options"> The options to control the persistable model creation. </param>
    protected override DecisionsQuestion PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
    {
        // "W" means the model's own wire format, which is always "J" here; any other format is
        // rejected.
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreQuestion>)this).GetFormatFromOptions(options) : options.Format;

        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsScoreQuestion)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
        return DeserializeDecisionsScoreQuestion(document.RootElement, data, options);
    }

    /// <param name="options"> The options to control the persistable model writing. </param>
    protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreQuestion>)this).GetFormatFromOptions(options) : options.Format;

        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsScoreQuestion)} does not support writing '{format}' format.");
        }

        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
    }

    /// <inheritdoc cref="IPersistableModel{T}.Write(ModelReaderWriterOptions)"/>
    BinaryData IPersistableModel<DecisionsScoreQuestion>.Write(ModelReaderWriterOptions options)
        => PersistableModelWriteCore(options);

    /// <inheritdoc cref="IPersistableModel{T}.Create(BinaryData, ModelReaderWriterOptions)"/>
    DecisionsScoreQuestion IPersistableModel<DecisionsScoreQuestion>.Create(BinaryData data, ModelReaderWriterOptions options)
        => (DecisionsScoreQuestion)PersistableModelCreateCore(data, options);

    /// <inheritdoc cref="IPersistableModel{T}.GetFormatFromOptions(ModelReaderWriterOptions)"/>
    string IPersistableModel<DecisionsScoreQuestion>.GetFormatFromOptions(ModelReaderWriterOptions options)
        => "J";

    void IJsonModel<DecisionsScoreQuestion>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        // A patch on the root "$" replaces the whole object with the patched JSON, so no model
        // properties are written at all.
        if (Patch.Contains("$"u8))
        {
            writer.WriteRawValue(Patch.GetJson("$"u8));
            return;
        }

        writer.WriteStartObject();
        JsonModelWriteCore(writer, options);
        writer.WriteEndObject();
    }

    /// <param name="writer"> The JSON writer. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
    {
        string format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreQuestion>)this).GetFormatFromOptions(options) : options.Format;

        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsScoreQuestion)} does not support writing '{format}' format.");
        }

        base.JsonModelWriteCore(writer, options);
        // A patch entry for the whole "instructions" property replaces the model's list entirely;
        // a patch that marks it removed drops the property from the output altogether.
        if (Patch.Contains("$.instructions"u8))
        {
            if (!Patch.IsRemoved("$.instructions"u8))
            {
                writer.WritePropertyName("instructions"u8);
                Patch.WriteTo(writer, "$.instructions"u8);
            }
        }
        else
        {
            writer.WritePropertyName("instructions"u8);
            writer.WriteStartArray();
            // Checked once so the per-index removal lookup, which allocates a UTF-8 path for each
            // element, runs only when some patch entry exists under "instructions".
            bool hasPatch = Patch.Contains("$"u8, "instructions"u8);
            for (int i = 0; i < Instructions.Count; i++)
            {
                // An element is skipped when the patch removes its index or when the element's own
                // patch removes its root; null elements are still written.
                if (!hasPatch || !Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
                {
                    if (Instructions[i] == null || !Instructions[i].Patch.IsRemoved("$"u8))
                    {
                        writer.WriteObjectValue(Instructions[i], options);
                    }
                }
            }

            // Writes patch-appended array entries after the model's elements, before the array
            // closes, so added items land inside the same JSON array.
            Patch.WriteTo(writer, "$.instructions"u8);
            writer.WriteEndArray();
        }
        if (Patch.Contains("$.levels"u8))
        {
            if (!Patch.IsRemoved("$.levels"u8))
            {
                writer.WritePropertyName("levels"u8);
                Patch.WriteTo(writer, "$.levels"u8);
            }
        }
        else
        {
            writer.WritePropertyName("levels"u8);
            writer.WriteStartArray();
            bool hasPatch = Patch.Contains("$"u8, "levels"u8);
            for (int i = 0; i < Levels.Count; i++)
            {
                if (!hasPatch || !Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.levels[{i}]")))
                {
                    if (Levels[i] == null || !Levels[i].Patch.IsRemoved("$"u8))
                    {
                        writer.WriteObjectValue(Levels[i], options);
                    }
                }
            }

            Patch.WriteTo(writer, "$.levels"u8);
            writer.WriteEndArray();
        }
        // Name is omitted when unset, and also when a patch holds "$.name", so the patched value
        // written later is not duplicated.
        if (Optional.IsDefined(Name) && !Patch.Contains("$.name"u8))
        {
            writer.WritePropertyName("name"u8);
            writer.WriteStringValue(Name);
        }
        // Writes the remaining patch entries, including unknown properties captured during
        // deserialization, after the known ones.
        Patch.WriteTo(writer);
    }

    /// <param name="reader"> The JSON reader. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    DecisionsScoreQuestion IJsonModel<DecisionsScoreQuestion>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        => (DecisionsScoreQuestion)JsonModelCreateCore(ref reader, options);

    /// <param name="reader"> The JSON reader. </param>
    /// <param name="options"> The client options for reading and writing models. </param>
    protected override DecisionsQuestion JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
    {
        var format = options.Format == "W" ? ((IPersistableModel<DecisionsScoreQuestion>)this).GetFormatFromOptions(options) : options.Format;

        if (format != "J")
        {
            throw new FormatException($"The model {nameof(DecisionsScoreQuestion)} does not support reading '{format}' format.");
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        return DeserializeDecisionsScoreQuestion(document.RootElement, null, options);
    }

    internal static DecisionsScoreQuestion DeserializeDecisionsScoreQuestion(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
    {
        // A JSON null yields a null model rather than an empty question.
        if (element.ValueKind == JsonValueKind.Null)
        {
            return null;
        }
        DecisionsQuestionKind kind = default;
        // The raw payload backs the patch when available; the reader path passes null data, so the
        // patch starts empty there.
        JsonPatch patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
        IList<DecisionsInstructionsPart> instructions = default;
        IList<DecisionsScoreLevel> levels = default;
        string name = default;
        foreach (var property in element.EnumerateObject())
        {
            if (property.NameEquals("type"u8))
            {
                kind = new DecisionsQuestionKind(property.Value.GetString());
                continue;
            }
            if (property.NameEquals("instructions"u8))
            {
                DeserializeInstructionsValue(property, ref instructions, options);
                continue;
            }
            if (property.NameEquals("levels"u8))
            {
                var array = new List<DecisionsScoreLevel>();
                foreach (var item in property.Value.EnumerateArray())
                {
                    array.Add(DecisionsScoreLevel.DeserializeDecisionsScoreLevel(item, item.GetUtf8Bytes(), options));
                }
                levels = array;
                continue;
            }
            if (property.NameEquals("name"u8))
            {
                name = property.Value.GetString();
                continue;
            }
            // Any property not handled above is kept in the patch under "$.<name>" so it survives
            // a read-then-write round trip.
            patch.Set([.."$."u8, .. System.Text.Encoding.UTF8.GetBytes(property.Name)], property.Value.GetUtf8Bytes());
        }
        // Missing "instructions" or "levels" become empty change-tracking lists, so the properties
        // are never null after deserialization.
        return new DecisionsScoreQuestion(kind, patch, instructions ?? new ChangeTrackingList<DecisionsInstructionsPart>(), levels ?? new ChangeTrackingList<DecisionsScoreLevel>(), name);
    }

    private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out EncodedValue value)
    {
        // Paths are compared from the property name onward, so "$.levels[0].x" is matched as
        // "levels[0].x".
        jsonPath = jsonPath.SliceToStartOfPropertyName();
        value = default;
        if (jsonPath.StartsWith("instructions"u8))
        {
            var original0 = "instructions"u8;
            var subPath = jsonPath.Slice(original0.Length);

            if (Instructions == null)
            {
                return false;
            }
            // A path naming the whole list resolves to the currently active elements serialized as
            // one JSON array.
            if (subPath.IsEmpty) return TryResolveInstructionsArray(out value);

            // Indexes at or beyond the list count are not resolved; for example with 3 levels,
            // "levels[3]" returns false.
            if (!subPath.TryGetIndex(out var index, out var consumed) || index >= Instructions.Count) { return false; }
            if (Instructions[index] == null)
            {
                return false;
            }
            // The remainder after the index is re-rooted at "$" for the element, so
            // "instructions[1].text" becomes "$.text" on element 1.
            return Instructions[index].Patch.TryGetEncodedValue([.."$"u8, .. subPath.Slice(consumed)], out value);
        }
        if (jsonPath.StartsWith("levels"u8))
        {
            var original0 = "levels"u8;
            var subPath = jsonPath.Slice(original0.Length);

            if (Levels == null)
            {
                return false;
            }
            if (subPath.IsEmpty) return TryResolveLevelsArray(out value);

            if (!subPath.TryGetIndex(out var index, out var consumed) || index >= Levels.Count) { return false; }
            if (Levels[index] == null)
            {
                return false;
            }
            return Levels[index].Patch.TryGetEncodedValue([.."$"u8, .. subPath.Slice(consumed)], out value);
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the value was stored in an existing element's patch; otherwise the
    /// caller keeps the value in this model's patch.
    /// </summary>
    private bool PropagateSet(ReadOnlySpan<byte> jsonPath, EncodedValue value)
    {
        jsonPath = jsonPath.SliceToStartOfPropertyName();
        if (jsonPath.StartsWith("instructions"u8))
        {
            var original0 = "instructions"u8;
            var subPath = jsonPath.Slice(original0.Length);

            if (Instructions == null)
            {
                return false;
            }
            // Unlike the getter, a bare "instructions" path with no index does not parse and is
            // not propagated here.
            if (!subPath.TryGetIndex(out var index, out var consumed) || index >= Instructions.Count) { return false; }
            if (Instructions[index] == null)
            {
                return false;
            }
            Instructions[index].Patch.Set([.."$"u8, .. subPath.Slice(consumed)], value);
            return true;
        }
        if (jsonPath.StartsWith("levels"u8))
        {
            var original0 = "levels"u8;
            var subPath = jsonPath.Slice(original0.Length);

            if (Levels == null)
            {
                return false;
            }
            if (!subPath.TryGetIndex(out var index, out var consumed) || index >= Levels.Count) { return false; }
            if (Levels[index] == null)
            {
                return false;
            }
            Levels[index].Patch.Set([.."$"u8, .. subPath.Slice(consumed)], value);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Serializes the active instructions and wraps them in a temporary patch solely to obtain an
    /// encoded value for the root path.
    /// </summary>
    private bool TryResolveInstructionsArray(out EncodedValue value)
    {
        value = default;
        var collection = ModelReaderWriter.Write(ActiveInstructions(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        var patch = new JsonPatch();
        patch.Set("$"u8, collection.ToMemory().Span);
        return patch.TryGetEncodedValue("$"u8, out value);
    }

    /// <summary>
    /// Applies the same skip rules as the writer so the resolved array matches what would be
    /// serialized.
    /// </summary>
    private IEnumerable<DecisionsInstructionsPart> ActiveInstructions()
    {
        // Yields nothing for an undefined collection, giving an empty array rather than failing.
        if (!Optional.IsCollectionDefined(Instructions))
        {
            yield break;
        }
        bool hasPatch = Patch.Contains("$"u8, "instructions"u8);
        for (int i = 0; i < Instructions.Count; i++)
        {
            if (!hasPatch || !Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.instructions[{i}]")))
            {
                if (Instructions[i] == null || !Instructions[i].Patch.IsRemoved("$"u8))
                {
                    yield return Instructions[i];
                }
            }
        }
    }

    /// <summary>
    /// Same encoding step as for instructions, applied to the active levels.
    /// </summary>
    private bool TryResolveLevelsArray(out EncodedValue value)
    {
        value = default;
        var collection = ModelReaderWriter.Write(ActiveLevels(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
        var patch = new JsonPatch();
        patch.Set("$"u8, collection.ToMemory().Span);
        return patch.TryGetEncodedValue("$"u8, out value);
    }

    /// <summary>
    /// Mirrors the levels filter in the writer: indexes removed in this patch and elements whose
    /// own root is removed are skipped.
    /// </summary>
    private IEnumerable<DecisionsScoreLevel> ActiveLevels()
    {
        if (!Optional.IsCollectionDefined(Levels))
        {
            yield break;
        }
        bool hasPatch = Patch.Contains("$"u8, "levels"u8);
        for (int i = 0; i < Levels.Count; i++)
        {
            if (!hasPatch || !Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.levels[{i}]")))
            {
                if (Levels[i] == null || !Levels[i].Patch.IsRemoved("$"u8))
                {
                    yield return Levels[i];
                }
            }
        }
    }
}
