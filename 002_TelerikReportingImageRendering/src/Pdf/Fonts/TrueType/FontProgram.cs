/*
 * Loads a GDI font's complete font file into memory and reads it as big-endian TrueType data
 * through one shared cursor. The constructor fetches the bytes, then LoadTables parses the offset
 * table at byte 0, the directory at byte 12, and each known table the directory lists. Every Read
 * method reads at the cursor and advances it, and each table object reads from wherever the cursor
 * stands, so a tag Seek has to come right before it. Tables missing from the directory leave their
 * fields null.
 */
using System;
using Telerik.Reporting.ImageRendering.Pdf.Native;

namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal class FontProgram
	{
		private byte[] bytes;
		/// <summary>
		/// Byte index of the next read, shared by all readers and table constructors.
		/// </summary>
		private int pos;

        /* TrueType tables */
        private OffsetTable offsetTable;
        private TableDirectory tableDirectory;
        
        internal CMapTable cmap;
        internal MaximumProfileTable maxp;
        internal FontHeaderTable head;
        internal HorizontalHeaderTable hhea;
        internal HorizontalMetricsTable hmtx;
        internal OS2Table os2;
        internal PostScriptTable post;

		public FontProgram(System.Drawing.Font font)
		{
			IntPtr fontHandle = font.ToHfont();
			IntPtr dc = NativeMethods.GetDC(IntPtr.Zero);
			IntPtr oldFont = NativeMethods.SelectObject(dc, fontHandle);
			
			// Table 0 asks GetFontData for the whole font file rather than one table; the first
			// call, with no buffer, returns the size to allocate.
			const uint dwTable = 0;
			int dataSize = NativeMethods.GetFontData(dc, dwTable, 0, null, 0);
            this.bytes = new byte[dataSize];
			NativeMethods.GetFontData(dc, dwTable, 0, this.bytes, this.bytes.Length);

			// The previous font is restored before the DC is released, and the font handle that
			// ToHfont created is deleted.
			NativeMethods.SelectObject(dc, oldFont);
			NativeMethods.ReleaseDC(IntPtr.Zero, dc);
			NativeMethods.DeleteObject(fontHandle);

            this.LoadTables();
		}

		public byte[] Bytes
		{
			get
			{
				return this.bytes;
			}
		}

        internal void LoadTables()
        {
            try
            {
                // The offset table must be read first because it supplies the table count, and
                // Seek(string) only works once tableDirectory exists.
                offsetTable = new OffsetTable(this);
                tableDirectory = new TableDirectory(this, this.offsetTable.NumTables);

                if (this.Seek("cmap") != -1)
                {
                    this.cmap = new CMapTable(this);
                }

                if (this.Seek("cmap") != -1)
                {
                    this.cmap = new CMapTable(this);
                }
                
                if (this.Seek("maxp") != -1)
                {
                    this.maxp = new MaximumProfileTable(this);
                }

                if (this.Seek("head") != -1)
                {
                    this.head = new FontHeaderTable(this);
                }

                if (this.Seek("hhea") != -1)
                {
                    this.hhea = new HorizontalHeaderTable(this);
                }

                if (this.Seek("hmtx") != -1)
                {
                    this.hmtx = new HorizontalMetricsTable(this);
                }

                if (this.Seek("OS/2") != -1)
                {
                    this.os2 = new OS2Table(this);
                }

                if (this.Seek("post") != -1)
                {
                    this.post = new PostScriptTable(this);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

		#region Position

		public int Seek(int position)
		{
			this.pos = position;
			return this.pos;
		}

		public int SeekOffset(int offset)
		{
			this.pos += offset;
			return this.pos;
		}

		public int Position
		{
			get
			{
				return this.pos;
			}
		}

        /// <summary>
        /// Moves the cursor to the offset of the first entry whose tag matches exactly and returns
        /// that offset; returns -1 and leaves the cursor unchanged when no entry matches.
        /// </summary>
        public int Seek(string tag)
        {
            foreach (DirectoryEntry entry in this.tableDirectory.DirectoryEntries)
            {
                if (entry.Tag == tag)
                {
                    return this.Seek((int)entry.Offset);
                }
            }

            return -1;
        }
		#endregion

		#region Read

		public byte ReadByte()
		{
			return this.bytes[pos++];
		}

		/// <summary>
		/// Reads two bytes, high byte first; for example FF FE reads as 0xFFFE, which the short
		/// cast turns into -2. The cursor moves before the bytes are indexed, so a read past the
		/// end still advances it before throwing.
		/// </summary>
		public short ReadShort()
		{
			int ofs = this.pos;
			this.pos += sizeof(short);

			return (short)(this.bytes[ofs] << 8 | this.bytes[ofs+1]);
		}

		public ushort ReadUShort()
		{
			int ofs = this.pos;
			this.pos += sizeof(ushort);

			return (ushort)(this.bytes[ofs] << 8 | this.bytes[ofs+1]);
		}

		public int ReadLong()
		{
			int ofs = this.pos;
			this.pos += sizeof(int);

            return (this.bytes[ofs] << 24 | this.bytes[ofs + 1] << 16 | this.bytes[ofs + 2] << 8 | this.bytes[ofs + 3]);
		}

		public uint ReadULong()
		{
			int ofs = this.pos;
			this.pos += sizeof(uint);

            return (uint)(this.bytes[ofs] << 24 | this.bytes[ofs + 1] << 16 | this.bytes[ofs + 2] << 8 | this.bytes[ofs + 3]);
		}

		/// <summary>
		/// Returns the raw 16.16 fixed-point bits, so 00 01 80 00 gives 0x00018000, meaning 1.5
		/// once divided by 65536.
		/// </summary>
		public int ReadFixed()
		{
			int ofs = this.pos;
			this.pos += sizeof(int);

            return (this.bytes[ofs] << 24 | this.bytes[ofs + 1] << 16 | this.bytes[ofs + 2] << 8 | this.bytes[ofs + 3]);
		}

		public short ReadFWord()
		{
			int ofs = this.pos;
			this.pos += sizeof(short);

			return (short)(this.bytes[ofs] << 8 | this.bytes[ofs+1]);
		}

		public ushort ReadUFWord()
		{
			int ofs = this.pos;
			this.pos += sizeof(ushort);

			return (ushort)(this.bytes[ofs] << 8 | this.bytes[ofs+1]);
		}

		public long ReadLongDate()
		{
			int ofs = this.pos;
			this.pos += sizeof(long);

            // Each half is cast to uint before widening, so a top bit of 1 is not sign-extended
            // into the upper 32 bits of the long.
            long high = (uint)(this.bytes[ofs] << 24 | this.bytes[ofs + 1] << 16 | this.bytes[ofs + 2] << 8 | this.bytes[ofs + 3]);
            long low = (uint)(this.bytes[ofs + 4] << 24 | this.bytes[ofs + 5] << 16 | this.bytes[ofs + 6] << 8 | this.bytes[ofs + 7]);
            return high << 32 | low;
		}

		public string ReadString(int size)
		{
			char[] chars = new char[size];

			for (int i = 0; i < size; i++)
			{
				// Each byte maps to the char with the same code, so 0x41 gives 'A'.
				chars[i] = (char)this.bytes[pos++];
			}

			return new string(chars);
		}

		public byte[] ReadBytes(int size)
		{
			byte[] bytes = new byte[size];

			for (int i = 0; i < size; i++)
			{
				bytes[i] = this.bytes[pos++];
			}

			return bytes;
		}

		public string ReadTag()
		{
            return this.ReadString(4);
		}

		#endregion
	}
}
