/*
 * Selects which of the two CDR encoding versions, XCDR1 or XCDR2, applies.
 */
namespace ElviLor.Enc.Net;

public enum CdrEncodingKind
{
    Xcdr1,
    Xcdr2
}
