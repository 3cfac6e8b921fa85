namespace DocumentCapture
{
    /// <summary>
    /// 用紙サイズを表す列挙値です。
    /// </summary>
    public enum PaperSize
    {
        /// <summary>
        /// A3サイズ
        /// </summary>
        A3,
        /// <summary>
        /// A4サイズ
        /// </summary>
        A4,
        /// <summary>
        /// A5サイズ
        /// </summary>
        A5,
        /// <summary>
        /// A6サイズ
        /// </summary>
        A6,
        /// <summary>
        /// B4サイズ
        /// </summary>
        B4,
        /// <summary>
        /// B5サイズ
        /// </summary>
        B5,
        /// <summary>
        /// Tabloid サイズ。
        /// </summary>
        Tabloid,
        /// <summary>
        /// Letter サイズ。ほぼA4サイズです。
        /// </summary>
        Letter,
        /// <summary>
        /// Legalサイズ。Letterよりも縦に長くなります。
        /// </summary>
        Legal,
        /// <summary>
        /// 用紙サイズを自動検出します。
        /// </summary>
        AutoDetect,
        /// <summary>
        /// 指定されたインチサイズを使います。
        /// </summary>
        UserDefined,
        /// <summary>
        /// 最大サイズ
        /// </summary>
        MaxSize
    }
    /// <summary>
    /// 解像度を表す列挙値です。
    /// </summary>
    /// <remarks>
    /// <c>Custom</c> を指定した場合、実際に解像度として使われる値は <see cref="ScanSetting.Resolution"/> の値になります。
    /// <c>Low</c>, <c>Middle</c>, <c>High</c> を指定した場合は、それぞれ 200, 300, 600dpi を解像度として指定したのと等価です。
    /// </remarks>
    /// <seealso cref="ScanSetting.Resolution">ScanSetting.Resolution</seealso>
    public enum ResolutionIndex
    {
        /// <summary>
        /// 指定された解像度を使用します。
        /// </summary>
        Custom,
        /// <summary>
        /// The order here is not the order of resolution: High is 1, Low 2 and Middle 3, and these
        /// numbers are what gets stored in the settings file.
        /// </summary>
        High,
        Low,
        Middle
    }
}
