/*
 * Draws a bitmap into a target rectangle on a Graphics, choosing among three strategies. DrawImage
 * sends images in one of the four formats CanRender accepts straight to a line-by-line scaler once
 * they pass the pixel threshold. Otherwise it tries GDI+: first a clipped source/destination pair
 * when the clip is smaller than the bitmap on both axes, then a plain scaled draw. If any GDI+
 * step throws, FallbackRender runs the line scaler instead, reading rows as 24 bpp when the format
 * is not directly supported. The line scaler fills one width-by-1 buffer bitmap per target row by
 * nearest-neighbour sampling, and it restores the Graphics smoothing and text hints afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;


namespace DocumentCapture
{
	/// <summary>
	/// 画像描画用のクラス
	/// </summary>
	internal static class ImageRenderer
	{
		/// <summary>
		/// 大きい画像の画素数
		/// </summary>
		private const int LargeImageSizeInPixels = 25000000;

		/// <summary>
		/// 特殊描画可能な色形式であるかを返す
		/// </summary>
		/// <param name="bmp">ビットマップ</param>
		/// <returns></returns>
		private static bool CanRender(Bitmap bmp)
		{
			// Only these four formats are scaled by copying raw bytes. Any other format stays on
			// the GDI+ path in DrawImage even when large, and in FallbackRender it is read row by
			// row as 24 bpp RGB.
			return bmp.PixelFormat == PixelFormat.Format24bppRgb || bmp.PixelFormat == PixelFormat.Format32bppRgb || bmp.PixelFormat == PixelFormat.Format32bppArgb || bmp.PixelFormat == PixelFormat.Format8bppIndexed;
		}

		/// <summary>
		/// 画像を描画する
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage)
		{
			// A null bitmap, such as a cast of a missing page image, draws nothing and raises
			// nothing.
			if (bmp == null)
			{
				return;
			}

			// Above 25,000,000 pixels a renderable format skips GDI+ entirely and is drawn line by
			// line at the target size. Width * Height is taken as a long, so a huge page does not
			// overflow the size check.
			if ((long)bmp.Width * bmp.Height > LargeImageSizeInPixels && CanRender(bmp))
			{
				// This path makes no GDI+ attempt and has no fallback; errors while reading or
				// drawing a row are swallowed inside the row renderer, row by row.
				rcImage = DrawWithCustomRender(g, bmp, rcImage);
				return;
			}

			// finished records whether a GDI+ draw completed. It stays false when any step in the
			// try below throws, which routes control to FallbackRender.
			bool finished = false;
			try
			{
				// Clipped drawing is tried only when the clip is both narrower and shorter than
				// the bitmap's pixel size. The clip size in Graphics units is compared with source
				// pixels, so for example an 800×600 clip with a 2480×3508 scan qualifies at any
				// zoom.
				RectangleF rect = g.ClipBounds;

				//表示部分が画像よりも小さくて画像が見切れる場合
				if (rect.Width < bmp.Width && g.ClipBounds.Height < bmp.Height)
				{

					// A failure in the clipped draw is swallowed so that the plain scaled draw
					// below still gets a chance.
					try
					{
						rcImage = DrawWithClipping(g, bmp, rcImage);
						finished = true;
					}
					catch
					{ }
				}
				//通常描画する
				if (!finished)
				{
					// The whole bitmap is scaled into rcImage by GDI+. If this throws, finished
					// stays false.
					g.DrawImage(bmp, rcImage);
				}
				finished = true;
			}
			catch (OutOfMemoryException)
			{
				//メモリ不足の時は処理を続けられないので飛ばす
			}
			catch
			{ }

			// Control reaches this point with finished false after any exception above,
			// OutOfMemoryException included, so every GDI+ failure is retried with the line
			// renderer. A failure there is swallowed, and the target keeps whatever was drawn so
			// far.
			try
			{
				if (!finished)
				{
					rcImage = FallbackRender(g, bmp, rcImage);
				}
			}
			catch (Exception)
			{ }
		}
			

		/// <summary>
		/// GDI+の制限を受けた部分を飛ばして描画する。
		/// </summary>
		private static Rectangle DrawWithClipping(Graphics g, Bitmap bmp, Rectangle rcImage)
		{
			//拡大率を求める
			double scale = (double)rcImage.Width / (double)bmp.Width;

			//画像の表示部分のサイズ
			double visibleWidth = Math.Min(bmp.Width, g.ClipBounds.Right / scale);
			// Visible size in source pixels is the clip's right and bottom edge divided by scale,
			// capped at the bitmap size. Example: rcImage 1000 wide for a 4000-pixel bitmap gives
			// scale 0.25, and a clip right edge of 800 yields min(4000, 3200) = 3200 source
			// columns.
			double visibleHeight = Math.Min(bmp.Height, g.ClipBounds.Bottom / scale);

			//表示オフセット
			float srcX = 0;
			float srcY = 0;

			if (rcImage.Left < 0)
			{
				// A target that starts left of the origin skips -Left / scale source columns. For
				// example, Left = -200 at scale 0.25 starts sampling at column 800.
				srcX = (float)(-rcImage.Left / scale);
			}

			if (rcImage.Top < 0)
			{
				// Same rule vertically: the rows scrolled above the top are dropped from the
				// source.
				srcY = (float)(-rcImage.Top / scale);
			}

			//クリップ部分の表示される元位置とサイズ
			RectangleF srcClip = new RectangleF(srcX, srcY, (float)visibleWidth, (float)visibleHeight);
			//クリップ部分が実際に表示される位置とサイズ
			RectangleF dstClip = new RectangleF((float)(srcX * scale), (float)(srcY * scale), (float)(visibleWidth * scale), (float)(visibleHeight * scale));

			//表示をオフセットする
			if (rcImage.Left > 0)
			{
				// For a positive Left, srcX is 0, so dstClip.X becomes exactly rcImage.Left. For
				// Left ≤ 0 the scrolled-off part has already been removed from the source, so
				// drawing starts at X = 0.
				dstClip.Offset(rcImage.Left, 0);
			}
			else
			{
				dstClip.X = 0;
			}
			if (rcImage.Top > 0)
			{
				// Same placement rule on the vertical axis.
				dstClip.Offset(0, rcImage.Top);
			}
			else
			{
				dstClip.Y = 0;
			}

			//画像を描画
			g.DrawImage(bmp, dstClip, srcClip, GraphicsUnit.Pixel);
			// rcImage is returned as received; only the drawn sub-rectangle was narrowed.
			return rcImage;
		}

		/// <summary>
		/// GDI+のエラーが発生した際に標準的な方法での描画に失敗した場合に、自作のレンダリングを再度利用するための関数
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		private static Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage)
		{
			// Supported formats scale with a row buffer in the source's own format. Any other
			// format goes through the 24 bpp path, where LockBits hands each row over already
			// converted to 24 bpp RGB.
			if (CanRender(bmp))
			{
				rcImage = DrawWithCustomRender(g, bmp, rcImage);
			}
			else
			{
				rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
			}
			return rcImage;
		}

		/// <summary>
		/// GDI+では描画することができない巨大な画像を描画する。
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <returns></returns>
		private static Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage)
		{
			//レンダリング設定を保存する
			System.Drawing.Drawing2D.SmoothingMode save_mode = g.SmoothingMode;
			System.Drawing.Text.TextRenderingHint save_text_hint = g.TextRenderingHint;

			// Smoothing and text hints are switched off while the rows are blitted, then put back
			// from the saved values below.
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

			//描画用バッファを確保し解放を保証する
			using (Bitmap destBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb))
			{
				// The buffer is one row of rcImage.Width pixels in 24 bpp. Render24bppBigImage
				// fills and draws it once per target row, and it is disposed when the using block
				// ends.
				rcImage = Render24bppBigImage(g, bmp, rcImage, destBmp);
			}

			//レンダリング設定を元に戻す
			g.SmoothingMode = save_mode;
			g.TextRenderingHint = save_text_hint;
			return rcImage;
		}

		/// <summary>
		/// GDI+では描画することができない巨大な画像を描画する。
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <returns></returns>
		private static Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage)
		{
			//レンダリング設定を保存する
			System.Drawing.Drawing2D.SmoothingMode save_mode = g.SmoothingMode;
			System.Drawing.Text.TextRenderingHint save_text_hint = g.TextRenderingHint;

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

			//描画用バッファを確保し解放を保証する
			using (Bitmap destBmp = new Bitmap(rcImage.Width, 1, bmp.PixelFormat))
			{
				// The row buffer has the source's pixel format, so RenderBigImage can copy bytes
				// without conversion. For 8 bpp indexed sources, the palette is copied onto it in
				// Render8bppBigImage.
				rcImage = RenderBigImage(g, bmp, rcImage, destBmp);
			}

			//レンダリング設定を元に戻す
			g.SmoothingMode = save_mode;
			g.TextRenderingHint = save_text_hint;
			return rcImage;
		}


		/// <summary>
		/// 巨大な画像を縮小して描画する
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <param name="destLineBmp">描画用バッファ</param>
		/// <returns></returns>
		private static Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
		{
			// Dispatch is by source format, and the three 32 bpp variants share the 4-byte copy. A
			// format not listed leaves the target undrawn and returns rcImage.
			switch (bmp.PixelFormat)
			{
				//24ビットカラー画像
				case PixelFormat.Format24bppRgb:
					rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
					break;
				//32ビットカラー画像
				case PixelFormat.Format32bppRgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppArgb:
					rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
					break;
				//8ビットインデックスカラー画像
				case PixelFormat.Format8bppIndexed:
					rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
					break;
			}
			return rcImage;
		}


		/// <summary>
		/// 8ビットインデックスカラー画像の巨大な画像を縮小して描画する
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <param name="destLineBmp">描画用バッファ</param>
		/// <returns></returns>
		private static Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
		{
			int width = rcImage.Width;
			int height = rcImage.Height;

			// The row buffers carry 4 spare bytes because Stride rounds the row up to a multiple
			// of 4 bytes. Example: Width 1001 gives stride 1004, which fits the 1005-byte buffer.
			byte[] buf = new byte[bmp.Width + 4];
			byte[] dstBuf = new byte[width + 4];

			ColorPalette cp = bmp.Palette;
			// The buffer gets the source palette so that copied index bytes map to the same
			// colours.
			destLineBmp.Palette = cp;

			//Y軸方向の描画処理
			for (int y = 0; y < height; y++)
			{
				BitmapData src = null;

				// The source row is chosen by nearest neighbour: target row y reads row y *
				// bmp.Height / height. For example, 10000 source rows into 500 target rows reads
				// rows 0, 20, 40 and so on.
				try
				{
					//1ライン分読み込む
					src = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);
					// The whole locked row, padding included, is copied into buf before sampling.
					System.Runtime.InteropServices.Marshal.Copy(src.Scan0, buf, 0, src.Stride);

					int i;
					for (i = 0; i < width; i++)
					{
						// Target column i reads source column i * (Width - 1) / width, so column 0
						// maps to 0. Example: Width 4000 into 500 target columns reads columns 0,
						// 7, 15 and so on.
						int srcX = i * (bmp.Width - 1) / width;
						dstBuf[i] = buf[srcX];
					}

					//1ライン描画する
					BitmapData data = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
					// The filled row is copied into the one-row buffer, which is unlocked before
					// DrawImage uses it.
					if (data != null)
					{
						System.Runtime.InteropServices.Marshal.Copy(dstBuf, 0, data.Scan0, data.Stride);
						destLineBmp.UnlockBits(data);
					}
					// The buffer is drawn 1:1 into target row rcImage.Y + y, so the loop paints
					// the whole target one line per pass.
					g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
				}
				catch (Exception)
				{
					//描画ファイルには一定の確率でエラーが発生する
				}

				//ビットマップ解放する
				if (src != null)
				{
					// The unlock sits outside the try so the source row is released even when
					// copying or drawing throws. src stays null when LockBits itself failed.
					bmp.UnlockBits(src);
				}
			}
			return rcImage;
		}


		/// <summary>
		/// 32ビットカラー画像の巨大な画像を縮小して描画する
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <param name="destLineBmp">描画用バッファ</param>
		/// <returns></returns>
		private static Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
		{
			int width = rcImage.Width;
			int height = rcImage.Height;

			// At 4 bytes per pixel the stride is exactly Width * 4, so the extra 4 bytes are only
			// slack.
			byte[] buf = new byte[bmp.Width * 4 + 4];
			byte[] dstBuf = new byte[width * 4 + 4];

			//Y軸方向の描画処理
			for (int y = 0; y < height; y++)
			{
				BitmapData src = null;

				try
				{
					//1ライン分読み込む
					src = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);
					System.Runtime.InteropServices.Marshal.Copy(src.Scan0, buf, 0, src.Stride);

					int i;
					for (i = 0; i < width; i++)
					{
						// Integer division happens before the multiply by 4, so the offset always
						// lands on a pixel boundary. All four channels, alpha included, are
						// copied.
						int srcX = i * (bmp.Width - 1) / width * 4;
						dstBuf[i * 4] = buf[srcX];
						dstBuf[i * 4 + 1] = buf[srcX + 1];
						dstBuf[i * 4 + 2] = buf[srcX + 2];
						dstBuf[i * 4 + 3] = buf[srcX + 3];
					}

					//1ライン描画する
					BitmapData data = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
					if (data != null)
					{
						System.Runtime.InteropServices.Marshal.Copy(dstBuf, 0, data.Scan0, data.Stride);
						destLineBmp.UnlockBits(data);
					}
					g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
				}
				catch (Exception)
				{
					//破損したTiffファイルが圧縮タグなしで大量の画素を持つと巨大なサイズのファイルとして扱われるためエラーが発生する可能性が出てくる。
				}

				//ビットマップ解放する
				if (src != null)
				{
					bmp.UnlockBits(src);
				}
			}
			return rcImage;
		}

		/// <summary>
		/// 24ビットカラー画像の巨大な画像を縮小して描画する
		/// </summary>
		/// <param name="g">グラフィクス</param>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="rcImage">描画先のサイズと座標</param>
		/// <param name="destLineBmp">描画用バッファ</param>
		/// <returns></returns>
		private static Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
		{
			int width = rcImage.Width;
			int height = rcImage.Height;

			// At 3 bytes per pixel the stride rounds Width * 3 up to a multiple of 4. Example:
			// Width 1001 gives 3003 bytes and stride 3004, within the 3007-byte buffer.
			byte[] buf = new byte[bmp.Width * 3 + 4];
			byte[] dstBuf = new byte[width * 3 + 4];

			//Y軸方向の描画処理
			for (int y = 0; y < height; y++)
			{
				BitmapData src = null;

				// Rows are always locked as 24 bpp RGB. This is what lets
				// DrawWithCustomRenderAs24bpp pass bitmaps of any format through this method.
				try
				{
					//1ライン分読み込む
					src = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
					System.Runtime.InteropServices.Marshal.Copy(src.Scan0, buf, 0, src.Stride);

					int i;
					for (i = 0; i < width; i++)
					{
						// Same column sampling as the other formats, scaled to 3-byte pixel
						// offsets.
						int srcX = i * (bmp.Width - 1) / width * 3;
						dstBuf[i * 3] = buf[srcX];
						dstBuf[i * 3 + 1] = buf[srcX + 1];
						dstBuf[i * 3 + 2] = buf[srcX + 2];
					}

					//1ライン描画する
					BitmapData data = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
					if (data != null)
					{
						System.Runtime.InteropServices.Marshal.Copy(dstBuf, 0, data.Scan0, data.Stride);
						destLineBmp.UnlockBits(data);
					}
					g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
				}
				catch (Exception)
				{
					//破損したTiffファイルが圧縮タグなしで大量の画素を持つと巨大なサイズのファイルとして扱われるためエラーが発生する可能性が出てくる。
				}

				//ビットマップ解放する
				if (src != null)
				{
					bmp.UnlockBits(src);
				}
			}
			return rcImage;
		}
	}
}
