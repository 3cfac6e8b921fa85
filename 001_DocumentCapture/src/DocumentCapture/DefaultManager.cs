/*
 * Supplies process-wide text-length limits for barcode and OCR results, read once from
 * "Defaults.ini" in the executing assembly's folder. Each static getter touches Instance first, so
 * the file is read before the value is returned.
 */
namespace DocumentCapture
{
    using System;
    using System.IO;
    using System.Reflection;

    internal class DefaultManager
    {
        /// <summary>
        /// Used as they stand when reading the defaults fails.
        /// </summary>
        private static int barcodeMaxLength = 30;
        private static int ocrMaxLength = 30;
        private static DefaultManager instance = null;

        public static int BarcodeMaxLength
        {
            get
            {
                DefaultManager dummy = Instance;      //Call the instance property, so that Instance is initialized
                return barcodeMaxLength;
            }
        }

        public static int OcrMaxLength
        {
            get
            {
                DefaultManager dummy = Instance;      //Call the instance property, so that Instance is initialized
                return ocrMaxLength;
            }
        }

        /// <summary>
        /// initialize
        /// </summary>
        private DefaultManager()
        {
            // Each limit is clamped to 30..1024, so 5 becomes 30, 2000 becomes 1024 and 100 stays
            // 100. A missing key gives 30.
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Defaults.ini");

            IniDocument body = new IniDocument();
            body.Load(fileName);

            // read barcode max length
            barcodeMaxLength = Math.Min(1024, Math.Max(30, body.GetValueAsInt("NameSettings", "BarcodeMaxLength", 30)));
            // read OCR max length
            ocrMaxLength = Math.Min(1024, Math.Max(30, body.GetValueAsInt("NameSettings", "OcrMaxLength", 30)));
        }

        public static DefaultManager Instance
        {
            get
            {
                try
                {
                    // Any exception during construction is swallowed and instance stays null. The
                    // next access tries again, and meanwhile the getters return the current static
                    // values.
                    if (instance == null)
                    {
                        instance = new DefaultManager();
                    }
                }
                catch
                {
                }

                return instance;
            }
        }

    }
}
