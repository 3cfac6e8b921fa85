/*
 * Describes what one scanner can do and turns that into the choices offered for a scan setting.
 * Flags and areas come either from the default constructor (all flags off, all four orientations)
 * or from a device section of an INI file. The GetAvailable methods filter enum lists against
 * those values. Sources are checked against which feeders exist, and paper sizes against the inch
 * area of the source via GetAvailableScanArea and ScanSetting.GetPaperArea. Image types and
 * options are checked against color features, and orientations against a bit mask. Each call
 * builds a new array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// スキャナーが持っている能力を保持するクラス
    /// </summary>
    public class ScannerCapability
    {
        /// <summary>
        /// Bit mask of allowed rotations: CAP_0 to CAP_270 are 1, 2, 4 and 8, so 15 means all four.
        /// </summary>
        [Flags]
        private enum OrientationCapability : int
        {
            CAP_0 = 1,
            CAP_90 = 2,
            CAP_180 = 4,
            CAP_270 = 8,
        }

        public bool DuplexAdfAvailable { get; set; }
        public bool ADFAvailable { get; set; }
        public bool FlatbedAvailable { get; set; }
        public int MaxResolution { get; set; }
        public int MinResolution { get; set; }
        /// <summary>
        /// Scan areas in inches, compared against paper sizes from ScanSetting.GetPaperArea.
        /// </summary>
        public SizeF DuplexAdfArea { get; set; }
        public SizeF AdfArea { get; set; }
        public SizeF FlatbedArea { get; set; }
        public bool SupportADFAutoSizeDetection { get; set; }
        public bool SupportDocumentTableAutoSizeDetection { get; set; }
        public bool SupportAutoColorDetection { get; set; }
        public bool SupportSkewCorrection { get; set; }
        public bool SupportBlankPageSkip { get; set; }
        public bool SupportPunchHoleRemoval { get; set; }
        public bool SupportDoubleFeedDetection { get; set; }
        public bool SupportColorDropout { get; set; }
        public bool SupportCustomUI { get; set; }
        public bool SupportAutoRotate { get; set; }

        //ハードウェアの機能としてADFAutoSizeDetectionの値を代入
        public bool HWSupportADFAutoSizeDetection { get; set; }
        //ハードウェアの機能としてFlatbedAutoSizeDetectionの値を代入
        public bool HWSupportDocumentTableAutoSizeDetection { get; set; }

        /// <summary>
        /// Read from CapOrientation; GetAvailableOrientation tests its 90, 180 and 270 bits.
        /// </summary>
        private OrientationCapability SupportedOrientation { get; set; }

        /// <summary>
        /// Enum.GetValues orders by underlying value, so the result is BW, Gray and Color, then
        /// Auto only when SupportAutoColorDetection is set.
        /// </summary>
        public ImageType[] GetAvailableImageTypes()
        {
            List<ImageType> resultList = new List<ImageType>();

            ImageType[] imagetypes = (ImageType[])Enum.GetValues(typeof(ImageType));
            foreach (ImageType imageType in imagetypes)
            {
                if (ImageType.Auto == imageType)
                {
                    if(this.SupportAutoColorDetection) resultList.Add(imageType);
                }
                else
                {
                    resultList.Add(imageType);
                }
            }

            return resultList.ToArray();
        }

        /// <summary>
        /// Leaves every capability flag false and every area empty. This yields four orientations,
        /// the BW, Gray and Color image types, and no document sources.
        /// </summary>
        public ScannerCapability()
        {
            this.SupportedOrientation = OrientationCapability.CAP_0 | OrientationCapability.CAP_90 | OrientationCapability.CAP_180 | OrientationCapability.CAP_270;
        }

        /// <summary>
        /// IniFileに含まれるスキャナー機能の情報から、インスタンスを初期化します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="deviceName">デバイス名</param>
        public ScannerCapability(string fileName, string deviceName)
        {
            this.SupportedOrientation = OrientationCapability.CAP_0 | OrientationCapability.CAP_90 | OrientationCapability.CAP_180 | OrientationCapability.CAP_270;
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            // Each flag is true only when its key holds a nonzero value, or a positive value for
            // DocTable.
            this.FlatbedAvailable = ini.GetValueAsInt(deviceName, "DocTable") > 0;
            // One value encodes both feeders: 0 means no ADF, 1 means a simplex ADF only, and 2 or
            // more adds the duplex ADF.
            int duplex = ini.GetValueAsInt(deviceName, "DuplexAuailable"); //ini's defect
            this.ADFAvailable = duplex > 0;
            this.DuplexAdfAvailable = duplex > 1;
            // Each area dimension missing from the file defaults to 1 inch.
            this.AdfArea = new SizeF((float)ini.GetValueAsDouble(deviceName, "SimplexAdfAreaWidth", 1), (float)ini.GetValueAsDouble(deviceName, "SimplexAdfAreaHeight", 1));
            this.DuplexAdfArea = new SizeF((float)ini.GetValueAsDouble(deviceName, "DuplexAdfAreaWidth", 1), (float)ini.GetValueAsDouble(deviceName, "DuplexAdfAreaHeight", 1));
            this.FlatbedArea = new SizeF((float)ini.GetValueAsDouble(deviceName, "DocumentTableAreaWidth", 1), (float)ini.GetValueAsDouble(deviceName, "DocumentTableAreaHeight", 1));
            // Resolution limits fall back to 1200 and 50 dpi.
            this.MaxResolution = ini.GetValueAsInt(deviceName, "MaxRes", 1200);
            this.MinResolution = ini.GetValueAsInt(deviceName, "MinRes", 50);
            this.SupportAutoColorDetection = ini.GetValueAsInt(deviceName, "CapAutoColor") != 0;
            this.SupportADFAutoSizeDetection = ini.GetValueAsInt(deviceName, @"ADF.CapAutoDocumentSizeDetection") != 0;
            // The .Type keys fill the HW properties separately from the plain capability keys read
            // on the lines around them.
            this.HWSupportADFAutoSizeDetection = ini.GetValueAsInt(deviceName, @"ADF.CapAutoDocumentSizeDetection.Type") != 0;
            this.SupportDocumentTableAutoSizeDetection = ini.GetValueAsInt(deviceName, @"DocumentTable.CapAutoDocumentSizeDetection") != 0;
            this.HWSupportDocumentTableAutoSizeDetection = ini.GetValueAsInt(deviceName, @"DocumentTable.CapAutoDocumentSizeDetection.Type") != 0;
            this.SupportBlankPageSkip = ini.GetValueAsInt(deviceName, "CapBlankPageSkip") != 0;
            this.SupportPunchHoleRemoval = ini.GetValueAsInt(deviceName, "CapPunchHoleRemoval") != 0;
            this.SupportSkewCorrection = ini.GetValueAsInt(deviceName, "CapSkewCorrection") != 0;
            this.SupportDoubleFeedDetection = ini.GetValueAsInt(deviceName, "CapDoubleFeedDetection") != 0;
            this.SupportColorDropout = ini.GetValueAsInt(deviceName, "CapColorDropout") != 0;
            this.SupportCustomUI = ini.GetValueAsInt(deviceName, "CapCustomData") != 0;
            this.SupportAutoRotate = ini.GetValueAsInt(deviceName, "CapAutoRotate") != 0;
            // Replaces the all-orientations mask set above. A missing key gives 15 (all bits),
            // while a value of 5, for example, keeps only CAP_0 and CAP_180.
            this.SupportedOrientation = (OrientationCapability)ini.GetValueAsInt(deviceName, "CapOrientation", 15);
        }

        /// <summary>
        /// 指定されたImageTypeに対して使用可能なImageOptionを返します。
        /// </summary>
        /// <param name="imageType">ImageType</param>
        /// <returns>ImageOptionの配列</returns>
        public ImageOption[] GetAvailableImageOptions(ImageType imageType)
        {
            // BW and Gray offer Off plus the three enhance options, and add the three dropout
            // options when SupportColorDropout is set (7 options instead of 4). Color, Auto and
            // any other value offer only Off.
            switch (imageType)
            {
                case ImageType.BW:
                case ImageType.Gray:
                    if (this.SupportColorDropout) return new[] { ImageOption.Off, ImageOption.EnhanceRed, ImageOption.EnhanceGreen, ImageOption.EnhanceBlue, ImageOption.DropoutRed, ImageOption.DropoutGreen, ImageOption.DropoutBlue };
                    return new[] { ImageOption.Off, ImageOption.EnhanceRed, ImageOption.EnhanceGreen, ImageOption.EnhanceBlue };
                case ImageType.Color:
                case ImageType.Auto:
                default:
                    return new[] { ImageOption.Off };
            }
        }

        /// <summary>
        /// ソースに対応付けられた読み取り可能領域を取得します。
        /// </summary>
        /// <param name="source">対象ソース</param>
        /// <returns>読取領域の大きさ</returns>
        public SizeF GetAvailableScanArea(DocumentSource source)
        {
            // Starts empty so that, for Auto, the result is built only from the feeders that
            // exist, each folded in through ReplaceIfLarge.
            SizeF size = Size.Empty;
            switch (source)
            {
                case DocumentSource.ADF:
                    return this.AdfArea;
                case DocumentSource.DuplexADF:
                    return this.DuplexAdfArea;
                case DocumentSource.Flatbed:
                    return this.FlatbedArea;
                case DocumentSource.Auto:
                    if (this.FlatbedAvailable) ProjectUtility.ReplaceIfLarge(ref size, this.FlatbedArea);
                    if (this.ADFAvailable) ProjectUtility.ReplaceIfLarge(ref size, this.AdfArea);
                    if (this.DuplexAdfAvailable) ProjectUtility.ReplaceIfLarge(ref size, this.DuplexAdfArea);
                    return size;
                // Carrier-sheet and stitching sources land here and get a fixed 12 x 12 inch area.
                default:
                    return new Size(12, 12);
            }
        }

        /// <summary>
        /// Stitching ignores the scan area and offers only A3, B4 and Tabloid; every other source
        /// filters the whole PaperSize list through AddPaperSizeIfAvailable.
        /// </summary>
        public PaperSize[] GetAvailablePaperSize(DocumentSource source)
        {
            // The area is looked up once, even for stitching, where it goes unused. Sizes are
            // tested in enum declaration order, so the result keeps that order.
            SizeF availableArea = this.GetAvailableScanArea(source);
            List<PaperSize> resultList = new List<PaperSize>();
            PaperSize[] paperSizes = (PaperSize[])Enum.GetValues(typeof(PaperSize));
            foreach (PaperSize p in paperSizes)
            {
                if (source == DocumentSource.ADF_Stiching)
                {
                    if (p == PaperSize.A3 || p == PaperSize.B4 || p == PaperSize.Tabloid)
                    {
                        resultList.Add(p);
                    }
                }
                else
                {
                    availableArea = this.AddPaperSizeIfAvailable(source, availableArea, resultList, p);
                }
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Decides whether one paper size joins the list, and returns the area unchanged. MaxSize
        /// is never added. AutoDetect is added for Auto if either auto-size flag is set, for ADF,
        /// DuplexADF and both carrier sheets if the ADF flag is set, and for Flatbed if the flatbed
        /// flag is set. Legal is skipped for both carrier sheets. Other sizes are added when
        /// ProjectUtility.IsAlmostGreater accepts the area against the size's inch dimensions.
        /// </summary>
        private SizeF AddPaperSizeIfAvailable(DocumentSource source, SizeF szAvailableArea, List<PaperSize> psAvail, PaperSize ps)
        {
            if (PaperSize.MaxSize != ps)
            {
                if (PaperSize.AutoDetect == ps)
                {
                    if (DocumentSource.Auto == source)
                    {
                        // For Auto none of the following branches match, so AutoDetect is added at
                        // most once.
                        if (this.SupportADFAutoSizeDetection || this.SupportDocumentTableAutoSizeDetection) psAvail.Add(ps);
                    }
                    if (source == DocumentSource.ADF || source == DocumentSource.DuplexADF)
                    {
                        if (this.SupportADFAutoSizeDetection) psAvail.Add(ps);//ADFAutoSizeDetectionが可能ならAutoDetectを追加すべき
                    }
                    else if (source == DocumentSource.Flatbed && this.SupportDocumentTableAutoSizeDetection)
                    {
                        psAvail.Add(ps);//FlatbedAutoSizeDetectionが可能ならAutoDetectを追加すべき
                    }
                    else if ((source == DocumentSource.ADF_Single_Carrier_Sheet && this.SupportADFAutoSizeDetection)
                        || (source == DocumentSource.ADF_Duplex_Carrier_Sheet && this.SupportADFAutoSizeDetection))
                    {
                        psAvail.Add(ps);
                    }
                }
                else if (source == DocumentSource.ADF_Single_Carrier_Sheet && ps == PaperSize.Legal)
                {
                }
                else if (source == DocumentSource.ADF_Duplex_Carrier_Sheet && ps == PaperSize.Legal)
                {
                }
                else
                {
                    // For example, B4 is tested as 10.12 x 14.33 inches against the source's area.
                    RectangleF size = ScanSetting.GetPaperArea(ps);
                    if (ProjectUtility.IsAlmostGreater(szAvailableArea, size)) psAvail.Add(ps);
                }
            }

            return szAvailableArea;
        }

        /// <summary>
        /// Auto is offered only when the flatbed and at least one ADF exist, and the order is Auto,
        /// Flatbed, ADF, DuplexADF. A flatbed plus a duplex ADF gives all four, and an ADF-only
        /// device gives just ADF. Carrier-sheet and stitching sources are never returned here.
        /// </summary>
        public DocumentSource[] GetAvailableDocumentSources()
        {
            List<DocumentSource> resultList = new List<DocumentSource>();

            if (this.FlatbedAvailable)
            {
                if (this.DuplexAdfAvailable || this.ADFAvailable)
                {
                    resultList.Add(DocumentSource.Auto);
                }
            }

            if (this.FlatbedAvailable)
            {
                resultList.Add(DocumentSource.Flatbed);
            }
            if (this.DuplexAdfAvailable)
            {
                resultList.Add(DocumentSource.ADF);
                resultList.Add(DocumentSource.DuplexADF);
            }
            else if (this.ADFAvailable)
            {
                resultList.Add(DocumentSource.ADF);
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// 指定されたスキャン設定で使用可能なScanOrientationを返します。
        /// </summary>
        /// <param name="scanSetting">スキャン設定</param>
        /// <returns>使用可能なScanOrientationの配列</returns>
        public ScanOrientation[] GetAvailableOrientation(ScanSetting scanSetting)
        {
            List<ScanOrientation> resultList = new List<ScanOrientation>();

            // Stitching offers Portrait, Orientation_90 and, optionally, Auto regardless of the
            // mask; a null setting takes the general branch.
            if(scanSetting != null && scanSetting.DocumentSource == DocumentSource.ADF_Stiching)
            {
                resultList.Add(ScanOrientation.Portrait);
                resultList.Add(ScanOrientation.Orientation_90);
                if (this.SupportAutoRotate)
                {
                    resultList.Add(ScanOrientation.Auto);
                }
            }
            else
            {
                // Portrait is always offered, even when CAP_0 is clear; Landscape corresponds to
                // the 270 bit.
                resultList.Add(ScanOrientation.Portrait);
                if ((this.SupportedOrientation & OrientationCapability.CAP_90) == OrientationCapability.CAP_90) resultList.Add(ScanOrientation.Orientation_90);
                if ((this.SupportedOrientation & OrientationCapability.CAP_180) == OrientationCapability.CAP_180) resultList.Add(ScanOrientation.Orientation_180);
                if ((this.SupportedOrientation & OrientationCapability.CAP_270) == OrientationCapability.CAP_270) resultList.Add(ScanOrientation.Landscape);
                if (this.SupportAutoRotate)
                {
                    resultList.Add(ScanOrientation.Auto);
                }
            }

            return resultList.ToArray();
        }
    }
}
