namespace DocumentCapture
{
    /// <summary>
    /// <see cref="Scanner"/> で使用される画像の種別を表す列挙型です。
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// スキャナーが画像の色を自動判別することを示します。
        /// </summary>
        Auto=3,
        /// <summary>
        /// スキャナーから取得される画像はフルカラーで行われます。
        /// </summary>
        Color=2,
        /// <summary>
        /// スキャナーから取得される画像はグレースケールで行われます。
        /// </summary>
        Gray=1,
        /// <summary>
        /// スキャナーから取得される画像は2値になります。
        /// </summary>
        BW=0
    }
}
