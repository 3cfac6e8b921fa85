using System;

namespace DocumentCapture
{
    /// <summary>
    /// Bit flags: SmallAlphabet 1, CapitalAlphabet 2, Numeric 4, Symbol 8, so any mix can be stored
    /// in one value.
    /// </summary>
    [Flags]
    public enum OcrTargetCharacter
    {
        /// <summary>
        /// 非選択。
        /// </summary>
        None = 0x00,
        /// <summary>
        /// 小文字英字
        /// </summary>
        SmallAlphabet = 0x01,

        /// <summary>
        /// 大文字英字
        /// </summary>
        CapitalAlphabet = 2 * SmallAlphabet,

        /// <summary>
        /// 数字
        /// </summary>
        Numeric = 2 * CapitalAlphabet,

        /// <summary>
        /// 記号
        /// </summary>
        Symbol = 2 * Numeric

    }

    /// <summary>
    /// Two-byte languages step by 0x10 and one-byte languages by 0x100, so the two groups never
    /// share a value.
    /// </summary>
    public enum OcrLanguage
    {
        /// <summary>
        /// 日本語
        /// </summary>
        LNG_2BYTE_JP = 0x0010,

        /// <summary>
        /// Traditional Chinese
        /// </summary>
        LNG_2BYTE_ZHT = 0x0020,

        /// <summary>
        /// Simplified Chinese
        /// </summary>
        LNG_2BYTE_ZHS = 0x0030,

        /// <summary>
        /// ハングル
        /// </summary>
        LNG_2BYTE_KO = 0x0040,

        /// <summary>
        /// 英語
        /// </summary>
        LNG_1BYTE_EN = 0x0100,

        /// <summary>
        /// フランス語
        /// </summary>
        LNG_1BYTE_FR = 0x0200,

        /// <summary>
        /// イタリア語
        /// </summary>
        LNG_1BYTE_IT = 0x0300,

        /// <summary>
        /// ドイツ語
        /// </summary>
        LNG_1BYTE_DE = 0x0400,

        /// <summary>
        /// スペイン語
        /// </summary>
        LNG_1BYTE_ES = 0x0500,

        /// <summary>
        /// ポルトガル語
        /// </summary>
        LNG_1BYTE_PT = 0x0600,

        /// <summary>
        /// オランダ語
        /// </summary>
        LNG_1BYTE_NL = 0x0700,

        /// <summary>
        /// ロシア語
        /// </summary>
        LNG_1BYTE_RU = 0x0800,

        /// <summary>
        /// ウクライナ語
        /// </summary>
        LNG_1BYTE_UK = 0x0900,
    }

    public enum OcrFontType
    {
        OCRA = 0x0,
        OCRB = 0x1,
    }

    public enum OcrMode
    {
        OcrAb = 0x0,
        MultiLang = 0x1,
    }
}
