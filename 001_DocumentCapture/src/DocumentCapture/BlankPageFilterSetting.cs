using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
  /// <summary>
  /// 白紙区切りフィルタの設定
  /// </summary>
  public class BlankPageFilterSetting : IImageFilterSetting, ICloneable
  {
    /// <summary>
    /// 白紙検知レベル。Off のとき CreateFilter は null を返す。
    /// </summary>
    public BlankPageDetectionLevel DetectionLevel { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BlankPageFilterSetting"/> class.
    /// </summary>
    public BlankPageFilterSetting()
    {
      DetectionLevel = BlankPageDetectionLevel.Middle;
    }

    /// <summary>
    /// フィルタを作成
    /// </summary>
    /// <returns>設定に基づくフィルタ。白紙検知がオフのときはnull</returns>
    public IImageFilter CreateFilter()
    {
      double maxInkRate = GetMaxInkRate(DetectionLevel);
      if (maxInkRate < 0)
        return null;
      return new BlankPageDetector(maxInkRate);
    }

    /// <summary>
    /// The largest share of ink pixels (inside the margins) a page may have and still count as
    /// blank: Low takes only specks and dust, Middle also a page number or a stray mark, High also
    /// a short word or two. Off gives -1.
    /// </summary>
    internal static double GetMaxInkRate(BlankPageDetectionLevel level)
    {
      switch (level)
      {
        case BlankPageDetectionLevel.Low:
          return 0.0001;
        case BlankPageDetectionLevel.Middle:
          return 0.0005;
        case BlankPageDetectionLevel.High:
          return 0.001;
        default:
          return -1;
      }
    }

    /// <summary>
    /// IImageFilterSettingに固有のIDを指定
    /// </summary>
    private static readonly Guid typeId = new Guid("8465280E-CA14-4462-A1E8-E6E4126A4120");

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
      doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
      doc.SetValueAsInt(sectionName, "DetectionLevel", (int)DetectionLevel);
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
      DetectionLevel = (BlankPageDetectionLevel)doc.GetValueAsInt(sectionName, "DetectionLevel", (int)BlankPageDetectionLevel.Middle);
    }

    /// <summary>
    /// オブジェクトを複製するする
    /// </summary>
    /// <returns>複製したオブジェクト</returns>
    public object Clone()
    {
      return new BlankPageFilterSetting() { DetectionLevel = this.DetectionLevel };
    }

    /// <summary>
    /// 白紙ページのとき "Text" を返すプロパティ
    /// </summary>
    private class BlankPageProperty : IImageProperty
    {
      private readonly bool isBlank;

      public BlankPageProperty(bool isBlank)
      {
        this.isBlank = isBlank;
      }

      public object GetData(string keyName)
      {
        if (keyName == "Text" && isBlank)
          return "<Blank Page>";
        return null;
      }
    }

    /// <summary>
    /// 白紙ページを検知する
    /// </summary>
    private class BlankPageDetector : IImageFilter
    {
      /// <summary>
      /// Share of the width and of the height left out on each side, where scanner shadows and
      /// paper edges lie.
      /// </summary>
      private const double MarginRate = 0.05;

      /// <summary>
      /// A pixel darker than this luminance (0..255) is ink; lighter ones (white, light gray or
      /// pastel paper, show-through) are paper.
      /// </summary>
      private const int InkLuminance = 192;

      private readonly double maxInkRate;

      private bool isBlank;

      public BlankPageDetector(double maxInkRate)
      {
        this.maxInkRate = maxInkRate;
      }

      public Guid Id
      {
        get
        {
          return new Guid("6DF94174-ED4B-4847-9FD1-C0941C1080A0");
        }
      }

      public int PropertyCount
      {
        get { return 1; }
      }

      public event ProgressChangedEventHandler ProgressChanged;

      /// <summary>
      /// The page is blank when its ink pixels, counted inside the margins, are at most maxInkRate
      /// of the pixels there.
      /// </summary>
      public void ProcessImage(Bitmap bmp)
      {
        int marginX = (int)(bmp.Width * MarginRate);
        int marginY = (int)(bmp.Height * MarginRate);
        Rectangle rect = new Rectangle(marginX, marginY, bmp.Width - 2 * marginX, bmp.Height - 2 * marginY);
        long ink = 0;
        BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
          int[] row = new int[rect.Width];
          for (int y = 0; y < rect.Height; y++)
          {
            Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, rect.Width);
            foreach (int argb in row)
            {
              int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
              if ((r * 299 + g * 587 + b * 114) / 1000 < InkLuminance)
                ink++;
            }
          }
        }
        finally
        {
          bmp.UnlockBits(data);
        }
        isBlank = ink <= maxInkRate * rect.Width * rect.Height;
        if (ProgressChanged != null)
          ProgressChanged(this, new ProgressChangedEventArgs(100, null));
      }

      public IImageProperty GetProperty(int index)
      {
        return new BlankPageProperty(isBlank);
      }

      public void SetFilterProperty(string key, object value)
      {
        throw new NotSupportedException();
      }

      public void Cancel()
      {
      }
    }
  }
}
