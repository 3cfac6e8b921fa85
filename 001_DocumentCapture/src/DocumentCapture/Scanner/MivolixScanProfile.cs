/*
 * Converts between a scanner driver's INI settings file and the application's ScanSetting and enum
 * types. Reading starts at LoadMivolixScanSetting, which loads the file into an IniDocument and
 * passes it to CreateFromIniDocument; that method uses the GetXxx mappers to turn raw integers in
 * the ScanSettings section into application values. The UpdateXxx methods go the other way: each
 * writes one setting into an IniDocument through a GetMivolixScanXxx mapper, and some also reset
 * dependent keys such as the scan area. Several methods read Header/Version first and pick keys or
 * codes by it, so readers and writers must use matching version tests. All state lives in the
 * IniDocument passed in; the class holds only a constant section name.
 */
using System;

namespace DocumentCapture.Scanner
{
    /// <summary>
    /// ネイティブのEpsonScanの設定ファイルを保持するクラス
    /// </summary>
    public sealed class MivolixScanProfile
    {
        /// <summary>
        /// 設定ファイルを読み取ります。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>スキャン設定</returns>
        public static ScanSetting LoadMivolixScanSetting(string fileName)
        {
            // The IniDocument is local to this call, so nothing is written back to the file; the
            // returned ScanSetting is the only result.
            IniDocument iniFile = new IniDocument();
            iniFile.Load(fileName);
            // Parsing is split out so callers that already hold an IniDocument can build a
            // ScanSetting without loading a file.
            return CreateFromIniDocument(iniFile);
        }

        /// <summary>
        /// Every key this class reads or writes sits in this section, except Header/Version and the
        /// Marquee sections that ResetMarquee deletes.
        /// </summary>
        private const string ScanSettingsKey = "ScanSettings";

        /// <summary>
        /// INIから取得したイメージに従って、スキャン設定を作成します
        /// </summary>
        /// <param name="doc">INIファイル</param>
        /// <returns>スキャン設定</returns>
        public static ScanSetting CreateFromIniDocument(IniDocument doc)
        {
            string sVersion = doc.GetValueAsString("Header", "Version", "100");
            int scanSettingVersion = 100;
            // TryParse overwrites scanSettingVersion with 0 when the text is not an integer. A
            // missing key therefore gives 100 through the default string, but a malformed one
            // gives 0, and both take the version-100 branches below.
            int.TryParse(sVersion, out scanSettingVersion);

            ScanSetting ss = new ScanSetting();
            // SaveSettings gets a fresh SaveSetting; nothing from the INI fills it here.
            ss.SaveSettings = new SaveSetting();

            // Flags count as on for any positive value, so both the version-100 BlankPageSkip
            // codes 1 to 4 and the later code 1 read as true; the level itself is read separately
            // by GetBlankPageSkipLevel.
            ss.BlankPageSkip = (doc.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0) > 0);
            ss.CorrectDocumentSkew = (doc.GetValueAsInt(ScanSettingsKey, "SkewCorrection", 0) > 0);
            ss.DoubleFeedDetection = (doc.GetValueAsInt(ScanSettingsKey, "DoubleFeedDetection", 0) > 0);
            ss.RemovePunchHoles = (doc.GetValueAsInt(ScanSettingsKey, "BindingHoleRemoval", 0) > 0);
            // Codes that GetImageType does not recognize come back as Color.
            ss.ImageType = GetImageType((MivolixScanImageType)doc.GetValueAsInt(ScanSettingsKey, "ImageType", 0));
            // Orientation is always set to Portrait here; the orientation stored in the file goes
            // into InputOrientation instead.
            ss.Orientation = ScanOrientation.Portrait;
            // The version test matches the one in UpdateCustomOrientation, so a value written
            // there is read back from the same key here.
            if (scanSettingVersion > 100)
            {
                // 100以降では、Rotationを参照
                ss.InputOrientation = GetOrientation((MivolixScanRotate)doc.GetValueAsInt(ScanSettingsKey, "Rotation", 0));

            }
            else
            {
                // 100以下では、PageLayoutを参照
                ss.InputOrientation = GetOrientation((MivolixScanRotate)doc.GetValueAsInt(ScanSettingsKey, "PageLayout", 0));
            }
            // A missing key defaults to 200, which GetResolutionIndex maps to Low. A stored 400 is
            // kept as Resolution 400 with ResolutionIndex.Custom.
            ss.Resolution = doc.GetValueAsInt(ScanSettingsKey, "Resolution", 200);
            ss.ResolutionIndex = GetResolutionIndex(ss.Resolution);
            ss.TextEnhancement = (doc.GetValueAsInt(ScanSettingsKey, "TextEnhancement", 0) > 0);
            ss.Unsharpmask = (doc.GetValueAsInt(ScanSettingsKey, "UnsharpMask", 0) > 0);
            ss.Descreening = (doc.GetValueAsInt(ScanSettingsKey, "MoireRemoval", 0) > 0);
            ss.DocumentSource = GetDocumentSource((MivolixScanDocumentSource)doc.GetValueAsInt(ScanSettingsKey, "DocumentSource", 0));
            // A missing SizePresetIndex reads as 0 before the cast. Driver sizes with no
            // application match come back as UserDefined.
            ss.PaperSize = GetPaperSize((MivolixScanPaperSize)doc.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0));
            doc.GetValueAsInt(ScanSettingsKey, "Stiching", 0);

            return ss;
        }

        /// <summary>
        /// 用紙サイズを返す
        /// </summary>
        /// <param name="document">INI ドキュメント</param>
        /// <returns>用紙サイズ</returns>
        public static PaperSize GetPaperSize(IniDocument document)
        {
            // Uses the same key, default and mapping as CreateFromIniDocument, for callers that
            // need only the paper size.
            return GetPaperSize((MivolixScanPaperSize)document.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0));
        }


        /// <summary>
        /// スキャン向きのカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="scanOrientation">スキャン向き</param>
        public static void UpdateCustomOrientation(IniDocument iniDocument, ScanOrientation scanOrientation)
        {
            // INIのバージョンで切り替える。
            string sVersion = iniDocument.GetValueAsString("Header", "Version", "100");
            int scanSettingVersion = 100;
            int.TryParse(sVersion, out scanSettingVersion);
            // Example: with version 200, Orientation_90 is converted to Rot_270 and stored in
            // Rotation, and GetOrientation turns that back into Orientation_90. Only one key is
            // written, so the other key keeps its old value.
            if (scanSettingVersion > 100)
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, "Rotation", (int)GetMivolixScanOrientation(scanOrientation));
            }
            else
            {
                // 100以下では、PageLayoutを参照
                iniDocument.SetValueAsInt(ScanSettingsKey, "PageLayout", (int)GetMivolixScanOrientation(scanOrientation));
            }
        }

        /// <summary>
        /// 解像度のカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="resolution">解像度</param>
        public static void UpdateCustomDataResolution(IniDocument iniDocument, int resolution)
        {
            // The value is stored as given. Anything other than 200, 300 or 600 reads back with
            // ResolutionIndex.Custom.
            iniDocument.SetValueAsInt(ScanSettingsKey, "Resolution", resolution);
        }

        /// <summary>
        /// 斜め補正のカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="bOn">オン・オフ</param>
        public static void UpdateCustomDataSkewCorrection(IniDocument iniDocument, bool bOn)
        {
            // Stored as 1 or 0, which CreateFromIniDocument reads back through its
            // greater-than-zero test.
            iniDocument.SetValueAsInt(ScanSettingsKey, "SkewCorrection", bOn ? 1 : 0);
        }

        /// <summary>
        /// 白紙分離のカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="bOn">オン・オフ</param>
        public static void UpdateCustomDataBlankPageSkip(IniDocument iniDocument, bool bOn)
        {
            // もともとONだった場合は、何もしない。
            if (iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0) > 0)
            {
                // When skipping is already on and stays on, the method returns before
                // UpdateDefaultBlankPageSkipLevel runs. A level the user chose, such as Middle or
                // High, is therefore kept. Turning skipping on from off, or turning it off, resets
                // it to the default.
                if (bOn)
                {
                    return;
                }
            }

            // This handles both cases that reach this point: turning on from off, and turning off.
            UpdateDefaultBlankPageSkipLevel(iniDocument, bOn);
        }

        /// <summary>
        /// 白紙分離のデフォルト値をカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="bOn">オン・オフ</param>
        public static void UpdateDefaultBlankPageSkipLevel(IniDocument iniDocument, bool bOn)
        {
            int scanSettingVersion = 100;
            int.TryParse(iniDocument.GetValueAsString("Header", "Version", "100"), out scanSettingVersion);

            // Example: with version 200 and bOn true, BlankPageSkip becomes 1 and
            // BlankPageSkipLevel becomes 0, which GetBlankPageSkipLevel reads as Low. With version
            // 100, BlankPageSkip becomes 2, which also reads as Low.
            if (scanSettingVersion > 100)
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkip", bOn ? 1 : 0);
                // ON の場合のみ、簡単の強さで低を指定しておく。
                if (bOn)
                {
                    // When turning off, BlankPageSkipLevel is left as it is. GetBlankPageSkipLevel
                    // ignores that key while BlankPageSkip is 0.
                    iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkipLevel", 0);
                }
            }
            else
            {
                // 2 is the lowest level code in this format; 0 means off.
                iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkip", bOn ? 2 : 0);
            }
        }

        /// <summary>
        /// 原稿載せ場所のカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="documentSource">原稿載せ場所</param>
        public static void UpdateCustomData(IniDocument iniDocument, DocumentSource documentSource)
        {
            // The read uses newValue as its default, so a missing key counts as unchanged and the
            // scan area is not reset.
            int newValue = (int)GetMivolixScanDocumentSource(documentSource);
            // The comparison must happen before the write on the next line, because it needs the
            // old value.
            if (iniDocument.GetValueAsInt(ScanSettingsKey, "DocumentSource", newValue) != newValue)
            {
                // 今の設定値と読み取った値が違う場合は、範囲をリセット
                ResetMarquee(iniDocument);
            }
            // This computes the same mapping as newValue.
            iniDocument.SetValueAsInt(ScanSettingsKey, "DocumentSource", (int)GetMivolixScanDocumentSource(documentSource));
        }

        /// <summary>
        /// 用紙サイズのカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="paperSize">用紙サイズ</param>
        /// <param name="capability">スキャナの能力</param>
        public static void UpdateCustomData(IniDocument iniDocument, PaperSize paperSize, ScannerCapability capability)
        {
            // nowValue is used only by the guard below; a missing key reads as 0.
            int nowValue = iniDocument.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0);

            // 自動サイズ検出は、以下の場合はしない
            //  USB-CDMでスキャナがない場合アプリケーションエラーが出る
            if (capability == null &&
                (nowValue == 0    // デフォルト値の場合
                 || nowValue == 100  // ニューSSデフォルト値
                 )
                && paperSize == PaperSize.AutoDetect)
            {
                return;
            }

            // For UserDefined nothing is written, so SizePresetIndex, the size keys and the scan
            // area all keep whatever the file had.
            if (paperSize != PaperSize.UserDefined)
            {
                // This call must come before the write of SizePresetIndex, because
                // UpdatePageSizeKeys compares against the old value. In the reverse order it would
                // see the new value, and the size keys and scan area would not be updated.
                UpdatePageSizeKeys(iniDocument, paperSize, capability);
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", (int)GetMivolixScanPaperSize(paperSize, capability));
            }
        }

        /// <summary>
        /// 文字強調のカスタムデータキーを設定
        /// </summary>
        /// <param name="customDsData">カスタムデータ</param>
        /// <param name="bOn">オン・オフ</param>
        public static void UpdateTextEnhancement(IniDocument customDsData, bool bOn)
        {
            int scanSettingVersion = 100;
            int.TryParse(customDsData.GetValueAsString("Header", "Version", "100"), out scanSettingVersion);

            // Only a version of exactly 100 uses the TextEnhancement key. Every other version,
            // including 0 from unparseable text, takes the ImageOption path.
            if (scanSettingVersion == 100)
            {
                customDsData.SetValueAsInt(ScanSettingsKey, "TextEnhancement", bOn ? 1 : 0);
            }
            else
            {
                // 文字強調がオンの場合は、限界レベルを設定しておく
                if (bOn)
                {
                    // Turning on writes all three keys, so the level takes effect whatever mode
                    // the file was in. Turning off does not clear TextEnhancementLevel. It
                    // switches ImageOption off only when ImageOption is 1 and ImageOptionSetting
                    // is 0, so other modes keep image correction on.
                    customDsData.SetValueAsInt(ScanSettingsKey, "ImageOption", 1); // 画像補正ON
                    customDsData.SetValueAsInt(ScanSettingsKey, "ImageOptionSetting", 0); // レベル設定モード
                    customDsData.SetValueAsInt(ScanSettingsKey, "TextEnhancementLevel", 1); // 高
                }
                else
                {
                    // UnSharp mask が オフの場合でかつ ImageOptionSetting = 0 の場合は
                    if (customDsData.GetValueAsInt(ScanSettingsKey, "ImageOption", 0) == 1
                        && customDsData.GetValueAsInt(ScanSettingsKey, "ImageOptionSetting", 0) == 0)
                    {
                        // 画像補正をオフにする
                        customDsData.SetValueAsInt(ScanSettingsKey, "ImageOption", 0);
                    }
                }
            }
        }

        /// <summary>
        /// ページサイズのカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="paperSize">用紙サイズ</param>
        /// <param name="capability">スキャナの能力</param>
        private static void UpdatePageSizeKeys(IniDocument iniDocument, PaperSize paperSize, ScannerCapability capability)
        {
            // The application size is mapped with the same capability rule that the caller uses
            // for SizePresetIndex, so the comparison below is against the code that is about to be
            // stored.
            int newValue = (int)GetMivolixScanPaperSize(paperSize, capability);
            // 用紙サイズが選択されているサイズと違う場合は、
            // 他の機能で設定されているのを含めて、すべて設定し直す。
            if (iniDocument.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", newValue) != newValue)
            {
                // INI設定が、今の設定値と異なっている場合は、用紙サイズ情報を更新する
                int preferredUnit = GetPreferredUnit((MivolixScanPaperSize)newValue);
                // Example: changing from A4 to Letter sets SizeUnit to 1, SizePageWidth to 850 and
                // SizePageHeight to 1100, which is 8.5 by 11 inches, and then the scan area is
                // reset.
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizeUnit", preferredUnit);
                // 用紙サイズの情報を設定
                int w = GetMivolixScanPageWidth((MivolixScanPaperSize)(newValue));
                // Codes with no case in the width and height tables, such as Auto, HWAuto or
                // MaxSize, get the A4 defaults of 21000 by 29700, with unit 0.
                int h = GetMivolixScanPageHeight((MivolixScanPaperSize)(newValue));
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePageWidth", w);
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePageHeight", h);
                // マーキー範囲をリセット
                ResetMarquee(iniDocument);
            }
        }

        /// <summary>
        /// マーキー範囲をリセット
        /// </summary>
        /// <param name="iniDocument">INI ファイル</param>
        private static void ResetMarquee(IniDocument iniDocument)
        {
            // Zeroing the area and offset drops any scan area that was set for the previous size
            // or source.
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaHeight", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetHeight", 0);

            // カスタムデータ上なら、複数領域、領域指定はリセットしておく。
            int scanSettingVersion = 100;
            int.TryParse(iniDocument.GetValueAsString("Header", "Version", "100"), out scanSettingVersion);

            // The Marquee sections are deleted only when the version is exactly 200; other
            // versions keep them.
            if (scanSettingVersion == 200)
            {
                iniDocument.DeleteSection("Marquee_Dual0");
                iniDocument.DeleteSection("Marquee0");
            }
        }

        /// <summary>
        /// 読み取りドライバで必要な、紙のサイズに変換
        /// </summary>
        /// <param name="mivolixScanPaperSize">入力紙サイズ</param>
        /// <returns>紙のサイズ</returns>
        public static int GetMivolixScanPageHeight(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Values are hundredths of the unit from GetPreferredUnit. For example, A4 height 29700
            // means 297 mm, and Letter height 1100 means 11 in.
            switch (mivolixScanPaperSize)
            {
                // Example: Ledger is stored as 1100 wide and 1700 high, which is 11 by 17 inches,
                // because GetPreferredUnit gives inches for it.
                case MivolixScanPaperSize.A3:
                    return 42000;
                case MivolixScanPaperSize.A4:
                    return 29700;
                case MivolixScanPaperSize.A5:
                    return 21000;
                case MivolixScanPaperSize.A6:
                    return 14800;
                case MivolixScanPaperSize.A8:
                    return 7400;
                case MivolixScanPaperSize.B4:
                    return 36400;
                case MivolixScanPaperSize.B5:
                    return 25700;
                case MivolixScanPaperSize.Ledger:
                    return 1700;
                case MivolixScanPaperSize.Legal:
                    return 1400;
                case MivolixScanPaperSize.Letter:
                    return 1100;
                default:
                    return 29700; // デフォルトはA4
            }
        }

        /// <summary>
        /// 読み取りドライバで必要な、紙のサイズに変換
        /// </summary>
        /// <param name="mivolixScanPaperSize">入力紙サイズ</param>
        /// <returns>紙のサイズ</returns>
        public static int GetMivolixScanPageWidth(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Width counterpart of GetMivolixScanPageHeight, using the same hundredths-of-a-unit
            // rule. For example, A5 width 14800 means 148 mm.
            switch (mivolixScanPaperSize)
            {
                // Example: A8 is 5200 by 7400, which is 52 by 74 mm; B5 is 18200 by 25700.
                case MivolixScanPaperSize.A3:
                    return 29700;
                case MivolixScanPaperSize.A4:
                    return 21000;
                case MivolixScanPaperSize.A5:
                    return 14800;
                case MivolixScanPaperSize.A6:
                    return 10500;
                case MivolixScanPaperSize.A8:
                    return 5200;
                case MivolixScanPaperSize.B4:
                    return 25700;
                case MivolixScanPaperSize.B5:
                    return 18200;
                case MivolixScanPaperSize.Ledger:
                    return 1100;
                case MivolixScanPaperSize.Legal:
                    return 850;
                case MivolixScanPaperSize.Letter:
                    return 850;
                default:
                    return 21000; // デフォルトはA4
            }
        }

        /// <summary>
        /// 単位の設定
        /// </summary>
        /// <param name="mivolixScanPaperSize">ドライバ用用紙サイズ</param>
        /// <returns>Epsonドライバの値</returns>
        /// <remarks>
        /// mmとインチ単位は用紙サイズによって切り替わる</remarks>
        public static int GetPreferredUnit(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Only these three sizes use inches; every other code, including Auto and UserDefined,
            // gets millimetres. The result must match the tables above, where for example Legal is
            // 850 by 1400, which is 8.5 by 14 inches.
            switch (mivolixScanPaperSize)
            {
                case MivolixScanPaperSize.Ledger:
                case MivolixScanPaperSize.Legal:
                case MivolixScanPaperSize.Letter:   // インチ単位指定
                    return 1; // Inch unit
                default:
                    return 0; // Mm unit
            }
        }

        /// <summary>
        /// 画像の種類のカスタムデータキーを設定
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <param name="imageType">画像の種類</param>
        public static void UpdateCustomData(IniDocument iniDocument, ImageType imageType)
        {
            // Image types with no case in GetMivolixScanImageType are written as Color.
            iniDocument.SetValueAsInt(ScanSettingsKey, "ImageType", (int)GetMivolixScanImageType(imageType));
        }

        /// <summary>
        /// 原稿の置かれ方のカスタムデータキーを設定
        /// </summary>
        /// <param name="document">INI ドキュメント</param>
        /// <param name="scanOrientation">スキャン方向</param>
        public static void UpdateDocumentPlacementCustomData(IniDocument document, ScanOrientation scanOrientation)
        {
            // 必要なのはLandscapeのみ
            if (scanOrientation == ScanOrientation.Landscape)
            {
                // Only the Landscape case writes anything. 1 is stored in PageLayout for every
                // version.
                document.SetValueAsInt(ScanSettingsKey, "PageLayout", 1);
                // A missing key reads as 1 before the cast. Codes with no case in this switch
                // leave SizePresetIndex unchanged.
                MivolixScanPaperSize pageSize = (MivolixScanPaperSize)document.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 1);
                switch (pageSize)
                {
                    case MivolixScanPaperSize.A3:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 101);
                        break;
                    case MivolixScanPaperSize.B4:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 102);
                        break;
                    case MivolixScanPaperSize.A4:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 103);
                        break;
                    case MivolixScanPaperSize.B5:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 104);
                        break;
                    case MivolixScanPaperSize.A5:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 105);
                        break;
                    case MivolixScanPaperSize.A6:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 106);
                        break;
                    case MivolixScanPaperSize.A8:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 108);
                        break;
                    case MivolixScanPaperSize.Ledger:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 111);
                        break;
                    case MivolixScanPaperSize.Legal:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 112);
                        break;
                    case MivolixScanPaperSize.Letter:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 113);
                        break;
                    case MivolixScanPaperSize.Japanese_Post_Card:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 132);
                        break;
                }
            }
        }

        /// <summary>
        /// 解像度選択を取得
        /// </summary>
        /// <param name="resolution">解像度</param>
        /// <returns>解像度選択</returns>
        public static ResolutionIndex GetResolutionIndex(int resolution)
        {
            // Only exact matches get a named index; for example 400 or 150 returns Custom.
            switch (resolution)
            {
                case 600:
                    return ResolutionIndex.High;
                case 300:
                    return ResolutionIndex.Middle;
                case 200:
                    return ResolutionIndex.Low;
                default:
                    return ResolutionIndex.Custom;
            }
        }

        /// <summary>
        /// 用紙サイズを返す
        /// </summary>
        /// <param name="size">ドライバの用紙サイズ</param>
        /// <returns>用紙サイズ</returns>
        public static PaperSize GetPaperSize(MivolixScanPaperSize size)
        {
            switch (size)
            {
                case MivolixScanPaperSize.UserDefined:
					return PaperSize.UserDefined;
				case MivolixScanPaperSize.Auto:
                case MivolixScanPaperSize.HWAuto:
                    // Both software Auto and hardware HWAuto read back as AutoDetect.
                    // GetMivolixScanPaperSize decides again from the capability which one to
                    // write.
                    return PaperSize.AutoDetect;
                case MivolixScanPaperSize.A3:
                    return PaperSize.A3;
                case MivolixScanPaperSize.B4:
                    return PaperSize.B4;
                case MivolixScanPaperSize.A4:
                    return PaperSize.A4;
                case MivolixScanPaperSize.B5:
                    return PaperSize.B5;
                case MivolixScanPaperSize.A5:
                    return PaperSize.A5;
                case MivolixScanPaperSize.A6:
                    return PaperSize.A6;
                case MivolixScanPaperSize.Ledger:
                    return PaperSize.Tabloid;
                case MivolixScanPaperSize.Legal:
                    return PaperSize.Legal;
                case MivolixScanPaperSize.Letter:
                    return PaperSize.Letter;
                // MaxSize maps both ways, so it survives a write and reload.
                case MivolixScanPaperSize.MaxSize:
                    return PaperSize.MaxSize;
                default:
					// Sizes with no application equivalent, such as A8 or the post card size,
					// read back as UserDefined. A reload therefore does not return the size that
					// was written.
					return PaperSize.UserDefined;
            }
        }

        /// <summary>
        /// 白紙分離レベルの取得
        /// </summary>
        /// <param name="iniDocument">INI ドキュメント</param>
        /// <returns>白紙分離レベル</returns>
        public static BlankPageDetectionLevel GetBlankPageSkipLevel(IniDocument iniDocument)
        {
            int scanSettingVersion = 100;
            int.TryParse(iniDocument.GetValueAsString("Header", "Version", "100"), out scanSettingVersion);

            // Example: with version 200, BlankPageSkip 1 and BlankPageSkipLevel 2, the result is
            // High. With BlankPageSkip 0 the level key is ignored and the result is Off.
            if (scanSettingVersion > 100)
            {
                if (iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0) != 0)
                {
                    switch (iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkipLevel", 0))
                    {
                        case 0:
                        // Level code 3 is treated the same as 0, so both read as Low.
                        case 3:// V2形式では、互換のため、Low=0
                            return BlankPageDetectionLevel.Low;
                        case 1:
                            return BlankPageDetectionLevel.Middle;
                        case 2:
                            return BlankPageDetectionLevel.High;
                    }
                }
            }
            else
            {
                // In the version-100 format a single key holds the level: 1 and 2 read as Low, 3
                // as Middle and 4 as High. UpdateDefaultBlankPageSkipLevel writes 2 here.
                switch (iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0))
                {
                    case 1:
                    case 2:
                        return BlankPageDetectionLevel.Low;
                    case 3:
                        return BlankPageDetectionLevel.Middle;
                    case 4:
                        return BlankPageDetectionLevel.High;
                }
            }
            // Reached when skipping is off or the level code is not recognized. For example,
            // version 200 with BlankPageSkip 1 and BlankPageSkipLevel 5 returns Off.
            return BlankPageDetectionLevel.Off;
        }


        /// <summary>
        /// 原稿載せ場所の取得
        /// </summary>
        /// <param name="sourceId">ドライバの原稿載せ場所</param>
        /// <returns>原稿載せ場所</returns>
        public static DocumentSource GetDocumentSource(MivolixScanDocumentSource sourceId)
        {
            // Each driver source maps to one application source and back through
            // GetMivolixScanDocumentSource, so known values survive a round trip.
            switch (sourceId)
            {
                case MivolixScanDocumentSource.Auto:
                    return DocumentSource.Auto;
                case MivolixScanDocumentSource.Flatbed:
                    return DocumentSource.Flatbed;
                case MivolixScanDocumentSource.ADF_Single:
                    return DocumentSource.ADF;
                case MivolixScanDocumentSource.ADF_Double:
                    return DocumentSource.DuplexADF;
                case MivolixScanDocumentSource.ADF_Single_Carrier_Sheet:
                    return DocumentSource.ADF_Single_Carrier_Sheet;
                case MivolixScanDocumentSource.ADF_Double_Carrier_Sheet:
                    return DocumentSource.ADF_Duplex_Carrier_Sheet;
                case MivolixScanDocumentSource.ADF_Stiching:
                    return DocumentSource.ADF_Stiching;
                default:
                    // Unrecognized driver codes read as Auto, the same value the reverse mapping
                    // uses as its fallback.
                    return DocumentSource.Auto;
            }
        }

        /// <summary>
        /// 画像の種類の取得
        /// </summary>
        /// <param name="imageType">ドライバの画像の種類</param>
        /// <returns>画像の種類</returns>
        public static ImageType GetImageType(MivolixScanImageType imageType)
        {
            // Auto, Color, Gray and BW map one to one; any other code reads as Color.
            switch (imageType)
            {
                case MivolixScanImageType.Auto:
                    return ImageType.Auto;
                case MivolixScanImageType.Color:
                    return ImageType.Color;
                case MivolixScanImageType.Gray:
                    return ImageType.Gray;
                case MivolixScanImageType.BW:
                    return ImageType.BW;
                default:
                    return ImageType.Color;
            }
        }

        /// <summary>
        /// 原稿の向きの取得
        /// </summary>
        /// <param name="rotate">ドライバの原稿の向き</param>
        /// <returns>原稿の向き</returns>
        public static ScanOrientation GetOrientation(MivolixScanRotate rotate)
        {
            // Unknown rotation codes read as Portrait, which matches the Rot_0 fallback in
            // GetMivolixScanOrientation.
            switch (rotate)
            {
                case MivolixScanRotate.Rot_0:
                    return ScanOrientation.Portrait;
                case MivolixScanRotate.Rot_90:
                    return ScanOrientation.Landscape;
                case MivolixScanRotate.Rot_180:
                    return ScanOrientation.Orientation_180;
                case MivolixScanRotate.Rot_270:
                    // Rot_270 maps to Orientation_90 and Rot_90 to Landscape.
                    // GetMivolixScanOrientation reverses both pairs, so writing and reading back
                    // returns the same orientation.
                    return ScanOrientation.Orientation_90;
                case MivolixScanRotate.Rot_Auto:
                    return ScanOrientation.Auto;
                default:
                    return ScanOrientation.Portrait;
            }
        }

        /// <summary>
        /// Epsonドライバの向きを取得
        /// </summary>
        /// <param name="scanOrientation">画面の向き</param>
        /// <returns>ドライバの原稿の向き</returns>
        public static MivolixScanRotate GetMivolixScanOrientation(ScanOrientation scanOrientation)
        {
            // This is the inverse of GetOrientation. Landscape and Orientation_90 go to Rot_90 and
            // Rot_270 respectively, so each value maps back to itself.
            switch (scanOrientation)
            {
                case ScanOrientation.Portrait:
                    return MivolixScanRotate.Rot_0;
                case ScanOrientation.Orientation_90:
                    return MivolixScanRotate.Rot_270;
                case ScanOrientation.Orientation_180:
                    return MivolixScanRotate.Rot_180;
                case ScanOrientation.Landscape:
                    return MivolixScanRotate.Rot_90;
                case ScanOrientation.Auto:
                    return MivolixScanRotate.Rot_Auto;
                default:
                    return MivolixScanRotate.Rot_0;
            }
        }


        /// <summary>
        /// Epsonドライバの原稿載せ位置の取得
        /// </summary>
        /// <param name="documentSource">原稿載せ位置</param>
        /// <returns>ドライバの原稿載せ位置</returns>
        public static MivolixScanDocumentSource GetMivolixScanDocumentSource(DocumentSource documentSource)
        {
            // This is the inverse of GetDocumentSource; any application source not listed is
            // written as Auto.
            switch (documentSource)
            {
                case DocumentSource.ADF:
                    return MivolixScanDocumentSource.ADF_Single;
                case DocumentSource.Auto:
                    return MivolixScanDocumentSource.Auto;
                case DocumentSource.DuplexADF:
                    return MivolixScanDocumentSource.ADF_Double;
                case DocumentSource.Flatbed:
                    return MivolixScanDocumentSource.Flatbed;
                case DocumentSource.ADF_Single_Carrier_Sheet:
                    return MivolixScanDocumentSource.ADF_Single_Carrier_Sheet;
                case DocumentSource.ADF_Duplex_Carrier_Sheet:
                    return MivolixScanDocumentSource.ADF_Double_Carrier_Sheet;
                case DocumentSource.ADF_Stiching:
                    return MivolixScanDocumentSource.ADF_Stiching;
                default:
                    return MivolixScanDocumentSource.Auto;
            }
        }

        /// <summary>
        /// Epsonドライバの用紙サイズを取得
        /// </summary>
        /// <param name="paperSize">用紙サイズ</param>
        /// <param name="capability">スキャナの能力</param>
        /// <returns>ドライバの用紙サイズ</returns>
        public static MivolixScanPaperSize GetMivolixScanPaperSize(PaperSize paperSize, ScannerCapability capability)
        {
            // Most sizes map one to one. AutoDetect is the only case that depends on capability,
            // and values with no case fall back to A4.
            switch (paperSize)
            {
                case PaperSize.A3:
                    return MivolixScanPaperSize.A3;
                case PaperSize.A4:
                    return MivolixScanPaperSize.A4;
                case PaperSize.A5:
                    return MivolixScanPaperSize.A5;
                case PaperSize.A6:
                    return MivolixScanPaperSize.A6;
                case PaperSize.AutoDetect:
                    {
                        // HWAuto is chosen when either the ADF or the document table reports
                        // hardware size detection. A null capability always yields Auto.
                        if (capability != null &&
                            (capability.HWSupportADFAutoSizeDetection ||
                             capability.HWSupportDocumentTableAutoSizeDetection))
                        {
                            return MivolixScanPaperSize.HWAuto;
                        }
                        else
                        {
                            return MivolixScanPaperSize.Auto;
                        }
                    }
                case PaperSize.B4:
                    return MivolixScanPaperSize.B4;
                case PaperSize.B5:
                    return MivolixScanPaperSize.B5;
                case PaperSize.Tabloid:
                    return MivolixScanPaperSize.Ledger;
                case PaperSize.Legal:
                    return MivolixScanPaperSize.Legal;
                case PaperSize.Letter:
                    return MivolixScanPaperSize.Letter;
                case PaperSize.MaxSize:
                    return MivolixScanPaperSize.MaxSize;
				case PaperSize.UserDefined:
					return MivolixScanPaperSize.UserDefined;
                default:
                    // An application size with no case is written as A4. The width and height
                    // tables also use A4 as their default.
                    return MivolixScanPaperSize.A4;
            }
        }

        /// <summary>
        /// Epsonドライバの画像の種類を取得
        /// </summary>
        /// <param name="imageType">画像の種類</param>
        /// <returns>ドライバの画像の種類</returns>
        public static MivolixScanImageType GetMivolixScanImageType(ImageType imageType)
        {
            // This is the inverse of GetImageType; any image type not listed is written as Color.
            switch (imageType)
            {
                case ImageType.Auto:
                    return MivolixScanImageType.Auto;
                case ImageType.BW:
                    return MivolixScanImageType.BW;
                case ImageType.Color:
                    return MivolixScanImageType.Color;
                case ImageType.Gray:
                    return MivolixScanImageType.Gray;
                default:
                    return MivolixScanImageType.Color;
            }
        }
    }
}
