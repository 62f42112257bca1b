/*
 * Unpacks a downloaded zip held in memory and exposes one text reader per known data file, decoded
 * as windows-1251. The archive is read once in the constructor. Each reader reads straight from
 * its entry's stream, so the readers work only while the archive they came from stays open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ObbeVan
{
    public class DownloadedZipModel
    {
        private const string BM_CY = "bm_cy.dat";
        private const string BM_RATES = "bm_rates.dat";
        private const string BM_EXCH = "bm_exch.dat";
        private const string BM_INFO = "bm_info.dat";

        private readonly byte[] _downloadedZipBlob;

        public StreamReader GetBmExchStream { get; }
        public StreamReader GetBmCyStream { get; }
        public StreamReader GetBmRatesStream { get; }
        public StreamReader GetBmInfoStream { get; }

        public DownloadedZipModel(byte[] downloadedZipBlob)
        {
            // Readers start as StreamReader.Null, so a file absent from the archive reads as empty
            // text instead of leaving the property null.
            GetBmExchStream = StreamReader.Null;
            GetBmCyStream = StreamReader.Null;
            GetBmRatesStream = StreamReader.Null;
            GetBmInfoStream = StreamReader.Null;

            _downloadedZipBlob = downloadedZipBlob;

            var input = GetZipStream();
            var archive = new ZipArchive(input);
            foreach (var entry in archive.Entries)
            {
                // Entries are matched by file name alone, ignoring any folder path inside the
                // archive; if two entries share a name, the later one replaces the earlier reader.
                switch (entry.Name)
                {
                    case BM_EXCH:
                        GetBmExchStream = new StreamReader(entry.Open(), Encoding.GetEncoding("windows-1251"));
                        break;
                    case BM_CY:
                        GetBmCyStream = new StreamReader(entry.Open(), Encoding.GetEncoding("windows-1251"));
                        break;
                    case BM_RATES:
                        GetBmRatesStream = new StreamReader(entry.Open(), Encoding.GetEncoding("windows-1251"));
                        break;
                    case BM_INFO:
                        GetBmInfoStream = new StreamReader(entry.Open(), Encoding.GetEncoding("windows-1251"));
                        break;
                }
            }
        }

        private MemoryStream GetZipStream()
        {
            try
            {
                if (_downloadedZipBlob == null)
                {
                    return null;
                }

                return new MemoryStream(_downloadedZipBlob);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
