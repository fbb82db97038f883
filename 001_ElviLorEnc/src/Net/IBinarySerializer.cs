/*
 * Joins serializer, encoder and decoder contracts, adding a size lookup per type.
 */
using System.Net.Http.Headers;

namespace ElviLor.Enc.Net;

public interface IBinarySerializer : ISerializer, IEncoder, IDecoder
{
    int Size(Type type);
} 
