/*
 * Holds a DecoderResult that can be read and set.
 */
namespace ElviLor.Enc.Net;

public interface IDecoderResultProvider
{
    DecoderResult Result { get; set; }
}
