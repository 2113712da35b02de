using System.Collections;
using System.Text;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Processing;

namespace ReportingExample
{
    /// <summary>
    /// Plays the report engine host for the PDF extension: processes the sample report with the
    /// stand-in host's step and writes the one document it renders to the given file.
    /// </summary>
    static class PdfExample
    {
        public static int Run(string pdfPath)
        {
            Report report = ProcessingBuilder.Build(new ReportLibrary.SampleReport());
            int documents = 0;
            using (FileStream file = File.Create(pdfPath))
            {
                CreateStream createStream = delegate (string name, string extension, Encoding encoding, string mimeType)
                {
                    documents++;
                    return file;
                };
                IRenderingExtension extension = new PdfReport();
                extension.Render(report, new Hashtable(), new Hashtable(), createStream, ProcessingBuilder.EvaluatePageExpressions);
            }
            Console.WriteLine(Path.GetFullPath(pdfPath));
            return 1 == documents ? 0 : 1;
        }
    }
}
