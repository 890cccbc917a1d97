/*
 * Turns one JSON property of a decision item into a list of parts. It accepts either a single
 * shorthand value or an array whose elements must all be JSON objects. Any other shape raises
 * JsonException naming the property and the kind found.
 */
using System;
using System.Collections.Generic;
using System.ClientModel.Primitives;
using System.Text.Json;

namespace OpenAI.Decisions;

internal static class DecisionsSerializationHelpers
{
    internal static IList<T> DeserializeTextOrParts<T>(
        JsonProperty property,
        Func<string, T> createTextPart,
        Func<JsonElement, BinaryData, ModelReaderWriterOptions, T> deserializePart,
        ModelReaderWriterOptions options)
    {
        // A bare string becomes a one-element list built by the caller's text factory; for
        // example, "content":"Hi" yields one text part holding "Hi".
        if (property.Value.ValueKind == JsonValueKind.String)
        {
            return new List<T>(1) { createTextPart(property.Value.GetString()) };
        }
        // Nulls, numbers, booleans and single objects are rejected here, so a JSON null value
        // throws instead of giving an empty list.
        if (property.Value.ValueKind != JsonValueKind.Array)
        {
            throw new JsonException($"Expected decision {property.Name} to be a string or an array but found {property.Value.ValueKind}.");
        }
        List<T> parts = new List<T>();
        foreach (var item in property.Value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                throw new JsonException($"Expected decision {property.Name} array elements to be objects but found {item.ValueKind}.");
            }
            // Each element is passed to the caller's deserializer with its own raw bytes, and an
            // empty array returns an empty list.
            parts.Add(deserializePart(item, item.GetUtf8Bytes(), options));
        }
        return parts;
    }

    /// <summary>
    /// A single object is wrapped as a one-element list, and every part is kept as raw UTF-8 JSON
    /// bytes without being parsed into a model.
    /// </summary>
    internal static IList<BinaryData> DeserializeJsonObjects(JsonProperty property)
    {
        if (property.Value.ValueKind == JsonValueKind.Object)
        {
            return new List<BinaryData>(1) { BinaryData.FromBytes(property.Value.GetUtf8Bytes()) };
        }
        if (property.Value.ValueKind != JsonValueKind.Array)
        {
            throw new JsonException($"Expected decision {property.Name} to be an object or an array of objects but found {property.Value.ValueKind}.");
        }
        List<BinaryData> parts = new List<BinaryData>();
        foreach (var item in property.Value.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                throw new JsonException($"Expected decision {property.Name} array elements to be objects but found {item.ValueKind}.");
            }
            parts.Add(BinaryData.FromBytes(item.GetUtf8Bytes()));
        }
        return parts;
    }
}
