/*
 * Lays out images two to a page and draws those of the page under the vertical scroll position.
 * AddPageItem must be called once per image in order. The first image of a pair is only remembered
 * in prevSize, and the page is laid out when the second arrives or when an image is flagged as
 * last. Each closed page adds one scroll range in page-based units. DrawPage uses the stored sizes
 * but recomputes positions, stacking the pair vertically and centering each image across the
 * canvas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// ２アップ（縦レイアウト）
    /// </summary>
    class VerticalTwoUpPageLayout : IPageLayout
    {
        #region インスタンス メンバ

        #region フィールド

        /// <summary>
        /// 縦方向の余白
        /// </summary>
        private const int VerticalMargin = 16;

        /// <summary>
        /// 横方向の余白
        /// </summary>
        private const int HorizontalMargin = 16;

        /// <summary>
        /// ページごとの表示範囲リスト
        /// </summary>
        private readonly List<Range> pageRanges = new List<Range>();

        /// <summary>
        /// レイアウト済みの表示領域
        /// </summary>
        private Size totalSize = Size.Empty;

        /// <summary>
        /// アイテムごとの描画位置
        /// </summary>
        private readonly List<Rectangle> itemRectangles = new List<Rectangle>();

        /// <summary>
        /// 表示済み画像のサイズ
        /// </summary>
        private Size prevSize = Size.Empty;

        #endregion

        /// <summary>
        /// スクロール位置情報
        /// </summary>
        private readonly ICanvasInfo canvasInfo;

        /// <summary>
        /// イメージ追加カウント
        /// </summary>
        private int addCount;

        public VerticalTwoUpPageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
            // totalSize.Height is the top of the next page in layout pixels, starting one margin
            // down.
            totalSize.Height = VerticalMargin;
        }

        #endregion

        #region IPageLayout メンバ

        /// <summary>
        /// 表示領域を取得する
        /// </summary>
        public Size TotalSize
        {
            get { return totalSize; }
        }

        /// <summary>
        /// 指定した位置に表示する画像のページ番号を取得する
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public int FindPage(int position)
        {
            return Range.FindIndex(position, pageRanges);
        }

        /// <summary>
        /// 指定したページの表示範囲を取得する
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public Range GetPageRange(int page)
        {
            if (pageRanges.Count > page && page >= 0) return pageRanges[page];
            return new Range(0, 1);
        }

        /// <summary>
        /// アイテムの描画位置を取得する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Rectangle GetItemRectangle(int index)
        {
            if (index >= 0 && index < itemRectangles.Count)
            {
                return itemRectangles[index];
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// レイアウト済みのページ数を取得する
        /// </summary>
        public int LayoutPageCount
        {
            get { return pageRanges.Count; }
        }

        /// <summary>
        /// ページを追加
        /// </summary>
        /// <param name="drawSize"></param>
        /// <param name="isLastPage"></param>
        public void AddPageItem(Size drawSize, bool isLastPage)
        {
            // The flag is set for the second image of each pair, while the count before the
            // increment is odd, or for any image flagged last; after the increment a completed
            // pair leaves addCount even.
            bool bAddPage = (addCount % 2 == 1) ? (true) : (isLastPage);
            addCount++;

            if (bAddPage)
            {
                // The page fits both images side by side plus margins and is never smaller than
                // the canvas. On an 800x600 canvas with 300x400 then 200x500 images, the page is
                // 800 wide and 932 high, with x offset 150.
                int nPageHeight = Math.Max(prevSize.Height + drawSize.Height + 2 * VerticalMargin, canvasInfo.CanvasSize.Height);
                int nPageWidth = Math.Max(prevSize.Width + drawSize.Width + 2 * HorizontalMargin, canvasInfo.CanvasSize.Width);
                int nOffsetX = Math.Max(HorizontalMargin, (nPageWidth - prevSize.Width - drawSize.Width) / 2);

                // レイアウト位置を決める
                if ((addCount % 2 == 0))
                {
                    // A completed pair is stored side by side, each image centered vertically in
                    // the page below totalSize.Height, the first 3 up and the second 6 down. With
                    // the height at 16, the example gives (150, 279) and (450, 238).
                    itemRectangles.Add(new Rectangle(nOffsetX, totalSize.Height - 3 + (nPageHeight - prevSize.Height) / 2,
                        prevSize.Width, prevSize.Height));
                    itemRectangles.Add(new Rectangle(nOffsetX + prevSize.Width, totalSize.Height + 6 + (nPageHeight - drawSize.Height) / 2,
                        drawSize.Width, drawSize.Height));
                }
                else
                {
                    // A lone final image gets one rectangle of its own size.
                    itemRectangles.Add(new Rectangle(nOffsetX, totalSize.Height + 6 + (nPageHeight - drawSize.Height) / 2,
                        drawSize.Width, drawSize.Height));
                }

                // Width grows only to the widest single image seen when a page closes, while
                // height advances by the whole page, so the example leaves it at 948.
                totalSize.Width = Math.Max(totalSize.Width, drawSize.Width);
                totalSize.Height += nPageHeight;

                int pageTop = 0;
                if (pageRanges.Count > 0)
                {
                    pageTop = pageRanges[pageRanges.Count - 1].Bottom;
                }

                // A page that fits takes one scroll unit and a taller one adds a unit per pixel of
                // overflow, so the 932-high first page gets Range(0, 333).
                if (nPageHeight <= canvasInfo.CanvasSize.Height)
                {
                    pageRanges.Add(new Range(pageTop, pageTop + 1));
                }
                else
                {
                    pageRanges.Add(new Range(pageTop, pageTop + (nPageHeight - canvasInfo.CanvasSize.Height) + 1));
                }
            }

            // prevSize is overwritten on every call, including calls that close a page.
            prevSize = drawSize;
        }

        /// <summary>
        /// 表示対象のアイテム一覧ののインデックスを取得する
        /// </summary>
        /// <returns></returns>
        public int[] GetDisplayItemIndexList()
        {
            // Both indices of the current page are returned when both are laid out; otherwise only
            // the first is returned.
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            if ((page * 2 + 2) <= itemRectangles.Count)
            {
                return new int[] { (page * 2), (page * 2) + 1 };
            }

            return new int[] { (page * 2) };
        }

        /// <summary>
        /// 指定したインデックスのアイテムを描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="itemIndex"></param>
        /// <param name="imageDatabase"></param>
        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            // Out-of-range indices, including a first image still waiting for its partner, return
            // Empty.
            if (itemIndex < 0 || itemIndex >= itemRectangles.Count) return Rectangle.Empty;

            Rectangle rc0 = itemRectangles[itemIndex];

            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            // Items not on the current page are not drawn, but their stored rectangle is still
            // returned unchanged.
            if ((page * 2) == itemIndex || (page * 2 + 1) == itemIndex)
            {
                Image img = imageDatabase.GetImage(itemIndex);
                if (null != img)
                {
                    // Each image is centered across the canvas on its own width, at least one
                    // margin in.
                    int nPageOffsetX = Math.Max(HorizontalMargin, (canvasInfo.CanvasSize.Width - rc0.Width) / 2);

                    Rectangle rcFirst = itemRectangles[page * 2];

                    Rectangle rc1 = Rectangle.Empty;
                    // Whether a second image exists is judged by imageDatabase.ItemCount, not by
                    // the layout list.
                    if ((page * 2) + 1 < imageDatabase.ItemCount)
                    {
                        rc1 = itemRectangles[(page * 2 + 1)];
                    }

                    // The pair is centered vertically in the canvas as a stack, or starts at the
                    // margin when the stack is taller than the canvas or has only one image.
                    int nPageOffsetY = Math.Max((canvasInfo.CanvasSize.Height - rc1.Height - rcFirst.Height) / 2, VerticalMargin);
                    if (((page * 2) + 1) >= imageDatabase.ItemCount)
                    {
                        nPageOffsetY = VerticalMargin;
                    }

                    int nOffsetY = canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
                    int nOffsetX = canvasInfo.HorizontalScrollPosition;

                    // Even items go to the top of the stack, 3 pixels up, and odd items go below
                    // the first image, 6 pixels down; both are moved by the scroll offsets. With
                    // the 300x400 and 200x500 images at scroll 0, they land at (250, 13) and (300,
                    // 422).
                    if ((itemIndex % 2) == 0)
                    {
                        rc0.Offset(-rc0.Left + nPageOffsetX - nOffsetX, nPageOffsetY - rc0.Top - nOffsetY - 3);
                    }
                    else
                    {
                        rc0.Offset(-rc0.Left + nPageOffsetX - nOffsetX, nPageOffsetY - rc0.Top + (rcFirst.Height) - nOffsetY + 6);
                    }

                    ImageRenderer.DrawImage(g, (Bitmap)img, rc0);
                }
            }

            return rc0;
        }

        #endregion
    }
}
