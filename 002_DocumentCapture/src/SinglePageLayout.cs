/*
 * Shows one image per page and pages through them by vertical scroll position. AddPageItem, called
 * in item order, records each item's rectangle in a tall virtual column and appends a scroll range
 * for it. That range is one unit for a page that fits the canvas, or enough units to scroll the
 * overflow. FindPage, GetDisplayItemIndexList and DrawPage map the vertical scroll position to a
 * page through Range.FindIndex. DrawPage then re-positions that page's item at the canvas top, or
 * centres it, minus the scroll done inside the page. Page index and item index are the same.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace DocumentCapture
{
	/// <summary>
	/// 単一ページ用のレイアウト
	/// </summary>
	internal class SinglePageLayout : IPageLayout
	{
		/// <summary>
		/// 全体の大きさ
		/// </summary>
		private Size totalSize = Size.Empty;

		/// <summary>
		/// 画像の座標を格納するリスト
		/// </summary>
		private readonly List<Rectangle> itemRectangles = new List<Rectangle>();

		/// <summary>
		/// ページの範囲を格納したリスト
		/// </summary>
		private readonly List<Range> pageRanges = new List<Range>();

		/// <summary>
		/// 表示領域の情報
		/// </summary>
		private readonly ICanvasInfo canvasInfo;

		/// <summary>
		/// SinglePageLayoutのコンストラクタ
		/// </summary>
		/// <param name="scrollInfo">スクロールしている画像の情報を格納しているオブジェクトへの参照</param>
		public SinglePageLayout(ICanvasInfo scrollInfo)
		{
			canvasInfo = scrollInfo;
			// The running height starts at 16, and each item adds another 16 above itself.
			totalSize.Height = 16;
		}

		/// <summary>
		/// 表示する画像の大きさを追加する
		/// </summary>
		/// <param name="drawSize">画像の大きさ</param>
		/// <param name="isLastImage">最後の画像かどうか</param>
		public void AddPageItem(Size drawSize, bool isLastImage)
		{
			totalSize.Width = Math.Max(drawSize.Width + 16, totalSize.Width);
			int xOffset = Math.Max(16, (canvasInfo.CanvasSize.Width - drawSize.Width) / 2);

			itemRectangles.Add(new Rectangle(xOffset, totalSize.Height + 16, drawSize.Width, drawSize.Height));
			// Items step down by height + 32. Example: a 500-tall first item sits at 32 and brings
			// the total height to 548; the next item sits at 564.
			totalSize.Height += drawSize.Height + 32;


			//次のページ始点を取得
			int height = drawSize.Height + 32;
			int pageTop = 0;
			if (pageRanges.Count > 0)
			{
				// Each page starts where the previous range ends, so the ranges cover the scroll
				// axis without gaps.
				pageTop = pageRanges[pageRanges.Count - 1].Bottom;
			}


			//表示領域以下であれば、範囲を表示領域ぴったりに
			if (height <= this.canvasInfo.CanvasSize.Height)
			{
				// A page that fits takes a single scroll unit. Example: canvas 700 high and image
				// 600 give 632 ≤ 700, so the range is Range(pageTop, pageTop + 1).
				pageRanges.Add(new Range(pageTop, pageTop + 1));

			}
			else
			{
				// A taller page gets its overflow plus one. Example: canvas 700 and image 1000
				// give 1032 - 700 + 1 = 333 units.
				pageRanges.Add(new Range(pageTop, pageTop + height - this.canvasInfo.CanvasSize.Height + 1));
				pageTop += height - this.canvasInfo.CanvasSize.Height + 1;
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
		/// 現在表示されている画像のインデックスを取得する
		/// </summary>
		/// <returns>現在表示されている画像のインデックスの配列</returns>
		public int[] GetDisplayItemIndexList()
		{
			// Only the page under the current scroll is reported, as a one-element array holding
			// the index Range.FindIndex returns.
			int itemIndex = Range.FindIndex(this.canvasInfo.VerticalScrollPosition, pageRanges);

			int[] indexList = new int[1];
			indexList[0] = itemIndex;
			return indexList;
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
			// Only the item of the page under the scroll position is drawn. Any other index, or a
			// missing image, returns Rectangle.Empty.
			if (itemIndex == page && itemIndex >= 0 && itemIndex < pageRanges.Count)
			{
				Image img = imageDatabase.GetImage(itemIndex);
				if (img == null)
				{
					return Rectangle.Empty;
				}
				// offset is how far the scroll has moved into the current page's range. It lifts
				// the image so that its lower part comes into view.
				int offset = this.canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
				int offsetX = this.canvasInfo.HorizontalScrollPosition;
				drawRectangle = itemRectangles[itemIndex];

				//高さが表示領域に対して低い場合は中央に表示する
				int yOffset = Math.Max(16, (canvasInfo.CanvasSize.Height - drawRectangle.Height) / 2);

				// The Offset replaces the stored top with yOffset - offset, so the stored Y only
				// serves GetItemRectangle; X moves left by the horizontal scroll. Example: canvas
				// 700 high and image 1000 tall give yOffset 16, so 100 units into the page the
				// image is drawn from Y = -84.
				drawRectangle.Offset(-offsetX, -drawRectangle.Top + yOffset - offset);
				ImageRenderer.DrawImage(g, (Bitmap)img, drawRectangle);
			}

			return drawRectangle;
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
		/// 画像の座標を取得する
		/// </summary>
		/// <param name="index">画像の番号</param>
		/// <returns>画像の座標</returns>
		public Rectangle GetItemRectangle(int index)
		{
			if (0 <= index && index < itemRectangles.Count)
			{
				return itemRectangles[index];
			}
			return Rectangle.Empty;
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
			// A page outside the list yields Range(0, 1) rather than an error.
			return new Range(0, 1);
		}
	}
}
