using System;
using System.ComponentModel;
using System.Drawing;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// A filter run over the pages one by one; after ProcessImage its properties describe that page.
    /// </summary>
    public interface IImageFilter
    {
        Guid Id { get; }

        int PropertyCount { get; }

        event ProgressChangedEventHandler ProgressChanged;

        void ProcessImage(Bitmap bmp);

        /// <summary>
        /// Property <paramref name="index"/> of the page processed last.
        /// </summary>
        IImageProperty GetProperty(int index);

        void SetFilterProperty(string key, object value);

        void Cancel();
    }

    /// <summary>
    /// Data a filter found on a page; the key "Text" is not null when the page is a hit.
    /// </summary>
    public interface IImageProperty
    {
        object GetData(string keyName);
    }
}

namespace Mivolix.Imaging
{
}

namespace Mivolix.Utility
{
}
