using System;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// This interface define the page layout archtecture.
    /// Layout manager define pages, and returns the displayable position of the list
    /// considering its pages and provides method to draw image item.
    /// </summary>
    public interface IPageLayout
    {
        /// <summary>
        /// using index of database image item list. this method 
        /// returns current displayable item list as a integer array.
        /// </summary>
        /// <returns>an integer array of current layout condition</returns>
        int[] GetDisplayItemIndexList();

        /// <summary>
        /// add new page item to the list. 
        /// </summary>
        /// <param name="drawSize">size of item</param>
        /// <param name="isLastImage"></param>
        void AddPageItem (Size drawSize, bool isLastImage);

        /// <summary>
        /// Draws one item from the database and returns the rectangle it was drawn into.
        /// </summary>
        Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase);
        Size TotalSize { get; }
        int LayoutPageCount { get; }
        Rectangle GetItemRectangle(int index);
        /// <summary>
        /// GetPageRange maps a layout page to its items; FindPage maps a position back to a page.
        /// </summary>
        Range GetPageRange(int page);
        int FindPage(int position);
    } //end of IPageLayout
}
