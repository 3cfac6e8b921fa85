using System;

namespace DocumentCapture
{
	/// <summary>
	/// 画像のプロパティを示す種別を表す列挙値です。
	/// </summary>
	public enum ImageSortType
	{
		/// <summary>
		/// <see cref="DocumentCapture.ImageProperty"/> Stringに格納されたプロパティを使うことを示します。
		/// </summary>
		String = 0,
		/// <summary>
		/// <see cref="DocumentCapture.ImageProperty"/> ImageTypeに格納されたプロパティを使うことを示します。
		/// </summary>
		ImageType = 1,
		/// <summary>
		/// <see cref="DocumentCapture.ImageProperty"/> ImageSizeに格納されたプロパティを使うことを示します。
		/// </summary>
		ImageSize = 2
	}
}
