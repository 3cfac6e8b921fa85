using Mivolix.Imaging.Filter;
using System;

namespace DocumentCapture
{
    /// <summary>
	/// 自動生成で生成する <see cref="IImageFilter"/> の生成に使用するパラメータを保持したオブジェクトを
	/// ファイルから生成したり、ファイルに保存したりすることができます。
	/// </summary>
    public interface IImageFilterSetting : ICloneable
    {
		/// <summary>
		/// 自動生成で生成する <see cref="IImageFilter"/> を生成します。
		/// </summary>
        /// <returns>生成した <see cref="IImageFilter"/> が返ります。</returns>
		IImageFilter CreateFilter();
        /// <summary>
        /// 現在保持しているフィルタタイプの類別の値を取得します。
        /// </summary>
        Guid TypeId { get; }

        /// <summary>
        /// 画像補正の <see cref="IImageFilter"/> の情報をファイルに保存します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sectionName">セクション名</param>
        void Save(string fileName, string sectionName);
        /// <summary>
        /// 画像補正の <see cref="IImageFilter"/> の情報をファイルから復元します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sectionName">セクション名</param>
        void Load(string fileName, string sectionName);
    }
}
