/*
 * Comparison operators, numbered by order from Eq at 0 to GreaterEq at 4.
 */
namespace ElviLor.Enc.Presentation {
    public enum OpType { Eq, Less, LessEq, Greater, GreaterEq }
}
