/*
 * Finds TWAIN scanners and reads their model and capability data by running DeviceRunner.exe from
 * this assembly's directory and reading the INI files it writes. The first DeviceManager created
 * in a process enumerates scanners into the device list file. Each instance then loads names and
 * driver versions from that file. Model info and capabilities are fetched on demand through
 * further runner calls, and capabilities are cached per device name for the life of the process.
 * Other static methods start the runner for its dialogs or for updates of the LCD, task tray,
 * network service and folder monitor.
 */
using System;
using System.Collections.Generic;
using Mivolix.Action;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Security.Permissions;
using System.Globalization;
using System.Threading;

namespace DocumentCapture
{
    /// <summary>
    /// デバイスを管理するクラスです。
    /// </summary>
    class DeviceManager
    {
        /// <summary>
        /// コンストラクタでエミユレータを無駄に走らせないためのフラグ。
        /// </summary>
        private static bool isInitialized;

        /// <summary>
        /// 静的インスタンスの初期化を行う。
        /// </summary>
        private static void Initialize()
        {
            // The enumeration result is ignored and the flag is set even after a failed run, so
            // later instances do not start the runner again from here.
            if (!DeviceManager.isInitialized)
            {
                EnumerateScannerWithRunner();
            }
            DeviceManager.isInitialized = true;
        }

        /// <summary>
        /// サイズがポインタ・サイズが４バイトであることを確認する
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugConfirmPointerSize()
        {
            // IntPtr.Size is 4 only in a 32-bit process; because of Conditional, calls to this
            // method exist only in DEBUG builds.
            if (IntPtr.Size != 4)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// コマンドライン引数に埋め込む値の二重引用符をエスケープする。
        /// </summary>
        /// <param name="value">埋め込む値</param>
        /// <returns>エスケープ済みの値</returns>
        internal static string QuoteArgument(string value)
        {
            // Null becomes an empty string so callers can concatenate the result directly.
            if (value == null)
            {
                return string.Empty;
            }
            // Each double quote gets a backslash, so a value such as Scan "1" becomes Scan \"1\"
            // and cannot end the surrounding quoted argument early.
            return value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// ドキュメント情報リストファイルを作成する
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateScannerWithRunner()
        {
            // dirNameの最後には、DirectorySeparatorCharが含まれない仕様なので、
            // ユーザーが操作できる専用ディレクトリが
            // 存在しないとファイル作成に失敗してしまう。

            int exitCode;
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                // The runner writes the list file into this directory, so the directory is created
                // first when it is missing.
                string absPath = System.IO.Path.GetDirectoryName(SpecialPath.DeviceListFile);
                if (!Directory.Exists(absPath))
                {
                    Directory.CreateDirectory(absPath);
                }
                p.StartInfo.Arguments = "/E /F:\"" + SpecialPath.DeviceListFile + "\"";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                // Blocks until the runner exits; only exit code 0 counts as success.
                p.WaitForExit();
                exitCode = p.ExitCode;
            }
            return exitCode == 0;
        }

        /// <summary>
        /// Deviceランナーの存在するパスを取得します。<br/>
        /// </summary>
        /// <returns>Device Runner Path</returns>
        internal static string GetDeviceRunnerPath()
        {
            // The path is built from the directory of the executing assembly, so the runner must
            // be installed beside it.
            return string.Concat(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                Path.DirectorySeparatorChar,
                "DeviceRunner.exe");
        }

        /// <summary>
        /// ドキュメント情報を取得する。
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool GetModelInfoWithRunner(string deviceName)
        {
            int exitCode;
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                // The runner writes the model data for this device into the device info file that
                // GetDeviceInfo reads.
                p.StartInfo.Arguments = "/M /DS:\"" + QuoteArgument(deviceName) + "\" /F:\"" + SpecialPath.DeviceInfoFile + "\"";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                p.WaitForExit();
                exitCode = p.ExitCode;
            }

            return exitCode == 0;
        }
        
#region TWAIN

        /// <summary>
        /// カスタムプロジェクトファイルを取得する
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static void DeployCustomProject()
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                p.StartInfo.Arguments = "/DeployCustomProject";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                // Waits for the runner to exit; its exit code is not read.
                p.WaitForExit();
            }
        }

        /// <summary>
        /// フォルダモニタ
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static void UpdateFolderMonitor(int nID, bool closeMonitor)
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                if (closeMonitor)
                {
                    // /MC is sent when the monitor is to be closed and /MU otherwise, each
                    // followed by the ID in invariant digits, for example /MU 5.
                    p.StartInfo.Arguments = "/MC " + nID.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    p.StartInfo.Arguments = "/MU " + nID.ToString(CultureInfo.InvariantCulture);
                }
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// 管理している全てのデバイス名を取得します。<br/>
        /// なお、アプリケーションによっては取得できないデバイスも存在します。<br/>
        /// </summary>
        private readonly Dictionary<string, DriverProperty> deviceList = new Dictionary<string, DriverProperty>();

        /// <summary>
        /// DeviceManager クラスの新しい TWAIN ドライバ集合を初期化します。
        /// </summary>
        public DeviceManager()
        {
            // Runs the one-time scanner enumeration before reading the list file it produces.
            DeviceManager.Initialize();
            LoadTwainDevices();
        }

        /// <summary>
        /// デバイスを読み込みます。
        /// </summary>
        private void LoadTwainDevices()
        {
            IniDocument iniDoc = new IniDocument();
            iniDoc.Load(SpecialPath.DeviceListFile);

            // Names come from keys name0 to name{count-1} in section AllMivolixDS. A missing count
            // gives no devices.
            int driverCount = iniDoc.GetValueAsInt("AllMivolixDS", "count", 0);

            for (int i = 0; i < driverCount; i++)
            {
                // A missing name key gives an empty name, which is stored like any other.
                string name = iniDoc.GetValueAsString("AllMivolixDS", "name" + i.ToString(CultureInfo.InvariantCulture), "");
                DriverProperty prop = new DriverProperty();
                prop.Name = name;
                prop.MajorVersion = iniDoc.GetValueAsInt(name, "MajorNum", 3); // 3.0
                prop.MinorVersion = iniDoc.GetValueAsInt(name, "MinorNum", 0); // 3.0
                // The indexer overwrites, so a name listed twice keeps only the versions read
                // last.
                this.deviceList[name] = prop;
            }
        }

        /// <summary>
        /// スキャナのファースト情報 (固定値レポート) を取得する。<br/>
        /// 情報が見つからなかった場合は null。
        /// </summary>
        public DeviceInfo GetDeviceInfo(string deviceName)
        {
            DeviceInfo ret = null;

            IniDocument iniDoc = new IniDocument();
            iniDoc.Load(SpecialPath.DeviceInfoFile);

            // A ModelID of 0 or a missing key means there is no data for this device yet.
            if (iniDoc.GetValueAsInt(deviceName, "ModelID", 0) == 0)
            {
                GetModelInfoWithRunner(deviceName);
                // After the runner exits, the thread pauses 500 ms and reloads the file before
                // checking again.
                Thread.Sleep(500);
                iniDoc.Load(SpecialPath.DeviceInfoFile);
            }
            // If ModelID is still 0 after the runner call, the method returns null.
            if (iniDoc.GetValueAsInt(deviceName, "ModelID", 0) != 0)
            {
                ret = ReadDeviceInfo(deviceName, iniDoc);
                // The name must be one loaded from the device list; otherwise the dictionary
                // lookup throws KeyNotFoundException.
                ret.DriverInfo = this.deviceList[deviceName];
            }
            return ret;
        }

        /// <summary>
        /// スキャナのファースト情報 (固定値レポート) を取得する。
        /// </summary>
        /// <param name="driver">ドライバ情報</param>
        /// <returns>デバイスの情報</returns>
        public static DeviceInfo GetDeviceInfo(DriverProperty driver)
        {
            string deviceName = driver.Name;
            IniDocument iniDoc = new IniDocument();
            iniDoc.Load(SpecialPath.DeviceInfoFile);

            // Unlike the instance overload, this neither checks ModelID nor runs the runner; it
            // uses whatever the device info file already holds.
            DeviceInfo ret = ReadDeviceInfo(deviceName, iniDoc);
            ret.DriverInfo = driver;
            return ret;
        }

        /// <summary>
        /// 情報読み込み
        /// </summary>
        private static DeviceInfo ReadDeviceInfo(string deviceName, IniDocument doc)
        {
            DeviceInfo ret = DeviceInfo.Create(deviceName, doc);

            // Any capability set by Create is replaced with an empty one; full capabilities come
            // from GetCapability.
            ret.Capability = new ScannerCapability();

            // Any exception while reading ScannerDevCap.ini is swallowed, so PSUSupport keeps the
            // value DeviceInfo.Create gave it.
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScannerDevCap.ini");
                IniDocument scannerDevCap = new IniDocument();
                scannerDevCap.Load(path);

                // ModelId is written as four uppercase hex digits, for example 418 gives section
                // Model01A2.
                string section = "Model" + ret.ModelId.ToString("X4", CultureInfo.InvariantCulture);

                // A missing key counts as 0, meaning no support.
                ret.PSUSupport = scannerDevCap.GetValueAsInt(section, "PSUSupported", 0) != 0;
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// 名前を指定してデバイス取得する
        /// </summary>
        /// <param name="deviceName">デバイス名</param>
        /// <returns>該当デバイス情報。無ければnull</returns>
        private static DriverProperty GetDevice(string deviceName)
        {
            // Each call builds a new DeviceManager, which rereads the device list file; the
            // enumeration runner does not run again if an instance was created before.
            DeviceManager deviceManager = new DeviceManager();
            foreach (DriverProperty prop in deviceManager.Devices)
            {
                // Exact, case-sensitive name match; the method returns null when no device has
                // that name.
                if (prop.Name == deviceName)
                {
                    return prop;
                }
            }
            return null;
        }
#endregion

        /// <summary>
        /// デバイスドライバの機能をファイルに保存する。<br/>
        /// 対応していない項目は除いた機能一覧を作成して、ファイル書き込みを行う。
        /// </summary>
        /// <param name="deviceName">デバイス名</param>
        /// <returns>true 処理成功 : false 処理失敗。</returns>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateCapabilitiesWithRunner(string deviceName)
        {
            // 子プロセスを実行します。

            int exitCode;
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                // The runner writes this device's capabilities into the shared capability file
                // that GetCapability then reads.
                p.StartInfo.Arguments = "/P /DS:\"" + QuoteArgument(deviceName) + "\" /F:\"" + SpecialPath.ScannerCapabilityFile + "\"";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                p.WaitForExit();
                exitCode = p.ExitCode;
            }

            return exitCode == 0;
        }

        /// <summary>
        /// キャパビリティを保持する辞書。
        /// </summary>
        private static readonly Dictionary<string, ScannerCapability> scannerCaps = new Dictionary<string, ScannerCapability>();

        /// <summary>
        /// キャパビリティを設定する。
        /// </summary>
        /// <param name="deviceName">設定を要求するデバイス名</param>
        /// <returns>要求された設定</returns>
        public static ScannerCapability GetCapability(string deviceName)
        {
            // Later calls for the same name return the cached object without running the runner
            // again, even if the file has changed since.
            if (scannerCaps.ContainsKey(deviceName))
            {
                return scannerCaps[deviceName];
            }

            // When the runner fails, older data in the capability file is still used if
            // EnsureCapability finds at least two keys for this device; otherwise its
            // ArgumentException reaches the caller.
            if (!EnumerateCapabilitiesWithRunner(deviceName))
            {
                EnsureCapability(deviceName);
            }

            ScannerCapability cap = new ScannerCapability(SpecialPath.ScannerCapabilityFile, deviceName);

            scannerCaps.Add(deviceName, cap);
            return cap;
        }

        /// <summary>
        /// 機能情報を保有しているか確認する。
        /// </summary>
        /// <param name="deviceName">デバイス名。</param>
        /// <exception cref="System.ArgumentException">機能情報をロード出来無い。</exception>
        private static void EnsureCapability(string deviceName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.ScannerCapabilityFile);
            int keyCount = 0;
            foreach (string key in doc.GetSectionKeys(deviceName))
            {
                ++keyCount;
            }
            // A section with fewer than two keys counts as having no usable data.
            if (keyCount < 2)
            {
                // The second argument of this ArgumentException constructor is the parameter name,
                // here the device name.
                throw new ArgumentException("Cannot load device info", deviceName);
            }
        }

        /// <summary>
        /// 管理している全てのデバイス名を取得します。
        /// </summary>
        public IEnumerable<DriverProperty> Devices
        {
            get
            {
                // Yields lazily from the dictionary, so the order is not defined.
                foreach (DriverProperty device in this.deviceList.Values)
                {
                    yield return device;
                }
            }
        }

#region UI
        /// <summary>
        /// スキャナーの LCD 表示を更新する。
        /// </summary>
        public static void UpdateScannerLCD()
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                p.StartInfo.Arguments = "/U";
                p.StartInfo.FileName = deviceRunnerPath;
                // The runner is started without waiting for it, and disposing the Process object
                // does not stop it.
                p.Start();
            }
        }

        /// <summary>
        /// タスクトレイに登録されているアイコンを変更する。
        /// </summary>
        public static void UpdateTaskTray()
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                p.StartInfo.Arguments = "/T";
                p.StartInfo.FileName = deviceRunnerPath;
                // Started the same way, without waiting for the runner to exit.
                p.Start();
            }
        }

        /// <summary>
        /// ネットワークサービスを更新する。
        /// </summary>
        internal static void UpdateNetworkService()
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                p.StartInfo.Arguments = "/N";
                p.StartInfo.FileName = deviceRunnerPath;
                // As above, the runner keeps running after this method returns.
                p.Start();
            }
        }

        /// <summary>
        /// デバイスのUIを表示する。
        /// </summary>
        /// <param name="parentWnd">親ウィンドウ</param>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="ssfPath">ssfファイルのフルパス</param>
        public static void ShowDeviceUI(IWin32Window parentWnd, string driverName, string ssfPath)
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                // The owner window handle is passed in hexadecimal, for example a handle of 7940
                // becomes /WH:1F04, so the runner can use the window as its parent.
                p.StartInfo.Arguments = "/S /DS:\"" + QuoteArgument(driverName) + "\" /F:\"" + QuoteArgument(ssfPath) + "\" /WH:" + parentWnd.Handle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                // Polling every 30 ms with Application.DoEvents keeps this process's windows
                // responsive while the runner's UI is open; other queued UI events can also run
                // during the wait.
                while (!p.WaitForExit(30))
                {
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// 利用者情報入力ダイアログを表示する
        /// </summary>
        /// <param name="parentWnd">親ウィンドウ</param>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="ssfPath">ssfファイルのフルパス</param>
        internal static void GetCustomData(Form parentWnd, string driverName, string ssfPath)
        {
            string deviceRunnerPath = GetDeviceRunnerPath();
            using (Process p = new Process())
            {
                // Same arguments as ShowDeviceUI, but with the /I switch instead of /S.
                p.StartInfo.Arguments = "/I /DS:\"" + QuoteArgument(driverName) + "\" /F:\"" + QuoteArgument(ssfPath) + "\" /WH:" + parentWnd.Handle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
                p.StartInfo.FileName = deviceRunnerPath;
                p.Start();
                // Waits with the same 30 ms message-pumping loop as ShowDeviceUI.
                while (!p.WaitForExit(30))
                {
                    Application.DoEvents();
                }
            }
        }
#endregion
    }
}
