/*
 * Holds one 16-byte table-directory record, read big-endian from the font cursor: a 4-character
 * tag, then the checksum, offset and length. FontProgram.Seek(string) matches the tag and moves
 * the cursor to Offset, counted from the start of the font bytes.
 */
namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal class DirectoryEntry
	{
		private string tag;
		private uint checkSum;
		private uint offset;
		private uint length;

		public void Read(FontProgram program)
		{
			this.tag = program.ReadTag();
			this.checkSum = program.ReadULong();
			this.offset = program.ReadULong();
			this.length = program.ReadULong();
		}

		#region Properties

		public string Tag
		{
            get
            {
                return this.tag;
            }
		}

		public uint CheckSum
		{
            get
            {
                return this.checkSum;
            }
		}

		public uint Offset
		{
            get
            {
                return this.offset;
            }
		}

		public uint Length
		{
            get
            {
                return this.length;
            }
		}
		#endregion
	}
}
