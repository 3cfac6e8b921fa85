/*
 * Keeps page images as temporary PNG files keyed by an integer index, each owned by an ItemData
 * that deletes its file when disposed. Images come in through Save from a Bitmap, through Save
 * from an existing file, or through a writer from CreateWriteFactory. That writer streams lines
 * into a new temporary PNG and registers it on Dispose. CreateImage reads a stored PNG back at a
 * requested size, and Dispose deletes every stored file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Mivolix.PhotoScan.IO;
using Mivolix.Imaging.IO;
using Mivolix.Utility;

namespace DocumentCapture
{

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001")]
	internal class ImageStore : IDisposable
	{
		private readonly Dictionary<int, ItemData> items = new Dictionary<int, ItemData>();

		#region private class ItemData

		/// <summary>
		/// Both constructors ensure the file exists and is not empty. An empty file is deleted and
		/// InvalidOperationException is thrown.
		/// </summary>
		private class ItemData : IDisposable
		{
			public string FileName
			{
				get;
				private set;
			}

			public ItemData(Bitmap bmp)
			{
				string fileName = ProjectUtility.GetTempFileName(".png");
				ProjectUtility.SaveAsPng(bmp, fileName);

				this.FileName = fileName;
				if (File.Exists(fileName))
				{
					FileInfo info = new FileInfo(fileName);
					if (0 == info.Length)
					{
						File.Delete(fileName);
						throw new System.InvalidOperationException();
					}
				}
				else
				{
					throw new System.InvalidOperationException();
				}
			}
			/// <summary>
			/// The given file becomes owned by this entry. It is deleted if empty and again on
			/// Dispose.
			/// </summary>
			public ItemData(string fileName)
			{
				if (!File.Exists(fileName))
				{
					throw new System.InvalidOperationException();
				}
				FileInfo info = new FileInfo(fileName);
				if (0 == info.Length)
				{
					File.Delete(fileName);
					throw new System.InvalidOperationException();
				}

				this.FileName = fileName;
			}

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001", Justification = "That's Code has not problems.")]
			public void Dispose()
			{
				try
				{
					if (File.Exists(FileName))
					{
						File.Delete(FileName);
					}
				}
				catch
				{
				}
			}
		}
		#endregion private class ItemData

		/// <summary>
		/// Returns null when the index is absent or reading fails, because all exceptions are
		/// swallowed.
		/// </summary>
		public Bitmap CreateImage(int index, int size)
		{
			try
			{
				if (items.ContainsKey(index))
				{
					using (PngReader reader = new PngReader())
					{
						reader.Open(items[index].FileName);
						return reader.CreateBitmap(size);
					}
				}
			}
			catch
			{
			}

			return null;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063", Justification = "It must not have any problem.")]
		public void Dispose()
		{
			foreach (var item in items.Values)
			{
				item.Dispose();
			}
			items.Clear();
		}

		/// <summary>
		/// The new entry is created before an existing one is disposed and its file deleted; if
		/// creation fails, the old entry stays and the error goes on to the caller.
		/// </summary>
		internal void Save(int index, Bitmap bmp)
		{
			var item = new ItemData(bmp);
			if (items.ContainsKey(index))
			{
				items[index].Dispose();
				items.Remove(index);
			}
			items.Add(index, item);
		}

		/// <summary>
		/// Unlike the Bitmap overload, this disposes the old entry first. If the new file is
		/// rejected, the index is left empty and the error is swallowed.
		/// </summary>
		internal void Save(int index, string fileName)
		{
			try
			{
				if (items.ContainsKey(index))
				{
					items[index].Dispose();
					items.Remove(index);
				}
				var item = new ItemData(fileName);
				items.Add(index, item);
			}
			catch
			{
			}
		}

		internal string GetImageFile(int index)
		{
			if (items.ContainsKey(index))
			{
				return items[index].FileName;
			}
			// An absent index yields an empty string.
			return string.Empty;
		}

		/// <summary>
		/// Removes the entry without disposing it, so its file stays on disk.
		/// </summary>
		internal void DetachFile(int index)
		{
			if (items.ContainsKey(index))
			{
				items.Remove(index);
			}
		}
		internal IImageWriterFactory CreateWriteFactory(int index)
		{
			return new PngStoreWriterFactory(index, this);
		}

		private class PngStoreWriterFactory : IImageWriterFactory
		{
			private readonly ImageStore imageStore;
			private readonly int imageIndex;

			public PngStoreWriterFactory(int index, ImageStore store)
			{
				this.imageIndex = index;
				this.imageStore = store;
			}

			/// <summary>
			/// The fileName and format arguments are replaced. Output always goes to a new
			/// temporary 24-bit PNG, and horizontalDPI is used for both axes.
			/// </summary>
			public IImageWriter CreateFileWriter(string fileName, int width, int height,
				PixelFormat format, int horizontalDPI, int verticalDPI, Color[] palette)
			{
				var writer = new PngStoreWriterImpl(imageStore, imageIndex);
				//output palette not supported
				format = PixelFormat.Format24bppRgb;
				fileName = ProjectUtility.GetTempFileName(".png");
				//  dpiX must same as dpiY.
				writer.Open(fileName, width, height, horizontalDPI, format, palette);
				return writer;
			}

			private class PngStoreWriterImpl : IImageWriter
			{
				private PngWriter writer;
				private string fileName;
				private readonly ImageStore store;
				private readonly int imageIndex;
				private int lineIndex;

				public PngStoreWriterImpl(ImageStore imageStore, int index)
				{
					this.store = imageStore;
					this.imageIndex = index;
				}

				/// <summary>
				/// Reopening disposes the previous writer and resets the line count.
				/// </summary>
				public void Open(string fileName, int width, int height, int dpi, PixelFormat format, Color[] palette)
				{
					this.lineIndex = 0;
					this.fileName = fileName;
					if (null != writer)
					{
						this.writer.Dispose();
					}
					writer = new Mivolix.PhotoScan.IO.PngWriter();
					Dpi = dpi;
					writer.OpenStream(fileName, width, height, dpi, format, palette);
				}

				/// <summary>
				/// Returns false when no writer is open.
				/// </summary>
				public bool WriteLine(byte[] buffer)
				{
					if (null != writer)
					{
						lineIndex++;
						return writer.WriteLine(buffer);
					}
					else
					{
						return false;
					}
				}

				/// <summary>
				/// Three bytes per pixel, rounded up to a multiple of 4. For example, Width 5 gives
				/// 15 + 3 = 18, and masking with ~3 yields 16.
				/// </summary>
				public int Stride
				{
					get
					{
						//output format is always 24 bit
						return (3 * Width + 3) & ~3;
					}
				}

				public PixelFormat PixelFormat
				{
					get { return PixelFormat.Format24bppRgb; }
				}

				/// <summary>
				/// Width and Height read the inner writer, so they work only between Open and
				/// Dispose.
				/// </summary>
				public int Width
				{
					get { return writer.Width; }
				}

				public int Height
				{
					get { return writer.Height; }
				}

				public int Dpi
				{
					get;
					private set;
				}

				#region IDisposable メンバ

				public void Dispose()
				{
					// If the writer was never opened, height stays 0 and fileName is null, so
					// neither branch touches a file.
					int height = 0;
					if (null != writer)
					{
						height = writer.Height;
						writer.Dispose();
						writer = null;
					}
					// The file is stored only when at least Height lines were written; an
					// incomplete image is left unregistered and its file deleted.
					if (lineIndex >= height)
					{
						if (File.Exists(fileName))
						{
							// Save takes over the file, and clearing fileName means a second
							// Dispose finds no file to save or delete.
							this.store.Save(imageIndex, fileName);
							this.fileName = string.Empty;
						}
					}
					else if (File.Exists(fileName))
					{
						File.Delete(fileName);
					}
				}

				#endregion
			}
		}
	}
}
