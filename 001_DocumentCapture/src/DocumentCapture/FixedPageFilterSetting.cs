using System;
using System.ComponentModel;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using System.Drawing;

namespace DocumentCapture
{
  /// <summary>
  /// 固定区切りフィルタの設定
  /// </summary>
  public class FixedPageFilterSetting : IImageFilterSetting, ICloneable
  {

    /// <summary>
    /// 区切りとする枚数 1以上99999以下
    /// </summary>
    public int SeparationPageCount
    {
      get
      {
        return separationPageCount;
      }
      set
      {
        // Values outside 1..99999 are clamped rather than rejected, so a setter never throws; 0 or
        // a negative value becomes 1, and 100000 becomes 99999.
        separationPageCount = Math.Max(1, Math.Min(value, 99999));
      }
    }
    private int separationPageCount = 3;

    /// <summary>
    /// フィルタを作成
    /// </summary>
    /// <returns>設定に基づくフィルタ</returns>
    public IImageFilter CreateFilter()
    {
      return new FixedPageCounter(SeparationPageCount);
    }

    /// <summary>
    /// IImageFilterSettingに固有のIDを指定
    /// </summary>
    private static readonly Guid typeId = new Guid("F6DE03F5-703F-4163-AEE7-6B5FAEEB6072");

    /// <summary>
    /// IImageFilterSettingに固有のIDを取得
    /// </summary>
    /// <value>TypeId</value>
    public Guid TypeId
    {
      get
      {
        return typeId;
      }
    }

    /// <summary>
    /// フィルタ情報をファイルに保存
    /// </summary>
    /// <param name="fileName">ファイル名</param>
    /// <param name="sectionName">情報.iniファイル内セクション名</param>
    public void Save(string fileName, string sectionName)
    {
      IniDocument doc = new IniDocument();
      doc.Load(fileName);
      // TypeId is written next to the value so the loader can pick the matching setting type
      // through SeparationFilterFactory before calling Load.
      doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
      doc.SetValueAsInt(sectionName, "SeparationPageCount", SeparationPageCount);
      doc.Save(fileName);
    }

    /// <summary>
    /// ファイルからフィルタ情報を取得
    /// </summary>
    /// <param name="fileName">ファイル名</param>
    /// <param name="sectionName">情報.iniファイル内セクション名</param>
    public void Load(string fileName, string sectionName)
    {
      IniDocument doc = new IniDocument();
      doc.Load(fileName);
      // A missing key loads as 1, which differs from the field default of 3, so a freshly
      // constructed setting and one loaded from an empty section do not match.
      SeparationPageCount = doc.GetValueAsInt(sectionName, "SeparationPageCount", 1);
    }

    /// <summary>
    /// オブジェクトを複製するする
    /// </summary>
    /// <returns>複製したオブジェクト</returns>
    public object Clone()
    {
      // Only SeparationPageCount is copied; the filter counter is created fresh by CreateFilter,
      // so a clone shares no page count.
      return new FixedPageFilterSetting() { SeparationPageCount = this.SeparationPageCount };
    }

    /// <summary>
    /// このフィルタで作成したすべての画像から取得可能なプロパティを提供するクラス。
    /// </summary>
    private class FixedPageProperty : IImageProperty
    {

      /// <summary>
      /// 区切りページかどうか
      /// </summary>
      private readonly bool isSeparator;

      /// <summary>
      /// Initializes a new instance of the <see cref="FixedPageProperty"/> class.
      /// </summary>
      /// <param name="isSeparator">区切りページかどうか</param>
      public FixedPageProperty(bool isSeparator)
      {
        this.isSeparator = isSeparator;
      }

      #region IImageProperty メンバ

      /// <summary>
      /// 指定されたキーに対するデータを取得する。
      /// </summary>
      /// <param name="keyName">データ取得用のキー名</param>
      /// <returns>データが見つからない場合はnull</returns>
      public object GetData(string keyName)
      {
        // Only the "Text" key carries data, and only on separator pages; every other query returns
        // null.
        if (keyName == "Text" && isSeparator)
          return "<Fixed Page>";
        return null;
      }

      #endregion
    }

    /// <summary>
    /// 一定の枚数ごとに区切る
    /// </summary>
    private class FixedPageCounter : IImageFilter
    {
      /// <summary>
      /// 区切りとする枚数 1以上99999以下
      /// </summary>
      private readonly int separationPage;

      /// <summary>
      /// ページ数のカウントを保持するフィールド
      /// </summary>
      private int index;

      /// <summary>
      /// Initializes a new instance of the <see cref="FixedPageCounter"/> class.
      /// </summary>
      /// <param name="separationPage">区切りとする枚数 １以上99999以下の数字</param>
      public FixedPageCounter(int separationPage)
      {
        // The value is clamped again because the modulo in GetProperty would divide by zero if
        // separationPage were 0.
        this.separationPage = Math.Max(1, separationPage);
      }

      #region IImageFilter メンバ

      /// <summary>
      /// 現在バックグランド処理中のタスクがあれば処理を今すぐ中止する。
      /// </summary>
      public void Cancel()
      {
      }

      /// <summary>
      /// 最後に処理した画像から取得可能なプロパティを取得する
      /// </summary>
      /// <param name="index">プロパティのインデックス(0 から始まります)。</param>
      /// <returns></returns>
      public IImageProperty GetProperty(int index)
      {
        // index has already been incremented by ProcessImage, so index - 1 is the zero-based
        // position of the last page. With a count of 3, positions 3, 6 and 9 are separators, and
        // position 0 never is, so the first page never starts a new job.
        return new FixedPageProperty(this.index - 1 > 0 && (this.index - 1) % this.separationPage == 0);
      }

      /// <summary>
      /// 画像フィルタに固有のIDを取得する。
      /// </summary>
      /// <value>このフィルタのID</value>
      public Guid Id
      {
        get
        {
          return new Guid("178C8F4C-85BE-4718-8F81-D70A62C6466C");
        }
      }

      /// <summary>
      /// 指定された画像にフィルタ処理を行う処理
      /// </summary>
      /// <param name="bmp">フィルタ処理を行いたい画像データ。BMP, PNG, TIFF, JPEGと書式を限定する。</param>
      public void ProcessImage(Bitmap bmp)
      {
        // Progress is reported as 100 at once because counting a page does no image work.
        if (ProgressChanged != null)
          ProgressChanged(this, new ProgressChangedEventArgs(100, null));
        // The count grows after progress is reported, so GetProperty must be called after
        // ProcessImage for the same page.
        index++;
      }

      /// <summary>
      /// プログレスのコールバックイベント
      /// </summary>
      public event ProgressChangedEventHandler ProgressChanged;

      /// <summary>
      /// プロパティの数を取得する
      /// </summary>
      /// <value>プロパティの数。このフィルタの場合は常に1。</value>
      public int PropertyCount
      {
        get { return 1; }
      }

      /// <summary>
      /// 指定した画像フィルタのプロパティを設定する。
      /// </summary>
      /// <param name="key">プロパティのキー名</param>
      /// <param name="value">新しいプロパティ</param>
      public void SetFilterProperty(string key, object value)
      {
        throw new NotSupportedException();
      }
      #endregion
    }
  }
}
