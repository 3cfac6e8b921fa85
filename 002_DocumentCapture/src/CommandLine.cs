/*
 * Reads the scanner name given on the command line as an argument that starts with /T:, and tells
 * whether such an argument is present.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// コマンドラインのオプションを調べるクラスです。
    /// </summary>
    class CommandLine
    {
        /// <summary>
        /// スキャナー名の指定を行うオプション。
        /// </summary>
        private static readonly string deviceSpecifyOption = "/T:";

        /// <summary>
        /// オブジェクトの新しいインスタンスを初期化します。
        /// </summary>
        private CommandLine()
        {
        }

        /// <summary>
        /// スキャナー名を検索します。
        /// </summary>
        /// <returns>スキャナー名</returns>
        public static string FindDeviceName()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Takes the first match; element 0, the executable path, is searched as well. The
            // comparison is case-sensitive, so /t: does not match.
            string deviceArg = Array.Find<string>(args, delegate(string arg) { return arg.StartsWith(deviceSpecifyOption); });
            if (deviceArg == null)
            {
                return null;
            }
            // For /T:ScannerA this returns ScannerA; a bare /T: gives an empty string, which still
            // counts as a device being specified.
            string deviceName = deviceArg.Remove(0, deviceSpecifyOption.Length);
            return deviceName;
        }

        /// <summary>
        /// デバイス名称の指定があるかどうかを取得します。
        /// </summary>
        public static bool SpecifiesDevice()
        {
            return FindDeviceName() != null;
        }
    }
}
