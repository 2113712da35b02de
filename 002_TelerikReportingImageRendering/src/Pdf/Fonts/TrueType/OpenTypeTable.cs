/*
 * Base class for parsed font tables that may keep a copy of their raw bytes in data. Checksum adds
 * those bytes as big-endian 32-bit words, wrapping modulo 2^32, and is 0 when data is null.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal abstract class OpenTypeTable
	{
		protected byte[] data;

		protected int Length
		{
			get
			{
				return (this.data != null) ? this.data.Length : 0;
			}
		}

        public uint ReadULong(uint pos)
		{
            return (uint)(this.data[pos] << 24 | this.data[pos + 1] << 16 | this.data[pos + 2] << 8 | this.data[pos + 3]);
		}
		
        protected virtual uint Checksum
		{
			get
			{
				uint sum = 0;
				uint nlongs = 0;
				
				// The length is rounded up to a multiple of 4; a 12-byte table gives three words.
				int length = (this.Length+3) & ~3;

				// Iterate through looking at each longword.
				while (nlongs < length)
				{
					sum = unchecked(sum + this.ReadULong(nlongs));
					nlongs += 4;
				}

				return sum;
			}
		}

		protected virtual string Tag
        {
            get
            {
                return string.Empty;
            }
        }
	}
}
