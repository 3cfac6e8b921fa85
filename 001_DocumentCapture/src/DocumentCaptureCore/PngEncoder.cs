using System;
using System.Collections.Generic;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using System.Drawing.Imaging;
using System.ComponentModel;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// For encoding PNG.
    /// </summary>
    class PngEncoder : IFileEncoder2
    {
        /// <summary>
        /// Readers are kept in the order added; that order is the index passed to the name
        /// generator.
        /// </summary>
        private readonly List<Mivolix.Imaging.IO.IImageReader> files = new List<Mivolix.Imaging.IO.IImageReader>();
        private bool cancelRequested = false;
        private readonly IImageWriterFactory writerFactory;
        
        /// <summary>
        /// Constructor of the PngEncoder class
        /// </summary>
        public PngEncoder(IImageWriterFactory factory)
        {
            writerFactory = factory;
        }

        /// <summary>
        /// Cancels the encoding process.
        /// </summary>
        public void Cancel()
        {
            cancelRequested = true;
        }

        /// <summary>
        /// An event which is invoked when progress of the encoding process.
        /// The EventArgs is the file name of just now encoded.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        ///  Saves added image(s) as specified settings.
        /// </summary>
        /// <param name="nameSource">
        /// An object who can generate image saving name. 
        /// This value will be passed to writer.
        /// </param>
        /// <param name="nameStore">
        /// An object who can store saved file name.
        /// </param>
        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            for (int i = 0; i < files.Count; i++)
            {
                // The name is generated before the cancel check, so the generator is called once
                // more for an index that is then not saved.
                string name = nameSource.CreateFileName(i);
                try
                {
                    if (cancelRequested)
                    {
                        break;
                    }
                    // An empty name means the page is not saved.
                    if (name.Length == 0)
                    {
                        continue;
                    }
                    IImageReader reader = files[i];
                    name = name + ".png";
                    using (IImageWriter writer = writerFactory.CreateFileWriter(name, reader.Width, reader.Height, reader.PixelFormat, reader.HorizontalResolution, reader.VerticalResolution, reader.Palette))
                    {
                        reader.SeekToBegin();
                        // The line buffer holds four bytes per pixel, which is enough for pixel
                        // formats up to 32 bits.
                        byte[] buffer = new byte[reader.Width * 4];
                        int height = reader.Height;
                        for (int line = 0; line < height; line++)
                        {
                            reader.ReadLine(buffer);
                            writer.WriteLine(buffer);
                        }
                    }

                    ProgressChangedEventHandler progressChanged = ProgressChanged;
                    if (progressChanged != null)
                    {
                        // Progress is reported after each file as the percent done with it: 25,
                        // 50, 75, 100 for four files. UserState is the written file name.
                        progressChanged.Invoke(null, new ProgressChangedEventArgs((i + 1) * 100 / files.Count, name));
                    }
                    // A file whose write throws is skipped, not recorded, and saving goes on with
                    // the next.
                    nameStore.AddFileName(name);                    
                }
                catch (Exception)
                {
                    // Just ignore at here.
                    // Some processes may create a file with specific name.
                }
            }
        }

        /// <summary>
        /// Set value which is related to saving specified key.
        /// This method doesn't support any keys now.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetEncoderProperty(string key, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds specified image to encoder.
        /// </summary>
        /// <param name="reader"></param>
        public void AddImage(IImageReader reader)
        {
            files.Add(reader);
        }

    }
}
