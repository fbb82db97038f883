// The library uses DotNetty's buffer, time and decoder-result types by their plain names.
global using IByteBuffer = DotNetty.Buffers.IByteBuffer;
global using IByteBufferAllocator = DotNetty.Buffers.IByteBufferAllocator;
global using ByteBufferUtil = DotNetty.Buffers.ByteBufferUtil;
global using PreciseTimeSpan = DotNetty.Common.PreciseTimeSpan;
global using DecoderResult = DotNetty.Codecs.DecoderResult;
