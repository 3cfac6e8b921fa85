using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// The pages of the main window, in page order. Each page has a backing file, a property bag
    /// with at least "Id" (Guid) and "FileName", a thumbnail and, once shown, a preview. A
    /// temporary file belongs to the database and is deleted when no page uses it any more; a
    /// user's file is never deleted. Every member may be called from any thread.
    /// </summary>
    public class ImageDatabase : IDisposable
    {
        const int ThumbnailSize = 176;

        readonly object sync = new object();
        readonly List<Page> pages = new List<Page>();
        IDbImageFactory imageFactory;
        IImageReaderFactory readerFactory;
        int cacheLocks;

        #region private class Page

        /// <summary>
        /// One page; also the <see cref="IImageFile"/> handed to the reader factory.
        /// </summary>
        private class Page : IImageFile
        {
            readonly object sync;

            public Page(object sync)
            {
                this.sync = sync;
                Properties = new Dictionary<string, object>();
            }

            public string FileName { get; set; }

            public int Frame { get; set; }

            public bool IsTemporary { get; set; }

            public Size Size { get; set; }

            public Dictionary<string, object> Properties { get; private set; }

            public IDbImage Preview { get; set; }

            public Image Thumbnail { get; set; }

            public object GetProperty(string keyword)
            {
                lock (sync)
                {
                    object value;
                    Properties.TryGetValue(keyword, out value);
                    return value;
                }
            }

            /// <summary>
            /// Thumbnails are never disposed here, only let go with their page: the UI thread may
            /// be drawing one.
            /// </summary>
            public void DropPreview()
            {
                if (Preview != null)
                {
                    Preview.Dispose();
                    Preview = null;
                }
            }
        }

        #endregion private class Page

        #region private class CacheLock

        /// <summary>
        /// While any lock is held, PurgeCache keeps the previews. Reading is never blocked.
        /// </summary>
        private class CacheLock : IImageDatabaseLock
        {
            readonly ImageDatabase owner;
            bool locked;

            public CacheLock(ImageDatabase owner)
            {
                this.owner = owner;
                Lock();
            }

            public void Lock()
            {
                if (!locked)
                {
                    Interlocked.Increment(ref owner.cacheLocks);
                    locked = true;
                }
            }

            public void Unlock()
            {
                if (locked)
                {
                    Interlocked.Decrement(ref owner.cacheLocks);
                    locked = false;
                }
            }

            public void Dispose()
            {
                Unlock();
            }
        }

        #endregion private class CacheLock

        public void SetImageFactory(IDbImageFactory factory)
        {
            imageFactory = factory;
        }

        public void SetReaderFactory(IImageReaderFactory factory)
        {
            readerFactory = factory;
        }

        public int ItemCount
        {
            get
            {
                lock (sync)
                {
                    return pages.Count;
                }
            }
        }

        /// <summary>
        /// Appends every frame of the file as a page. False when the file cannot be read; the
        /// file then stays the caller's.
        /// </summary>
        public bool AddImage(string file, bool isTemporary)
        {
            return InsertPages(-1, file, isTemporary);
        }

        /// <summary>
        /// The new pages go after index, so -1 puts them first. ImageLoader relies on this: it
        /// replaces a page by inserting after it and then removing it at the same index.
        /// </summary>
        public bool InsertImage(int index, string file, bool isTemporary)
        {
            return InsertPages(index + 1, file, isTemporary);
        }

        public void RemoveAt(int index)
        {
            lock (sync)
            {
                Page page = pages[index];
                pages.RemoveAt(index);
                page.DropPreview();
                DeleteUnusedFile(page.FileName, page.IsTemporary);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                Page[] removed = pages.ToArray();
                pages.Clear();
                foreach (Page page in removed)
                {
                    page.DropPreview();
                    DeleteUnusedFile(page.FileName, page.IsTemporary);
                }
            }
        }

        /// <summary>
        /// Null when the key is not set.
        /// </summary>
        public object GetImageProperty(int index, string key)
        {
            lock (sync)
            {
                return pages[index].GetProperty(key);
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when no page has the Id.
        /// </summary>
        public object GetImageProperty(Guid id, string key)
        {
            lock (sync)
            {
                return GetImageProperty(FindIndex(id), key);
            }
        }

        public void SetImageProperty(int index, string key, object value)
        {
            lock (sync)
            {
                pages[index].Properties[key] = value;
            }
        }

        /// <summary>
        /// The full pixel size, not the preview's.
        /// </summary>
        public Size GetImageSize(int index)
        {
            lock (sync)
            {
                return pages[index].Size;
            }
        }

        /// <summary>
        /// The preview, made on first use and kept until PurgeCache; null when it cannot be made.
        /// Callers do not dispose it.
        /// </summary>
        public Image GetImage(int index)
        {
            lock (sync)
            {
                Page page = pages[index];
                if (page.Preview == null)
                {
                    page.Preview = CreateDbImage(page.FileName, page.Frame);
                }
                return page.Preview != null ? page.Preview.Image : null;
            }
        }

        /// <summary>
        /// A thumbnail that fits in 176 x 176, drawn unscaled by the caller. It is made when the
        /// page is added or replaced, while its image is open anyway.
        /// </summary>
        public Image GetCachedThumbnail(int index)
        {
            lock (sync)
            {
                return pages[index].Thumbnail;
            }
        }

        /// <summary>
        /// Drops the previews, the large part of the cache. The small thumbnails stay, so painting
        /// after a purge need not decode every visible page again.
        /// </summary>
        public void PurgeCache()
        {
            lock (sync)
            {
                if (cacheLocks > 0)
                {
                    return;
                }
                foreach (Page page in pages)
                {
                    page.DropPreview();
                }
            }
        }

        /// <summary>
        /// Held by ImageLoader for a whole load; see <see cref="CacheLock"/>.
        /// </summary>
        public IDisposable CreateCacheLock()
        {
            return new CacheLock(this);
        }

        /// <summary>
        /// A full-resolution reader from the reader factory, or null. Its GetProperty reads the
        /// page's properties.
        /// </summary>
        public IImageReader CreateImageReader(int index)
        {
            Page page;
            lock (sync)
            {
                page = pages[index];
            }
            return readerFactory.Create(page);
        }

        /// <summary>
        /// Gives page id new content, keeping its properties and position. The old file is
        /// deleted if it was temporary; the new one belongs to the database when isTemporary.
        /// Throws NotSupportedException when the file cannot be read; the page is then unchanged.
        /// </summary>
        public void SetImage(Guid id, string file, bool isTemporary)
        {
            Size size;
            Image thumbnail;
            using (IDbImage image = CreateDbImage(file, 0))
            {
                if (image == null)
                {
                    throw new NotSupportedException(file);
                }
                size = image.Size;
                thumbnail = CreateThumbnail(image.Image);
            }

            lock (sync)
            {
                Page page = pages[FindIndex(id)];
                string oldFile = page.FileName;
                bool wasTemporary = page.IsTemporary;
                page.DropPreview();
                page.FileName = file;
                page.Frame = 0;
                page.IsTemporary = isTemporary;
                page.Size = size;
                page.Thumbnail = thumbnail;
                DeleteUnusedFile(oldFile, wasTemporary);
            }
        }

        /// <summary>
        /// -1 when no page has the Id.
        /// </summary>
        public int FindIndex(Guid id)
        {
            lock (sync)
            {
                return pages.FindIndex(p => id.Equals(p.GetProperty("Id")));
            }
        }

        /// <summary>
        /// Moves page sourceId so that it ends up at targetIndex, the index of the page it was
        /// dropped on. The only caller passes false for the flag, whose meaning is not known, so
        /// it is not used.
        /// </summary>
        public void MoveImage(int targetIndex, Guid sourceId, bool flag)
        {
            lock (sync)
            {
                int sourceIndex = FindIndex(sourceId);
                Page page = pages[sourceIndex];
                pages.RemoveAt(sourceIndex);
                pages.Insert(targetIndex, page);
            }
        }

        /// <summary>
        /// The page files in page order, as they are now (rotations included).
        /// </summary>
        public IEnumerable<string> GetFiles()
        {
            lock (sync)
            {
                return pages.ConvertAll(p => p.FileName);
            }
        }

        /// <summary>
        /// Removes every page and deletes the temporary files. Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Reads the file once, outside the lock, so painting is not held up by a load. Each
        /// frame gets its thumbnail now, while the image is open.
        /// </summary>
        private bool InsertPages(int position, string file, bool isTemporary)
        {
            List<Page> newPages = new List<Page>();
            using (IDbImage image = CreateDbImage(file, 0))
            {
                if (image == null)
                {
                    return false;
                }
                for (int frame = 0; frame < image.FrameCount; frame++)
                {
                    image.SelectActiveFrame(frame);
                    Page page = new Page(sync);
                    page.FileName = file;
                    page.Frame = frame;
                    page.IsTemporary = isTemporary;
                    page.Size = image.Size;
                    page.Thumbnail = CreateThumbnail(image.Image);
                    page.Properties["Id"] = Guid.NewGuid();
                    page.Properties["FileName"] = file;
                    newPages.Add(page);
                }
            }

            lock (sync)
            {
                pages.InsertRange(position < 0 ? pages.Count : position, newPages);
            }
            return true;
        }

        private IDbImage CreateDbImage(string file, int frame)
        {
            if (!imageFactory.CanCreate(file))
            {
                return null;
            }
            IDbImage image = imageFactory.CreateImage(file);
            if (image != null)
            {
                image.SelectActiveFrame(frame);
            }
            return image;
        }

        private static Image CreateThumbnail(Image image)
        {
            float scale = Math.Min((float)ThumbnailSize / image.Width, (float)ThumbnailSize / image.Height);
            Bitmap thumbnail = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            using (Graphics g = Graphics.FromImage(thumbnail))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
            }
            return thumbnail;
        }

        /// <summary>
        /// Deletes a temporary file once no page uses it; a file that will not go is left.
        /// </summary>
        private void DeleteUnusedFile(string file, bool isTemporary)
        {
            if (isTemporary && !pages.Exists(p => p.FileName == file))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
