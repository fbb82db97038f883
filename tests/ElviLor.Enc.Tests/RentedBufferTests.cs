/*
 * Covers RentedBuffer and its views: appending at the write offset, the reader index and slicing,
 * growth and shrinking, and JSON serialization of the readable part. It also checks reference
 * counting, which returns the rented array to ArrayPool only on the last release.
 */
using System.Buffers;
using System.Text.Json;
using ElviLor.Enc.Net;
using Xunit;

namespace ElviLor.Enc.Tests;

public class RentedBufferTests
{
    /// <summary>
    /// Bytes 0, 1, 2 and so on, so each byte's value equals its index and a slice can be checked
    /// against the source array.
    /// </summary>
    private static byte[] Bytes(int count) => Enumerable.Range(0, count).Select(i => (byte)i).ToArray();

    // A type no other code pools, so the shared pool's per-thread slot is this test's alone.
    private readonly record struct Probe(int Value);

    [Fact]
    public void FrameArrivingInTwoPartsIsAccumulatedReadSlicedCountedAndSerialized()
    {
        var frame = Bytes(300);
        var accumulation = RentedBuffer.Create(200, zero: true);
        accumulation.WriteAtOffset(frame.AsMemory(0, 200));
        // Written at the offset after the first 200 bytes, so the 200-byte buffer has to grow to
        // hold all 300 bytes.
        accumulation.WriteAtOffset(frame.AsMemory(200));
        Assert.True(accumulation.SetReaderIndex(4));

        // Disposing the buffer made from the 4..10 slice leaves the accumulation's data intact, as
        // the asserts after the block show.
        using (var message = RentedBuffer.Create(accumulation[4..10]))
        {
            Assert.Equal(frame[4..10], message.WrittenMemory.ToArray());
        }
        Assert.Equal(frame[^1], accumulation[^1]);
        // The 300 bytes written, minus the reader index of 4, leave 296 readable bytes.
        Assert.Equal(296, accumulation.ReadableBytes);
        // Only the readable bytes, from index 4 onward, are serialized, as one Base64 JSON string.
        Assert.Equal($"\"{Convert.ToBase64String(frame, 4, 296)}\"", JsonSerializer.Serialize<object>(accumulation));

        // Retain raises the count from 1 to 2; Release drops it back to 1 and returns false;
        // Dispose then releases the last reference.
        Assert.Equal(2, accumulation.Retain());
        Assert.False(accumulation.Release());
        accumulation.Dispose();
        Assert.True(accumulation.IsDisposed);
        Assert.Equal(0, accumulation.ReferenceCount);
    }

    [Fact]
    public void GrowthKeepsDataShrinksAndFailsOnlyWhenResizeIsNotAllowed()
    {
        var buffer = RentedBuffer.Create<byte>(16);
        buffer.GetSpan(10)[..10].Fill(7);
        buffer.Advance(10);
        buffer.GetSpan(1000)[0] = 8;
        buffer.Advance(1);
        Assert.True(buffer.Capacity >= 1011);
        // After growth, Shrink lowers the capacity, and the 11 written bytes survive it.
        Assert.True(buffer.Shrink());
        Assert.Equal([7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 8], buffer.WrittenMemory.ToArray());

        var fixedBuffer = new WritableRentedBuffer<byte>(16, allowResize: false);
        // With resizing turned off, 17 bytes do not fit in 16 and Write throws instead of growing
        // the buffer.
        Assert.Throws<ArgumentException>(() => fixedBuffer.Write(Bytes(17)));
    }

    [Fact]
    public void WriteAtOffsetAppendsAfterWrittenDataWhateverTheReaderIndex()
    {
        var buffer = RentedBuffer.Create<byte>();
        buffer.Write(new byte[] { 1, 2, 3 });
        buffer.SetReaderIndex(1);

        buffer.WriteAtOffset(new byte[] { 9 });

        // The 9 lands after the three written bytes, not at the reader index of 1.
        Assert.Equal([1, 2, 3, 9], buffer.WrittenMemory.ToArray());
        Assert.Equal(1, buffer.ReaderIndex);
    }

    [Fact]
    public void ArrayGoesBackToThePoolOnlyWhenTheLastReferenceIsReleased()
    {
        var buffer = RentedBuffer.Create<Probe>(100);
        var array = buffer.ArraySegment.Array!;
        var view = buffer.AsReadOnly();

        buffer.Dispose();
        // The read-only view holds a second reference, so Dispose only drops the count to 1 and
        // the array stays rented.
        Assert.False(buffer.IsDisposed);

        Assert.True(view.Release());
        Assert.True(buffer.IsDisposed);
        // Renting the same length returns that very array, which shows the view's Release gave it
        // back to the pool.
        Assert.Same(array, ArrayPool<Probe>.Shared.Rent(array.Length));
    }
}
