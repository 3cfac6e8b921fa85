/*
 * Describes a one-dimensional span from Top to Bottom, and finds which span in a sorted list
 * contains a position, with Top inclusive and Bottom exclusive.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// 1次元上の範囲を定義します
    /// </summary>
    public class Range
    {
        /// <summary>
        /// 新しい Range クラスのインスタンスを初期化します
        /// </summary>
        /// <param name="top">範囲の始点</param>
        /// <param name="bottom">範囲の終点</param>
        public Range(int top, int bottom)
        {
            Top = top;
            Bottom = bottom;
        }

        /// <summary>
        /// 範囲の始点
        /// </summary>
        public int Top
        {
            get;
            protected set;
        }
        /// <summary>
        /// 範囲の終点
        /// </summary>
        public int Bottom
        {
            get;
            protected set;
        }

        /// <summary>
        /// 範囲のソート配列から、指定された位置にある値のインデックスを求めます。
        /// </summary>
        /// <param name="rangePosition">読み取り位置</param>
        /// <param name="pageRange">範囲のソート配列</param>
        /// <returns>インデックス番号</returns>
        public static int FindIndex(int rangePosition, List<Range> pageRange)
        {
            // A binary search runs for at most Count steps. If it misses, a linear scan tries
            // every range, and a position in no range gives the last index, or -1 for an empty
            // list.
            int fromIndex = 0;
            int toIndex = pageRange.Count - 1;

            for (int i = 0; i < pageRange.Count; ++i)
            {
                int index = (fromIndex + toIndex) / 2;
                
                // For ranges [0,100) and [100,200), position 100 matches the second, since Bottom
                // is exclusive.
                if (pageRange[index].Top <= rangePosition && pageRange[index].Bottom > rangePosition)
                {
                    return index;
                }
                // The bounds are clamped into the list, so the search stays inside it even when
                // the position lies before the first or after the last range.
                if (pageRange[index].Bottom > rangePosition)
                {
                    toIndex = Math.Max(0, index - 1);
                }
                else
                {
                    fromIndex = Math.Min(pageRange.Count - 1, index + 1);
                }
            }
            for (int i = 0; i < pageRange.Count; ++i)
            {
                if (pageRange[i].Top <= rangePosition && pageRange[i].Bottom > rangePosition)
                {
                    return i;
                }
            }
            return pageRange.Count - 1;
        }
    }
}
