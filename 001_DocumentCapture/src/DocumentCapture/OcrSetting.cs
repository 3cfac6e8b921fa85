/*
 * Holds the OCR area, character classes, font, language, mode and text-length limit, and moves
 * them to and from IniDocument sections. They go either into a caller's document or into a file
 * that is loaded, updated and saved back, so its other sections survive. The fileName-only
 * constructor and Save with an empty rootKey use section "OCRSetting". The rootKey overloads use
 * rootKey + ".OCRSetting". The copy constructor copies all eight properties, and Clone relies on
 * it.
 */
namespace DocumentCapture
{
    using System.Drawing;
    using System;

    public class OcrSetting : IFileNameSetting, ICloneable
    {
        // Constants
        private const string KeyName = "OCRSetting";

        public OcrSetting()
        {
            // DetectAllArea starts false here, and Load also falls back to false when the key is
            // missing.
            DetectAllArea = false;
            TargetArea = new RectangleF(0.5f, 0.5f, 1f, 0.5f);
            FontType = OcrFontType.OCRB;
            // The character classes are combined as flags and saved as their integer value.
            TargetCharacter = OcrTargetCharacter.SmallAlphabet
                              | OcrTargetCharacter.CapitalAlphabet
                              | OcrTargetCharacter.Numeric
                              | OcrTargetCharacter.Symbol;
            // The default limit comes from DefaultManager, clamped to 30..1024.
            MaxTextLength = DefaultManager.OcrMaxLength;

            Language = OcrLanguage.LNG_1BYTE_EN;
            OcrMode = OcrMode.OcrAb;
        }

        public OcrLanguage Language { get; set; }

        public int MaxTextLength { get; set; }

        public OcrMode OcrMode { get; set; }

        #region IFileNameSetting Members

        public RectangleF TargetArea { get; set; }

        public bool DetectAllArea { get; set; }

        #endregion

        #region Setting file handling

        public OcrTargetCharacter TargetCharacter { get; set; }

        public OcrFontType FontType { get; set; }

        public bool ShowConfirmationDialog { get; set; }

        public OcrSetting(string fileName)
        {
            MaxTextLength = DefaultManager.OcrMaxLength;
            LoadWithKey(fileName, KeyName);
        }

        public void Load(string fileName, string rootKey)
        {
            // With an empty rootKey this reads ".OCRSetting", not the "OCRSetting" section that
            // Save(fileName) writes.
            LoadWithKey(fileName, rootKey + ".OCRSetting");
        }

        private void LoadWithKey(string fileName, string saveKey)
        {
            IniDocument body = new IniDocument();
            body.Load(fileName);

            Load(body, saveKey);
        }


        /// <summary>
        /// Every property is overwritten. Missing keys give DetectAllArea false; TargetCharacter,
        /// FontType and OcrMode cast from 0; Language LNG_1BYTE_EN; a zero TargetArea; and
        /// DefaultManager's limit. So a section without OcrMode loads 0, not necessarily the
        /// constructor's OcrAb.
        /// </summary>
        public void Load(IniDocument document, string sectionName)
        {
            DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;
            TargetCharacter = (OcrTargetCharacter)document.GetValueAsInt(sectionName, "TargetCharacter", 0);
            FontType = (OcrFontType)document.GetValueAsInt(sectionName, "FontType", 0);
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
                                                   DefaultManager.OcrMaxLength);

            Language = (OcrLanguage)document.GetValueAsInt(sectionName, "Language", (int)OcrLanguage.LNG_1BYTE_EN);
            OcrMode = (OcrMode)document.GetValueAsInt(sectionName, "OcrMode", 0);
        }

        public OcrSetting(string fileName, string rootKey)
        {
            Language = OcrLanguage.LNG_1BYTE_EN;
            OcrMode = OcrMode.OcrAb;
            MaxTextLength = DefaultManager.OcrMaxLength;
            Load(fileName, rootKey);
        }

        #endregion

        /// <summary>
        /// TargetArea is a struct, so every copied value is independent of the source.
        /// </summary>
        public OcrSetting(OcrSetting ocrSetting)
        {
            MaxTextLength = ocrSetting.MaxTextLength;
            TargetArea = ocrSetting.TargetArea;
            TargetCharacter = ocrSetting.TargetCharacter;
            FontType = ocrSetting.FontType;
            ShowConfirmationDialog = ocrSetting.ShowConfirmationDialog;
            DetectAllArea = ocrSetting.DetectAllArea;
            Language = ocrSetting.Language;
            OcrMode = ocrSetting.OcrMode;
        }

        public void Save(string fileName)
        {
            Save(fileName, string.Empty);
        }

        /// <summary>
        /// Writes the same keys that Load reads, with booleans stored as 1 or 0 and enums stored as
        /// integers.
        /// </summary>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "DetectAllArea", DetectAllArea ? 1 : 0);
            document.SetValueAsInt(sectionName, "TargetCharacter", (int)TargetCharacter);
            document.SetValueAsInt(sectionName, "FontType", (int)FontType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);
            document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);
            document.SetValueAsInt(sectionName, "MaxTextLength", MaxTextLength);
            document.SetValueAsInt(sectionName, "Language", (int)Language);
            document.SetValueAsInt(sectionName, "OcrMode", (int)OcrMode);
        }

        public void Save(string fileName, string rootKey)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            string sectionName = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                sectionName = rootKey + ".OCRSetting";
            }
            Save(doc, sectionName);

            doc.Save(fileName);
        }

        public object Clone()
        {
            return new OcrSetting(this);
        }
    }
}
