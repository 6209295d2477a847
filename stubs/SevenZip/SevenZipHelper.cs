// Stand-in for the LZMA SDK's SevenZipHelper (namespace SevenZip) as Unity projects carry it: Decompress reads
// 5 bytes of LZMA properties, the unpacked length as 8 little-endian bytes, then the raw LZMA stream. The
// decoding itself is done by the SharpCompress package's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public static class SevenZipHelper
    {
        public static byte[] Decompress(byte[] inputBytes)
        {
            var properties = new byte[5];
            Array.Copy(inputBytes, 0, properties, 0, 5);
            long outSize = BitConverter.ToInt64(inputBytes, 5);
            var input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13);
            var output = new MemoryStream();
            using (var lzma = LzmaStream.Create(properties, input, input.Length, outSize, false))
                lzma.CopyTo(output);
            return output.ToArray();
        }
    }
}
