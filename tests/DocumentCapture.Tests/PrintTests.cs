/*
 * Checks the print action and the rules behind it, each test inside its own temporary folder that
 * the constructor makes and Dispose deletes with its contents. CreateStore builds an ActionStore
 * from the .adi definitions with its Location inside that folder, so stored actions stay within
 * the test. The printing test stores a PrintActionImpl aimed at the CUPS-PDF printer and creates
 * it back from the store. It then adds pages made by RunProjectTests.MakePages and counts the
 * pages of the PDF that CUPS-PDF writes. The other tests work on a PrintActionImpl directly: an
 * XML round trip through ActionFactory, clamping of Copies, and the error for an unknown printer.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using Mivolix.Action;
using Mivolix.Action.Print;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Job 10: the print action as MainForm runs it (ActionStore, the print .adi beside DocumentCapture.exe, the
    /// PrintAction.dll plug-in) printing to the CUPS-PDF printer "PDF", and the rules it rests on.
    /// </summary>
    public class PrintTests : IDisposable
    {
        private const string PdfPrinter = "PDF";

        /// <summary>
        /// Type id under which the store, its action manager and ActionFactory file print actions.
        /// </summary>
        private static readonly Guid PrintTypeId = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

        private readonly string folder = Path.Combine(Path.GetTempPath(), "PrintTests" + Guid.NewGuid().ToString("N"));

        public PrintTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The action definitions that ship beside DocumentCapture.exe, as MainForm finds them.
        /// </summary>
        private static string[] DefinitionFiles()
        {
            return Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi");
        }

        private ActionStore CreateStore()
        {
            ActionStore store = new ActionStore(DefinitionFiles());
            // Location is set before Load so the store reads and writes saved actions under the
            // test folder; a second CreateStore in the same test shares that folder and sees what
            // the first one stored.
            store.Location = Path.Combine(folder, "action");
            store.Load();
            return store;
        }

        [Fact]
        public void PrintPrintsEveryPageToThePdfPrinter()
        {
            // When the printer is absent the test fails outright, with the command that adds it,
            // rather than passing without printing.
            if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(PdfPrinter))
            {
                Assert.Fail("The CUPS-PDF printer \"PDF\" is missing. Start cupsd and add it: lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd");
            }

            ActionStore store = CreateStore();
            PrintActionImpl chosen = new PrintActionImpl();
            chosen.Name = PdfPrinter;
            // Update stores the chosen action under the print type, and CreateAction then builds
            // it back by its Id.
            store.Update(PrintTypeId, new IAction[] { chosen });
            IAction action = store.CreateAction(PrintTypeId, chosen.Id);
            foreach (string file in RunProjectTests.MakePages(folder, 3))
            {
                action.AddFile(new DocumentCaptureCore.TargetFileInfo(file));
            }

            Assert.Equal(3, PrintedPages(action));
            // The same action prints every page again.
            Assert.Equal(3, PrintedPages(action));
        }

        /// <summary>
        /// Runs the action and counts the pages of the PDF that its print became.
        /// </summary>
        private static int PrintedPages(IAction action)
        {
            // CUPS-PDF writes the print, a moment later, into ~/PDF of the user who prints.
            string pdfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // PDFs already present are remembered so that only a file made by this print counts;
            // on the second call this also excludes the first call's PDF.
            HashSet<string> before = new HashSet<string>(Directory.Exists(pdfDir) ? Directory.GetFiles(pdfDir, "*.pdf") : new string[0]);
            action.DoAction();

            int pages = -1;
            // Polls every 500 ms, at most 120 times (about a minute), and stops as soon as a page
            // count has been read; -1 comes back if none was.
            for (int wait = 0; wait < 120 && pages < 0; wait++)
            {
                Thread.Sleep(500);
                string printed = Directory.Exists(pdfDir) ? Directory.GetFiles(pdfDir, "*.pdf").Where(f => !before.Contains(f)).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault() : null;
                try
                {
                    if (printed != null)
                    {
                        // Import mode is enough to count pages; opening throws while CUPS-PDF is
                        // still writing, and the catch lets the next poll retry.
                        using (PdfDocument pdf = PdfReader.Open(printed, PdfDocumentOpenMode.Import))
                        {
                            pages = pdf.PageCount;
                        }
                    }
                }
                catch (Exception)
                {
                    // Still being written.
                }
            }
            return pages;
        }

        [Fact]
        public void ChosenActionIsStoredAndPreselectedByTheNextStore()
        {
            PrintActionImpl chosen = new PrintActionImpl();
            chosen.Name = PdfPrinter;
            CreateStore().Update(PrintTypeId, new IAction[] { chosen });

            // MainForm preselects the first stored action of the type.
            ActionStore next = CreateStore();
            // Actions lists the stored actions of the type, and the first one is re-created by its
            // Uid.
            ActionProject stored = next.GetActionManager(PrintTypeId).Actions.First();
            IAction preselected = next.CreateAction(PrintTypeId, stored.Uid);
            Assert.Equal(chosen.Id, preselected.Id);
            Assert.Equal(PdfPrinter, preselected.Name);
        }

        [Fact]
        public void SavedActionReadsBackThroughTheFactory()
        {
            PrintActionImpl saved = new PrintActionImpl();
            saved.Name = "Office Printer";
            saved.Copies = 7;
            saved.FitToPageCheck = false;
            saved.ShowConfirmationScreen = true;
            saved.DeviceRawData = new byte[] { 1, 2, 250 };
            string file = Path.Combine(folder, saved.Id + ".xml");
            saved.Save(file);

            // The factory chooses the concrete type from the type id, so the cast also checks that
            // a PrintActionImpl came back.
            PrintActionImpl read = (PrintActionImpl)new Mivolix.Action.ActionFactory().Create(PrintTypeId, file);
            Assert.Equal(saved.Id, read.Id);
            Assert.Equal("Office Printer", read.Name);
            Assert.Equal(7, read.Copies);
            Assert.False(read.FitToPageCheck);
            Assert.True(read.ShowConfirmationScreen);
            Assert.Equal(new byte[] { 1, 2, 250 }, read.DeviceRawData);

            // An action element with nothing in it ends at its own end tag.
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader("<Actions><PrintAction></PrintAction><Next/></Actions>")))
            {
                reader.ReadToFollowing("PrintAction");
                new PrintActionImpl().ReadXml(reader);
                // ReadXml must consume the empty element's end tag as well, leaving the reader on
                // the sibling Next rather than on PrintAction's end.
                Assert.Equal("Next", reader.Name);
            }
        }

        [Fact]
        public void CopiesParameterIsKeptWithinOneToAThousand()
        {
            PrintActionImpl action = new PrintActionImpl();
            // Out-of-range values are clamped, not rejected: 5000 becomes the top value 1000, and
            // 0 becomes the bottom value 1.
            action.SetParameter("Copies", 5000);
            Assert.Equal(1000, action.Copies);
            action.SetParameter("Copies", 0);
            Assert.Equal(1, action.Copies);
        }

        [Fact]
        public void UnknownPrinterFailsWithTheCannotFindPrinterMessage()
        {
            PrintActionImpl action = new PrintActionImpl();
            action.Name = "No Such Printer " + Guid.NewGuid().ToString("N");
            ActionException ex = Assert.Throws<ActionException>(() => action.DoAction());
            // The message must equal the resource string exactly.
            Assert.Equal(global::PrintAction.Properties.Resources.Message_Error_CannotFindPrinter, ex.Message);
        }
    }
}
