/*
 * Shows one image at a time, centred in the canvas and shifted by the scroll positions when drawn.
 * AddPageItem only records sizes in call order. DrawPage looks up the size for the requested
 * index, centres it on each axis where the canvas has more than 32 pixels to spare and otherwise
 * keeps a 16-pixel margin, then hands the bitmap to ImageRenderer. The paging members report a
 * single page 0, a zero total size and a Range(0, 0).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;


namespace DocumentCapture
{
	/// <summary>
	/// １画像を表示するレイアウト
	/// </summary>
	internal class SingleImageLayout : IPageLayout
	{
		/// <summary>
		/// 表示領域の情報
		/// </summary>
		private readonly ICanvasInfo canvas;

		/// <summary>
		/// Sizes are kept in the order AddPageItem received them; the list position is the item
		/// index used by DrawPage and GetItemRectangle.
		/// </summary>
		private readonly List<Size> drawSizes = new List<Size>();

		/// <summary>
		/// SingleImageLayoutのコンストラクタ
		/// </summary>
		/// <param name="canvas">キャンバス</param>
		public SingleImageLayout(ICanvasInfo canvas)
		{
			this.canvas = canvas;
		}

		/// <summary>
		/// 現在表示されている画像のインデックスを取得する
		/// </summary>
		/// <returns>現在表示されている画像のインデックスの配列</returns>
		public int[] GetDisplayItemIndexList()
		{
			// Item 0 is reported as the one on screen whatever the scroll position or the number
			// of added sizes.
			int[] indexList = new int[1];
			indexList[0] = 0;
			return indexList;
		}


		/// <summary>
		/// 表示する画像の大きさを追加する
		/// </summary>
		/// <param name="drawSize">画像の大きさ</param>
		/// <param name="isLastImage">最後の画像かどうか</param>
		public void AddPageItem(Size drawSize, bool isLastImage)
		{
			drawSizes.Add(drawSize);
		}

		/// <summary>
		/// 画像を描画する
		/// </summary>
		/// <param name="imageDatabase">データベースから画像を取得する</param>
		/// <param name="itemIndex">表示する画像の番号</param>
		/// <returns>描画した画像の表示されている長方形</returns>
		public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
		{
			// An index at or past the number of recorded sizes draws nothing and returns
			// Rectangle.Empty.
			if (drawSizes.Count > itemIndex)
			{
				Size clientSize = canvas.CanvasSize;
				int xOffset = 16;
				// Example: with a canvas 1000 wide, an 800-wide image gives 1000 > 832, so xOffset
				// = 100. A 980-wide image fails 1000 > 1012, so the 16-pixel margin stays.
				if (clientSize.Width > drawSizes[itemIndex].Width + 32)
				{
					xOffset = (clientSize.Width - drawSizes[itemIndex].Width) / 2;
				}

				int yOffset = 16;
				if (clientSize.Height > drawSizes[itemIndex].Height + 32)
				{
					yOffset = (clientSize.Height - drawSizes[itemIndex].Height) / 2;
				}

				Rectangle drawRectangle = new Rectangle(new Point(xOffset, yOffset), drawSizes[itemIndex]);

				int offset = this.canvas.VerticalScrollPosition;
				int offsetX = this.canvas.HorizontalScrollPosition;
				// Both scroll positions are added to the centred position, and the shifted
				// rectangle is both drawn and returned.
				drawRectangle.Offset(offsetX, offset);
				ImageRenderer.DrawImage(g, (Bitmap)imageDatabase.GetImage(itemIndex), drawRectangle);
				return drawRectangle;
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// レイアウトの仕様の大きさを取得する
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public Size TotalSize
		{
			get
			{
				return new Size(0, 0);
			}
		}

		/// <summary>
		/// レイアウトのページ数を取得する
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public int LayoutPageCount
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// 画像の座標を取得する
		/// </summary>
		/// <param name="index">画像の番号</param>
		/// <returns>画像の座標</returns>
		public Rectangle GetItemRectangle(int index)
		{
			if (drawSizes.Count > index && index >= 0)
			{
				Size size = drawSizes[index];

				// The rectangle is anchored at 0,0 and includes a 16-pixel margin on each side, so
				// an 800×600 image reports 832×632.
				return new Rectangle(new Point(0, 0), new Size(size.Width + 32, drawSizes[index].Height + 32));
			}
			return Rectangle.Empty;
		}

		/// <summary>
		/// ページの範囲を取得する
		/// </summary>
		/// <param name="page">ページの番号</param>
		/// <returns>ページ番号の範囲</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public Range GetPageRange(int page)
		{
			return new Range(0, 0);
		}

		/// <summary>
		/// ページの番号を検出する
		/// </summary>
		/// <param name="position">座標</param>
		/// <returns>ページの番号</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public int FindPage(int position)
		{
			return 0;
		}
	}
}
