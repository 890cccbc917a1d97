/*
 * Reads and writes an instructions text part as JSON, the only format it accepts, since "W"
 * resolves to "J" through GetFormatFromOptions. Reading walks the object's properties, taking
 * "type" as the kind and "text" as Text and keeping every other property in the patch, so unknown
 * fields survive a round trip. Writing lets the patch win: a root patch replaces the whole object,
 * a patched "$.text" suppresses Text, and the remaining patch entries are appended after the typed
 * properties. The explicit interface members forward to the protected overrides, casting their
 * base-typed results back to this class.
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace OpenAI.Decisions
{
    public partial class DecisionsInputTextInstructionsPart : IJsonModel<DecisionsInputTextInstructionsPart>
    {
        /// <summary>
        /// Reads a whole JSON document into this instructions text part, keeping the raw bytes for
        /// the patch.
        /// </summary>
        protected override DecisionsInstructionsPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // Options with format "W" ask the model for its own wire format, which is "J" here;
            // any other format is used as given.
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        // Passing the original bytes gives the patch the source document to work
                        // from.
                        return DeserializeDecisionsInputTextInstructionsPart(document.RootElement, data, options);
                    }
                default:
                    // The message reports the resolved format, so "W" never appears in it.
                    throw new FormatException($"The model {nameof(DecisionsInputTextInstructionsPart)} does not support reading '{format}' format.");
            }
        }

        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        // ModelReaderWriter calls back into the IJsonModel Write below, using
                        // OpenAIContext.Default.
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputTextInstructionsPart)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsInputTextInstructionsPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because the override only returns this class's deserialized instances or
        /// null.
        /// </summary>
        DecisionsInputTextInstructionsPart IPersistableModel<DecisionsInputTextInstructionsPart>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsInputTextInstructionsPart)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsInputTextInstructionsPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsInputTextInstructionsPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            if (Patch.Contains("$"u8))
            {
                // The root patch is written raw and the method returns before any typed property,
                // so Text and the base properties are not written.
                writer.WriteRawValue(Patch.GetJson("$"u8));
                return;
            }

            writer.WriteStartObject();
            JsonModelWriteCore(writer, options);
            writer.WriteEndObject();
        }

        protected override void JsonModelWriteCore(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTextInstructionsPart)} does not support writing '{format}' format.");
            }

            // Base properties are written first, then text, then the leftover patch entries last.
            base.JsonModelWriteCore(writer, options);
            // text is written even when Text is null, producing a JSON null.
            if (!Patch.Contains("$.text"u8))
            {
                writer.WritePropertyName("text"u8);
                writer.WriteStringValue(Text);
            }
            Patch.WriteTo(writer);
        }

        DecisionsInputTextInstructionsPart IJsonModel<DecisionsInputTextInstructionsPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsInputTextInstructionsPart)JsonModelCreateCore(ref reader, options);

        protected override DecisionsInstructionsPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputTextInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputTextInstructionsPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            // No source bytes exist on this path, so the patch starts on empty memory.
            return DeserializeDecisionsInputTextInstructionsPart(document.RootElement, null, options);
        }

        internal static DecisionsInputTextInstructionsPart DeserializeDecisionsInputTextInstructionsPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null part rather than an empty one.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            // A missing "type" or "text" leaves the kind at its default and the text null; no
            // property is required.
            DecisionsInstructionsPartKind kind = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string text = default;
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsInstructionsPartKind(prop.Value.GetString());
                    continue;
                }
                if (prop.NameEquals("text"u8))
                {
                    text = prop.Value.GetString();
                    continue;
                }
                // Each unrecognized property is stored under "$." plus its name, for example
                // "$.cache_hint" for a "cache_hint" property, holding its raw JSON value.
                patch.Set(new byte[] { (byte)'$', (byte)'.' }.Concat(Encoding.UTF8.GetBytes(prop.Name)).ToArray(), prop.Value.GetUtf8Bytes());
            }
            // The kind read from the JSON goes to the base, not the fixed InputText that the
            // public constructor uses.
            return new DecisionsInputTextInstructionsPart(kind, patch, text);
        }
    }
}
