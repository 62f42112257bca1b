// Replacement for the API server, which these machines cannot reach: HttpListener on 127.0.0.1 and
// the port given as the argument. GET /info.zip builds, on every request, a zip of the four data
// files kept in data/ beside it, written as windows-1251 text; any other path answers 404.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace ObbeVan.ApiServer
{
    public static class Program
    {
        private static readonly string[] DataFiles = { "bm_cy.dat", "bm_rates.dat", "bm_exch.dat", "bm_info.dat" };

        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[0])}/");
            listener.Start();
            Console.WriteLine($"API server on http://127.0.0.1:{args[0]}/info.zip");
            while (true)
            {
                var context = listener.GetContext();
                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/info.zip")
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    var zip = BuildPackage();
                    response.ContentType = "application/zip";
                    response.ContentLength64 = zip.Length;
                    response.OutputStream.Write(zip, 0, zip.Length);
                }
            }
        }

        private static byte[] BuildPackage()
        {
            var windows1251 = Encoding.GetEncoding("windows-1251");
            var folder = Path.Combine(AppContext.BaseDirectory, "data");
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    foreach (var name in DataFiles)
                    {
                        var bytes = windows1251.GetBytes(File.ReadAllText(Path.Combine(folder, name)));
                        using (var entry = archive.CreateEntry(name).Open())
                            entry.Write(bytes, 0, bytes.Length);
                    }
                }
                return memory.ToArray();
            }
        }
    }
}
