/*
 * Represents one naming-scheme element whose text is OCR output. It starts as the placeholder
 * "[OCR]", takes recognized text through SetText, and saves its folder flag plus a nested
 * OcrSetting under the item's section with a ".OCR" suffix. FileNamingScheme.Create picks this
 * class by TypeId and then calls Load.
 */
namespace DocumentCapture
{
    using System;

    public class OcrCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Must stay fixed so that saved schemes reload as this class.
        /// </summary>
        private readonly Guid typeId = new Guid("6116993A-66DE-4244-B8C1-4613495F19A4");
        private bool isDirectory;
        private string ocrCharacter = "[OCR]";


        /// <summary>
        /// Gets or sets OCR setting.
        /// </summary>
        public OcrSetting OcrSettings { get; set; }

        public OcrCharacterNamingItem()
        {
            OcrSettings = new OcrSetting();
        }

        public OcrCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            OcrSettings = new OcrSetting();
        }

        public override string ToString()
        {
            return ocrCharacter;
        }

        #region INamingSchemeItem Members

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            OcrSettings.Save(document, sectionName + ".OCR");
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            // The settings section name must match the ".OCR" suffix used by Save.
            OcrSettings.Load(document, sectionName + ".OCR");
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Settings are cloned through OcrSetting's copy constructor, so the copy does not share
        /// them.
        /// </summary>
        public object Clone()
        {
            return new OcrCharacterNamingItem
                       {
                           isDirectory = IsDirectory,
                           OcrSettings = (OcrSetting)OcrSettings.Clone(),
                           ocrCharacter = ocrCharacter
                       };
        }

        #endregion

        public void SetText(string text)
        {
            // Null or empty text restores the placeholder. Longer text keeps its first
            // MaxTextLength characters, for example 30 of 40.
            if (string.IsNullOrEmpty(text))
            {
                ocrCharacter = "[OCR]";
                return;
            }
            if (text.Length > OcrSettings.MaxTextLength)
            {
                ocrCharacter = text.Substring(0, OcrSettings.MaxTextLength);
                return;
            }

            ocrCharacter = text;
        }
    }
}
