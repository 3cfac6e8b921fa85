/*
 * Holds the job-separation options, which are three on/off flags and an ordered list of filter
 * settings, and stores them in an ini file. Load and Save come in two forms: one uses the fixed
 * section "JobSeparation", the other uses "<parentSection>.JobSeparation". Each filter lives in
 * its own numbered item section. On load, SeparationFilterFactory rebuilds each filter from its
 * TypeId, and the filter then reads its own keys from that same section. The copy constructor
 * clones every filter, and SelectFilter changes which filter sits at index 0.
 */
using System.Globalization;
using System;
using System.Collections.Generic;

using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
  /// <summary>
  /// メインアプリケーションから使用するジョブ区切り画像フィルタの設定クラス
  /// </summary>
  public class JobSeparationSetting
  {
    #region Properties, Fields, etc.
    /// <summary>
    /// 保存するのためのキー
    /// </summary>
    private const string SaveKey = "JobSeparation";

    /// <summary>
    /// 原則区切りを使用するかどうかフラグ
    /// </summary>
    public bool UseJobSeparation { get; set; }

    /// <summary>
    /// 区切り認識されたページを削除するかどうか
    /// </summary>
    public bool DeleteSeparatorPage { get; set; }

    /// <summary>
    /// フィルタ数
    /// </summary>
    public int FilterCount
    {
      get { return items.Count; }
    }

    /// <summary>
    /// 分離紙の裏面を削除するかどうか
    /// </summary>
    public bool DeleteBacksideOfSeparator { get; set; }
    /// <summary>
    /// Filter settings in saved order; the position matters because SelectFilter moves the chosen
    /// filter to index 0 and Save numbers the item sections by index.
    /// </summary>
    private readonly List<IImageFilterSetting> items = new List<IImageFilterSetting>();
    #endregion

    #region Methods

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="JobSeparationSetting"/> class.
    /// </summary>
    public JobSeparationSetting()
    {
      // DeleteBacksideOfSeparator is not set here and keeps the bool default of false.
      UseJobSeparation = false;
      DeleteSeparatorPage = false;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="JobSeparationSetting"/> class.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    public JobSeparationSetting(string fileName)
    {
      // The flags and the filter list come only from the file; keys missing from the file fall
      // back to the defaults given in Load.
      Load(fileName);
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="JobSeparationSetting"/> class.
    /// </summary>
    /// <param name="jobSeparationSetting">The job separation setting.</param>
    public JobSeparationSetting(JobSeparationSetting jobSeparationSetting)
    {
      this.UseJobSeparation = jobSeparationSetting.UseJobSeparation;
      this.DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;
      this.DeleteBacksideOfSeparator = jobSeparationSetting.DeleteBacksideOfSeparator;
      // Each filter is cloned through its own Clone, so changing a filter in the copy does not
      // touch the filter held by the source setting.
      for (int i = 0; i < jobSeparationSetting.FilterCount; i++)
      {
        items.Add((IImageFilterSetting)jobSeparationSetting.GetItem(i).Clone());
      }
    }
    #endregion
    /// <summary>
    /// Adds the filter.
    /// </summary>
    /// <param name="filter">The filter.</param>
    public void AddFilter(IImageFilterSetting filter)
    {
      // A null filter is ignored, so FilterCount does not change.
      if (filter != null)
        items.Add(filter);
    }

    /// <summary>
    /// Gets the 分離紙認識条件.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    public IImageFilterSetting GetItem(int index)
    {
      // An out-of-range index returns null instead of throwing, so callers can step from 0 to
      // FilterCount and test the result.
      if (index < 0 || index >= items.Count)
        return null;

      return items[index];
    }

    /// <summary>
    /// Loads 情報.iniから情報を取得
    /// </summary>
    /// <param name="fileName">The file name.</param>
    public void Load(string fileName)
    {
      IniDocument doc = new IniDocument();
      doc.Load(fileName);

      // Any non-zero value reads as true; a missing key reads as 0, which is false.
      UseJobSeparation = (doc.GetValueAsInt(SaveKey, "UseJobSeparation", 0) != 0);
      DeleteSeparatorPage = (doc.GetValueAsInt(SaveKey, "DeleteSeparatorPage", 0) != 0);
      DeleteBacksideOfSeparator = (doc.GetValueAsInt(SaveKey, "DeleteBacksideOfSeparator", 0) != 0);

      // A missing ItemCount gives 0, so the list ends up empty.
      int count = doc.GetValueAsInt(SaveKey, "ItemCount", 0);

      items.Clear();
      for (int i = 0; i < count; i++)
      {
        // Item sections are numbered from zero with invariant digits: "JobSeparation.Item0",
        // "JobSeparation.Item1", and so on.
        string section = "JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
        // A missing TypeId becomes Guid.Empty and the item is skipped; a TypeId that is not a
        // valid Guid string makes the Guid constructor throw FormatException.
        Guid typeId = new Guid(doc.GetValueAsString(section, "TypeId", Guid.Empty.ToString()));
        if (typeId != Guid.Empty)
        {
          // An unknown type gives null and is skipped, so fewer filters than ItemCount can load,
          // and the later filters move down to lower indices.
          IImageFilterSetting item = SeparationFilterFactory.Create(typeId);
          if (item != null)
          {
            item.Load(fileName, section);
            items.Add(item);
          }
        }
      }
    }

    /// <summary>
    /// 追加画像分割設定上位セッション
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="parentSection">The parent section.</param>
    /// <exception cref="T:System.ArgumentException">入力ファイルがサポートするフォーマットではないときに発生する例外。</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">ファイルを読み取る権限がない場合に発生する例外。</exception>
    /// <exception cref="T:System.FormatException">設定ファイルの内容に指定された数値以外か、指定された範囲外の文字列で定義された値があるときに発生する例外</exception>
    internal void Load(string file, string parentSection)
    {
      IniDocument doc = new IniDocument();
      doc.Load(file);

      // For example, parentSection "Proj" gives the section "Proj.JobSeparation" and the item
      // sections "Proj.JobSeparation.Item0", "Proj.JobSeparation.Item1", and so on.
      string section = parentSection + ".JobSeparation";

      UseJobSeparation = (doc.GetValueAsInt(section, "UseJobSeparation", 0) != 0);
      DeleteSeparatorPage = (doc.GetValueAsInt(section, "DeleteSeparatorPage", 0) != 0);
      DeleteBacksideOfSeparator = (doc.GetValueAsInt(section, "DeleteBacksideOfSeparator", 0) != 0);

      int count = doc.GetValueAsInt(section, "ItemCount", 0);

      items.Clear();
      for (int i = 0; i < count; i++)
      {
        string itemSection = parentSection + ".JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
        Guid typeId = new Guid(doc.GetValueAsString(itemSection, "TypeId", Guid.Empty.ToString()));
        if (typeId != Guid.Empty)
        {
          IImageFilterSetting item = SeparationFilterFactory.Create(typeId);
          if (item != null)
          {
            item.Load(file, itemSection);
            items.Add(item);
          }
        }
      }
    }

    /// <summary>
    /// Saves 情報.iniに情報を保存
    /// </summary>
    /// <param name="fileName">情報.iniのファイル名</param>
    public void Save(string fileName)
    {
      IniDocument doc = new IniDocument();
      doc.Load(fileName);

      // Flags are stored as 1 or 0, which matches the non-zero test in Load.
      doc.SetValueAsInt(SaveKey, "UseJobSeparation", UseJobSeparation ? 1 : 0);
      doc.SetValueAsInt(SaveKey, "DeleteSeparatorPage", DeleteSeparatorPage ? 1 : 0);
      doc.SetValueAsInt(SaveKey, "DeleteBacksideOfSeparator", DeleteBacksideOfSeparator ? 1 : 0);
      // The header is written to disk before the loop. Each filter's Save, as
      // FixedPageFilterSetting.Save shows, loads the file again, adds its own keys and saves it,
      // so the header must already be in the file.
      doc.SetValueAsInt(SaveKey, "ItemCount", items.Count);
      doc.Save(fileName);

      for (int i = 0; i < items.Count; i++)
      {
        string section = "JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
        IImageFilterSetting item = items[i];
        item.Save(fileName, section);
        doc.SetValueAsString(section, "TypeId", item.TypeId.ToString());
      }
    }

    /// <summary>
    /// 追加画像分割設定上位セッション
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="parentSection">The parent section.</param>
    /// <exception cref="T:System.ArgumentException">入力ファイルがサポートするフォーマットではないときに発生する例外。</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">ファイルを作成する権限がない場合に発生する例外。</exception>
    /// <exception cref="T:System.FormatException">設定ファイルの内容に指定された数値以外か、指定された範囲外の文字列で定義された値があるときに発生する例外</exception>
    internal void Save(string file, string parentSection)
    {
      IniDocument doc = new IniDocument();
      doc.Load(file);
      
      string section = parentSection + ".JobSeparation";  
      // Same keys as the parameterless Save, only under the prefixed section.
      doc.SetValueAsInt(section, "UseJobSeparation", UseJobSeparation ? 1 : 0);
      doc.SetValueAsInt(section, "DeleteSeparatorPage", DeleteSeparatorPage ? 1 : 0);
      doc.SetValueAsInt(section, "DeleteBacksideOfSeparator", DeleteBacksideOfSeparator ? 1 : 0);
      doc.SetValueAsInt(section, "ItemCount", items.Count);
      doc.Save(file);

      for (int i = 0; i < items.Count; i++)
      {
        string itemSection = parentSection + ".JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
        IImageFilterSetting item = items[i];
        item.Save(file, itemSection);
        doc.SetValueAsString(itemSection, "TypeId", item.TypeId.ToString());
      }
    }
    #endregion

    /// <summary>
    /// Selects the filter.
    /// </summary>
    /// <param name="typeId">The type id.</param>
    public void SelectFilter(Guid typeId)
    {
      // The first filter with a matching TypeId is swapped with the one at index 0. For example,
      // [A, B, C] with C selected becomes [C, B, A]. If the match is already at index 0, or no
      // filter matches, the order stays as it is.
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i].TypeId == typeId && i != 0 && FilterCount > 1) // 2個以上あってかつ先頭でないとき
        {
          IImageFilterSetting temp = items[i];
          items[i] = items[0];
          items[0] = temp;
          return;
        }
      }
    }

    /// <summary>
    /// Gets the item.
    /// </summary>
    /// <param name="typeId">The type id.</param>
    /// <returns></returns>
    public IImageFilterSetting GetItem(Guid typeId)
    {
      // Returns the first filter whose TypeId matches, or null when none does.
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i].TypeId == typeId)
          return items[i];
      }
      return null;
    }
  }
}
