/*
 * Serves a fixed list of image files by index, decoding at most one Bitmap at a time, and keeps a
 * per-index table of named properties seeded with each file's path under "FileName". Image, size
 * and resolution lookups all go through the same one-entry cache, so asking about a different
 * index replaces the cached Bitmap. Disposing releases that Bitmap and deletes every listed file
 * from disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DocumentCapture;
using Mivolix.Imaging.IO;

namespace DocumentCaptureCore
{
    internal sealed class InnerImageDB : IDisposable, DocumentCapture.IImageDatabase
    {
        Bitmap bmp;
        readonly List<string> files;
        readonly Dictionary<int, Dictionary<string, object>> propertiesDict = new Dictionary<int, Dictionary<string, object>>();
        int lastRequestedImageIndex = -1;

        public Bitmap GetBitmap(int i)
        {
            if (i < 0 || i >= files.Count) return null;

            // A Bitmap returned earlier is disposed once another index is requested, so callers
            // must not hold it across requests for other images.
            if (i != lastRequestedImageIndex || bmp == null)
            {
                lastRequestedImageIndex = i;
                if (bmp != null) bmp.Dispose();
                // Cleared first, so a load that throws leaves nothing cached for this index.
                bmp = null;
                bmp = new Bitmap(files[i]);
            }
            return bmp;
        }

        public IImageReader GetImageReader(int i)
        {
            if (i < 0 || i >= files.Count) return null;
            // Each call builds a new reader over this database and index; an out-of-range index
            // gives null.
            return new DocumentCapture.BitmapReader(this, i);
        }

        public IImageReader CreateImageReader(int imageIndex)
        {
            return GetImageReader(imageIndex);
        }

        public InnerImageDB(List<string> files)
        {
            // The list reference is kept as passed, and this instance deletes those files on
            // Dispose.
            this.files = files;
            for (int i = 0; i < this.files.Count; i++)
            {
                SetImageProperty(i, "FileName", this.files[i]); //元を尊重すれば、ここでいいはず
            }
        }


        public void Dispose()
        {
            if (bmp != null)
            {
                bmp.Dispose();
                bmp = null;
            }

            // The cached Bitmap is disposed first because GDI+ keeps the source file open while
            // the Bitmap lives.
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        public object GetImageProperty(int index, string keyword)
        {
            if (!propertiesDict.ContainsKey(index)) return null;
            if (propertiesDict[index].ContainsKey(keyword))
            {
                return propertiesDict[index][keyword];
            }
            return null;
        }

        public void SetImageProperty(int index, string keyword, object value)
        {
            if (!propertiesDict.ContainsKey(index))
            {
                propertiesDict[index] = new Dictionary<string, object>();
            }
            propertiesDict[index][keyword] = value;
        }

        public void ClearAllImageProperties()
        {
            // This also removes the FileName entries set in the constructor.
            propertiesDict.Clear();
        }

        public int ItemCount
        {
            get { return files.Count; }
        }

        public Image GetImage(int imageIndex)
        {
            return GetBitmap(imageIndex);
        }

        public Size GetImageSize(int imageIndex)
        {
            Image img = GetImage(imageIndex);
            if (img != null)
            {
                return img.Size;
            }
            else
            {
                // An out-of-range index gives Size.Empty here and 0 in the resolution getters.
                return Size.Empty;
            }
        }

        public float GetResolutionX(int imageIndex)
        {
            Image img = GetImage(imageIndex);
            if (img != null)
            {
                return img.HorizontalResolution;
            }
            else
            {
                return 0.0F;
            }
        }

        public float GetResolutionY(int imageIndex)
        {
            Image img = GetImage(imageIndex);
            if (img != null)
            {
                return img.VerticalResolution;
            }
            else
            {
                return 0.0F;
            }
        }
    }
}
