using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using DocumentCapture;
using DocumentCaptureCore.Properties;
using Mivolix.Imaging.Filter;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Runs the job separation filter and the file name filter over every page and leaves what
    /// they find as page properties for FileEncodeManager: "IsSeparator" = true on a separator,
    /// the separator's barcode or OCR text as "Folder.Barcode.Text" / "Folder.OCR.Text", and the
    /// name filter's text as "File.Barcode.Text" / "File.OCR.Text", each also under keyword slot
    /// 00 ("File.Barcode00.Text" and so on).
    /// </summary>
    internal class JobSeparationFilterManager
    {
        private readonly InnerImageDB imageDb;

        /// <summary>
        /// Percent of the pages done.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public JobSeparationFilterManager(InnerImageDB imageDb)
        {
            this.imageDb = imageDb;
        }

        /// <summary>
        /// Either setting may be null. After the pages are done, each barcode or OCR setting whose
        /// ShowConfirmationDialog is set is shown through ui (when there is one): the separator's
        /// first, then the name filter's. Returns OK, or the first answer that is not OK.
        /// </summary>
        public DialogResult ProcessFilter(IImageFilterSetting separationSetting, IImageFilterSetting nameSetting, IRecognitionResultWindow ui)
        {
            IImageFilter separationFilter = separationSetting != null ? separationSetting.CreateFilter() : null;
            IImageFilter nameFilter = nameSetting != null ? nameSetting.CreateFilter() : null;
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                Bitmap image = imageDb.GetBitmap(i);
                string text = GetText(separationFilter, image);
                if (text != null)
                {
                    imageDb.SetImageProperty(i, "IsSeparator", true);
                    SetText(i, "Folder.", separationSetting, text);
                }
                text = GetText(nameFilter, image);
                if (text != null)
                {
                    SetText(i, "File.", nameSetting, text);
                }
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new ProgressChangedEventArgs((i + 1) * 100 / imageDb.ItemCount, null));
                }
            }

            DialogResult result = Confirm(ui, separationSetting, true);
            if (result == DialogResult.OK)
            {
                result = Confirm(ui, nameSetting, false);
            }
            return result;
        }

        private static string GetText(IImageFilter filter, Bitmap image)
        {
            if (filter == null || image == null)
            {
                return null;
            }
            filter.ProcessImage(image);
            IImageProperty property = filter.GetProperty(0);
            return property != null ? property.GetData("Text") as string : null;
        }

        /// <summary>
        /// Only barcode and OCR text names files and folders; the fixed page and blank page
        /// markers are not stored.
        /// </summary>
        private void SetText(int index, string prefix, IImageFilterSetting setting, string text)
        {
            string kind = GetKind(setting);
            if (kind != null)
            {
                imageDb.SetImageProperty(index, prefix + kind + ".Text", text);
                imageDb.SetImageProperty(index, prefix + kind + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text", text);
            }
        }

        private static string GetKind(IImageFilterSetting setting)
        {
            if (setting is BarcodeFilterSetting)
            {
                return "Barcode";
            }
            if (setting is OcrFilterSetting)
            {
                return "OCR";
            }
            return null;
        }

        private DialogResult Confirm(IRecognitionResultWindow ui, IImageFilterSetting setting, bool isSeparator)
        {
            bool show = false;
            if (setting is BarcodeFilterSetting)
            {
                show = ((BarcodeFilterSetting)setting).BarcodeSettings.ShowConfirmationDialog;
            }
            if (setting is OcrFilterSetting)
            {
                show = ((OcrFilterSetting)setting).OcrSettings.ShowConfirmationDialog;
            }
            if (ui == null || !show)
            {
                return DialogResult.OK;
            }
            return ui.ShowConfirmation(setting, imageDb, isSeparator);
        }

        /// <summary>
        /// Lists what the barcode or OCR setting read on each page ("Folder." texts of separators,
        /// or "File." texts) and asks OK or Cancel.
        /// </summary>
        public static DialogResult ShowFilterResultConfirmation(IWin32Window owner, IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
        {
            string kind = GetKind(setting);
            string key = (isSeparator ? "Folder." : "File.") + kind + ".Text";
            StringBuilder message = new StringBuilder();
            for (int i = 0; i < database.ItemCount; i++)
            {
                object text = database.GetImageProperty(i, key);
                message.AppendLine(string.Format(CultureInfo.CurrentCulture, "{0} {1}: {2}", Resources.Page_Label, i + 1, text ?? Resources.String_NoDetectionArea));
            }
            string title = setting is BarcodeFilterSetting ? Resources.Barcode_Detection_Title : Resources.OCR_Detection_Title;
            return MessageBox.Show(owner, message.ToString(), title, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }
    }
}
