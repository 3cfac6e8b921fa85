/*
 * Tests the main window's start-up, scanner choice and scanning against the scanner named by
 * Scanner, whose pages come from the folder that DEVICERUNNER_FEED names. Each instance saves, in
 * field initializers, the process-wide state it changes: ProjectUtility's private static tempPath,
 * the two DEVICERUNNER variables, the remembered scanner and the synchronization context. The
 * constructor points these at the test's own folder and context, and Dispose puts them all back.
 * Private members of MainForm, ProjectUtility and DeviceManager are reached by reflection.
 * WithDialogs answers modal dialogs from a WinForms timer while an action blocks, and PumpUntil
 * processes messages until background loading reports that it is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Jobs 1 to 4: the start, Scan > Select Scanner, the scan (toolbar and menu) and /T:, with the scanner
    /// stand-in DeviceRunner.exe fed through DEVICERUNNER_FEED, and the rules they rest on. The program's temp
    /// folder, which MainForm wipes at start, is pointed at a folder of the test's own.
    /// </summary>
    public class StartAndScanTests : IDisposable
    {
        internal const string Scanner = "Virtual Scanner";

        private const string SecondScanner = "Second Scanner";

        /// <summary>
        /// Clearing isInitialized makes the next DeviceManager list the scanners again instead of
        /// reusing the earlier list.
        /// </summary>
        private static readonly FieldInfo TempPathField = typeof(ProjectUtility).GetField("tempPath", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo IsInitializedField = typeof(DeviceManager).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "StartAndScanTests" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Field initializers run before the constructor body, so these fields hold the values from
        /// before this test changed anything, ready for Dispose to put back.
        /// </summary>
        private readonly object tempPath = TempPathField.GetValue(null);

        private readonly string feed = Environment.GetEnvironmentVariable("DEVICERUNNER_FEED");

        private readonly string scanners = Environment.GetEnvironmentVariable("DEVICERUNNER_SCANNERS");

        private readonly string lastScanner = AppGlobalSettings.Instance.LastSelectedScanner;

        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public StartAndScanTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "feed"));
            // Redirected before any MainForm exists, since MainForm wipes this folder at start.
            TempPathField.SetValue(null, Path.Combine(folder, "EpCU"));
            Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", Path.Combine(folder, "feed"));
            // The scan's load worker reports back through the UI thread's context, as under Application.Run.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Environment.SetEnvironmentVariable("DEVICERUNNER_FEED", feed);
            // Reset only when a test changed the list, so the other tests do not cause a fresh
            // listing.
            if (Environment.GetEnvironmentVariable("DEVICERUNNER_SCANNERS") != scanners)
            {
                // The next DeviceManager lists the scanners anew, without the test's.
                Environment.SetEnvironmentVariable("DEVICERUNNER_SCANNERS", scanners);
                IsInitializedField.SetValue(null, false);
            }
            // Remember also writes the settings file, so the restored scanner reaches disk as
            // well.
            Remember(lastScanner);
            TempPathField.SetValue(null, tempPath);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Sets the remembered scanner and saves the settings file at once, so the next MainForm
        /// reads it; null means no scanner is remembered.
        /// </summary>
        internal static void Remember(string scanner)
        {
            AppGlobalSettings.Instance.LastSelectedScanner = scanner;
            AppGlobalSettings.SaveToXmlFile();
        }

        /// <summary>
        /// Makes DeviceRunner.exe list these scanners at the next DeviceManager.
        /// </summary>
        private static void ListScanners(string names)
        {
            // Both steps are needed: the variable alone has no effect while DeviceManager still
            // counts as initialized.
            Environment.SetEnvironmentVariable("DEVICERUNNER_SCANNERS", names);
            IsInitializedField.SetValue(null, false);
        }

        /// <summary>
        /// A white image of the given size in <paramref name="dir"/>.
        /// </summary>
        private static void MakeImage(string dir, string name, int width, int height)
        {
            using (Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                }
                image.Save(Path.Combine(dir, name), ImageFormat.Png);
            }
        }

        /// <summary>
        /// Reads MainForm's private projectManager so tests can see whether a scanner change
        /// replaced it.
        /// </summary>
        private static ProjectManager GetProjectManager(MainForm form)
        {
            return (ProjectManager)typeof(MainForm).GetField("projectManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        internal static ToolStripItem FindItem(MainForm form, string stripName, string itemName)
        {
            return ((ToolStrip)form.Controls[stripName]).Items[itemName];
        }

        private static ToolStripItem FindMenuItem(MainForm form, string itemName)
        {
            // Items of the Scan menu are found in scanToolStripMenuItem's drop-down.
            return ((ToolStripMenuItem)form.MainMenuStrip.Items["scanToolStripMenuItem"]).DropDownItems[itemName];
        }

        /// <summary>
        /// Runs <paramref name="action"/> while a timer answers the modal dialogs it opens: each is handed to
        /// <paramref name="answer"/>, or closed when that returns false or the timeout has passed. Returns the
        /// type names of the dialogs seen. The scan's own progress dialog is left alone.
        /// </summary>
        internal static List<string> WithDialogs(Action action, Func<Form, bool> answer)
        {
            List<string> seen = new List<string>();
            List<Form> answered = new List<Form>();
            // One deadline for the whole call: once 30 seconds have passed, even the progress
            // dialog is closed.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                // A WinForms timer ticks on this thread, so it fires only while messages are
                // pumped, which is when action is blocked inside a modal dialog's loop.
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    // Only modal, visible forms not yet answered are handled; ToArray takes a
                    // copy, because closing a dialog changes OpenForms.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).Except(answered).ToArray())
                    {
                        // The progress dialog is left until the deadline so the scan can finish on
                        // its own.
                        if (dialog is ScanProgressDialog && DateTime.Now < deadline)
                        {
                            continue;
                        }
                        // A dialog may stay open a moment after it was answered; it is answered once.
                        answered.Add(dialog);
                        seen.Add(dialog.GetType().Name);
                        // true means answer has already dealt with the dialog, for example by
                        // clicking its button; false leaves closing to this code, which the
                        // selector treats as a cancel.
                        if (!answer(dialog))
                        {
                            dialog.Close();
                        }
                    }
                };
                timer.Start();
                // action runs synchronously on this thread, and the dialogs it opens run their own
                // message loops, inside which the timer answers them.
                action();
            }
            return seen;
        }

        /// <summary>
        /// Processes window messages until <paramref name="done"/> holds, for at most 30 seconds.
        /// </summary>
        internal static void PumpUntil(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // Returns on timeout without failing; the asserts that follow catch a load that did
            // not finish.
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void StartAsksForAScannerWhenNoneIsRememberedAndOpensTheMainWindowWithTheRememberedOne()
        {
            // With no scanner remembered, the constructor shows the selector, and closing it
            // unanswered makes the constructor throw OperationCanceledException.
            Remember(null);
            List<string> seen = WithDialogs(() => Assert.Throws<OperationCanceledException>(() => new MainForm()), dialog => false);
            Assert.Equal(new[] { "DeviceSelectorForm" }, seen);

            Remember(Scanner);
            MainForm form = null;
            // With a scanner remembered, no dialog may appear.
            seen = WithDialogs(() => form = new MainForm(), dialog => false);
            using (form)
            {
                Assert.Empty(seen);
                Assert.Equal(new[] { "fileToolStripMenuItem", "scanToolStripMenuItem", "editToolStripMenuItem", "helpToolStripMenuItem" },
                    form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Name).ToArray());
                Assert.IsType<ThumbnailView>(form.Controls["thumbnailView1"]);
                Assert.IsType<StatusStrip>(form.Controls["statusStrip1"]);
                Assert.True(FindItem(form, "scanToolStrip", "scanToolStripButton").Enabled);
                Assert.Equal(Scanner, GetProjectManager(form).Device.DriverInfo.Name);

                // A /T: scanner that is not there is ignored, as start-up does with it.
                ProjectManager kept = GetProjectManager(form);
                // LoadDeviceSettings(string) is private; an unknown name must leave the current
                // ProjectManager in place.
                typeof(MainForm).GetMethod("LoadDeviceSettings", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null)
                    .Invoke(form, new object[] { "Gone Scanner" });
                Assert.Same(kept, GetProjectManager(form));
            }
        }

        [Fact]
        public void SelectScannerKeepsTheScannerOnCancelAndMakesAProjectManagerForTheChosenOneOnOk()
        {
            // Two scanners, so the selector has a second one to pick.
            ListScanners(Scanner + "," + SecondScanner);
            Remember(Scanner);
            using (MainForm form = new MainForm())
            {
                ProjectManager first = GetProjectManager(form);
                ToolStripItem selectScanner = FindMenuItem(form, "selectScannerToolStripMenuItem");
                // The user picks the second scanner, then presses OK or Cancel.
                Func<bool, Func<Form, bool>> choose = ok => dialog =>
                {
                    // Selects the second scanner and clicks OK or Cancel; it returns true because
                    // the click closes the dialog itself.
                    DeviceSelectorForm selector = (DeviceSelectorForm)dialog;
                    selector.SelectedDevice = SecondScanner;
                    (ok ? selector.AcceptButton : selector.CancelButton).PerformClick();
                    return true;
                };

                Assert.Equal(new[] { "DeviceSelectorForm" }, WithDialogs(selectScanner.PerformClick, choose(false)));
                // Cancel keeps both the manager and the remembered scanner, even though another
                // scanner was selected in the dialog.
                Assert.Same(first, GetProjectManager(form));
                Assert.Equal(Scanner, AppGlobalSettings.Instance.LastSelectedScanner);

                Assert.Equal(new[] { "DeviceSelectorForm" }, WithDialogs(selectScanner.PerformClick, choose(true)));
                // OK makes a new manager for the chosen scanner and remembers that scanner.
                Assert.NotSame(first, GetProjectManager(form));
                Assert.Equal(SecondScanner, GetProjectManager(form).Device.DriverInfo.Name);
                Assert.Equal(SecondScanner, AppGlobalSettings.Instance.LastSelectedScanner);
            }
        }

        [Fact]
        public void ScanAddsTheFeedPagesInOrderNamedImgDateCounterAndAnEmptyFeedAddsNothing()
        {
            string feedDir = Path.Combine(folder, "feed");
            // The sizes differ in both directions, so both the order and the size of each page can
            // be checked.
            MakeImage(feedDir, "a.png", 300, 400);
            MakeImage(feedDir, "b.png", 200, 100);
            MakeImage(feedDir, "c.png", 250, 150);
            // A fresh default naming scheme: img, today's date, "_", a counter from 001.
            File.Delete(Path.Combine(SpecialPath.PhotoScanDataFolder, "defaultNameSetting.ini"));
            // Expected prefix: img and today's date in the program's default format; the scanned
            // pages then get _001, _002 and _003.
            string name = "img" + new DateTimeCharacterNamingItem(DateTime.Now, ProjectUtility.GetDefaultDateFormat());
            Remember(Scanner);
            using (MainForm form = new MainForm())
            {
                form.Show();
                // This label shows text while pages load and is empty once loading is over, which
                // PumpUntil waits for.
                ToolStripItem loading = FindItem(form, "statusStrip1", "toolStripStatusLabel1");
                ImageDatabase database = form.GetDatabase();

                // No dialog may appear during the scan; the progress dialog is not counted while
                // it runs.
                Assert.Empty(WithDialogs(FindItem(form, "scanToolStrip", "scanToolStripButton").PerformClick, dialog => false));
                PumpUntil(() => loading.Text.Length == 0);

                Assert.Equal(new[] { new Size(300, 400), new Size(200, 100), new Size(250, 150) },
                    Enumerable.Range(0, database.ItemCount).Select(database.GetImageSize).ToArray());
                Assert.Equal(new[] { name + "_001", name + "_002", name + "_003" },
                    Enumerable.Range(0, database.ItemCount).Select(i => (string)database.GetImageProperty(i, "DisplayName")).ToArray());
                // The first page is selected; the status bar shows its name and pixel size.
                Assert.Equal(string.Format(Resources.String_ItemInfo, "1", "300", "400"), FindItem(form, "statusStrip1", "pageInfoToolStripStatusLabel").Text);

                // An empty feed makes the next scan deliver no pages.
                foreach (string file in Directory.GetFiles(feedDir))
                {
                    File.Delete(file);
                }
                Assert.Empty(WithDialogs(FindMenuItem(form, "startScanToolStripMenuItem").PerformClick, dialog => false));
                PumpUntil(() => loading.Text.Length == 0);
                // The three earlier pages remain, and nothing was added.
                Assert.Equal(3, database.ItemCount);
            }
        }

        [Fact]
        public void StartWithTScansWithThatScannerAtOnce()
        {
            MakeImage(Path.Combine(folder, "feed"), "a.png", 120, 80);
            MakeImage(Path.Combine(folder, "feed"), "b.png", 80, 120);
            // A fresh program: no scanner remembered, so only /T: keeps the scanner dialog away.
            string tmp = Path.Combine(folder, "tmp");
            Directory.CreateDirectory(tmp);
            // The program runs as its own mono process, with /T: and the scanner name quoted
            // together as one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" \"/T:" + Scanner + "\"");
            // UseShellExecute must be false for the environment variables below to take effect.
            start.UseShellExecute = false;
            // Config and temp folders inside the test folder keep the child away from any
            // remembered scanner and the shared temp folder; removing DEVICERUNNER_SCANNERS leaves
            // its default scanner list.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
            start.EnvironmentVariables["TMPDIR"] = tmp;
            start.EnvironmentVariables["DEVICERUNNER_FEED"] = Path.Combine(folder, "feed");
            start.EnvironmentVariables.Remove("DEVICERUNNER_SCANNERS");
            using (Process program = Process.Start(start))
            {
                try
                {
                    // Success is seen from outside: the child's scanned pages appear as PNGs
                    // anywhere under TMPDIR/EpCU.
                    Func<string[]> pages = () => Directory.Exists(Path.Combine(tmp, "EpCU"))
                        ? Directory.GetFiles(Path.Combine(tmp, "EpCU"), "*.png", SearchOption.AllDirectories)
                        : new string[0];
                    DateTime deadline = DateTime.Now.AddSeconds(30);
                    // The wait ends early if the program exits, or after 30 seconds.
                    while (pages().Length < 2 && !program.HasExited && DateTime.Now < deadline)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(2, pages().Length);
                }
                finally
                {
                    // A program still running after the check is killed, and the wait for its exit
                    // is bounded at 5 seconds.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                    program.WaitForExit(5000);
                }
            }
        }

        [Fact]
        public void DeviceManagerListsTheScannersAndReadsTheModelInfoDeviceRunnerWrites()
        {
            ListScanners(Scanner + "," + SecondScanner);
            // Deleting the device info file makes the manager write model info afresh.
            File.Delete(SpecialPath.DeviceInfoFile);
            DeviceManager manager = new DeviceManager();
            // The scanners are listed in the order given in DEVICERUNNER_SCANNERS.
            Assert.Equal(new[] { Scanner, SecondScanner }, manager.Devices.Select(device => device.Name).ToArray());

            DeviceInfo first = manager.GetDeviceInfo(Scanner);
            DeviceInfo second = manager.GetDeviceInfo(SecondScanner);
            Assert.NotEqual(0, second.ModelId);
            Assert.NotEqual(ScannerEventType.Hopper, second.EventType);
            Assert.Equal(SecondScanner, second.DriverInfo.Name);
            // Reading the second scanner's model info kept the first one's.
            IniDocument scanModule = new IniDocument();
            scanModule.Load(SpecialPath.DeviceInfoFile);
            // DeviceInfo.Create reads the first scanner's entry back from the file, proving that
            // reading the second scanner's info kept it.
            Assert.Equal(first.ModelId, DeviceInfo.Create(Scanner, scanModule).ModelId);
        }

        [Fact]
        public void SelectorAsksWhenTheRememberedScannerIsGone()
        {
            using (DeviceSelectorForm selector = new DeviceSelectorForm())
            {
                // An unlisted name makes the selector ask to be shown and fall back to Scanner.
                selector.SelectedDevice = "Gone Scanner";
                Assert.True(selector.ShouldShowSelector);
                Assert.Equal(Scanner, selector.SelectedDevice);
            }
        }

        /// <summary>
        /// The size check reads only the PNG header, so a header claiming the size stands for the page.
        /// </summary>
        private string MakePngHeader(int width, int height)
        {
            string file = Path.Combine(folder, width + "x" + height + ".png");
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // Signature bytes, then an IHDR chunk and a two-byte IDAT; only the header has to
                // be right for the size check.
                writer.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
                // Each chunk is a four-byte big-endian length, the four-letter type, the data,
                // then four zero bytes.
                Action<string, byte[]> chunk = (type, data) =>
                {
                    writer.Write(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
                    writer.Write(type.ToCharArray());
                    writer.Write(data);
                    writer.Write(new byte[4]);
                };
                // Width and height fill the first 8 bytes of IHDR big-endian; for example 7500 is
                // written as 00 00 1D 4C.
                chunk("IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
                    (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 });
                chunk("IDAT", new byte[] { 0x78, 0x9C });
            }
            return file;
        }

        [Fact]
        public void ScanRejectsPagesOf90000000PixelsOrMore()
        {
            Remember(Scanner);
            // IsPermissibleSize is private and takes a file path.
            MethodInfo isPermissibleSize = typeof(MainForm).GetMethod("IsPermissibleSize", BindingFlags.NonPublic | BindingFlags.Instance);
            using (MainForm form = new MainForm())
            {
                // 7499 × 12000 = 89,988,000 pixels is accepted; 7500 × 12000 = 90,000,000 reaches
                // the limit and is refused.
                Assert.True((bool)isPermissibleSize.Invoke(form, new object[] { MakePngHeader(7499, 12000) }));
                Assert.False((bool)isPermissibleSize.Invoke(form, new object[] { MakePngHeader(7500, 12000) }));
            }
        }

        [Fact]
        public void NamingCounterGoesOnFromTheSavedDefaultScheme()
        {
            // A saved default scheme of img and a three-digit counter at 41; MainForm reads it,
            // and CreateNew(null) carries on from there, giving img041 and then img042.
            FileNamingScheme saved = new FileNamingScheme();
            saved.Add(new FixedStringCharacterNamingItem("img", false));
            saved.Add(new CounterCharacterNamingItem(3, 41));
            saved.Save(Path.Combine(SpecialPath.PhotoScanDataFolder, "defaultNameSetting.ini"));
            Remember(Scanner);
            using (MainForm form = new MainForm())
            {
                Assert.Equal("img041", form.CreateNew(null));
                Assert.Equal("img042", form.CreateNew(null));
            }
            // Removed so that later tests start from a fresh default scheme.
            File.Delete(Path.Combine(SpecialPath.PhotoScanDataFolder, "defaultNameSetting.ini"));
        }

        /// <summary>
        /// Name provider for the loader: it keeps each base name unchanged and gives new items an
        /// empty name, so loading does not depend on MainForm's naming.
        /// </summary>
        private sealed class FileNames : IImageNameProvider
        {
            public string Create(string baseName)
            {
                return baseName;
            }

            public string CreateNew(FileNamingScheme scheme)
            {
                return String.Empty;
            }
        }

        [Fact]
        public void PagesLoadInScanOrderWithPage10AfterPage9()
        {
            for (int i = 1; i <= 10; i++)
            {
                // Feed pages f01 to f10 with widths 101 to 110; the two-digit numbers keep f10
                // after f09 in name order.
                MakeImage(Path.Combine(folder, "feed"), "f" + i.ToString("00") + ".png", 100 + i, 50);
            }
            string setting = Path.Combine(folder, "setting.ini");
            new ScanSetting().Save(setting);
            ScanResult result;
            // Scans straight through DeviceRunner without MainForm; pages receives the paths of
            // the scanned files.
            List<string> pages = DeviceRunner.DoScan(IntPtr.Zero, Scanner, setting, false, false, false, out result);

            // Previews are sized for the screen, as MainForm sets it up at start.
            using (Bitmap screen = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(screen))
            {
                ScreenManager.Create(g);
            }
            ImageDatabase database = new ImageDatabase();
            database.SetImageFactory(new PngReaderFactory());
            database.SetReaderFactory(new PngReaderFactory());
            FileLoadParam param = new FileLoadParam();
            param.IsTemporary = true;
            // Handed over in reverse: the loader puts them in order.
            param.Files = Enumerable.Reverse(pages).ToArray();
            // LoadImages runs synchronously here, with no worker and a fresh DoWorkEventArgs.
            new ImageLoader(database, new FileNames()).LoadImages(param, null, new DoWorkEventArgs(null));

            // Widths 101 to 110 in order show that the reversed list was put back in order, with
            // page 10 after page 9.
            Assert.Equal(Enumerable.Range(101, 10).ToArray(), Enumerable.Range(0, database.ItemCount).Select(i => database.GetImageSize(i).Width).ToArray());

            // Files inserted at a page go there in name order.
            MakeImage(folder, "g1.png", 201, 50);
            MakeImage(folder, "g2.png", 202, 50);
            param.Operation = FileLoadOperation.Insert;
            // Position 1 is after the first page.
            param.InsertPosition = 1;
            // Given as g2 then g1; name order puts g1 (width 201) before g2 (202), and both before
            // the old second page (102).
            param.Files = new[] { Path.Combine(folder, "g2.png"), Path.Combine(folder, "g1.png") };
            new ImageLoader(database, new FileNames()).LoadImages(param, null, new DoWorkEventArgs(null));
            Assert.Equal(new[] { 101, 201, 202, 102 }, Enumerable.Range(0, 4).Select(i => database.GetImageSize(i).Width).ToArray());
        }
    }
}
