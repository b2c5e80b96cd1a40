using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Export;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// The table exports of a configuration to PDF and CSV, and the fonts the PDF takes.
    /// </summary>
    public class M5_ExportTests
    {
        [Fact]
        public void PdfExportHoldsTheRecordsOfItsTables()
        {
            TaltanorFontResolver.Register();
            TestModuleFile.Open(TestModuleFile.Create("m5export"));
            var accounts = new List<EmailAccount>
            {
                new EmailAccount(1) { Host = "smtp.example.org", User = "Schankwirt", Sender = "bar@example.org", Port = 587 },
                new EmailAccount(2) { Host = "mail.example.org", User = "Kellermeister", Sender = "keller@example.org", Port = 25 },
            };
            var exportCtl = new ExportCtl();
            exportCtl.AddExport(new MailAccountsExport(accounts));
            string pdf = Path.Combine(TestModuleFile.Folder, "m5export.pdf");

            Assert.True(exportCtl.SavePdfFile(pdf));

            List<string> words = PdfWords(pdf);
            Assert.Contains("Schankwirt", words);
            Assert.Contains("keller@example.org", words);
            Assert.Contains("smtp.example.org", words);
            // The page header names the active module.
            Assert.Contains(DataLoaderFactory.Instance.GetActModule().Name.Split(' ')[0], words);
        }

        [Fact]
        public void PdfTableThatFitsOnAPageIsNotSplitAcrossPages()
        {
            TaltanorFontResolver.Register();
            TestModuleFile.Open(TestModuleFile.Create("m5pages"));
            var exportCtl = new ExportCtl();
            exportCtl.AddExport(new MailAccountsExport(Enumerable.Range(1, 24)
                .Select(i => new EmailAccount(i) { Host = "host" + i + ".example.org", User = "Wirt" + i }).ToList()));
            exportCtl.AddExport(new MailAccountsExport(Enumerable.Range(1, 8)
                .Select(i => new EmailAccount(100 + i) { Host = "keller.example.org", User = "Keller" + i }).ToList()));
            string pdf = Path.Combine(TestModuleFile.Folder, "m5pages.pdf");

            Assert.True(exportCtl.SavePdfFile(pdf));

            // The second table no longer fits below the first, so it moves to the next page whole.
            List<List<string>> pages = PdfWordsByPage(pdf);
            Assert.Equal(2, pages.Count);
            Assert.Contains("Wirt24", pages[0]);
            Assert.DoesNotContain(pages[0], w => w.StartsWith("Keller"));
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "Keller" + i), pages[1].Where(w => w.StartsWith("Keller")));
        }

        [Fact]
        public void CsvExportOfSeveralTablesTitlesAndSeparatesEach()
        {
            TestModuleFile.Open(TestModuleFile.Create("m5csv"));
            var exportCtl = new ExportCtl();
            var first = new MailAccountsExport(new List<EmailAccount> { new EmailAccount(1) { Host = "smtp.example.org", User = "Schankwirt" } });
            var second = new MailAccountsExport(new List<EmailAccount> { new EmailAccount(2) { Host = "mail.example.org", User = "Kellermeister" } });
            exportCtl.AddExport(first);
            exportCtl.AddExport(second);
            string csv = Path.Combine(TestModuleFile.Folder, "m5export.csv");

            Assert.True(exportCtl.SaveCsVFile(csv));

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(first.GetHeaderTableTxt(), lines[0]);
            Assert.Equal("", lines[1]);
            int secondTitle = Array.IndexOf(lines, second.GetHeaderTableTxt(), 1);
            Assert.True(secondTitle > 2);
            Assert.Equal(new[] { "", "" }, lines[(secondTitle - 2)..secondTitle]);
            Assert.Contains(lines, l => l.Contains("Schankwirt"));
            Assert.Contains(lines, l => l.Contains("Kellermeister"));
        }

        [Fact]
        public void FontResolverMapsFamiliesOntoTheEmbeddedFaces()
        {
            var resolver = new TaltanorFontResolver();
            Assert.Equal("LiberationSerif-Regular", resolver.ResolveTypeface("Times New Roman", true, false).FaceName);
            Assert.Equal("LiberationSans-Bold", resolver.ResolveTypeface("Arial", true, false).FaceName);
            // An unknown family falls back to Sans.
            Assert.Equal("LiberationSans-Regular", resolver.ResolveTypeface("Comic", false, false).FaceName);
            byte[] face = resolver.GetFont("LiberationSans-Regular");
            Assert.True(face.Length > 10000);
            Assert.Same(face, resolver.GetFont("liberationsans-regular"));
        }

        [Fact]
        public void BaseSettingsExport_ShowsEachModulesOwnNumber()
        {
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("m5basis", 2), 1);
            List<Module> modules = loader.GetModuleCtl().GetReservoir().GetSmartProducts<Module>().OrderBy(x => x.ModuleNr).ToList();
            var export = new BaseSettingsExport(modules);

            // Rows are label/value pairs; the module number is the value after the "Nr" label.
            string[] second = export.GetExportData(modules[1]);
            Assert.Equal("2", second[Array.IndexOf(second, Ausgabetexte.Nr) + 1]);
        }

        /// <summary>
        /// The words that the pages of a PDF show (MigraDoc writes each word as its own text).
        /// </summary>
        private static List<string> PdfWords(string file)
        {
            return PdfWordsByPage(file).SelectMany(page => page).ToList();
        }

        private static List<List<string>> PdfWordsByPage(string file)
        {
            var pages = new List<List<string>>();
            using PdfDocument document = PdfReader.Open(file, PdfDocumentOpenMode.Import);
            foreach (PdfPage page in document.Pages)
            {
                var words = new List<string>();
                CollectStrings(ContentReader.ReadContent(page), words);
                pages.Add(words.SelectMany(w => w.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList());
            }
            return pages;
        }

        private static void CollectStrings(CObject content, List<string> words)
        {
            if (content is CString text)
            {
                words.Add(text.Value);
            }
            else if (content is CSequence sequence)
            {
                foreach (CObject item in sequence)
                {
                    CollectStrings(item, words);
                }
            }
            else if (content is COperator op)
            {
                foreach (CObject operand in op.Operands)
                {
                    CollectStrings(operand, words);
                }
            }
        }
    }
}
