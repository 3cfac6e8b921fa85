namespace DocumentCapture
{
	/// <summary>
	/// <see cref="IDbImage"/> を生成するファクトリー。
	/// </summary>
	public interface IDbImageFactory
	{
	    /// <summary>
	    /// 現在、生成することが出来るか判定を行います。
	    /// </summary>
	    /// <param name="file">ファイル名</param>
	    /// <returns>生成することが出来るならばtrue、それ以外の場合はfalseを返します。</returns>
	    bool CanCreate(string file);
	    /// <summary>
	    /// <see cref="IDbImage"/> を生成します。
	    /// </summary>
	    /// <param name="file">ファイル名</param>
	    /// <returns><see cref="IDbImage"/></returns>
	    IDbImage CreateImage(string file);
	}
}
