/*
 * Keeps one ActionManager per type id, seeded with the built-in no-action and open-folder kinds
 * plus one per descriptor file, and persists their action lists in actionTable.ini under Location.
 * Save writes an ActionTypes section listing every type. For each type it writes a count and
 * zero-padded itemNNNN keys that point to per-action sections holding the name and TypeId. Load
 * reads that layout back into each registered manager. The settings of each action live in a
 * separate <Uid>.xml file in Location, written by Update and handed to the manager when
 * CreateAction builds the runtime IAction. Location must be set before Load, Update or
 * CreateAction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ComponentModel;

namespace DocumentCapture {
    public class ActionStore {
        /// <summary>
        /// Keyed by TypeId, so Add throws ArgumentException when two kinds share an id. The
        /// no-action kind already holds Guid.Empty, so this also covers an empty descriptor path,
        /// which yields Guid.Empty too.
        /// </summary>
        private readonly Dictionary<Guid, ActionManager> actionManagerList = new Dictionary<Guid, ActionManager>();

        private const string ActionTableFile = "actionTable.ini";

        public string Location {
            get;
            set;
        }

        private const string FileExtension = ".xml";

        public ActionStore(string[] factorySettingFiles) {
            InitializeActionFactory(factorySettingFiles);
        }

        void InitializeActionFactory(string[] factorySettingFiles) {
            // Built-in kinds are registered before the descriptors, so a descriptor that reuses
            // their ids fails on Add.
            ActionManager nullactionmanager = new NullActionManager();
            ActionManager openfolderactionmanager = new OpenFolderActionManager();

            actionManagerList.Add(nullactionmanager.TypeId, nullactionmanager);
            actionManagerList.Add(openfolderactionmanager.TypeId, openfolderactionmanager);
            foreach (string file in factorySettingFiles) {
                ActionManager actionmanager = new ActionManager(file);
                actionManagerList.Add(actionmanager.TypeId, actionmanager);
            }
        }


        /// <summary>
        /// Writes entries in enumeration order with indexes 0 to n-1, then the count under the
        /// type's section. LoadActions relies on this contiguous numbering.
        /// </summary>
        private static void StoreActions(IniDocument doc, ActionManager actionManager) {
            int index = 0;
            foreach (ActionProject action in actionManager.Actions) {
                StoreActionEntry(doc, index, action);
                ++index;
            }
            doc.SetValueAsInt(actionManager.TypeId.ToString(), "count", index);
        }

        private static void StoreActionEntry(IniDocument doc, int entryIndex, ActionProject action) {
            string sectionName = action.Uid.ToString();
            string typeSectionName = action.TypeId.ToString();

            doc.SetValueAsString(sectionName, "name", action.Name);
            doc.SetValueAsString(sectionName, "TypeId", typeSectionName);
            // Example: the action at index 7 of type T gives key item0007 in section T. Its value
            // is the action's Uid, which in turn names the section holding name and TypeId.
            doc.SetValueAsString(typeSectionName, "item" + entryIndex.ToString("D4", CultureInfo.InvariantCulture), sectionName);
        }


        public void Load() {
            if (String.IsNullOrEmpty(Location)) {
                throw new InvalidOperationException("Location is empty");
            }

            Load(Path.Combine(Location, ActionTableFile));
        }

        /// <summary>
        /// Used by Update to persist straight after the in-memory lists change.
        /// </summary>
        private void Save() {
            if (String.IsNullOrEmpty(Location)) {
                throw new InvalidOperationException("Location is empty");
            }

            Save(Path.Combine(Location, ActionTableFile));
        }

        /// <summary>
        /// Builds the document from scratch, so it holds only the registered managers and their
        /// current actions.
        /// </summary>
        public void Save(string actionTableIniFile) {
            // get handle to the type section
            IniDocument doc = new IniDocument();

            // save each type
            doc.SetValueAsInt("ActionTypes", "count", actionManagerList.Count);

            int index = 0;
            // Dictionary enumeration order decides the TypeId0000, TypeId0001 numbering. Load does
            // not read this list; it looks up each registered type's section by id.
            foreach (ActionManager actionManager in actionManagerList.Values) {
                // create new type section
                string sectionName = actionManager.TypeId.ToString();

                doc.SetValueAsString("ActionTypes", "TypeId" + index.ToString("D4", CultureInfo.InvariantCulture), sectionName);
                doc.SetValueAsString(sectionName, "Module", actionManager.ExtModule);

                // save all actions
                StoreActions(doc, actionManager);
                ++index;
            }

            doc.Save(actionTableIniFile);
        }

        /// <summary>
        /// Sections for types that are not registered are ignored. A registered type without a
        /// section reads count 0 and ends up with an empty list.
        /// </summary>
        public void Load(string actionTableIniFile) {
            IniDocument doc = new IniDocument();
            doc.Load(actionTableIniFile);

            foreach (ActionManager actionManager in actionManagerList.Values) {
                LoadActions(doc, actionManager);
            }
        }

        static void LoadActions(IniDocument doc, ActionManager actionManager) {
            string typeSID = actionManager.TypeId.ToString();

            // -------- Load action list. Type1.count = number of action in gID1
            int count = doc.GetValueAsInt(actionManager.TypeId.ToString(), "count", 0);

            List<ActionProject> actions = new List<ActionProject>();

            // Reads item0000 up to count-1. A missing key comes back empty and only that slot is
            // skipped; the loop continues.
            for (int i = 0; i < count; ++i) {
                string id = doc.GetValueAsString(typeSID, "item" + i.ToString("D4", CultureInfo.InvariantCulture), String.Empty);

                ActionProject action = CreateAction(doc, typeSID, id);

                if (action != null) {
                    actions.Add(action);
                }
            }

            actionManager.SetActions(actions.ToArray());
        }

        /// <summary>
        /// new Guid throws FormatException if a stored id is not a GUID. A missing name becomes the
        /// empty string.
        /// </summary>
        static ActionProject CreateAction(IniDocument doc, string typeId, string id) {
            if (String.IsNullOrEmpty(id)) {
                return null;
            }

            return new ActionProject() {
                TypeId = new Guid(typeId),
                Uid = new Guid(id),
                Name = doc.GetValueAsString(id, "name", String.Empty),
            };
        }

        /// <summary>
        /// Returns null for an unregistered type; otherwise the manager receives the path
        /// &lt;Location&gt;/&lt;actionUid&gt;.xml. The built-in kinds ignore that path.
        /// </summary>
        public Mivolix.Action.IAction CreateAction(Guid typeId, Guid actionUid) {
            // Checked before the type lookup, so an unset Location throws even for an unknown
            // type.
            if (!String.IsNullOrEmpty(Location)) {
                if (actionManagerList.ContainsKey(typeId)) {
                    return actionManagerList[typeId].CreateAction(Path.Combine(Location, actionUid.ToString() + FileExtension));
                }
            } else {
                throw new InvalidOperationException("Please initialize database location before calling this method.");
            }
            return null;
        }

        public ActionManager GetActionManager(Guid typeId) {
            if (actionManagerList.ContainsKey(typeId)) {
                return actionManagerList[typeId];
            }

            return null;
        }

        /// <summary>
        /// Replaces the whole list for one type. Old settings files are deleted first, each new
        /// action saves itself to &lt;Location&gt;/&lt;Id&gt;.xml, then the manager's list is
        /// swapped and the table is rewritten. The deletion must come first because it walks the
        /// old list, which SetActions discards.
        /// </summary>
        public void Update(Guid typeId, Mivolix.Action.IAction[] actions) {
            ActionProject[] actionList = new ActionProject[actions.Length];
            ActionManager targetManager = GetActionManager(typeId);

            DeleteActionSettings(targetManager);

            if (!String.IsNullOrEmpty(Location)) {
                // Makes sure the folder exists before the actions write their files into it.
                System.IO.Directory.CreateDirectory(Location);
            }

            int index = 0;
            foreach (Mivolix.Action.IAction action in actions) {
                actionList[index] = new ActionProject(action);
                string filename = Path.Combine(Location, action.Id.ToString() + FileExtension);
                action.Save(filename);
                ++index;
            }

            targetManager.SetActions(actionList);
            Save();
        }

        /// <summary>
        /// Files that cannot be removed because of IO or permission errors are left in place
        /// without notice.
        /// </summary>
        private void DeleteActionSettings(ActionManager targetManager) {
            foreach (ActionProject action in targetManager.Actions) {
                string filename = Path.Combine(Location, action.Uid.ToString() + FileExtension);
                if (File.Exists(filename)) {
                    try {
                        File.Delete(filename);
                    } catch (System.IO.IOException) {
                    } catch (UnauthorizedAccessException) {
                    }
                }
            }
        }

        /// <summary>
        /// Enumerated lazily over the dictionary values, in dictionary order.
        /// </summary>
        public IEnumerable<ActionManager> Item {
            get {
                foreach (var am in actionManagerList.Values) {
                    yield return am;
                }
            }
        }


        /// <summary>
        /// Built-in kind whose actions open a folder in the desktop shell. OrderHint -1 sits below
        /// the descriptor default of 0.
        /// </summary>
        class OpenFolderActionManager : ActionManager {
            private static readonly Guid OpenFolderActionTypeId = new Guid("893E1127-852A-4032-977B-3DD51C30B294");
            public OpenFolderActionManager()
                : base(OpenFolderActionTypeId, DocumentCaptureCore.Properties.Resources.String_OpenFolder) {
                OrderHint = -1;
            }

            public override bool CanCreateEmptyAction {
                get {
                    return true;
                }
            }

            public override Mivolix.Action.IAction CreateAction(string file) {
                return new SimpleOpenFolderAction();
            }

            /// <summary>
            /// Keeps only the first folder it receives: the first AddFile sets it and later files
            /// are ignored. SetParameter("BaseFolder") can still overwrite it at any time.
            /// </summary>
            class SimpleOpenFolderAction : Mivolix.Action.IAction {
                private string targetFolder;

                /// <summary>
                /// On other platforms, starting a process with only the quoted folder path hands it
                /// to the shell's default opener.
                /// </summary>
                private void OpenFolderWithExplorer() {
                    // Mono's shell does not open folders, so there the desktop's opener does.
                    if (Environment.OSVersion.Platform == PlatformID.Unix) {
                        using (System.Diagnostics.Process.Start("xdg-open", "\"" + targetFolder + "\"")) {
                        }
                        return;
                    }
                    using (System.Diagnostics.Process.Start("\"" + targetFolder + "\"")) {
                    }
                }

                #region IAction メンバー

                public void AddFile(Mivolix.Action.IFileInfo fileInfo) {
                    if (!String.IsNullOrEmpty(targetFolder)) {
                        return;
                    }
                    // Starts with the folder of the file, then switches to the BaseFolder property
                    // if that names an existing directory. A null value fails Directory.Exists,
                    // and an exception from reading or casting the property keeps the file's
                    // folder.
                    targetFolder = Path.GetDirectoryName(fileInfo.FileName);

                    try {
                        string baseFolder = (string)fileInfo.GetProperty("BaseFolder");
                        if (Directory.Exists(baseFolder)) {
                            targetFolder = baseFolder;
                        }
                    } catch (Exception) {
                    }
                }

                public bool Cancel() {
                    return true;
                }

                /// <summary>
                /// Reports 100 percent once the opener has been started, with no intermediate
                /// progress.
                /// </summary>
                public void DoAction() {
                    OpenFolderWithExplorer();
                    if (ProgressChanged != null) {
                        ProgressChanged(this, new ProgressChangedEventArgs(100, null));
                    }
                }

                /// <summary>
                /// Id and Name are constant and their setters do nothing; together with the empty
                /// Save, this action leaves nothing to persist.
                /// </summary>
                public Guid Id {
                    get {
                        return Guid.Empty;
                    }
                    set {
                    }
                }

                public string Name {
                    get {
                        return String.Empty;
                    }
                    set {
                    }
                }

                public event ProgressChangedEventHandler ProgressChanged;

                public void Save(string fileName) {
                }

                public void SetParameter(string name, object value) {
                    if (name == "BaseFolder" && value is string) {
                        targetFolder = (string)value;
                    }
                }

                public Guid TypeId {
                    get {
                        return OpenFolderActionTypeId;
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Registered under Guid.Empty with OrderHint -99. Its action accepts files and reports
        /// completion without doing any work.
        /// </summary>
        class NullActionManager : ActionManager {
            private static readonly Guid NullActionTypeId = Guid.Empty;
            public NullActionManager()
                : base(NullActionTypeId, DocumentCaptureCore.Properties.Resources.Label_TakeNoAction) {
                OrderHint = -99;
            }

            public override bool CanCreateEmptyAction {
                get {
                    return true;
                }
            }

            /// <summary>
            /// Ignores the settings path and returns a new stateless action on each call.
            /// </summary>
            public override Mivolix.Action.IAction CreateAction(string file) {
                return new NullAction();
            }

            class NullAction : Mivolix.Action.IAction {
                #region IAction メンバー

                public void AddFile(Mivolix.Action.IFileInfo fileInfo) {
                }

                public bool Cancel() {
                    return true;
                }

                public void DoAction() {
                    if (ProgressChanged != null) {
                        ProgressChanged(this, new ProgressChangedEventArgs(100, null));
                    }
                }

                public Guid Id {
                    get {
                        return Guid.Empty;
                    }
                    set {
                    }
                }

                public string Name {
                    get {
                        return String.Empty;
                    }
                    set {
                    }
                }

                public event ProgressChangedEventHandler ProgressChanged;

                public void Save(string fileName) {
                }

                public void SetParameter(string name, object value) {
                }

                public Guid TypeId {
                    get {
                        return NullActionTypeId;
                    }
                }

                #endregion
            }
        }
    }
}
