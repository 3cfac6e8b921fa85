/*
 * Holds which barcodes to look for, in what area, and how long the read text may be, and moves
 * these values to and from IniDocument sections. Values are written either into a caller's
 * document or into a file. The file is loaded first, updated, then saved back, so its other
 * sections are kept. The fileName-only constructor reads section "BarcodeSetting". Load(fileName,
 * rootKey) reads rootKey + ".BarcodeSetting". Save(fileName, rootKey) writes rootKey +
 * ".BarcodeSetting", or plain "BarcodeSetting" when rootKey is empty.
 */
namespace DocumentCapture
{
    using System.Drawing;
    using System;

    public class BarcodeSetting : IFileNameSetting, ICloneable
    {
        // Constants
        private const string KeyName = "BarcodeSetting";

        public BarcodeSetting()
        {
            DetectAllArea = true;
            // RectangleF takes x, y, width and height in that order.
            TargetArea = new RectangleF(0.5f, 0.5f, 1f, 0.5f);
            TargetType = BarcodeType.CODABAR
                         | BarcodeType.CODE128
                         | BarcodeType.CODE39
                         | BarcodeType.UPC
                         | BarcodeType.ITF
                         | BarcodeType.QR
                         | BarcodeType.PDF417;

            // The default limit comes from DefaultManager, which clamps it to 30..1024.
            MaxTextLength = DefaultManager.BarcodeMaxLength;
        }

        public int MaxTextLength { get; set; }

        public BarcodeType TargetType { get; set; }

        #region IFileNameSetting Members

        public bool ShowConfirmationDialog { get; set; }

        public RectangleF TargetArea { get; set; }

        public bool DetectAllArea { get; set; }

        #endregion

        #region Setting file handling

        public BarcodeSetting(string fileName)
        {
            MaxTextLength = DefaultManager.BarcodeMaxLength;
            LoadWithKey(fileName, KeyName);
        }

        private void LoadWithKey(string fileName, string keyName)
        {
            IniDocument body = new IniDocument();
            body.Load(fileName);
            Load(body, keyName);
        }

        /// <summary>
        /// Every property is overwritten, and a missing key gives the default here, not the
        /// constructor's. That means DetectAllArea true, TargetType and ShowConfirmationDialog from
        /// 0, an all-zero TargetArea, and DefaultManager's limit.
        /// </summary>
        public void Load(IniDocument document, string sectionName)
        {
            DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 1) != 0;
            TargetType = (BarcodeType)document.GetValueAsInt(sectionName, "TargetType", 0);
            ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;
            TargetArea = RectangleF.Empty;
            // Coordinates are stored as doubles and narrowed back to float, matching Save, which
            // widens them.
            float areaX = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float areaY = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float areaWidth = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float areaHeight = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            TargetArea = new RectangleF(areaX, areaY, areaWidth, areaHeight);
            MaxTextLength = document.GetValueAsInt(sectionName, "MaxTextLength",
                                                   DefaultManager.BarcodeMaxLength);
        }

        public BarcodeSetting(string fileName, string sectionName)
        {
            MaxTextLength = DefaultManager.BarcodeMaxLength;
            Load(fileName, sectionName);
        }

        public void Load(string fileName, string rootKey)
        {
            // The section name always starts with rootKey and a dot, even when rootKey is empty.
            LoadWithKey(fileName, rootKey + ".BarcodeSetting");
        }

        public void Save(string fileName)
        {
            Save(fileName, string.Empty);
        }

        public void Save(IniDocument document, string sectionName)
        {

            document.SetValueAsInt(sectionName, "DetectAllArea", DetectAllArea ? 1 : 0);
            document.SetValueAsInt(sectionName, "TargetType", (int)TargetType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);
            document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);
            document.SetValueAsInt(sectionName, "MaxTextLength", MaxTextLength);
        }

        public void Save(string fileName, string rootKey)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            string sectionName = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                sectionName = rootKey + "." + sectionName;
            }
            // Only this section's keys are replaced; anything else already in the file stays as
            // loaded.
            Save(doc, sectionName);
            doc.Save(fileName);
        }

        #endregion

        /// <summary>
        /// RectangleF is a struct, so TargetArea is copied by value and the clone shares no state
        /// with this instance.
        /// </summary>
        public object Clone()
        {
            return new BarcodeSetting
                       {
                           TargetType = TargetType,
                           ShowConfirmationDialog = ShowConfirmationDialog,
                           TargetArea = TargetArea,
                           DetectAllArea = DetectAllArea,
                           MaxTextLength = MaxTextLength
                       };
        }
    }
}
