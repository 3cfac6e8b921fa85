/*
 * These tests draw pages in code (white, barcode, text, a gray ellipse) and check the job
 * separation pieces on them. Read runs the blank, barcode and OCR filters one page at a time.
 * Other tests cover saving and loading filter settings, JobRunnerImpl's private rule on the
 * scanner's blank-page skip, and JobSeparationFilterManager marking pages in an InnerImageDB,
 * which SavePng then writes through FileEncodeManager. Read and Database dispose the pages they
 * are given, so every assertion needs a newly made page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentCapture;
using DocumentCaptureCore;
using Mivolix.Imaging.Filter;
using Xunit;
using ZXing;
using ZXing.Common;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Job separation (blank page, barcode, OCR) and the rules it rests on, on pages made here:
    /// Letter size at 100 dpi, a barcode drawn by ZXing's writer, text drawn with a sans serif font.
    /// </summary>
    public class JobSeparationTests
    {
        /// <summary>
        /// The default 850 x 1100 pixels at 100 dpi is 8.5 x 11 inches. Setting the resolution lets
        /// the inch-based target areas below map to 100 pixels per inch.
        /// </summary>
        private static Bitmap Page(int width = 850, int height = 1100)
        {
            Bitmap page = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            page.SetResolution(100, 100);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
            }
            return page;
        }

        /// <summary>
        /// The barcode is drawn at its own size with its top left at x 100 and the given y. At 100
        /// dpi the default y of 100 places it from 1 inch down, and y 600 from 6 inches down.
        /// </summary>
        private static Bitmap BarcodePage(string text, int y = 100)
        {
            Bitmap page = Page();
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 400, Height = 120, Margin = 10 },
            };
            using (Bitmap code = writer.Write(text))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.DrawImage(code, 100, y, code.Width, code.Height);
            }
            return page;
        }

        /// <summary>
        /// The text is 28 points, drawn at x 60 and the given y. The default y of 60 starts it 0.6
        /// inches down, inside areas that begin at 0.5 inches, while y 600 starts it at 6 inches.
        /// </summary>
        private static Bitmap TextPage(string text, int y = 60)
        {
            Bitmap page = Page();
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            {
                g.DrawString(text, font, Brushes.Black, 60, y);
            }
            return page;
        }

        /// <summary>
        /// A page with a drawing and no text or barcode.
        /// </summary>
        private static Bitmap PicturePage()
        {
            Bitmap page = Page();
            using (Graphics g = Graphics.FromImage(page))
            {
                g.FillEllipse(Brushes.DarkGray, 200, 500, 400, 300);
            }
            return page;
        }

        /// <summary>
        /// The text a filter reports for one page (the blank filter reports "&lt;Blank Page&gt;").
        /// </summary>
        private static string Read(IImageFilterSetting setting, Bitmap page)
        {
            // The page is disposed once the filter has run, whatever the outcome, so a caller
            // cannot reuse it.
            using (page)
            {
                IImageFilter filter = setting.CreateFilter();
                filter.ProcessImage(page);
                // The filter's first property holds the result under "Text". Null means nothing
                // was found on the page.
                return (string)filter.GetProperty(0).GetData("Text");
            }
        }

        private static bool IsBlank(BlankPageDetectionLevel level, Bitmap page)
        {
            // The blank filter reports text only for a blank page, so any non-null result counts
            // as blank.
            return Read(new BlankPageFilterSetting() { DetectionLevel = level }, page) != null;
        }

        /// <summary>
        /// The pages as PNG files in an InnerImageDB, which deletes them when disposed.
        /// </summary>
        private static InnerImageDB Database(params Bitmap[] pages)
        {
            // Each page is written to a random temp PNG and disposed at once, so the database
            // holds only the file paths.
            List<string> files = new List<string>();
            foreach (Bitmap page in pages)
            {
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
                page.Save(file, ImageFormat.Png);
                page.Dispose();
                files.Add(file);
            }
            return new InnerImageDB(files);
        }

        /// <summary>
        /// Saves the database as PNG files through FileEncodeManager, as JobRunnerImpl.DoSave does,
        /// and returns the files written, relative to the folder, with '/' between folders.
        /// </summary>
        private static List<string> SavePng(InnerImageDB db, JobSeparationSetting separation, params INamingSchemeItem[] naming)
        {
            // A random folder keeps runs apart. The file list is built before finally deletes the
            // folder, so the returned list outlives the files.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                SaveSetting setting = new SaveSetting()
                {
                    Format = SaveFormat.PNG,
                    TargetFolderIndex = TargetFolderIndex.Custom,
                    TargetFolder = folder,
                    FileNamingScheme = new FileNamingScheme(),
                    JobSeparationSettings = separation,
                };
                foreach (INamingSchemeItem item in naming)
                {
                    setting.FileNamingScheme.Add(item);
                }
                FileEncodeManager encodeManager = new FileEncodeManager();
                for (int i = 0; i < db.ItemCount; i++)
                {
                    // The sources are added in database order, one reader per item, which the save
                    // then splits into jobs.
                    encodeManager.AddSourceFile(db.GetImageReader(i));
                }
                encodeManager.Save(setting, null);
                // Paths are made relative and sorted ordinally, so the expected arrays do not
                // depend on the order in which the file system lists files.
                return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Select(f => f.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToList();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static JobSeparationSetting Separation(IImageFilterSetting filter)
        {
            // DeleteSeparatorPage makes the save leave out the separator sheets, as the barcode
            // test's three files for five pages show.
            JobSeparationSetting separation = new JobSeparationSetting() { UseJobSeparation = true, DeleteSeparatorPage = true };
            separation.AddFilter(filter);
            return separation;
        }

        // A 1000 x 1000 page keeps 900 x 900 = 810,000 pixels inside its 5% margins, so Low allows
        // 81 ink pixels, Middle 405 and High 810; a black square of side s has s * s.
        [Theory]
        [InlineData(8, true, true, true)]       // 64 pixels: dust
        [InlineData(15, false, true, true)]     // 225
        [InlineData(25, false, false, true)]    // 625
        [InlineData(30, false, false, false)]   // 900
        public void BlankLevelsAllowMoreInkFromLowToHigh(int side, bool low, bool middle, bool high)
        {
            // This is a factory rather than one bitmap because Read disposes each page it gets,
            // and each level needs its own page.
            Func<Bitmap> page = () =>
            {
                Bitmap p = Page(1000, 1000);
                using (Graphics g = Graphics.FromImage(p))
                {
                    // The square starts at (400, 400), well inside the 50-pixel margins, so all s
                    // * s of its pixels count.
                    g.FillRectangle(Brushes.Black, 400, 400, side, side);
                }
                return p;
            };
            // Example: at side 25 there are 625 ink pixels, more than Low's 81 and Middle's 405
            // but within High's 810, so the expected results are false, false, true.
            Assert.Equal(low, IsBlank(BlankPageDetectionLevel.Low, page()));
            Assert.Equal(middle, IsBlank(BlankPageDetectionLevel.Middle, page()));
            Assert.Equal(high, IsBlank(BlankPageDetectionLevel.High, page()));
        }

        [Fact]
        public void BlankDetectionIgnoresTheMarginsAndLightPixels()
        {
            // The band is 1000 pixels wide and 40 tall, starting at the given y.
            Func<int, Brush, Bitmap> band = (y, brush) =>
            {
                Bitmap p = Page(1000, 1000);
                using (Graphics g = Graphics.FromImage(p))
                {
                    g.FillRectangle(brush, 0, y, 1000, 40);
                }
                return p;
            };
            // A scanner shadow along the top edge, inside the 50-pixel margin, leaves the page blank.
            Assert.True(IsBlank(BlankPageDetectionLevel.Low, band(0, Brushes.Black)));
            // The same band in the middle of the page is ink.
            Assert.False(IsBlank(BlankPageDetectionLevel.High, band(500, Brushes.Black)));
            // Light gray (luminance 200) is paper, not ink.
            using (Brush light = new SolidBrush(Color.FromArgb(200, 200, 200)))
            {
                // Inside the margins this band still covers 900 x 40 = 36,000 pixels, far over
                // Low's 81, so it passes only if none of them count as ink.
                Assert.True(IsBlank(BlankPageDetectionLevel.Low, band(500, light)));
            }
        }

        [Fact]
        public void BlankDetectionOffMakesNoFilterAndRealPagesAreNotBlank()
        {
            // The Off level gives no filter at all, so there is nothing to run.
            Assert.Null(new BlankPageFilterSetting() { DetectionLevel = BlankPageDetectionLevel.Off }.CreateFilter());
            // An untouched white page is blank even at Low, the level that allows the least ink.
            Assert.True(IsBlank(BlankPageDetectionLevel.Low, Page()));
            Assert.False(IsBlank(BlankPageDetectionLevel.High, BarcodePage("JOB-A")));
            Assert.False(IsBlank(BlankPageDetectionLevel.High, TextPage("INVOICE")));
        }

        [Fact]
        public void BarcodeIsReadOnlyForItsTypesAndInsideItsArea()
        {
            BarcodeFilterSetting setting = new BarcodeFilterSetting();
            // The drawn Code 128 is read back as its text, and a page with no barcode gives null.
            Assert.Equal("JOB-A", Read(setting, BarcodePage("JOB-A")));
            Assert.Null(Read(setting, TextPage("INVOICE")));

            setting.BarcodeSettings.TargetType = BarcodeType.QR;
            // Limited to QR, the same Code 128 page reads as nothing. The type is set back so the
            // area checks below can find the code.
            Assert.Null(Read(setting, BarcodePage("JOB-A")));
            setting.BarcodeSettings.TargetType = BarcodeType.CODE128;

            // The area is in inches from the top left corner; the barcode is drawn at 1 to 5 inches
            // across and 6 to 7.2 inches down.
            setting.BarcodeSettings.DetectAllArea = false;
            // This area covers 0.5 to 2.5 inches down and misses the barcode, while the next one,
            // 5.5 to 7.5 inches down, contains it.
            setting.BarcodeSettings.TargetArea = new RectangleF(0.5f, 0.5f, 5f, 2f);
            Assert.Null(Read(setting, BarcodePage("JOB-A", 600)));
            setting.BarcodeSettings.TargetArea = new RectangleF(0.5f, 5.5f, 5f, 2f);
            Assert.Equal("JOB-A", Read(setting, BarcodePage("JOB-A", 600)));
        }

        [Fact]
        public void OcrReadsTheTargetCharactersInsideItsArea()
        {
            OcrFilterSetting setting = new OcrFilterSetting();
            // The whole page is searched, so the placement of the text does not matter for these
            // first checks.
            setting.OcrSettings.DetectAllArea = true;
            Assert.Equal("INVOICE", Read(setting, TextPage("INVOICE")));
            Assert.Null(Read(setting, Page()));

            // In the OCR-A/B mode the target characters limit what is read.
            setting.OcrSettings.TargetCharacter = OcrTargetCharacter.Numeric;
            // With only digits allowed, the letters of "INVOICE 4711" are dropped and "4711" is
            // returned.
            Assert.Equal("4711", Read(setting, TextPage("INVOICE 4711")));
            // Capitals and digits together let INVOICE be read again in the area checks that
            // follow.
            setting.OcrSettings.TargetCharacter = OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric;

            // Only the area is read: here 0.5 to 5.5 inches across, 0.5 to 1.5 inches down.
            setting.OcrSettings.DetectAllArea = false;
            setting.OcrSettings.TargetArea = new RectangleF(0.5f, 0.5f, 5f, 1f);
            Assert.Equal("INVOICE", Read(setting, TextPage("INVOICE")));
            // Text drawn at y 600 starts 6 inches down, below the area's 1.5-inch bottom, so
            // nothing is read.
            Assert.Null(Read(setting, TextPage("INVOICE", 600)));
        }

        [Fact]
        public void OcrLanguagesMapToTesseractAndAMissingLanguageReadsNothing()
        {
            Assert.Equal("eng", OcrFilterSetting.GetTesseractLanguage(OcrLanguage.LNG_1BYTE_EN));
            Assert.Equal("jpn", OcrFilterSetting.GetTesseractLanguage(OcrLanguage.LNG_2BYTE_JP));
            Assert.Equal("chi_sim", OcrFilterSetting.GetTesseractLanguage(OcrLanguage.LNG_2BYTE_ZHS));
            Assert.Equal("ukr", OcrFilterSetting.GetTesseractLanguage(OcrLanguage.LNG_1BYTE_UK));
            // A language value with no Tesseract name maps to null, and the read below shows such
            // a setting reads nothing rather than throwing.
            Assert.Null(OcrFilterSetting.GetTesseractLanguage((OcrLanguage)0x0A00));

            OcrFilterSetting setting = new OcrFilterSetting();
            setting.OcrSettings.DetectAllArea = true;
            setting.OcrSettings.Language = (OcrLanguage)0x0A00;
            Assert.Null(Read(setting, TextPage("INVOICE")));
            // Only English comes with tesseract-ocr; Japanese is a separate package.
            if (!File.Exists("/usr/share/tesseract-ocr/5/tessdata/jpn.traineddata"))
            {
                setting.OcrSettings.Language = OcrLanguage.LNG_2BYTE_JP;
                Assert.Null(Read(setting, TextPage("INVOICE")));
            }
        }

        [Fact]
        public void FilterSettingsSaveTheirTypeIdSoTheSeparationSettingLoadsThemBack()
        {
            string file = Path.GetTempFileName();
            try
            {
                JobSeparationSetting saved = new JobSeparationSetting() { UseJobSeparation = true };
                saved.AddFilter(new BlankPageFilterSetting() { DetectionLevel = BlankPageDetectionLevel.High });
                BarcodeFilterSetting barcode = new BarcodeFilterSetting();
                barcode.BarcodeSettings.TargetType = BarcodeType.QR;
                saved.AddFilter(barcode);
                OcrFilterSetting ocr = new OcrFilterSetting();
                ocr.OcrSettings.Language = OcrLanguage.LNG_1BYTE_DE;
                saved.AddFilter(ocr);
                saved.Save(file);

                // The loaded filters are cast to their own classes below, so loading must rebuild
                // each filter as the class it was saved from, or the cast throws
                // InvalidCastException.
                JobSeparationSetting loaded = new JobSeparationSetting(file);
                Assert.Equal(3, loaded.FilterCount);
                Assert.Equal(BlankPageDetectionLevel.High, ((BlankPageFilterSetting)loaded.GetItem(0)).DetectionLevel);
                Assert.Equal(BarcodeType.QR, ((BarcodeFilterSetting)loaded.GetItem(1)).BarcodeSettings.TargetType);
                Assert.Equal(OcrLanguage.LNG_1BYTE_DE, ((OcrFilterSetting)loaded.GetItem(2)).OcrSettings.Language);
                // Four distinct ids from three loaded filters and a FixedPageFilterSetting show
                // that each filter class has an id of its own, which the test name ties to loading
                // them back.
                Assert.Equal(4, new[] { loaded.GetItem(0).TypeId, loaded.GetItem(1).TypeId, loaded.GetItem(2).TypeId, new FixedPageFilterSetting().TypeId }.Distinct().Count());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BarcodeAndOcrSeparatorsTurnOffTheScannerBlankPageSkip()
        {
            // The private static overload that takes a SaveSetting is chosen by its parameter
            // types and invoked with a null target.
            MethodInfo shouldDisable = typeof(JobRunnerImpl).GetMethod("ShouldDisableBlankPageSkip",
                BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(SaveSetting) }, null);
            Func<IImageFilterSetting, bool> disables = filter =>
            {
                SaveSetting setting = new SaveSetting();
                setting.JobSeparationSettings.AddFilter(filter);
                return (bool)shouldDisable.Invoke(null, new object[] { setting });
            };
            Assert.True(disables(new BarcodeFilterSetting()));
            Assert.True(disables(new OcrFilterSetting()));
            Assert.False(disables(new FixedPageFilterSetting()));
        }

        [Fact]
        public void BlankPageSeparatesJobs()
        {
            // The pages are a drawing, a white page and another drawing, so only the middle page
            // should become a separator.
            using (InnerImageDB db = Database(PicturePage(), Page(), PicturePage()))
            {
                int progress = 0;
                JobSeparationFilterManager manager = new JobSeparationFilterManager(db);
                // The handler keeps only the latest percentage, so the assert below checks that
                // the run ended at 100.
                manager.ProgressChanged += (s, e) => progress = e.ProgressPercentage;

                Assert.Equal(DialogResult.OK, manager.ProcessFilter(new BlankPageFilterSetting(), null, null));
                // Pages that are not separators have no IsSeparator value (null), not false.
                Assert.Equal(new object[] { null, true, null }, Enumerable.Range(0, 3).Select(i => db.GetImageProperty(i, "IsSeparator")));
                // A blank separator stores no barcode text for naming a folder.
                Assert.Null(db.GetImageProperty(1, "Folder.Barcode.Text"));
                Assert.Equal(100, progress);
            }
        }

        [Fact]
        public void BarcodeSeparatorsNameTheFoldersOfTheirJobs()
        {
            // Two barcode sheets start two jobs, JOB-A with one page and JOB-B with two. The
            // expected files show the counter starting again at 001 in JOB-B's folder.
            using (InnerImageDB db = Database(BarcodePage("JOB-A"), PicturePage(), BarcodePage("JOB-B"), PicturePage(), PicturePage()))
            {
                BarcodeFilterSetting separator = new BarcodeFilterSetting();
                Assert.Equal(DialogResult.OK, new JobSeparationFilterManager(db).ProcessFilter(separator, null, null));
                Assert.Equal(new object[] { true, null, true, null, null }, Enumerable.Range(0, 5).Select(i => db.GetImageProperty(i, "IsSeparator")));
                // The separator's text is stored on the separator page itself, both under
                // Folder.Barcode.Text and under the indexed Folder.Barcode00.Text key.
                Assert.Equal("JOB-B", db.GetImageProperty(2, "Folder.Barcode.Text"));
                Assert.Equal("JOB-B", db.GetImageProperty(2, "Folder.Barcode00.Text"));

                // The separator sheets are dropped and each job goes to the folder its sheet names.
                Assert.Equal(new[] { "JOB-A/page001.png", "JOB-B/page001.png", "JOB-B/page002.png" },
                    SavePng(db, Separation(separator), new BarcodeCharacterNamingItem(true), new FixedStringCharacterNamingItem("page", false), new CounterCharacterNamingItem(3, 1)));
            }
        }

        [Fact]
        public void OcrSeparatorsAreThePagesWithTextInTheArea()
        {
            // SECTION and APPENDIX at the default y lie inside the area set below, 0.5 to 1.5
            // inches down. NOTES at y 600 lies outside it, so only pages 0 and 3 are expected as
            // separators.
            using (InnerImageDB db = Database(TextPage("SECTION"), PicturePage(), TextPage("NOTES", 600), TextPage("APPENDIX")))
            {
                OcrFilterSetting separator = new OcrFilterSetting();
                separator.OcrSettings.TargetArea = new RectangleF(0.5f, 0.5f, 6f, 1f);
                Assert.Equal(DialogResult.OK, new JobSeparationFilterManager(db).ProcessFilter(separator, null, null));
                Assert.Equal(new object[] { true, null, null, true }, Enumerable.Range(0, 4).Select(i => db.GetImageProperty(i, "IsSeparator")));
                // The recognized text is kept on each separator page under Folder.OCR.Text.
                Assert.Equal("SECTION", db.GetImageProperty(0, "Folder.OCR.Text"));
                Assert.Equal("APPENDIX", db.GetImageProperty(3, "Folder.OCR.Text"));
            }
        }

        [Fact]
        public void BarcodeNamesTheFileAndKeepsABlankMarkedPageThatCarriesIt()
        {
            using (InnerImageDB db = Database(BarcodePage("INV-42"), Page()))
            {
                // Both pages are marked blank before filtering, so the save below has to decide
                // between them by the keyword each one carries.
                db.SetImageProperty(0, "IsBlank", true);
                db.SetImageProperty(1, "IsBlank", true);
                // Passed as the second argument, the barcode setting stores its text under File
                // keys, which the naming item then uses for the file name.
                Assert.Equal(DialogResult.OK, new JobSeparationFilterManager(db).ProcessFilter(null, new BarcodeFilterSetting(), null));
                Assert.Equal("INV-42", db.GetImageProperty(0, "File.Barcode.Text"));
                Assert.Equal("INV-42", db.GetImageProperty(0, "File.Barcode00.Text"));

                // FileEncodeManager drops a blank page unless it carries a file or folder keyword.
                Assert.Equal(new[] { "INV-42.png" }, SavePng(db, new JobSeparationSetting(), new BarcodeCharacterNamingItem(false)));
            }
        }

        /// <summary>
        /// The window records the isSeparator flag of every confirmation request and answers
        /// Cancel, so any request shows up both in Calls and in ProcessFilter's result.
        /// </summary>
        private class Window : IRecognitionResultWindow
        {
            public readonly List<bool> Calls = new List<bool>();

            public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
            {
                Calls.Add(isSeparator);
                return DialogResult.Cancel;
            }
        }

        [Fact]
        public void ResultsAreConfirmedThroughTheWindowOnlyWhenTheSettingAsks()
        {
            using (InnerImageDB db = Database(BarcodePage("JOB-A")))
            {
                Window window = new Window();
                BarcodeFilterSetting separator = new BarcodeFilterSetting();
                BarcodeFilterSetting name = new BarcodeFilterSetting();
                // Neither setting asks for confirmation, so the window is never called and the
                // result is OK.
                Assert.Equal(DialogResult.OK, new JobSeparationFilterManager(db).ProcessFilter(separator, name, window));
                Assert.Empty(window.Calls);

                name.BarcodeSettings.ShowConfirmationDialog = true;
                // Only the naming setting asks for confirmation, so there is one call with
                // isSeparator false, and its Cancel becomes the overall result.
                Assert.Equal(DialogResult.Cancel, new JobSeparationFilterManager(db).ProcessFilter(separator, name, window));
                Assert.Equal(new[] { false }, window.Calls);
            }
        }
    }
}
