/*
 * Converts an image input content part to and from JSON, its only format: "W" resolves to "J", and
 * any other format throws a FormatException. Reading parses one JSON object into a new instance.
 * The type, image_url, detail and prompt_cache_breakpoint values go into constructor arguments,
 * and every other property is kept in the instance's JsonPatch under a "$.name" path. Writing
 * emits the base members, then these properties unless the patch overrides them, then the patch
 * contents; a patch entry at "$" replaces the whole object. PropagateGet and PropagateSet route
 * patch paths under prompt_cache_breakpoint to the nested object's own patch.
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
    public partial class DecisionsInputImageContentPart : IJsonModel<DecisionsInputImageContentPart>
    {
        /// <summary>
        /// Reads a whole payload, and the raw bytes are passed on so the patch is built over them.
        /// </summary>
        protected override DecisionsInputContentPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // GetFormatFromOptions returns "J" here, so "W" and "J" both read JSON and any other
            // format reaches the exception.
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageContentPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsInputImageContentPart(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputImageContentPart)} does not support reading '{format}' format.");
            }
        }

        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageContentPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        // Hands off to ModelReaderWriter with the shared OpenAIContext.Default,
                        // which writes through the IJsonModel Write below.
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputImageContentPart)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsInputImageContentPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because the core method returns the deserializer's result, which is this
        /// type or null.
        /// </summary>
        DecisionsInputImageContentPart IPersistableModel<DecisionsInputImageContentPart>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsInputImageContentPart)PersistableModelCreateCore(data, options);

        /// <summary>
        /// Fixes the wire format to JSON; every "W" check in this file resolves through this
        /// member.
        /// </summary>
        string IPersistableModel<DecisionsInputImageContentPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsInputImageContentPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageContentPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputImageContentPart)} does not support writing '{format}' format.");
            }

            // Base members are written first, then this type's, then the patch, all inside the
            // object the caller opened.
            base.JsonModelWriteCore(writer, options);
            // Each typed property is skipped when the patch holds its path, which leaves that key
            // to the patch.
            if (!Patch.Contains("$.image_url"u8))
            {
                writer.WritePropertyName("image_url"u8);
                // Written even when ImageUri is null, in which case Utf8JsonWriter emits a JSON
                // null.
                writer.WriteStringValue(ImageUri);
            }
            // Optional properties appear only when they are set and the patch does not override
            // them.
            if (Optional.IsDefined(ImageDetailLevel) && !Patch.Contains("$.detail"u8))
            {
                writer.WritePropertyName("detail"u8);
                writer.WriteStringValue(ImageDetailLevel.Value.ToString());
            }
            if (Optional.IsDefined(PromptCacheBreakpoint) && !Patch.Contains("$.prompt_cache_breakpoint"u8))
            {
                writer.WritePropertyName("prompt_cache_breakpoint"u8);
                writer.WriteObjectValue(PromptCacheBreakpoint, options);
            }
            // Appends the patch's entries, including unknown properties kept from an earlier read.
            Patch.WriteTo(writer);
        }

        DecisionsInputImageContentPart IJsonModel<DecisionsInputImageContentPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsInputImageContentPart)JsonModelCreateCore(ref reader, options);

        /// <summary>
        /// Parses only the reader's current value. No raw payload exists here, so null is passed
        /// and the patch starts over empty memory.
        /// </summary>
        protected override DecisionsInputContentPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageContentPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputImageContentPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsInputImageContentPart(document.RootElement, null, options);
        }

        internal static DecisionsInputImageContentPart DeserializeDecisionsInputImageContentPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null part rather than an empty one.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsInputContentPartKind kind = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string imageUri = default;
            DecisionsImageDetailLevel? imageDetailLevel = default;
            DecisionsPromptCacheBreakpoint promptCacheBreakpoint = default;
            // Properties are matched by name in any order. A repeated name overwrites the earlier
            // value, and absent ones stay at their defaults, so ImageUri can end up null.
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsInputContentPartKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("image_url"u8))
                {
                    imageUri = prop.Value.GetString();
                    continue;
                }
                if (prop.NameEquals("detail"u8))
                {
                    // An explicit null detail leaves the level unset, the same as an absent one.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        imageDetailLevel = null;
                        continue;
                    }
                    imageDetailLevel = new DecisionsImageDetailLevel(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("prompt_cache_breakpoint"u8))
                {
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        promptCacheBreakpoint = null;
                        continue;
                    }
                    // The nested object gets its own raw bytes so its patch can be built over
                    // them.
                    promptCacheBreakpoint = DecisionsPromptCacheBreakpoint.DeserializeDecisionsPromptCacheBreakpoint(prop.Value, prop.Value.GetUtf8Bytes(), options);
                    continue;
                }
                // An unrecognized property is stored as raw JSON under "$." plus its name, for
                // example "extra" becomes "$.extra", so it is written back out later.
                patch.Set(new byte[] { (byte)'$', (byte)'.' }.Concat(Encoding.UTF8.GetBytes(prop.Name)).ToArray(), prop.Value.GetUtf8Bytes());
            }
            return new DecisionsInputImageContentPart(kind, patch, imageUri, imageDetailLevel, promptCacheBreakpoint);
        }
        /// <summary>
        /// Answers patch reads for paths inside prompt_cache_breakpoint by looking them up in the
        /// nested object's patch. It returns false for other paths or when no breakpoint is set.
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
                // is ".x" (2 bytes), the new array is 3 bytes, and the child path becomes "$.x".
                ReadOnlySpan<byte> childPath = jsonPathWithoutIndex.Slice("prompt_cache_breakpoint"u8.Length);
                byte[] childJsonPath = new byte[childPath.Length + 1];
                childJsonPath[0] = (byte)'$';
                childPath.CopyTo(childJsonPath.AsSpan(1));
                return PromptCacheBreakpoint.Patch.TryGetEncodedValue(childJsonPath, out value);
            }
            return false;
        }

        /// <summary>
        /// Mirrors PropagateGet for writes: a path under prompt_cache_breakpoint is set on the
        /// nested object's patch and true is returned; otherwise it stores nothing and returns
        /// false.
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
                PromptCacheBreakpoint.Patch.Set(childJsonPath, value);
                return true;
            }
            return false;
        }
    }
}
