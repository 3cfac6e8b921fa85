/*
 * Creates a filter setting from a type Guid by cloning a registered prototype. The four prototypes
 * (fixed page, blank page, OCR, barcode) are built once, on first use. Unknown Guids give null,
 * which JobSeparationSetting.Load relies on to skip entries it cannot create.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
  /// <summary>
  /// IImageFilterSettingの型からImageFilterを作ることが出来るFactoryオブジェクト
  /// </summary>
  public class SeparationFilterFactory
  {
    /// <summary>
    /// 生成のためのプロトタイプを保持するリスト
    /// </summary>
    private static List<IImageFilterSetting> itemPrototypes;

    /// <summary>
    /// プロトタイプを初期化（生成）する
    /// </summary>
    private static void InitPrototype()
    {
      // The list is built only once; later calls reuse the same prototypes.
      if (itemPrototypes == null)
      {
        itemPrototypes = new List<IImageFilterSetting>();
        itemPrototypes.Add(new FixedPageFilterSetting());
        itemPrototypes.Add(new BlankPageFilterSetting());
        itemPrototypes.Add(new OcrFilterSetting());
        itemPrototypes.Add(new BarcodeFilterSetting());
      }

    }

    /// <summary>
    /// typeIdを識別子とするIImageFilterSettingを作成する
    /// </summary>
    /// <param name="typeId">唯一の識別子</param>
    /// <returns>
    /// 生成したインスタンス。typeIdが未知の場合はnull
    /// </returns>
    public static IImageFilterSetting Create(Guid typeId)
    {
      if (itemPrototypes == null)
        InitPrototype();

      // Each call returns a new clone of the first matching prototype, so callers never get the
      // shared prototype instance itself.
      foreach (IImageFilterSetting item in itemPrototypes)
      {
        if (item.TypeId == typeId)
          return (IImageFilterSetting)item.Clone();
      }
      return null;
    }
  }
}
