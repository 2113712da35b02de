/*
 * Reads the table directory that follows the 12-byte offset table, one 16-byte DirectoryEntry per
 * table, and keeps those raw bytes in data for the inherited Checksum. FontProgram.Seek(string)
 * searches the resulting list.
 */
using System;
using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal class TableDirectory : OpenTypeTable
	{
		private List<DirectoryEntry> directoryEntries = new List<DirectoryEntry>();

		public TableDirectory(FontProgram program, int numberOfTables)
		{
			this.data = new byte[numberOfTables * 16];
			// With 10 tables this copies the 160 bytes at positions 12 through 171.
			Array.Copy(program.Bytes, 12, this.data, 0, numberOfTables * 16);

			this.Read(program, numberOfTables);
		}

		internal void Read(FontProgram program, int numberOfTables)
		{
            try
            {
                // Entries are read in file order from byte 12, which leaves the cursor just past
                // the last one.
                program.Seek(12);

                for (int i = 0; i < numberOfTables; i++)
                {
                    DirectoryEntry entry = new DirectoryEntry();

                    entry.Read(program);
                    this.directoryEntries.Add(entry);
                }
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
                return "TableDirectory";
            }
        }

        public List<DirectoryEntry> DirectoryEntries
        {
            get
            {
                return this.directoryEntries;
            }
        }
	}
}
