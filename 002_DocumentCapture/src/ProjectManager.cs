/*
 * Keeps the project list for one device: user projects from the device's AppInfo1 folder, a null
 * project, and predefined .plg projects whose action is valid, plus the device's action store.
 * Create rebuilds all of this and runs from the constructor. Callers then add, copy, replace or
 * delete entries in memory, with new entries getting the lowest free ID from 700 to 799. A
 * per-model flag in an ini file records whether projects have been deployed.
 */
using System;
using System.Collections.Generic;
using DocumentCapture.SmallComponents;
using ActionSetting.Extensions;
using System.IO;
using System.Windows.Forms;
using DocumentCaptureCore;
using System.Globalization;
using System.Security.Permissions;
using System.Linq.Expressions;

namespace DocumentCapture
{
    class ProjectManager
    {
        private readonly List<ProjectInfo> projects = new List<ProjectInfo>();

        /// <summary>
        /// 800 itself is never handed out; the search stops at 799.
        /// </summary>
        internal const int ProjectIdStart = 700;         // ユーザ定義プロジェクトの開始ID
        internal const int ProjectIdEnd = 800;           // ユーザ定義プロジェクトの終了ID

        public DeviceInfo Device { get; set; }

        public ActionStore ActionDataStore { get; private set; }

        /// <summary>
        /// Items are yielded lazily, so changing the list while a result is still being enumerated
        /// makes List throw InvalidOperationException.
        /// </summary>
        public IEnumerable<ProjectInfo> GetProjectInfo(EventInfo ei)
        {
            foreach (ProjectInfo pi in projects)
            {
                // #130 AldeNex サーバー機の場合、非対応のプロジェクトは None として評価しない。
                // ActionIF の Action は None としてアイコン上評価しているが、ECopyで評価しない
                if (ei.IsSupported(pi))
                {
                    yield return pi;
                }
            }
        }

        private const string DeployFlagFile = "CopyCusPro.ini";
        private const string DeployFlagKey = "FirstRun";

        public bool IsProjectDeployed
        {
            get
            {
                string iniFile = Path.Combine(SpecialPath.PhotoScanDataFolder, DeployFlagFile);
                IniDocument ini = new IniDocument();
                ini.Load(iniFile);

                if (null != Device)
                {
                    // The section is "Model" plus the model ID as four hex digits, for example
                    // Model01A2 for 0x1A2, and the key is FirstRun. A missing value defaults to 1,
                    // which reads as not deployed.
                    return 1 != ini.GetValueAsInt("Model" + Device.ModelId.ToString("X4", CultureInfo.InvariantCulture), DeployFlagKey, 1);
                }
                return false;
            }
        }

        public IEnumerable<ProjectInfo> Projects
        {
            get
            {
                // Sorting and renumbering run each time enumeration starts, not when the property
                // is read.
                List<ProjectInfo> sortList = new List<ProjectInfo>();
                foreach (ProjectInfo pi in projects)
                {
                    sortList.Add(pi);
                }

                // List.Sort is not stable, so projects with equal OrderHint can come out in either
                // order.
                sortList.Sort((ProjectInfo item0, ProjectInfo item1) =>
                {
                    return item0.OrderHint == item1.OrderHint ? 0 : (item0.OrderHint < item1.OrderHint ? -1 : 1);
                });

                // OrderHint is rewritten on the shared ProjectInfo objects in sorted order: hints
                // 5, 2, 9 become 1, 0, 2.
                int order = 0;
                foreach (ProjectInfo pi in sortList)
                {
                    pi.OrderHint = order;
                    order++;
                }

                foreach (ProjectInfo pi in sortList)
                {
                    yield return pi;
                }
            }
        }

        public string CurrentDeviceDir
        {
            get
            {
                return SpecialPath.GetDeviceDirectory(Device);
            }
        }
        public string CustomSettingDir
        {
            get
            {
                return CurrentDeviceDir + Path.DirectorySeparatorChar + "AppInfo1";
            }
        }

        /// <summary>
        /// プロジェクト情報
        /// </summary>
        public ProjectManager(DeviceInfo deviceInfo)
        {
            Create(deviceInfo);
        }

        public void Create(DeviceInfo deviceInfo)
        {
            if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

            // Device is set first because CustomSettingDir and the actions folder are derived from
            // it. The list is then refilled with custom projects ahead of the null and predefined
            // ones.
            Device = deviceInfo;

            // プロジェクト一覧クリア
            projects.Clear();

            // カスタム定義
            LoadCustomProjects();

            // あらかじめ定義されたプロジェクト
            LoadPredefinedProjects();

            string actionDir = Path.Combine(CurrentDeviceDir, "actions");
            // Failures are swallowed. If listing the files or the store's constructor throws,
            // ActionDataStore keeps its previous value, which is null on first creation; if Load
            // throws, the partly loaded new store remains.
            try
            {
                ActionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
                ActionDataStore.Location = actionDir;
                ActionDataStore.Load();
            }
            catch (Exception)
            {
                ; // ignore
            }
        }

        /// <summary>
        /// Reads and writes the same ini file that IsProjectDeployed reads, and saves only when the
        /// stored value changes.
        /// </summary>
        public static void SetProjectDeploymentState(DeviceInfo deviceInfo, bool deployed)
        {
            IniDocument iniFile = new IniDocument();
            string path = Path.Combine(SpecialPath.PhotoScanDataFolder, DeployFlagFile);
            iniFile.Load(path);
            string modelString = "Model" + deviceInfo.ModelId.ToString("X4");
            // Deployed is written as 0 and not deployed as 1 (the default, which IsProjectDeployed
            // reads as not deployed), when the stored value differs.
            int value = deployed ? 0 : 1;
            if (value != iniFile.GetValueAsInt(modelString, DeployFlagKey, 1))
            {
                iniFile.SetValueAsInt(modelString, DeployFlagKey, value);
                iniFile.Save(path);
            }
        }

        private void LoadPredefinedProjects()
        {
            // The null project is added even when the folder below cannot be read.
            projects.Add(ProjectInfo.CreateNullProject());

            // An exception from listing the folder or from one file ends the loop, so later .plg
            // files are skipped while earlier ones stay.
            try
            {
                var paths = Directory.GetFiles(SpecialPath.AppInfoFolder, "*.plg");
                foreach (var path in paths)
                {
                    var pi = new ProjectInfo(path, true);
                    if (pi.IsActionValid)
                    {
                        projects.Add(pi);
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void LoadCustomProjects()
        {
            string customSettingDir = CustomSettingDir;
            // A missing folder just means no custom projects; other I/O errors here propagate to
            // Create's caller.
            if (!Directory.Exists(customSettingDir)) return;

            string[] files = Directory.GetFiles(customSettingDir, "*.plg");
            foreach (string path in files)
            {
                projects.Add(new ProjectInfo(path, false));
            }
        }

        public ProjectInfo CreateProject()
        {
            ProjectInfo projInfo = new ProjectInfo();
            projInfo.Id = FindEmptyId();
            projects.Add(projInfo);
            return projInfo;
        }

        /// <summary>
        /// Every ID in use goes into a dictionary used as a set, where duplicates collapse, and the
        /// lowest free ID in range is returned, or 0 when all 100 are taken.
        /// </summary>
        private int FindEmptyId()
        {
            Dictionary<int, int> existId = new Dictionary<int, int>();
            foreach (ProjectInfo projInfo in projects)
            {
                existId[projInfo.Id] = 0;
            }

            for (int id = ProjectIdStart; id < ProjectIdEnd; id++)
            {
                if (!existId.ContainsKey(id)) return id;
            }

            return 0;
        }

        /// <summary>
        /// LinkDemand requires the immediate caller to hold unmanaged-code permission; the run uses
        /// the current Device.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public ProjectResultCode RunProject(IntPtr parentWindowHandle, ProjectInfo pi, IProjectProgressCallback progressCallback, FileNameRequiredDelegate fileNameRequiredDelegate)
        {
            return JobRunnerImpl.RunProject(parentWindowHandle, Device, pi, progressCallback, fileNameRequiredDelegate, false);
        }

        public ProjectInfo DuplicateProject(ProjectInfo pi)
        {
            // The copy gets a fresh ID so it does not share one with its source.
            ProjectInfo newProject = new ProjectInfo(pi);
            newProject.Id = FindEmptyId();
            projects.Add(newProject);
            return newProject;
        }

        public void DeleteProject(ProjectInfo pi)
        {
            // Removes the first matching entry and does nothing when the project is absent.
            projects.Remove(pi);
        }

        public void ReplaceProject(ProjectInfo oldProject, ProjectInfo newProject)
        {
            // Matching uses ==, so the replacement keeps the old project's position; if the old
            // one is not found, the new one is appended.
            int pos = projects.FindIndex((pi) =>
            {
                return pi == oldProject;
            });
            if (pos >= 0)
            {
                projects.RemoveAt(pos);
                projects.Insert(pos, newProject);
            }
            else
            {
                projects.Add(newProject);
            }
        }
    }
}
