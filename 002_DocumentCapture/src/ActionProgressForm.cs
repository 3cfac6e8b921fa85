/*
 * Runs an IAction on a BackgroundWorker while a modal dialog shows its progress and lets the user
 * cancel it. DoAction starts the worker and then blocks in ShowDialog. The worker subscribes to
 * the action's progress event and relays each percentage through ReportProgress, so the bar is set
 * by the worker's ProgressChanged handler. Failures are caught on the worker thread and kept in
 * HasError and errorMessage. RunWorkerCompleted reads them to show either a success label or the
 * error text. The flag set by the cancel button is read at completion to close the dialog without
 * showing an error.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Mivolix.Action;
using DocumentCapture.Properties;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// Actionが終了するまで進行状況を示すダイアログを表示し、ユーザーのキャンセルを可能にする。
    /// </summary>
    public partial class ActionProgressForm : Form
    {
        /// <summary>
        /// 処理中のActionを取得または設定する。
        /// </summary>
        private IAction action;

        /// <summary>
        /// エラーメッセージを取得または設定する。
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// キャンセルされたか否かを取得または設定する。
        /// </summary>
        private bool isCancelled;

        /// <summary>
        /// ActionProgressFormクラスの新しいインスタンスを初期化する。
        /// </summary>
        public ActionProgressForm()
        {
            InitializeComponent();
        }

        #region プロパティ
        /// <summary>
        /// エラーが発生したか否かを取得または設定する。
        /// </summary>
        public bool HasError { get; set; }

        #endregion

        /// <summary>
        /// 指定したActionを実行する。
        /// </summary>
        /// <param name="actionTypeName">操作の種類を表す文字列</param>
        /// <param name="target">進行状況を示す対象になるAction</param>
        /// <param name="parent">
        /// このダイアログを所有するWindowにラップされたウィンドウを表すIWin32Windowオブジェクト</param>
        public void DoAction(string actionTypeName, IAction target, IWin32Window parent)
        {
            action = target;
            // Must be set before RunWorkerAsync; otherwise the ReportProgress call in
            // action_ProgressChanged throws InvalidOperationException.
            backgroundWorker1.WorkerReportsProgress = true;
            Text = actionTypeName + " - " + Resources.Progress_Label;
            // The worker starts before the dialog is shown, and ShowDialog then blocks this caller
            // until the form closes, so callers read IsCanceled and HasError after DoAction
            // returns.
            backgroundWorker1.RunWorkerAsync();
            this.ShowDialog(parent);
        }

        /// <summary>
        /// Actionの処理を行う。
        /// </summary>
        /// <param name="sender">イベントを発生させたクラスのインスタンス</param>
        /// <param name="e">イベントに関連するデータを格納している</param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The handler is attached before DoAction runs, so even the action's first report
                // reaches the bar.
                this.action.ProgressChanged += new ProgressChangedEventHandler(action_ProgressChanged);
                this.action.DoAction();
            }
            catch (ActionException ae)
            {
                // HasError and errorMessage are written here in DoWork and read by
                // RunWorkerCompleted, which runs only after DoWork has returned.
                this.HasError = true;
                DoError(ae);
            }
            catch (Exception ex)
            {
                // Any other failure is shown the same way.
                this.HasError = true;
                errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// エラーメッセージを取得する。
        /// </summary>
        /// <param name="e">エラーの原因</param>
        private void DoError(ActionException e)
        {
            errorMessage = e.Message;
        }

        /// <summary>
        /// Actionの進行状況を通知する。
        /// </summary>
        /// <param name="sender">イベントを発生させたクラスのインスタンス</param>
        /// <param name="e">イベントに関連するデータを格納しているProgressChangedEventArgsオブジェクト</param>
        private void action_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Relays the action's percentage through the worker, which raises
            // backgroundWorker1_ProgressChanged on the dialog's thread, where the progress bar may
            // be touched.
            backgroundWorker1.ReportProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Actionが正常にキャンセルされたかを判断し、エラーメッセージを表示する。
        /// </summary>
        private void SetErrorMessage()
        {
            // The error layout appears only when a message exists and HasError is set; an
            // exception with an empty Message leaves the dialog in its plain completed state.
            if (!string.IsNullOrEmpty(errorMessage) & this.HasError)
            {
                //キャンセルによる場合は表示しない
                //Actionからエラーメッセージを取得する
                this.errorTextBox.Text = errorMessage;
                this.errorTextBox.Visible = true;

                // Resizes the client area so its bottom sits 10 pixels below the error box; for
                // example, a box at Top 80 with Height 60 gives a client height of 150.
                ClientSize = new Size(ClientSize.Width, errorTextBox.Top + errorTextBox.Height + 10);
                this.errorPicture.Visible = true;
                this.transferResultLabel.Visible = true;
                this.transferResultLabel.Text = Resources.String_TransferFail;
                // After completion the cancel button stays enabled with this text, and
                // cancelButton_Click then closes the form because the worker is no longer busy.
                this.cancelButton.Text = Resources.Close_Label;
            }
        }

        /// <summary>
        /// Actionが終了した時の処理を行う。
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork returns, whether the action succeeded, failed or was cancelled;
            // the bar is set to its maximum in every case.
            this.cancelButton.Enabled = true;
            this.closeButton.Visible = true;
            this.progressBar1.Value = this.progressBar1.Maximum;
            // A cancel request clears any error, so a failure caused by the cancellation is not
            // shown.
            if (this.isCancelled)
            {
                // Cancelボタンを押した場合はエラーメッセージ非表示
                this.HasError = false;
                Close();
            }
            
            if (!this.HasError)
            {
                this.transferResultLabel.Text = Resources.String_TransferSuccess;
                this.transferResultLabel.Visible = true;
            }
            else
            {
                SetErrorMessage();
            }           
        }

        /// <summary>
        /// Actionの進行状況を通知した時の処理を行う。
        /// </summary>
        /// <remarks>ここで可能な操作はUIスレッドからの操作のみ。</remarks>
        /// <param name="sender">イベントを発生させたクラスのインスタンス</param>
        /// <param name="e">イベントに関連するデータを格納しているProgressChangedEventArgsオブジェクト</param> 
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar rejects values outside Minimum..Maximum with
            // ArgumentOutOfRangeException, so the action must report percentages within the bar's
            // range.
            this.progressBar1.Value = e.ProgressPercentage;

        }

        /// <summary>
        /// 取消ボタンを押した時の処理を行う。
        /// </summary>
        /// <param name="sender">イベントを発生させたクラスのインスタンス</param>
        /// <param name="e">イベントに関連するデータを格納している</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Once the worker has completed, the button reads Close and closes the form.
            if (!this.backgroundWorker1.IsBusy)
            {
                this.Close();
                return;
            }
            try
            {
                if (this.action != null)
                {
                    // Actions without cancel support throw NotImplementedException, which is
                    // ignored; the flag below is still set, so the dialog closes without an error
                    // once the action ends on its own.
                    this.action.Cancel();
                }
            }
            catch (NotImplementedException)
            {
            }
            // Disabling the button blocks a second cancel request while the worker is still
            // running.
            this.cancelButton.Enabled = false;
            this.isCancelled = true;
        }

        /// <summary>
        /// 閉じるボタンを押した時の処理を行う。
        /// </summary>
        /// <param name="sender">イベントを発生させたクラスのインスタンス</param>
        /// <param name="e">イベントに関連するデータを格納している</param>
        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 処理が中断されたか否かを取得する。
        /// </summary>
        public bool IsCanceled
        {
            get { return isCancelled; }
        }
    }
}
