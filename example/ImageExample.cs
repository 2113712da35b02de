using System.Collections;
using System.Text;
using Telerik.Reporting.ImageRendering;
using Telerik.Reporting.Processing;

namespace ReportingExample
{
    /// <summary>
    /// Plays the report engine host for the IMAGE extension: processes the sample report with the
    /// stand-in host's step, renders it as PNG pages at 96 dpi and writes one file a page.
    /// </summary>
    static class ImageExample
    {
        public static int Run(string outputFolder)
        {
            Directory.CreateDirectory(outputFolder);
            Report report = ProcessingBuilder.Build(new ReportLibrary.SampleReport());
            Hashtable deviceInfo = new Hashtable { { "OutputFormat", "PNG" }, { "DpiX", 96 } };
            List<FileStream> streams = new List<FileStream>();
            try
            {
                CreateStream createStream = delegate (string name, string extension, Encoding encoding, string mimeType)
                {
                    FileStream stream = File.Create(Path.Combine(outputFolder, name + "." + extension));
                    streams.Add(stream);
                    return stream;
                };
                IRenderingExtension extension = new ImageReport();
                extension.Render(report, new Hashtable(), deviceInfo, createStream, ProcessingBuilder.EvaluatePageExpressions);
            }
            finally
            {
                foreach (FileStream stream in streams)
                    stream.Dispose();
            }
            foreach (FileStream stream in streams)
                Console.WriteLine(stream.Name);
            return streams.Count > 0 ? 0 : 1;
        }
    }
}
