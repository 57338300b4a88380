/*
 * Drives the PDF-to-SWF converter end to end through the file system. Each test clears both
 * folders, sets DeleteConvertedPdf in the exe config, starts the converter, drops fake PDFs and
 * polls for the outcome: each PDF leaves its original name and one SWF per page appears in a
 * folder named after it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Utility;
using Xunit;

namespace Bll.Tests
{
    public class PDFtoSWFTest
    {
        /// <summary>
        /// xUnit builds a new instance per test, so both folders are emptied before every test.
        /// </summary>
        public PDFtoSWFTest()
        {
            foreach (string path in new[] { AppConfiguration.PdfPath, AppConfiguration.SwfPath })
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        [Fact]
        public void StartMakesPdfPathAndStopEndsTheLoop()
        {
            SetDeleteConvertedPdf(false);
            PDFtoSWF pdfToSwf = new PDFtoSWF();
            pdfToSwf.Start();
            Assert.True(Wait(() => Directory.Exists(AppConfiguration.PdfPath)));

            // A leftover backup with the same name must not block conversion of stuck.pdf.
            File.WriteAllText(AppConfiguration.PdfPath + "stuck.pdf.bak", "");
            Drop("stuck", 1);
            Assert.True(Wait(() => File.Exists(AppConfiguration.SwfPath + "stuck/stuck1.swf")));
            Directory.Delete(AppConfiguration.SwfPath + "stuck", true);
            // Sleeps half of Interval, read as seconds; the folder staying gone shows the PDF was
            // not picked up again.
            Thread.Sleep(AppConfiguration.Interval * 500);
            Assert.False(Directory.Exists(AppConfiguration.SwfPath + "stuck"));

            pdfToSwf.Stop();
            // Waiting one interval plus a second lets a running pass finish, so late.pdf surviving
            // shows no pass runs after Stop.
            Thread.Sleep((AppConfiguration.Interval + 1) * 1000);
            string pdfFile = Drop("late", 1);
            Thread.Sleep((AppConfiguration.Interval + 1) * 1000);

            Assert.True(File.Exists(pdfFile));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConvertsEachPdfToOneSwfAPage(bool deleteConvertedPdf)
        {
            SetDeleteConvertedPdf(deleteConvertedPdf);
            PDFtoSWF pdfToSwf = new PDFtoSWF();
            pdfToSwf.Start();
            try
            {
                string report = Drop("report", 2);
                string notes = Drop("notes", 3);
                string broken = Drop("broken", 0);
                // broken has zero page entries and readme.txt is not a PDF: the first should end
                // as a backup, the second untouched.
                File.WriteAllText(AppConfiguration.PdfPath + "readme.txt", "");

                Assert.True(Wait(() => !File.Exists(report) && !File.Exists(notes) && !File.Exists(broken)));
                foreach ((string name, int pages) in new[] { ("report", 2), ("notes", 3) })
                {
                    // Sorting names as strings matches page order only because no test PDF has
                    // more than nine pages.
                    Assert.Equal(Enumerable.Range(1, pages).Select(i => name + i + ".swf"),
                        Directory.GetFiles(AppConfiguration.SwfPath + name).Select(Path.GetFileName).OrderBy(f => f));
                    Assert.Equal(!deleteConvertedPdf, File.Exists(AppConfiguration.PdfPath + name + ".pdf.bak"));
                }
                Assert.True(File.Exists(broken + ".bak"));
                Assert.True(File.Exists(AppConfiguration.PdfPath + "readme.txt"));
            }
            finally
            {
                pdfToSwf.Stop();
            }
        }

        private static void SetDeleteConvertedPdf(bool deleteConvertedPdf)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in the config; RefreshSection makes ConfigurationManager
            // reread the saved value.
            config.AppSettings.Settings["DeleteConvertedPdf"].Value = deleteConvertedPdf.ToString();
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        private static string Drop(string name, int pages)
        {
            string pdfFile = AppConfiguration.PdfPath + name + ".pdf";
            Directory.CreateDirectory(AppConfiguration.PdfPath);
            // Writing to .tmp and then moving means the converter never sees a half-written PDF.
            File.WriteAllText(pdfFile + ".tmp", "%PDF-1.4\n<< /Type /Pages >>\n" + string.Concat(Enumerable.Repeat("<< /Type /Page >>\n", pages)));
            File.Move(pdfFile + ".tmp", pdfFile);
            return pdfFile;
        }

        private static bool Wait(Func<bool> condition)
        {
            // Polls up to 200 times at 100 ms, about 20 seconds.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }
    }
}
