/*
 * Converts a plain text input content part to and from JSON, its only format: "W" resolves to "J",
 * and any other format throws a FormatException. Reading gathers type, text and
 * prompt_cache_breakpoint into constructor arguments and keeps every other property in the part's
 * JsonPatch under a "$.name" path. Writing emits the base members, then text and
 * prompt_cache_breakpoint unless the patch overrides them, then the patch; a patch entry at "$"
 * replaces the whole object. PropagateGet and PropagateSet pass patch paths under
 * prompt_cache_breakpoint to the nested object's patch.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ClientModel.Primitives;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace OpenAI.Decisions
{
    public partial class DecisionsInputTextContentPart : IJsonModel<DecisionsInputTextContentPart>
    {
        /// <summary>
        /// Reads a whole payload and passes its bytes on, so the patch is built over them.
        /// </summary>
        protected override DecisionsInputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // GetFormatFromOptions returns "J", so "W" and "J" both read JSON and anything else
            // throws.
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextContentPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsInputTextContentPart(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputTextContentPart)} does not support reading '{format}' format.");
            }
        }

        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextContentPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        // Hands off to ModelReaderWriter with OpenAIContext.Default, which writes
                        // through the IJsonModel Write below.
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputTextContentPart)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsInputTextContentPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because the core method returns the deserializer's result, which is this
        /// type or null.
        /// </summary>
        DecisionsInputTextContentPart IPersistableModel<DecisionsInputTextContentPart>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsInputTextContentPart)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsInputTextContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsInputTextContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root path replaces the entire object, so none of the typed
            // properties are written.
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextContentPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTextContentPart)} does not support writing '{format}' format.");
            }

            // Base members are written first, then text and the breakpoint, then the patch, inside
            // the object the caller opened.
            base.JsonModelWriteCore(writer, options);
            // Skipped when the patch holds "$.text", which leaves that key to the patch.
            if (!Patch.Contains("$.text"u8))
            {
                writer.WritePropertyName("text"u8);
                // A null Text is written as a JSON null rather than left out.
                writer.WriteStringValue(Text);
            }
            // The breakpoint is written as a nested object, and only when it is set and not
            // overridden by the patch.
            if (Optional.IsDefined(PromptCacheBreakpoint) && !Patch.Contains("$.prompt_cache_breakpoint"u8))
            {
                writer.WritePropertyName("prompt_cache_breakpoint"u8);
                writer.WriteObjectValue(PromptCacheBreakpoint, options);
            }
            // Appends the patch's entries, including unknown properties kept from an earlier read.
            Patch.WriteTo(writer);
        }

        DecisionsInputTextContentPart IJsonModel<DecisionsInputTextContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsInputTextContentPart)JsonModelCreateCore(ref reader, options);

        /// <summary>
        /// Parses only the reader's current value. No raw payload exists, so null is passed and the
        /// patch starts over empty memory.
        /// </summary>
        protected override DecisionsInputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextContentPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTextContentPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsInputTextContentPart(document.RootElement, null, options);
        }

        internal static DecisionsInputTextContentPart DeserializeDecisionsInputTextContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null part.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsInputContentPartKind kind = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string text = default;
            DecisionsPromptCacheBreakpoint promptCacheBreakpoint = default;
            // Names are matched in any order, a repeated name overwrites the earlier value, and
            // absent properties stay default, so Text can be null.
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsInputContentPartKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("text"u8))
                {
                    text = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("prompt_cache_breakpoint"u8))
                {
                    // An explicit null breakpoint leaves the property unset, the same as an absent
                    // one.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        promptCacheBreakpoint = null;
                        continue;
                    }
                    // The nested object is given its own raw bytes so its patch can be built over
                    // them.
                    promptCacheBreakpoint = DecisionsPromptCacheBreakpoint.DeserializeDecisionsPromptCacheBreakpoint(prop.Value, prop.Value.GetUtf8Bytes(), options);
                    continue;
                }
                // An unknown property such as "extra" is saved as raw JSON under "$.extra", so it
                // is written back out later.
                patch.Set(new byte[] { (byte)'$', (byte)'.' }.Concat(Encoding.UTF8.GetBytes(prop.Name)).ToArray(), prop.Value.GetUtf8Bytes());
            }
            // The kind read from "type" is passed through as read, so it stays default when "type"
            // is absent.
            return new DecisionsInputTextContentPart(kind, patch, text, promptCacheBreakpoint);
        }
        /// <summary>
        /// Serves patch reads for paths under prompt_cache_breakpoint from the nested object's
        /// patch. It returns false for other paths or when no breakpoint is set.
        /// </summary>
        private bool PropagateGet(ReadOnlySpan<byte> jsonPath, out JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> jsonPathWithoutIndex = jsonPath.SliceToStartOfPropertyName();
            value = default;
            if (jsonPathWithoutIndex.StartsWith("prompt_cache_breakpoint"u8))
            {
                if (PromptCacheBreakpoint is null)
                {
                    return false;
                }
                // Re-roots the rest of the path at "$". For "prompt_cache_breakpoint.x" the rest
                // is ".x", so a 3-byte array holds "$.x".
                ReadOnlySpan<byte> childPath = jsonPathWithoutIndex.Slice("prompt_cache_breakpoint"u8.Length);
                byte[] childJsonPath = new byte[childPath.Length + 1];
                childJsonPath[0] = (byte)'$';
                childPath.CopyTo(childJsonPath.AsSpan(1));
                return PromptCacheBreakpoint.Patch.TryGetEncodedValue(childJsonPath, out value);
            }
            return false;
        }

        /// <summary>
        /// Mirrors PropagateGet for writes, storing a value under prompt_cache_breakpoint in the
        /// nested object's patch.
        /// </summary>
        private bool PropagateSet(ReadOnlySpan<byte> jsonPath, JsonPatch.EncodedValue value)
        {
            ReadOnlySpan<byte> jsonPathWithoutIndex = jsonPath.SliceToStartOfPropertyName();
            if (jsonPathWithoutIndex.StartsWith("prompt_cache_breakpoint"u8))
            {
                if (PromptCacheBreakpoint is null)
                {
                    return false;
                }
                ReadOnlySpan<byte> childPath = jsonPathWithoutIndex.Slice("prompt_cache_breakpoint"u8.Length);
                byte[] childJsonPath = new byte[childPath.Length + 1];
                childJsonPath[0] = (byte)'$';
                childPath.CopyTo(childJsonPath.AsSpan(1));
                // Returns true once the nested patch holds the value. The false returns mean
                // nothing was stored, either because no breakpoint exists or because the path lies
                // elsewhere.
                PromptCacheBreakpoint.Patch.Set(childJsonPath, value);
                return true;
            }
            return false;
        }
    }
}
