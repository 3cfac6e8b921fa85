/*
 * Shows two images per page side by side and pages by vertical scroll. AddPageItem pairs items as
 * the continuous two-up layout does, but places both rectangles at the band top and appends a
 * scroll range per pair. That range is one unit when the band fits the canvas and the overflow
 * plus one otherwise. Page p holds items 2p and 2p+1. GetDisplayItemIndexList and DrawPage find p
 * with Range.FindIndex on the scroll position and draw those items at the canvas top, or centred
 * when they are short.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;


namespace DocumentCapture
{
	/// <summary>
	/// 見開きページ表示用のレイアウト
	/// </summary>
	internal class TwoUpPageLayout : IPageLayout
	{
		/// <summary>
		/// 表示領域の情報
		/// </summary>
		private readonly ICanvasInfo canvasInfo;

		/// <summary>
		/// 見開きページ表示用のレイアウトに追加された画像の数
		/// </summary>
		private int addCount;

		/// <summary>
		/// ページの範囲を格納したリスト
		/// </summary>
		private readonly List<Range> pageRanges = new List<Range>();

		/// <summary>
		/// 全体の大きさ
		/// </summary>
		private Size totalSize = Size.Empty;

		/// <summary>
		/// 画像の座標リスト
		/// </summary>
		private readonly List<Rectangle> itemRectangles = new List<Rectangle>();

		/// <summary>
		/// 直前に追加された画像の大きさ
		/// </summary>
		private Size prevSize = Size.Empty;

		/// <summary>
		/// TwoUpPageLayoutのコンストラクタ
		/// </summary>
		/// <param name="canvasInfo">キャンバス情報</param>
		public TwoUpPageLayout(ICanvasInfo canvasInfo)
		{
			this.canvasInfo = canvasInfo;
			// The first band starts at Y = 16.
			totalSize.Height = 16;
		}

		/// <summary>
		/// ページの番号を検出する
		/// </summary>
		/// <param name="position">座標</param>
		/// <returns>ページの番号</returns>
		public int FindPage(int position)
		{
			return Range.FindIndex(position, pageRanges);
		}

		/// <summary>
		/// レイアウトのページ数を取得する
		/// </summary>
		public int LayoutPageCount
		{
			get
			{
				return pageRanges.Count;
			}
		}

		/// <summary>
		/// レイアウトの仕様の大きさを取得する
		/// </summary>
		public Size TotalSize
		{
			get
			{
				return totalSize;
			}
		}

		/// <summary>
		/// ページの範囲を取得する
		/// </summary>
		/// <param name="page">ページの番号</param>
		/// <returns>ページ番号の範囲</returns>
		public Range GetPageRange(int page)
		{
			if (pageRanges.Count > page && page >= 0)
			{
				return pageRanges[page];
			}
			return new Range(0, 1);
		}

		/// <summary>
		/// 画像の座標を取得する
		/// </summary>
		/// <param name="index">画像の番号</param>
		/// <returns>画像の座標</returns>
		public Rectangle GetItemRectangle(int index)
		{
			if (index >= 0 && index < itemRectangles.Count)
			{
				return itemRectangles[index];
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// 表示する画像の大きさを追加する
		/// </summary>
		/// <param name="drawSize">画像の大きさ</param>
		/// <param name="isLastImage">最後の画像かどうか</param>
		public void AddPageItem(Size drawSize, bool isLastImage)
		{
			//見開きでは最後のページだけdrawSizeを1度しか配置できない、normalの状態で最後に追加されたページを飛ばしておく。
			bool layOutNow = false;
			// An item with an even call count is held for pairing unless it is the last, so each
			// page is one pair, or a lone final item.
			if (addCount % 2 == 1)
			{
				layOutNow = true;
			}
			else
			{
				if (isLastImage)
				{
					layOutNow = true;
				}
			}
			addCount++;

			if (layOutNow)
			{
				if (addCount % 2 == 1)
				{
					prevSize.Width = Math.Max(Math.Min(canvasInfo.CanvasSize.Width / 2, canvasInfo.CanvasSize.Width - drawSize.Width) - 32, 0);
					prevSize.Height = 0;
				}

				int height = Math.Max(prevSize.Height, drawSize.Height) + 32;
				int width = Math.Max(prevSize.Width + drawSize.Width + 32, canvasInfo.CanvasSize.Width); //横幅中央寄せさせるため表示領域を確保する
				int xOffset = Math.Max(16, (width - prevSize.Width - drawSize.Width) / 2 - 6);
				int yOffset = totalSize.Height;
				if (isLastImage && addCount % 2 == 1)
				{
					// A lone last item sits right of the blank spacer, 32 below the band top.
					itemRectangles.Add(new Rectangle(xOffset + prevSize.Width + 6, yOffset + 32, drawSize.Width, drawSize.Height));
				}
				else
				{
					itemRectangles.Add(new Rectangle(xOffset, yOffset, prevSize.Width, prevSize.Height));
					// Both items of a pair are stored at the band top. DrawPage recomputes the
					// on-screen Y, so the stored Y matters only to GetItemRectangle.
					itemRectangles.Add(new Rectangle(xOffset + prevSize.Width + 6, yOffset, drawSize.Width, drawSize.Height));
				}

				totalSize.Width = Math.Max(totalSize.Width, width);
				totalSize.Height += height;

				//次のページ始点を取得
				int pageHeight = height;
				//page始点
				int pageTop = 0;
				if (pageRanges.Count > 0)
				{
					// Each page starts where the previous range ends, so the ranges run without
					// gaps.
					pageTop = pageRanges[pageRanges.Count - 1].Bottom;
				}

				//表示領域以下であれば、範囲を表示領域ぴったりに
				if (pageHeight <= this.canvasInfo.CanvasSize.Height)
				{
					// Example: canvas 700 high with a pair 500 and 600 tall gives a band of 632 ≤
					// 700, so the page takes one scroll unit.
					pageRanges.Add(new Range(pageTop, pageTop + 1));

				}
				else
				{
					// Example: a pair whose taller item is 900 gives a band of 932 and 932 - 700 +
					// 1 = 233 scroll units.
					pageRanges.Add(new Range(pageTop, pageTop + pageHeight - this.canvasInfo.CanvasSize.Height + 1));
					pageTop += pageHeight - this.canvasInfo.CanvasSize.Height + 1;


				}
			}

			prevSize = drawSize;
		}

		/// <summary>
		/// 現在表示されている画像のインデックスを取得する
		/// </summary>
		/// <returns>現在表示されている画像のインデックスの配列</returns>
		public int[] GetDisplayItemIndexList()
		{
			int page = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);

			// A full pair exists when both 2p and 2p+1 have rectangles. Example: five items give
			// five rectangles, so page 2 reports only item 4.
			if (page * 2 + 2 <= itemRectangles.Count)
			{
				return new int[] { page * 2, page * 2 + 1 };
			}
			else
			{
				return new int[] { page * 2 };
			}
		}

		/// <summary>
		/// ページを描画する
		/// </summary>
		/// <param name="imageDatabase">データベースから画像を取得する</param>
		/// <param name="itemIndex">表示する画像の番号</param>
		/// <returns>描画した画像の表示されている長方形</returns>
		public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
		{
			Rectangle drawRectangle = Rectangle.Empty;
			int page = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);
			// Only the two items of the page under the scroll are drawn. Other indices, or a
			// missing image, return Rectangle.Empty.
			if (itemIndex == page * 2 || itemIndex == page * 2 + 1)
			{
				Image img = imageDatabase.GetImage(itemIndex);
				if (img != null)
				{
					drawRectangle = itemRectangles[itemIndex];

					// offset is the scroll distance already travelled inside this page's range.
					int offset = this.canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
					int offsetX = this.canvasInfo.HorizontalScrollPosition;

					//高さが表示領域に対して低い場合は中央に表示する
					int yOffset = Math.Max(16, (canvasInfo.CanvasSize.Height - drawRectangle.Height) / 2);

					// Each image is centred by its own height, so in an unequal pair the shorter
					// one sits lower; X keeps the layout position minus the horizontal scroll.
					// Example: canvas 700 with heights 500 and 600 gives Y = 100 and 50.
					drawRectangle.Offset(-offsetX, -drawRectangle.Top + yOffset - offset);
					ImageRenderer.DrawImage(g, (Bitmap)img, drawRectangle);
				}
			}
			return drawRectangle;
		}
	}
}
