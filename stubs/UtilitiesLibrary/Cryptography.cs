// Stands in for the outside UtilitiesLibrary, which no registry serves: only the members that
// this project calls.
using System;

namespace UtilitiesLibrary.Data
{
    public static class Cryptography
    {
        /// <summary>
        /// Two hex digits a byte, in either case; anything else is a FormatException.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("A hex string needs two digits a byte.");
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((HexDigit(hex[2 * i]) << 4) | HexDigit(hex[2 * i + 1]));
            return bytes;
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new FormatException($"'{c}' is not a hex digit.");
        }
    }
}
