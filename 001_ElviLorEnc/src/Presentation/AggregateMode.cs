/*
 * Selects how values are reduced: sum, average, minimum, maximum or count.
 */
namespace ElviLor.Enc.Presentation;

public enum AggregateMode
{
    Sum,
    Average,
    Min,
    Max,
    Count
} 
