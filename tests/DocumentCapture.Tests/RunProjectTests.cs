/*
 * Runs whole scan projects, single actions and the file saver, keeping every output under a
 * per-test temporary folder that Dispose deletes. MakePages draws the page images that these
 * tests, and PrintTests, feed in. CreateSaveSetting points a SaveSetting at the folder's saved
 * subfolder with a given naming scheme, and SavedFiles reads that subfolder back as ordinally
 * sorted names so asserts can compare exact arrays. Project runs go through
 * ProjectManager.RunProject on the device named Virtual Scanner, with DEVICERUNNER_FEED set to a
 * feed folder for the run and restored in finally. The save tests call FileEncodeManager directly
 * over an InnerImageDB.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentCaptureCore;
using Mivolix.Action;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Jobs 14 and 15: a scan project run with the scanner stand-in (DeviceRunner.exe, fed through
    /// DEVICERUNNER_FEED) and saved through ImageEncoder2.dll, an action run on files, and the naming rules
    /// they rest on. The pages are made here: white, 100 pixels high, 300, 350, 400, ... pixels wide.
    /// </summary>
    public class RunProjectTests : IDisposable
    {
        /// <summary>
        /// Type id handed to JobRunnerImpl.RunAction to select the action that opens the files'
        /// folder.
        /// </summary>
        private static readonly Guid OpenFolderTypeId = new Guid("893E1127-852A-4032-977B-3DD51C30B294");

        private readonly string folder = Path.Combine(Path.GetTempPath(), "RunProjectTests" + Guid.NewGuid().ToString("N"));

        public RunProjectTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes count PNG pages named page0.png, page1.png, ... into dir, creating dir if needed,
        /// and returns their paths in that order. Page i is 300 + 50 * i pixels wide, so for count
        /// 3 the widths are 300, 350 and 400, and later asserts can tell pages apart by width
        /// alone. Calling it again on the same dir overwrites pages of the same index.
        /// </summary>
        internal static List<string> MakePages(string dir, int count)
        {
            Directory.CreateDirectory(dir);
            List<string> pages = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string file = Path.Combine(dir, "page" + i + ".png");
                using (Bitmap page = new Bitmap(300 + (50 * i), 100, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        g.FillRectangle(Brushes.Black, 10, 10, 40, 40);
                    }
                    page.Save(file, ImageFormat.Png);
                }
                pages.Add(file);
            }
            return pages;
        }

        /// <summary>
        /// Every setting made here saves into folder/saved as a custom target folder; the scheme
        /// items are added in the order given, which is the order of their text in the file name.
        /// </summary>
        private SaveSetting CreateSaveSetting(SaveFormat format, params INamingSchemeItem[] scheme)
        {
            SaveSetting setting = new SaveSetting();
            setting.Format = format;
            setting.TargetFolderIndex = TargetFolderIndex.Custom;
            setting.TargetFolder = Path.Combine(folder, "saved");
            setting.FileNamingScheme = new FileNamingScheme();
            foreach (INamingSchemeItem item in scheme)
            {
                setting.FileNamingScheme.Add(item);
            }
            return setting;
        }

        private string[] SavedFiles()
        {
            // Names only, sorted ordinally so that, for example, x001.jpg comes before x001.pdf
            // and both before x002.jpg, whatever the culture; GetFiles throws if folder/saved does
            // not exist.
            return Directory.GetFiles(Path.Combine(folder, "saved")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void RunProjectSavesTheScannedPagesNamedByItsSchemeAsJpegAndAsOnePdf()
        {
            // Three feed pages 300, 350 and 400 pixels wide; the feed folder is left in place, so
            // the second run below scans the same three pages again.
            MakePages(Path.Combine(folder, "feed"), 3);
            ProjectInfo created = new ProjectInfo();
            // The name is scan, today's date as yyyyMMdd, and a three-digit counter from 1; as the
            // expected names show, the counter after the date comes after an underscore, giving
            // scanYYYYMMDD_001.
            created.ScanProfile.SaveSettings = CreateSaveSetting(
                SaveFormat.JPEG,
                new FixedStringCharacterNamingItem("scan", false),
                new DateTimeCharacterNamingItem(DateTime.Now, false, DateFormat.YYYYMMDD, TimeFormat.None),
                new CounterCharacterNamingItem(3, 1));
            string plg = Path.Combine(folder, "project", "scan.plg");
            Directory.CreateDirectory(Path.GetDirectoryName(plg));
            created.Save(plg);
            // Loaded as the program loads its predefined projects.
            ProjectInfo project = new ProjectInfo(plg, true);
            // Expected prefix: the fixed text, the date in the same yyyyMMdd form, then the
            // underscore before the counter.
            string name = "scan" + DateTime.Now.ToString("yyyyMMdd") + "_";

            // Kept so that the shared process environment can be put back in finally.
            string feed = Environment.GetEnvironmentVariable("DEVICERUNNER_FEED");
            Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", Path.Combine(folder, "feed"));
            try
            {
                ProjectManager manager = new ProjectManager(new DeviceManager().GetDeviceInfo("Virtual Scanner"));
                Assert.Equal(ProjectResultCode.Success, manager.RunProject(IntPtr.Zero, project, null, null));
                // Only the format changes for the second run: it writes a single PDF holding all
                // three pages, numbered 001 again, so it sits beside the first JPEG.
                project.ScanProfile.SaveSettings.Format = SaveFormat.PDF;
                Assert.Equal(ProjectResultCode.Success, manager.RunProject(IntPtr.Zero, project, null, null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", feed);
            }

            // Ordinal order of the four files: the three JPEGs from the first run and the one PDF
            // from the second.
            Assert.Equal(new[] { name + "001.jpg", name + "001.pdf", name + "002.jpg", name + "003.jpg" }, SavedFiles());
            for (int i = 0; i < 3; i++)
            {
                // Each JPEG must really be JPEG-encoded, not just named so, and must keep its
                // page's width of 300 + 50 * i pixels.
                using (Bitmap jpeg = new Bitmap(Path.Combine(folder, "saved", name + (i + 1).ToString("000") + ".jpg")))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);
                    Assert.Equal(300 + (50 * i), jpeg.Width);
                }
            }
            // The pages in scan order, as large as they are at the scan setting's 300 dpi.
            using (PdfDocument pdf = PdfReader.Open(Path.Combine(folder, "saved", name + "001.pdf"), PdfDocumentOpenMode.Import))
            {
                // At 300 dpi a 300-pixel page is one inch, or 72 points; 350 and 400 pixels give
                // 84 and 96 points, so the widths prove the page order too.
                Assert.Equal(new[] { 72.0, 84.0, 96.0 }, pdf.Pages.Cast<PdfPage>().Select(page => Math.Round(page.Width.Point)));
            }
        }

        [Fact]
        public void RunActionOpensTheFolderOfTheFiles()
        {
            // A stand-in for the desktop's opener that records the folder it was asked to open.
            string bin = Path.Combine(folder, "bin");
            // The script writes its first argument to opened.tmp and then renames that to opened,
            // so the wait loop below never reads a half-written file.
            string opened = Path.Combine(folder, "opened");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + opened + ".tmp\" && mv \"" + opened + ".tmp\" \"" + opened + "\"\n");
            // The script needs its execute bit to be run when found through PATH.
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            List<string> files = MakePages(Path.Combine(folder, "files"), 2);

            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting bin first on PATH makes this xdg-open win over any other for this process
            // and its children; PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                JobRunnerImpl.RunAction(
                    Path.Combine(folder, "actions"),
                    new ActionProject() { TypeId = OpenFolderTypeId },
                    files.Select(file => (IFileInfo)new TargetFileInfo(file)).ToArray(),
                    null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The opener runs as a separate process and may finish after RunAction returns, so the
            // test waits up to 100 × 100 ms, 10 seconds.
            for (int wait = 0; wait < 100 && !File.Exists(opened); wait++)
            {
                Thread.Sleep(100);
            }
            // Both files share one folder, and that folder is the path the opener received; Trim
            // drops the newline that echo adds.
            Assert.Equal(Path.Combine(folder, "files"), File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void NamingSchemeJoinsFolderTextDateTimeAndCounter()
        {
            // The items join in order: the folder item (second argument true) becomes a directory
            // plus separator, the text follows directly, the date is year-month-day with dashes,
            // the time adds a dash and six digits, and counter (4, 7) adds _0007.
            FileNamingScheme scheme = new FileNamingScheme();
            scheme.Add(new FixedStringCharacterNamingItem("Invoices", true));
            scheme.Add(new FixedStringCharacterNamingItem("scan", false));
            scheme.Add(new DateTimeCharacterNamingItem(new DateTime(2024, 1, 2, 15, 30, 5), false, DateFormat.YYYY_MM_DD, TimeFormat.HHMMSS));
            scheme.Add(new CounterCharacterNamingItem(4, 7));

            Assert.Equal("Invoices" + Path.DirectorySeparatorChar + "scan2024-01-02-153005_0007", scheme.ToString());

            // With the current time asked for, a time kept from an earlier day gives today's date.
            DateTimeCharacterNamingItem now = new DateTimeCharacterNamingItem(DateTime.Now.AddDays(-1), false, DateFormat.YYYYMMDD, TimeFormat.None);
            // UseCurrentTime makes ToString read the clock instead of the stored value, which here
            // is a day old, so the text is today's date.
            now.UseCurrentTime = true;
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), now.ToString());
        }

        [Fact]
        public void SavedProjectKeepsItsActionIdShowFlagAndIcon()
        {
            ProjectInfo created = new ProjectInfo();
            // Each of the three values must survive Save and a load of the .plg with the second
            // argument false.
            created.Action.Id = 900;
            created.ShowFlag = 0x12;
            created.IconFile = Path.Combine(folder, "icon.png");
            string plg = Path.Combine(folder, "watch.plg");
            created.Save(plg);

            ProjectInfo loaded = new ProjectInfo(plg, false);
            Assert.Equal(900, loaded.Action.Id);
            Assert.Equal(0x12, loaded.ShowFlag);
            Assert.Equal(created.IconFile, loaded.IconFile);
            // Action 900 with no registry entry to find it counts as not installed.
            Assert.False(loaded.IsActionValid);
        }

        [Fact]
        public void RunProjectHandsOnAndDeletesTheFilesOfBothStreams()
        {
            // Two pages: with DualImage set, page 0 belongs to the first stream and page 1 to the
            // second.
            MakePages(Path.Combine(folder, "feed"), 2);
            ProjectInfo project = new ProjectInfo();
            project.DeleteFileAfterSent = true;
            // The driver's two streams come interleaved: page 0 is the first stream's, page 1 the second's.
            project.ScanProfile.CustomDSData = "[ScanSettings]\nDualImage=1\n";
            project.ScanProfile.SaveSettings = CreateSaveSetting(SaveFormat.JPEG, new FixedStringCharacterNamingItem("first", false));
            project.ScanProfile.SaveSettings2 = CreateSaveSetting(SaveFormat.JPEG, new FixedStringCharacterNamingItem("second", false));
            // The second stream gets its own folder so each stream's result can be checked apart.
            project.ScanProfile.SaveSettings2.TargetFolder = Path.Combine(folder, "saved2");

            string feed = Environment.GetEnvironmentVariable("DEVICERUNNER_FEED");
            Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", Path.Combine(folder, "feed"));
            try
            {
                ProjectManager manager = new ProjectManager(new DeviceManager().GetDeviceInfo("Virtual Scanner"));
                Assert.Equal(ProjectResultCode.Success, manager.RunProject(IntPtr.Zero, project, null, null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", feed);
            }

            // Both streams were saved into their folders, and both files were deleted after sending.
            Assert.Empty(SavedFiles());
            // GetFiles, here and in SavedFiles, throws for a missing folder, so passing shows that
            // both stream folders exist and were emptied.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "saved2")));
        }

        [Fact]
        public void SaveAsksOnceForAnExistingNameAndAddsACounterOrSavesNothing()
        {
            // An existing scan.png makes the scheme's only name collide.
            SaveSetting setting = CreateSaveSetting(SaveFormat.PNG, new FixedStringCharacterNamingItem("scan", false));
            Directory.CreateDirectory(setting.TargetFolder);
            File.WriteAllText(Path.Combine(setting.TargetFolder, "scan.png"), "kept");

            int asked = 0;
            using (InnerImageDB db = new InnerImageDB(MakePages(Path.Combine(folder, "pages"), 2)))
            {
                FileEncodeManager manager = new FileEncodeManager();
                manager.AddSourceFile(db.GetImageReader(0));
                manager.AddSourceFile(db.GetImageReader(1));
                // The callback is asked once for the whole save even with two pages; Counter names
                // the pages scan_0001.png and scan_0002.png and leaves the existing file as it
                // was.
                manager.Save(setting, () => { asked++; return FileNameCreationMode.Counter; });
            }
            Assert.Equal(1, asked);
            Assert.Equal(new[] { "scan.png", "scan_0001.png", "scan_0002.png" }, SavedFiles());
            Assert.Equal("kept", File.ReadAllText(Path.Combine(setting.TargetFolder, "scan.png")));

            using (InnerImageDB db = new InnerImageDB(MakePages(Path.Combine(folder, "pages"), 1)))
            {
                FileEncodeManager manager = new FileEncodeManager();
                manager.AddSourceFile(db.GetImageReader(0));
                // DontSave saves nothing: no result files, and the folder keeps only the earlier
                // names.
                manager.Save(setting, () => FileNameCreationMode.DontSave);
                Assert.Empty(manager.ResultFiles);
            }
            Assert.Equal(new[] { "scan.png", "scan_0001.png", "scan_0002.png" }, SavedFiles());
            Assert.False(File.Exists(".png"));

            // A page whose file cannot be written, here because a folder has its name, is not listed as saved.
            Directory.CreateDirectory(Path.Combine(setting.TargetFolder, "taken.png"));
            // A fresh scheme whose only name, taken.png, is held by a folder instead of a file.
            setting.FileNamingScheme = new FileNamingScheme();
            setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem("taken", false));
            using (InnerImageDB db = new InnerImageDB(MakePages(Path.Combine(folder, "pages"), 1)))
            {
                FileEncodeManager manager = new FileEncodeManager();
                manager.AddSourceFile(db.GetImageReader(0));
                // Overwrite is chosen, yet the write fails because a directory has that name, and
                // the failed page must not appear in ResultFiles.
                manager.Save(setting, () => FileNameCreationMode.Overwrite);
                Assert.Empty(manager.ResultFiles);
            }
        }

        [Fact]
        public void SaveNamesAFileByTheBarcodeOfItsPageAfterTwoSkippedPages()
        {
            // The text doc followed by the barcode item, so the name is doc plus a page's barcode
            // text.
            SaveSetting setting = CreateSaveSetting(SaveFormat.JPEG, new FixedStringCharacterNamingItem("doc", false), new BarcodeCharacterNamingItem());
            using (InnerImageDB db = new InnerImageDB(MakePages(Path.Combine(folder, "pages"), 3)))
            {
                // Two blank pages, then the page whose file barcode names the file.
                db.SetImageProperty(0, "IsBlank", true);
                db.SetImageProperty(1, "IsBlank", true);
                // Only page 2 carries barcode text; pages 0 and 1 are marked blank.
                db.SetImageProperty(2, "File.Barcode.Text", "INV42");
                FileEncodeManager manager = new FileEncodeManager();
                for (int i = 0; i < db.ItemCount; i++)
                {
                    manager.AddSourceFile(db.GetImageReader(i));
                }
                manager.Save(setting, null);
            }

            // The blank pages leave no file, and the single file takes its name from page 2's
            // barcode.
            Assert.Equal(new[] { "docINV42.jpg" }, SavedFiles());
        }
    }
}
