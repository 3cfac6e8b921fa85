/*
 * Runs a caller-supplied delegate asynchronously through BeginInvoke while a modal dialog shows a
 * progress bar, then rethrows any failure on the calling thread. Each DoTask overload stores the
 * delegate in delegateProc, wires progress reports to param_ProgressChanged, starts the work and
 * blocks in ShowDialog. Progress and completion callbacks arrive on a worker thread. They wait
 * until the form exists and then marshal to the UI thread with Invoke. DoFinish ends the call,
 * keeps any exception in taskError and sets DialogResult, which closes the dialog so that DoTask
 * can go on to ThrowIfFailed.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Mivolix.Action;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// ファイル保存の進捗経過をユーザーに表示する。
    /// </summary>
    public partial class BusyDialog : Form
    {
        /// <summary>
        /// ユーザーが開始したメソッドへの参照を格納する。
        /// </summary>
        private System.Delegate delegateProc;

        /// <summary>
        /// What the task threw; null when it succeeded.
        /// </summary>
        private Exception taskError;

        /// <summary>
        /// BusyDialogクラスの新しいインスタンスを初期化する。
        /// </summary>
        public BusyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 指定した操作を開始し、操作の進捗状況をダイアログに表示する。
        /// </summary>
        /// <param name="task">ユーザーが指定した操作へのデリゲート。</param>
        /// <param name="pe">進捗状況を表すイベントを通知する。</param>
        /// <param name="parent">親ウィンドウを表わすオブジェクト。</param>
        /// <exception cref="ActionException">操作に失敗した場合。</exception>
        internal void DoTask(MethodInvoker task, IProgressEvent pe, IWin32Window parent)
        {
            // delegateProc must be stored before BeginInvoke, since TryEndInvoke uses its runtime
            // type to pick the matching EndInvoke once the task completes.
            delegateProc = task;
            Text = Resources.Progress_Label;
            this.processLabel.Text = Resources.Processing_Label;
            pe.ProgressChanged += new ProgressChangedEventHandler(param_ProgressChanged);
            // The task runs on a thread-pool thread; ShowDialog below returns only after DoFinish
            // sets DialogResult on the UI thread.
            task.BeginInvoke(new AsyncCallback(MyCallback), null);
            this.ShowDialog(parent);
            ThrowIfFailed();
        }

        /// <summary>
        /// 指定した操作を開始し、操作の進捗状況をダイアログに表示する。
        /// </summary>
        /// <param name="threadProc">ユーザーが指定した操作へのデリゲート。<br/>
        /// このメソッドは、進捗状況を通知するためのProgressChangedEventHandlerデリゲートを、第1引数として必要とする。</param>
        /// <param name="param">推移状況を通知する</param>
        /// <param name="parent">親ウィンドウを表わすオブジェクト。</param>
        /// <exception cref="ActionException">操作に失敗した場合。</exception>
        internal void DoTask(FileSaveDelegate threadProc, FileEncodeManager param, SaveSetting saveSetting, IWin32Window parent)
        {
            delegateProc = threadProc;
            Text = Resources.Progress_Label;
            this.processLabel.Text = Resources.Saving_Label;
            // The handler is attached before the task starts, so no early report is lost.
            param.ProgressChanged += new ProgressChangedEventHandler(param_ProgressChanged);

            // Both arguments are handed to the delegate on the worker thread, and completion is
            // routed to MyCallback as in the other overloads.
            threadProc.BeginInvoke(param, saveSetting, new AsyncCallback(MyCallback), null);

            this.ShowDialog(parent);
            ThrowIfFailed();
        }

        /// <summary>
        /// 指定した操作を開始し、操作の進捗状況をダイアログに表示する。
        /// </summary>
        /// <param name="threadProc">ユーザーが指定した操作へのデリゲート。<br/>
        /// このメソッドは、進捗状況を通知するためのProgressChangedEventHandlerデリゲートを、第1引数として必要とする。</param>
        /// <param name="parent">親ウィンドウを表わすオブジェクト。</param>
        /// <exception cref="ActionException">操作に失敗した場合。</exception>
        internal void DoTask(DoTransformDelegate threadProc, int[] itemIndices, IImageTransform cmd, IWin32Window parent)
        {
            delegateProc = threadProc;
            Text = Resources.Progress_Label;
            this.processLabel.Text = Resources.Processing_Label;
            // Here the progress handler is passed to the task as an argument instead of being
            // subscribed to an event, so the task itself calls it to report.
            threadProc.BeginInvoke(cmd, itemIndices, new ProgressChangedEventHandler(param_ProgressChanged), new AsyncCallback(MyCallback), null);
            this.ShowDialog(parent);
            ThrowIfFailed();
        }

        /// <summary>
        /// Follows the same flow as the other overloads for a bitmap effect, except that the dialog
        /// title is not set and keeps its text from the designer resources.
        /// </summary>
        internal void DoTask(DoEffectDelegate threadProc, int[] itemIndices, IBitmapEffect effect, IWin32Window parent)
        {
            delegateProc = threadProc;
            processLabel.Text = Resources.Processing_Label;
            threadProc.BeginInvoke(effect, itemIndices, new ProgressChangedEventHandler(param_ProgressChanged), new AsyncCallback(MyCallback), null);
            ShowDialog(parent);
            ThrowIfFailed();
        }

        /// <summary>
        /// Throws ActionException when the task failed.
        /// </summary>
        private void ThrowIfFailed()
        {
            // Wraps the stored exception so callers catch a single ActionException type, reusing
            // its Message and keeping it as the inner exception; a task that threw ActionException
            // itself is wrapped once more.
            if (taskError != null)
            {
                throw new ActionException(taskError.Message, taskError);
            }
        }

        /// <summary>
        /// バーを描画する。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">現在の経過進捗状況を表すイベント</param>
        private void DoProgress(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread through param_ProgressChanged; a value outside the bar's range
            // throws ArgumentOutOfRangeException here, and Invoke passes it back to the reporting
            // thread.
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Progressの状態が変更した処理。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">試行の状態を表すイベント</param>
        private void param_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports can arrive before ShowDialog has created the window, and Invoke needs a
            // handle, so the worker waits for Created first.
            WaitCreated();
            // Invoke is synchronous, so the reporting thread blocks until the bar has been
            // updated.
            Invoke(new MethodInvoker(
                delegate { DoProgress(sender, e); }));
        }

        /// <summary>
        /// スレッドProcの呼び出しに対するコールバックメソッド。
        /// </summary>
        /// <param name="ar">スレッド操作のステータス情報を格納している</param> 
        private void MyCallback(IAsyncResult ar)
        {
            // A very short task can finish before the dialog exists; waiting here keeps DoFinish,
            // and the DialogResult that closes the dialog, from running before ShowDialog has
            // started.
            WaitCreated();
            Invoke(new MethodInvoker(
                delegate { DoFinish(ar); }));
        }

        /// <summary>
        /// ハンドルの生成を待つ
        /// </summary>
        private void WaitCreated()
        {
            // Polls every 10 ms and gives up after just over 1000 tries, about ten seconds,
            // returning without telling the caller whether the form was created.
            int count = 0;
            while (!Created)
            {
                System.Threading.Thread.Sleep(10);
                ++count;
                if (count > 1000)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// スレッド処理の完了。
        /// </summary>
        /// <param name="ar">スレッド操作のステータス情報を格納している</param>
        private void DoFinish(IAsyncResult ar)
        {
            // EndInvoke rethrows what the task threw; TryEndInvoke keeps it for DoTask to throw.
            TryEndInvoke(ar);
            // Setting DialogResult on a modal form closes it, which makes ShowDialog in DoTask
            // return; Abort marks a failed task.
            progressBar1.Value = 100;
            DialogResult = taskError == null ? DialogResult.OK : DialogResult.Abort;
        }

        /// <summary>
        /// Delegateの非同期呼び出し終了処理を行います。
        /// </summary>
        private void TryEndInvoke(IAsyncResult ar)
        {
            try
            {
                if (delegateProc != null)
                {
                    // EndInvoke is declared on each delegate type separately, so the stored
                    // Delegate is cast back to its own type; a delegate of any other type is not
                    // ended and no exception is captured for it.
                    if (delegateProc is FileSaveDelegate)
                    {
                        ((FileSaveDelegate)delegateProc).EndInvoke(ar);
                    }
                    else if (delegateProc is MethodInvoker)
                    {
                        ((MethodInvoker)delegateProc).EndInvoke(ar);
                    }
                    else if (delegateProc is DoTransformDelegate)
                    {
                        ((DoTransformDelegate)delegateProc).EndInvoke(ar);
                    }
                    else if (delegateProc is DoEffectDelegate)
                    {
                        ((DoEffectDelegate)delegateProc).EndInvoke(ar);
                    }
                }
            }
            catch (Exception ex)
            {
                // Keeps the first failure from the cast or from EndInvoke, including an exception
                // rethrown from the task.
                taskError = ex;
            }
        }
    }
}
