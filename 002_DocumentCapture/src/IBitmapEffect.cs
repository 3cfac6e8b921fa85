using System;
using System.ComponentModel;
using System.Drawing;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// defines an image effect that can be applied to a bitmap or an image stream
    /// </summary>
    internal interface IBitmapEffect : IDisposable
    {
        /// <summary>
        /// get the effect name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// OnBeginProcess and OnEndProcess bracket the work on one image, identified by imageId.
        /// </summary>
        void OnBeginProcess(Guid imageId, EffectControl control);

        /// <summary>
        /// Bitmap overload works on an image in memory; the other streams from a reader into
        /// writers from the factory.
        /// </summary>
        Bitmap Process(Bitmap bmp);

        void Process(IImageReader reader, IImageWriterFactory factory);

        void OnEndProcess(Guid imageId, EffectControl control);

        EffectControl CreateControl();

        event EventHandler Update;

        event ProgressChangedEventHandler ProgressChanged;

        bool IsCompletionRequired { get; }
    } // end of interface IBitmapEffect
}
