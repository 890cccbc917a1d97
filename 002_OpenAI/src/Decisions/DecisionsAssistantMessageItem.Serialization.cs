/*
 * Converts an assistant message item to and from JSON and keeps a JsonPatch alongside the typed
 * Content and Phase properties. Writing flows from PersistableModelWriteCore or IJsonModel.Write
 * into JsonModelWriteCore, which writes the base fields, then content, then phase, and then the
 * patch's remaining entries. Reading parses a JsonDocument, and
 * DeserializeDecisionsAssistantMessageItem picks out known properties while storing every other
 * property in the patch. Both constructors register PropagateGet and PropagateSet, so patch paths
 * under content reach each content part's own patch. Only the "J" format is accepted, and "W"
 * resolves to "J".
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace OpenAI.Decisions
{
    /// <summary> Assistant message. </summary>
    [Experimental("OPENAI001")]
    [Microsoft.TypeSpec.Generator.Customizations.CodeGenSerialization(nameof(Content), DeserializationValueHook = nameof(DeserializeContentValue))]
    public class DecisionsAssistantMessageItem : DecisionsMessageItem, IJsonModel<DecisionsAssistantMessageItem>
    {
        /// <summary> Initializes a new instance of <see cref="DecisionsAssistantMessageItem"/>. </summary>
        public DecisionsAssistantMessageItem() : this(Array.Empty<DecisionsOutputContentPart>())
        {
        }

        /// <summary>
        /// Hook named in the CodeGenSerialization attribute for the content property. The helper
        /// gets two callbacks: one wraps a string in a DecisionsOutputTextContentPart, and the
        /// other deserializes a full DecisionsOutputContentPart.
        /// </summary>
        private static void DeserializeContentValue(JsonProperty property, ref IList<DecisionsOutputContentPart> content, ModelReaderWriterOptions options = null)
        {
            content = DecisionsSerializationHelpers.DeserializeTextOrParts(
                property,
                static text => new DecisionsOutputTextContentPart { Text = text },
                DecisionsOutputContentPart.DeserializeDecisionsOutputContentPart,
                options);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsAssistantMessageItem"/>. </summary>
        /// <param name="content"> The content. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="content"/> is null. </exception>
        public DecisionsAssistantMessageItem(IEnumerable<DecisionsOutputContentPart> content) : base(DecisionsMessageRole.Assistant)
        {
            // Throws ArgumentNullException up front, instead of failing later inside ToList.
            Argument.AssertNotNull(content, nameof(content));

            // ToList builds a new list, so later changes to the caller's sequence do not reach
            // Content. The parameterless constructor passes an empty array, which gives an empty
            // list.
            Content = content.ToList();
            // Each constructor must register the propagators; otherwise a patch path such as
            // $.content[0].text would stay on this item's patch instead of reaching the child
            // part.
            Patch.SetPropagators(new JsonPatch.PropagatorSetter(PropagateSet), new JsonPatch.PropagatorGetter(PropagateGet));
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsAssistantMessageItem"/> for deserialization. </summary>
        internal DecisionsAssistantMessageItem(DecisionsItemKind kind, in JsonPatch patch, DecisionsMessageRole role, IList<DecisionsOutputContentPart> content, DecisionsAssistantMessagePhase? phase) : base(kind, in patch, role)
        {
            // A null list becomes an empty ChangeTrackingList, so Content is never null after this
            // constructor.
            Content = content ?? new ChangeTrackingList<DecisionsOutputContentPart>();
            Phase = phase;
            Patch.SetPropagators(new JsonPatch.PropagatorSetter(PropagateSet), new JsonPatch.PropagatorGetter(PropagateGet));
        }

        /// <summary> The content. </summary>
        public IList<DecisionsOutputContentPart> Content { get; }
        /// <summary> The phase. </summary>
        public DecisionsAssistantMessagePhase? Phase { get; set; }

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" is replaced by GetFormatFromOptions, which always returns "J" for this model, so
            // in practice only an explicit non-J format reaches the default branch.
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsAssistantMessageItem>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                {
                    using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                    // The original bytes are passed along so the patch built during
                    // deserialization is backed by this data.
                    return DeserializeDecisionsAssistantMessageItem(document.RootElement, data, options);
                }
                default:
                    throw new FormatException($"The model {nameof(DecisionsAssistantMessageItem)} does not support reading '{format}' format.");
            }
        }

        /// <param name="options"> The client options for reading and writing models. </param>
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsAssistantMessageItem>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    // ModelReaderWriter with OpenAIContext.Default serializes this instance as
                    // JSON.
                    return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                default:
                    throw new FormatException($"The model {nameof(DecisionsAssistantMessageItem)} does not support writing '{format}' format.");
            }
        }

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsAssistantMessageItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch value at the root "$" replaces the whole object: its raw JSON is written and
            // none of the typed properties are emitted.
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
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsAssistantMessageItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsAssistantMessageItem)} does not support writing '{format}' format.");
            }

            // The base fields are written first, so they come before content and phase in the
            // output.
            base.JsonModelWriteCore(writer, options);
            // A patch value at $.content overrides the Content list entirely. If that path is
            // marked removed, the content property is left out altogether.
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
                // Checked once before the loop so the per-index removal lookup only runs when the
                // patch holds something under content.
                bool hasPatch = Patch.Contains("$"u8, "content"u8);
                for (int i = 0; i < Content.Count; i++)
                {
                    // Removal is by position in Content. For example, if $.content[1] is removed
                    // from a three-element list, elements 0 and 2 are written, and the written
                    // array has two items.
                    if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.content[{i}]"))) continue;
                    // An element whose own patch removes its root is also skipped. A null element
                    // is not filtered here and is passed to WriteObjectValue.
                    if (Content[i] != null && Content[i].Patch.IsRemoved("$"u8)) continue;
                    writer.WriteObjectValue(Content[i], options);
                }
                // Lets the patch write whatever it holds under $.content inside the array, before
                // the array is closed.
                Patch.WriteTo(writer, "$.content"u8);
                writer.WriteEndArray();
            }

            // Phase is written only when it has a value and the patch holds no $.phase entry; a
            // patched phase is emitted by the final WriteTo instead.
            if (Optional.IsDefined(Phase) && !Patch.Contains("$.phase"u8))
            {
                writer.WritePropertyName("phase"u8);
                writer.WriteStringValue(Phase.Value.ToString());
            }
            // Writes the remaining patch entries, including unknown properties captured during
            // deserialization.
            Patch.WriteTo(writer);
        }

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsAssistantMessageItem IJsonModel<DecisionsAssistantMessageItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
            => (DecisionsAssistantMessageItem)JsonModelCreateCore(ref reader, options);

        /// <param name="reader"> The JSON reader. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IPersistableModel<DecisionsAssistantMessageItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsAssistantMessageItem)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes are available here, so the patch starts from empty memory.
            return DeserializeDecisionsAssistantMessageItem(document.RootElement, default, options);
        }

        /// <summary> Deserializes the JSON element to an instance of <see cref="DecisionsAssistantMessageItem"/>. </summary>
        internal static DecisionsAssistantMessageItem DeserializeDecisionsAssistantMessageItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null item rather than an empty object.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsItemKind kind = default;
            var patch = new JsonPatch(data == null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            DecisionsMessageRole role = default;
            IList<DecisionsOutputContentPart> content = default;
            DecisionsAssistantMessagePhase? phase = default;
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
                if (prop.NameEquals("phase"u8))
                {
                    // An explicit JSON null leaves Phase null, the same as an absent property.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        phase = null;
                        continue;
                    }
                    phase = new DecisionsAssistantMessagePhase(prop.Value.GetString());
                    continue;
                }
                // Any unrecognized property is kept under "$.<name>" with its raw value bytes. For
                // example, "status":"done" becomes the entry $.status, and WriteTo writes it back
                // out later.
                patch.Set([.."$."u8, ..System.Text.Encoding.UTF8.GetBytes(prop.Name)], ModelSerializationExtensions.GetUtf8Bytes(prop.Value));
            }
            // If the JSON has no content property, Content becomes an empty ChangeTrackingList
            // instead of null.
            return new DecisionsAssistantMessageItem(kind, patch, role, content ?? new ChangeTrackingList<DecisionsOutputContentPart>(), phase);
        }

        string IPersistableModel<DecisionsAssistantMessageItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="options"> The client options for reading and writing models. </param>
        BinaryData IPersistableModel<DecisionsAssistantMessageItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <param name="data"> The data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        DecisionsAssistantMessageItem IPersistableModel<DecisionsAssistantMessageItem>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsAssistantMessageItem)PersistableModelCreateCore(data, options);

        /// <summary>
        /// Example: for the path $.content[2].text, the segment starts with "content" and the
        /// remainder is "[2].text". TryGetIndex yields 2 and the count of bytes for "[2]". The
        /// child at index 2 is then asked for "$.text". Returns false if the index is not below
        /// Content.Count or the element is null.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            // Identify nested paths that should propagate to child patches.
            var segment = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            value = default;
            if (segment.StartsWith("content"u8))
            {
                if (Content == null) return false;
                var remainder = segment["content".Length..];
                // The bare path $.content resolves to a serialization of the active content list,
                // not to a stored patch value.
                if (remainder.IsEmpty)
                {
                    return TryResolveContentArray(out value);
                }
                if (ModelSerializationExtensions.TryGetIndex(remainder, out int index, out int consumed) && index < Content.Count)
                {
                    if (Content[index] == null) return false;
                    return Content[index].Patch.TryGetEncodedValue([.."$"u8, ..remainder[consumed..]], out value);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only indexed paths such as $.content[0].text are forwarded to a child's patch, rewritten
        /// relative to that child. A bare $.content, an out-of-range index or a null element
        /// returns false, so the value is not handled here.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            // Intercept nested paths that should propagate to child patches (if filtered)
            var segment = ModelSerializationExtensions.SliceToStartOfPropertyName(jsonPath);
            if (segment.StartsWith("content"u8))
            {
                if (Content == null) return false;
                var remainder = segment["content".Length..];
                if (ModelSerializationExtensions.TryGetIndex(remainder, out int index, out int consumed) && index < Content.Count)
                {
                    if (Content[index] == null) return false;
                    Content[index].Patch.Set([.."$"u8, ..remainder[consumed..]], value);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Serializes ActiveContent to a JSON array, stores it at "$" in a temporary patch, and
        /// reads it back to get an EncodedValue for the caller.
        /// </summary>
        private bool TryResolveContentArray(out JsonPatch.EncodedValue value)
        {
            value = default;

            var contentArray = ModelReaderWriter.Write(ActiveContent(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            var localPatch = new JsonPatch();
            localPatch.Set("$"u8, contentArray.ToMemory().Span);
            if (localPatch.TryGetEncodedValue("$"u8, out value))
            {
                return true;
            }
            return false;
        }

        private IEnumerable<DecisionsOutputContentPart> ActiveContent()
        {
            // If Optional.IsCollectionDefined reports the list as undefined, nothing is yielded.
            if (!Optional.IsCollectionDefined(Content)) yield break;

            bool hasPatch = Patch.Contains("$"u8, "content"u8);
            for (int i = 0; i < Content.Count; i++)
            {
                // Applies the same skip rules as the write loop, so the array resolved for
                // $.content matches what JsonModelWriteCore writes from Content.
                if (hasPatch && Patch.IsRemoved(System.Text.Encoding.UTF8.GetBytes($"$.content[{i}]"))) continue;
                if (Content[i] != null && Content[i].Patch.IsRemoved("$"u8)) continue;
                yield return Content[i];
            }
        }
    }
}
