/*
 * Loads a batch of image files into an ImageDatabase on a background worker, adding, inserting or
 * replacing pages as FileLoadParam directs. LoadImages sorts the files and holds a cache lock for
 * the whole batch. It sends each file to DoAddImage, DoInsertImage or DoReplaceImage and reports
 * progress after each file. Thumbnails are fetched ahead while the database holds fewer than
 * MaxThumbnailCache items. Failed files are gathered in a FileLoadCompletionParam that becomes the
 * worker's result, and failed temporary files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using Mivolix.Imaging;
using Mivolix.PhotoScan.IO;

namespace DocumentCapture
{
	/// <summary>
	/// Operation defaults to Add. InsertPosition is read only by Insert and ReplaceItems only by
	/// Replace.
	/// </summary>
	internal sealed class FileLoadParam
	{
		public FileLoadParam()
		{
			this.Operation = FileLoadOperation.Add;
		}

		public FileLoadOperation Operation
		{
			get;
			set;
		}

		public string[] Files
		{
			get;
			set;
		}

		public bool IsTemporary
		{
			get;
			set;
		}

		public int InsertPosition
		{
			get;
			set;
		}
		
		public List<int> ReplaceItems
		{
			get;
			set;
		}
	}
	
	internal sealed class FileLoadCompletionParam
	{
		public List<System.Drawing.Image> Thumbnails
		{
			get;
			set;
		}
		public List<string> ErrorFiles
		{
			get;
			set;
		}
		public bool IsEncryptedPdf
		{
			get;
			set;
		}
	}

	/// <summary>
	/// 読み込まれた画像を、画像データベースに登録するクラスです。
	/// </summary>
	internal class ImageLoader
	{
		private readonly ImageDatabase imageDatabase;
		private readonly IImageNameProvider displayNameProvider;
		
		/// <summary>
		/// Thumbnails are fetched ahead only while the item count is below this value. It is a
		/// public static field, so any caller can change it.
		/// </summary>
		public static int MaxThumbnailCache = 256;

		public ImageLoader(ImageDatabase imageDb, IImageNameProvider displayNameProvider)
		{
			this.displayNameProvider = displayNameProvider;
			this.imageDatabase = imageDb;
		}

		/// <summary>
		/// On failure the file is recorded as an error, and a temporary file is deleted with any
		/// delete error ignored.
		/// </summary>
		private void DoInsertImage(int insertPosition, FileLoadCompletionParam completionResult, string file, bool isTemporary)
		{
			if (false == this.imageDatabase.InsertImage(insertPosition, file, isTemporary))
			{
				completionResult.ErrorFiles.Add(file);
				if (isTemporary)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
			}
			else if (this.imageDatabase.ItemCount < MaxThumbnailCache)
			{
				this.imageDatabase.GetCachedThumbnail(insertPosition);
			}
		}
		
		/// <summary>
		/// The new image is inserted after the target index (ImageDatabase.InsertImage), so the old
		/// item stays at that index and RemoveAt on the same index then drops the old one.
		/// </summary>
		private void DoReplaceImage(FileLoadParam param, FileLoadCompletionParam completionResult, int index, string file)
		{
			if (this.imageDatabase.InsertImage(param.ReplaceItems[index], file, param.IsTemporary))
			{
				if (this.imageDatabase.ItemCount < MaxThumbnailCache)
				{
					this.imageDatabase.GetCachedThumbnail(param.ReplaceItems[index]);
				}
				
				this.imageDatabase.RemoveAt(param.ReplaceItems[index]);
			}
			else
			{
				completionResult.ErrorFiles.Add(file);
				if (param.IsTemporary)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void DoAddImage(FileLoadParam param, FileLoadCompletionParam completionResult, string file)
		{
			// The count is taken before adding, so the range from index to ItemCount covers every
			// item this call appended, which can be more than one.
			int index = this.imageDatabase.ItemCount;

			if (false == this.imageDatabase.AddImage(file, param.IsTemporary))
			{
				completionResult.ErrorFiles.Add(file);
				if (param.IsTemporary)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception)
					{
					}
				}
			}
			else if (this.imageDatabase.ItemCount < MaxThumbnailCache)
			{
				for (int i = index; i < this.imageDatabase.ItemCount; ++i)
				{
					this.imageDatabase.GetCachedThumbnail(i);
				}
			}
			try
			{
				// Each page from a non-temporary file is named after the file's base name. For a
				// temporary file, only the first new item gets a fresh name.
				if (!param.IsTemporary)
				{
					for (int i = index; i < this.imageDatabase.ItemCount; i++)
					{
						this.imageDatabase.SetImageProperty(i, "DisplayName",
							this.displayNameProvider.Create(Path.GetFileNameWithoutExtension(file)));
					}
				}
				else
				{
					this.imageDatabase.SetImageProperty(index, "DisplayName",
						this.displayNameProvider.CreateNew(null));
				}
			}
			catch
			{
				//Image was already deleted or not loaded
			}
		}

		internal void LoadImages(FileLoadParam param, ReportProgressHandler reportProgress, DoWorkEventArgs e)
		{
			FileLoadCompletionParam completionResult = new FileLoadCompletionParam();
			using (this.imageDatabase.CreateCacheLock())
			{
				// The caller's array is sorted in place, so its order changes as well.
				Array.Sort(param.Files);
				completionResult.Thumbnails = new List<System.Drawing.Image>();
				completionResult.ErrorFiles = new List<string>();
				int count = 0;
				int insertedCount = 0;
				foreach (var file in param.Files)
				{
					try
					{
						switch (param.Operation)
						{
							case FileLoadOperation.Replace:
								// File k replaces page ReplaceItems[k]. Files beyond the length of
								// that list are inserted after the last listed index.
								if (count < param.ReplaceItems.Count)
								{
									this.DoReplaceImage(param, completionResult, count, file);
								}
								else
								{
									this.DoInsertImage(param.ReplaceItems[param.ReplaceItems.Count - 1], completionResult, file, param.IsTemporary);
								}
								break;
							case FileLoadOperation.Insert:
								// Each file goes after the pages inserted before it, so the sorted
								// order is kept.
								int itemCount = this.imageDatabase.ItemCount;
								// For example, with InsertPosition 3 the first file is inserted
								// after item 2. If it produces two pages, the next file is
								// inserted after item 4.
								this.DoInsertImage(param.InsertPosition - 1 + insertedCount, completionResult, file, param.IsTemporary);
								insertedCount += this.imageDatabase.ItemCount - itemCount;
								break;
							case FileLoadOperation.Add:
							default:
								this.DoAddImage(param, completionResult, file);
								break;
						}
					}
					catch (NotSupportedException)
					{
						completionResult.ErrorFiles.Add(file);
					}
					catch (CryptographicException)
					{
						// An encrypted PDF surfaces as a CryptographicException. IsEncryptedPdf
						// lets the caller tell this failure apart from others.
						completionResult.ErrorFiles.Add(file);
						completionResult.IsEncryptedPdf = true;
					}
					catch (Exception)
					{
						completionResult.ErrorFiles.Add(file);
					}

					// Cancellation is checked only after a file is done, so that file's pages stay
					// in the database.
					if (e.Cancel)
					{
						break;
					}

					if (reportProgress != null)
					{
						// The count is read before it is incremented. For example, 4 files report
						// 0, 25, 50 and 75, so 100 is never reported here.
						reportProgress.Invoke(count * 100 / param.Files.Length);
					}
					++count;
				}
			}
			// Result is set even when the batch was cancelled.
			e.Result = completionResult;
		}
	}
}
