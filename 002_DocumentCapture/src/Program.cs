/*
 * Starts the main form only when no other process holds a mutex named after the product, so a
 * second copy exits without a window, and shows startup errors in a message box. Two helpers set
 * the thread cultures, from the first command-line argument or from a selection dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

namespace DocumentCapture
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Mutex mutex = null;

            try
            {
                mutex = new Mutex(false, Application.ProductName);
            }
            catch (Exception)
            {
                // If the mutex cannot be created, the program ends without any message.
                return;
            }

            try
            {
                // A zero timeout returns at once; when another instance owns the mutex, Main skips
                // the form and just closes its handle.
                if (mutex.WaitOne(0, false))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    Application.Run(new MainForm());
                }
            }
            catch (OperationCanceledException)
            {
                // The scanner dialog was cancelled at the start: the program ends.
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (mutex != null)
            {
                mutex.Close();
            }
        }

        /// <summary>
        /// Calls to this method are dropped unless DEBUG is defined; a missing or unknown culture
        /// argument is silently ignored.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LangSel()
        {
            try
            {
                CultureInfo ci = new CultureInfo(Environment.GetCommandLineArgs()[1]);
                Thread.CurrentThread.CurrentUICulture = ci;
                Thread.CurrentThread.CurrentCulture = ci;
            }
            catch
            {
            }
        }
        private static void LangSelTest()
        {
            try
            {
                using (LocalizeSelectDlg dlg = new LocalizeSelectDlg())
                {
                    dlg.ShowDialog();
                    CultureInfo ci = dlg.cul;
                    Thread.CurrentThread.CurrentUICulture = ci;
                    Thread.CurrentThread.CurrentCulture = ci;
                }
            }
            catch
            {
            }
        }
    }
}
