using System;

namespace DocumentCapture
{
	/// <summary>
	/// <see cref="Barcode"/> を取得するときに使用する種類を示します。
	/// </summary>
	[Flags]
	public enum BarcodeType
	{
		None = 0,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "CODABAR" が使用できることを示します。
		/// </summary>
		CODABAR = 1,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "CODE128" が使用できることを示します。
		/// </summary>
		CODE128 = 2,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "CODE39" が使用できることを示します。
		/// </summary>
		CODE39 = CODE128 * 2,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "UPC" が使用できることを示します。
		/// </summary>
		UPC = CODE39 * 2,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "ITF" が使用できることを示します。
		/// </summary>
		ITF = UPC * 2,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "QR" が使用できることを示します。
		/// </summary>
		QR = ITF * 2,
		/// <summary>
		/// <see cref="DocumentCapture.Barcode"/> "PDF417" が使用できることを示します。
		/// </summary>
		PDF417 = QR * 2,
	}
	/// <summary>
	/// 白紙検知レベル
	/// </summary>
	public enum BlankPageDetectionLevel
	{
	    /// <summary>
	    /// 白紙検知：オフ
	    /// </summary>
        Off,
        Low,
        Middle,
        High
	}
    /// <summary>
    /// <see cref="DateStamp"/> で取得される画像にプリントされる日付のフォーマットを表します。
    /// </summary>
    public enum DateFormat
    {
        /// <summary>
        /// 年・月・日の順でプリントされます。
        /// </summary>
        YYYYMMDD,
        /// <summary>
        /// 月・日・年の順でプリントされます。
        /// </summary>
        MMDDYYYY,
        /// <summary>
        /// 日・月・年の順でプリントされます。
        /// </summary>
        DDMMYYYY,
        /// <summary>
        /// 年・月・日の順でプリントされます。
        /// </summary>
        YYYY_MM_DD,
        /// <summary>
        /// 月・日・年の順でプリントされます。
        /// </summary>
        MM_DD_YYYY,
        /// <summary>
        /// 日・月・年の順でプリントされます。
        /// </summary>
        DD_MM_YYYY
    }
}
