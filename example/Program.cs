namespace ReportingExample
{
    /// <summary>
    /// Runs the library's jobs against the SQL Server stand-in, and the rendering extensions on the
    /// sample report. Run from the repository root.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                case "report":
                    return LibraryExample.Report(args.Length > 1 ? args[1] : "detailed").GetAwaiter().GetResult();
                case "excel":
                    return LibraryExample.Excel(args[1]).GetAwaiter().GetResult();
                case "load":
                    return LibraryExample.Load().GetAwaiter().GetResult();
                case "image":
                    return ImageExample.Run(args[1]);
                case "pdf":
                    return PdfExample.Run(args[1]);
            }
            Console.Error.WriteLine("usage: report [detailed|grouped] | excel <file.xlsx> | load | image <folder> | pdf <file.pdf>");
            return 2;
        }
    }
}
