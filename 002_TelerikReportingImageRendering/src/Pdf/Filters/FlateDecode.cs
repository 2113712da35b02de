/*
 * Compresses and decompresses byte arrays with the bundled SharpZipLib deflate coder, using
 * zlib-wrapped data in both directions. Each call builds its own streams, so no state is kept
 * between calls.
 */
using System.IO;
using Telerik.Reporting.ImageRendering.Pdf.SharpZipLib.Zip.Compression;
using Telerik.Reporting.ImageRendering.Pdf.SharpZipLib.Zip.Compression.Streams;

namespace Telerik.Reporting.ImageRendering.Pdf.Filters
{
    internal class FlateDecode : Filter
    {
        public override byte[] Encode(byte[] data)
        {
            MemoryStream outputStream = new MemoryStream();
            // The false flag keeps the zlib header and checksum trailer around the deflate data.
            DeflaterOutputStream deflateStream = new DeflaterOutputStream(outputStream, new Deflater(Deflater.DEFAULT_COMPRESSION, false));

            deflateStream.Write(data, 0, data.Length);
            // Finish writes the remaining compressed data and the trailer without closing
            // outputStream.
            deflateStream.Finish();

            // GetBuffer returns the whole internal buffer, so its capacity is first cut to the
            // written length to leave no unused bytes at the end.
            outputStream.Capacity = (int)outputStream.Length;
            return outputStream.GetBuffer();
        }

        public override byte[] Decode(byte[] data, FilterParms parms)
        {
            MemoryStream stream = new MemoryStream(data);
            MemoryStream outputStream = new MemoryStream();
            InflaterInputStream inflaterStream = new InflaterInputStream(stream, new Inflater(false));

            int length;
            // The inflated data is drained in 32 KB chunks until Read returns 0.
            byte[] buffer = new byte[32768];

            do
            {
                length = inflaterStream.Read(buffer, 0, buffer.Length);

                if (length > 0)
                {
                    outputStream.Write(buffer, 0, length);
                }
            } while (length > 0);

            inflaterStream.Close();
            outputStream.Flush();
            if (outputStream.Length >= 0)
            {
                outputStream.Capacity = (int)outputStream.Length;
                return outputStream.GetBuffer();
            }

            return null;
        }
    }
}
