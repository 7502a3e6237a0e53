using System;
using System.Linq;
using System.Text;

namespace ResearchUtilities.BinaryConverter
{
    public class BinaryHexConverter
    {
        #region Converter
        /// <summary>
        /// Takes hex value and returns binary string
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>binary string</returns>
        public static string DecodeHexToBinary(string hexString)
        {
            // Each hex character becomes exactly four bits, so leading zeros are kept. For
            // example, "A3" gives "10100011". A non-hex character throws FormatException.
            return string.Join(string.Empty,
                hexString.Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
        }

        /// <summary>
        /// Takes binary string and returns Hex string
        /// </summary>
        /// <param name="binaryString"></param>
        /// <returns>Hex String</returns>
        public static string EncodeBinaryToHex(string binaryString)
        {
            // Left-pads to a multiple of four without changing the value. For example, "101"
            // becomes "0101", which gives "5". The output is uppercase, and empty input gives an
            // empty string.
            if (binaryString.Length % 4 > 0)
            {
                var bsbuilder = new StringBuilder(binaryString);
                bsbuilder.Insert(0, "0", 4 - (binaryString.Length % 4));
                binaryString = bsbuilder.ToString();
            }

            return string.Join(string.Empty,
                Enumerable.Range(0, binaryString.Length / 4).Select(i => Convert.ToByte(binaryString.Substring(i * 4, 4), 2).ToString("X")));
        }

        #endregion
    }
}
