namespace ElviLor.Enc.Net.Models;

/// <summary>
/// UInt16 bitfield structure
/// </summary>
public struct UShortBitField
{
    #region Public members

    /// <summary>
    /// Source value.
    /// </summary>
    public ushort Source { get; set; }

    /// <summary>
    /// Low value in the bitfield.
    /// </summary>
    public ushort Low
    {
        // Low keeps only the bits set in Mask. For example, Source 0x1234 with Mask 0xFF and Shift
        // 8 gives Low 0x34 and High 0x12.
        get => (ushort)(Source & Mask);
        set
        {
            // High is rebuilt from the current Source first, so writing Low leaves the high part
            // intact.
            var high = (ushort)(this.High << Shift);
            var low = (ushort)(value & Mask);
            Source = (ushort)(high | low);
        }
    }

    /// <summary>
    /// High value in the bitfield.
    /// </summary>
    public ushort High
    {
        get => (ushort)(Source >> Shift);
        set
        {
            var high = (ushort)(value << Shift);
            // Bits of value shifted past bit 15 are dropped by the ushort cast.
            Source = (ushort)(high | this.Low);
        }
    }

    /// <summary>
    /// Mask of the value.
    /// </summary>
    public int Mask { get; set; }

    /// <summary>
    /// Shift count of the value.
    /// </summary>
    public int Shift { get; set; }
    #endregion // Public members

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="source">Source value.</param>
    /// <param name="mask">Mask value.</param>
    /// <param name="shift">Shift value.</param>
    public UShortBitField(ushort source, int mask, int shift)
    {
        // A default struct has Mask and Shift both zero, so Low is always 0 and High equals
        // Source.
        this.Mask = mask;
        this.Shift = shift;
        this.Source = source;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="high">High value.</param>
    /// <param name="low">Low value.</param>
    /// <param name="mask">Mask value.</param>
    /// <param name="shift">Shift value.</param>
    public UShortBitField(ushort high, ushort low, int mask, int shift)
        : this((ushort)((high << shift) | (low & mask)), mask, shift) { }

    #endregion // Constructors
}
