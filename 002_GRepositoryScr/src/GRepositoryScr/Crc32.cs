using System;
using Ionic.Crc;

namespace GRepositories.Models
{
  /// <summary>
  /// The CRC-32 of zip files, computed block by block
  /// </summary>
  public class Crc32
  {
    private readonly CRC32 crc = new CRC32();

    /// <summary>
    /// Adds the first count bytes of buffer to the checksum
    /// </summary>
    public void CRC32_UpdateChecksum(Byte[] buffer, int count)
    {
      crc.SlurpBlock(buffer, 0, count);
    }

    /// <summary>
    /// The checksum of all the bytes added so far
    /// </summary>
    public UInt32 GetChecksum()
    {
      return (UInt32)crc.Crc32Result;
    }
  }
}
