using System;

namespace Torvadex.MiscUtil.Conversion
{
  /// <summary>
  /// Equivalent of System.BitConverter, but with either endianness.
  /// </summary>
  public sealed class LittleEndianBitConverter : EndianBitConverter
  {
    /// <summary>
    /// Indicates the byte order ("endianness") in which data is converted using this class.
    /// </summary>
    public sealed override bool IsLittleEndian()
    {
      return true;
    }

    /// <summary>
    /// Indicates the byte order ("endianness") in which data is converted using this class.
    /// </summary>
    public sealed override Endianness Endianness
    {
      get
      {
        return Endianness.LittleEndian;
      }
    }

    /// <summary>
    /// Copies the specified number bytes from value to buffer, starting at index.
    /// </summary>
    /// <param name="value">The value to copy</param>
    /// <param name="bytes">The number of significant bytes in the value</param>
    /// <param name="buffer">The byte array to copy the bytes into</param>
    /// <param name="index">The first index into the array to copy the bytes into</param>
    protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
    {
      for (int i=0; i < bytes; i++)
      {
        // The lowest byte is written first, so 0x0102 with bytes set to 2 gives buffer[index]=0x02
        // and buffer[index+1]=0x01.
        buffer[i+index] = unchecked((byte)(value&0xff));
        value >>= 8;
      }
    }

    /// <summary>
    /// Returns a value built from the specified number of bytes from the given buffer,
    /// starting at index.
    /// </summary>
    /// <param name="buffer">The data in byte array format</param>
    /// <param name="startIndex">The first index to use</param>
    /// <param name="bytesToConvert">The number of bytes to use in the conversion</param>
    /// <returns>The value, built from the given bytes</returns>
    protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
    {
      long ret=0;
      for (int i=0; i < bytesToConvert; i++)
      {
        // The buffer is read from its last byte back to the first, so bytes 02 01 give 0x0102.
        // More than 8 bytes would shift the early bytes out of the result.
        ret = unchecked((ret << 8) | buffer[startIndex+bytesToConvert-1-i]);
      }
      return ret;
    }
  }
}
