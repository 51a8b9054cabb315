using System;
using System.Text;

namespace ncPODNamespace {
  /// <summary>
  /// Provides a byte array with a little-endian stream of integers in to and out of the byte array.
  /// </summary>
  /// <remarks>
  /// All integer methods treats ints as unsigned (positive integers) whenever possible so that u and
  /// non-u AVR code platforms work correctly.
  /// AVR (Arduino, for example) treats a non-suffixed literal as signed.  This is the root cause of
  /// our USB buffers being signed bytes long ago.  Since we've paid the u-based math "tax" to support AVR,
  /// we should also treat our USB buffers as unsigned so that higher layers don't have to "call attention"
  /// to which data are expected to be positive integers.
  /// </remarks>
  public class Buffer {

      protected byte[] byteArray;

      protected int streamPointer;

    internal Buffer(int length) {
        byteArray = new byte[length];

      // Redundant with the default zeroing of a new array, but harmless.
      for (int ix = 0; ix < Length; ix++) {
          byteArray[ix] = 0;
      }
      streamPointer = 0;
    }

    /// <summary>
    /// Each char is cut down to its low byte, so characters above 0xFF lose their high bits. Input
    /// longer than the buffer throws, and bytes past the end of the input keep their old values.
    /// </summary>
    internal void fromString(string input) {
      char[] ca = input.ToCharArray();
      for (int ix = 0; ix < ca.Length; ix++) {
          byteArray[ix] = (byte)ca[ix];
      }
    }

    internal string asString() {
      StringBuilder sb = new StringBuilder();
      // Converts the whole buffer to text, including any trailing zero bytes, not just the part
      // written so far.
      for (int ix = 0; ix < Length; ix++) {
        sb.Append((char)byteArray[ix]);
      }
      return sb.ToString();
    }

    public byte[] ByteArray {
      get {
        return byteArray;
      }
    }

    internal int Length {
      get {
        return byteArray.Length;
      }
    }

    /// <summary>
    /// Full means the stream pointer sits exactly at the end of the array; writing past the end
    /// throws rather than moving the pointer further.
    /// </summary>
    internal bool Full {
      get {
        return streamPointer == Length;
      }
    }

    internal bool Empty {
      get {
        return streamPointer == 0;
      }
    }

    internal void resetStream() {
      streamPointer = 0;
    }

    public void add(byte value) {
      put(streamPointer, value);
      streamPointer++;
    }

    // SAIL uses int8 for the shortest move times, so ToFloat implicitly sign extends when
    // coercing from int8 to float.
    public void add(sbyte value) {
      put(streamPointer, value);
      streamPointer++;
    }

    public void add(ushort value) {
      put(streamPointer, value);
      streamPointer += 2;
    }

    public void add(short value) {
      put(streamPointer, value);
      streamPointer += 2;
    }

    public void add24(uint value) {
      put24(streamPointer, value);
      streamPointer += 3;
    }

    public void add(uint value) {
      put(streamPointer, value);
      streamPointer += 4;
    }

    // Treat SAIL ints as signed.
    public void add(int value) {
      put(streamPointer, value);
      streamPointer += 4;
    }

    public byte getByte() {
      byte value = getByte(streamPointer);
      streamPointer++;
      return value;
    }

    public short getInt16() {
      short value = getInt16(streamPointer);
      streamPointer += 2;
      return value;
    }

    public ushort getUInt16() {
      ushort value = getUInt16(streamPointer);
      streamPointer += 2;
      return value;
    }

    public int getInt32() {
      int value = getInt32(streamPointer);
      streamPointer += 4;
      return value;
    }

    public uint getUInt32() {
      uint value = getUInt32(streamPointer);
      streamPointer += 4;
      return value;
    }

    internal byte getByte(int index) {
      return byteArray[index];
    }

    internal void put(int index, sbyte value) {
      byteArray[index] = (byte)value;
    }

    internal void put(int index, byte value) {
      byteArray[index] = value;
    }

    /// <summary>
    /// The unsigned overloads reuse the signed writers by casting. The bit pattern is unchanged, so
    /// the bytes written are the same.
    /// </summary>
    internal void put(int index, ushort value) {
      put(index, (short)value);
    }

    internal void put24(int index, uint value) {
      put24(index, (int)value);
    }

    internal void put(int index, uint value) {
      put(index, (int)value);
    }

    internal ushort getUInt16(int index) {
      return (ushort)getInt16( index);
    }

    internal uint getUInt24(int index) {
      return (uint)getInt24( index);
    }

    internal uint getUInt32(int index) {
      return (uint)getInt32( index);
    }

    internal virtual short getInt16(int index) {
      // Only the top byte is cast to sbyte so the sign extends, for example bytes 0xFF 0xFF give
      // -1 while 0xFF 0x7F give 32767.
      int value = (byteArray[index]) + (((sbyte)byteArray[index + 1]) << BitsPer.BYTE);
      return (short)value;
    }

    internal virtual int getInt24(int index) {
      // Returns a sign-extended 24-bit value, for example bytes 00 00 80 give -8388608. getUInt24
      // casts this to uint, so negative values become large numbers.
      return (byteArray[index]) + (byteArray[index + 1] << BitsPer.BYTE) +
        (((sbyte)byteArray[index + 2]) << (2 * BitsPer.BYTE));
    }

    internal virtual int getInt32(int index) {
      return (byteArray[index]) + (byteArray[index + 1] << BitsPer.BYTE) +
        (byteArray[index + 2] << (2 * BitsPer.BYTE)) +
        (((sbyte)byteArray[index + 3]) << (3 * BitsPer.BYTE));
    }

    internal virtual void put(int index, short value) {
      put2Bytes(index, (byte)(value), (byte)(value >> BitsPer.BYTE));
    }

    internal virtual void put24(int index, int value) {
      put3Bytes(index, (byte)(value), (byte)(value >> BitsPer.BYTE),
          (byte)(value >> (2 * BitsPer.BYTE)));
    }

    internal virtual void put(int index, int value) {
      put4Bytes(index, (byte)(value), (byte)(value >> BitsPer.BYTE),
          (byte)(value >> (2 * BitsPer.BYTE)),
          (byte)(value >> (3 * BitsPer.BYTE)));
    }

    /// <summary>
    /// The low byte goes at the lower index (little-endian). ReversedBuffer overrides these helpers
    /// to write big-endian.
    /// </summary>
    protected virtual void put2Bytes(int index, byte byte0, byte byte1) {
      byteArray[index] = byte0;
      byteArray[index + 1] = byte1;
    }

    protected virtual void put3Bytes(int index, byte byte0, byte byte1, byte byte2) {
      byteArray[index++] = byte0;
      byteArray[index++] = byte1;
      byteArray[index++] = byte2;
    }

    protected virtual void put4Bytes(int index, byte byte0, byte byte1, byte byte2, byte byte3) {
      byteArray[index++] = byte0;
      byteArray[index++] = byte1;
      byteArray[index++] = byte2;
      byteArray[index++] = byte3;
    }
  }

  /// <summary>
  /// Big-endian version: the most significant byte comes first, and that first byte carries the
  /// sign when reading.
  /// </summary>
  public class ReversedBuffer : Buffer {
    // It'll be easier to copy this entire set of functions if they pass up to super
    // functions that reverse the byte argument ordering.

    public ReversedBuffer(int length)
      : base(length) {
    }

    internal override short getInt16(int index) {
      int value = (byteArray[index + 1]) + (((sbyte)byteArray[index]) << BitsPer.BYTE);

      return (short)value;
    }

    internal override int getInt24(int index) {
      return (byteArray[index + 2]) + (byteArray[index + 1] << BitsPer.BYTE) +
        (((sbyte)byteArray[index]) << (2 * BitsPer.BYTE));
    }

    internal override int getInt32(int index) {
      return (byteArray[index + 3]) + (byteArray[index + 2] << BitsPer.BYTE) +
        (byteArray[index + 1] << (2 * BitsPer.BYTE)) +
        (((sbyte)byteArray[index]) << (3 * BitsPer.BYTE));
    }

    protected override void put2Bytes(int index, byte byte0, byte byte1) {
      byteArray[index + 1] = byte0;
      byteArray[index] = byte1;
    }

    protected override void put3Bytes(int index, byte byte0, byte byte1, byte byte2) {
      byteArray[index + 2] = byte0;
      byteArray[index + 1] = byte1;
      byteArray[index] = byte2;
    }

    protected override void put4Bytes(int index, byte byte0, byte byte1, byte byte2, byte byte3) {
      byteArray[index + 3] = byte0;
      byteArray[index + 2] = byte1;
      byteArray[index + 1] = byte2;
      byteArray[index] = byte3;
    }
  }
}
