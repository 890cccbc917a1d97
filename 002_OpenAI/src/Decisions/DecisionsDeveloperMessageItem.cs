/*
 * Models a developer-role message item whose content is a list of input content parts, and
 * converts it to and from JSON through the model reader/writer interfaces. Reading collects type,
 * role and content, and stores every other property in a JsonPatch under its "$.name" path so that
 * writing emits it again. Writing consults the patch first: a root entry at "$" replaces the whole
 * object, an entry at "$.content" replaces or removes the array, and per-index removals drop
 * single parts. The propagators registered in both constructors that set Content route patch paths
 * under content into the matching part's own patch, so nested edits are stored on the parts
 * themselves.
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions
{
    /// <summary> A decisions developer message item. </summary>
    [CodeGenSerialization("Content", DeserializationValueHook = nameof(DeserializeContentValue))]
    [Experimental("OPENAI001")]
    public class DecisionsDeveloperMessageItem : DecisionsMessageItem
        , IJsonModel<DecisionsDeveloperMessageItem>
    {
        /// <summary> Initializes a new instance of <see cref="DecisionsDeveloperMessageItem"/>. </summary>
        public DecisionsDeveloperMessageItem() : this(Array.Empty<DecisionsInputContentPart>())
        {
        }

        /// <summary>
        /// Deserialization hook for the content property. The helper gets a factory that wraps a
        /// plain string in a text part and a parser for part objects, and the resulting list is
        /// handed back through the ref parameter, which the reader loop passes as its local
        /// variable.
        /// </summary>
        private static void DeserializeContentValue(JsonProperty property, ref IList<DecisionsInputContentPart> content, ModelReaderWriterOptions options = null)
        {
            content = DecisionsSerializationHelpers.DeserializeTextOrParts(
                property,
                text => new DecisionsInputTextContentPart { Text = text },
                DecisionsInputContentPart.DeserializeDecisionsInputContentPart,
                options);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsDeveloperMessageItem"/>. </summary>
        /// <param name="content"> The content. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="content"/> is null. </exception>
        public DecisionsDeveloperMessageItem(IEnumerable<DecisionsInputContentPart> content) : base(DecisionsMessageRole.Developer)
        {
            // A null sequence throws ArgumentNullException; an empty sequence is allowed and gives
            // an empty Content list, which the parameterless constructor relies on.
            Argument.AssertNotNull(content, nameof(content));

            // ToList copies the sequence into a new list, so later changes to the caller's
            // collection do not reach Content, while parts added to Content afterwards are still
            // serialized.
            Content = content.ToList();
            // Without these propagators, patch reads and writes on paths such as $.content[0].text
            // would not reach the individual parts' patches.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsDeveloperMessageItem"/> for deserialization. </summary>
        internal DecisionsDeveloperMessageItem(DecisionsItemKind kind, in JsonPatch patch, DecisionsMessageRole role, IList<DecisionsInputContentPart> content) : base(kind, in patch, role)
        {
            // A null list becomes an empty change-tracking list, so Content is non-null after
            // deserialization even when the JSON had no content property.
            Content = content ?? new ChangeTrackingList<DecisionsInputContentPart>();
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> The content. </summary>
        public IList<DecisionsInputContentPart> Content { get; }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves through GetFormatFromOptions to "J", so both W and J parse as JSON; any
            // other format falls through to the exception.
            if ((options.Format == "W" ? ((IJsonModel<DecisionsDeveloperMessageItem>)this).GetFormatFromOptions(options) : options.Format) == "J")
            {
                using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                // Passing data backs the new item's patch with the source bytes.
                return DeserializeDecisionsDeveloperMessageItem(document.RootElement, data, options);
            }
            throw new FormatException($"The model {nameof(DecisionsDeveloperMessageItem)} does not support reading '{options.Format}' format.");
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            if ((options.Format == "W" ? ((IJsonModel<DecisionsDeveloperMessageItem>)this).GetFormatFromOptions(options) : options.Format) == "J")
            {
                return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
            }
            throw new FormatException($"The model {nameof(DecisionsDeveloperMessageItem)} does not support writing '{options.Format}' format.");
        }

        BinaryData IPersistableModel<DecisionsDeveloperMessageItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsDeveloperMessageItem IPersistableModel<DecisionsDeveloperMessageItem>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsDeveloperMessageItem)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsDeveloperMessageItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsDeveloperMessageItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root replaces the whole object: its raw JSON is written in
            // place of every model property, so no start or end object is emitted here.
            if (Patch.Contains("$"u8))
            {
                writer.WriteRawValue((ReadOnlySpan<byte>)Patch.GetJson("$"u8));
                return;
            }
            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        /// <inheritdoc />
        protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // Same format rule as reading: W maps to J, and anything other than J throws before
            // any JSON is written.
            var format = options.Format == "W" ? ((IJsonModel<DecisionsDeveloperMessageItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsDeveloperMessageItem)} does not support writing '{format}' format.");
            }

            // Base properties come first, then content, and leftover patch entries last.
            base.JsonModelWriteCore(writer, options);
            // A patch value at $.content replaces the array wholesale; if that entry marks the
            // property removed, no content property is written at all.
            if (Patch.Contains("$.content"u8)) {
                if (!Patch.IsRemoved("$.content"u8)) {
                    writer.WritePropertyName("content"u8);
                    Patch.WriteTo(writer, "$.content"u8);
                }
            } else {
                writer.WritePropertyName("content"u8);
                writer.WriteStartArray();
                // Checked once before the loop, so the per-index removal lookups are skipped when
                // the patch holds nothing under content.
                bool hasPatch = Patch.Contains("$"u8, "content"u8);
                for (int index = 0; index < Content.Count; index++)
                {
                    // Example: with three parts and a patch that removes $.content[1], parts 0 and
                    // 2 are written. A part whose own patch removes its root is skipped as well,
                    // while null elements are still passed to the writer.
                    if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.content[{index}]"))) {
                        if (Content[index] is null || !Content[index].Patch.IsRemoved("$"u8)) {
                            writer.WriteObjectValue(Content[index], options);
                        }
                    }
                }
                // Patch entries held under $.content are written inside the still-open array,
                // after the parts taken from Content.
                Patch.WriteTo(writer, "$.content"u8);
                writer.WriteEndArray();
            }
            // Remaining patch entries, such as unknown properties captured during deserialization,
            // are written as further properties of this object.
            Patch.WriteTo(writer);
        }

        DecisionsDeveloperMessageItem IJsonModel<DecisionsDeveloperMessageItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsDeveloperMessageItem)JsonModelCreateCore(ref reader, options);

        /// <inheritdoc />
        protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IJsonModel<DecisionsDeveloperMessageItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsDeveloperMessageItem)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // A reader offers no raw data, so the patch of the resulting item starts empty.
            return DeserializeDecisionsDeveloperMessageItem(document.RootElement, null, options);
        }

        /// <summary> Deserializes the JSON element. </summary>
        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The binary data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsDeveloperMessageItem DeserializeDecisionsDeveloperMessageItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null item rather than an object.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsItemKind kind = default;
            JsonPatch patch = new JsonPatch((data is null) ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            DecisionsMessageRole role = default;
            IList<DecisionsInputContentPart> content = default;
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
                // An unrecognized property, for example "status":"done", is kept in the patch at
                // $.status with its raw JSON, so the final WriteTo in JsonModelWriteCore writes it
                // back out.
                patch.Set([.. "$."u8, .. Encoding.UTF8.GetBytes(prop.Name)], ModelSerializationExtensions.GetUtf8Bytes(prop.Value));
            }
            // Missing content becomes an empty list; role and kind keep their default values when
            // their properties are absent.
            return new DecisionsDeveloperMessageItem(kind, patch, role, content ?? new ChangeTrackingList<DecisionsInputContentPart>());
        }

#nullable restore
        /// <summary>
        /// Resolves patch reads under content. For $.content, the whole filtered array is
        /// serialized; for $.content[2].text, the index selects part 2 and the rest of the path
        /// becomes $.text in that part's patch. Paths outside content, unparsable or out-of-range
        /// indexes, and null parts return false.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            var prop = jsonPath.SliceToStartOfPropertyName();
            value = default;

            if (prop.StartsWith("content"u8))
            {
                var remaining = prop.Slice("content"u8.Length);
                if (Content is null)
                {
                    return false;
                }

                if (remaining.IsEmpty)
                {
                    return TryResolveContentArray(out value);
                }

                if (!remaining.TryGetIndex(out var index, out var pos) || index >= Content.Count)
                {
                    return false;
                }

                if (Content[index] is null)
                {
                    return false;
                }

                return Content[index].Patch.TryGetEncodedValue([.. "$"u8, .. remaining.Slice(pos)], out value);
            }
            return false;
        }

        /// <summary>
        /// Counterpart of PropagateGet for writes: an indexed path such as $.content[0].text stores
        /// the value at $.text in part 0's patch and returns true. A bare $.content path, an
        /// unparsable or out-of-range index, or a null part returns false.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            var prop = jsonPath.SliceToStartOfPropertyName();
            if (prop.StartsWith("content"u8))
            {
                var remaining = prop.Slice("content"u8.Length);
                if (Content is null)
                {
                    return false;
                }

                if (!remaining.TryGetIndex(out var index, out var pos) || index >= Content.Count)
                {
                    return false;
                }

                if (Content[index] is null)
                {
                    return false;
                }

                Content[index].Patch.Set([.. "$"u8, .. remaining.Slice(pos)], value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serializes the active parts as a JSON array, then sets it at the root of a temporary
        /// patch so that the same bytes can be returned as an EncodedValue.
        /// </summary>
        private bool TryResolveContentArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData mergedContent = ModelReaderWriter.Write(ActiveContent(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch localPatch = default;
            localPatch.Set("$"u8, mergedContent.ToMemory().Span);
            return localPatch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Applies the same filtering as the write loop: parts whose index is removed in this
        /// item's patch, or whose own patch removes its root, are skipped. A whole-array read
        /// therefore matches the parts that the writer emits from Content.
        /// </summary>
        private IEnumerable<DecisionsInputContentPart> ActiveContent()
        {
            // An undefined collection yields an empty sequence rather than throwing.
            if (!Optional.IsCollectionDefined(Content))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "content"u8);
            for (int i = 0; i < Content.Count; i++)
            {
                if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.content[{i}]")))
                {
                    if (Content[i] is null || !Content[i].Patch.IsRemoved("$"u8))
                    {
                        yield return Content[i];
                    }
                }
            }
        }
    }
}
