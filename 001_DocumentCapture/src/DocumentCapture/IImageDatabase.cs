using System;
using System.Drawing;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
	/// <summary>
	/// The indexes in these methods must be less than ItemCount.
	/// </summary>
	public interface IImageDatabase
    {
        /// <summary>
        /// 指定した画像インデックスに指定したキーワードの画像プロパティを登録します。
        /// </summary>
        /// <param name="index">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <param name="keyword">画像プロパティのキーワード</param>
        /// <param name="value">画像プロパティの値</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// indexが範囲外
        /// </exception>
        void SetImageProperty(int index, string keyword, object value);
        /// <summary>
        /// 指定した画像インデックスに指定したキーワードの画像プロパティを取得します。
        /// </summary>
        /// <param name="index">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <param name="keyword">画像プロパティのキーワード</param>
        /// <returns>画像プロパティの値。指定したキーワードの画像プロパティが登録されていない場合nullを返します。</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// indexが範囲外
        /// </exception>
        object GetImageProperty(int index, string keyword);
        /// <summary>
        /// 画像の全ての画像プロパティを削除します。
        /// </summary>
        void ClearAllImageProperties();
        /// <summary>
        /// 保持している画像データの数を取得します。
        /// </summary>
        int ItemCount { get; }
        /// <summary>
        /// 指定した画像インデックスの画像オブジェクトを取得します。
        /// </summary>
        /// <param name="imageIndex">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <returns>Imageオブジェクト</returns>
        Image GetImage(int imageIndex);
        /// <summary>
        /// 指定した画像インデックスのImageReaderを作成する
        /// </summary>
        /// <param name="imageIndex">画像のインデックス</param>
        /// <returns>作成したImageReader</returns>
        IImageReader CreateImageReader(int imageIndex);
        /// <summary>
        /// 指定した画像インデックスの画像のサイズを取得します。
        /// </summary>
        /// <param name="imageIndex">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <returns>Size構造体。単位はpixel。</returns>
        Size GetImageSize(int imageIndex);
        /// <summary>
        /// 指定した画像インデックスの画像の水平方向の解像度を取得します。
        /// </summary>
        /// <param name="imageIndex">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <returns>水平方向の解像度。単位はdpi。</returns>
        float GetResolutionX(int imageIndex);
        /// <summary>
        /// 指定した画像インデックスの画像の垂直方向の解像度を取得します。
        /// </summary>
        /// <param name="imageIndex">画像のインデックス。TotalItemsよりも小さい値を指定してください。</param>
        /// <returns>垂直方向の解像度。単位はdpi。</returns>
        float GetResolutionY(int imageIndex);
    }
    /// <summary>
    /// <see cref="IImageDatabase"/> のロックを表すオブジェクトです。
    /// </summary>
    public interface IImageDatabaseLock : System.IDisposable
    {
        /// <summary>
        /// <see cref="IImageDatabase"/> をロックします。
        /// </summary>
        void Lock();
        /// <summary>
        /// <see cref="IImageDatabase"/> のロックを解除します。
        /// </summary>
        void Unlock();
    }
}
