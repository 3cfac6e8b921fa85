/*
 * Collects captured page images, splits them into output groups, and hands each group to an
 * encoder created by a factory loaded from a separate assembly, or to a PNG encoder, with a nested
 * generator building every file name. Callers add readers with AddSourceFile and then call Save.
 * Save walks the sources in order, drops deleted separators, their duplex backsides and blank
 * pages, and flushes the pending group at each separator, at the page limit for PDF and MultiTiff,
 * and at the end. Each flush passes the generator and this manager, as the IFileNameStore whose
 * AddFileName feeds ResultFiles, to the encoder. Encoder progress is rescaled onto the whole run
 * and raised again through ProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Mivolix.Imaging.IO;
using Mivolix.Imaging;
using DocumentCaptureCore;

namespace DocumentCapture {
    /// <summary>
    /// Captureで生成された画像コレクションからMultiTIFFなどで保存する処理を管理する
    /// </summary>
    public class FileEncodeManager : IFileNameStore {
        /// <summary>
        /// IsMultiPageMax compares this limit with the page index within the group, and that index
        /// also counts skipped pages. With 2000 source pages and no separators, the groups hold
        /// source pages 0–998, 999–1997 and 1998–1999.
        /// </summary>
        public const int MultiPageMax = 999;

        private IFileEncoderFactory2 factory;    //エンコード処理を行うファクトリ
        private int pageCount = 0;   //Captureした件数

        /// <summary>
        /// 画像保存処理全体の進行度を管理
        /// </summary>
        private double totalProgress = 0.0;

        /// <summary>
        /// 画像保存処理全体の進行度を管理
        /// </summary>
        private double prevProgress = 0.0;

        /// <summary>
        /// 実際にファイルを保存する処理の進捗を受け取り、全体進捗を算出するため
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        private readonly List<IImageReader> sources = new List<IImageReader>();      //イメージのコレクション
        private readonly Dictionary<string, string> fileNames = new Dictionary<string, string>(); //保存したファイル名のコレクション

        /// <summary>
        /// エンコード処理の結果出力されたファイルのリストを取得する。
        /// </summary>
        public IEnumerable<string> ResultFiles {
            // Enumerates the live dictionary lazily, so calling AddFileName while a caller is
            // still iterating makes the enumerator throw.
            get {
                foreach (string file in this.fileNames.Keys) {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="customNameScheme">カスタムプロジェクトで出力されるファイル名(ユーザーで変更できない)</param>
        public FileEncodeManager(FileNamingScheme customNameScheme) {
            // The factory is built first because Save's encoders depend on it. A scheme given here
            // replaces the one in SaveSetting on every save (see SetupNamingEngine), and only this
            // constructor sets it.
            InitializeEncoderFactory();
            // Passed to each factory encoder as "RegistryBase". Formatting zero with "D4" gives
            // four padded digits, so the key ends in "0000". Callers may replace it through the
            // setter before saving.
            this.SaveRegistryRoot = "Software\\Mivolix\\Copy Utility\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
            this.customNameScheme = customNameScheme;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileEncodeManager() {
            InitializeEncoderFactory();
            this.SaveRegistryRoot = "Software\\Mivolix\\Copy Utility\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// レジストリからもろもろの情報を取得するための初期キーの文字列
        /// </summary>
        /// <remarks>ImageEncoder2にパスを渡す。ドキュメントキャプチャの設定には無関係</remarks>
        public string SaveRegistryRoot { get; set; }

        /// <summary>
        /// エンコード処理を行うファクトリークラスを作成
        /// </summary>
        protected virtual IFileEncoderFactory2 CreateFactory() {
            // Returns the cached factory once one exists, so later calls share that instance.
            // Otherwise it loads ImageEncoder2.dll from the folder of the running assembly and
            // creates the factory type by its full name.
            try {
                if (this.factory != null) {
                    return this.factory;
                }

                string binaryDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Assembly dll = Assembly.LoadFile(Path.Combine(binaryDir, "ImageEncoder2.dll"));
                // CreateInstance returns null when the type is not found, so a null factory can
                // come from here as well as from the load errors caught below.
                return (IFileEncoderFactory2)dll.CreateInstance("Mivolix.Imaging.IO.FileEncoderFactory2");
            } catch (System.IO.IOException) {
            } catch (System.BadImageFormatException) {
            } catch (System.TypeLoadException) {
            }

            // Missing files, bad images and type load failures all end here, and the caller keeps
            // a null factory.
            return null;
        }

        private void InitializeEncoderFactory() {
            this.factory = this.CreateFactory();
        }

        /// <summary>
        /// 保存形式ごとの設定を保存設定から同期する。
        /// </summary>
        public static void SyncFromUI(SaveSetting setting, IFileEncoderUI encoderUI) {
            // Copies each setting the encoder UI holds into the saved settings under the current
            // format, storing the value's ToString text so SyncToUI can parse it back.
            for (int i = 0; i < encoderUI.Settings.Count; i++) {
                string key = encoderUI.Settings.GetKey(i);
                object value = encoderUI.Settings.GetValue(key);
                setting.FileFormatSettings.SetData(setting.Format, key, value.ToString());
            }
        }

        /// <summary>
        /// 保存形式ごとの設定を保存形式に同期する
        /// </summary>
        /// <param name="encoderUI">同期させるUI</param>
        public static void SyncToUI(SaveSetting setting, IFileEncoderUI encoderUI) {
            // Restores the saved text for each UI setting. The UI's present value serves both as
            // the default when nothing is stored and as the type hint for parsing.
            for (int i = 0; i < encoderUI.Settings.Count; i++) {
                string key = encoderUI.Settings.GetKey(i);
                object defaultValue = encoderUI.Settings.GetValue(key);
                string param = setting.FileFormatSettings.GetData(setting.Format, key, defaultValue.ToString());
                try {
                    // Only int, bool and string values are written back; settings of any other
                    // type keep their UI value. A stored "abc" for an int key throws
                    // FormatException, which the catch swallows, so the default stays in place.
                    if (defaultValue is int) {
                        encoderUI.Settings.SetValue(key, int.Parse(param, CultureInfo.InvariantCulture));
                    } else if (defaultValue is bool) {
                        encoderUI.Settings.SetValue(key, bool.Parse(param));
                    } else if (defaultValue is string) {
                        encoderUI.Settings.SetValue(key, param);
                    }
                } catch (Exception) {
                    //値が不正の場合
                }
            }
        }

        private static bool IsSeparator(SaveSetting setting, object oIsSeparator) {
            // A page counts as a separator only when its reader reports a boolean true
            // "IsSeparator" and job separation is on. A missing or non-boolean property means an
            // ordinary page.
            return oIsSeparator != null && oIsSeparator is bool && setting.JobSeparationSettings.UseJobSeparation && (bool)oIsSeparator;
        }

        /// <summary>
        /// FileEncodeManagerで実施する。
        /// </summary>
        public void Save(SaveSetting setting, FileNameRequiredDelegate fileNameRequired) {
            // fileIndex is the global source index. pageIndex counts source pages in the current
            // group, skipped ones included, and is reset after every flush. One generator serves
            // the whole run, so folder counters and the chosen collision mode carry across groups.
            IFileEncoder2 encoder = this.CreateEncoder(setting);
            FileNameGenerator fgn = this.SetupNamingEngine(setting);
            fgn.FileNameRequired += fileNameRequired;

            int fileIndex = 0, pageIndex = 0;
            this.prevProgress = 0;
            bool prevPageIsSeparator = false;
            for (; fileIndex < this.sources.Count; fileIndex++) {
                // Upper end of the progress span for the group being built: with 10 sources,
                // processing index 4 sets it to 0.5.
                this.totalProgress = ((double)fileIndex + 1) / this.sources.Count;
                bool isSeparator = false;
                object oIsSeparator = this.sources[fileIndex].GetProperty("IsSeparator");
                if (FileEncodeManager.IsSeparator(setting, oIsSeparator)) {
                    isSeparator = true;
                    // A separator closes the pending group before it is added, so it becomes page
                    // 0 of the next group, where AddFileToEncoder may drop it. With no pages
                    // pending, as for a leading or repeated separator, nothing is flushed.
                    if (pageIndex > 0) {
                        encoder = this.SavePages(setting, encoder, fgn, fileIndex);
                        pageIndex = 0;
                    }
                } else if (this.IsMultiPageMax(setting, pageIndex)) {
                    // Only PDF and MultiTiff can reach this branch; groups of other formats are
                    // flushed only at separators and at the end.
                    encoder = this.SavePages(setting, encoder, fgn, fileIndex);
                    pageIndex = 0;
                }
                // The returned flag tells the next page whether a separator was just deleted,
                // which drives the duplex backside check.
                prevPageIsSeparator = this.AddFileToEncoder(setting, encoder, fgn, fileIndex, pageIndex, prevPageIsSeparator, isSeparator);

                // Runs for skipped pages too, so the generator keeps barcode and OCR text keyed by
                // position in the group whether or not the page is written.
                this.UpdateFilePropertyDatabase(fgn, fileIndex, pageIndex);
                pageIndex++;
            }

            // After the loop fileIndex equals sources.Count, which DoSave sets as FileBaseIndex.
            // An empty source list produces no flush at all.
            if (pageIndex > 0) {
                encoder = this.SavePages(setting, encoder, fgn, fileIndex);
            }
        }

        /// <summary>
        /// There are three outcomes. A deleted separator or duplex backside is marked skipped and
        /// sets the flag. A blank page is marked skipped and leaves the flag as it was. Any other
        /// page goes to the encoder, counts toward pageCount and clears the flag. So a separator
        /// that is kept, because deletion is off, clears the flag, and its backside is written.
        /// </summary>
        private bool AddFileToEncoder(SaveSetting setting, IFileEncoder2 encoder, FileNameGenerator fgn, int fileIndex, int pageIndex, bool prevPageIsSeparator, bool isSeparator) {
            // 区切り紙判定
            if (this.ShouldDeleteSeparatorPage(setting, isSeparator, fileIndex, prevPageIsSeparator)) {
                fgn.SetSkipped(fileIndex, pageIndex);

                prevPageIsSeparator = true;
            } else if (this.IsBlankPage(fileIndex)) {
                //白紙の場合、ファイルとページを保存から除外する
                fgn.SetSkipped(fileIndex, pageIndex);
            } else {
                encoder.AddImage(this.sources[fileIndex]);
                this.pageCount++;
                prevPageIsSeparator = false;
            }
            return prevPageIsSeparator;
        }

        /// <summary>
        /// A missing or non-boolean "IsBlank" means the page is not blank.
        /// </summary>
        private bool IsBlankPage(int fileIndex) {
            IImageReader reader = this.sources[fileIndex];
            object oBlank = reader.GetProperty("IsBlank");
            if (oBlank != null && oBlank is bool && (bool)oBlank) {
                //ファイル名を設定するために、ファイル名にキーワードが存在した場合は
                //白紙除去とみなさない
                if (FileEncodeManager.HasNamingKeyword(reader)) {
                    return false;
                } else {
                    return true;
                }
            } else {
                return false;
            }
        }

        private static bool HasNamingKeyword(IImageReader reader) {
            // Checks presence only. Any non-null value for file barcode slot "00", file OCR slot
            // "00" or either folder keyword counts, whatever its type or text.
            if (reader.GetProperty("File.Barcode" + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null
              || reader.GetProperty("File.OCR" + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null
              || reader.GetProperty("Folder.Barcode.Text") != null
              || reader.GetProperty("Folder.OCR.Text") != null) {
                return true;
            }
            return false;
        }

        private bool ShouldDeleteBacksideOfDuplexSeparator(SaveSetting setting, int fileIndex, bool prevPageIsSeparator) {
            // True only right after a deleted separator, when this page reports "Duplex.Backside"
            // true and the setting asks for backsides to be removed. The flag is set only on the
            // deletion path, which already requires job separation.
            return prevPageIsSeparator && this.IsBacksidePageOfDuplex(fileIndex) && setting.JobSeparationSettings.DeleteBacksideOfSeparator;
        }

        /// <summary>
        /// Copies folder barcode slots 00–03, the combined folder barcode text and the folder OCR
        /// text. It then copies file barcode slots 00–03, the combined file barcode and OCR text,
        /// and file OCR slot 00. UpdateKey keeps only string values, so a page without a key leaves
        /// that key absent in the generator.
        /// </summary>
        private void UpdateFilePropertyDatabase(FileNameGenerator fgn, int fileIndex, int pageIndex) {
            //ファイル名を付ける前のファイルプロパティ情報を吸い出しておく
            //フォルダ名に使われるキーワードのDB化
            for (int i = 0; i < 4; i++) {
                this.UpdateKey(fgn, fileIndex, pageIndex, "Folder.Barcode" + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }
            this.UpdateKey(fgn, fileIndex, pageIndex, "Folder.Barcode.Text");
            this.UpdateKey(fgn, fileIndex, pageIndex, "Folder.OCR.Text");

            //ファイル名に使われるキーワードのDB化
            for (int i = 0; i < 4; i++) {
                this.UpdateKey(fgn, fileIndex, pageIndex, "File.Barcode" + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }
            this.UpdateKey(fgn, fileIndex, pageIndex, "File.Barcode.Text");
            this.UpdateKey(fgn, fileIndex, pageIndex, "File.OCR.Text");
            this.UpdateKey(fgn, fileIndex, pageIndex, "File.OCR" + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
        }

        private bool ShouldDeleteSeparatorPage(SaveSetting setting, bool currentIsSeparator, int fileIndex, bool prevPageIsSeparator) {
            // Deleting the separator page itself needs job separation, the delete-separator
            // setting and a page already judged a separator.
            bool separatorCheck = setting.JobSeparationSettings.UseJobSeparation && setting.JobSeparationSettings.DeleteSeparatorPage && currentIsSeparator;
            if (separatorCheck) {
                return true;
            }

            // 片面区切り紙で、デフォルト設定の場合は、区切り紙の裏ページ削除フラグを利用してチェックしない。
            // 区切り紙に設定されていた場合のとき、片面原稿の裏ページ判定を行わないようにしている。
            return this.ShouldDeleteBacksideOfDuplexSeparator(setting, fileIndex, prevPageIsSeparator);
        }

        /// <summary>
        /// Writes the pending group, then starts a fresh encoder for the next group and reports
        /// coarse progress from the source index. Flushing at index 999 of 2000 sources reports 999
        /// * 100 / 2000 = 49.
        /// </summary>
        private IFileEncoder2 SavePages(SaveSetting setting, IFileEncoder2 encoder, FileNameGenerator fgn, int fileIndex) {
            this.DoSave(encoder, fgn, fileIndex);
            encoder = this.CreateEncoder(setting);
            if (this.ProgressChanged != null) {
                int progress = fileIndex * 100 / this.sources.Count;
                this.ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
            }

            // Reset only after DoSave has read it, because it counts images in the encoder just
            // written and DoSave uses it to decide whether directory counters advance.
            this.pageCount = 0;
            return encoder;
        }

        private bool IsBacksidePageOfDuplex(int fileIndex) {
            object oIsDuplexBackside = this.sources[fileIndex].GetProperty("Duplex.Backside");
            // A missing or non-boolean property means a front side.
            return oIsDuplexBackside is bool && (bool)oIsDuplexBackside;
        }

        private bool IsMultiPageMax(SaveSetting setting, int pageIndex) {
            // 白紙除去を考慮しない場合
            return (setting.Format == SaveFormat.PDF || setting.Format == SaveFormat.MultiTiff) && pageIndex >= MultiPageMax;
        }

        /// <summary>
        /// The order matters. Directory date items are refreshed before encoding. The encoder then
        /// writes the group. Afterwards the scheme is reset and the generator's per-group page data
        /// cleared for the next group.
        /// </summary>
        private void DoSave(IFileEncoder2 encoder, FileNameGenerator fgn, int fileIndex) {
            FileEncodeManager.PrepareTime(fgn);

            encoder.Save(fgn, this);

            // Directory counters advance only when at least one image was written, so a group
            // whose pages were all skipped leaves them unchanged.
            FileEncodeManager.UpdateNamingScheme(fgn, this.pageCount > 0);
            fgn.ClearPageInfo();
            // Points at the first source of the next group, so the generator's global file indexes
            // stay aligned with the source list.
            fgn.FileBaseIndex = fileIndex;
            // Becomes the lower end of the progress span while the next group is encoded.
            this.prevProgress = ((double)fileIndex + 1) / this.sources.Count;
        }

        private static void PrepareTime(FileNameGenerator fgn) {
            // Refreshes date items in the directory part so the folder name uses the time of this
            // save.
            for (int i = 0; i < fgn.NamingScheme.Count; i++) {
                INamingSchemeItem item = fgn.NamingScheme.GetItem(i);
                if (item.IsDirectory && item is DateTimeCharacterNamingItem) {
                    ((DateTimeCharacterNamingItem)item).UpdateTime();
                }
            }
        }

        private void encoder_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Maps the encoder's 0–100 onto the span between prevProgress and totalProgress. With
            // prevProgress 0.5, totalProgress 1.0 and an encoder report of 40, it raises (int)(0.5
            // * 40) + 50 = 70.
            int progress = (int)((this.totalProgress - this.prevProgress) * e.ProgressPercentage) + (int)(this.prevProgress * 100);
            if (this.ProgressChanged != null) {
                this.ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
            }
        }

        private void UpdateKey(FileNameGenerator fgn, int fileIndex, int pageIndex, string key) {
            // An out-of-range index or a non-string value is silently ignored.
            if (fileIndex >= 0 && fileIndex < this.sources.Count) {
                object value = this.sources[fileIndex].GetProperty(key);
                if (value != null && value is string) {
                    fgn.SetValue(pageIndex, key, value);
                }
            }
        }

        /// <summary>
        /// Runs after each group. It clears file-level barcode and OCR text so it does not carry
        /// into the next group's names. When updateCounter is set, it adds one to every counter
        /// nested in a directory fixed-string item. It also refreshes directory date items.
        /// </summary>
        private static void UpdateNamingScheme(FileNameGenerator fgn, bool updateCounter) {
            for (int i = 0; i < fgn.NamingScheme.Count; i++) {
                INamingSchemeItem item = fgn.NamingScheme.GetItem(i);
                if (item is BarcodeCharacterNamingItem && !item.IsDirectory) {
                    ((BarcodeCharacterNamingItem)item).SetText(string.Empty);
                }
                if (item is OcrCharacterNamingItem && !item.IsDirectory) {
                    ((OcrCharacterNamingItem)item).SetText(string.Empty);
                }
                if (updateCounter && item.IsDirectory && item is FixedStringCharacterNamingItem) {
                    FixedStringCharacterNamingItem fi = (FixedStringCharacterNamingItem)item;
                    for (int j = 0; j < fi.Count; j++) {
                        if (fi.GetItem(j) is CounterCharacterNamingItem) {
                            CounterCharacterNamingItem count = (CounterCharacterNamingItem)fi.GetItem(j);
                            count.Counter = count.Counter + 1;
                        }
                    }
                }
                if (item.IsDirectory && item is DateTimeCharacterNamingItem) {
                    ((DateTimeCharacterNamingItem)item).UpdateTime();
                }
            }
        }

        private FileNameGenerator SetupNamingEngine(SaveSetting setting) {
            // Builds a new generator for each Save call; a scheme passed to the constructor takes
            // precedence over the one in the settings.
            FileNameGenerator fgn = new FileNameGenerator();

            fgn.Format = setting.Format;
            fgn.BaseDirectory = setting.GetSaveFolder();
            if (this.customNameScheme != null) {
                fgn.NamingScheme = this.customNameScheme;
            } else {
                fgn.NamingScheme = setting.FileNamingScheme;
            }

            return fgn;
        }

        /// <summary>
        /// PNG bypasses the loaded factory and uses PngEncoder, while every other format is mapped
        /// to a FileType and created by the factory. Each non-null factory encoder receives the
        /// saved format settings, this manager's progress handler and the registry root. A null
        /// encoder is returned unchanged.
        /// </summary>
        private IFileEncoder2 CreateEncoder(SaveSetting setting) {
            IFileEncoder2 encoder = null;

            //PNGの場合は独自ロジックで実装
            if (setting.Format == SaveFormat.PNG) {
                return this.CreatePngEncoder();
            }

            FileType fileType = FileEncodeManager.GetFileType(setting.Format);
            encoder = this.factory.CreateEncoder(fileType);

            if (encoder != null) {
                IFileEncoderUI ui = this.factory.CreateEncoderUI(fileType);
                if (ui != null) {
                    // Loading the saved values into a fresh UI object means the encoder sees the
                    // stored settings for the current format rather than the UI defaults.
                    FileEncodeManager.SyncToUI(setting, ui);
                    encoder.SetEncoderProperty("FormatSettings", ui.Settings);
                }
                encoder.ProgressChanged += this.encoder_ProgressChanged;
                encoder.SetEncoderProperty("RegistryBase", this.SaveRegistryRoot);
            }
            return encoder;
        }

        private IFileEncoder2 CreatePngEncoder() {
            // Subscribes the same handler used for factory encoders, so PNG progress is rescaled
            // the same way.
            IImageWriterFactory factory = PngFactoryManager.Instance.Factory;
            PngEncoder encoder = new PngEncoder(factory);
            encoder.ProgressChanged += this.encoder_ProgressChanged;
            return encoder;
        }

        public IFileEncoderUI CreateEncoderUI(SaveFormat format) {
            // Goes through CreateFactory, so a factory that could not be loaded at construction is
            // tried again. Returns null if it still cannot be loaded.
            IFileEncoderFactory2 factory = this.CreateFactory();
            if (factory != null) {
                return factory.CreateEncoderUI(GetFileType(format));
            }
            return null;
        }

        private static FileType GetFileType(SaveFormat format) {
            // BMP is the fallback for any format not listed. PNG also maps to BMP, which matters
            // only for CreateEncoderUI because CreateEncoder handles PNG separately.
            FileType fileType = FileType.BMP;
            switch (format) {
                case SaveFormat.BMP:
                case SaveFormat.PNG:
                    fileType = FileType.BMP;
                    break;
                case SaveFormat.PDF:
                    fileType = FileType.PDF;
                    break;
                case SaveFormat.TIFF:
                    fileType = FileType.TIFF;
                    break;
                case SaveFormat.MultiTiff:
                    fileType = FileType.MultiTIFF;
                    break;
                case SaveFormat.JPEG:
                    fileType = FileType.JPEG;
                    break;
            }
            return fileType;
        }

        public void AddSourceFile(IImageReader reader) {
            // The order of addition is the page order Save uses. Save does not clear this list.
            this.sources.Add(reader);
        }

        /// <summary>
        /// エンコードしたファイルの名前を記録する
        /// </summary>
        public void AddFileName(string fileName) {
            // Duplicates are ignored; the value is unused, and the dictionary serves only as a set
            // of names.
            if (!this.fileNames.ContainsKey(fileName)) {
                this.fileNames.Add(fileName, string.Empty);
            }
        }

        /// <summary>
        /// Non-null only when passed to the constructor, in which case the settings' naming scheme
        /// is not used.
        /// </summary>
        private readonly FileNamingScheme customNameScheme = null;
        /// <summary>
        /// ファイル名を生成する（ファイル名の衝突回避や、利用可能なパス名かどうかは含まれない）
        /// </summary>
        private class FileNameGenerator : IFileNameGenerator {
            /// <summary>
            /// Builds names for one Save run. ClearPageInfo resets page info, skipped pages and
            /// folder text after each group, while this map, outputFilenameDict and creationMode
            /// last for the whole run. This map records the counter value last used for each target
            /// folder, so numbering in a folder continues across groups.
            /// </summary>
            private readonly Dictionary<string, int> directoryCounter = new Dictionary<string, int>();
            /// <summary>
            /// Keyed by the page's position in the current group, skipped pages included, as filled
            /// by UpdateFilePropertyDatabase.
            /// </summary>
            private Dictionary<int, Dictionary<string, object>> pageInfoList = new Dictionary<int, Dictionary<string, object>>();

            /// <summary>
            /// 出力された名前を保持する。
            /// 区切り紙や、白紙原稿の場合のキャンセルで空文字列を保持する。
            /// </summary>
            private readonly Dictionary<int, string> outputFilenameDict = new Dictionary<int, string>();

            /// <summary>
            /// 除外されたページ数を保持する
            /// </summary>
            private Dictionary<int, string> skippedPageDict = new Dictionary<int, string>();

            /// <summary>
            /// Folder text persists across the pages of a group. It is replaced only when a page
            /// carries the key, so later pages inherit the last folder text seen.
            /// </summary>
            private string barcodeFolderText = string.Empty;
            private string ocrFolderText = string.Empty;

            public string BaseDirectory {
                get;
                set;
            }

            public int FileBaseIndex {
                get;
                set;
            }

            public SaveFormat Format {
                get;
                set;
            }

            public FileNamingScheme NamingScheme {
                get;
                set;
            }

            /// <summary>
            /// Once a collision prompt sets it, every later collision in this run reuses that
            /// choice without asking again.
            /// </summary>
            private FileNameCreationMode creationMode;

            public void ClearPageInfo() {
                // Drops only group-scoped state; recorded names, folder counters and the collision
                // mode survive.
                this.skippedPageDict = new Dictionary<int, string>();
                this.pageInfoList = new Dictionary<int, Dictionary<string, object>>();
                this.barcodeFolderText = string.Empty;
                this.ocrFolderText = string.Empty;
            }

            public event FileNameRequiredDelegate FileNameRequired;

            public string CreateFileName(int pageIndex) {
                // The index is treated as a position among written pages and mapped back through
                // the skipped pages before the name is recorded.
                if (this.NamingScheme != null) {
                    this.UpdateNamingScheme(pageIndex);
                    try {
                        string name = this.FindNewFileName();
                        if (string.IsNullOrEmpty(name)) {
                            //ファイル名が取れなかったため、出力しない
                            return string.Empty;
                        }

                        // The returned path has no extension, while the recorded entry adds the
                        // format's extension. The folder is created here so the write into a new
                        // directory does not fail.
                        string outfile = Path.Combine(this.BaseDirectory, name);
                        outfile = FileNameGenerator.GetSafeEncodedStringForACP(outfile);
                        string dir = Path.GetDirectoryName(outfile);
                        if (!Directory.Exists(dir)) {
                            Directory.CreateDirectory(dir);
                        }

                        // Keyed by global source index. With FileBaseIndex 10, written page 1 and
                        // a skipped page at position 0, the entry goes under 10 + 2 = 12.
                        this.outputFilenameDict[this.FileBaseIndex + this.GetActualPageIndex(pageIndex)] = outfile + SaveSetting.GetFileExtension(this.Format);
                        return outfile;
                    } catch (Exception) {
                        //ファイル名が取得不可能
                        return string.Empty;
                    }
                } else {
                    // Without a scheme the name depends only on FileBaseIndex, so every page in a
                    // group gets the same name.
                    return Path.Combine(this.BaseDirectory, "img" + this.FileBaseIndex.ToString(CultureInfo.InvariantCulture));
                }
            }

            private int GetActualPageIndex(int pageIndex) {
                // Example with skipped positions 0 and 2 and written page 1: skippedCount becomes
                // 1 because 0 ≤ 1, then 2 because 2 ≤ 1 + 1, giving source position 3.
                int skippedCount = 0;
                // 対象ページより以前のskipped部分を取得する
                // The keys come in ascending order, so each skipped page at or before the position
                // reached so far moves that position on by one.
                foreach (int skippedIndex in skippedPageDict.Keys) {
                    if (skippedIndex <= pageIndex + skippedCount) {
                        skippedCount++;
                    }
                }

                return skippedCount + pageIndex;
            }

            private static string GetSafeEncodedStringForACP(string path) {
                try {
                    // Code page 0 is the system's default ANSI code page. Characters it cannot
                    // represent become "_" on the way to bytes, so the round trip yields a path of
                    // representable characters.
                    Encoding ansi = Encoding.GetEncoding(0, new EncoderReplacementFallback("_"), DecoderFallback.ReplacementFallback);
                    byte[] outfileBytes = ansi.GetBytes(path);
                    path = ansi.GetString(outfileBytes);
                } catch (EncoderFallbackException) {
                    //変換不可能でエラー
                }
                return path;
            }

            private string FindNewFileName() {
                string extension = SaveSetting.GetFileExtension(this.Format);

                CounterCharacterNamingItem counter = null;
                // The last non-directory counter item in the scheme is the one used to search for
                // a free number. Non-directory date items are switched to the current time.
                for (int i = 0; i < NamingScheme.Count; i++) {
                    INamingSchemeItem item = NamingScheme.GetItem(i);
                    if (item is CounterCharacterNamingItem && !item.IsDirectory) {
                        counter = (CounterCharacterNamingItem)item;
                    }
                    if (item is DateTimeCharacterNamingItem && !item.IsDirectory) {
                        ((DateTimeCharacterNamingItem)item).UseCurrentTime = true;
                    }
                }

                // True when no free name was found: with a counter, every attempt up to its Max
                // collided; without one, the plain name already exists.
                bool overflow = false;
                string name = this.NamingScheme.ToString();
                if (counter != null) {
                    overflow = this.FindNewFileNameWithCounter(extension, counter, ref name);
                } else {
                    string path = Path.Combine(this.BaseDirectory, name + extension);
                    overflow = File.Exists(path);
                }

                // An attached FileNameRequired handler supplies the mode instead of the dialog.
                if (overflow && creationMode == FileNameCreationMode.Ask) {
                    using (FileNamePromptForm form = new FileNamePromptForm()) {

                        if (this.FileNameRequired != null) {
                            this.creationMode = this.FileNameRequired();
                        } else if (form.ShowDialog(null) == DialogResult.OK) {
                            this.creationMode = form.Mode;
                        }
                    }
                }

                if (overflow && this.creationMode == FileNameCreationMode.DontSave) {
                    // キャンセルが選択された
                    return string.Empty;
                }

                if (overflow && this.creationMode == FileNameCreationMode.Counter) {
                    // 連番を最大値に設定して、2011_000003 という具合にファイル名末尾にアンダースコアと外部のカウンターを付加した名前に変える。
                    if (counter != null) {
                        // For example, a four-digit counter becomes 10^4 − 1 = 9999 before the
                        // name with the extra suffix counter is built.
                        counter.Counter = (int)Math.Pow(10, counter.NumberOfDigit) - 1;  //9999等の最大値を取る。
                    }
                    try {
                        // FindNewOverflowName throws once its own counter runs out, and the page
                        // then gets no name.
                        name = this.FindNewOverflowName(extension, name);
                    } catch (Exception) {
                        return string.Empty;
                    }
                }

                if (overflow && this.creationMode == FileNameCreationMode.Overwrite) {
                    // No existence check follows, so the rebuilt name may point at an existing
                    // file.
                    name = this.CreateOverwriteFileName(counter, name);
                }
                return name;
            }

            private string CreateOverwriteFileName(CounterCharacterNamingItem counter, string name) {
                // 閾値以上の場合、閾値を出力ファイルのカウンター値とする
                //連番を同じにして、2011_000001_G と既存のファイルを上書きしていく。

                // カウンターを取得しない場合、カウンターのインスタンスがnullになり、上書きも不要。
                if (counter != null) {
                    // Takes the folder's last counter value, or StartNumber for a folder not seen
                    // yet, adds one, stores it back and rebuilds the name. Without a counter, the
                    // name is simply rebuilt from the scheme.
                    string path = Path.Combine(this.BaseDirectory, name);
                    string dir = Path.GetDirectoryName(path);
                    if (this.directoryCounter.ContainsKey(dir)) {
                        counter.Counter = this.directoryCounter[dir];
                    } else {
                        counter.Counter = counter.StartNumber;
                    }

                    // ファルダ作成時にカウンターを増加させているため、既存のフォルダにたどり着くためにはあらかじめ1を足しておく必要がある。
                    counter.Counter = counter.Counter + 1;
                    this.directoryCounter[dir] = counter.Counter;
                }

                // カウンターを更新した上で、もう一度名前生成
                name = this.NamingScheme.ToString();

                return name;
            }

            private string FindNewOverflowName(string extension, string name) {
                // Builds candidates from a cloned scheme with "_" and a separate counter appended.
                // The loop advances only that appended counter until no file with the extension
                // exists, and throws IndexOutOfRangeException after Max collisions.
                CounterCharacterNamingItem outputCounter = new CounterCharacterNamingItem(4, 1);
                FileNamingScheme outputCounterScheme = (FileNamingScheme)this.NamingScheme.Clone();
                FixedStringCharacterNamingItem spacer = new FixedStringCharacterNamingItem("_", false);
                outputCounterScheme.Add(spacer);
                outputCounterScheme.Add(outputCounter);
                name = outputCounterScheme.ToString();
                string path = Path.Combine(this.BaseDirectory, name);
                string newName = path + extension;
                int overflow = 0;
                while (File.Exists(newName)) {
                    overflow++;
                    if (overflow >= outputCounter.Max) {
                        throw new IndexOutOfRangeException();
                    }
                    outputCounter.Counter = outputCounter.Counter + 1;
                    name = outputCounterScheme.ToString();
                    newName = this.BaseDirectory + Path.DirectorySeparatorChar + name + extension;
                }
                return name;
            }

            private bool FindNewFileNameWithCounter(string extension, CounterCharacterNamingItem counter, ref string name) {
                bool counterOverflow = false;

                // The folder comes from the name as built before the counter is set. A known
                // folder resumes one above its stored value, and a new folder starts at
                // StartNumber. For example, in a new folder with StartNumber 1 and numbers 1 and 2
                // taken, the loop stops at 3, stores it, and the next call there starts at 4.
                string filePath = Path.Combine(this.BaseDirectory, name);
                string dir = Path.GetDirectoryName(filePath);
                if (this.directoryCounter.ContainsKey(dir)) {
                    counter.Counter = this.directoryCounter[dir];
                    counter.Counter = counter.Counter + 1;
                } else {
                    counter.Counter = counter.StartNumber;
                }
                name = this.NamingScheme.ToString();

                filePath = Path.Combine(this.BaseDirectory, name);
                string newName = filePath + extension;
                int overflow = 0;
                while (File.Exists(newName)) {
                    overflow++;
                    // Counts collisions, not counter values. After Max collisions the search
                    // stops, the folder's entry is set to Max and overflow is reported.
                    if (overflow >= counter.Max) {
                        counterOverflow = true;
                        this.directoryCounter[dir] = counter.Max;

                        break;
                    }

                    // ファイル名が存在した時点で、カウンターを増加させる。
                    counter.Counter = counter.Counter + 1;

                    name = this.NamingScheme.ToString();
                    newName = this.BaseDirectory + Path.DirectorySeparatorChar + name + extension;
                }

                if (!counterOverflow) {
                    // Stores the number actually used so the next name in this folder starts one
                    // above it.
                    this.directoryCounter[dir] = counter.Counter;
                }

                return counterOverflow;
            }

            private void UpdateNamingScheme(int pageIndex) {
                string ocrFileName = string.Empty;
                string barcodeFileName = string.Empty;
                this.UpdateFolderNaming(pageIndex);
                // File-level text is read from the page's source position, mapped through the
                // skipped pages.
                Dictionary<string, object> pageInfo = this.GetFileInfoDictionary(this.GetActualPageIndex(pageIndex));
                if (pageInfo != null) {
                    if (pageInfo.ContainsKey("File.Barcode.Text")) {
                        barcodeFileName = (string)pageInfo["File.Barcode.Text"];
                    }
                    if (pageInfo.ContainsKey("File.OCR.Text")) {
                        ocrFileName = (string)pageInfo["File.OCR.Text"];
                    }
                }
                // Each barcode and OCR item gets text. Directory items get it only when folder
                // text exists and otherwise keep their previous text; file items always get it,
                // even when empty.
                for (int i = 0; i < this.NamingScheme.Count; i++) {
                    INamingSchemeItem item = this.NamingScheme.GetItem(i);
                    this.SetBarcodeText(barcodeFileName, item);
                    this.SetOcrText(ocrFileName, item);
                }

                this.NamingScheme.SetPageIndex(pageIndex);
            }

            /// <summary>
            /// Returns null when the position has no stored keys.
            /// </summary>
            private Dictionary<string, object> GetFileInfoDictionary(int pageIndex) {
                Dictionary<string, object> info = null;
                if (this.pageInfoList.ContainsKey(pageIndex)) {
                    info = this.pageInfoList[pageIndex];
                }
                return info;
            }

            private void SetOcrText(string ocrFileName, INamingSchemeItem item) {
                if (item is OcrCharacterNamingItem) {
                    OcrCharacterNamingItem ocr = (OcrCharacterNamingItem)item;
                    // An empty folder text leaves a directory item's earlier text in place.
                    if (ocr.IsDirectory && !string.IsNullOrEmpty(this.ocrFolderText)) {
                        ocr.SetText(this.ocrFolderText);
                    }
                    if (!ocr.IsDirectory) {
                        ocr.SetText(ocrFileName);
                    }
                }
            }

            private void SetBarcodeText(string barcodeFileName, INamingSchemeItem item) {
                if (item is BarcodeCharacterNamingItem) {
                    BarcodeCharacterNamingItem barcode = (BarcodeCharacterNamingItem)item;
                    if (barcode.IsDirectory && !string.IsNullOrEmpty(this.barcodeFolderText)) {
                        barcode.SetText(this.barcodeFolderText);
                    }
                    if (!barcode.IsDirectory) {
                        barcode.SetText(barcodeFileName);
                    }
                }
            }

            /// <summary>
            /// Leaves the stored folder text untouched when the page has no entry or lacks the
            /// keys.
            /// </summary>
            private void UpdateFolderNaming(int pageIndex) {
                Dictionary<string, object> pageInfo = null;
                if (this.pageInfoList.ContainsKey(pageIndex)) {
                    pageInfo = this.pageInfoList[pageIndex];
                }

                if (pageInfo != null) {
                    if (pageInfo.ContainsKey("Folder.Barcode.Text")) {
                        this.barcodeFolderText = (string)pageInfo["Folder.Barcode.Text"];
                    }

                    if (pageInfo.ContainsKey("Folder.OCR.Text")) {
                        this.ocrFolderText = (string)pageInfo["Folder.OCR.Text"];
                    }
                }
            }

            /// <summary>
            /// keyに対応した値をページ毎に記録する。
            /// pageIndexは保存原稿上の値で、結果物の出力順ではない。
            /// FolderNaming、FileNamingの際は読み取り時の値をページ毎に比較するだけなので、
            /// 出力順が変わっても正しく情報がマッピングされるため意識する必要はない。
            /// </summary>
            internal void SetValue(int pageIndex, string key, object value) {
                // Creates the inner dictionary on first use; setting a key again overwrites the
                // earlier value.
                if (!this.pageInfoList.ContainsKey(pageIndex)) {
                    this.pageInfoList[pageIndex] = new Dictionary<string, object>();
                }
                this.pageInfoList[pageIndex][key] = value;
            }

            /// <summary>
            /// 白紙削除、区切り紙削除、奇数ページ削除で指定したページがないが、
            /// ファイル番号はある場合に前の番号のファイルの名前を返す。
            /// 例えば、白紙を削除せず奇数ページの削除を実行した場合
            /// 0.tiff → image0.tiff
            /// 1.tiff → ""
            /// 2.tiff → image2.tiff
            /// を返す。
            /// 主にコピーアプリで利用する。
            /// </summary>
            internal string GetPageFileName(int fileIndex) {
                // A non-empty exact entry wins, and an empty entry marks a skipped file and yields
                // an empty string. An index with no entry falls back to the nearest earlier
                // non-empty name: with 5 absent, 4 empty and 3 named, it returns the name for 3.
                if (this.outputFilenameDict.ContainsKey(fileIndex)) {
                    string tmp = this.outputFilenameDict[fileIndex];
                    if (!string.IsNullOrEmpty(tmp)) {
                        return tmp;
                    }
                }

                if (!this.IsSkippedFile(fileIndex)) {
                    // 白紙・区切り紙・奇数ページを削除した場合で見るべきファイルがないとき、
                    // 前のファイルがない場合は空文字列を返す。
                    // 例えば、0.tiff : 否出力(空文字列)、1.tiff : 出力の原稿で、0.tiffは保存しない設定なので、1.tiffを見て0.tiffの結果を返してしまう。
                    for (int pre = fileIndex; pre >= 0; pre--) {
                        if (this.outputFilenameDict.ContainsKey(pre)) {
                            string tmp = this.outputFilenameDict[pre];
                            if (!string.IsNullOrEmpty(tmp)) {
                                return tmp;
                            }
                        }
                    }
                }

                return string.Empty;
            }

            private bool IsSkippedFile(int fileIndex) {
                // 白紙・区切り紙・奇数ページを削除した場合で見るべきファイルがない場合
                return this.outputFilenameDict.ContainsKey(fileIndex) && this.outputFilenameDict[fileIndex] == string.Empty;
            }

            internal void SetSkipped(int fileIndex, int pageIndex) {
                // pageIndex is group-relative and feeds GetActualPageIndex, while fileIndex is
                // global and marks the file as skipped for GetPageFileName.
                this.skippedPageDict[pageIndex] = string.Empty;
                this.outputFilenameDict[fileIndex] = string.Empty;
            }
        }
    }
}
