using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using DocumentCapture;
using Mivolix.Action;
using Mivolix.Imaging.Filter;
using DocumentCaptureCore.Properties;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Provide some static methods those are used by DocumentCaptureCore.exe.
    /// Can not be used by any other farm of software.
    /// </summary>
    public class JobRunnerImpl
    {
        private const string DirectoryKey = "RelativeDir";

        /// <summary>
        /// Create item information that is passed to execute an Action.
        /// </summary>
        /// <param name="encodeManager"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static List<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting)
        {
            // One entry per file listed by the encode manager, in the same order; a file outside
            // the save folder gets no relative directory property.
            List<TargetFileInfo> info = new List<TargetFileInfo>();
            TargetFileInfo tmpInfo;
            foreach (string path in encodeManager.ResultFiles)
            {
                tmpInfo = new TargetFileInfo(path);
                if (setting != null)
                {
                    // The relative directory is what remains of the file's folder after the save
                    // folder and one separator. For example, save folder C:\Scans and file
                    // C:\Scans\A\B\x.pdf give "A\B".
                    // A trailing separator (a drive root such as C:\) is dropped, so the one
                    // separator skipped below is the one after the save folder.
                    string saveFolder = setting.GetSaveFolder().TrimEnd(Path.DirectorySeparatorChar);
                    string resultDir = Path.GetDirectoryName(path);
                    if (resultDir.StartsWith(saveFolder, StringComparison.Ordinal))
                    {
                        string relativeDir = String.Empty;
                        // When the file sits directly in the save folder, the lengths are equal
                        // and the property is left unset, not set to an empty string.
                        if (resultDir.Length > saveFolder.Length)
                        {
                            relativeDir = resultDir.Substring(saveFolder.Length + 1, resultDir.Length - saveFolder.Length - 1);
                        }
                        if (!String.IsNullOrEmpty(relativeDir))
                        {
                            tmpInfo.SetProperty(DirectoryKey, relativeDir);
                        }
                    }
                }
                info.Add(tmpInfo);
            }
            return info;
        }
        /// <summary>
        /// Scan documents from specified device as specified scan setting.
        /// Save image to specified folder as specified save setting.
        /// (All settings are written in specified project.)
        /// </summary>
        /// <param name="parentWindowHandle">Handle of window displays as parent of confirmation UI.</param>
        /// <param name="device">Information of device that scan documents.</param>
        /// <param name="projectInfo">Project that set scan setting, save setting, and so on.</param>
        /// <param name="fileNameRequiredDelegate">Handling of overwrite confirmation.</param>
        /// <param name="isSilent">Process as Scan To Folder</param>
        /// <returns>Process result value.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Prohibited to change interface.")]
        public static ProjectResultCode RunProject(
            IntPtr parentWindowHandle,
            DeviceInfo device,
            ProjectInfo projectInfo,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            bool isSilent)
        {
            List<string> result = null;
            ScanResult scanResult;

            // This must run before the project is saved below: it may turn off the scanner-side
            // blank page skip and rewrite the custom driver data. Detection is then done in
            // software on the returned images.
            BlankPageDetectionLevel blankPageSkip = UpdateScannerBlankPageSkip(projectInfo);

            // The temporary file name is not passed on; the project's own DeleteProjectFile in the
            // finally block is what cleans up after the scan, even when DoScan throws. It refuses
            // predefined projects, so their temporary copy stays.
            string projectPath = Path.GetTempFileName();
            projectInfo.Save(projectPath);
            try
            {
                result = DeviceRunner.DoScan(
                    parentWindowHandle,
                    device.DriverInfo.Name,
                    projectInfo.ScanSettingFile,
                    false,
                    projectInfo.ScanProfile.ShowConfirmation,
                    isSilent,
                    out scanResult);
            }
            finally
            {
                if (!projectInfo.Predefined)
                {
                    projectInfo.DeleteProjectFile();
                }
            }
            // A busy scanner is reported before the empty check, so callers can tell it apart from
            // a scan that returned no pages.
            if (scanResult == ScanResult.Busy)
            {
                return ProjectResultCode.ErrorScannerBusy;
            }
            if (result == null || result.Count == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }

            // A model id of zero means the device is not identified yet. It is looked up first in
            // the device info file, then in the registry. Registry failures are ignored, so the
            // device may stay at model zero.
            if (device.ModelId == 0)
            {
                IniDocument deviceList = new IniDocument();
                deviceList.Load(SpecialPath.DeviceInfoFile);

                // character code may be converted,
                DriverProperty driver = device.DriverInfo;
                device = DeviceInfo.Create(device.DriverInfo.Name, deviceList);
                if (device.ModelId == 0)
                {
                    try
                    {
                        device = DeviceInfo.CreateFromRegistry(driver.Name);
                        device.DriverInfo = driver;
                    }
                    catch
                    {
                    }
                }
            }

            ProjectResultCode resultCode = ProjectResultCode.Success;
            // In multi-stream mode, the driver returns the two streams interleaved. Even indexes
            // go to stream one and odd indexes to stream two, so 5 images give 3 and 2.
            if (projectInfo.ScanProfile.IsMultiStream)
            {
                List<string> stream1 = new List<string>();
                List<string> stream2 = new List<string>();

                for (int i = 0; i < result.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        stream1.Add(result[i]);
                    }
                    else
                    {
                        stream2.Add(result[i]);
                    }
                }

                using (InnerImageDB imageDb = new InnerImageDB(stream1))
                using (InnerImageDB imageDb2 = new InnerImageDB(stream2))
                {
                    // Set to backside image
                    if (IsDuplex(projectInfo.ScanProfile))
                    {
                        SetDuplexBackside(imageDb);
                        SetDuplexBackside(imageDb2);
                    }

                    // Blank page marking runs after the backside marking; both only set image
                    // properties, and job separation reads them later.
                    if (blankPageSkip != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPage(imageDb, blankPageSkip);
                        SetBlankPage(imageDb2, blankPageSkip);
                    }

                    // GetResultCode maps zero files from both streams to ErrorNoDocument.
                    resultCode = GetResultCode(ProcessDualFileStream(
                        device,
                        projectInfo,
                        progressCallback,
                        fileNameRequiredDelegate,
                        imageDb,
                        imageDb2));
                }
            }
            else
            {
                using (InnerImageDB imageDb = new InnerImageDB(result))
                {
                    // Set to backside image
                    if (IsDuplex(projectInfo.ScanProfile))
                    {
                        SetDuplexBackside(imageDb);
                    }

                    if (blankPageSkip != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPage(imageDb, blankPageSkip);
                    }

                    resultCode = GetResultCode(ProcessFileStream(
                        device,
                        projectInfo,
                        progressCallback,
                        fileNameRequiredDelegate,
                        imageDb));
                }
            }

            // Scan To Folder, and MFP not passed the ShowConfirmation option.
            if ((isSilent && projectInfo.ScanProfile.ShowConfirmation) && (resultCode == ProjectResultCode.Success))
            {
                return ProjectResultCode.ErrorIgnoreConfirmation;
            }
            return resultCode;
        }

        /// <summary>
        /// Returns the software detection level to apply, or Off. It changes the profile in place,
        /// so the project saved afterwards no longer asks the driver to skip blank pages.
        /// </summary>
        private static BlankPageDetectionLevel UpdateScannerBlankPageSkip(ProjectInfo projectInfo)
        {
            BlankPageDetectionLevel level = BlankPageDetectionLevel.Off;
            // The switch to software detection happens only when a save setting needs every page,
            // because of barcode or OCR naming or separation, or a blank page separator.
            if (projectInfo.ScanProfile.BlankPageSkip && ShouldDisableBlankPageSkip(projectInfo.ScanProfile))
            {
                level = BlankPageDetectionLevel.Low;
                // Without custom driver data the level stays Low; with it, the level comes from
                // that data, and the skip flag in it is cleared before the data is written back.
                if (projectInfo.ScanProfile.CustomDSData != null)
                {
                    IniDocument custom = new IniDocument();
                    custom.CreateFromString(projectInfo.ScanProfile.CustomDSData);
                    level = DocumentCapture.Scanner.MivolixScanProfile.GetBlankPageSkipLevel(custom);
                    DocumentCapture.Scanner.MivolixScanProfile.UpdateCustomDataBlankPageSkip(custom, false);
                    projectInfo.ScanProfile.CustomDSData = custom.ToString();
                }
                projectInfo.ScanProfile.BlankPageSkip = false;
            }
            return level;
        }

        /// <summary>
        /// True if either stream's save setting needs every page; a null save setting counts as not
        /// needing them.
        /// </summary>
        private static bool ShouldDisableBlankPageSkip(ScanSetting scanSetting)
        {
            bool needToDisable = false;
            if (scanSetting.SaveSettings != null)
            {
                needToDisable |= ShouldDisableBlankPageSkip(scanSetting.SaveSettings);
            }
            if (scanSetting.SaveSettings2 != null)
            {
                needToDisable |= ShouldDisableBlankPageSkip(scanSetting.SaveSettings2);
            }
            return needToDisable;
        }

        private static bool ShouldDisableBlankPageSkip(SaveSetting saveSetting)
        {
            int i;
            for (i = 0; i < saveSetting.FileNamingScheme.Count; i++)
            {
                if (saveSetting.FileNamingScheme.GetItem(i) is BarcodeCharacterNamingItem)
                {
                    return true;
                }
                if (saveSetting.FileNamingScheme.GetItem(i) is OcrCharacterNamingItem)
                {
                    return true;
                }
            }

            for (i = 0; i < saveSetting.JobSeparationSettings.FilterCount; i++)
            {
                // Document Capture Pro supported blank page detection and job separation
                if (saveSetting.JobSeparationSettings.GetItem(i) is BarcodeFilterSetting)
                {
                    return true;
                }
                if (saveSetting.JobSeparationSettings.GetItem(i) is OcrFilterSetting)
                {
                    return true;
                }
            }

            // The new instance only supplies the type id used to look up a blank page separator
            // filter among the job separation settings.
            BlankPageFilterSetting blankPage = new BlankPageFilterSetting();
            var blankPageSetting = saveSetting.JobSeparationSettings.GetItem(blankPage.TypeId);
            if (blankPageSetting != null)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Marks each image that the blank page filter flags with IsBlank = true. Images that fail
        /// to load or filter are left unmarked and the loop goes on.
        /// </summary>
        private static void SetBlankPage(InnerImageDB imageDb, BlankPageDetectionLevel detectionLevel)
        {
            var blankPage = new BlankPageFilterSetting() { DetectionLevel = detectionLevel };
            IImageFilter filter = blankPage.CreateFilter();
            if (filter == null)
            {
                return;
            }
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                try
                {
                    Bitmap image = imageDb.GetBitmap(i);
                    if (image != null)
                    {
                        filter.ProcessImage(image);
                        var property = filter.GetProperty(0);
                        // The filter signals a blank page through a "Text" data entry on its first
                        // property; the value itself is not inspected.
                        if (property != null && property.GetData("Text") != null)
                        {
                            imageDb.SetImageProperty(i, "IsBlank", true);
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Sets backside attribute into the even-numbered image.
        /// </summary>
        /// <param name="imageDb"></param>
        private static void SetDuplexBackside(IImageDatabase imageDb)
        {
            // If the number of images is odd, unexpected images were acquired.
            // Cannot determine the backside flag.
            if ((imageDb.ItemCount % 2) != 0)
            {
                return;
            }

            // Zero-based odd indexes, the second, fourth and so on, are backs. For 4 images,
            // indexes 1 and 3 are marked.
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                if ((i % 2) == 1)
                {
                    imageDb.SetImageProperty(i, "Duplex.Backside", true);
                }
            }
        }
        /// <summary>
        /// Check duplex mode.
        /// </summary>
        /// <param name="scanSetting"></param>
        /// <returns></returns>
        private static bool IsDuplex(ScanSetting scanSetting)
        {
            return scanSetting.DocumentSource == DocumentSource.DuplexADF;
        }

        /// <summary>
        /// Convert internal used code to external value.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private static ProjectResultCode GetResultCode(int code)
        {
            if (code == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }
            return ProjectResultCode.Success;
        }

        /// <summary>
        /// Perform scan, job separation, save, and action.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="projectPath"></param>
        /// <param name="progressCallback"></param>
        /// <param name="fileNameRequiredDelegate"></param>
        /// <param name="imageDb1"></param>
        /// <param name="imageDb2"></param>
        /// <returns></returns>
        private static int ProcessDualFileStream(
            DeviceInfo device,
            ProjectInfo pi,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            InnerImageDB imageDb1,
            InnerImageDB imageDb2)
        {
            FileEncodeManager encodeManager = null;

            // job separation

            ProgressChangedEventHandler preProcessHandler = null;
            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.PrefilterProgressChangedEvent;
            }
            IRecognitionResultWindow confirmationWindow = null;
            if (progressCallback != null)
            {
                confirmationWindow = progressCallback.ConfirmationUI;
            }
            DialogResult dialogResult;
            dialogResult = DoJobSeparation(pi.ScanProfile.SaveSettings, preProcessHandler, imageDb1, confirmationWindow);
            // Any result other than OK, including a cancelled confirmation window, aborts the
            // whole run before anything is saved.
            if (dialogResult != DialogResult.OK)
            {
                throw new OperationCanceledException();
            }
            dialogResult = DoJobSeparation(pi.ScanProfile.SaveSettings2, preProcessHandler, imageDb2, confirmationWindow);
            if (dialogResult != DialogResult.OK)
            {
                throw new OperationCanceledException();
            }

            // save images

            ProgressChangedEventHandler saveProgressHandler = null;
            if (progressCallback != null)
            {
                saveProgressHandler = progressCallback.SaveProgressChangedEvent;
            }
            // The files of both streams reach the action and the deletion below. Stream numbers 0
            // and 1 keep the registry keys of the two saves apart.
            encodeManager = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, saveProgressHandler, imageDb1, fileNameRequiredDelegate, 0);
            FileEncodeManager encodeManager2 = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings2, saveProgressHandler, imageDb2, fileNameRequiredDelegate, 1);

            List<TargetFileInfo> resultFileList = CreateTargetFileInfo(encodeManager, pi.ScanProfile.SaveSettings);
            resultFileList.AddRange(CreateTargetFileInfo(encodeManager2, pi.ScanProfile.SaveSettings2));

            // action

            ProgressChangedEventHandler actionProgressHandler = null;
            if (progressCallback != null)
            {
                actionProgressHandler = progressCallback.ActionProgressChangedEvent;
            }
            DoAction(device, pi, actionProgressHandler, resultFileList);

            // Files are deleted only after the action has run; a failed delete leaves the file in
            // place.
            if (pi.DeleteFileAfterSent)
            {
                foreach (IFileInfo info in resultFileList)
                {
                    try
                    {
                        File.Delete(info.FileName);
                    }
                    catch (Exception)
                    {
                        // Just to save temp files, delete function may be fail.
                        // At that time, just ignore.
                    }
                }
            }

            return resultFileList.Count;
        }

        /// <summary>
        /// Perform scan, job separation, save, and action.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="projectPath"></param>
        /// <param name="progressCallback"></param>
        /// <param name="fileNameRequiredDelegate"></param>
        /// <param name="imageDb"></param>
        /// <returns></returns>
        private static int ProcessFileStream(
            DeviceInfo device,
            ProjectInfo pi,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            InnerImageDB imageDb)
        {
            FileEncodeManager encodeManager = null;

            // job separation

            ProgressChangedEventHandler preProcessHandler = null;
            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.PrefilterProgressChangedEvent;
            }
            IRecognitionResultWindow confirmationWindow = null;
            if (progressCallback != null)
            {
                confirmationWindow = progressCallback.ConfirmationUI;
            }

            DialogResult dialogResult = DoJobSeparation(pi.ScanProfile.SaveSettings, preProcessHandler, imageDb, confirmationWindow);
            if (dialogResult != DialogResult.OK)
            {
                throw new OperationCanceledException();
            }

            // save images

            ProgressChangedEventHandler saveProgressHandler = null;
            if (progressCallback != null)
            {
                saveProgressHandler = progressCallback.SaveProgressChangedEvent;
            }
            encodeManager = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, saveProgressHandler, imageDb, fileNameRequiredDelegate, 0);

            List<TargetFileInfo> resultFileList = CreateTargetFileInfo(encodeManager, pi.ScanProfile.SaveSettings);

            // No files, while separator pages are set to be deleted, is reported as an image
            // processing error instead of ErrorNoDocument.
            if (resultFileList.Count == 0 && pi.ScanProfile.SaveSettings.JobSeparationSettings.UseJobSeparation
                 && pi.ScanProfile.SaveSettings.JobSeparationSettings.DeleteSeparatorPage)
            {
                throw new ActionException(Resources.Message_Error_ImageProcess);
            }

            // action

            ProgressChangedEventHandler actionProgressHandler = null;
            if (progressCallback != null)
            {
                actionProgressHandler = progressCallback.ActionProgressChangedEvent;
            }
            DoAction(device, pi, actionProgressHandler, resultFileList);

            if (pi.DeleteFileAfterSent)
            {
                foreach (IFileInfo info in resultFileList)
                {
                    try
                    {
                        File.Delete(info.FileName);
                    }
                    catch (Exception)
                    {
                        // Just to save temp files, delete function may be fail.
                        // At that time, just ignore.
                    }
                }
            }

            return resultFileList.Count;
        }

        /// <summary>
        /// Execute job separation.
        /// </summary>
        /// <param name="preProcessHandler"></param>
        /// <param name="actionProgressHandler"></param>
        /// <param name="imageDb"></param>
        /// <param name="encodeManager"></param>
        /// <returns></returns>
        private static DialogResult DoJobSeparation(
            SaveSetting saveSettings,
            ProgressChangedEventHandler preProcessHandler,
            InnerImageDB imageDb,
            IRecognitionResultWindow confirmationWindow)
        {
            JobSeparationFilterManager separationManager = new JobSeparationFilterManager(imageDb);
            IImageFilterSetting jobSeparation = null;
            IImageFilterSetting nameFilter = null;

            JobSeparationSetting jobSeparationSettings = saveSettings.JobSeparationSettings;
            // Only the first job separation filter is used, and only when separation is on.
            if (jobSeparationSettings.UseJobSeparation)
            {
                if (jobSeparationSettings.FilterCount > 0)
                {
                    jobSeparation = jobSeparationSettings.GetItem(0);
                }
            }

            // If several naming items are barcode or OCR, the last one wins; directory items never
            // supply the name filter.
            for (int index = 0; index < saveSettings.FileNamingScheme.Count; index++)
            {
                INamingSchemeItem item = saveSettings.FileNamingScheme.GetItem(index);
                if (!item.IsDirectory)
                {
                    if (item is BarcodeCharacterNamingItem)
                    {
                        nameFilter = new BarcodeFilterSetting()
                        {
                            BarcodeSettings = (item as BarcodeCharacterNamingItem).BarcodeSettings,
                        };
                    }
                    if (item is OcrCharacterNamingItem)
                    {
                        nameFilter = new OcrFilterSetting()
                        {
                            OcrSettings = (item as OcrCharacterNamingItem).OcrSettings,
                        };
                    }
                }
            }

            if (preProcessHandler != null)
            {
                separationManager.ProgressChanged += preProcessHandler;
            }

            return separationManager.ProcessFilter(jobSeparation, nameFilter, confirmationWindow);
        }

        /// <summary>
        /// Save image to specified directory as specified setting.
        /// </summary>
        /// <param name="saveSetting"></param>
        /// <param name="saveProgressHandler"></param>
        /// <param name="innerDb"></param>
        /// <param name="fileNameRequiredDelegate"></param>
        /// <param name="streamNumber"></param>
        /// <returns></returns>
        private static FileEncodeManager DoSave(
            int modelId,
            int projectId,
            SaveSetting saveSetting,
            ProgressChangedEventHandler saveProgressHandler,
            InnerImageDB innerDb,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            int streamNumber)
        {
            FileEncodeManager encodeManager = new FileEncodeManager();
            for (int i = 0; i < innerDb.ItemCount; i++)
            {
                encodeManager.AddSourceFile(innerDb.GetImageReader(i));
            }

            if (saveProgressHandler != null)
            {
                encodeManager.ProgressChanged += saveProgressHandler;
            }

            // The registry root is built from model, project and stream, so each stream keeps its
            // own saved naming state.
            encodeManager.SaveRegistryRoot = ProjectUtility.MakeSaveRegistryName(modelId, projectId, streamNumber);

            // Save errors are not rethrown. The IOException source tells which message to show,
            // and other exceptions are dropped; in both cases the caller sees only however many
            // files were written.
            try
            {
                encodeManager.Save(saveSetting, fileNameRequiredDelegate);
            }
            catch (IOException ex)
            {
                // This exception throws when printer driver could not create a file.
                // NOTE: Windows may display the error message "Not enough free disk space."
                if ("Disk Full".Equals(ex.Source))
                {
                    // Insufficient disk space to save the output file. Release the disk space and try again.
                    MessageBox.Show(Resources.Message_DiskSpaceNoEnough, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if ("Format Error".Equals(ex.Source))
                {
                    MessageBox.Show(Resources.Message_FileFormatLimitation, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                // Just ignore here.
                // Because, number of saved files is 0 if save failed.
                // So, the caller will return ProjectResultCode.ErrorNoDocument.
            }

            return encodeManager;
        }

        /// <summary>
        /// Execute action to files those are saved in specified temporary directory.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="projectPath"></param>
        /// <param name="actionProgressHandler"></param>
        /// <returns></returns>
        private static void DoAction(
            DeviceInfo device,
            ProjectInfo pi,
            ProgressChangedEventHandler actionProgressHandler,
            List<TargetFileInfo> targets)
        {
            // for DEBUG
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Action definitions are the .adi files in the extensions folder; the action store's
            // working location is the device's actions folder.
            ActionStore actionStore = new ActionStore(Directory.GetFiles(DocumentCapture.SpecialPath.ActionExtensionsDir, "*.adi"));
            string actionDir = Path.Combine(DocumentCapture.SpecialPath.GetDeviceDirectory(device), "actions");
            actionStore.Location = actionDir;

            ActionProject action = pi.Action;
            if (action != null)
            {
                IAction act = actionStore.CreateAction(action.TypeId, action.Uid);

                if (actionProgressHandler != null)
                {
                    // Progress zero is sent before the null check, so a handler can receive a null
                    // sender.
                    actionProgressHandler.Invoke(act, new ProgressChangedEventArgs(0, null));
                }

                if (act == null)
                {
                    // Application hung up frequently while testing.
                    //
                    // TestCase
                    // 1) Install MailPrinter4.1 or greater.
                    // 2) Install DocumentCapture.
                    // 3) Register project for MailPrinter4 at Action Setting window.
                    // 4) Sometime DocumentCapture stop when arrive end of scan.
                    //
                    // Investigation
                    // MailPrinter4 defines Custom GUID.
                    // Action management application can not handle custom GUID.
                    // At the time, ActionStore.CreateAction will return null.
                    throw new ActionException(Resources.Message_UnknownError);
                }
                // for DEBUG
                sw.Stop();

                if (act != null)
                {
                    SetupActionParameter(pi, act);

                    foreach (IFileInfo info in targets)
                    {
                        act.AddFile(info);
                    }
                    if (actionProgressHandler != null)
                    {
                        act.ProgressChanged += actionProgressHandler;
                    }

                    act.DoAction();
                }
            }
        }

        /// <summary>
        /// Setup specified parameter to specified action.
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="action"></param>
        private static void SetupActionParameter(ProjectInfo pi, IAction action)
        {
            // At first, store default save folder.
            string baseFolderPath = GetSaveFolderPath(pi);

            // At second, store settings those are stored in the project.
            // SetParameter is overwritable.
            // So, default parameter may be overwritten by project value.
            foreach (string key in pi.AttachedActionPropertyKeys)
            {
                try
                {
                    action.SetParameter(key, pi.GetAttachedActionProperty(key));
                }
                catch (Exception)
                {
                    // Just for safe.
                    // All action DLLs will return ship, but one DLL threw an Exception.
                }
            }

            // Finally, store information those can be calculated just now.
            try
            {
                action.SetParameter("BaseFolder", baseFolderPath);
            }
            catch (Exception)
            {
                // Just for safe.
                // All action DLLs will return ship, but one DLL threw an Exception.
            }
        }

        /// <summary>
        /// Calculate save folder path from project.
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        private static string GetSaveFolderPath(ProjectInfo pi)
        {
            string path = String.Empty;
            // Any index other than Custom or MyDocuments falls back to My Pictures.
            if (pi.ScanProfile.SaveSettings.TargetFolderIndex == TargetFolderIndex.Custom)
            {
                path = pi.ScanProfile.SaveSettings.TargetFolder;
            }
            else if (pi.ScanProfile.SaveSettings.TargetFolderIndex == TargetFolderIndex.MyDocuments)
            {
                path = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            else // No need to check Pictures(pi.ScanProfile.SaveSettings.TargetFolderIndex == 1)
            {
                path = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            }
            return path;
        }

        /// <summary>
        /// Execute specified action to specified image files.
        /// </summary>
        /// <param name="actionDir"></param>
        /// <param name="actionProject"></param>
        /// <param name="targets"></param>
        /// <param name="actionProgressChanged"></param>
        /// <returns></returns>
        public static void RunAction(
            string actionDir,
            ActionProject actionProject,
            IFileInfo[] targets,
            ProgressChangedEventHandler actionProgressChanged)
        {
            // for DEBUG
            Stopwatch sw = new Stopwatch();
            sw.Start();

            ActionStore actionStore = new ActionStore(Directory.GetFiles(DocumentCapture.SpecialPath.ActionExtensionsDir, "*.adi"));
            actionStore.Location = actionDir;

            if (actionProject != null)
            {
                if (actionProgressChanged != null)
                {
                    actionProgressChanged.Invoke(null, new ProgressChangedEventArgs(0, null));
                }

                IAction act = actionStore.CreateAction(actionProject.TypeId, actionProject.Uid);
                if (act == null)
                {
                    // Application hung up frequently while testing.
                    //
                    // TestCase
                    // 1) Install MailPrinter4.1 or greater.
                    // 2) Install DocumentCapture.
                    // 3) Register project for MailPrinter4 at Action Setting window.
                    // 4) Sometime DocumentCapture stop when arrive end of scan.
                    //
                    // Investigation
                    // MailPrinter4 defines Custom GUID.
                    // Action management application can not handle custom GUID.
                    // At the time, ActionStore.CreateAction will return null.
                    throw new ActionException(Resources.Message_UnknownError);
                }
                // for DEBUG
                sw.Stop();

                if (act != null)
                {
                    foreach (IFileInfo info in targets)
                    {
                        act.AddFile(info);
                    }
                    if (actionProgressChanged != null)
                    {
                        act.ProgressChanged += actionProgressChanged;
                    }
                    act.DoAction();
                }
            }
        }
    }
}
