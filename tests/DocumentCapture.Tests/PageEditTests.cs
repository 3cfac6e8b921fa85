/*
 * Drives the main window through page edits: viewing, rotating, deleting, selecting all and
 * reordering scanned pages. It also checks the rotation, PNG reading, page layout and zoom code
 * that those edits use. Each window test first calls ScanPages, which writes PNG pages into the
 * feed folder, opens MainForm, clicks scan and waits for loading to end. Small helpers then reach
 * the thumbnail list, its toolbar and context menu and the edit menu by control name, or by
 * reflection where a member is non-public. Preview window settings are saved in fields when the
 * class is built and restored in Dispose before the shared scan setup is disposed. Lower-level
 * tests call RotationEffect, the PNG reader and writer, the layouts and the zooms directly, with
 * files placed in the feed folder's parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;
using Mivolix.PhotoScan.IO;
using Xunit;

namespace DocumentCapture.Tests
{
    /// <summary>
    /// Jobs 5 to 9: view, rotate, delete, select all and reorder pages scanned with the scanner stand-in, and the rules
    /// they rest on. StartAndScanTests sets the scan up (feed and temp folders, display context) and cleans up.
    /// </summary>
    public class PageEditTests : IDisposable
    {
        /// <summary>
        /// Built with each test class instance, so every test gets its own scan setup; it is
        /// disposed last in Dispose, after the settings are put back.
        /// </summary>
        private readonly StartAndScanTests scan = new StartAndScanTests();

        /// <summary>
        /// Captured before any test runs, because the view test resizes the preview window and
        /// these global settings would otherwise leak into later tests.
        /// </summary>
        private readonly Size previewSize = new Size(AppGlobalSettings.Instance.PreviewWindowWidth, AppGlobalSettings.Instance.PreviewWindowHeight);

        /// <summary>
        /// Captured for the same reason; the view test sets PreviewIsMaximized to true near its
        /// end.
        /// </summary>
        private readonly bool previewIsMaximized = AppGlobalSettings.Instance.PreviewIsMaximized;

        /// <summary>
        /// The test's folder, deleted at its end.
        /// </summary>
        private static string Folder
        {
            // The parent of the feed folder, so files written here sit outside the folder that
            // ScanPages fills.
            get { return Path.GetDirectoryName(Environment.GetEnvironmentVariable("DEVICERUNNER_FEED")); }
        }

        public void Dispose()
        {
            // Settings are restored before scan.Dispose so they are back in place whatever that
            // cleanup does.
            AppGlobalSettings.Instance.PreviewWindowWidth = previewSize.Width;
            AppGlobalSettings.Instance.PreviewWindowHeight = previewSize.Height;
            AppGlobalSettings.Instance.PreviewIsMaximized = previewIsMaximized;
            scan.Dispose();
        }

        /// <summary>
        /// The main window, shown, holding one scanned page per size: white with a red top left quarter.
        /// </summary>
        private static MainForm ScanPages(params Size[] sizes)
        {
            string feed = Environment.GetEnvironmentVariable("DEVICERUNNER_FEED");
            // Page i is saved as p{i}.png, so three sizes give p0.png, p1.png and p2.png.
            for (int i = 0; i < sizes.Length; i++)
            {
                using (Bitmap image = new Bitmap(sizes[i].Width, sizes[i].Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.Clear(Color.White);
                        // For 60 x 40 the red block covers pixels 0 to 14 across and 0 to 9 down;
                        // an unrotated page cannot show it anywhere else, which lets rotation
                        // tests read the turn direction.
                        g.FillRectangle(Brushes.Red, 0, 0, sizes[i].Width / 4, sizes[i].Height / 4);
                    }
                    image.Save(Path.Combine(feed, "p" + i + ".png"), ImageFormat.Png);
                }
            }
            StartAndScanTests.Remember(StartAndScanTests.Scanner);
            MainForm form = new MainForm();
            form.Show();
            // The label is fetched before scanning so the pump below can poll its text.
            ToolStripItem loading = StartAndScanTests.FindItem(form, "statusStrip1", "toolStripStatusLabel1");
            StartAndScanTests.WithDialogs(StartAndScanTests.FindItem(form, "scanToolStrip", "scanToolStripButton").PerformClick, dialog => false);
            // Loading counts as finished once the status label is empty; only then is the item
            // count checked.
            StartAndScanTests.PumpUntil(() => loading.Text.Length == 0);
            // One database item per requested size, or the test stops here.
            Assert.Equal(sizes.Length, form.GetDatabase().ItemCount);
            return form;
        }

        private static ThumbnailView Thumbnails(MainForm form)
        {
            // Controls are looked up by their designer names; a renamed control turns these casts
            // into null reference failures.
            return (ThumbnailView)form.Controls["thumbnailView1"];
        }

        private static ListView ThumbnailList(MainForm form)
        {
            return (ListView)Thumbnails(form).Controls["thumbnailListView"];
        }

        private static ToolStripItem EditMenuItem(MainForm form, string name)
        {
            return ((ToolStripMenuItem)form.MainMenuStrip.Items["editToolStripMenuItem"]).DropDownItems[name];
        }

        private static ToolStripItem ThumbnailButton(MainForm form, string name)
        {
            return ((ToolStrip)Thumbnails(form).Controls["thumbnailToolStrip"]).Items[name];
        }

        private static ToolStripItem ContextMenuItem(MainForm form, string name)
        {
            // The context menu is a non-public instance field of ThumbnailView, so it is reached
            // by reflection; the name must match the field exactly.
            FieldInfo menu = typeof(ThumbnailView).GetField("thumbnailContextMenuStrip", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((ContextMenuStrip)menu.GetValue(Thumbnails(form))).Items[name];
        }

        /// <summary>
        /// Raises a control's event as Windows Forms does, through its protected On method.
        /// </summary>
        private static void Raise(Control control, string onEvent, EventArgs e)
        {
            // GetMethod finds the protected virtual On method declared on Control, and Invoke
            // dispatches virtually, so overrides in ListView or ZoomViewForm run as they would for
            // a real event.
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        private static string[] Labels(MainForm form)
        {
            // Item texts in display order; the tests expect them renumbered 1 to n after every
            // delete or move.
            return ThumbnailList(form).Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        [Fact]
        public void ViewShowsThePageUntilEscAndKeepsTheWindowSize()
        {
            using (MainForm form = ScanPages(new Size(60, 40)))
            {
                // The settings object is shared, so values set by the dialog can be read back here
                // after it closes.
                AppGlobalSettings settings = AppGlobalSettings.Instance;
                Image shown = null;
                Size opened = Size.Empty;
                bool closedByEsc = false;
                // The user looks at the page, makes the window 500 x 400 and presses Esc.
                Func<Form, bool> view = dialog =>
                {
                    shown = ((ZoomViewForm)dialog).TargetImage;
                    opened = dialog.Size;
                    dialog.Size = new Size(500, 400);
                    Raise(dialog, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                    closedByEsc = !dialog.Visible;
                    return closedByEsc;
                };

                // A double click on the list must open exactly one dialog, the zoom view.
                Assert.Equal(new[] { "ZoomViewForm" }, StartAndScanTests.WithDialogs(() => Raise(ThumbnailList(form), "OnDoubleClick", EventArgs.Empty), view));
                // The view gets the database's own image object, not a copy.
                Assert.Same(form.GetDatabase().GetImage(0), shown);
                Assert.True(closedByEsc);
                // Closing stored the size the user left, 500 x 400, in the settings.
                Assert.Equal(new Size(500, 400), new Size(settings.PreviewWindowWidth, settings.PreviewWindowHeight));
                Assert.False(settings.PreviewIsMaximized);

                // The second opening, from the toolbar button, starts at the stored 500 x 400.
                Assert.Equal(new[] { "ZoomViewForm" }, StartAndScanTests.WithDialogs(ThumbnailButton(form, "zoomToolStripButton").PerformClick, view));
                Assert.Equal(new Size(500, 400), opened);
                // A window closed maximized opens maximized (Xvfb has no window manager to maximize it).
                settings.PreviewIsMaximized = true;
                // Only the constructor is checked here, because no window manager is present to
                // apply the maximized state.
                using (ZoomViewForm next = new ZoomViewForm())
                {
                    Assert.Equal(FormWindowState.Maximized, next.WindowState);
                }
            }
        }

        /// <summary>
        /// Clicks a rotate item and lets BusyDialog run; any other dialog, such as an error message, is closed and
        /// fails the test.
        /// </summary>
        private static void Rotate(ToolStripItem item)
        {
            // Any dialog name other than BusyDialog stays in the returned list and fails
            // DoesNotContain.
            Assert.DoesNotContain(StartAndScanTests.WithDialogs(item.PerformClick, dialog => dialog is BusyDialog), name => name != "BusyDialog");
        }

        /// <summary>
        /// Checks that the first page file is <paramref name="scanned"/> turned clockwise by <paramref name="quarters"/>
        /// quarter turns, pixel for pixel, and that the database has its new size.
        /// </summary>
        private static void AssertTurned(ImageDatabase database, Bitmap scanned, int quarters)
        {
            // Width and height of the unturned scan, used by the source mapping below.
            int w = scanned.Width;
            int h = scanned.Height;
            using (Bitmap page = new Bitmap(database.GetFiles().First()))
            {
                // An even number of quarter turns keeps the size; an odd number swaps it, so a 60
                // x 40 scan becomes 40 x 60.
                Assert.Equal(quarters % 2 == 0 ? scanned.Size : new Size(h, w), page.Size);
                // The database's stored size must match the file on disk.
                Assert.Equal(page.Size, database.GetImageSize(0));
                for (int y = 0; y < page.Height; y++)
                {
                    for (int x = 0; x < page.Width; x++)
                    {
                        // A clockwise quarter turn moves the source pixel (sx, sy) to (h - 1 - sy, sx).
                        Point source = new[] { new Point(x, y), new Point(y, h - 1 - x), new Point(w - 1 - x, h - 1 - y), new Point(w - 1 - y, x) }[quarters];
                        // Comparing first and asserting only on a mismatch avoids one assertion
                        // per pixel; the assertion then reports both colours and the place.
                        if (page.GetPixel(x, y) != scanned.GetPixel(source.X, source.Y))
                        {
                            Assert.Equal(scanned.GetPixel(source.X, source.Y) + " at " + new Point(x, y), page.GetPixel(x, y) + " at " + new Point(x, y));
                        }
                    }
                }
            }
        }

        [Fact]
        public void RotateTurnsTheSelectedPageAndItsThumbnailAndStatusBarFollow()
        {
            using (MainForm form = ScanPages(new Size(60, 40)))
            {
                ImageDatabase database = form.GetDatabase();
                // One page, so exactly one file.
                string scannedFile = database.GetFiles().Single();
                using (Bitmap scanned = new Bitmap(scannedFile))
                {
                    Rotate(EditMenuItem(form, "right90ToolStripMenuItem"));
                    AssertTurned(database, scanned, 1);
                    // Rotating writes the page to a new file, and the old one must be gone.
                    Assert.False(File.Exists(scannedFile));
                    // After one turn the status label shows page 1 at 40 by 60.
                    Assert.Equal(string.Format(Resources.String_ItemInfo, "1", "40", "60"), StartAndScanTests.FindItem(form, "statusStrip1", "pageInfoToolStripStatusLabel").Text);
                    // The thumbnail turned too: upright, with the red corner now top right.
                    Bitmap thumbnail = (Bitmap)database.GetCachedThumbnail(0);
                    Assert.True(thumbnail.Height > thumbnail.Width);
                    // Pixel (width - 10, 10) sits inside the red corner after a clockwise turn.
                    Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(thumbnail.Width - 10, 10).ToArgb());

                    // Turns add up across different controls: 1 + 1 gives 2 quarters, two more
                    // give 4, which is 0, and one left turn from 0 gives 3.
                    Rotate(ThumbnailButton(form, "rotateRight90ToolStripButton"));
                    AssertTurned(database, scanned, 2);
                    Rotate(ContextMenuItem(form, "rotateRight90ToolStripMenuItem"));
                    Rotate(EditMenuItem(form, "right90ToolStripMenuItem"));
                    AssertTurned(database, scanned, 0);
                    Rotate(ThumbnailButton(form, "rotateLeft90ToolStripButton"));
                    AssertTurned(database, scanned, 3);
                }
            }
        }

        [Fact]
        public void DeleteRemovesTheSelectedPageAndItsFileAfterConfirmation()
        {
            using (MainForm form = ScanPages(new Size(100, 50), new Size(200, 50), new Size(300, 50)))
            {
                ImageDatabase database = form.GetDatabase();
                string[] files = database.GetFiles().ToArray();
                // Selects the middle page, 200 x 50.
                Thumbnails(form).SelectItem(1);
                // Builds a dialog handler that answers with the given result; both calls below
                // expect a single confirmation dialog.
                Func<DialogResult, Func<Form, bool>> confirm = answer => dialog =>
                {
                    dialog.DialogResult = answer;
                    return true;
                };

                Assert.Single(StartAndScanTests.WithDialogs(EditMenuItem(form, "deleteToolStripMenuItem").PerformClick, confirm(DialogResult.Cancel)));
                // Cancel leaves the files and their order untouched.
                Assert.Equal(files, database.GetFiles());

                Assert.Single(StartAndScanTests.WithDialogs(ThumbnailButton(form, "pageDeleteToolStripButton").PerformClick, confirm(DialogResult.OK)));
                // OK removes only the selected page.
                Assert.Equal(new[] { files[0], files[2] }, database.GetFiles());
                // The image sizes shift with the files: widths 100 and 300 remain.
                Assert.Equal(new[] { 100, 300 }, Enumerable.Range(0, database.ItemCount).Select(i => database.GetImageSize(i).Width).ToArray());
                Assert.False(File.Exists(files[1]));
                // Labels are renumbered, so the old third page now reads 2.
                Assert.Equal(new[] { "1", "2" }, Labels(form));
            }
        }

        [Fact]
        public void SelectAllSelectsEveryPageAndDeleteFromTheContextMenuThenRemovesThemAll()
        {
            using (MainForm form = ScanPages(new Size(100, 50), new Size(200, 50), new Size(300, 50)))
            {
                ImageDatabase database = form.GetDatabase();
                string[] files = database.GetFiles().ToArray();

                EditMenuItem(form, "selectAllToolStripMenuItem").PerformClick();
                // Select all covers every index.
                Assert.Equal(new[] { 0, 1, 2 }, Thumbnails(form).SelectedIndices.ToArray());

                // Every dialog is answered OK, so the delete of all three pages goes ahead.
                StartAndScanTests.WithDialogs(ContextMenuItem(form, "deleteImageToolStripMenuItem").PerformClick, dialog =>
                {
                    dialog.DialogResult = DialogResult.OK;
                    return true;
                });
                Assert.Equal(0, database.ItemCount);
                Assert.Empty(Labels(form));
                // None of the three page files is left on disk.
                Assert.DoesNotContain(files, File.Exists);
            }
        }

        /// <summary>
        /// Drags the thumbnail at <paramref name="from"/>, selected alone, and drops it on the one at <paramref name="to"/>:
        /// the list view's DragEnter and DragDrop with the indices its ItemDrag hands to DoDragDrop.
        /// </summary>
        private static void Drag(MainForm form, int from, int to)
        {
            ListView list = ThumbnailList(form);
            // Selecting the dragged page first leaves the list in the state a real drag starts
            // from.
            Thumbnails(form).SelectItem(from);
            Rectangle target = list.Items[to].Bounds;
            // DragEventArgs takes screen coordinates, so the centre of the target item is
            // converted from list coordinates.
            Point drop = list.PointToScreen(new Point(target.Left + (target.Width / 2), target.Top + (target.Height / 2)));
            // The data is an int array holding the source index; key state is 0 and Move is the
            // only allowed effect.
            DragEventArgs e = new DragEventArgs(new DataObject(new[] { from }), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.None);
            Raise(list, "OnDragEnter", e);
            // DragEnter must accept the data as a move before the drop is sent.
            Assert.Equal(DragDropEffects.Move, e.Effect);
            // The same arguments are reused, so the drop lands at the point DragEnter saw.
            Raise(list, "OnDragDrop", e);
        }

        [Fact]
        public void DraggingAThumbnailOntoAnotherMovesItsPageThere()
        {
            using (MainForm form = ScanPages(new Size(100, 50), new Size(200, 50), new Size(300, 50)))
            {
                ImageDatabase database = form.GetDatabase();
                string[] files = database.GetFiles().ToArray();

                // Dropping page 2 onto page 0 puts it first and shifts the others down: files 2,
                // 0, 1.
                Drag(form, 2, 0);
                Assert.Equal(new[] { files[2], files[0], files[1] }, database.GetFiles());
                // Image sizes move with their files.
                Assert.Equal(new[] { 300, 100, 200 }, Enumerable.Range(0, database.ItemCount).Select(i => database.GetImageSize(i).Width).ToArray());
                Assert.Equal(new[] { "1", "2", "3" }, Labels(form));
                // The selection follows the moved page to its new index.
                Assert.Equal(new[] { 0 }, Thumbnails(form).SelectedIndices.ToArray());

                // Moving the first page, files[2], onto the last restores the scanned order, and
                // the selection ends at index 2.
                Drag(form, 0, 2);
                Assert.Equal(files, database.GetFiles());
                Assert.Equal(new[] { 2 }, Thumbnails(form).SelectedIndices.ToArray());
            }
        }

        /// <summary>
        /// A page file as ImageDatabase hands it to the reader factory.
        /// </summary>
        private sealed class PageFile : IImageFile
        {
            public PageFile(string fileName)
            {
                FileName = fileName;
            }

            public string FileName { get; private set; }

            /// <summary>
            /// Returns null for every keyword.
            /// </summary>
            public object GetProperty(string keyword)
            {
                return null;
            }
        }

        /// <summary>
        /// The colour of a pattern page's pixel (x, y), as B, G, R at <paramref name="offset"/>: it tells the pixel's
        /// place, so a pixel that lands anywhere else shows.
        /// </summary>
        private static void Pattern(int x, int y, byte[] line, int offset)
        {
            // Each channel depends on the position differently. For (300, 5), B is 300 % 251 = 49,
            // G is 5, and R is 2100 + 65 = 2165, which the byte cast wraps to 117.
            line[offset] = (byte)(x % 251);
            line[offset + 1] = (byte)(y % 241);
            line[offset + 2] = (byte)((x * 7) + (y * 13));
        }

        [Fact]
        public void LargePagesTurnThroughTilesPixelForPixel()
        {
            // Turning 6800 x 2500 pixels in memory needs 7500 * 6800 = 51,000,000 bytes, over RotationEffect's 48 MiB, so
            // the page goes through 1024-pixel tiles, with part tiles at the right and bottom edges.
            const int Width = 6800;
            const int Height = 2500;
            // The large page goes in the folder above the feed.
            string file = Path.Combine(Folder, "large.png");
            using (PngWriter writer = new PngWriter())
            {
                // 300 dpi, 24-bit, with an empty palette.
                writer.OpenStream(file, Width, Height, 300, PixelFormat.Format24bppRgb, new Color[0]);
                // One buffer is reused for every row, 3 bytes per pixel in B, G, R order.
                byte[] line = new byte[Width * 3];
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        Pattern(x, y, line, x * 3);
                    }
                    writer.WriteLine(line);
                }
            }

            // A streamed line is as long as the page's bitmap line.
            using (IImageReader reader = new PngReaderFactory().Create(new PageFile(file)))
            {
                // The stride must equal width times 3, so lines read back have the same length as
                // the lines written.
                Assert.Equal(Width * 3, reader.Stride);
            }

            using (ImageStore store = new ImageStore())
            {
                // Both directions run on the same source file and the same store.
                foreach (RotationEffectAngle angle in new[] { RotationEffectAngle.Clockwise, RotationEffectAngle.CounterClockwise })
                {
                    // As MainForm turns a page.
                    using (IImageReader reader = new ReaderAdapter(new PngReaderFactory().Create(new PageFile(file))))
                    using (RotationEffect effect = new RotationEffect())
                    {
                        effect.Angle = angle;
                        // The store key is the angle's int value, so each direction writes its own
                        // file.
                        effect.Process(reader, store.CreateWriteFactory((int)angle));
                    }

                    using (PngReader turned = new PngReader())
                    {
                        // The result is read back under the same key.
                        Assert.True(turned.Open(store.GetImageFile((int)angle)));
                        // A turn swaps the sides: 2500 wide and 6800 high.
                        Assert.Equal(new Size(Height, Width), new Size(turned.Width, turned.Height));
                        // A turned line is Height pixels long, because the old height is now the
                        // width.
                        byte[] line = new byte[Height * 3];
                        byte[] expected = new byte[3];
                        for (int y = 0; y < Width; y++)
                        {
                            Assert.True(turned.ReadLine(line));
                            for (int x = 0; x < Height; x++)
                            {
                                // Clockwise, (x, y) comes from the source's (y, Height - 1 - x); counter-clockwise from
                                // (Width - 1 - y, x).
                                if (angle == RotationEffectAngle.Clockwise)
                                {
                                    Pattern(y, Height - 1 - x, expected, 0);
                                }
                                else
                                {
                                    Pattern(Width - 1 - y, x, expected, 0);
                                }
                                // Comparing bytes before asserting keeps the 17 million pixel
                                // checks per angle cheap.
                                if (expected[0] != line[x * 3] || expected[1] != line[(x * 3) + 1] || expected[2] != line[(x * 3) + 2])
                                {
                                    Assert.Equal(angle + " " + string.Join(",", expected) + " at " + new Point(x, y), angle + " " + string.Join(",", line.Skip(x * 3).Take(3)) + " at " + new Point(x, y));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Output that cannot be written, as on a full disk.
        /// </summary>
        private sealed class FullDisk : IImageWriterFactory
        {
            public IImageWriter CreateFileWriter(string file, int width, int height, PixelFormat format, int horizontalDpi, int verticalDpi, Color[] palette)
            {
                // Throws on every writer request, before any pixel is written.
                throw new IOException("The disk is full.");
            }
        }

        [Fact]
        public void TurnErrorsReachTheCallerThroughTheBusyDialog()
        {
            string file = Path.Combine(Folder, "small.png");
            using (Bitmap page = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
            {
                page.Save(file, ImageFormat.Png);
            }
            using (IImageReader reader = new ReaderAdapter(new PngReaderFactory().Create(new PageFile(file))))
            using (RotationEffect effect = new RotationEffect())
            {
                effect.Angle = RotationEffectAngle.Rot180;
                // Process reports the write failure as an ApplicationException carrying the disk
                // space message, not as the raw IOException.
                Assert.Equal(Resources.Message_DiskSpaceNoEnough, Assert.Throws<ApplicationException>(() => effect.Process(reader, new FullDisk())).Message);
            }

            using (BusyDialog dialog = new BusyDialog())
            {
                // The task throws at once, so the dialog's error path is what gets tested.
                DoEffectDelegate failing = (effect, items, progress) => { throw new IOException("The disk is full."); };
                // DoTask rethrows the task's failure as an ActionException that keeps the original
                // message; no items and null for the other arguments are enough for that.
                Assert.Equal("The disk is full.", Assert.Throws<Mivolix.Action.ActionException>(() => dialog.DoTask(failing, new int[0], null, null)).Message);
            }
        }

        private sealed class Canvas : ICanvasInfo
        {
            /// <summary>
            /// A fixed 1200 x 800 canvas with no scrolling, so item rectangles are easy to predict.
            /// </summary>
            public Size CanvasSize { get { return new Size(1200, 800); } }

            public int HorizontalScrollPosition { get { return 0; } }

            public int VerticalScrollPosition { get { return 0; } }
        }

        [Fact]
        public void ALonePageSitsInTheRightHalfAndFitZoomsNeedNoDpi()
        {
            foreach (IPageLayout layout in new IPageLayout[] { new TwoUpPageLayout(new Canvas()), new TwoUpPageContinuasPageLayout(new Canvas()) })
            {
                // One 500 x 700 page is added to an empty layout.
                layout.AddPageItem(new Size(500, 700), true);
                // Left beyond 600 means the page lies in the right half of the 1200-wide canvas;
                // the message names the layout and its rectangle.
                Assert.True(layout.GetItemRectangle(0).Left > 600, layout.GetType().Name + " " + layout.GetItemRectangle(0));
            }

            ImageInfo screen = new ImageInfo(new Size(1000, 800), 96, 96);
            // Zero dpi on the page image; each fit zoom must still give a ratio above zero.
            ImageInfo noDpi = new ImageInfo(new Size(500, 400), 0, 0);
            foreach (IPageZoom zoom in new IPageZoom[] { new PageFitZoom(), new HeightFitZoom(), new WidthFitZoom() })
            {
                Assert.True(zoom.GetZoomRatio(screen, noDpi, PageViewStyle.SinglePage) > 0, zoom.GetType().Name);
            }
        }

        /// <summary>
        /// Writes a PNG of one line of <paramref name="width"/> pixels from the line's packed samples. The reader
        /// checks no CRC, so the chunks carry none.
        /// </summary>
        private static string WritePng(string name, int width, int bitDepth, int colorType, byte[] palette, params byte[] samples)
        {
            string file = Path.Combine(Folder, name);
            using (BinaryWriter png = new BinaryWriter(File.Create(file)))
            {
                // The eight-byte PNG file signature.
                png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
                Action<string, byte[]> chunk = (type, data) =>
                {
                    // The length is written big-endian with only its low 16 bits, so chunk data
                    // must stay under 65,536 bytes.
                    png.Write(new byte[] { 0, 0, (byte)(data.Length >> 8), (byte)data.Length });
                    // BinaryWriter writes these ASCII characters as one byte each, giving the
                    // four-letter chunk type.
                    png.Write(type.ToCharArray());
                    png.Write(data);
                    // Four zero bytes take the CRC's place.
                    png.Write(new byte[4]);
                };
                // The 13 IHDR bytes hold the width big-endian with only its low byte set, so width
                // must be under 256, then height 1, bit depth and colour type; compression, filter
                // and interlace are 0.
                chunk("IHDR", new byte[] { 0, 0, 0, (byte)width, 0, 0, 0, 1, (byte)bitDepth, (byte)colorType, 0, 0, 0 });
                if (palette != null)
                {
                    chunk("PLTE", palette);
                }
                using (MemoryStream idat = new MemoryStream())
                {
                    // The zlib header, then the line with filter type 0.
                    idat.Write(new byte[] { 0x78, 0x9C }, 0, 2);
                    // leaveOpen keeps idat usable after the deflate stream is disposed; disposing
                    // flushes the compressed data into it.
                    using (DeflateStream deflate = new DeflateStream(idat, CompressionMode.Compress, true))
                    {
                        // Each PNG line starts with its filter type byte, here 0, meaning no
                        // filter.
                        deflate.WriteByte(0);
                        deflate.Write(samples, 0, samples.Length);
                    }
                    chunk("IDAT", idat.ToArray());
                }
                // An empty IEND chunk ends the file.
                chunk("IEND", new byte[0]);
            }
            return file;
        }

        [Fact]
        public void GreyAndPalettePngsReadAsTheirColours()
        {
            // Four grey levels in steps of 85 from black to white.
            Color[] greys = new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(85, 85, 85), Color.FromArgb(170, 170, 170), Color.FromArgb(255, 255, 255) };
            // Each page file and the colours of its four pixels.
            Dictionary<string, Color[]> pages = new Dictionary<string, Color[]>
            {
                // 2-bit grey levels 0 to 3.
                { WritePng("grey2.png", 4, 2, 0, null, 0x1B), greys },
                // 16-bit grey: the high byte counts.
                { WritePng("grey16.png", 4, 16, 0, null, 0x00, 0x00, 0x55, 0xFF, 0xAA, 0x01, 0xFF, 0xFF), greys },
                // 4-bit palette indices 2, 0, 1, 2.
                { WritePng("palette4.png", 4, 4, 3, new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255 }, 0x20, 0x12), new[] { Color.Blue, Color.Red, Color.Lime, Color.Blue } },
                // 8-bit grey with alpha.
                { WritePng("greyalpha.png", 4, 8, 4, null, 0, 255, 85, 255, 170, 255, 255, 255), greys },
            };
            using (Bitmap screen = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(screen))
            {
                // The graphics come from a 1 x 1 bitmap and are disposed as soon as Create
                // returns.
                ScreenManager.Create(g);
            }

            foreach (KeyValuePair<string, Color[]> page in pages)
            {
                // The lines RotationEffect turns, and the picture the view and thumbnail show.
                byte[] line = new byte[16];
                using (IImageReader reader = new ReaderAdapter(new PngReaderFactory().Create(new PageFile(page.Key))))
                {
                    // The adapter's line is what RotationEffect turns, so it must already be
                    // expanded to B, G, R.
                    Assert.True(reader.ReadLine(line));
                }
                using (IDbImage image = new PngReaderFactory().CreateImage(page.Key))
                {
                    Bitmap preview = (Bitmap)image.Image;
                    for (int x = 0; x < 4; x++)
                    {
                        // The file name is in both strings, so a failure names the page as well as
                        // the colour.
                        string expected = Path.GetFileName(page.Key) + " " + page.Value[x].ToArgb().ToString("X8");
                        // The line holds B, G, R, so the colour is built from bytes 2, 1 and 0.
                        Assert.Equal(expected, Path.GetFileName(page.Key) + " " + Color.FromArgb(line[(x * 3) + 2], line[(x * 3) + 1], line[x * 3]).ToArgb().ToString("X8"));
                        // The preview bitmap from CreateImage must show the same colour as the
                        // streamed line.
                        Assert.Equal(expected, Path.GetFileName(page.Key) + " " + preview.GetPixel(x, 0).ToArgb().ToString("X8"));
                    }
                }
            }
        }
    }
}
