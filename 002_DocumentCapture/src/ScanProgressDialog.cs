/*
 * Shows a small modal dialog that runs one scan through the device driver and returns the scanned
 * files. StartScan starts a one-second timer and shows the dialog; the first tick after the window
 * handle exists calls ScanProc on the UI thread. ScanProc writes a temporary setting file with the
 * driver UI shown, runs DoScan under the owner window, keeps its file list and closes with OK. On
 * failure the dialog closes with Cancel and an empty list; only ApplicationException messages are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DocumentCapture
{
    public class ScanProgressDialog : Form
    {
        /// <summary>Mass Storage転送用プロジェクトマネージャ</summary>
        private ProjectManager projectManager;

        /// <summary>
        /// Mass Storage通信用タイマー
        /// </summary>
        private Timer timer;

        /// <summary> Mass Storage通信用タイマー開始フラグ</summary>
        private volatile bool isStarted;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label label1;

        /// <summary>ファイル一覧</summary>
        private List<string> resultFiles = new List<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScanProgressDialog()
        {
            InitializeComponent();
            this.Text = Properties.Resources.String_AppName;
        }

        internal void ScanProc(ProjectManager projectManager)
        {
            // The setting file is deleted right after DoScan on success, or in the cleanup below
            // on failure.
            string settingFile = Path.GetTempFileName();
            try
            {
                ScanSetting setting = new ScanSetting();
                setting.DriverUIVisible = true;
                setting.Save(settingFile);

                DocumentCaptureCore.ScanResult result;
                IntPtr hWnd;
                // The driver's window is parented to the owner when there is one, otherwise to
                // this dialog.
                if (this.Owner != null)
                {
                    hWnd = this.Owner.Handle;
                }
                else
                {
                    hWnd = this.Handle;
                }
                List<string> ret =
                    DocumentCaptureCore.DeviceRunner.DoScan(hWnd, projectManager.Device.DriverInfo.Name, settingFile, false, false, false, out result);

                File.Delete(settingFile);
                this.Activate();
                this.resultFiles = ret;
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }
            catch (ApplicationException ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // エラー情報にOperationがCancelされた情報なので何もしない。
            }

            try
            {
                if (File.Exists(settingFile))
                {
                    File.Delete(settingFile);
                }
            }
            catch
            {
                // Noinspection... て書いたら握りつぶして大丈夫 EMPR_EmptyCatchBlock_002740
            }

            // Failure leaves an empty list rather than null for StartScan to return.
            this.resultFiles = new List<string>();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// スキャン
        /// </summary>
        internal List<string> StartScan(IWin32Window window, ProjectManager projectManager)
        {

            this.projectManager = projectManager;

            this.timer = new Timer();
            timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Start();

            // Blocks until ScanProc closes the form.
            this.ShowDialog(window);

            this.timer.Stop();
            this.timer.Dispose();
            this.timer = null;

            return resultFiles;
        }

        /// <summary>
        /// Mass Storage通信用タイマーのTickイベント
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // isStarted is set before the scan so later ticks skip it; the handle must exist
            // because ScanProc may use it.
            if (!this.isStarted && this.IsHandleCreated)
            {
                this.isStarted = true;

                this.ScanProc(this.projectManager);

                this.timer.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScanProgressDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ScanProgressDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScanProgressDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
