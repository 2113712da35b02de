/*
 * Parses a font's DSIG table header and its list of signature entries from the FontProgram's
 * current cursor, so the caller must seek to the table first. Each SignatureEntry keeps only the
 * format, length and offset it read; its SignatureBlock is not read here and stays null until it
 * is assigned through the setter. The raw table bytes are not copied into data, so the inherited
 * Checksum for this table is 0.
 */
using System;
using System.Collections.Generic;

namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	internal class DigitalSignatureTable : OpenTypeTable
	{
		private uint ulVersion;
		private ushort usNumSigs;
		private ushort usFlag;
		private List<SignatureEntry> signatureEntries = new List<SignatureEntry>();

		public DigitalSignatureTable(FontProgram program)
		{
            this.Read(program);
		}

		internal void Read(FontProgram program)
		{
			try
			{
				this.ulVersion = program.ReadULong();
				this.usNumSigs = program.ReadUShort();
				this.usFlag = program.ReadUShort();
				
				// Entries follow the 8-byte header back to back, 12 bytes each, so two signatures
				// take the 24 bytes after it.
				for (int i = 0; i < usNumSigs; i++) 
				{
					SignatureEntry entry = new SignatureEntry();
					
                    entry.Read(program);
                    signatureEntries.Add(entry);
				}
			}
			catch (Exception e)
			{
			   throw e;
			}
		}

		public class SignatureEntry 
		{
			private uint ulFormat;
			private uint ulLength;
			private uint ulOffset;

			private SignatureBlock sigrantureBlock;

			public void Read(FontProgram program)
			{
				this.ulFormat = program.ReadULong();
				this.ulLength = program.ReadULong();
				this.ulOffset = program.ReadULong();
			}

			public uint UlFormat
			{
                get
                {
                    return this.ulFormat;
                }
			}

			public uint UlLength 
			{
                get
                {
                    return this.ulLength;
                }
			}

			public uint UlOffset
			{
                get
                {
                    return this.ulOffset;
                }
			}

			public SignatureBlock SigrantureBlock
            {
                get
                {
                    return this.sigrantureBlock;
                }
                set
                {
                    this.sigrantureBlock = value;
                }
            }
		}
		
		public class SignatureBlock 
		{
			private ushort usReserved1; // Reserved for Future Use; set to zero
			private ushort usReserved2; // Reserved for Future Use; set to zero
			private uint cbSignature;   // Length (in bytes) of the PKCS#7 packet in pbSignature
			private byte[] bSignature;  // PKCS#7 packet

			public void Read(FontProgram program) 
			{
				this.usReserved1 = program.ReadUShort();
				this.usReserved2 = program.ReadUShort();
				this.cbSignature = program.ReadULong();
                // Reads two reserved words, then the packet length, then exactly that many bytes,
                // which leaves the cursor just past the packet.
                this.bSignature = program.ReadBytes((int)this.cbSignature);
			}
		}

		protected override string Tag
        {
            get
            {
                return "DSIG";
            }
        }
	}
}
