namespace ElviLor.Enc.Presentation;

/// <summary>
/// Defines a set of conditions that can be used to compare values.
/// </summary>
public enum ComparisonCondition
{
    /// <summary>
    /// Returns <see langword="true"/> if two values are equal.
    /// </summary>
    Equal = 0,

    /// <summary>
    /// Returns <see langword="true"/> if two values are not equal.
    /// </summary>
    NotEqual,

    /// <summary>
    /// Returns <see langword="true"/> if left operand values are less than right operand values.
    /// </summary>
    LessThan,

    /// <summary>
    /// Returns <see langword="true"/> if left operand values are less than or equal right operand values.
    /// </summary>
    LessThanOrEqual,

    /// <summary>
    /// Returns <see langword="true"/> if left operand values are greater than right operand values.
    /// </summary>
    GreaterThan,

    /// <summary>
    /// Returns <see langword="true"/> if left operand values are greater than or equal right operand values.
    /// </summary>
    GreaterThanOrEqual,
}
