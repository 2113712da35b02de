/*
 * Converts bytes to and from pairs of ASCII hexadecimal digits, one pair per byte with the high
 * nibble first. Encode writes uppercase digits with no separators or end marker. Decode strips
 * white space first, pads an odd count of digits, and accepts letters in either case.
 */
using System;

namespace Telerik.Reporting.ImageRendering.Pdf.Filters
{
    internal class ASCIIHexDecode : Filter
    {
        public override byte[] Encode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            int length = data.Length;
            // Each input byte becomes exactly two output digits.
            byte[] outdata = new byte[2*length];

            for (int i = 0, n = 0; i < length; i++)
            {
                byte b = data[i];

                // Nibbles 0-9 add 48 to give '0'-'9', and 10-15 add 55 to give 'A'-'F'; for
                // example 0x3C gives 3 + 48 = '3' and 12 + 55 = 67, 'C'.
                outdata[n++] = (byte)((b >> 4) + ((b >> 4 < 10) ? 48 : 55));
                outdata[n++] = (byte)((b & 15) + (((b & 15) < 10) ? 48 : 55));
            }

            return outdata;
        }

        public override byte[] Decode(byte[] data, FilterParms parms)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            data = RemoveWhiteSpace(data);
            int length = data.Length;

            if (length % 2 == 1)
            {
                length++;

                byte[] odata = data;
                data = new byte[length];
                odata.CopyTo(data, 0);
                // A missing last digit is read as '0'.
                data[length - 1] = 48;
            }

            // Two digits make one byte, so five digits padded to six give three bytes.
            length = length >> 1;
            byte[] outdata = new byte[length];

            for (int i = 0, j = 0; i < length; i++)
            {
                byte b1 = data[j++];
                byte b2 = data[j++];

                // Digits above '9' (57) are read as letters of either case (the 32 bit is cleared
                // first), so "3C" and "3c" give 3 * 16 + 12 = 60.
                outdata[i] = (byte)(((b1 > 57) ? (b1 & 0xDF) - 55 : b1 - 48) * 16 + ((b2 > 57) ? (b2 & 0xDF) - 55 : b2 - 48));
            }

            return outdata;
        }
    }
}
