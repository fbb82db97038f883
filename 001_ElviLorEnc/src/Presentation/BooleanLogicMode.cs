/*
 * Selects how boolean inputs combine: and, or, or exclusive or.
 */
namespace ElviLor.Enc.Presentation;

public enum BooleanLogicMode
{
    And,
    Or,
    Xor
}
