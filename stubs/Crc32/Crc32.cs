// Stand-in for the Crc32 file-checksum helper used by DLC (global namespace); the CRC-32 comes from System.IO.Hashing.
using System.IO;

public class Crc32
{
    /// <summary>
    /// Standard CRC-32 of the stream's content, most significant byte first, so that its hex text
    /// reads as the usual checksum (e.g. "cbf43926" for "123456789").
    /// </summary>
    public static byte[] ComputeHash(Stream stream)
    {
        System.IO.Hashing.Crc32 crc = new System.IO.Hashing.Crc32();
        crc.Append(stream);
        uint value = crc.GetCurrentHashAsUInt32();
        return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }
}
