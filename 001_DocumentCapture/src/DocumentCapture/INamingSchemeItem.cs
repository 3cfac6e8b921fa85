/*
 * Contract for one cloneable file-name part that can be a directory and is saved to and loaded
 * from an INI section.
 */
using System;

namespace DocumentCapture
{
    /// <summary>
    /// ファイル名を構成する要素が実装しなければならないインターフェイスです。
    /// </summary>
    public interface INamingSchemeItem : ICloneable
    {
        bool IsDirectory { get; }
        Guid TypeId { get; }
        void Save(IniDocument document, string sectionName);
        void Load(IniDocument document, string sectionName);
    }
}
