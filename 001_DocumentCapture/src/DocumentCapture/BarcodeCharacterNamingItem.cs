/*
 * Represents one naming-scheme element whose text is a barcode value. It starts as the placeholder
 * "[Barcode]" and takes scanned text through SetText. It saves its folder flag and a nested
 * BarcodeSetting into an IniDocument section. FileNamingScheme picks this class by TypeId, creates
 * it with the parameterless constructor and then calls Load, so Load restores state but does not
 * read the type back.
 */
namespace DocumentCapture
{
    using System;

    public class BarcodeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// FileNamingScheme.Create matches this fixed value to rebuild the class from a saved
        /// section, so it must stay the same for saved schemes to reload.
        /// </summary>
        private readonly Guid typeId = new Guid("DA96A910-7429-4AF0-ABAA-60C76A7B99E0");
        private bool isDirectory;
        /// <summary>
        /// Current text, returned by ToString, which FileNamingScheme uses when building a name.
        /// </summary>
        private string barcodeCharacter = "[Barcode]";


        /// <summary>
        /// バーコード読み取り設定を取得または設定します。
        /// </summary>
        public BarcodeSetting BarcodeSettings { get; set; }

        public BarcodeCharacterNamingItem()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        public BarcodeCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            BarcodeSettings = new BarcodeSetting();
        }

        public override string ToString()
        {
            return barcodeCharacter;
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

            // Settings go to a child section, so item section "FileName.Item2" puts its barcode
            // keys under "FileName.Item2.Barcode". Load reads the same suffix.
            BarcodeSettings.Save(document, sectionName + ".Barcode");
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            BarcodeSettings.Load(document, sectionName + ".Barcode");
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The object initializer can set private fields because it runs inside this class. The
            // settings are cloned so the copy does not share them.
            return new BarcodeCharacterNamingItem
                       {
                           isDirectory = IsDirectory,
                           BarcodeSettings = (BarcodeSetting)BarcodeSettings.Clone(),
                           barcodeCharacter = barcodeCharacter
                       };
        }

        #endregion

        public void SetText(string text)
        {
            // Null or empty text restores the placeholder instead of leaving an empty name part.
            if (string.IsNullOrEmpty(text))
            {
                barcodeCharacter = "[Barcode]";
                return;
            }
            // Longer text is cut to MaxTextLength characters: with a limit of 30, a 45-character
            // value keeps its first 30.
            if (text.Length > BarcodeSettings.MaxTextLength)
            {
                barcodeCharacter = text.Substring(0, BarcodeSettings.MaxTextLength);
                return;
            }

            barcodeCharacter = text;
        }
    }
}
