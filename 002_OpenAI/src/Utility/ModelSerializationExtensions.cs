using System;
using System.Buffers.Text;
using System.ClientModel.Primitives;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace OpenAI;

internal static class ModelSerializationExtensions
{
    internal static readonly JsonDocumentOptions JsonDocumentOptions = new JsonDocumentOptions { MaxDepth = 256 };

    internal static readonly ModelReaderWriterOptions WireOptions = new ModelReaderWriterOptions("W");

    /// <summary> The element's own JSON text, as UTF-8 bytes that outlive its document. </summary>
    public static BinaryData GetUtf8Bytes(this JsonElement element)
    {
        return new BinaryData(JsonMarshal.GetRawUtf8Value(element).ToArray());
    }

    /// <summary> Drops the leading "$" and "." of a JSON path: "$.content[2].text" gives "content[2].text". </summary>
    public static ReadOnlySpan<byte> SliceToStartOfPropertyName(this ReadOnlySpan<byte> jsonPath)
    {
        if (jsonPath.StartsWith("$"u8))
        {
            jsonPath = jsonPath.Slice(1);
        }
        if (jsonPath.StartsWith("."u8))
        {
            jsonPath = jsonPath.Slice(1);
        }
        return jsonPath;
    }

    /// <summary>
    /// Reads a leading "[n]"; <paramref name="bytesConsumed"/> is its length, so the rest of the
    /// path keeps its own "." or "[".
    /// </summary>
    public static bool TryGetIndex(this ReadOnlySpan<byte> indexSlice, out int index, out int bytesConsumed)
    {
        index = -1;
        bytesConsumed = 0;
        if (!indexSlice.StartsWith("["u8))
        {
            return false;
        }
        int end = indexSlice.IndexOf((byte)']');
        if (end < 2
            || !Utf8Parser.TryParse(indexSlice.Slice(1, end - 1), out int value, out int consumed)
            || consumed != end - 1
            || value < 0)
        {
            return false;
        }
        index = value;
        bytesConsumed = end + 1;
        return true;
    }

    public static void WriteObjectValue<T>(this Utf8JsonWriter writer, T value, ModelReaderWriterOptions? options = null)
    {
        switch (value)
        {
            case null:
                writer.WriteNullValue();
                break;
            case IJsonModel<T> jsonModel:
                jsonModel.Write(writer, options ?? WireOptions);
                break;
            default:
                throw new NotSupportedException($"Not supported type {value.GetType()}");
        }
    }
}
