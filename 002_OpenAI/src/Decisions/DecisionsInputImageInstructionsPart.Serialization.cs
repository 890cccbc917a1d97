/*
 * Converts an image instructions part to and from JSON, its only format: "W" resolves to "J", and
 * any other format throws a FormatException. Reading collects type, image_url and detail into
 * constructor arguments and saves every other property in the part's JsonPatch under a "$.name"
 * path. Writing emits the base members, then image_url and detail unless the patch holds those
 * paths, then the patch itself; a patch entry at "$" replaces the whole object. No patch paths are
 * routed to a nested object here.
 */
#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace OpenAI.Decisions
{
    public partial class DecisionsInputImageInstructionsPart : IJsonModel<DecisionsInputImageInstructionsPart>
    {
        /// <summary>
        /// Reads a whole payload and passes its bytes on, so the patch is built over them.
        /// </summary>
        protected override DecisionsInstructionsPart PersistableModelCreateCore(BinaryData data, ModelReaderWriterOptions options)
        {
            // GetFormatFromOptions returns "J", so "W" and "J" both read JSON and any other format
            // throws.
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        using JsonDocument document = JsonDocument.Parse(data, ModelSerializationExtensions.JsonDocumentOptions);
                        return DeserializeDecisionsInputImageInstructionsPart(document.RootElement, data, options);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputImageInstructionsPart)} does not support reading '{format}' format.");
            }
        }

        protected override BinaryData PersistableModelWriteCore(ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            switch (format)
            {
                case "J":
                    {
                        // Hands off to ModelReaderWriter with OpenAIContext.Default, which writes
                        // through the IJsonModel Write below.
                        return ModelReaderWriter.Write(this, options, OpenAIContext.Default);
                    }
                default:
                    throw new FormatException($"The model {nameof(DecisionsInputImageInstructionsPart)} does not support writing '{format}' format.");
            }
        }

        BinaryData IPersistableModel<DecisionsInputImageInstructionsPart>.Write(ModelReaderWriterOptions options) => PersistableModelWriteCore(options);

        /// <summary>
        /// The cast holds because the core method returns the deserializer's result, which is this
        /// type or null.
        /// </summary>
        DecisionsInputImageInstructionsPart IPersistableModel<DecisionsInputImageInstructionsPart>.Create(BinaryData data, ModelReaderWriterOptions options) => (DecisionsInputImageInstructionsPart)PersistableModelCreateCore(data, options);

        string IPersistableModel<DecisionsInputImageInstructionsPart>.GetFormatFromOptions(ModelReaderWriterOptions options) => "J";

        void IJsonModel<DecisionsInputImageInstructionsPart>.Write(Utf8JsonWriter writer, ModelReaderWriterOptions options)
        {
            // A patch entry at the root replaces the whole object, so the typed properties are not
            // written.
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
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputImageInstructionsPart)} does not support writing '{format}' format.");
            }

            // Base members come first, then image_url and detail, then the patch, inside the
            // object the caller opened.
            base.JsonModelWriteCore(writer, options);
            // Skipped when the patch holds this path, which leaves the key to the patch.
            if (!Patch.Contains("$.image_url"u8))
            {
                writer.WritePropertyName("image_url"u8);
                // A null ImageUri is written as a JSON null.
                writer.WriteStringValue(ImageUri);
            }
            // Detail appears only when it is set and the patch does not override it.
            if (Optional.IsDefined(ImageDetailLevel) && !Patch.Contains("$.detail"u8))
            {
                writer.WritePropertyName("detail"u8);
                writer.WriteStringValue(ImageDetailLevel.Value.ToString());
            }
            // Appends the patch's entries, including unknown properties kept from an earlier read.
            Patch.WriteTo(writer);
        }

        DecisionsInputImageInstructionsPart IJsonModel<DecisionsInputImageInstructionsPart>.Create(ref Utf8JsonReader reader, ModelReaderWriterOptions options) => (DecisionsInputImageInstructionsPart)JsonModelCreateCore(ref reader, options);

        /// <summary>
        /// Parses only the reader's current value. There is no raw payload, so null is passed and
        /// the patch starts over empty memory.
        /// </summary>
        protected override DecisionsInstructionsPart JsonModelCreateCore(ref Utf8JsonReader reader, ModelReaderWriterOptions options)
        {
            string format = options.Format == "W" ? ((IPersistableModel<DecisionsInputImageInstructionsPart>)this).GetFormatFromOptions(options) : options.Format;

            if (format != "J")
            {
                throw new FormatException($"The model {nameof(DecisionsInputImageInstructionsPart)} does not support reading '{format}' format.");
            }

            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            return DeserializeDecisionsInputImageInstructionsPart(document.RootElement, null, options);
        }

        internal static DecisionsInputImageInstructionsPart DeserializeDecisionsInputImageInstructionsPart(JsonElement element, BinaryData data, ModelReaderWriterOptions options)
        {
            // A JSON null yields a null part.
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            DecisionsInstructionsPartKind kind = default;
            JsonPatch patch = new JsonPatch(data is null ? ReadOnlyMemory<byte>.Empty : data.ToMemory());
            string imageUri = default;
            DecisionsImageDetailLevel? imageDetailLevel = default;
            // Names are matched in any order, a repeated name overwrites the earlier value, and
            // absent properties keep their defaults.
            foreach (var prop in element.EnumerateObject())
            {
                if (prop.NameEquals("type"u8))
                {
                    kind = new DecisionsInstructionsPartKind(prop.Value.GetString());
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
                // An unknown property such as "extra" is saved under "$.extra" with its raw JSON,
                // so a later write emits it again.
                patch.Set(new byte[] { (byte)'$', (byte)'.' }.Concat(Encoding.UTF8.GetBytes(prop.Name)).ToArray(), prop.Value.GetUtf8Bytes());
            }
            // The kind read from "type" is passed through as read, so it stays default when "type"
            // is absent.
            return new DecisionsInputImageInstructionsPart(kind, patch, imageUri, imageDetailLevel);
        }
    }
}
