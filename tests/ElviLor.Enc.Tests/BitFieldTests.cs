/*
 * Checks 16-bit fields packed from a high part and a low part with a low mask and a shift: 0x12,
 * 0x34, mask 0xFF and shift 8 give 0x1234. Both kinds cut an oversized low value to the mask when
 * built, and on later assignment UShortBitField masks it while the factory's field throws.
 */
using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Models;
using Xunit;

namespace ElviLor.Enc.Tests;

public class BitFieldTests
{
    [Fact]
    public void BitFieldsPackAndUnpackHighAndLowParts()
    {
        var field = BitFieldFactory.CreateUShort(0x12, 0x34, 0xFF, 8);
        Assert.Equal(0x1234, field.Source);
        field.High = 0x56;
        Assert.Equal((0x56, 0x34), (field.High, field.Low));

        var packed = new UShortBitField(0x12, 0x34, 0xFF, 8);
        Assert.Equal(0x1234, packed.Source);
        packed.Low = 0x78;
        Assert.Equal((0x12, 0x78), (packed.High, packed.Low));
    }

    [Fact]
    public void LowValuePastItsMaskNeverReachesTheHighPart()
    {
        var packed = new UShortBitField(0x12, 0x1FF, 0xFF, 8);
        Assert.Equal((0x12, 0xFF), (packed.High, packed.Low));
        packed.Low = 0x1AB;
        Assert.Equal((0x12, 0xAB), (packed.High, packed.Low));

        var field = BitFieldFactory.CreateUShort(0x12, 0x1FF, 0xFF, 8);
        Assert.Equal((0x12, 0xFF), (field.High, field.Low));
        Assert.Throws<ArgumentOutOfRangeException>(() => field.Low = 0x1AB);
    }
}
