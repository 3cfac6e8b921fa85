/*
 * Sets up a workspace for scanned pages. At construction it chooses a scanner device, and each
 * scan returns files that are checked for size and then loaded on a BackgroundWorker into the
 * form's ImageDatabase, which the thumbnail view reads through GetDatabase. Delete and rotate act
 * on the thumbnail selection and write results back into the database. Print runs an action from
 * the ActionStore over every database file. isDirty is set by a nonempty scan or an applied
 * rotation and cleared by a successful action; closing asks for confirmation only while it is set
 * and pages exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using DocumentCapture.Properties;
using System.Diagnostics;
using System.Globalization;
using DocumentCaptureCore;
using Mivolix.Action;

namespace DocumentCapture
{
	public partial class MainForm : Form, IRecognitionResultWindow, IImageDatabaseAccessor, IImageNameProvider
	{
		/// <summary>
		/// Type id that DoPrint passes to DoAction(Guid); if the action store has no manager for
		/// it, printing silently does nothing.
		/// </summary>
		const string PrintActionGuid = "4BC1135B-AFE0-483f-8B86-1F5DA1314D55";
		const string SaveRegistryRoot = "Software\\Mivolix\\Copy Utility\\CustomProjectFFFF";

		/// <summary>
		/// Limit on how many failed file names ShowCompletionError lists; with 12 failures, 10
		/// names are shown followed by "...".
		/// </summary>
		const int MaxItem = 10;

		private ProjectManager projectManager;

		private ActionStore actionDataStore;

		/// <summary>
		/// Held true only while a BusyLock is alive, that is, for the duration of a print or other
		/// action transfer.
		/// </summary>
		private bool isProcessingImage;
		/// <summary>
		/// Set when a scan returns at least one file or a rotation is applied to a nonempty
		/// selection; cleared only when an action run reports success. CanClose reads it.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// Created lazily by GetDefaultScheme and written back in OnFormClosed only if it was
		/// created during this session.
		/// </summary>
		FileNamingScheme defaultNameSetting;

		/// <summary>
		/// True while a file load runs on the worker or an action holds BusyLock.
		/// </summary>
		private bool IsFormBusy
		{
			get
			{
				return backgroundWorker1.IsBusy || this.isProcessingImage;
			}
		}

		/// <summary>
		/// OpenFileDialog filter made of description|pattern pairs; the first pair combines every
		/// supported extension.
		/// </summary>
		private readonly string FileFilter = Resources.String_AllSupportedFile + "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.png;" +
			"|JPEG|*.jpg;*.jpe;*.jpeg" +
			"|BITMAP|*.bmp;" +
			"|TIFF|*.tiff;*.tif" +
			"|PNG|*.png";

		/// <summary>
		/// Owned by the form and disposed in OnClosed and in the designer's Dispose.
		/// </summary>
		private readonly ImageDatabase imageDatabase = new ImageDatabase();

		/// <summary>
		/// The order matters: the database is wired before device selection, and settings are
		/// loaded before they are read for the last scanner and window size. Selection without a
		/// command-line device can throw OperationCanceledException out of this constructor when
		/// the user cancels.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();

			// Routes the view's delete request through DeleteSelectedItem, so the user is asked to
			// confirm.
			thumbnailView1.ItemDeleteRequested += new EventHandler(thumbnailView1_ItemDeleteRequested);

			this.InitializeIF();

			AppGlobalSettings.LoadFromXmlFile();

			// Every start begins with an empty temporary directory.
			MainForm.CleanUpTempFiles();

			this.Icon = Resources.CopyUtility;

			// When the command line names a device it is used without a dialog, and MainForm_Shown
			// then starts a scan immediately.
			if (CommandLine.SpecifiesDevice())
			{
				string device = CommandLine.FindDeviceName();
				this.LoadDeviceSettings(device);
			}
			else
			{
				this.LoadDeviceSettings();
			}

			InitializeUIStatus();

			ScreenManager.Create(this);
		}

		/// <summary>
		/// Deletes the temporary directory recursively and recreates it empty. Any failure, such as
		/// a locked file, is swallowed, so the directory may be left partly filled or may not
		/// exist.
		/// </summary>
		private static void CleanUpTempFiles()
		{
			try
			{
				string tempDir = ProjectUtility.GetTempDirectory();
				if (Directory.Exists(tempDir))
				{
					Directory.Delete(tempDir, true);
				}
				Directory.CreateDirectory(tempDir);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Gives the thumbnail view this form as its database accessor and sets both the image and
		/// reader factories of the database to PNG factories.
		/// </summary>
		private void InitializeIF()
		{
			thumbnailView1.SetImageDatabase(this);

			imageDatabase.SetImageFactory(new PngReaderFactory());
			imageDatabase.SetReaderFactory(new PngReaderFactory());
		}

		private void LoadDeviceSettings()
		{
			if (!DesignMode)
			{
				// The device dialog is offered again whenever selection throws
				// NotSupportedException, and shown when the chosen device cannot be used
				// (ArgumentException); a cancel throws OperationCanceledException, which leaves
				// this method and stops construction.
				bool mustShowSelector = false;
				while (true)
				{
					try
					{
						// SelectDevice itself catches InvalidOperationException and returns
						// Cancel, so that case also ends construction here.
						if (this.SelectDevice(mustShowSelector) != DialogResult.OK)
						{
							throw new OperationCanceledException();
						}
					}
					catch (NotSupportedException)
					{
						// Retries with mustShowSelector unchanged.
						continue;
					}
					catch (ArgumentException)
					{
						mustShowSelector = true;
						continue;
					}
					break;
				}

				// Runs only once a device has been accepted.
				InitializeAction();
			}
		}

		/// <summary>
		/// Used when the command line names a device. On failure projectManager stays null, and the
		/// first scan then calls SelectDevice(false) to ask for one.
		/// </summary>
		private void LoadDeviceSettings(string device)
		{
			if (!DesignMode)
			{
				try
				{
					this.ChangeProjectManager(device);
				}
				catch (NotSupportedException)
				{
				}
				catch (ArgumentException)
				{
					// An unusable device is ignored; the scan then asks for a scanner.
				}

				InitializeAction();
			}
		}

		private void thumbnailView1_ItemDeleteRequested(object sender, EventArgs e)
		{
			this.DeleteSelectedItem();
		}

		/// <summary>
		/// Restores the saved size only when both dimensions are positive, so a zero width keeps
		/// the designer size. Maximized is applied after the size is set.
		/// </summary>
		private void InitializeUIStatus()
		{
			this.SuspendLayout();

			if (AppGlobalSettings.Instance.WindowWidth > 0 &&
				AppGlobalSettings.Instance.WindowHeight > 0)
			{
				this.Width = AppGlobalSettings.Instance.WindowWidth;
				this.Height = AppGlobalSettings.Instance.WindowHeight;
			}

			if (AppGlobalSettings.Instance.IsMaximized)
			{
				this.WindowState = FormWindowState.Maximized;
			}

			this.ResumeLayout();
		}

		/// <summary>
		/// Runs after the base handler. Any exception while saving settings or the naming scheme is
		/// swallowed, so closing never fails on a save.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			try
			{
				AppGlobalSettings.SaveToXmlFile();

				if (this.defaultNameSetting != null)
				{
					defaultNameSetting.Save(GetDefaultNameSettingPath());
				}
			}
			catch (Exception)
			{ }
		}

		private static string GetDefaultNameSettingPath()
		{
			return Path.Combine(SpecialPath.PhotoScanDataFolder, "defaultNameSetting.ini");
		}

		/// <summary>
		/// Builds the store from every *.adi file in the extensions folder and keeps its data in an
		/// "action" subfolder of the data folder. CreateDirectory also succeeds when that folder
		/// already exists.
		/// </summary>
		private void InitializeAction()
		{
			this.actionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
			string path = Path.Combine(SpecialPath.PhotoScanDataFolder, "action");
			Directory.CreateDirectory(path);
			this.actionDataStore.Location = path;
			this.actionDataStore.Load();
		}

		/// <summary>
		/// Does nothing if no manager is registered for typeId. BusyLock's Dispose clears
		/// isProcessingImage even when Transfer throws.
		/// </summary>
		private void DoAction(Guid typeId)
		{
			ActionManager am = this.actionDataStore.GetActionManager(typeId);
			if (am == null)
			{
				return;
			}

			using (new BusyLock(this))
			{
				Transfer(am);
			}
		}

		/// <summary>
		/// Returns without running anything when the database is empty, and clears isDirty only
		/// when the run returns true.
		/// </summary>
		private void Transfer(ActionManager am)
		{
			List<TargetFileInfo> files = GetTargetFileList(am);
			if (files == null || files.Count == 0)
			{
				return;
			}

			if (DoAction(am, files))
			{
				// 再取り込みフラグをクリア
				isDirty = false;
			}
		}

		/// <summary>
		/// Creates an IAction for each project of the manager and preselects the first; a runner
		/// that does not implement SelectedAction throws NotImplementedException, which is ignored.
		/// It returns false when the runner is not a Control, when the settings dialog is not OK,
		/// or on OperationCanceledException. It returns true when OK is pressed with no action
		/// selected, and otherwise the result of the run. The runner is disposed on every path.
		/// </summary>
		private bool DoAction(ActionManager am, List<TargetFileInfo> files)
		{
			List<IAction> actions = new List<IAction>();
			foreach (ActionProject ap in am.Actions)
			{
				IAction action = this.actionDataStore.CreateAction(am.TypeId, ap.Uid);
				if (action != null)
				{
					actions.Add(action);
				}
			}
			IAction targetAction = null;
			if (actions.Count > 0)
			{
				targetAction = actions[0];
			}

			IActionRunnerUI actionRunnerUI = am.CreateRunnerForm();
			try
			{
				if (targetAction != null && actionRunnerUI != null)
				{
					try
					{
						actionRunnerUI.SelectedAction = targetAction;
					}
					catch (NotImplementedException)
					{
					}
				}
				if (actionRunnerUI as Control != null)
				{
					if (actionRunnerUI.ShowSetting(this) == DialogResult.OK)
					{
						try
						{
							if (actionRunnerUI.SelectedAction != null)
							{
								// The chosen action is stored before it runs, so the selection
								// persists even if the run fails.
								this.actionDataStore.Update(am.TypeId, new IAction[] { actionRunnerUI.SelectedAction });
								return this.DoAction(am, actionRunnerUI.SelectedAction,files.ToArray() );
							}
						}
						catch (OperationCanceledException)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			finally
			{
				if (actionRunnerUI != null)
				{
					actionRunnerUI.Dispose();
				}
			}
			return true;
		}

		/// <summary>
		/// Produces one TargetFileInfo per database file, in database order.
		/// </summary>
		private List<TargetFileInfo> GetTargetFileList(ActionManager am)
		{
			List<TargetFileInfo> list = new List<TargetFileInfo>();
			foreach (string filename in imageDatabase.GetFiles())
			{
				list.Add(new TargetFileInfo(filename));
			}

			return list;
		}

		/// <summary>
		/// Adds every file and then runs the action. An ActionException is shown as a warning and
		/// yields false; other exceptions propagate to the caller.
		/// </summary>
		private bool DoAction(ActionManager am, IAction action, TargetFileInfo[] files)
		{
			foreach (TargetFileInfo file in files)
			{
				action.AddFile(file);
			}

			bool bRet = true;
			try
			{
				action.DoAction();
			}
			catch (ActionException ex)
			{
				// ユーザに通知
				MessageBox.Show(this, ex.Message, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				bRet = false;
			}

			return bRet;
		}

		protected override void OnClosed(EventArgs e)
		{
			imageDatabase.Dispose();

			base.OnClosed(e);
		}

		/// <summary>
		/// addImage is forced to true, so the chosen files are always appended and never replace
		/// existing pages. They load as non-temporary files through the worker.
		/// </summary>
		private void LoadFiles(bool addImage)
		{
			addImage = true;

			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Filter = FileFilter;
				openFileDialog.Multiselect = true;

				if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					if (!addImage)
					{
						this.imageDatabase.Clear();
					}

					FileLoadParam param = new FileLoadParam();
					param.IsTemporary = false;
					param.Files = openFileDialog.FileNames;
					this.StartWorker(param);
				}
			}
		}

		/// <summary>
		/// Print is enabled only when at least one page exists and no load is running.
		/// </summary>
		private void UpdateToolBar()
		{
			bool hasPage = (this.imageDatabase.ItemCount > 0);
			if (backgroundWorker1.IsBusy)
			{
				hasPage = false;
			}

			printToolStripButton.Enabled = hasPage;
			printToolStripMenuItem.Enabled = hasPage;
		}

		/// <summary>
		/// Runs on the worker thread. The loader reports through ReportProgress, which raises
		/// ProgressChanged on the UI thread, and gets the DoWorkEventArgs so it can set the result
		/// or cancellation.
		/// </summary>
		void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			FileLoadParam param = (FileLoadParam)e.Argument;
			ImageLoader loader = new ImageLoader(this.imageDatabase, this);

			loader.LoadImages(param, backgroundWorker1.ReportProgress, e);
		}

		/// <summary>
		/// While the form closes the bar may already be disposed, so this update is skipped or its
		/// NullReferenceException is swallowed.
		/// </summary>
		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				if ( this.toolStripProgressBar1.IsDisposed == false )
				{
					this.toolStripProgressBar1.Value = e.ProgressPercentage;
				}
			}
			catch (NullReferenceException)
			{
			}
		}

		/// <summary>
		/// When the load was cancelled, result stays null, so no error dialog appears and the
		/// thumbnails are not rebuilt. The toolbar is updated here, after the worker has finished,
		/// so IsBusy no longer disables print.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			FileLoadCompletionParam result = null;

			if (!e.Cancelled)
			{
				result = (FileLoadCompletionParam)e.Result;
				CreateThumbnailList(false);
			}

			this.toolStripProgressBar1.Value = 0;
			this.toolStripProgressBar1.Visible = false;

			// フォーカスされているアイテムがない場合(インスタンス生成後の初回のみない)は先頭のアイテムを選択する。
			if (GetSelectedItems().Count == 0)
			{
				SelectItem(0);
			}

			UpdateToolBar();
			UpdateImageEditorUI();
			SetLoadingStateUI(false);
			toolStripStatusLabel1.Text = String.Empty;

			ShowCompletionError(result);

			UpdateItemSelectionStatus();
		}

        private void SelectItems(int[] items)
        {
            this.thumbnailView1.SelectItems(items);
        }

        /// <summary>
        /// -1 means no item and is ignored.
        /// </summary>
        private void SelectItem(int itemIndex)
        {
            if (itemIndex == -1)
            {
                return;
            }
            this.thumbnailView1.SelectItem(itemIndex);
        }

		/// <summary>
		/// While loading, this disables the scan button, the scan menu item and the whole tool
		/// strip, including the print button; false enables all three.
		/// </summary>
		private void SetLoadingStateUI(bool loading)
		{
			this.scanToolStripButton.Enabled = !loading;
			this.startScanToolStripMenuItem.Enabled = !loading;
			scanToolStrip.Enabled = !loading;
		}

		/// <summary>
		/// A lone PDF failure shows only the PDF message. Otherwise up to MaxItem names are joined,
		/// one per line, into {1} of the message with the total count as {0}; the PDF message
		/// follows when any listed name ends in .pdf in any letter case. PDFs beyond the first ten
		/// are not checked.
		/// </summary>
		private void ShowCompletionError(FileLoadCompletionParam completionResult)
		{
			if (completionResult != null && completionResult.ErrorFiles.Count > 0)
			{
				// 単一のpdfファイル読み込み時のエラー処理は、別メソッドで処理を行うこととする
				if (completionResult.ErrorFiles.Count == 1 &&
					String.Compare(Path.GetExtension(completionResult.ErrorFiles[0]), ".PDF", StringComparison.OrdinalIgnoreCase) == 0)
				{
					ShowPdfError(completionResult);
					return;
				}

				bool hasPdfFile = false;

				// The resource text stores line breaks as a literal backslash-n, which is turned
				// into real newlines here.
				string message = Resources.String_FileLoad2_Error.Replace("\\n", Environment.NewLine);
				string filename = String.Empty;
				int index = 0;
				foreach (string file in completionResult.ErrorFiles)
				{
					if (index >= MaxItem)
					{
						break;
					}
					hasPdfFile |= (String.Compare(Path.GetExtension(file), ".PDF", StringComparison.OrdinalIgnoreCase) == 0);

					filename += Environment.NewLine + Path.GetFileName(file);
					index++;
				}
				if (completionResult.ErrorFiles.Count > MaxItem)
				{
                    filename += Environment.NewLine + "...";
				}
				message = String.Format(CultureInfo.CurrentCulture, message, completionResult.ErrorFiles.Count, filename);

                MessageBox.Show(this, message, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                if (hasPdfFile)
                {
                	ShowPdfError(completionResult);
                }
			}
		}

		/// <summary>
		/// Chooses the encrypted-PDF message or the general PDF message from IsEncryptedPdf.
		/// </summary>
		private void ShowPdfError(FileLoadCompletionParam completionResult)
		{
			if (completionResult.IsEncryptedPdf)
			{
				MessageBox.Show(this, Resources.Message_SecurityPDFLoadError.Replace("\\n", Environment.NewLine), Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else
			{
				MessageBox.Show(this, Resources.Message_PDFLoadError.Replace("\\n", Environment.NewLine), Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Rebuilds every view item from the database and repaints the view.
		/// </summary>
		private void CreateThumbnailList(bool preserveScrollPosition)
		{
			this.thumbnailView1.BuildItems();
			this.thumbnailView1.Invalidate();
		}

		/// <summary>
		/// Tries DisplayName and falls back to the file name without its extension. Both lookups
		/// swallow exceptions, so the result is empty when neither is available.
		/// </summary>
		private String GetItemName(int i)
		{
			string name = String.Empty;

			try
			{
                name = (string)this.imageDatabase.GetImageProperty(i, "DisplayName");
            }
			catch
			{
			}

			try
			{
				// resotre original data
				if (String.IsNullOrEmpty(name))
				{
                    name = Path.GetFileNameWithoutExtension((string)this.imageDatabase.GetImageProperty(i, "FileName"));
				}
			}
			catch
			{
			}

			return name;
		}

		/// <summary>
		/// A running load is asked to cancel before confirmation, and that request stands even if
		/// the user then cancels the close. When the window is maximized or minimized,
		/// RestoreBounds is saved, so the stored size is always the normal-window size.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (backgroundWorker1.IsBusy)
			{
				backgroundWorker1.CancelAsync();
			}

			if (!CanClose())
			{
				DialogResult result = ConfirmBeforeClose();

				if (result == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
			}

		    AppGlobalSettings.Instance.IsMaximized = 
                this.WindowState == FormWindowState.Maximized;

            if (AppGlobalSettings.Instance.IsMaximized || 
                this.WindowState == FormWindowState.Minimized)
            {
                AppGlobalSettings.Instance.WindowWidth = this.RestoreBounds.Width;
                AppGlobalSettings.Instance.WindowHeight = this.RestoreBounds.Height;
            }
            else
            {
                AppGlobalSettings.Instance.WindowWidth = this.Width;
                AppGlobalSettings.Instance.WindowHeight = this.Height;      
            }
		}

		/// <summary>
		/// True when there are no pages or when nothing has changed since the last successful
		/// action.
		/// </summary>
		private bool CanClose()
		{
			if (this.imageDatabase.ItemCount == 0)
			{
				return true;
			}
			return !isDirty;
		}

		private DialogResult ConfirmBeforeClose()
		{
			return MessageBox.Show(this, Resources.Message_ExitCaution.Replace("\\n", Environment.NewLine), Resources.String_AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}

		/// <summary>
		/// Both scan commands append the results and show the scanner UI.
		/// </summary>
		private void DoScan()
		{
			LoadFromScanner(false, FileLoadOperation.Add, true);
		}

		private void scanToolStripButton_Click(object sender, EventArgs e)
		{
			this.DoScan();
		}

		private void startScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.DoScan();
		}

		private void selectScannerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				SelectDevice(true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Preselects the current device name or, without one, the last scanner used.
		/// mustShowSelector forces the dialog; otherwise it appears only when the selector asks for
		/// it. A dialog that ends without OK returns its own result. ArgumentException from
		/// ChangeProjectManager reaches the caller; InvalidOperationException is shown and yields
		/// Cancel.
		/// </summary>
		private DialogResult SelectDevice( bool mustShowSelector ) 
		{
			try
			{
				using (DeviceSelectorForm selector = new DeviceSelectorForm())
				{
					if (this.projectManager != null)
					{
                        selector.SelectedDevice = this.projectManager.Device.DriverInfo.Name;
					}
					else
					{
						selector.SelectedDevice = AppGlobalSettings.Instance.LastSelectedScanner;
					}

					bool shown = false;
					if (mustShowSelector)
					{
						if (selector.ShowDialog(this) != DialogResult.OK)
						{
							return selector.DialogResult;
						}
						shown = true;
					}

					if ( !shown && selector.ShouldShowSelector )
					{
						if (selector.ShowDialog(this) != DialogResult.OK)
						{
							return selector.DialogResult;
						}
					}

					this.ChangeProjectManager(selector.SelectedDevice);
					return DialogResult.OK;
				}
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show(ex.Message, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Throws ArgumentException when the device info is missing or its ModelId is 0. The
		/// last-scanner setting and projectManager are replaced only after both checks pass, so a
		/// failure keeps the previous manager.
		/// </summary>
		private void ChangeProjectManager(string device)
		{
			DeviceManager deviceManager = new DeviceManager();
			DeviceInfo deviceInfo = deviceManager.GetDeviceInfo(device);
			if (deviceInfo == null)
			{
				throw new ArgumentException("Cannot load device info", device);
			}
			if (deviceInfo.ModelId == 0)
			{
				throw new ArgumentException("Cannot load device info", device);
			}

            AppGlobalSettings.Instance.LastSelectedScanner = device;
            this.projectManager = new ProjectManager(deviceInfo);

			UpdateUIMode();
		}

		/// <summary>
		/// Scan commands are disabled for devices whose event type is Hopper.
		/// </summary>
		private void UpdateUIMode()
		{
			bool isPush = (this.projectManager.Device.EventType != ScannerEventType.Hopper);

			this.scanToolStripButton.Enabled = isPush;
			this.startScanToolStripMenuItem.Enabled = isPush;
		}

		private void UpdateItemSelectionStatus()
		{
			this.UpdatePageInfoStatus();
			this.UpdateImageEditorUI();
		}

		/// <summary>
		/// Recomputed each time the menu opens: delete and rotate need a selection and an idle
		/// worker.
		/// </summary>
		private void editToolStripMenuItem_DropDownOpening(object sender, System.EventArgs e)
		{
			bool hasSelection = this.HasImageSelection;
			if (backgroundWorker1.IsBusy)
			{
				hasSelection = false;
			}

			deleteToolStripMenuItem.Enabled = hasSelection;
			left90ToolStripMenuItem.Enabled = hasSelection;
			right90ToolStripMenuItem.Enabled = hasSelection;
		}

		/// <summary>
		/// Uses the same rule as the menu-opening handler, for updates after loads, selection
		/// changes and edits.
		/// </summary>
		private void UpdateImageEditorUI()
		{
			bool hasSelection = this.HasImageSelection;
			if (backgroundWorker1.IsBusy)
			{
				hasSelection = false;
			}

			deleteToolStripMenuItem.Enabled = hasSelection;
			left90ToolStripMenuItem.Enabled = hasSelection;
			right90ToolStripMenuItem.Enabled = hasSelection;
		}

		/// <summary>
		/// True as soon as the view yields one selected index.
		/// </summary>
		private bool HasImageSelection
		{
			get
			{
				bool hasSelection = false;
				foreach (int i in thumbnailView1.SelectedIndices)
				{
					hasSelection = true;
					break;
				}

				return hasSelection;
			}
		}

		/// <summary>
		/// Uses the first selected index and checks it against ItemCount, because the view and the
		/// database can differ in size during loads. It fills the status text from the item text,
		/// width and height; if a lookup fails the previous text stays.
		/// </summary>
		private void UpdatePageInfoStatus()
		{
			int itemIndex = -1;
			foreach (int i in thumbnailView1.SelectedIndices)
			{
				itemIndex = i;
				break;
			}

			if (itemIndex >= 0 && itemIndex < this.imageDatabase.ItemCount)
			{
				try
				{
					string name = thumbnailView1.GetItemText(itemIndex);

					Size size = this.imageDatabase.GetImageSize(itemIndex);
                    string info = String.Format(CultureInfo.CurrentCulture, Resources.String_ItemInfo,
                        name, size.Width.ToString(CultureInfo.CurrentCulture), size.Height.ToString(CultureInfo.CurrentCulture));

					pageInfoToolStripStatusLabel.Text = info;
				}
				// not correct image
				// Load file不良の時があります
				catch
				{
				}
			}
			else
			{
				pageInfoToolStripStatusLabel.Text = String.Empty;
			}
		}

		/// <summary>
		/// Asks for confirmation before checking the selection. The first index is taken before
		/// sorting, so focus returns to the position of the first item in selection order.
		/// </summary>
		private void DeleteSelectedItem()
		{
			if (MessageBox.Show(Resources.Message_DeleteCaution.Replace("\\n", Environment.NewLine), Resources.String_AppName,
				MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				return;
			}

			List<int> items = this.GetSelectedItems();
			if (items.Count == 0)
			{
				return;
			}

			int firstSelectedIndex = items[0];

			Guid[] ids = new Guid[items.Count];
			items.Sort();
			// Removing from the highest index down keeps lower indices valid: a selection of {5,
			// 2} sorts to [2, 5] and removes 5 and then 2.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				int itemIndex = items[i];

				// サムネイルリストのアイテムを削除
				thumbnailView1.DeleteItem(itemIndex);

				// DBのアイテムを削除
				Guid id = (Guid)imageDatabase.GetImageProperty(itemIndex, "Id");
				ids[i] = id;
				imageDatabase.RemoveAt(itemIndex);
			}

			// フォーカスを再設定
			SelectItem(firstSelectedIndex);

			this.thumbnailView1.Invalidate();
			UpdateToolBar();
			UpdateImageEditorUI();
		}

		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.DeleteSelectedItem();
		}

		/// <summary>
		/// Home and End scroll the form to the top or bottom of its auto-scroll area before normal
		/// key handling runs.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Home:
					this.SetToHomePosition();
					break;
				case Keys.End:
					this.SetToEndPosition();
					break;
			}
			base.OnKeyDown(e);
		}

		private void SetToEndPosition()
		{
			// The vertical scroll position is set from the content height.
			this.AutoScrollPosition = new Point(0, this.AutoScrollMinSize.Height);
		}

		private void SetToHomePosition()
		{
			this.AutoScrollPosition = new Point(0, 0);
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void versionInformationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (VersionDialog dialog = new VersionDialog())
			{
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// A request that arrives while a load is running is dropped, not queued. The UI updates
		/// run after RunWorkerAsync, so IsBusy is already true and print and edit become disabled.
		/// </summary>
		private void StartWorker(FileLoadParam param)
		{
			if (backgroundWorker1.IsBusy)
			{
				return;
			}

			imageDatabase.PurgeCache();

			this.toolStripStatusLabel1.Text = Resources.String_LoadingImage;
			this.toolStripProgressBar1.Visible = true;
			backgroundWorker1.RunWorkerAsync(param);
			System.Threading.Thread.Sleep(0);

			this.UpdateImageEditorUI();
			this.UpdateToolBar();

			SetLoadingStateUI(true);
		}

		/// <summary>
		/// Returns the DisplayName of the image with this id, or an empty string when it is missing
		/// or the lookup fails.
		/// </summary>
		private string GetItemName(Guid imageId)
		{
			try
			{
                object o = this.imageDatabase.GetImageProperty(imageId, "DisplayName");
				if (o != null)
				{
					return (string)o;
				}
			}
			catch
			{
			}

			return string.Empty;
		}

		/// <summary>
		/// Each collision restarts the scan from index 0 with the next suffix. If "scan" and
		/// "scan_001" both exist, "scan" becomes "scan_001", the rescan changes it to "scan_002",
		/// and a final clean pass returns it. The image with imageId is skipped, and an item whose
		/// lookup throws is passed over.
		/// </summary>
		private string CreateNewDisplayName(Guid imageId, string itemName)
		{
			int counter = 1;
			string name = itemName;

			// check duplicated name
			bool isFind = false;
			int i = 0;
			while (i < imageDatabase.ItemCount)
			{
				try
				{
					isFind = false;
					Guid loopId = (Guid)imageDatabase.GetImageProperty(i, "Id");
					if (loopId != imageId)
					{
						if (GetItemName(loopId) == name)
						{
							// The suffix has at least three digits, so counter 7 gives "_007" and
							// counter 1000 gives "_1000".
							name = itemName + "_" + counter.ToString("D3", CultureInfo.InvariantCulture);
							++counter;

							i = 0;
							isFind = true;
						}
					}
				}
				catch
				{
				}

				if (!isFind)
				{
					i++;
				}
			}

			return name;
		}

		/// <summary>
		/// The arguments are overridden to keep the data and append. With no device,
		/// SelectDevice(false) is tried and any exception swallowed; the scan stops if there is
		/// still no device. With showTwainUI false nothing happens.
		/// </summary>
		private void LoadFromScanner(bool shouldClearData, FileLoadOperation operation, bool showTwainUI)
		{
			shouldClearData = false;
			operation = FileLoadOperation.Add;

			if (projectManager == null)
			{
				try
				{
					this.SelectDevice(false);
				}
				catch (Exception)
				{
				}
			}
			if (projectManager == null)
			{
				return;
			}

			if (showTwainUI)
			{
				ScanWithTwainUI(shouldClearData, operation);
				this.Activate();
			}
		}

		/// <summary>
		/// The first scanned file that fails the size check deletes every file of this scan, so
		/// nothing from it is loaded.
		/// </summary>
		private void ScanWithTwainUI(bool shouldClearData, FileLoadOperation operation)
		{
			using (ScanProgressDialog progress = new ScanProgressDialog())
			{
				List<string> fileList = progress.StartScan(this, this.projectManager);
				foreach (string file in fileList)
				{
					if (!this.IsPermissibleSize(file))
					{
						MessageBox.Show(Resources.Message_ScanImageIsTooLarge.Replace("\\n", Environment.NewLine), Resources.String_AppName,
							MessageBoxButtons.OK, MessageBoxIcon.Hand);
						DeleteFiles(fileList);
						return;
					}
				}
				// 取得したデータの処理
				this.BringToForeground();
				this.ProcessScanData(shouldClearData, operation, fileList.ToArray());
				this.BringToForeground();
			}
		}

		/// <summary>
		/// Brings this window to the front with user32 SetForegroundWindow; where user32 is missing (Mono),
		/// Activate does it instead.
		/// </summary>
		private void BringToForeground()
		{
			try
			{
				UnsafeNativeMethods.SetForegroundWindow(this.Handle);
			}
			catch (EntryPointNotFoundException)
			{
				this.Activate();
			}
			catch (DllNotFoundException)
			{
				this.Activate();
			}
		}

		/// <summary>
		/// Best effort: a file that cannot be deleted is left and the loop continues.
		/// </summary>
		private void DeleteFiles(List<string> fileList)
		{
			foreach (string filename in fileList)
			{
				try
				{
					if (File.Exists(filename))
					{
						File.Delete(filename);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// New pages go in at the first selected index, if any, and are loaded as temporary files.
		/// isDirty is set as soon as files arrive, before the load finishes.
		/// </summary>
		private void ProcessScanData(bool shouldClearData, FileLoadOperation operation, string[] fileList)
		{
			if (shouldClearData)
			{
				this.imageDatabase.Clear();
			}

			if (fileList.Length > 0)
			{
				// 再取り込みフラグを設定
				this.isDirty = true;
			}

			FileLoadParam param = new FileLoadParam();
			param.IsTemporary = true;
			param.Operation = operation;
			if (GetSelectedItems().Count > 0)
			{
				param.InsertPosition = GetSelectedItems()[0];
			}

			param.ReplaceItems = new List<int>();

			param.Files = fileList;

			StartWorker(param);
		}

		private void deleteImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.DeleteSelectedItem();
		}

		private void addFromScannerToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			LoadFromScanner(false, FileLoadOperation.Add, true);
		}

		delegate DialogResult ShowConfirmationDelegate(IWin32Window window, IImageFilterSetting setting, IImageDatabase database, bool isSeparator);

		/// <summary>
		/// When called off the UI thread, Invoke runs the dialog on the UI thread and blocks until
		/// it returns.
		/// </summary>
		public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
		{
			if (this.InvokeRequired)
			{
				return (DialogResult)this.Invoke(new ShowConfirmationDelegate(JobSeparationFilterManager.ShowFilterResultConfirmation), this, setting, database, isSeparator);
			}
			else
			{
				return JobSeparationFilterManager.ShowFilterResultConfirmation(this, setting, database, isSeparator);
			}
		}

		private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowHelp(this, 0);
		}

		/// <summary>
		/// Indices come in the order the view enumerates them, which may be unsorted.
		/// </summary>
		private List<int> GetSelectedItems()
		{
			List<int> items = new List<int>();
			foreach (int i in thumbnailView1.SelectedIndices)
			{
				items.Add(i);
			}
			return items;
		}

		public ImageDatabase GetDatabase()
		{
			return this.imageDatabase;
		}

		private INamingSchemeItem GetDefaultDateTimeNameFormat()
		{
			return new DateTimeCharacterNamingItem(DateTime.Now, ProjectUtility.GetDefaultDateFormat());
		}

		/// <summary>
		/// Adds one to every counter item in the scheme so the next name uses the next number.
		/// </summary>
		private void AddCounter(FileNamingScheme scheme)
		{
			for (int i = 0; i < scheme.Count; ++i)
			{
				INamingSchemeItem item = scheme.GetItem(i);

				if (item is CounterCharacterNamingItem)
				{
					((CounterCharacterNamingItem)item).Counter 
					                     = ((CounterCharacterNamingItem)item).Counter  + 1;
				}
			}
		}

        #region IImageNameProvider メンバ

        /// <summary>
        /// 一時ページのベース名を生成して返します。
        /// </summary>
        /// <param name="baseName">
        /// 生成するファイル名の名前部分のベース文字列
        /// </param>
        /// <returns>ファイル名</returns>
		public string Create(string baseName)
		{
			// Guid.Empty matches no image to skip, so the name is compared against every page.
			return this.CreateNewDisplayName(Guid.Empty, baseName);
		}

        /// <summary>
        /// A null scheme means the default one. The name comes from the scheme's current text and
        /// is then deduplicated; afterwards the scheme's counters are advanced, so each call
        /// changes the scheme passed in.
        /// </summary>
        public string CreateNew(FileNamingScheme scheme)
        {
			if (scheme == null)
			{
				scheme = GetDefaultScheme();
			}

			string name = Create(scheme.ToString());
			AddCounter(scheme);
			return name;
        }
		#endregion

		/// <summary>
		/// Built once per session: loaded from the ini file when it exists, or otherwise made of
		/// "img", the current date-time and a counter. If loading throws, it is rebuilt with the
		/// same three items.
		/// </summary>
		private FileNamingScheme GetDefaultScheme()
		{
			if (this.defaultNameSetting == null)
			{
				defaultNameSetting = new FileNamingScheme();
				string filename = GetDefaultNameSettingPath();
				try
				{
					if (File.Exists(filename))
					{
						this.defaultNameSetting.Load(filename);
					}
					else
					{
						this.defaultNameSetting.Add(new FixedStringCharacterNamingItem("img", false));
						this.defaultNameSetting.Add(this.GetDefaultDateTimeNameFormat());
						this.defaultNameSetting.Add(new CounterCharacterNamingItem(3, 1));
					}
				}
				catch
				{
					System.Diagnostics.Debug.WriteLine("can't create m_scanNameSetting.ini");

					this.defaultNameSetting = new FileNamingScheme();
					this.defaultNameSetting.Add(new FixedStringCharacterNamingItem("img", false));
					this.defaultNameSetting.Add(this.GetDefaultDateTimeNameFormat());
					this.defaultNameSetting.Add(new CounterCharacterNamingItem(3, 1));
				}
			}

			return this.defaultNameSetting;
		}

		private void thumbnailView1_ItemSelectionChanged(object sender, EventArgs e)
		{
			this.UpdatePageInfoStatus();
			this.UpdateImageEditorUI();
		}

		private void thumbnailView1_DeleteSelectedItems(object sender, EventArgs e)
		{
			this.DeleteSelectedItem();
		}

		private void printToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoPrint();
		}

		private void printToolStripButton_Click(object sender, EventArgs e)
		{
			DoPrint();
		}

		private void DoPrint()
		{
			DoAction(new Guid(PrintActionGuid));
		}

		/// <summary>
		/// Same as the Rotate Left menu command.
		/// </summary>
		private void thumbnailView1_RotateLeftButtonClicked(object sender, EventArgs e)
		{
			using (RotationEffect effect = new RotationEffect())
			{
				effect.Angle = RotationEffectAngle.CounterClockwise;
				DoEffect(effect);
			}
		}

		/// <summary>
		/// Same as the Rotate Right menu command.
		/// </summary>
		private void thumbnailView1_RotateRightButtonClicked(object sender, EventArgs e)
		{
			using (RotationEffect effect = new RotationEffect())
			{
				effect.Angle = RotationEffectAngle.Clockwise;
				DoEffect(effect);
			}
		}

		/// <summary>
		/// The effect runs over the selection inside a busy dialog. Afterwards each changed
		/// thumbnail is cached again, the list is rebuilt and the sorted indices are reselected.
		/// The page set is marked dirty only when something was selected. The cursor is restored
		/// even if refreshing throws.
		/// </summary>
		private void DoEffect(IBitmapEffect effect)
		{
			PrepareEffect();
			using (BusyDialog dialog = new BusyDialog())
			{
				List<int> itemIndices = GetSelectedItems();
				
				dialog.DoTask(new DoEffectDelegate(DoEffect), itemIndices.ToArray(), effect, this);

				Cursor oldCursor = Cursor;

				try
				{
					Cursor = Cursors.WaitCursor;

					// キャッシュ更新
					foreach (int index in itemIndices)
					{
						CacheThumbnailImage(index);
					}
					
					// サムネイルリストを更新
					CreateThumbnailList(true);

					itemIndices.Sort();
					if (itemIndices.Count > 0)
					{
						SelectItems(itemIndices.ToArray());
						isDirty = true;
					}

					this.UpdateItemSelectionStatus();
				}
				finally
				{
					Cursor = oldCursor;
				}
			}
		}

		private void CacheThumbnailImage(int index)
		{
			imageDatabase.GetCachedThumbnail(index);
		}

		/// <summary>
		/// Purges the cache when private memory exceeds 128 MiB (134,217,728 bytes), or when the
		/// process query fails.
		/// </summary>
		private void PrepareEffect()
		{
			// 128MB を超えていればキャッシュを削除する
			ImageDatabase database = this.GetDatabase();
			try
			{
				Process process = Process.GetCurrentProcess();
				long privateMemory = process.PrivateMemorySize64;
				if (privateMemory > 128L * 1024L * 1024L)
				{
					database.PurgeCache();
				}
			}
			catch
			{
				database.PurgeCache();
			}
		}

		/// <summary>
		/// Each selected image goes into store slot i, and its output file is recorded under the
		/// database index. Progress runs from 25 to 100 in integer steps: with 4 items the first
		/// report is 1*75/4+25 = 43 and the last is 100. Results are applied only after every item
		/// succeeds; any exception shows its message and applies none.
		/// </summary>
		private void DoEffect(IBitmapEffect effect, int[] itemIndices, ProgressChangedEventHandler progressHandler)
		{
			using (new ProgressReporter(progressHandler))
			{
				try
				{
					ImageStore store = new ImageStore();

					// KeyはbitmapImage tokenではなく'Db'のKey
					Dictionary<int, string> fileDictionary = new Dictionary<int, string>();

					for (int i = 0; i < itemIndices.Length; ++i)
					{
						int itemIndex = itemIndices[i];

						Mivolix.Imaging.IO.IImageReader reader = new ReaderAdapter(imageDatabase.CreateImageReader(itemIndex));

						effect.Process(reader, store.CreateWriteFactory(i));

						string filename = store.GetImageFile(i);

						fileDictionary.Add(itemIndex, filename);

						if (progressHandler != null)
						{
							int percentage = ((i + 1) * 75) / itemIndices.Length + 25;
							progressHandler(this, new ProgressChangedEventArgs(percentage, null));
						}
					}

					imageDatabase.PurgeCache();
					UpdateProcessedImage(fileDictionary);
				}
				catch (Exception exception)
				{
					MessageBox.Show(exception.Message, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		/// <summary>
		/// Replaces each page whose output file exists, looking up its Id by index. An exception
		/// stops the remaining replacements silently.
		/// </summary>
		private void UpdateProcessedImage(Dictionary<int, string> fileDictionary)
		{
			try
			{
				foreach (KeyValuePair<int, string> pair in fileDictionary)
				{
					int itemIndex = pair.Key;
					string file = pair.Value;

					if (File.Exists(file))
					{
						// Locking for attribute
						Guid id = (Guid)imageDatabase.GetImageProperty(itemIndex, "Id");
						imageDatabase.SetImage(id, file, true);
					}
				}
			}
			catch
			{
			}
		}

		private void left90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (RotationEffect effect = new RotationEffect())
			{
				effect.Angle = RotationEffectAngle.CounterClockwise;
				DoEffect(effect);
			}
		}

		private void right90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (RotationEffect effect = new RotationEffect())
			{
				effect.Angle = RotationEffectAngle.Clockwise;
				DoEffect(effect);
			}
		}

		private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			thumbnailView1.SelectAllItem();
		}

		/// <summary>
		/// The pixel limit is 90,000,000 by default and 45,000,000 on Windows NT 5.1.
		/// </summary>
		private int GetMaxScanPixel()
		{
			OperatingSystem os = System.Environment.OSVersion;

			int pixel = 7500 * 12000;    // 90,000,000 pixels

			// XPの場合は、45,000,000 ピクセルまでとする
			if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor == 1)
			{
				pixel = 45000000;
			}

			return pixel;
		}

		/// <summary>
		/// Reads the file as PNG and requires width times height to be strictly below the limit, so
		/// exactly 7500 by 12000 is rejected. A file that cannot be opened or read also counts as
		/// too large.
		/// </summary>
		private bool IsPermissibleSize(String file)
		{
			int maxPixel = this.GetMaxScanPixel();

			try
			{
				using (Mivolix.PhotoScan.IO.PngReader reader = new Mivolix.PhotoScan.IO.PngReader())
				{
					if (reader.Open(file))
					{
						int pixel = reader.Width * reader.Height;

						return (pixel < maxPixel);
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// With a device on the command line, scanning starts as soon as the window first appears.
		/// </summary>
		private void MainForm_Shown(object sender, EventArgs e)
		{
			if (CommandLine.SpecifiesDevice())
			{
				this.DoScan();
			}

		}

        /// <summary>
        /// Calls to this method are removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void LoadDebugFiles()
        {
            LoadFiles(true);
        }

		/// <summary>
		/// Scope guard for use with "using": the constructor marks the form busy and Dispose clears
		/// the flag.
		/// </summary>
		internal class BusyLock : IDisposable
		{
			private readonly MainForm mainForm;

			public BusyLock(MainForm form)
			{
				mainForm = form;
				mainForm.isProcessingImage = true;
			}

			public void Dispose()
			{
				if (mainForm != null)
				{
					mainForm.isProcessingImage = false;
				}
			}
		}
	}
}
