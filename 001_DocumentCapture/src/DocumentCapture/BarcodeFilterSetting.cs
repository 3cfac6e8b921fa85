using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using ZXing;

namespace DocumentCapture
{
  /// <summary>
  /// バーコード区切り・バーコード名前付けフィルタの設定
  /// </summary>
  public class BarcodeFilterSetting : IImageFilterSetting, ICloneable
  {
    /// <summary>
    /// バーコード読み取り設定
    /// </summary>
    public BarcodeSetting BarcodeSettings { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BarcodeFilterSetting"/> class.
    /// </summary>
    public BarcodeFilterSetting()
    {
      BarcodeSettings = new BarcodeSetting();
    }

    /// <summary>
    /// フィルタを作成
    /// </summary>
    /// <returns>設定に基づくフィルタ</returns>
    public IImageFilter CreateFilter()
    {
      return new BarcodeDetector(BarcodeSettings);
    }

    /// <summary>
    /// IImageFilterSettingに固有のIDを指定
    /// </summary>
    private static readonly Guid typeId = new Guid("A1D197D3-3681-40A9-95D1-6B04B5361B3E");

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
      // The barcode settings go to the "<sectionName>.Barcode" subsection, as the naming item
      // keeps them.
      BarcodeSettings.Save(doc, sectionName + ".Barcode");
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
      BarcodeSettings.Load(doc, sectionName + ".Barcode");
    }

    /// <summary>
    /// オブジェクトを複製するする
    /// </summary>
    /// <returns>複製したオブジェクト</returns>
    public object Clone()
    {
      return new BarcodeFilterSetting() { BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone() };
    }

    /// <summary>
    /// The part of the page a barcode or OCR setting reads, copied into a 32bpp bitmap: the whole
    /// page, or the target area given in inches from the top left corner, cut to the page. Null
    /// when the area lies outside the page.
    /// </summary>
    internal static Bitmap CopyTargetArea(Bitmap bmp, bool detectAllArea, RectangleF targetArea)
    {
      Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
      if (!detectAllArea)
      {
        rect.Intersect(Rectangle.Round(new RectangleF(
          targetArea.X * bmp.HorizontalResolution, targetArea.Y * bmp.VerticalResolution,
          targetArea.Width * bmp.HorizontalResolution, targetArea.Height * bmp.VerticalResolution)));
        if (rect.Width <= 0 || rect.Height <= 0)
          return null;
      }
      Bitmap area = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
      area.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
      using (Graphics g = Graphics.FromImage(area))
      {
        g.Clear(Color.White);
        g.DrawImage(bmp, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
      }
      return area;
    }

    /// <summary>
    /// 読み取ったテキストを "Text" で返すプロパティ
    /// </summary>
    internal class TextProperty : IImageProperty
    {
      private readonly string text;

      public TextProperty(string text)
      {
        this.text = text;
      }

      public object GetData(string keyName)
      {
        if (keyName == "Text")
          return text;
        return null;
      }
    }

    /// <summary>
    /// ZXing.Net でバーコードを読み取る
    /// </summary>
    private class BarcodeDetector : IImageFilter
    {
      private readonly BarcodeSetting setting;

      private readonly BarcodeReader reader = new BarcodeReader();

      private string text;

      public BarcodeDetector(BarcodeSetting setting)
      {
        this.setting = setting;
        reader.Options.TryHarder = true;
        reader.Options.PossibleFormats = GetFormats(setting.TargetType);
      }

      /// <summary>
      /// The ZXing formats of the barcode types; UPC stands for UPC-A and UPC-E. No type gives an
      /// empty list, which ZXing reads as every format.
      /// </summary>
      internal static List<BarcodeFormat> GetFormats(BarcodeType type)
      {
        List<BarcodeFormat> formats = new List<BarcodeFormat>();
        if ((type & BarcodeType.CODABAR) != 0)
          formats.Add(BarcodeFormat.CODABAR);
        if ((type & BarcodeType.CODE128) != 0)
          formats.Add(BarcodeFormat.CODE_128);
        if ((type & BarcodeType.CODE39) != 0)
          formats.Add(BarcodeFormat.CODE_39);
        if ((type & BarcodeType.UPC) != 0)
        {
          formats.Add(BarcodeFormat.UPC_A);
          formats.Add(BarcodeFormat.UPC_E);
        }
        if ((type & BarcodeType.ITF) != 0)
          formats.Add(BarcodeFormat.ITF);
        if ((type & BarcodeType.QR) != 0)
          formats.Add(BarcodeFormat.QR_CODE);
        if ((type & BarcodeType.PDF417) != 0)
          formats.Add(BarcodeFormat.PDF_417);
        return formats;
      }

      public Guid Id
      {
        get
        {
          return new Guid("610FFBC6-0923-488D-842F-5057FC9F3BE9");
        }
      }

      public int PropertyCount
      {
        get { return 1; }
      }

      public event ProgressChangedEventHandler ProgressChanged;

      /// <summary>
      /// Reads the first barcode found in the target area; the text is null when there is none.
      /// </summary>
      public void ProcessImage(Bitmap bmp)
      {
        text = null;
        using (Bitmap area = CopyTargetArea(bmp, setting.DetectAllArea, setting.TargetArea))
        {
          if (area != null)
          {
            Result result = reader.Decode(area);
            if (result != null && !string.IsNullOrEmpty(result.Text))
              text = result.Text;
          }
        }
        if (ProgressChanged != null)
          ProgressChanged(this, new ProgressChangedEventArgs(100, null));
      }

      public IImageProperty GetProperty(int index)
      {
        return new TextProperty(text);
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
