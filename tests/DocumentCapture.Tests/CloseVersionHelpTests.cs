/*
 * These tests check four things: application settings written by SaveToXmlFile come back through
 * LoadFromXmlFile, a saved naming scheme resumes its counter when loaded, the version dialog's
 * labels and icon come from the assembly's attributes, and the private HelpUtility.GetHelpFile
 * picks a help file under the local folder for the UI culture. The tests that change shared state
 * (the settings singleton, the XDG_CONFIG_HOME variable, the thread's UI culture, folders beside
 * the assembly) put it back in finally, so tests that run later see the original values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Jobs 11-13: what closing saves and the next start reads back, the version dialog and the help file lookup.
    /// </summary>
    public class CloseVersionHelpTests
    {
        [Fact]
        public void SettingsSavedOnCloseAreReadBackAtTheNextStart()
        {
            // The old value, null if it was unset, is kept for finally. Pointing the variable at a
            // new temp folder makes the save land there rather than in the user's configuration,
            // as the path checked below shows.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            AppGlobalSettings before = AppGlobalSettings.Instance;
            string folder = Path.Combine(Path.GetTempPath(), "CloseVersionHelpTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
                AppGlobalSettings.Instance = new AppGlobalSettings()
                {
                    WindowWidth = 1108, WindowHeight = 827, IsMaximized = true,
                    PreviewWindowWidth = 708, PreviewWindowHeight = 527, LastSelectedScanner = "Virtual Scanner"
                };
                AppGlobalSettings.SaveToXmlFile();
                // A default instance replaces the saved one, so the asserts can pass only if
                // LoadFromXmlFile really reads the values back from disk.
                AppGlobalSettings.Instance = new AppGlobalSettings();

                AppGlobalSettings.LoadFromXmlFile();

                Assert.True(File.Exists(Path.Combine(folder, "Mivolix", "Copy Utility", "Copy Utility.config")));
                AppGlobalSettings read = AppGlobalSettings.Instance;
                Assert.Equal(new[] { 1108, 827, 708, 527 }, new[] { read.WindowWidth, read.WindowHeight, read.PreviewWindowWidth, read.PreviewWindowHeight });
                Assert.True(read.IsMaximized);
                Assert.Equal("Virtual Scanner", read.LastSelectedScanner);
            }
            finally
            {
                AppGlobalSettings.Instance = before;
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DefaultNamingSchemeSavedAndLoadedContinuesTheCounter()
        {
            // The default scheme as MainForm makes it, after two pages were named.
            FileNamingScheme scheme = new FileNamingScheme();
            scheme.Add(new FixedStringCharacterNamingItem("img", false));
            scheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, DateFormat.YYYYMMDD));
            CounterCharacterNamingItem counter = new CounterCharacterNamingItem(3, 1);
            scheme.Add(counter);
            // Adding 2 stands for two named pages. The expected name ends in _003, so Load must
            // restore the advanced counter rather than the value the item was built with.
            counter.Counter = counter.Counter + 2;
            string file = Path.Combine(Path.GetTempPath(), "defaultNameSetting" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                scheme.Save(file);

                FileNamingScheme loaded = new FileNamingScheme();
                loaded.Load(file);

                // The date part is formatted with the invariant culture, so the expected text does
                // not depend on the machine's culture.
                Assert.Equal("img" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "_003", loaded.ToString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void VersionDialogShowsTheAssemblysProductVersionCopyrightAndIcon()
        {
            Assembly assembly = typeof(VersionDialog).Assembly;
            using (VersionDialog dialog = new VersionDialog())
            {
                Assert.Equal(((AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))).Product,
                    dialog.Controls["productLabel"].Text);
                Assert.Equal(assembly.GetName().Version.ToString(3), dialog.Controls["versionLabel"].Text);
                Assert.Equal(((AssemblyCopyrightAttribute)assembly.GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright,
                    dialog.Controls["copyrightLabel"].Text);
                // The icon control must hold an image, not merely exist.
                Assert.NotNull(((PictureBox)dialog.Controls["iconPicture"]).Image);
            }
        }

        [Fact]
        public void HelpFileIsTheLanguagesFileUnderLocal()
        {
            // pt-BR (0416) has no folder of its own, so the Portuguese help (0816) is the one.
            string local = Path.Combine(Path.GetDirectoryName(typeof(HelpUtility).Assembly.Location), "local");
            // This remembers whether local already existed, so cleanup removes only the 0816
            // folder if it did, or the whole local folder if this test created it.
            bool hadLocal = Directory.Exists(local);
            string help = Path.Combine(Path.Combine(local, "0816"), "CUHELP.chm");
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            Directory.CreateDirectory(Path.GetDirectoryName(help));
            File.WriteAllText(help, "");
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                // GetHelpFile is private and static, so it is found by reflection and invoked with
                // no target and no arguments.
                MethodInfo getHelpFile = typeof(HelpUtility).GetMethod("GetHelpFile", BindingFlags.NonPublic | BindingFlags.Static);

                Assert.Equal(help, (string)getHelpFile.Invoke(null, null));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                File.Delete(help);
                // Deleting recursively also removes the empty help file and any folders made above
                // it.
                Directory.Delete(hadLocal ? Path.GetDirectoryName(help) : local, true);
            }
        }
    }
}
