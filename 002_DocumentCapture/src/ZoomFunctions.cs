/*
 * Four page zoom strategies turn a view size, an image size and the page layout into the size at
 * which a page is drawn and a matching zoom ratio. Actual size scales by the ratio of screen to
 * image dpi times a set zoom. The fit modes take the page margins off the view, split it for
 * multi-page layouts, and then fit the page to the remaining area, to its height or to its width.
 * Each fit mode derives its ratio from the drawn width against the page's actual-size width.
 */
using System;
using System.Drawing;

namespace DocumentCapture {
    class ActualSizeZoom : IPageZoom {
        public const double ZoomEpsilon = 0.0001;
        
        double pageZoom = 1.0;
        public double PageZoom {
            get {
                return this.pageZoom;
            }
            set {
                // The zoom is clamped to 0.001 through 32, so setting 50 stores 32 and setting 0
                // stores 0.001.
                this.pageZoom = Math.Max(0.001, Math.Min(32.0, value));
            }
        }

        public ActualSizeZoom(double pageZoomRate)
        {
            this.PageZoom = pageZoomRate;
        }

        public ActualSizeZoom()
        {
            this.PageZoom = 1.0;
        }

        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            return PageZoom;
        }

        public System.Drawing.Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // With no valid image dpi, the pixel size is drawn unchanged whatever the zoom.
            if (imageInfo.DpiX <= 0 || imageInfo.DpiY <= 0) return imageInfo.Size;

            // A 1700-pixel-wide page at 200 dpi on a 96-dpi screen at zoom 1 draws 96*1700/200 =
            // 816 pixels wide; the result is truncated to whole pixels.
            float width = (float)((screenInfo.DpiX * imageInfo.Size.Width) * PageZoom / imageInfo.DpiX);
            float height = (float)((screenInfo.DpiY * imageInfo.Size.Height) * PageZoom / imageInfo.DpiY);
            return new System.Drawing.Size((int)width, (int)height);
        }
    }

    class PageFitZoom : IPageZoom {
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Without a valid image dpi the pixel size stands for the actual size, as in ActualSizeZoom.
            double actualWidth = imageInfo.DpiX <= 0 ? imageInfo.Size.Width : (screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX);
            
            System.Drawing.Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);

            // For example, an 816-pixel actual width fitted into 408 pixels gives a ratio of 0.5.
            return drawSize.Width / actualWidth;
        }

        public System.Drawing.Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            System.Drawing.Size viewSize = screenInfo.Size;
            System.Drawing.Size imageSize = imageInfo.Size;
            
            // The outer margin of 16 comes off each side, keeping at least one pixel, so an
            // 800-pixel view leaves 768.
            viewSize.Width = Math.Max(1, viewSize.Width - PagePresentationManager.PageItemMargin * 2);
            viewSize.Height = Math.Max(1, viewSize.Height - PagePresentationManager.PageItemMargin * 2);
            switch (pageViewStyle)
            {
                case PageViewStyle.TwoUp:
                case PageViewStyle.TwoUpContinuous:
                case PageViewStyle.FourUp:
                    // Side-by-side layouts share the width between two pages after the centre gap,
                    // so 768 becomes (768-6)/2 = 381.
                    viewSize.Width = (viewSize.Width - PagePresentationManager.PageCenterMargin) / 2;
                    break;
            }
            
            // Layouts stacked in two rows halve the height the same way, and FourUp halves both.
            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                viewSize.Height = (viewSize.Height - PagePresentationManager.PageCenterMargin) / 2;
            }

            double viewAspect = ((double)(viewSize.Height)) / ((double)(viewSize.Width));
            double pageAspect = ((double)(imageSize.Height)) / ((double)(imageSize.Width));
            
            // For a 381x568 area and a 1700x2200 page, the view aspect of 1.49 exceeds the page's
            // 1.29, so the width is filled and the height is 2200*381/1700 = 493.
            if (viewAspect > pageAspect)//表示画面のほうがタテ長なら、横幅いっぱいのサイズ
            {
                int height = imageSize.Height * viewSize.Width / imageSize.Width;
                return new System.Drawing.Size(viewSize.Width, height);
            }
            //else 表示画面のほうがヨコ長なら、縦幅いっぱいのサイズ
            int width = imageSize.Width * viewSize.Height / imageSize.Height;
            return new System.Drawing.Size(width, viewSize.Height);//結果的にイメージの短辺を切り捨てたサイズ
        }
    }

    class HeightFitZoom : IPageZoom
    {
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Without a valid image dpi the pixel size stands for the actual size, as in ActualSizeZoom.
            double actualWidth = imageInfo.DpiX <= 0 ? imageInfo.Size.Width : (screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX);

            System.Drawing.Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);

            return drawSize.Width / actualWidth;
        }

        public System.Drawing.Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            System.Drawing.Size viewSize = screenInfo.Size;
            System.Drawing.Size imageSize = imageInfo.Size;


            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                // Two rows share the height after both margins and the centre gap, and the width
                // follows the page's aspect; an 800-pixel view gives (800-32-6)/2 = 381 per row.
                int width = imageSize.Width * ((viewSize.Height - PagePresentationManager.PageItemMargin * 2 - PagePresentationManager.PageCenterMargin) / 2) / imageSize.Height;
                return new System.Drawing.Size(width, (viewSize.Height - PagePresentationManager.PageItemMargin * 2 - PagePresentationManager.PageCenterMargin) / 2);
            }

            // Otherwise the height after both margins is filled: an 800-pixel view and a 1700x2200
            // page give height 768 and width 1700*768/2200 = 593.
            int wid = imageSize.Width * (viewSize.Height - PagePresentationManager.PageItemMargin * 2) / imageSize.Height;

            return new System.Drawing.Size(wid, viewSize.Height - PagePresentationManager.PageItemMargin * 2);//結果的にイメージの短辺を切り捨てたサイズ
        }
    }

    class WidthFitZoom : IPageZoom
    {
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Without a valid image dpi the pixel size stands for the actual size, as in ActualSizeZoom.
            double actualWidth = imageInfo.DpiX <= 0 ? imageInfo.Size.Width : (screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX);

            System.Drawing.Size drawSize = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);

            return drawSize.Width / actualWidth;
        }

        public System.Drawing.Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            System.Drawing.Size viewSize = screenInfo.Size;
            System.Drawing.Size imageSize = imageInfo.Size;

            switch (pageViewStyle)
            {
                case PageViewStyle.SinglePage:
                case PageViewStyle.SinglePageContinuous:
                case PageViewStyle.VerticalTwoUp:
                    {
                        // Single-column layouts fill the width minus both margins and the centre
                        // gap: a 1000-pixel view leaves 962, and a 1700x2200 page gets height
                        // 2200*962/1700 = 1244.
                        int hei = imageSize.Height * (viewSize.Width - (PagePresentationManager.PageItemMargin * 2) - PagePresentationManager.PageCenterMargin) / imageSize.Width;
                        return new System.Drawing.Size(viewSize.Width - PagePresentationManager.PageCenterMargin - PagePresentationManager.PageItemMargin*2, hei);
                    }
            }

            switch (pageViewStyle)
            {
                case PageViewStyle.TwoUp:
                case PageViewStyle.TwoUpContinuous:
                case PageViewStyle.FourUp:
                    {
                        // Two-column layouts give each page half of that width.
                        int hei = imageSize.Height * (viewSize.Width - PagePresentationManager.PageCenterMargin - PagePresentationManager.PageItemMargin * 2) / 2 / imageSize.Width;
                        return new System.Drawing.Size((viewSize.Width - PagePresentationManager.PageCenterMargin - PagePresentationManager.PageItemMargin * 2) / 2, hei);
                    }
            }

            // Layouts not named above get Size.Empty, which gives a zoom ratio of 0 for a page of
            // non-zero width.
            return System.Drawing.Size.Empty;

        }
    }
}
