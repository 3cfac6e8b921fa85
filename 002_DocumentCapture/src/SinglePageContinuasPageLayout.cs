/*
 * Stacks images in one vertically scrolling column with 16-pixel gaps. AddPageItem must be called
 * in item order: each call places the item at the running height, centred against the canvas width
 * at that moment, then grows the running height. GetDisplayItemIndexList and DrawPage test each
 * stored rectangle against the canvas rectangle placed at minus the scroll positions. DrawPage
 * then shifts a visible item by the scroll before handing it to ImageRenderer. The paging members
 * return fixed values: zero pages, page 0 and Range(0, 1).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace DocumentCapture
{
	/// <summary>
	/// 縦の単一ページ連続表示レイアウト
	/// </summary>
	internal class SinglePageContinuasPageLayout : IPageLayout
	{
		/// <summary>
		/// 全体の大きさ
		/// </summary>
		private Size totalSize = Size.Empty;

		/// <summary>
		/// 画像の座標リスト
		/// </summary>
		private readonly List<Rectangle> itemRectangles = new List<Rectangle>();

		/// <summary>
		/// 表示領域の情報
		/// </summary>
		private readonly ICanvasInfo canvasInfo;

		/// <summary>
		/// SinglePageContinuasPageLayoutのコンストラクタ
		/// </summary>
		/// <param name="canvas">キャンバス</param>
		public SinglePageContinuasPageLayout(ICanvasInfo canvas)
		{
			// The first item is placed at Y = 16, which gives the column its top margin.
			totalSize.Height = 16;
			this.canvasInfo = canvas;
		}

		/// <summary>
		/// ページ番号を取得する
		/// </summary>
		/// <param name="position">仮想画面の座標</param>
		/// <returns>ページ番号</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public int FindPage(int position)
		{
			return 0;
		}

		/// <summary>
		/// レイアウトのページ数を取得する
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public int LayoutPageCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// レイアウトの全体の大きさを取得する
		/// </summary>
		public Size TotalSize
		{
			get
			{
				return totalSize;
			}
		}

		/// <summary>
		/// ページを指定すると、そのページに含まれるレイアウト要素番号の範囲を返す
		/// </summary>
		/// <param name="page">ページの番号</param>
		/// <returns>ページに含まれるレイアウト要素の範囲</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public Range GetPageRange(int page)
		{
			return new Range(0, 1);
		}

		/// <summary>
		/// アイテムの描画される矩形を返す
		/// </summary>
		/// <param name="index">アイテムの番号</param>
		/// <returns>アイテムの描画される矩形</returns>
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
		/// <param name="drawSize">表示する画像の大きさ</param>
		/// <param name="isLastImage">最後の画像かどうか</param>
		public void AddPageItem(Size drawSize, bool isLastImage)
		{
			// Total width is the widest item plus 16.
			totalSize.Width = Math.Max(drawSize.Width + 16, totalSize.Width);
			// Centring uses the canvas width at the time of the call, so resizing later does not
			// move items already added. The left margin never drops below 16; for example, canvas
			// 1000 and image 600 give xOffset 200.
			int xOffset = Math.Max(16, (canvasInfo.CanvasSize.Width - drawSize.Width) / 2);
			itemRectangles.Add(new Rectangle(xOffset, totalSize.Height, drawSize.Width, drawSize.Height));
			// Example: items 600 and 400 tall get tops 16 and 632, and the total height becomes
			// 1048.
			totalSize.Height += drawSize.Height + 16;
		}

		/// <summary>
		/// 現在表示されているページに表示される画像のインデックスの配列を取得する
		/// </summary>
		/// <returns>現在表示されている画像のインデックスの配列</returns>
		public int[] GetDisplayItemIndexList()
		{
			List<int> indexList = new List<int>();

			for (int i = 0; i < itemRectangles.Count; i++)
			{
				Rectangle itemRectangle = itemRectangles[i];

				int yOffset = -this.canvasInfo.VerticalScrollPosition;
				// The canvas sits at minus the scroll positions, and DrawPage adds the same
				// positions back. The two therefore agree: an item counts as visible exactly when
				// its shifted rectangle overlaps the area from 0,0 to the canvas size.
				Rectangle canvasRectangle = new Rectangle(-this.canvasInfo.HorizontalScrollPosition, yOffset, canvasInfo.CanvasSize.Width, canvasInfo.CanvasSize.Height);

				if (canvasRectangle.IntersectsWith(itemRectangle))
				{
					indexList.Add(i); //表示時に使う番号を保存する
				}
			}

			return indexList.ToArray();
		}

		/// <summary>
		/// ページを描画する
		/// </summary>
		/// <param name="imageDatabase">データベースから画像を取得する</param>
		/// <param name="itemIndex">表示する画像の番号</param>
		/// <returns>描画した画像の表示されている長方形</returns>
		public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
		{
			// A negative or too-large index returns Rectangle.Empty without touching the image
			// database.
			if (itemIndex < 0 || itemIndex >= itemRectangles.Count)
			{
				return Rectangle.Empty;
			}
			Rectangle itemRectangle = itemRectangles[itemIndex];

			int yOffset = -this.canvasInfo.VerticalScrollPosition;
			Rectangle canvasRectangle = new Rectangle(-this.canvasInfo.HorizontalScrollPosition, yOffset, canvasInfo.CanvasSize.Width, canvasInfo.CanvasSize.Height);

			if (canvasRectangle.IntersectsWith(itemRectangle))
			{
				Image img = imageDatabase.GetImage(itemIndex);

				// Offset adds both scroll positions, the inverse of the canvas placement above.
				itemRectangle.Offset(this.canvasInfo.HorizontalScrollPosition, -yOffset);
				ImageRenderer.DrawImage(g, (Bitmap)img, itemRectangle);
			}
			// For an item that is off screen, this is its layout rectangle with no scroll shift,
			// and nothing is drawn.
			return itemRectangle;
		}
	}
}
