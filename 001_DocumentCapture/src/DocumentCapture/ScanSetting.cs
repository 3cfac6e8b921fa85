/*
 * Holds one scan job's settings and persists them to an INI file with General and Advanced
 * sections, plus an optional second save section. A setting is built with defaults, copied from
 * another instance, or read from a file; Save writes it back, and the file-reading constructor
 * reads the same keys. Opaque driver data in CustomDSData is kept in a separate .ssf file named
 * after the INI. Its bare name is recorded under Advanced/ExtProfilePath and resolved against the
 * INI's folder on load and in DeleteSetting. The nested SaveSetting objects read and write their
 * own part of the same file path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace DocumentCapture
{
    public class ScanSetting
    {
        /// <summary>
        /// Section names in the INI: scalar settings go to General, and the image-processing
        /// toggles go to Advanced.
        /// </summary>
        private const string GeneralKey = "General";
        private const string AdvancedKey = "Advanced";
        /// <summary>
        /// Written as General/Version on every Save.
        /// </summary>
        private const int SettingVersion = 2;
        /// <summary>
        /// Section that holds the second save setting; on load, its presence decides whether
        /// SaveSettings2 is created.
        /// </summary>
        private const string Save2Key = "Save2";
        /// <summary>
        /// True when CustomDSData, parsed as INI text, has a nonzero DualImage or DualImageOutput
        /// in its ScanSettings section; null or empty data gives false. The text is parsed again on
        /// every read.
        /// </summary>
        public bool IsMultiStream
        {
            get
            {
                if (string.IsNullOrEmpty(this.CustomDSData)) return false;
                IniDocument ini = new IniDocument();
                ini.CreateFromString(this.CustomDSData);
                return ini.GetValueAsInt("ScanSettings", "DualImage") != 0 || ini.GetValueAsInt("ScanSettings", "DualImageOutput") != 0;
            }
        }

        /// <summary>
        /// When true, Save writes PaperWidth and PaperHeight as they are, instead of the standard
        /// size of PaperSize.
        /// </summary>
        public bool ShouldSkipPaperSizeUpdate { get; set; }
        /// <summary>
        /// Name or path of the .ssf profile file; Save sets it from the INI base name, and the file
        /// constructor and DeleteSetting resolve it.
        /// </summary>
        protected string ExtProfilePath { get; set; }

        /// <summary>
        /// Opaque driver data held as INI-style text; it is stored in the .ssf file, not in the
        /// main INI.
        /// </summary>
        public string CustomDSData { get; set; }
        /// <summary>
        /// 設定の識別名
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 読取面サイズ
        /// </summary>
        public PaperSize PaperSize { get; set; }
        /// <summary>
        /// マニュアル時のインチ単位の幅
        /// </summary>
        public float PaperWidth { get; set; }
        /// <summary>
        /// マニュアル時のインチ単位の高さ
        /// </summary>
        public float PaperHeight { get; set; }
        /// <summary>
        /// スキャナドライバの詳細設定画面表示状態
        /// </summary>
        public bool DriverUIVisible { get; set; }
        /// <summary>
        /// 画質
        /// </summary>
        public ImageType ImageType { get; set; }
        /// <summary>
        /// Stored as General/QualityIndex by its integer value (Custom 0, High 1, Low 2, Middle 3);
        /// GetResolutionValue turns it into dpi.
        /// </summary>
        public ResolutionIndex ResolutionIndex { get; set; }
        /// <summary>
        /// 解像度
        /// </summary>
        public int Resolution { get; set; }
        /// <summary>
        /// 画像方向
        /// </summary>
        public ScanOrientation Orientation { get; set; }
        /// <summary>
        /// 入力方向
        /// </summary>
        public ScanOrientation InputOrientation { get; set; }
        /// <summary>
        /// 給紙ソース
        /// </summary>
        public DocumentSource DocumentSource { get; set; }
        /// <summary>
        /// テキスト強調補正
        /// </summary>
        public bool TextEnhancement { get; set; }
        /// <summary>
        /// 網点除去
        /// </summary>
        public bool Descreening { get; set; }
        /// <summary>
        /// 輪郭強調
        /// </summary>
        public bool Unsharpmask { get; set; }
        /// <summary>
        /// Primary save options; every constructor creates them.
        /// </summary>
        public SaveSetting SaveSettings { get; set; }
        /// <summary>
        /// Second save options: null unless copied from a setting that has them or loaded from a
        /// file with a Save2 section, and saved only when present.
        /// </summary>
        public SaveSetting SaveSettings2 { get; set; }
        /// <summary>
        /// 2014.09.03 : 穴あけパンチ除去
        /// </summary>
        public bool RemovePunchHoles { get; set; }
        /// <summary>
        /// 2014.09.10 : 原稿なしスキップ
        /// </summary>
        public bool BlankPageSkip { get; set; }
        /// <summary>
        /// 2014.09.12 : 原稿傾き補正
        /// </summary>
        public bool CorrectDocumentSkew { get; set; }
        /// <summary>
        /// 2014.09.12 : 重送検知
        /// </summary>
        public bool DoubleFeedDetection { get; set; }
        /// <summary>
        /// プロファイル（旧色補正機能）
        /// </summary>
        public string MivolixScanProfile { get; private set; }
        public ScanProfileType ProfileType { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        /// <summary>
        /// Black-and-white threshold; it defaults to 120 both here and when the key is missing on
        /// load.
        /// </summary>
        public int BWThreshold { get; set; }
        public ImageOption ImageOption { get; set; }
        public bool ShowConfirmation { get; set; }

        /// <summary>
        /// Defaults describe an A4 color scan at 300 dpi (Middle) from the automatic source;
        /// SaveSettings2 stays null and CustomDSData unset.
        /// </summary>
        public ScanSetting()
        {
            PaperWidth = 8.27f; // A4 width
            PaperHeight = 11.69f; // A4 height
            PaperSize = PaperSize.A4;
            ImageType = ImageType.Color;
            ResolutionIndex = ResolutionIndex.Middle;
            Resolution = 300;
            Orientation = ScanOrientation.Portrait;
            DocumentSource = DocumentSource.Auto;
            this.SaveSettings = new SaveSetting();
            this.Id = 0;
            this.MivolixScanProfile = string.Empty;
            this.BWThreshold = 120;
        }

        /// <summary>
        /// 与えられた設定からインスタンスを初期化します。
        /// </summary>
        /// <param name="setting">コピー元となる設定</param>
        public ScanSetting(ScanSetting setting)
        {
            // Nested save settings are rebuilt through their own copy constructor rather than
            // shared with the source.
            this.SaveSettings = new SaveSetting(setting.SaveSettings);
            if (setting.SaveSettings2 != null)
            {
                this.SaveSettings2 = new SaveSetting(setting.SaveSettings2);
            }
            this.PaperSize = setting.PaperSize;
            this.PaperWidth = setting.PaperWidth;
            this.PaperHeight = setting.PaperHeight;
            this.DriverUIVisible = setting.DriverUIVisible;
            this.ImageType = setting.ImageType;
            this.ResolutionIndex = setting.ResolutionIndex;
            this.Resolution = setting.Resolution;
            this.Orientation = setting.Orientation;
            this.InputOrientation = setting.InputOrientation;
            this.DocumentSource = setting.DocumentSource;
            this.MivolixScanProfile = setting.MivolixScanProfile;
            this.ProfileType = setting.ProfileType;
            this.Brightness = setting.Brightness;
            this.Contrast = setting.Contrast;
            this.BWThreshold = setting.BWThreshold;
            this.ImageOption = setting.ImageOption;
            this.ShowConfirmation = setting.ShowConfirmation;
            this.Unsharpmask = setting.Unsharpmask;
            this.TextEnhancement = setting.TextEnhancement;
            this.Descreening = setting.Descreening;
            this.CorrectDocumentSkew = setting.CorrectDocumentSkew;
            this.BlankPageSkip = setting.BlankPageSkip;
            this.RemovePunchHoles = setting.RemovePunchHoles;
            this.DoubleFeedDetection = setting.DoubleFeedDetection;
            this.CustomDSData = setting.CustomDSData;
        }

        /// <summary>
        /// 与えられたファイルからインスタンスを初期化します。
        /// </summary>
        /// <param name="file">ファイル名</param>
        public ScanSetting(string file)
        {
            // Reads the same keys that Save writes. Enum values are cast directly from stored
            // integers, and Width, Height, Resolution and BWThreshold fall back to 8.26, 11.67,
            // 200 and 120 when absent.
            this.SaveSettings = new SaveSetting(file);

            IniDocument ini = new IniDocument();
            ini.Load(file);
            // SaveSettings2 is created only when a Save2 section exists, so an INI without one
            // leaves the property null.
            if (ini.HasSection(Save2Key))
            {
                this.SaveSettings2 = new SaveSetting(file, Save2Key);
            }
            this.PaperSize = (PaperSize)ini.GetValueAsInt(GeneralKey, "DocSize");
            this.PaperWidth = (float)ini.GetValueAsDouble(GeneralKey, "Width", 8.26);
            this.PaperHeight = (float)ini.GetValueAsDouble(GeneralKey, "Height", 11.67);
            this.DriverUIVisible = ini.GetValueAsInt(GeneralKey, "ShowUI") != 0;
            this.ImageType = (ImageType)ini.GetValueAsInt(GeneralKey, "ImageType");
            this.ResolutionIndex = (ResolutionIndex)ini.GetValueAsInt(GeneralKey, "QualityIndex");
            this.Resolution = ini.GetValueAsInt(GeneralKey, "Resolution", 200);
            this.Orientation = (ScanOrientation)ini.GetValueAsInt(GeneralKey, "Orientation");
            this.InputOrientation = (ScanOrientation)ini.GetValueAsInt(GeneralKey, "InputOrientation");
            this.DocumentSource = (DocumentSource)ini.GetValueAsInt(GeneralKey, "DocSource");
            this.MivolixScanProfile = ini.GetValueAsString(GeneralKey, "StrDocType", string.Empty);
            this.ProfileType = (ScanProfileType)ini.GetValueAsInt(GeneralKey, "DocType");
            this.Brightness = ini.GetValueAsInt(GeneralKey, "Brightness");
            this.Contrast = ini.GetValueAsInt(GeneralKey, "Contrast");
            this.BWThreshold = ini.GetValueAsInt(GeneralKey, "BWThreshold", 120);
            this.ImageOption = (ImageOption)ini.GetValueAsInt(GeneralKey, "ImageOption");
            this.ShowConfirmation = ini.GetValueAsInt(GeneralKey, "ShowConfirmation") != 0;
            this.Unsharpmask = ini.GetValueAsInt(AdvancedKey, "UnsharpMask") != 0;
            this.TextEnhancement = ini.GetValueAsInt(AdvancedKey, "ADE") != 0;
            this.Descreening = ini.GetValueAsInt(AdvancedKey, "Descreen") != 0;
            this.CorrectDocumentSkew = ini.GetValueAsInt(AdvancedKey, "CorrectDocumentSkew") != 0;
            this.BlankPageSkip = ini.GetValueAsInt(AdvancedKey, "BlankPageSkip") != 0;
            this.RemovePunchHoles = ini.GetValueAsInt(AdvancedKey, "RemovePunchHoles") != 0;
            this.DoubleFeedDetection = ini.GetValueAsInt(AdvancedKey, "DoubleFeedDetection") != 0;
            
            //外部プロファイルのパスが記録されていればカスタムデータを読み込む
            this.ExtProfilePath = ini.GetValueAsString(AdvancedKey, "ExtProfilePath", string.Empty);
            // A bare file name is resolved next to the INI: with job1.ssf and C:\cfg\job1.ini it
            // becomes C:\cfg\job1.ssf. A value that already has a directory part is used as is.
            if (!string.IsNullOrEmpty(this.ExtProfilePath))
            {
                string profilePath = this.ExtProfilePath;
                if (string.IsNullOrEmpty(Path.GetDirectoryName(this.ExtProfilePath)))
                {
                    profilePath = Path.Combine(Path.GetDirectoryName(file), this.ExtProfilePath);//絶対パスでない場合はiniのフォルダからの解決する
                }
                // When the profile file is missing or unreadable, CustomDSData stays unset.
                this.LoadCustomDSData(profilePath);
            }
        }

        /// <summary>
        /// ファイルに設定を保存します。
        /// </summary>
        /// <param name="file">ファイル名</param>
        public void Save(string file)
        {
            // Starts from an empty document rather than the file's current content.
            IniDocument ini = new IniDocument();
            ini.SetValueAsInt(GeneralKey, "DocSize", (int)PaperSize);
            // Standard sizes store the nominal inch size from GetPaperArea. For example, Letter
            // writes 8.5 x 11 whatever PaperWidth and PaperHeight hold. UserDefined, or the skip
            // flag, writes the stored PaperWidth and PaperHeight instead.
            if (PaperSize != PaperSize.UserDefined && !this.ShouldSkipPaperSizeUpdate)
            {
                var size = ScanSetting.GetPaperArea(this.PaperSize);
                ini.SetValueAsDouble(GeneralKey, "Width", size.Width);
                ini.SetValueAsDouble(GeneralKey, "Height", size.Height);
            }
            else
            {
                ini.SetValueAsDouble(GeneralKey, "Width", PaperWidth);
                ini.SetValueAsDouble(GeneralKey, "Height", PaperHeight);
            }
            ini.SetValueAsInt(GeneralKey, "Version", ScanSetting.SettingVersion);
            ini.SetValueAsInt(GeneralKey, "ShowUI", this.DriverUIVisible ? 1 : 0);
            ini.SetValueAsInt(GeneralKey, "ImageType", (int)this.ImageType);
            ini.SetValueAsInt(GeneralKey, "QualityIndex", (int)this.ResolutionIndex);
            ini.SetValueAsInt(GeneralKey, "Resolution", this.Resolution);
            ini.SetValueAsInt(GeneralKey, "Orientation", (int)this.Orientation);
            ini.SetValueAsInt(GeneralKey, "InputOrientation", (int)this.InputOrientation);
            ini.SetValueAsInt(GeneralKey, "DocSource", (int)this.DocumentSource);
            ini.SetValueAsString(GeneralKey, "StrDocType", this.MivolixScanProfile);
            ini.SetValueAsInt(GeneralKey, "DocType", (int)ProfileType);
            ini.SetValueAsInt(GeneralKey, "Brightness", this.Brightness);
            ini.SetValueAsInt(GeneralKey, "Contrast", this.Contrast);
            ini.SetValueAsInt(GeneralKey, "BWThreshold", this.BWThreshold);
            ini.SetValueAsInt(GeneralKey, "ImageOption", (int)this.ImageOption);
            ini.SetValueAsInt(GeneralKey, "ShowConfirmation", this.ShowConfirmation ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "UnsharpMask", this.Unsharpmask ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "ADE", this.TextEnhancement ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "Descreen", this.Descreening ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "CorrectDocumentSkew", this.CorrectDocumentSkew ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "BlankPageSkip", this.BlankPageSkip ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "RemovePunchHoles", this.RemovePunchHoles ? 1 : 0);
            ini.SetValueAsInt(AdvancedKey, "DoubleFeedDetection", this.DoubleFeedDetection ? 1 : 0);
            // Records only a file name, so job1.ini gives job1.ssf; on load it is resolved against
            // the INI's folder.
            this.ExtProfilePath = Path.GetFileNameWithoutExtension(file) + ".ssf";//iniと同じデータ名称でssf拡張子にする。
            ini.SetValueAsString(AdvancedKey, "ExtProfilePath", this.ExtProfilePath);
            
            //カスタムデータがあれば保存しておく
            this.SaveCustomDSData(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".ssf"));

            // The .ssf is written before the INI. When CustomDSData is empty, no .ssf is written
            // but ExtProfilePath is still recorded, and a later load simply finds no file.
            ini.Save(file);
            
            // The nested save settings receive the same path after the INI has been written;
            // SaveSettings2 goes to the Save2 section.
            SaveSettings.Save(file);
            if (null != SaveSettings2)
            {
                SaveSettings2.Save(file, ScanSetting.Save2Key);
            }
        }

        /// <summary>
        /// プロファイルファイルからカスタムデータを取得する。
        /// </summary>
        public void LoadCustomDSData(string profilePath)
        {
            // A missing file returns with CustomDSData unchanged, and an IOException leaves it
            // unchanged as well. Text is read in the system default encoding unless a byte order
            // mark indicates another.
            try
            {
                if (!File.Exists(profilePath))
                {
                    return;
                }
                using (StreamReader r = new StreamReader(profilePath, Encoding.Default, true))
                {
                    this.CustomDSData = r.ReadToEnd();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// プロファイルファイルにカスタムデータを保存する
        /// </summary>
        private void SaveCustomDSData(string profilePath)
        {
            // Null or empty data writes nothing and leaves any existing .ssf as it was.
            if(string.IsNullOrEmpty(this.CustomDSData))
            {
                return;
            }
            try
            {
                // Overwrites the file (append is false) in the system default encoding; an
                // IOException is ignored, so Save carries on.
                using (StreamWriter writer = new StreamWriter(profilePath, false, Encoding.Default))
                {
                    writer.Write(CustomDSData);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Maps the given index, not this.ResolutionIndex, to dpi: Custom returns Resolution, High
        /// 600, Low 200, Middle 300, and any other value 300. For example, a loaded QualityIndex of
        /// 2 casts to Low and gives 200.
        /// </summary>
        public int GetResolutionValue(ResolutionIndex resolutionIndex)
        {
            switch (resolutionIndex)
            {
                case ResolutionIndex.Custom:
                    return this.Resolution;
                case ResolutionIndex.High:
                    return 600;
                case ResolutionIndex.Low:
                    return 200;
                case ResolutionIndex.Middle:
                    return 300;
                default:
                    return 300;
            }
        }

        /// <summary>
        /// 用紙サイズに応じたインチ単位のサイズを取得します。
        /// </summary>
        /// <param name="paperSize">用紙サイズ</param>
        /// <returns>インチ単位のサイズ</returns>
        public static RectangleF GetPaperArea(PaperSize paperSize)
        {
            // Returns a rectangle at origin 0,0 sized in inches as width by height. AutoDetect and
            // every size without its own case, such as UserDefined and MaxSize, get the A4 size of
            // 8.27 x 11.69.
            switch (paperSize)
            {
                case PaperSize.A3:
                    return new RectangleF(0, 0, 11.69f, 16.54f);
                case PaperSize.A5:
                    return new RectangleF(0, 0, 5.83f, 8.27f);
                case PaperSize.A6:
                    return new RectangleF(0, 0, 4.13f, 5.83f);
                case PaperSize.AutoDetect:
                    return new RectangleF(0, 0, 8.27f, 11.69f);
                case PaperSize.B4:
                    return new RectangleF(0, 0, 10.12f, 14.33f);
                case PaperSize.B5:
                    return new RectangleF(0, 0, 7.17f, 10.12f);
                case PaperSize.Legal:
                    return new RectangleF(0, 0, 8.5f, 14.0f);
                case PaperSize.Letter:
                    return new RectangleF(0, 0, 8.5f, 11);
                case PaperSize.Tabloid:
                    return new RectangleF(0, 0, 11, 17f);
                case PaperSize.A4:
                default:
                    return new RectangleF(0, 0, 8.27f, 11.69f);
            }
        }

        /// <summary>
        /// Removes only the .ssf profile file, not the INI. A bare name is resolved against
        /// basePath, and nothing happens when ExtProfilePath is empty or the file is absent. Errors
        /// from File.Delete propagate to the caller.
        /// </summary>
        internal void DeleteSetting(string basePath)
        {
            if(!string.IsNullOrEmpty(this.ExtProfilePath))
            {
                string profilePath = this.ExtProfilePath;
                if (string.IsNullOrEmpty(Path.GetDirectoryName(this.ExtProfilePath)))
                {
                    profilePath = Path.Combine(basePath, this.ExtProfilePath);//絶対パスでない場合は元の設定が置かれていたフォルダからの解決する
                }
                if(File.Exists(profilePath)) File.Delete(profilePath);
            }
        }
    }
}
