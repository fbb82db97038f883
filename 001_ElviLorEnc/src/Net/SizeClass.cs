/*
 * Internal three-way size grouping: Tiny 0, Small 1, Normal 2, by declaration order.
 */
namespace ElviLor.Enc.Net {
    enum SizeClass { Tiny, Small, Normal }
}
