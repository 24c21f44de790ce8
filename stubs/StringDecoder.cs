// Stand-in for the obfuscator's string decoder. The project's own strings stay hidden: every id
// gives the placeholder "s" + id + "_0", and no string is decoded. ComputeHash hides no text and
// returns the MD5 digest of its input, which every caller reads as 16 bytes.
using System.Security.Cryptography;

namespace StringDecoder
{
    internal static class DecodingProvider
    {
        internal static string Decode(int id)
        {
            return "s" + id + "_0";
        }

        internal static string DecodeString(int id)
        {
            return Decode(id);
        }

        internal static byte[] ComputeHash(byte[] data)
        {
            return MD5.HashData(data);
        }
    }
}
