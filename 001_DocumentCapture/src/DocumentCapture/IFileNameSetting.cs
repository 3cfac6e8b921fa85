using System;

namespace DocumentCapture
{
	/// <summary>
	/// ファイル名をロード、セーブ出来る機能を提供します。
	/// </summary>
	public interface IFileNameSetting : ICloneable
	{
        /// <summary>
        /// 指定したファイルにファイル名をセーブします。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        void Save(string fileName);
        /// <summary>
        /// 指定したファイルの指定したセクションにファイル名をセーブします。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sectionName">セクション名</param>
        void Save(string fileName, string sectionName);
        /// <summary>
        /// 指定したファイルの指定したセクションからファイル名をロードします。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="sectionName">セクション名</param>
        void Load(string fileName, string sectionName);
	}
}
