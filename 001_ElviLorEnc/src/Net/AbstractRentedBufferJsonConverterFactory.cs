/*
 * Writes the readable part of any AbstractRentedBuffer<T> to JSON. CanConvert and CreateConverter
 * both walk base types to find the element type, and CreateConverter builds the matching Converter
 * by reflection. Byte buffers are written as base64, other buffers as arrays, and reading always
 * throws.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElviLor.Enc.Net;

/// <summary>
/// JSON form of the rented buffers: their readable elements (from ReaderIndex to WriterIndex),
/// as a base64 string for bytes and as an array otherwise. Buffers are not read back.
/// </summary>
public sealed class AbstractRentedBufferJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => ElementType(typeToConvert) is not null;

    /// <summary>
    /// Both type arguments are passed so that TBuffer satisfies the AbstractRentedBuffer&lt;T&gt;
    /// constraint.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter)Activator.CreateInstance(
            typeof(Converter<,>).MakeGenericType(typeToConvert, ElementType(typeToConvert)!))!;

    private static Type? ElementType(Type? type)
    {
        // Walking base types also finds non-generic subclasses of AbstractRentedBuffer<byte>; any
        // other type, or null, gives null.
        for (; type is not null; type = type.BaseType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AbstractRentedBuffer<>))
            {
                return type.GetGenericArguments()[0];
            }
        }

        return null;
    }

    private sealed class Converter<TBuffer, T> : JsonConverter<TBuffer>
        where TBuffer : AbstractRentedBuffer<T>
    {
        public override TBuffer Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => throw new NotSupportedException($"{typeToConvert.Name} cannot be deserialized.");

        public override void Write(Utf8JsonWriter writer, TBuffer value, JsonSerializerOptions options)
        {
            if (value is AbstractRentedBuffer<byte> bytes)
            {
                // Only the readable slice is written: 10 written bytes with ReaderIndex 4 give 6
                // bytes of base64.
                writer.WriteBase64StringValue(bytes.WrittenSpan[bytes.ReaderIndex..]);
                return;
            }

            // The slice is copied to an array and serialized with the same options.
            JsonSerializer.Serialize(writer, value.WrittenSpan[value.ReaderIndex..].ToArray(), options);
        }
    }
}
