/*
 * Models the output of a function tool call, holding the call id it answers, a list of input
 * content parts as output, and an optional id and status, with JSON reading and writing through
 * the model reader/writer interfaces. Deserialization maps type, call_id, output, id and status to
 * members and keeps every other property in a JsonPatch at its "$.name" path. Serialization lets
 * the patch override the model: a root entry replaces the whole object, patched call_id, id and
 * status are not written from the properties, and output can be replaced, removed or filtered by
 * index. Both constructors that set Output register propagators that forward patch paths under
 * output into the individual parts' patches.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ClientModel.Primitives;
using System.ComponentModel;
using System.Text;
using System.Text.Json;
using Microsoft.TypeSpec.Generator.Customizations;
using OpenAI;

namespace OpenAI.Decisions
{
    /// <summary> A decisions function tool call output item. </summary>
    [CodeGenSerialization("Output", DeserializationValueHook = nameof(DeserializeOutputValue))]
    [Experimental("OPENAI001")]
    public class DecisionsFunctionToolCallOutputItem : DecisionsItem
        , IJsonModel<DecisionsFunctionToolCallOutputItem>
    {
        /// <summary>
        /// Deserialization hook for the output property. The helper gets a factory that wraps a
        /// plain string in a text part and a parser for part objects, and the resulting list is
        /// returned through the ref parameter, which the reader loop passes as its local variable.
        /// </summary>
        private static void DeserializeOutputValue(JsonProperty property, ref IList<DecisionsInputContentPart> output, ModelReaderWriterOptions options = null)
        {
            output = DecisionsSerializationHelpers.DeserializeTextOrParts(
                property,
                text => new DecisionsInputTextContentPart { Text = text },
                DecisionsInputContentPart.DeserializeDecisionsInputContentPart,
                options);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsFunctionToolCallOutputItem"/>. </summary>
        /// <param name="callId"> The call id. </param>
        /// <param name="output"> The output. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="callId"/> or <paramref name="output"/> is null. </exception>
        public DecisionsFunctionToolCallOutputItem(string callId, IEnumerable<DecisionsInputContentPart> output) : base(DecisionsItemKind.FunctionToolCallOutput)
        {
            // Both arguments are required and a null for either throws ArgumentNullException; an
            // empty output sequence is accepted and gives an empty list.
            Argument.AssertNotNull(callId, nameof(callId));
            Argument.AssertNotNull(output, nameof(output));

            CallId = callId;
            // ToList copies the sequence into a new list, so the caller's collection and Output
            // change independently afterwards.
            Output = output.ToList();
            // Without these propagators, patch paths such as $.output[0].text would not reach the
            // parts' own patches.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsFunctionToolCallOutputItem"/> for deserialization. </summary>
        internal DecisionsFunctionToolCallOutputItem(DecisionsItemKind kind, in JsonPatch patch, string callId, IList<DecisionsInputContentPart> output, string id, DecisionsFunctionToolCallOutputStatus? status) : base(kind, in patch)
        {
            // No null check runs on this path, so CallId stays null when the JSON had no call_id,
            // unlike with the public constructor.
            CallId = callId;
            // A null output list becomes an empty change-tracking list, so Output is non-null
            // after deserialization.
            Output = output ?? new ChangeTrackingList<DecisionsInputContentPart>();
            Id = id;
            Status = status;
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsFunctionToolCallOutputItem"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsFunctionToolCallOutputItem()
        {
        }

        /// <summary> The call id. </summary>
        public string CallId { get; set; }

        /// <summary> The output. </summary>
        public IList<DecisionsInputContentPart> Output { get; }

        /// <summary> The id. </summary>
        public string Id { get; set; }

        /// <summary> The status. </summary>
        public DecisionsFunctionToolCallOutputStatus? Status { get; set; }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override DecisionsItem PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // "W" resolves through GetFormatFromOptions to "J", so both W and J parse as JSON; any
            // other format throws.
            if ((options.Format == "W" ? ((IJsonModel<DecisionsFunctionToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format) == "J")
            {
                using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                // Passing data backs the new item's patch with the source bytes.
                return DeserializeDecisionsFunctionToolCallOutputItem(document.RootElement, data, options);
            }
            throw new FormatException($"The model {nameof(DecisionsFunctionToolCallOutputItem)} does not support reading '{options.Format}' format.");
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            if ((options.Format == "W" ? ((IJsonModel<DecisionsFunctionToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format) == "J")
            {
                return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
            }
            throw new FormatException($"The model {nameof(DecisionsFunctionToolCallOutputItem)} does not support writing '{options.Format}' format.");
        }

        BinaryData IPersistableModel<DecisionsFunctionToolCallOutputItem>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        DecisionsFunctionToolCallOutputItem IPersistableModel<DecisionsFunctionToolCallOutputItem>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsFunctionToolCallOutputItem)PersistableModelCreateCore(data, options);

        /// <summary>
        /// J is the only format this model reports, which is why the W checks elsewhere collapse to
        /// J.
        /// </summary>
        string IPersistableModel<DecisionsFunctionToolCallOutputItem>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        /// <param name="writer"> The JSON writer. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        void IJsonModel<DecisionsFunctionToolCallOutputItem>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root replaces the whole object: its raw JSON is written in
            // place of every model property, with no start or end object emitted here.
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
            // Writing accepts only J, with W mapped to it; any other format throws before anything
            // is written.
            var format = options.Format == "W" ? ((IJsonModel<DecisionsFunctionToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsFunctionToolCallOutputItem)} does not support writing '{format}' format.");
            }

            // Base properties come first, then call_id, output, id and status, and leftover patch
            // entries last.
            base.JsonModelWriteCore(writer, options);
            // call_id is written from CallId only when the patch holds no value at $.call_id;
            // otherwise the property is left to the patch.
            if (!Patch.Contains("$.call_id"u8)) {
                writer.WritePropertyName("call_id"u8);
                writer.WriteStringValue(CallId);
            }
            // A patch value at $.output replaces the array wholesale; if that entry marks the
            // property removed, no output property is written at all.
            if (Patch.Contains("$.output"u8)) {
                if (!Patch.IsRemoved("$.output"u8)) {
                    writer.WritePropertyName("output"u8);
                    Patch.WriteTo(writer, "$.output"u8);
                }
            } else {
                writer.WritePropertyName("output"u8);
                writer.WriteStartArray();
                // Checked once before the loop, so the per-index removal lookups are skipped when
                // the patch holds nothing under output.
                bool hasPatch = Patch.Contains("$"u8, "output"u8);
                for (int index = 0; index < Output.Count; index++)
                {
                    // Example: with two parts and a patch that removes $.output[0], only part 1 is
                    // written. A part whose own patch removes its root is skipped too, while null
                    // elements are still passed to the writer.
                    if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.output[{index}]"))) {
                        if (Output[index] is null || !Output[index].Patch.IsRemoved("$"u8)) {
                            writer.WriteObjectValue(Output[index], options);
                        }
                    }
                }
                // Patch entries held under $.output are written inside the still-open array, after
                // the parts taken from Output.
                Patch.WriteTo(writer, "$.output"u8);
                writer.WriteEndArray();
            }
            // id is optional: a null Id writes no property, and a patched $.id is not written from
            // the property.
            if (Optional.IsDefined(Id) && !Patch.Contains("$.id"u8)) {
                writer.WritePropertyName("id"u8);
                writer.WriteStringValue(Id);
            }
            // status is written as its string form only when it has a value and the patch does not
            // hold $.status.
            if (Optional.IsDefined(Status) && !Patch.Contains("$.status"u8)) {
                writer.WritePropertyName("status"u8);
                writer.WriteStringValue(Status.Value.ToString());
            }
            // Remaining patch entries, including unknown properties kept during deserialization,
            // are written as further properties of this object.
            Patch.WriteTo(writer);
        }

        DecisionsFunctionToolCallOutputItem IJsonModel<DecisionsFunctionToolCallOutputItem>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsFunctionToolCallOutputItem)JsonModelCreateCore(ref reader, options);

        /// <inheritdoc />
        protected override DecisionsItem JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            var format = options.Format == "W" ? ((IJsonModel<DecisionsFunctionToolCallOutputItem>)this).GetFormatFromOptions(options) : options.Format;
            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsFunctionToolCallOutputItem)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // A reader offers no raw data, so the patch of the resulting item starts empty.
            return DeserializeDecisionsFunctionToolCallOutputItem(document.RootElement, null, options);
        }

        /// <summary> Deserializes the JSON element. </summary>
        /// <param name="element"> The JSON element to deserialize. </param>
        /// <param name="data"> The binary data to parse. </param>
        /// <param name="options"> The client options for reading and writing models. </param>
        internal static DecisionsFunctionToolCallOutputItem DeserializeDecisionsFunctionToolCallOutputItem(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null item rather than an object.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsItemKind kind = default;
            JsonPatch patch = new JsonPatch((data is null) ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string callId = default;
            IList<DecisionsInputContentPart> output = default;
            string id = default;
            DecisionsFunctionToolCallOutputStatus? status = default;
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsItemKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("call_id"u8))
                {
                    // JsonElement.GetString throws InvalidOperationException for a value that is
                    // neither a string nor null, so a numeric call_id makes the read fail.
                    callId = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("output"u8))
                {
                    DeserializeOutputValue(prop, ref output, options);
                    continue;
                }
                if (prop.NameEquals("id"u8))
                {
                    // An explicit null id leaves Id null, the same as when the property is absent.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        id = null;
                        continue;
                    }
                    id = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("status"u8))
                {
                    // An explicit null status leaves Status without a value, so JsonModelWriteCore
                    // writes no status property for it.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        status = null;
                        continue;
                    }
                    status = new DecisionsFunctionToolCallOutputStatus(prop.Value.GetString());
                    continue;
                }
                // An unrecognized property, for example "name":"x", is kept in the patch at $.name
                // with its raw JSON so that the final WriteTo writes it back out.
                patch.Set([.. "$."u8, .. Encoding.UTF8.GetBytes(prop.Name)], ModelSerializationExtensions.GetUtf8Bytes(prop.Value));
            }
            // Missing output becomes an empty list, while missing call_id, id or status stay null.
            return new DecisionsFunctionToolCallOutputItem(kind, patch, callId, output ?? new ChangeTrackingList<DecisionsInputContentPart>(), id, status);
        }

#nullable restore
        /// <summary>
        /// Resolves patch reads under output. For $.output, the whole filtered array is serialized;
        /// for $.output[1].text, the index selects part 1 and the rest of the path becomes $.text
        /// in that part's patch. Paths outside output, unparsable or out-of-range indexes, and null
        /// parts return false.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            var prop = jsonPath.SliceToStartOfPropertyName();
            value = default;

            if (prop.StartsWith("output"u8))
            {
                var remaining = prop.Slice("output"u8.Length);
                if (Output is null)
                {
                    return false;
                }

                if (remaining.IsEmpty)
                {
                    return TryResolveOutputArray(out value);
                }

                if (!remaining.TryGetIndex(out var index, out var pos) || index >= Output.Count)
                {
                    return false;
                }

                if (Output[index] is null)
                {
                    return false;
                }

                return Output[index].Patch.TryGetEncodedValue([.. "$"u8, .. remaining.Slice(pos)], out value);
            }
            return false;
        }

        /// <summary>
        /// Counterpart of PropagateGet for writes: an indexed path such as $.output[0].text stores
        /// the value at $.text in part 0's patch and returns true. A bare $.output path, an
        /// unparsable or out-of-range index, or a null part returns false.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            var prop = jsonPath.SliceToStartOfPropertyName();
            if (prop.StartsWith("output"u8))
            {
                var remaining = prop.Slice("output"u8.Length);
                if (Output is null)
                {
                    return false;
                }

                if (!remaining.TryGetIndex(out var index, out var pos) || index >= Output.Count)
                {
                    return false;
                }

                if (Output[index] is null)
                {
                    return false;
                }

                Output[index].Patch.Set([.. "$"u8, .. remaining.Slice(pos)], value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serializes the active parts as a JSON array, then sets it at the root of a temporary
        /// patch so that the same bytes come back as an EncodedValue.
        /// </summary>
        private bool TryResolveOutputArray(out JsonPatch.EncodedValue value)
        {
            value = default;
            BinaryData mergedOutput = ModelReaderWriter.Write(ActiveOutput(), ModelReaderWriterOptions.Json, OpenAIContext.Default);
            JsonPatch localPatch = default;
            localPatch.Set("$"u8, mergedOutput.ToMemory().Span);
            return localPatch.TryGetEncodedValue("$"u8, out value);
        }

        /// <summary>
        /// Uses the same filtering as the write loop: a part is skipped when its index is removed
        /// in this item's patch or when its own patch removes its root. A whole-array read
        /// therefore matches the parts that the writer emits from Output.
        /// </summary>
        private IEnumerable<DecisionsInputContentPart> ActiveOutput()
        {
            // An undefined collection yields an empty sequence rather than throwing.
            if (!Optional.IsCollectionDefined(Output))
            {
                yield break;
            }
            bool hasPatch = Patch.Contains("$"u8, "output"u8);
            for (int i = 0; i < Output.Count; i++)
            {
                if (!hasPatch || !Patch.IsRemoved(Encoding.UTF8.GetBytes($"$.output[{i}]")))
                {
                    if (Output[i] is null || !Output[i].Patch.IsRemoved("$"u8))
                    {
                        yield return Output[i];
                    }
                }
            }
        }
    }
}
