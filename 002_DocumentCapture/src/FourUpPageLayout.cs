/*
 * Lays out images four to a page in a two-by-two grid and draws the images of the page under the
 * current vertical scroll position. AddPageItem must be called once per image, in display order.
 * Each image first gets a provisional spot in its quarter of the canvas. When the fourth image of
 * a page or an image flagged as last arrives, the whole page is re-laid around a shared split
 * point and a scroll range is recorded for it. Item rectangles are relative to their own page, and
 * DrawPage maps them to the canvas by subtracting how far the view has scrolled into that page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// ４アップ（縦レイアウト）
    /// </summary>
    class FourUpPageLayout : IPageLayout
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
        /// スクロール位置情報
        /// </summary>
        private readonly ICanvasInfo canvasInfo;

        /// <summary>
        /// イメージ追加カウント
        /// </summary>
        private int addCount;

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

        public FourUpPageLayout(ICanvasInfo scrollInfo)
        {
            canvasInfo = scrollInfo;
            // TotalSize reports the top margin before any item is added; later items only raise it
            // through Math.Max.
            totalSize.Height = VerticalMargin;
        }

        #endregion

        #region IPageLayout メンバ

        /// <summary>
        /// レイアウト済みのページ数を取得する
        /// </summary>
        public int LayoutPageCount
        {
            // A page with fewer than four images counts only after one of its images has been
            // passed as the last one.
            get { return pageRanges.Count; }
        }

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
        /// 指定したページの表示範囲を取得する
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public Range GetPageRange(int page)
        {
            if (pageRanges.Count > page && page >= 0) return pageRanges[page];
            // Out-of-range pages, including any page asked for before layout, get a one-unit range
            // starting at zero.
            return new Range(0, 1);
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            // i is the zero-based index of the image being added; addCount is the only record of
            // arrival order, so images must come in display order.
            int i = addCount;
            addCount++;

            // Each quarter of the canvas is one cell: an 800x600 canvas gives 400x300 cells.
            int nPageWidth = canvasInfo.CanvasSize.Width / 2;
            int nPageHeight = canvasInfo.CanvasSize.Height / 2;

            // The page closes on indices 3, 7, 11 and so on, or earlier when the caller flags the
            // last image, which leaves a short final page.
            bool bAddPage = (i > 0 && ((i + 1) % 4) == 0) ? (true) : (isLastImage);

            int nPage = i / 4;
            // nPage is the page number and i becomes the slot 0 to 3: slot % 2 picks the column
            // and slot / 2 the row, so 0 is top-left and 3 is bottom-right.
            i %= 4;

            // Slot 1 on an 800x600 canvas starts at x 416 and y 16, which AdjustPagePosition moves
            // to 422 and 22.
            int nOffsetX = ((i % 2) * nPageWidth) + HorizontalMargin;
            int nOffsetY = ((i / 2) * nPageHeight) + VerticalMargin;
            AdjustPagePosition(i, ref nOffsetX, ref nOffsetY);

            // The image is centered horizontally in its cell and placed vertically at least one
            // margin down; a 200x100 image in that slot lands at (522, 122).
            Rectangle rc = new Rectangle(
                nOffsetX + ((nPageWidth - drawSize.Width) / 2),
                nOffsetY + Math.Max(VerticalMargin, (nPageHeight - drawSize.Height) / 2),
                drawSize.Width, drawSize.Height);

            this.itemRectangles.Add(rc);

            // totalSize keeps the largest right and bottom edge seen; because rectangles are
            // page-relative, it follows the biggest page, not the sum of pages.
            totalSize.Width = Math.Max(totalSize.Width, rc.Right);
            totalSize.Height = Math.Max(totalSize.Height, rc.Bottom);

            // 4アイテム並んだ時点で、１ページ分のレイアウトを確定する
            if (bAddPage)
            {
                // Slots left unfilled on a short last page stay Rectangle.Empty, so their zero
                // width and height drop out of the column and row maxima below.
                Rectangle rcImage0 = Rectangle.Empty;
                Rectangle rcImage1 = Rectangle.Empty;
                Rectangle rcImage2 = Rectangle.Empty;
                Rectangle rcImage3 = Rectangle.Empty;

                int nBasePage = nPage * 4;

                rcImage0 = itemRectangles[nBasePage];
                if (this.itemRectangles.Count > (nBasePage + 1))
                {
                    rcImage1 = itemRectangles[nBasePage + 1];
                }
                if (this.itemRectangles.Count > (nBasePage + 2))
                {
                    rcImage2 = itemRectangles[nBasePage + 2];
                }
                if (this.itemRectangles.Count > (nBasePage + 3))
                {
                    rcImage3 = itemRectangles[nBasePage + 3];
                }

                // The page is the widest left column plus the widest right column, and the taller
                // top row plus the taller bottom row, plus margins on both sides, and never
                // smaller than the canvas.
                int nPageW = Math.Max(Math.Max(rcImage0.Width, rcImage2.Width) + Math.Max(rcImage1.Width, rcImage3.Width)
                    + (HorizontalMargin * 2), canvasInfo.CanvasSize.Width);
                int nPageH = Math.Max(Math.Max(rcImage0.Height, rcImage1.Height) + Math.Max(rcImage2.Height, rcImage3.Height)
                    + (VerticalMargin * 2), canvasInfo.CanvasSize.Height);

                // These steps net out to the page center when the left column (or top row) fits in
                // half the page with a margin to spare, and otherwise to the margin plus that
                // column width. Example: on an 800-wide canvas with left widths 300 and 500 and
                // right width 200, 400 - 500 is below 16, so the split lands at 16 + 500 = 516.
                int nCenterOffsetX = Math.Max(nPageW / 2 - Math.Max(rcImage0.Width, rcImage2.Width), HorizontalMargin);
                int nCenterOffsetY = Math.Max(nPageH / 2 - Math.Max(rcImage0.Height, rcImage1.Height), VerticalMargin);
                nCenterOffsetX = nCenterOffsetX - ((nPageW / 2) - (Math.Max(rcImage0.Width, rcImage2.Width)));
                nCenterOffsetY = nCenterOffsetY - ((nPageH / 2) - (Math.Max(rcImage0.Height, rcImage1.Height)));

                nCenterOffsetX += nPageW / 2;
                nCenterOffsetY += nPageH / 2;

                // Left-column images end at the split and right-column images start at it, so both
                // columns hug the center line; left images are clamped at the margin.
                rcImage0.X = Math.Max(nCenterOffsetX - rcImage0.Width, HorizontalMargin);
                rcImage1.X = nCenterOffsetX;
                rcImage2.X = Math.Max(nCenterOffsetX - rcImage2.Width, HorizontalMargin);
                rcImage3.X = nCenterOffsetX;

                // Top-row images are centered in the band that ends at the split and is as tall as
                // the taller top image: with a 200-high band, a 100-high image spans split-150 to
                // split-50. They never go above the margin.
                rcImage0.Y = Math.Max(nCenterOffsetY - rcImage0.Height - (Math.Max(rcImage0.Height, rcImage1.Height) - rcImage0.Height) / 2, VerticalMargin);
                rcImage1.Y = Math.Max(nCenterOffsetY - rcImage1.Height - (Math.Max(rcImage0.Height, rcImage1.Height) - rcImage1.Height) / 2, VerticalMargin);
                // Bottom-row images are centered the same way in the band that starts at the
                // split.
                rcImage2.Y = nCenterOffsetY + (Math.Max(rcImage2.Height, rcImage3.Height) - rcImage2.Height) / 2;
                rcImage3.Y = nCenterOffsetY + (Math.Max(rcImage2.Height, rcImage3.Height) - rcImage3.Height) / 2;

                // Only the first slot of a page always exists, so it is written back here;
                // SetTotalSize writes back the other slots only when they were added.
                itemRectangles[nBasePage] = rcImage0;

                SetTotalSize(nBasePage, ref rcImage0, ref rcImage1, ref rcImage2, ref rcImage3);

                // 現在のページをレイアウトして位置を記録
                AddPageRange(nPageH);
            }
        }

        /// <summary>
        /// Stores the re-laid rectangles for the slots that exist after itemIndex, the first index
        /// of the page, and widens totalSize to cover them and slot 0.
        /// </summary>
        private void SetTotalSize(int itemIndex, ref Rectangle rcImage0, ref Rectangle rcImage1, ref Rectangle rcImage2, ref Rectangle rcImage3)
        {
            totalSize.Width = Math.Max(rcImage0.Right, totalSize.Width);
            totalSize.Height = Math.Max(totalSize.Height, rcImage0.Bottom);
            if (this.itemRectangles.Count > (itemIndex + 1))
            {
                this.itemRectangles[itemIndex + 1] = rcImage1;
                totalSize.Width = Math.Max(rcImage1.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage1.Bottom);
            }
            if (this.itemRectangles.Count > (itemIndex + 2))
            {
                this.itemRectangles[itemIndex + 2] = rcImage2;
                totalSize.Width = Math.Max(rcImage2.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage2.Bottom);
            }
            if (this.itemRectangles.Count > (itemIndex + 3))
            {
                this.itemRectangles[itemIndex + 3] = rcImage3;
                totalSize.Width = Math.Max(rcImage3.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage3.Bottom);
            }
        }

        /// <summary>
        /// Appends the range of the page just closed, starting where the previous range ends. A
        /// page that fits the canvas takes one scroll unit and a taller page takes one more unit
        /// per pixel of overflow. On a 600-high canvas, a 750-high page gets Range(top, top + 151),
        /// so scroll positions are page-based units, not layout pixels.
        /// </summary>
        private void AddPageRange(int cellHeight)
        {
            int nPageTop = 0;
            if (this.pageRanges.Count > 0)
            {
                nPageTop = this.pageRanges[this.pageRanges.Count - 1].Bottom;
            }

            if (cellHeight <= canvasInfo.CanvasSize.Height)
            {
                this.pageRanges.Add(new Range(nPageTop, nPageTop + 1));
            }
            else
            {
                this.pageRanges.Add(new Range(nPageTop, nPageTop + (cellHeight - canvasInfo.CanvasSize.Height) + 1));
            }
        }

        /// <summary>
        /// Moves even slots 3 pixels up and left and odd slots 6 pixels down and right, using the
        /// slot's column parity for both axes. The page re-layout in AddPageItem replaces these
        /// positions, and DrawPage applies its own shift through AdjustOffset.
        /// </summary>
        private static void AdjustPagePosition(int i, ref int nOffsetX, ref int nOffsetY)
        {
            if ((i % 2) == 0)
            {
                nOffsetX -= 3;
            }
            else
            {
                nOffsetX += 6;
            }

            if ((i % 2) == 0)
            {
                nOffsetY -= 3;
            }
            else
            {
                nOffsetY += 6;
            }
        }

        /// <summary>
        /// 表示対象のアイテム一覧ののインデックスを取得する
        /// </summary>
        /// <returns></returns>
        public int[] GetDisplayItemIndexList()
        {
            // With six items laid out, page 1 passes only the two-item test and yields {4, 5}.
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            if ((page * 4 + 4) <= itemRectangles.Count)
            {
                return new int[] { (page * 4), (page * 4) + 1, (page * 4) + 2, (page * 4) + 3 };
            }
            else if ((page * 4 + 3) <= itemRectangles.Count)
            {
                return new int[] { (page * 4), (page * 4) + 1, (page * 4) + 2 };
            }
            else if ((page * 4 + 2) <= itemRectangles.Count)
            {
                return new int[] { (page * 4), (page * 4) + 1 };
            }

            return new int[] { (page * 4) };
        }

        /// <summary>
        /// 指定したインデックスのアイテムを描画する
        /// </summary>
        /// <param name="g"></param>
        /// <param name="itemIndex"></param>
        /// <param name="imageDatabase"></param>
        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            Rectangle result = Rectangle.Empty;

            // Nothing is drawn outside known pages; items not on the current page also return
            // Rectangle.Empty.
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            if (page < 0 || page >= pageRanges.Count)
            {
                return Rectangle.Empty;
            }
            if (itemIndex >= (page * 4) && itemIndex < (page + 1) * 4)
            {
                Image img = imageDatabase.GetImage(itemIndex);

                // This is how far the view has scrolled into the current page; the page-relative
                // rectangle is shifted up by that amount.
                int nOffsetY = canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
                int nOffsetX = canvasInfo.HorizontalScrollPosition;

                AdjustOffset(itemIndex, ref nOffsetY, ref nOffsetX);

                if (null != img)
                {
                    result = itemRectangles[itemIndex];
                    result.Offset(-nOffsetX, -nOffsetY);

                    // The returned rectangle is in canvas coordinates, and it stays Empty when the
                    // database has no image for the index.
                    ImageRenderer.DrawImage(g, (Bitmap)img, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Slots 0 and 2 are drawn 3 pixels left and slots 1 and 3 6 pixels right; slots 0 and 1
        /// are drawn 3 pixels up and slots 2 and 3 6 pixels down.
        /// </summary>
        private static void AdjustOffset(int itemIndex, ref int nOffsetY, ref int nOffsetX)
        {
            if ((itemIndex % 4) == 0 || (itemIndex % 4) == 2)
            {
                nOffsetX += 3;
            }
            else
            {
                nOffsetX -= 6;
            }

            if ((itemIndex % 4) == 0 || (itemIndex % 4) == 1)
            {
                nOffsetY += 3;
            }
            else
            {
                nOffsetY -= 6;
            }
        }

        #endregion
    }
}
