/*
 * Reads the 12-byte offset table at the start of the font bytes and keeps a copy of those bytes in
 * data for the inherited Checksum. FontProgram.LoadTables builds it first and passes NumTables to
 * TableDirectory.
 */
using System;

namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal class OffsetTable : OpenTypeTable
	{
        private ushort majorVersion;
        private ushort minorVersion;

        private string sfntVersion;
        private ushort numTables;
        private ushort searchRange;
        private ushort entrySelector;
        private ushort rangeShift;

        public OffsetTable(FontProgram program)
		{
			// The offset table is 12 bytes long.
			this.data = new byte[12];

			// A font shorter than 12 bytes makes this copy throw before anything is read.
			Array.Copy(program.Bytes, 0, this.data, 0, 12);

			this.Read(program);
		}

		private void Read(FontProgram program)
		{
			try
			{
				// Reading always restarts at byte 0, whatever the cursor was, and ends with the
				// cursor at 12, where the directory begins.
				program.Seek(0);
				this.majorVersion = program.ReadUShort();
                this.minorVersion = program.ReadUShort();
                // The two version halves are joined as decimal text, so 00 01 00 00 gives "1.0".
                this.sfntVersion = this.majorVersion+"."+this.minorVersion;
				// This count sets how many 16-byte directory records TableDirectory reads.
				this.numTables = program.ReadUShort();
				this.searchRange = program.ReadUShort();
				this.entrySelector = program.ReadUShort();
				this.rangeShift = program.ReadUShort();
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		protected override string Tag
		{
            get
            {
                return "OffsetTable";
            }
        }

        public ushort MajorVersion 
        { 
            get 
            { 
                return this.majorVersion; 
            } 
        }

        public ushort MinorVersion 
        { 
            get 
            { 
                return this.minorVersion; 
            } 
        }

        public string SfntVersion
        { 
            get
            { 
                return this.sfntVersion;
            } 
        }

        public ushort NumTables
        {
            get
            {
                return this.numTables;
            }
        }

        public ushort SearchRange
        {
            get
            {
                return this.searchRange;
            }
        }

        public ushort EntrySelector
        {
            get
            {
                return this.entrySelector;
            }
        }

        public ushort RangeShift
        {
            get
            {
                return this.rangeShift;
            }
        }
    }
}
