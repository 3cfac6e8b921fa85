/*
 * Arranges images in pairs side by side and stacks the pairs in one scrolling column. AddPageItem
 * must receive items in order, with isLastImage set on the final one. Each first item of a pair is
 * held back in prevSize, and the next call lays out the held item on the left and the new one on
 * the right. Both are centred vertically in a band 32 pixels taller than the higher of the two. A
 * final item without a partner is laid out alone beside a blank spacer. Visibility and drawing use
 * the same scroll arithmetic as the single continuous layout, and the paging members return fixed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;


namespace DocumentCapture
{
	/// <summary>
	/// 縦の見開きページ連続表示レイアウト
	/// </summary>
	internal class TwoUpPageContinuasPageLayout : IPageLayout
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
		/// TwoUpPageContinuasPageLayoutのコンストラクタ
		/// </summary>
		/// <param name="canvas">キャンバス</param>
		public TwoUpPageContinuasPageLayout(ICanvasInfo canvas)
		{
			this.canvasInfo = canvas;
			// There is no top margin here: the first band starts at 0, and centring inside each
			// band supplies the spacing.
			totalSize.Height = 0;
		}

		/// <summary>
		/// ページ番号を取得　このレイアウトには使用しない
		/// </summary>
		/// <param name="position">仮想画面上の縦方向の座標</param>
		/// <returns>ページ番号</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public int FindPage(int position)
		{
			return 0;
		}

		/// <summary>
		/// ページ範囲を取得　このレイアウトには使用しない
		/// </summary>
		/// <param name="page">ページの番号</param>
		/// <returns>ページ番号の範囲</returns>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public Range GetPageRange(int page)
		{
			return new Range(0, 1);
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
		/// ページ数を取得　このレイアウトには使用しない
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
		/// 表示する画像の大きさを追加する　
		/// </summary>
		/// <param name="drawSize">画像の大きさ</param>
		/// <param name="isLastImage">最後の画像かどうか</param>
		public void AddPageItem(Size drawSize, bool isLastImage)
		{
			//見開きでは最後のページだけdrawSizeを1度しか配置できない、normalの状態で最後に追加されたページを飛ばしておく。
			bool layOutNow = false;
			// An item with an even call count is held until its partner arrives, unless it is the
			// last one, which must be placed now.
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
					// The lone last item gets a blank partner whose width is half the canvas or
					// the space left, minus 32, never below 0. Example: canvas 1000 and image 600
					// give min(500, 400) - 32 = 368.
					prevSize.Width = Math.Max(Math.Min(canvasInfo.CanvasSize.Width / 2, canvasInfo.CanvasSize.Width - drawSize.Width) - 32, 0);
					prevSize.Height = 0;
				}

				int height = Math.Max(prevSize.Height, drawSize.Height) + 32;
				int width = Math.Max(prevSize.Width + drawSize.Width + 32, canvasInfo.CanvasSize.Width); //横幅中央寄せさせるため表示領域を確保する
				// Example: canvas 1000 with a pair 400×500 and 450×600 gives a band 632 high and
				// width 1000. xOffset = max(16, (1000 - 850) / 2 - 6) = 69, and a 6-pixel gap
				// separates the two.
				int xOffset = Math.Max(16, (width - prevSize.Width - drawSize.Width) / 2 - 6);
				int yOffset = totalSize.Height;
				if (isLastImage && addCount % 2 == 1)
				{
					// The lone item goes right of the spacer, 16 below the band top. Example:
					// canvas 1000 and image 600 give X = 16 + 368 + 6 = 390.
					itemRectangles.Add(new Rectangle(xOffset + prevSize.Width + 6, yOffset + 16, drawSize.Width, drawSize.Height));
				}
				else
				{
					itemRectangles.Add(new Rectangle(xOffset, yOffset + (height - prevSize.Height) / 2, prevSize.Width, prevSize.Height));
					// Rectangles are appended left then right, so list positions match item
					// indices. In the example the left item sits 66 below the band top and the
					// right one 16 below it.
					itemRectangles.Add(new Rectangle(xOffset + prevSize.Width + 6, yOffset + (height - drawSize.Height) / 2, drawSize.Width, drawSize.Height));
				}
				totalSize.Width = Math.Max(totalSize.Width, width);
				totalSize.Height += height;
			}

			// prevSize is kept for the next call, where an odd call count makes it the left item
			// of the pair.
			prevSize = drawSize;
		}

		/// <summary>
		/// 現在表示されているプリミティブのインデックスを取得する
		/// </summary>
		/// <returns>現在表示されているプリミティブのインデックスの配列</returns>
		public int[] GetDisplayItemIndexList()
		{
			List<int> indexList = new List<int>();

			for (int i = 0; i < itemRectangles.Count; i++)
			{
				Rectangle itemRectangle = itemRectangles[i];

				int yOffset = -this.canvasInfo.VerticalScrollPosition;
				// The canvas sits at minus the scroll positions, matching the Offset in DrawPage,
				// so both methods agree on which items are visible.
				Rectangle canvasRectangle = new Rectangle(-this.canvasInfo.HorizontalScrollPosition, yOffset, canvasInfo.CanvasSize.Width, canvasInfo.CanvasSize.Height);

				if (canvasRectangle.IntersectsWith(itemRectangle))
				{
					indexList.Add(i);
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
				// Adding both scroll positions gives the on-screen rectangle, which is drawn and
				// returned. An off-screen item returns its unshifted layout rectangle instead.
				itemRectangle.Offset(this.canvasInfo.HorizontalScrollPosition, -yOffset);
				ImageRenderer.DrawImage(g, (Bitmap)img, itemRectangle);
			}

			return itemRectangle;

		}
	}

}
