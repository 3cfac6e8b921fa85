/*
 * Prints a list of image and PDF files on a named printer and saves or loads its settings as XML.
 * DoAction may first show a print form loaded by reflection, then checks the printer, applies
 * saved device data, wraps each added file in a renderer and calls PrintDocument.Print. The
 * PrintPage handler draws one page per call: it rotates and scales the current renderer's bitmap
 * to the paper, then steps through a file's frames or PDF pages before moving on. The shouldCancel
 * flag, set by Cancel or by a failed page, ends the job at the page being printed.
 */
namespace Mivolix.Action.Print
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Mivolix.IO.Imaging;
    using PrintAction.Properties;
    // Without this alias the enum System.Drawing.Printing.PrintAction hides the PrintAction namespace.
    using PrintAction = global::PrintAction;

    /// <summary>
    /// Print印刷アクションクラス
    /// </summary>
    [XmlRoot("PrintAction")]
    public class PrintActionImpl : IXmlSerializable, IAction
    {
        /// <summary>
        /// xsiの記入要求事項に準拠 0～1000
        /// </summary>
        public const int MaxCopies = 1000;

        /// <summary>
        /// Index into renderFiles of the file now printing. It stays on one file while that file
        /// has more frames or pages, and it equals renderFiles.Count once every file is done.
        /// </summary>
        private int printedIndex;

        /// <summary>
        /// Shared between Cancel, the PrintPage handler and DoAction. DoAction resets it before
        /// each run, and the handler reads it in its finally block to stop the job.
        /// </summary>
        private bool shouldCancel = false;

        /// <summary>
        /// Backing delegate for ProgressChanged. RenderImage invokes it directly after each drawn
        /// page, so with no subscribers it is null and nothing is raised.
        /// </summary>
        private ProgressChangedEventHandler progressChanged;

        /// <summary>
        /// 出力対象のイベント
        /// </summary>
        /// <param name="sender">Sender of Event</param>
        /// <param name="e">引数</param>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add { this.progressChanged += value; }
            remove { this.progressChanged -= value; }
        }

        /// <summary>
        /// 送信対象のファイル
        /// </summary>
        private List<IRenderImageInfo> renderFiles = new List<IRenderImageInfo>();

        /// <summary>
        /// 送信対象のファイル
        /// </summary>
        private List<IFileInfo> sendFiles = new List<IFileInfo>();

        /// <summary>
        /// One PrintDocument serves every run of this action. DoAction reapplies its handler and
        /// printer settings each time, and the rotation and fallback page-size helpers read its
        /// DefaultPageSettings.
        /// </summary>
        private PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Initializes a new instance of the PrintActionImpl class.
        /// </summary>
        public PrintActionImpl()
        {
            // Defaults for a new action: one copy, a fresh identifier and fit-to-page on. ReadXml
            // overwrites whichever of these appear in the loaded XML.
            this.Copies = 1;
            this.Id = Guid.NewGuid();
            this.FitToPageCheck = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether 印刷設定画面を表示するかどうか
        /// </summary>
        public bool ShowConfirmationScreen { get; set; }

        /// <summary>
        /// Gets or sets プリンタのデバイス依存データ
        /// </summary>
        public byte[] DeviceRawData { get; set; }

        /// <summary>
        /// Gets or sets 印刷部数を取得する
        /// </summary>
        public int Copies { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether 用紙サイズに合わせて印刷をするかどうか
        /// </summary>
        public bool FitToPageCheck { get; set; }

        /// <summary>
        /// すべてのページを描画する
        /// </summary>
        /// <param name="sender">Sender of Event</param>
        /// <param name="e">引数</param>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Called by PrintDocument once per page. It draws the current frame or page of
            // renderFiles[printedIndex], then advances the position and tells the document whether
            // another page follows.
            try
            {
                // A file that no longer exists is skipped without an error. The finally block
                // still advances past it, so the page is emitted with nothing drawn on it.
                if ((this.printedIndex >= 0) && (this.printedIndex < this.renderFiles.Count) &&
                     File.Exists(renderFiles[this.printedIndex].FileName))
                {
                    // The bitmap is disposed right after drawing, so the rotation RenderImage
                    // applies to it never carries over to the next page.
                    using (Bitmap bmp = this.renderFiles[this.printedIndex].GetImage())
                    {
                        RenderImage(e.Graphics, bmp);
                    }
                }
            }
            catch (OutOfMemoryException ex)
            {
                // Every failure sets shouldCancel before rethrowing, so the finally block ends the
                // job. GDI+ reports a corrupt or unsupported image as OutOfMemoryException or
                // ArgumentException, which is why both use the cannot-create-image message. This
                // branch also turns literal \n sequences in the resource text into real line
                // breaks.
                this.shouldCancel = true;
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotCreateImage.Replace("\\n", Environment.NewLine), ex);
            }
            catch (ArgumentException ex)
            {
                this.shouldCancel = true;
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotCreateImage, ex);
            }
            catch (Exception ex)
            {
                this.shouldCancel = true;
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, ex);
            }
            finally
            {
                // NextImage returns true while the same file has another frame or page, and
                // printedIndex then stays put. For a 3-frame TIFF the calls move the frame index
                // 0→1 (true), 1→2 (true) and 2→3 (false), so the file yields three pages before
                // the index moves on.
                if (this.printedIndex < this.renderFiles.Count && !this.renderFiles[this.printedIndex].NextImage())
                {
                    this.printedIndex++;
                }

                // More pages follow only while a file remains, unless a cancel is pending.
                e.HasMorePages = this.printedIndex < this.renderFiles.Count;
                if (this.shouldCancel)
                {
                    e.HasMorePages = false;
                }

                // Setting Cancel as well as clearing HasMorePages aborts the print job rather than
                // just ending it after this page.
                e.Cancel = this.shouldCancel;
            }
        }

        /// <summary>
        /// ページに対する、画像表示オフセットの取得
        /// グラフィックは拡大表示しない。印刷可能領域に合わせて縮小表示する
        /// </summary>
        /// <param name="g">画像描画オブジェクト</param>
        /// <param name="bmp">bmpオブジェクト</param>
        /// <returns>画像表示オフセット(位置決め点)</returns>
        private static PointF GetPageOffset(Graphics g, Bitmap bmp)
        {
            // Returns a nonzero offset on an axis only when the image overhangs the visible area
            // by less than 2 cm, and then the offset is half the overhang. Larger overhangs keep
            // offset 0.
            PointF offset = new PointF(0, 0);

            GraphicsUnit unit = g.PageUnit;         // 単位を記憶
            g.PageUnit = GraphicsUnit.Pixel;        // 単位をpixelに変更
            float pageWidth = g.VisibleClipBounds.Width;
            float pageHeight = g.VisibleClipBounds.Height;
            // Converts image pixels into device pixels using the image's own resolution. A
            // 300-pixel-wide image at 100 dpi on a 600 dpi printer is 3 inches, which is 1800
            // device pixels.
            float imgWidth = g.DpiX * bmp.Width / bmp.HorizontalResolution;
            float imgHeight = g.DpiY * bmp.Height / bmp.VerticalResolution;

            if (imgWidth > pageWidth)
            {
                // Device pixels divided by dpi give inches, and ×2.54 gives centimetres. At 600
                // dpi a 300-pixel overhang is 0.5 in, or 1.27 cm, which is under 2, so X becomes
                // 150.
                float interval = ((imgWidth - pageWidth) / g.DpiX) * 2.54f;

                if (interval < 2.0f)
                {
                    offset.X = (imgWidth - pageWidth) / 2;
                }
            }

            if (imgHeight > pageHeight)
            {
                float interval = ((imgHeight - pageHeight) / g.DpiX) * 2.54f;

                if (interval < 2.0f)
                {
                    offset.Y = (imgHeight - pageHeight) / 2;
                }
            }

            g.PageUnit = unit;                      // 単位を戻す
            return offset;
        }

        /// <summary>
        /// 画像を表示する処理
        /// </summary>
        /// <param name="g">プリントエリア</param>
        /// <param name="bmp">画像ファイル</param>
        private void RenderImage(Graphics g, Bitmap bmp)
        {
            // Draws one bitmap on the page. It rotates the bitmap to match the paper orientation,
            // scales and positions it with the fit helpers, and draws it in device pixels. It then
            // reports progress.
            GraphicsUnit unit = g.PageUnit;             // 単位を記憶
            try
            {
                // The rotation happens in place on the caller's bitmap and before sizing, so the
                // scale and offset below are computed from the rotated width and height.
                bool makeImageLandscape = IsNeededAutoRotation(this.printDocument, bmp);
                if (makeImageLandscape)
                {
                    bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                // Both helpers switch PageUnit to Pixel themselves and restore it, so the size
                // they measure agrees with the Pixel unit used for DrawImage.
                float imageScale = GetImageScaleToFit(g, bmp, this.FitToPageCheck);
                PointF offset = GetPageOffsetToFit(g, bmp, this.FitToPageCheck);

                // The on-page size in device pixels: the natural size at the image's own dpi times
                // the fit scale.
                float imgWidth = g.DpiX * ((bmp.Width * imageScale) / bmp.HorizontalResolution);
                float imgHeight = g.DpiY * ((bmp.Height * imageScale) / bmp.VerticalResolution);

                g.PageUnit = GraphicsUnit.Pixel;        // 単位をpixelに変更

                // Drawing with an explicit width and height makes GDI+ stretch the bitmap to the
                // computed size, whatever its stored resolution.
                g.DrawImage(bmp, offset.X, offset.Y, imgWidth, imgHeight);
            }
            finally
            {
                // The unit is restored even when drawing throws, so the Graphics handed back to
                // PrintDocument is left as it was received.
                g.PageUnit = unit;                      // 単位を戻す
            }

            if (this.progressChanged != null)
            {
                // The percentage counts files, not pages, and uses the index before it advances.
                // With 4 files, every page of the second file reports 1×100/4 = 25, and the first
                // file reports 0. renderFiles.Count is at least 1 here because the handler only
                // draws while printedIndex < Count.
                this.progressChanged(this, new ProgressChangedEventArgs(this.printedIndex * 100 / this.renderFiles.Count, string.Empty));
            }
        }

        /// <summary>
        /// プリンタの名前を検証する
        /// </summary>
        /// <exception cref="ActionException">ActionExceptionをスローする</exception>
        private void ValidatePrinter()
        {
            // Throws ActionException unless Name exactly matches, case included, one of the names
            // in PrinterSettings.InstalledPrinters. A null Name never matches.
            bool valid = false;

            PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
            foreach (string printer in printers)
            {
                if (printer == this.Name)
                {
                    valid = true;
                    break;
                }
            }

            if (!valid)
            {
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotFindPrinter);
            }
        }

        /// <summary>
        /// Shows PrintActionUI.PrintCountForm from a DLL beside this assembly, using reflection
        /// only. On OK it takes the copy count chosen in the form, and on any other result it
        /// throws the cancelled ActionException so DoAction stops.
        /// </summary>
        private void ShowPrintConfirmation()
        {
            // 印刷設定画面
            string fullPath = Assembly.GetAssembly(typeof(PrintActionImpl)).Location;
            string dir = Path.GetDirectoryName(fullPath);
            // The UI DLL is looked up in the same folder as the assembly that contains
            // PrintActionImpl.
            string dllPath = Path.Combine(dir, "PrintActionUI.dll");
            // A missing or unloadable DLL (FileNotFoundException is an IOException) and exceptions
            // raised inside the form end the method quietly, and printing goes ahead. The
            // cancellation ActionException is thrown directly rather than through Invoke and is
            // not one of the caught types, so it reaches DoAction.
            try
            {
                Assembly dll = Assembly.LoadFrom(dllPath);
                // If the type is not in the DLL, no form is shown and printing continues.
                Type t = dll.GetType("PrintActionUI.PrintCountForm");
                if (t != null)
                {
                    object ins = Activator.CreateInstance(t);
                    if (ins == null)
                    {
                        return;
                    }

                    // The form is disposed once it has been shown, whatever the outcome.
                    using (ins as IDisposable)
                    {
                        // 印刷設定画面を最前面に表示させます。
                        PropertyInfo prop = t.GetProperty("TopMost");
                        // Keeps the form in front of other windows while it is shown modally.
                        prop.SetValue(ins, true, null);

                        MethodInfo methodSD = t.GetMethod("ShowDialog", Type.EmptyTypes);
                        if (methodSD == null)
                        {
                            return;
                        }

                        // 印刷部数の設定
                        PropertyInfo propCopies = t.GetProperty("Copies");
                        // The form starts with the current copy count and printer name so the user
                        // edits the existing values.
                        propCopies.SetValue(ins, this.Copies, null);

                        // 印刷設定の設定
                        PropertyInfo propPrtName = t.GetProperty("PrinterName");
                        propPrtName.SetValue(ins, this.Name, null);

                        // ShowDialog returns a DialogResult boxed as an object. It is unboxed to
                        // int and compared with OK's numeric value, because the type is only known
                        // through reflection.
                        int result = (int)methodSD.Invoke(ins, null);
                        if (result == (int)System.Windows.Forms.DialogResult.OK)
                        {
                            // OKボタンでアクションを継続
                            this.Copies = (int)propCopies.GetValue(ins, null);
                        }
                        else
                        {
                            // キャンセルボタン押下 or 閉じるボタン押下でアクションを終了
                            throw new ActionException(PrintAction.Properties.Resources.Message_Error_Cancelled);
                         }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (TargetInvocationException)
            {
            }
            catch (MissingMethodException)
            {
            }
        }

        /// <summary>
        /// 送信対象のファイルを追加する
        /// </summary>
        /// <param name="fileInfo">送信対象ファイル</param>
        public void AddFile(IFileInfo fileInfo)
        {
            // Files only accumulate: DoAction does not clear sendFiles, so each run prints every
            // file added so far, in insertion order.
            this.sendFiles.Add(fileInfo);
        }

        /// <summary>
        /// アクションの実行
        /// </summary>
        public void DoAction()
        {
            // Prepares the PrintDocument from this action's settings and prints synchronously.
            // ArgumentException and InvalidPrinterException are rethrown as ActionException with
            // the cannot-print message.
            try
            {
                if (this.ShowConfirmationScreen)
                {
                    // The form runs first because it may change Copies or cancel the whole action
                    // before anything else is set up.
                    this.ShowPrintConfirmation();
                }

                // Clearing the flag here means a Cancel call made before this point has no effect
                // on this run.
                this.shouldCancel = false;

                // The printer is checked before the document is touched, so an unknown name fails
                // without changing printDocument.
                this.ValidatePrinter();

                // Removed first, so a repeated run does not subscribe the handler twice.
                this.printDocument.PrintPage -= new PrintPageEventHandler(this.pd_PrintPage);
                this.printDocument.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                // The printer name also serves as the job's document name.
                this.printDocument.PrinterSettings.PrinterName = this.Name;
                this.printDocument.DocumentName = this.Name;

                // Renderers are rebuilt each run, so frame and page positions from a previous run
                // do not carry over.
                this.renderFiles.Clear();

                // デバイス依存データ
                if (this.DeviceRawData != null && this.DeviceRawData.Length > 0)
                {
                    // プリンタドライバーの印刷設定(デフォルト値 or 保存された値)を取得
                    IntPtr hDevMode = System.Runtime.InteropServices.Marshal.AllocHGlobal(this.DeviceRawData.Length);

                    // Copies the saved device bytes into unmanaged memory and hands that block to
                    // SetHdevmode, so the driver settings stored with the action replace the
                    // defaults. The block is freed in finally whether or not the settings were
                    // applied.
                    if (hDevMode != IntPtr.Zero)
                    {
                        // Mono has no kernel32 GlobalLock and no SetHdevmode; there the printer's
                        // defaults are used instead of the saved settings.
                        try
                        {
                            // ハンドルをロック
                            IntPtr ptr = UnsafeNativeMethods.GlobalLock(hDevMode);

                            // 保存された値をポインタに格納
                            System.Runtime.InteropServices.Marshal.Copy(this.DeviceRawData, 0, ptr, this.DeviceRawData.Length);

                            // ハンドルをロック解除
                            UnsafeNativeMethods.GlobalUnlock(hDevMode);

                            // 格納された値をモデルにセット
                            printDocument.PrinterSettings.SetHdevmode(hDevMode);
                        }
                        catch (DllNotFoundException)
                        {
                        }
                        catch (EntryPointNotFoundException)
                        {
                        }
                        catch (NotImplementedException)
                        {
                        }
                        finally
                        {
                            // ハンドルを解放
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(hDevMode);
                        }
                    }
                }

                // The choice between PDF and image renderer is made here, before printing starts.
                // No file is opened until its first page is drawn.
                foreach (IFileInfo f in this.sendFiles)
                {
                    this.renderFiles.Add(this.CreateRenderer(f.FileName));
                }

                // Clamps the copy count to 1..1000 so the cast to short cannot overflow. For
                // example, 0 becomes 1 and 5000 becomes 1000.
                this.printDocument.PrinterSettings.Copies = (short)Math.Max(1, Math.Min(MaxCopies, this.Copies));
                // Printing starts from the first file, and pd_PrintPage relies on this index being
                // in range.
                this.printedIndex = 0;

                // Print raises PrintPage once per page on this thread until a handler call sets
                // HasMorePages to false.
                this.printDocument.Print();
            }
            catch (ArgumentException ex)
            {
                // An ActionException thrown from the page handler is not caught here. Only these
                // two types are wrapped.
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, ex);
            }
            catch (InvalidPrinterException ex)
            {
                throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, ex);
            }
        }

        /// <summary>
        /// Create IRenderImageInfo
        /// </summary>
        /// <param name="fileName">path of file name</param>
        /// <returns>instance of IRenderImageInfo</returns>
        private IRenderImageInfo CreateRenderer(string fileName)
        {
            // The check ignores case, so "report.PDF" uses the PDF renderer. Every other extension
            // goes to the bitmap loader.
            if (Path.GetExtension(fileName).ToLower() == ".pdf")
            {
                return new PDFRenderImageInfo(fileName);
            }
            else
            {
                return new RenderImageInfo(fileName);
            }
        }

        /// <summary>
        /// Gives a file's pages to the page handler one at a time. GetImage returns the current
        /// frame or page, and NextImage moves to the next one and returns true while another
        /// remains in the same file.
        /// </summary>
        private interface IRenderImageInfo
        {
            /// <summary>
            /// Gets file name
            /// </summary>
            string FileName { get; }

            /// <summary>
            /// Gets a value indicating whether Is Multi page
            /// </summary>
            bool HasMultiPage { get; }

            Bitmap GetImage();

            bool NextImage();
        }

        /// <summary>
        /// render information of image
        /// </summary>
        private class PDFRenderImageInfo : IRenderImageInfo
        {
            /// <summary>
            /// isImageInit delays reading the PDF until the first GetImage call. currentIndex is
            /// the zero-based page to render next. pdfPage holds the last rendered page.
            /// </summary>
            private bool isImageInit = false;
            private int currentIndex = 0;
            private IPdfPage pdfPage;

            /// <summary>
            /// Gets file name
            /// </summary>
            public string FileName { get; protected set; }

            /// <summary>
            /// Gets a value indicating whether Is Multi page
            /// </summary>
            public bool HasMultiPage { get; protected set; }

            /// <summary>
            /// Each file gets its own decoder, so page counts and rendered pages never mix between
            /// files.
            /// </summary>
            private PDFDecoder decoder = new PDFDecoder();

            /// <summary>
            /// Initializes a new instance of the PDFRenderImageInfo class.
            /// </summary>
            public PDFRenderImageInfo(string fileName)
            {
                // Only the name is stored here. Reading the PDF waits for GetImage, which runs
                // when the page is actually printed.
                this.FileName = fileName;
                this.HasMultiPage = false;
                this.currentIndex = 0;
            }

            /// <summary>
            /// Get bitmap image of PDF file
            /// </summary>
            /// <returns>bitmap image</returns>
            public Bitmap GetImage()
            {
                // A read failure does not stop initialization. HasMultiPage and the page index are
                // then set from whatever PageCount the decoder reports.
                if (!isImageInit)
                {
                    try
                    {
                        decoder.ReadFile(this.FileName);
                    }
                    catch (Exception)
                    {
                        // Nothing to Do
                    }

                    // Single-page documents report false, so NextImage ends the file after one
                    // page.
                    this.HasMultiPage = decoder.PageCount > 1;
                    this.currentIndex = 0;
                    this.isImageInit = true;
                }

                // The previous page object is disposed only when the next page replaces it, so the
                // bitmap returned last time stays backed by it until then.
                if (this.pdfPage != null)
                {
                    this.pdfPage.Dispose();
                }

                this.pdfPage = this.decoder.GetImage(this.currentIndex);

                // The returned bitmap comes from the pdfPage held in the field.
                return this.pdfPage.Bitmap;
            }

            public bool NextImage()
            {
                // Advances the page index and returns true while it is still below PageCount. For
                // a 2-page PDF the index moves 0→1 (true), then 1→2 (false).
                if (this.HasMultiPage)
                {
                    this.currentIndex++;

                    return this.currentIndex < decoder.PageCount;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// render information of image
        /// </summary>
        private class RenderImageInfo : IRenderImageInfo
        {
            /// <summary>
            /// frameCount is read once from the first frame dimension. currentIndex is the
            /// zero-based frame the next GetImage selects.
            /// </summary>
            private bool isImageInit = false;
            private int frameCount = 0;
            private int currentIndex = 0;

            /// <summary>
            /// Initializes a new instance of the RenderImageInfo class.
            /// </summary>
            public RenderImageInfo(string fileName)
            {
                this.FileName = fileName;
                this.HasMultiPage = false;
                this.currentIndex = 0;
                this.frameCount = 0;
            }

            /// <summary>
            /// Get bitmap image of image file
            /// </summary>
            /// <returns>bitmap image</returns>
            public Bitmap GetImage()
            {
                // Each call opens the file again as a new Bitmap, which the caller disposes after
                // drawing.
                Bitmap bmp = new Bitmap(this.FileName);
                if (!this.isImageInit)
                {
                    // The frame count is taken from the first listed frame dimension (pages for
                    // TIFF, time for GIF) on the first call only.
                    FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    this.HasMultiPage = bmp.GetFrameCount(dimension) > 1;
                    this.currentIndex = 0;
                    this.frameCount = bmp.GetFrameCount(dimension);
                    this.isImageInit = true;
                }

                if (this.HasMultiPage)
                {
                    FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    // Selects the frame for this page on the freshly opened bitmap. Single-frame
                    // files keep their only frame.
                    bmp.SelectActiveFrame(dimension, this.currentIndex);
                }

                return bmp;
            }

            public bool NextImage()
            {
                // Same counting as the PDF renderer, but against the frame count read on the first
                // GetImage.
                if (this.HasMultiPage)
                {
                    this.currentIndex++;

                    return this.currentIndex < frameCount;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Gets file name
            /// </summary>
            public string FileName { get; protected set; }

            /// <summary>
            /// Gets a value indicating whether Is Multi page
            /// </summary>
            public bool HasMultiPage { get; protected set; }
        }

        /// <summary>
        /// 用紙が長方形かつ画像が正方形のときに、画像の向きを変更する
        /// </summary>
        /// <param name="pd">出力モデル</param>
        /// <param name="bmp">画像データ</param>
        /// <returns>向きを変更する必要があるか。向きを変更する必要があるときに真を返す</returns>
        private bool IsNeededAutoRotation(PrintDocument pd, Bitmap bmp)
        {
            // Rotation is needed when the image's orientation (wider than tall) differs from the
            // paper's. A square image counts as portrait. A 1000×1600 image on landscape A4 is
            // rotated 90°, and a 1600×1000 image on the same paper is not.
            bool isImageLandscape = bmp.Width > bmp.Height;             // 用紙が縦長：false、横長：true
            if (isImageLandscape == this.IsPaperHorizontallyLong(pd))      // 用紙と出力画像が同方向
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 出力用紙の横幅が、高さ以上に大きいかどうかを保持する
        /// </summary>
        /// <param name="pd">出力モデル</param>
        /// <returns>カレントページの横幅が、高さ以上に大きいか。あるいは、印刷向きが縦であると真</returns>
        private bool IsPaperHorizontallyLong(PrintDocument pd)
        {
            // デフォルト用紙サイズ
            float paperW = pd.DefaultPageSettings.PaperSize.Width;
            // Returns !Landscape when the paper size is wider than tall, and Landscape otherwise.
            // Portrait-shaped paper printed landscape therefore reports true, and a square size
            // follows the Landscape flag alone.
            float paperH = pd.DefaultPageSettings.PaperSize.Height;

            // PaperSize dimensions are in hundredths of an inch. Only their relative size matters
            // here.
            if (paperW > paperH)
            {
                // 長方形の用紙の場合は変わる。ゼンフォンフォーマットとか
                if (!pd.DefaultPageSettings.Landscape)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // 正方形の用紙の場合は変わらない。ハガキとか
            if (pd.DefaultPageSettings.Landscape)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The printable area, in pixels while PageUnit is Pixel. Mono's printer Graphics has an
        /// empty VisibleClipBounds; there the paper size (1/100 inch) is converted by the dpi.
        /// </summary>
        private RectangleF GetVisibleClipBounds(Graphics g)
        {
            // The Graphics' own visible area is used whenever it is non-empty. Only an empty one
            // falls back to the paper size.
            if (!g.VisibleClipBounds.IsEmpty)
            {
                return g.VisibleClipBounds;
            }

            PageSettings page = this.printDocument.DefaultPageSettings;
            // Landscape swaps the paper sides, so the returned rectangle has the printed page's
            // shape.
            float paperW = page.Landscape ? page.PaperSize.Height : page.PaperSize.Width;
            float paperH = page.Landscape ? page.PaperSize.Width : page.PaperSize.Height;
            // Hundredths of an inch × dpi / 100 gives device pixels. Letter paper, 850×1100, at
            // 600 dpi becomes 5100×6600.
            return new RectangleF(0, 0, paperW * g.DpiX / 100, paperH * g.DpiY / 100);
        }

        /// <summary>
        /// 画像に対して、最大の拡大倍率を取得
        /// </summary>
        /// <param name="g">画像描画オブジェクト</param>
        /// <param name="bmp">bmpオブジェクト</param>
        /// <param name="isNeededFitToPage">画像はページに合わせるかどうか</param>
        /// <returns>画像の拡大倍率</returns>
        private float GetImageScaleToFit(Graphics g, Bitmap bmp, bool isNeededFitToPage)
        {
            // Returns 1 when fitting is off. Otherwise it returns the factor that makes the image
            // fill the page on its tighter axis, enlarging or shrinking as needed.
            float imageScale;

            GraphicsUnit unit = g.PageUnit;             // 単位を記憶
            g.PageUnit = GraphicsUnit.Pixel;            // 単位をpixelに変更
            float pageWidth = this.GetVisibleClipBounds(g).Width;
            float pageHeight = this.GetVisibleClipBounds(g).Height;

            // The image's natural size in device pixels, computed as in RenderImage before
            // scaling.
            float imgWidth = g.DpiX * bmp.Width / bmp.HorizontalResolution;
            float imgHeight = g.DpiY * bmp.Height / bmp.VerticalResolution;

            if (!isNeededFitToPage)
            {
                imageScale = 1;
            }
            else if (pageWidth / pageHeight < imgWidth / imgHeight)
            {
                // The image is wider in proportion than the page, so width limits the size. For a
                // 800×1000 page and a 1600×1000 image, 0.8 < 1.6 and the scale is 800/1600 = 0.5.
                imageScale = pageWidth / imgWidth;
            }
            else
            {
                // Otherwise height limits the size. The same page with a 500×2000 image has 0.8 ≥
                // 0.25, and the scale is 1000/2000 = 0.5.
                imageScale = pageHeight / imgHeight;
            }

            g.PageUnit = unit;                      // 単位を戻す
            return imageScale;
        }

        /// <summary>
        /// 画像に対して、フィットサイズ時の画像表示オフセットの取得
        /// 画像表示オフセットとは、画像の左上の位置
        /// </summary>
        /// <param name="g">画像描画オブジェクト</param>
        /// <param name="bmp">bmpオブジェクト</param>
        /// <param name="isNeededFitToPage">画像はページに合わせるかどうか</param>
        /// <returns>画像表示オフセット</returns>
        private PointF GetPageOffsetToFit(Graphics g, Bitmap bmp, bool isNeededFitToPage)
        {
            // Returns the top-left corner for the image so it sits centred on the page. The
            // branches mirror GetImageScaleToFit, and the two methods must stay in step or the
            // drawn image will be off-centre.
            PointF offset;
            offset = new PointF(0, 0);

            GraphicsUnit unit = g.PageUnit;         // 単位を記憶
            g.PageUnit = GraphicsUnit.Pixel;        // 単位をpixelに変更
            float pageWidth = this.GetVisibleClipBounds(g).Width;
            float pageHeight = this.GetVisibleClipBounds(g).Height;

            float imgWidth = g.DpiX * bmp.Width / bmp.HorizontalResolution;
            float imgHeight = g.DpiY * bmp.Height / bmp.VerticalResolution;

            if (!isNeededFitToPage)
            {
                // Without fitting, the image is centred at natural size. When it is larger than
                // the page the offset is negative, and both sides are cropped equally.
                offset.X = (pageWidth - imgWidth) / 2;
                offset.Y = (pageHeight - imgHeight) / 2;
            }
            else if (pageWidth / pageHeight < imgWidth / imgHeight)
            {
                float imageScale = pageWidth / imgWidth;
                // Width-limited case: the image spans the full width and is centred vertically.
                // With the 800×1000 page and 1600×1000 image, Y = (1000 − 0.5×1000)/2 = 250.
                offset.X = 0;
                offset.Y = (pageHeight - (imageScale * imgHeight)) / 2;
            }
            else
            {
                float imageScale = pageHeight / imgHeight;
                // Height-limited case: the image spans the full height and is centred
                // horizontally. The 500×2000 image scaled by 0.5 gives X = (800 − 250)/2 = 275.
                offset.X = (pageWidth - (imageScale * imgWidth)) / 2;
                offset.Y = 0;
            }

            g.PageUnit = unit;                      // 単位を戻す
            return offset;
        }

        /// <summary>
        /// 画像表示処理
        /// 解像度を768でやったとき、短辺が256になってしまうなどのとき
        /// この制限を超えると、何もレンダリングしない
        /// そこで、制限を超えたときは、補正処理に入る
        /// 補正処理では、LockBitsメソッド、DrawImageメソッドを使って、表示サイズにあうように補正
        /// 画像劣化は出るかもしれないが、画像が表示しないよりはましなので。
        /// </summary>
        private static class ImageRenderer
        {
            /// <summary>
            /// Images with more than 25,000,000 pixels, for example 6000×5000 = 30,000,000, skip
            /// GDI+ scaling and go straight to the row-by-row path.
            /// </summary>
            private const int LargeImageSizeInPixels = 25000000;

            private static bool CanRender(Bitmap bmp)
            {
                // The pixel formats the row-by-row renderer copies in their own layout. All other
                // formats are converted to 24 bpp by the fallback.
                return bmp.PixelFormat == PixelFormat.Format24bppRgb ||
                    bmp.PixelFormat == PixelFormat.Format32bppRgb ||
                    bmp.PixelFormat == PixelFormat.Format32bppArgb ||
                    bmp.PixelFormat == PixelFormat.Format8bppIndexed;
            }

            public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                // Draws bmp into rcImage. Large images in a supported format go straight to the
                // row renderer. Everything else first tries one GDI+ DrawImage and falls back on
                // OutOfMemoryException.
                if (bmp == null)
                {
                    return;
                }

                // The row renderer is used only when it can copy the image's own format. A large
                // image in another format still goes through GDI+ first.
                if ((bmp.Width * bmp.Height > ImageRenderer.LargeImageSizeInPixels) && ImageRenderer.CanRender(bmp))
                {
                    // BIGサイズの画像ファイルは、何故だかGDI+の拡大縮小に失敗して、DrawImageに失敗
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                    return;
                }

                // 描画を試す
                bool renderSucceeded = false;
                // Only OutOfMemoryException counts as a failed draw that triggers the fallback.
                // Other exceptions propagate to the caller.
                try
                {
                    g.DrawImage(bmp, rcImage);
                    renderSucceeded = true;
                }
                catch (OutOfMemoryException)
                {
                }

                // 失敗したときの描画処理
                try
                {
                    // Errors inside the fallback are swallowed, so a failed fallback leaves the
                    // area blank instead of throwing.
                    if (!renderSucceeded)
                    {
                        rcImage = FallbackRender(g, bmp, rcImage);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Picks the renderer that copies the native format. Other formats are read as 24 bpp,
            /// which LockBits converts to.
            /// </summary>
            private static Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                if (CanRender(bmp))
                {
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                }
                else
                {
                    // The destination strip must also be 24 bpp here, because the source rows are
                    // locked in that format.
                    rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
                }

                return rcImage;
            }

            private static Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                System.Drawing.Drawing2D.SmoothingMode smoothingMode = g.SmoothingMode;
                System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                // A reusable one-pixel-high strip as wide as the target area. Each output row is
                // written into it and drawn.
                using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb))
                {
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                }

                g.SmoothingMode = smoothingMode;
                g.TextRenderingHint = textRenderingHint;

                return rcImage;
            }

            /// <summary>
            /// Smoothing is turned off for the strip drawing and the previous settings are restored
            /// afterwards.
            /// </summary>
            private static Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                System.Drawing.Drawing2D.SmoothingMode smoothingMode = g.SmoothingMode;
                System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                // The strip uses the source's pixel format, so bytes copied from a source row keep
                // their meaning.
                using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, bmp.PixelFormat))
                {
                    rcImage = RenderBigImage(g, bmp, rcImage, destLineBmp);
                }

                g.SmoothingMode = smoothingMode;
                g.TextRenderingHint = textRenderingHint;

                return rcImage;
            }

            private static Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                // Dispatches on the source format. A format with no case draws nothing and returns
                // rcImage unchanged.
                switch (bmp.PixelFormat)
                {
                case PixelFormat.Format24bppRgb:
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                case PixelFormat.Format8bppIndexed:
                    rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                }

                return rcImage;
            }

            private static Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                int renderImageWidth = rcImage.Width;
                int renderImageHeight = rcImage.Height;

                // A locked row's Stride rounds the row up to a multiple of 4 bytes, so at most 3
                // extra bytes. The +4 slack lets the Stride-sized copies into and out of these
                // buffers fit.
                byte[] srcLineData = new byte[bmp.Width + 4];
                byte[] destLineData = new byte[renderImageWidth + 4];

                ColorPalette pal = bmp.Palette;
                // The strip shares the source palette, so the copied 8-bit indices map to the same
                // colours.
                destLineBmp.Palette = pal;
                for (int i = 0; i < renderImageHeight; i++)
                {
                    BitmapData srcLineBmpData = null;
                    try
                    {
                        // Nearest-neighbour row selection. Output row i reads source row
                        // i×Height/renderHeight, so a 10000-row image drawn 2000 rows high uses
                        // rows 0, 5, 10 and so on.
                        srcLineBmpData = bmp.LockBits(new Rectangle(0, (i * bmp.Height) / renderImageHeight, bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);

                        // Only one source row is locked at a time, which keeps memory use to one
                        // row no matter how big the image is.
                        System.Runtime.InteropServices.Marshal.Copy(srcLineBmpData.Scan0, srcLineData, 0, srcLineBmpData.Stride);

                        for (int j = 0; j < renderImageWidth; j++)
                        {
                            // Nearest-neighbour column selection. With a source 10000 wide drawn
                            // 2000 wide, column 1999 reads 1999×9999/2000 = 9994, so the last
                            // source column is never passed.
                            int nSrcIndex = (j * (bmp.Width - 1)) / renderImageWidth;
                            destLineData[j] = srcLineData[nSrcIndex];
                        }

                        BitmapData destLineBmpData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if (destLineBmpData != null)
                        {
                            // Stride bytes are copied so the strip's row, padding included, is
                            // fully written.
                            System.Runtime.InteropServices.Marshal.Copy(destLineData, 0, destLineBmpData.Scan0, destLineBmpData.Stride);
                            destLineBmp.UnlockBits(destLineBmpData);
                        }

                        // The strip is drawn one-to-one at row rcImage.Y + i, so no GDI+ scaling
                        // happens on this path.
                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                        // 後でDrawImageすることもあるので、ここで例外はキャッチ
                        // 後でやってダメだったら・・・別の例外が表示される・・・
                    }

                    // The source row is unlocked after the try block, so a failure partway through
                    // still releases the lock before the next row.
                    if (srcLineBmpData != null)
                    {
                        bmp.UnlockBits(srcLineBmpData);
                    }
                }

                return rcImage;
            }

            private static Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                int renderImageWidth = rcImage.Width;
                int renderImageHeight = rcImage.Height;

                // Four bytes per pixel, plus the same stride slack as the other formats.
                byte[] srcLineData = new byte[bmp.Width * 4 + 4];
                byte[] destLineData = new byte[renderImageWidth * 4 + 4];

                for (int i = 0; i < renderImageHeight; i++)
                {
                    BitmapData srcLineBmpData = null;
                    try
                    {
                        srcLineBmpData = bmp.LockBits(new Rectangle(0, (i * bmp.Height) / renderImageHeight, bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);

                        System.Runtime.InteropServices.Marshal.Copy(srcLineBmpData.Scan0, srcLineData, 0, srcLineBmpData.Stride);

                        for (int j = 0; j < renderImageWidth; j++)
                        {
                            // The byte offset of the chosen source pixel. All four channel bytes
                            // are copied unchanged, alpha included.
                            int nSrcIndex = ((j * (bmp.Width - 1)) / renderImageWidth) * 4;
                            destLineData[j * 4] = srcLineData[nSrcIndex];
                            destLineData[(j * 4) + 1] = srcLineData[nSrcIndex + 1];
                            destLineData[(j * 4) + 2] = srcLineData[nSrcIndex + 2];
                            destLineData[(j * 4) + 3] = srcLineData[nSrcIndex + 3];
                        }

                        BitmapData destLineBmpData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if (destLineBmpData != null)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(destLineData, 0, destLineBmpData.Scan0, destLineBmpData.Stride);
                            destLineBmp.UnlockBits(destLineBmpData);
                        }

                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                        // 後でDrawImageすることもあるので、ここで例外はキャッチ
                        // 後でやってダメだったら・・・別の例外が表示される・・・
                    }

                    if (srcLineBmpData != null)
                    {
                        bmp.UnlockBits(srcLineBmpData);
                    }
                }

                return rcImage;
            }

            private static Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                int renderImageWidth = rcImage.Width;
                int renderImageHeight = rcImage.Height;

                // Three bytes per pixel, plus the stride slack.
                byte[] srcLineData = new byte[bmp.Width * 3 + 4];
                byte[] destLineData = new byte[renderImageWidth * 3 + 4];

                for (int i = 0; i < renderImageHeight; i++)
                {
                    BitmapData srcLineBmpData = null;
                    try
                    {
                        // The row is always locked as 24 bpp, so this method also serves sources
                        // in other formats, which GDI+ converts on lock.
                        srcLineBmpData = bmp.LockBits(new Rectangle(0, (i * bmp.Height) / renderImageHeight, bmp.Width, 1), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                        System.Runtime.InteropServices.Marshal.Copy(srcLineBmpData.Scan0, srcLineData, 0, srcLineBmpData.Stride);

                        for (int j = 0; j < renderImageWidth; j++)
                        {
                            // The byte offset of the chosen source pixel. The three colour bytes
                            // are copied in stored order.
                            int nSrcIndex = ((j * (bmp.Width - 1)) / renderImageWidth) * 3;
                            destLineData[j * 3] = srcLineData[nSrcIndex];
                            destLineData[(j * 3) + 1] = srcLineData[nSrcIndex + 1];
                            destLineData[(j * 3) + 2] = srcLineData[nSrcIndex + 2];
                        }

                        BitmapData destLineBmpData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if (destLineBmpData != null)
                        {
                            System.Runtime.InteropServices.Marshal.Copy(destLineData, 0, destLineBmpData.Scan0, destLineBmpData.Stride);
                            destLineBmp.UnlockBits(destLineBmpData);
                        }

                        g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                        // 後でDrawImageすることもあるので、ここで例外はキャッチ
                        // 後でやってダメだったら・・・別の例外が表示される・・・
                    }

                    if (srcLineBmpData != null)
                    {
                        bmp.UnlockBits(srcLineBmpData);
                    }
                }

                return rcImage;
            }
        }

        /// <summary>
        /// this method returns a value is true that server accepts the send action.
        /// </summary>
        /// <returns>pinrt server accepts the action</returns>
        public bool Cancel()
        {
            // Only sets the flag and always returns true. The next PrintPage call then ends the
            // job, but a later DoAction resets the flag.
            shouldCancel = true;
            return shouldCancel;
        }

        #region IAction メンバ

        /// <summary>
        /// Gets or sets アクションの識別子
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets プリンタ名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Save xml
        /// </summary>
        /// <param name="fileName">file name to save</param>
        public void Save(string fileName)
        {
            // XmlSerializer uses WriteXml through IXmlSerializable and names the root PrintAction
            // from XmlRoot, which is the element ReadXml expects. The file is overwritten if it
            // exists.
            XmlSerializer s = new XmlSerializer(typeof(PrintActionImpl));

            using (StreamWriter w = new StreamWriter(fileName))
            {
                s.Serialize(w, this);
            }
        }

        /// <summary>
        /// SetParameter
        /// </summary>
        /// <param name="name">param name</param>
        /// <param name="value">param value</param>
        public void SetParameter(string name, object value)
        {
            // Only "Copies" with a value boxed exactly as int is applied, clamped to 1..1000.
            // Other names, null values and other numeric types such as long are ignored.
            if ((value == null) || string.IsNullOrEmpty(name))
            {
                return;
            }

            if (name == "Copies")
            {
                if (value.GetType() == typeof(int))
                {
                    this.Copies = Math.Max(1, Math.Min(MaxCopies, (int)value));
                }
            }

            return;
        }

        #endregion

        #region IXmlSerializable メンバ

        /// <summary>
        /// アクションの種類の識別子を返す
        /// </summary>
        public Guid TypeId
        {
            get
            {
                // The same GUID ActionFactory accepts, so a file written by Save can be recreated
                // through ActionFactory.Create.
                return new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");
            }
        }

        /// <summary>
        /// Xml Schema
        /// </summary>
        /// <returns>Xml Schema</returns>
        public XmlSchema GetSchema()
        {
            // This method always returns null. 
            return null;
        }

        /// <summary>
        /// Read xml attribute value
        /// </summary>
        /// <param name="reader">Xml reader</param>
        public void ReadXml(XmlReader reader)
        {
            // Each handler consumes the content of the element whose key matches its name. The
            // dictionary goes to SerializationUtility.ParseTree together with the root name
            // PrintAction, and absent elements keep the constructor defaults.
            Dictionary<string, XmlElementFoundEventHandler> handlers = new Dictionary<string, XmlElementFoundEventHandler>();

            handlers.Add("Version", () =>
            {
                reader.ReadStartElement();
                // The version text is parsed as a Version, so a malformed value throws while
                // loading.
                new Version(reader.ReadString());
                SerializationUtility.SkipElement(reader);
            });
            handlers.Add("Name", () =>
            {
                Name = reader.ReadElementContentAsString();
            });
            handlers.Add("Id", () =>
            {
                this.Id = new Guid(reader.ReadElementContentAsString());
            });
            handlers.Add("Copies", () =>
            {
                // Read without clamping. DoAction clamps it later, when it sets
                // PrinterSettings.Copies.
                this.Copies = reader.ReadElementContentAsInt();
            });
            handlers.Add("DeviceRawData", () =>
            {
                // The byte count comes from the bytecount attribute, and int.Parse throws if that
                // attribute is missing or not a number.
                int len = int.Parse(reader.GetAttribute("bytecount"), CultureInfo.InvariantCulture);
                this.DeviceRawData = SerializationUtility.ReadElementContentsAsBase64Binary(reader, len);
            });
            handlers.Add("ShowConfirmationScreen", () =>
            {
                this.ShowConfirmationScreen = reader.ReadElementContentAsBoolean();
            });
            handlers.Add("FitToPage", () =>
            {
                this.FitToPageCheck = reader.ReadElementContentAsBoolean();
            });
            // The root name passed here matches the XmlRoot attribute, so files produced by Save
            // read back.
            SerializationUtility.ParseTree(reader, handlers, "PrintAction");
        }

        /// <summary>
        /// Write xml attribute
        /// </summary>
        /// <param name="writer">Xml writer</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing.
            if (writer == null)
            {
                return;
            }

            // Elements are written in this fixed order. ReadXml matches them by name.
            writer.WriteElementString("Version", "1.0");
            writer.WriteElementString("Name", Name);
            // Invariant culture keeps the number readable on any locale when the file is loaded
            // again.
            writer.WriteElementString("Copies", Copies.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Id", Id.ToString("D"));
            if (this.DeviceRawData == null)
            {
                // A null array is replaced by an empty one, which also changes the property.
                // DoAction then skips device settings because the length is 0.
                this.DeviceRawData = new byte[0];
            }

            // Written through SerializationUtility so ReadXml can read it back by the bytecount
            // attribute.
            SerializationUtility.WriteElementContentsAsBase64Binary(writer, "DeviceRawData", this.DeviceRawData);
            SerializationUtility.WriteBooleanElement(writer, "ShowConfirmationScreen", this.ShowConfirmationScreen);
            SerializationUtility.WriteBooleanElement(writer, "FitToPage", this.FitToPageCheck);
        }

        #endregion
    }
}
