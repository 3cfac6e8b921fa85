/*
 * Describes one kind of action. The file-based constructor reads an INI descriptor for the
 * caption, plugin module names, type id, accepted save formats and flags. The Guid constructor
 * builds a built-in kind that accepts every SaveFormat. When an action or a settings UI is needed,
 * the class loads the named plugin assembly from the directory of the running assembly, creates a
 * factory by its fixed full type name and asks it to build the object for TypeId. A missing module
 * or factory class, or any of the caught load failures, yields null rather than an exception. The
 * configured ActionProject entries are replaced as a whole through SetActions and read back lazily
 * through Actions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Mivolix.Action;

namespace DocumentCapture {
    public class ActionManager {

        /// <summary>
        /// Filter value meaning all formats. It is only recognised as the first comma-separated
        /// entry, and it is compared without trimming, so " *" is not a wildcard.
        /// </summary>
        const string WildCard = "*";
        const string ActionFactoryClassName = "Mivolix.Action.ActionFactory";

        /// <summary>
        /// Configured action instances of this kind; SetActions replaces them and never merges
        /// them.
        /// </summary>
        readonly List<ActionProject> actions = new List<ActionProject>();

        SaveFormat[] supportedFileTypes = new SaveFormat[0];

        /// <summary>
        /// A null or empty path gives the 'take no action' kind and skips everything below. That
        /// kind has TypeId Guid.Empty and all formats, and Id and Enabled keep their defaults of 0
        /// and false.
        /// </summary>
        public ActionManager(string file) {
            if (String.IsNullOrEmpty(file)) {
                NullInit();
                return;
            }

            IniDocument setting = new IniDocument();
            setting.Load(file);

            string dirPath = System.IO.Path.GetDirectoryName(file);

            // The caption is looked up by the descriptor's directory and its file name without
            // extension, not read from the INI keys loaded above.
            Name = ProjectUtility.LoadString(dirPath, System.IO.Path.GetFileNameWithoutExtension(file), "Caption");

            ExtensionUIModule = setting.GetValueAsString("Launch_Win", "ExtUIModule", String.Empty);
            ExtModule = setting.GetValueAsString("Launch_Win", "ExtActionModule", String.Empty);
            // new Guid throws FormatException when TypeId is absent, because the fallback is the
            // empty string.
            TypeId = new Guid(setting.GetValueAsString("Launch", "TypeId", String.Empty));
            // Icons sit in a folder named after the descriptor, next to it; for example
            // actions/scan.ini gives actions/scan/icon.png and actions/scan/icon32.png.
            IconFile = dirPath + Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(file) +
                Path.DirectorySeparatorChar + "icon.png";
            Icon32File = dirPath + Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(file) +
                Path.DirectorySeparatorChar + "icon32.png";

            // A missing AcceptableFileTypes key falls back to the wildcard, that is, every format.
            string fileFormat = setting.GetValueAsString("Launch", "AcceptableFileTypes", WildCard);
            supportedFileTypes = ParseAdiFileFormatFilter(fileFormat);

            // Integer flags: any non-zero value counts as true.
            CanDeleteFile = setting.GetValueAsInt("Launch", "CanDeleteFile", 0) != 0;
            OrderHint = setting.GetValueAsInt("Launch", "OrderHint", 0);
            DestinationSelectionToolDisabled = setting.GetValueAsInt("Launch", "DestinationSelectionToolDisabled", 0) != 0;

            // The following members must be initialized at runtime
            Id = 900;
            Enabled = true;
        }

        // Generate instance of the type ActionManager from its type id
        public ActionManager(Guid typeId, string name) {
            this.Name = name;
            this.TypeId = typeId;
            supportedFileTypes = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));
        }


        /// <summary>
        /// Both nested built-in kinds in ActionStore override this to return true.
        /// </summary>
        public virtual bool CanCreateEmptyAction {
            get {
                return false;
            }
        }

        /// <summary>
        /// Maps a comma-separated list of format names to SaveFormat values. Names are trimmed and
        /// matched case-insensitively, unknown names are dropped, and input order and duplicates
        /// are kept. Example: " pdf, png ,xyz" gives [PDF, PNG], "PDF,pdf" gives [PDF, PDF], and
        /// "*" or "*,PDF" gives every value.
        /// </summary>
        public static SaveFormat[] ParseAdiFileFormatFilter(string fileFormatFilter) {
            SaveFormat[] allFileFormats = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));

            // Each recognised name must also be a SaveFormat member name, because a match is
            // converted with Enum.Parse.
            string[] formatName = new string[] {
                "JPEG",
                "PDF",
                "BMP",
                "TIFF",
                "MultiTiff",
                "PNG",
            };

            string[] filterNames = fileFormatFilter.Split(',');
            if (filterNames.Length == 0) {
                return allFileFormats;
            }

            if (filterNames[0] == WildCard) {
                return allFileFormats;
            }

            List<SaveFormat> result = new List<SaveFormat>();
            foreach (string item in filterNames) {
                string filter = item.Trim();
                int index = Array.FindIndex<string>(formatName, delegate(string value) { return (String.Compare(value, filter, StringComparison.OrdinalIgnoreCase) == 0); });

                if (index >= 0) {
                    result.Add((SaveFormat)Enum.Parse(typeof(SaveFormat), formatName[index]));
                }
            }

            return result.ToArray();
        }

        private void NullInit() {
            Name = DocumentCaptureCore.Properties.Resources.Label_TakeNoAction;
            TypeId = Guid.Empty;
            supportedFileTypes = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that writes into it changes what
        /// IsSupported reports.
        /// </summary>
        public SaveFormat[] GetSupportedFileFormat() {
            return supportedFileTypes;
        }

        public bool CanDeleteFile { get; protected set; }

        public string IconFile { get; protected set; }

        public string ExtModule { get; protected set; }

        public string ExtensionUIModule { get; protected set; }

        public string Name { get; protected set; }

        public int Id { get; protected set; }

        public string SettingBaseLocation { get; protected set; }

        public Guid TypeId { get; protected set; }

        public bool DestinationSelectionToolDisabled { get; protected set; }

        public string Icon32File { get; protected set; }

        public bool HasSettingUI {
            get { return !String.IsNullOrEmpty(ExtensionUIModule); }
        }

        /// <summary>
        /// Yields from the live list, so calling SetActions while enumerating makes the List
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<ActionProject> Actions {
            get {
                foreach (var ap in actions) {
                    yield return ap;
                }
            }
        }

        /// <summary>
        /// True for every kind except the one whose TypeId equals the fixed id below.
        /// </summary>
        public bool IsSaveRequired {
            get {
                Guid PrintActionTypeId = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");
                return (this.TypeId != PrintActionTypeId);
            }
        }

        public bool Enabled { get; set; }

        public int OrderHint { get; set; }


        /// <summary>
        /// Loads ExtModule from the running assembly's directory, creates the factory class by its
        /// fixed name, and passes TypeId and the settings file path to it. Returns null when no
        /// module is set, when CreateInstance finds no such type, or when one of the listed
        /// exceptions is caught.
        /// </summary>
        public virtual IAction CreateAction(string file) {
            if (!String.IsNullOrEmpty(ExtModule)) {
                try {
                    string installBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    Assembly assm = Assembly.LoadFile(Path.Combine(installBase, ExtModule));
                    IActionFactory factory = (IActionFactory)assm.CreateInstance(ActionFactoryClassName);
                    if (factory != null) {
                        return factory.Create(TypeId, file);
                    }
                } catch (System.IO.FileLoadException) {
                } catch (BadImageFormatException) {
                } catch (System.IO.FileNotFoundException) {
                } catch (System.InvalidOperationException) {
                    File.Delete(file);
                } catch (InvalidCastException) {
                }
            }
            return null;
        }


        /// <summary>
        /// Same loading steps as CreateAction but using ExtensionUIModule. The runner UI comes from
        /// the same factory class that CreateSettingForm uses.
        /// </summary>
        public IActionRunnerUI CreateRunnerForm() {
            if (!String.IsNullOrEmpty(ExtensionUIModule)) {
                try {
                    string installBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Assembly assm = Assembly.LoadFile(Path.Combine(installBase, ExtensionUIModule));
                    const string SettingUIFactoryClassName = "Mivolix.Action.SettingUIFactory";
                    IActionSettingUIFactory factory = (IActionSettingUIFactory)assm.CreateInstance(SettingUIFactoryClassName);
                    if (factory != null) {
                        return factory.CreateRunnerUI(TypeId);
                    }
                } catch (System.IO.FileLoadException) {
                } catch (BadImageFormatException) {
                } catch (System.IO.FileNotFoundException) {
                } catch (TypeLoadException) {
                }
            }
            return null;
        }

        /// <summary>
        /// Uses a second factory class name and interface, separate from CreateSettingForm. Each
        /// method returns null when its own factory class is absent from the module.
        /// </summary>
        public IActionSettingUI2 CreateSettingControl() {
            if (!String.IsNullOrEmpty(ExtensionUIModule)) {
                try {
                    string installBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Assembly assm = Assembly.LoadFile(Path.Combine(installBase, ExtensionUIModule));
                    const string SettingUIFactoryClassName = "Mivolix.Action.SettingUIFactory2";
                    IActionSettingUIFactory2 factory = (IActionSettingUIFactory2)assm.CreateInstance(SettingUIFactoryClassName);
                    if (factory != null) {
                        return factory.Create(TypeId);
                    }
                } catch (System.IO.FileLoadException) {
                } catch (BadImageFormatException) {
                } catch (System.IO.FileNotFoundException) {
                } catch (TypeLoadException) {
                }
            }
            return null;
        }

        public IActionSettingUI CreateSettingForm() {
            if (!String.IsNullOrEmpty(ExtensionUIModule)) {
                try {
                    string installBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Assembly assm = Assembly.LoadFile(Path.Combine(installBase, ExtensionUIModule));
                    const string SettingUIFactoryClassName = "Mivolix.Action.SettingUIFactory";
                    IActionSettingUIFactory factory = (IActionSettingUIFactory)assm.CreateInstance(SettingUIFactoryClassName);
                    if (factory != null) {
                        return factory.Create(TypeId);
                    }
                } catch (System.IO.FileLoadException) {
                } catch (BadImageFormatException) {
                } catch (System.IO.FileNotFoundException) {
                } catch (TypeLoadException) {
                }
            }
            return null;
        }

        /// <summary>
        /// Null simply clears the list and leaves no actions.
        /// </summary>
        public void SetActions(ActionProject[] newActions) {
            actions.Clear();

            if (newActions != null) {
                actions.AddRange(newActions);
            }
        }

        /// <summary>
        /// Linear search of the supported formats for an equal value.
        /// </summary>
        public bool IsSupported(SaveFormat currentFormat) {
            SaveFormat[] supportedFiles = GetSupportedFileFormat();
            return Array.FindIndex(supportedFiles, delegate(SaveFormat value) { return (value == currentFormat); }) >= 0;
        }

        /// <summary>
        /// Checked on every read by testing whether Icon32File exists. For built-in kinds the path
        /// is null and File.Exists returns false.
        /// </summary>
        public bool IsOnetimeActionSupported {
            get {
                return File.Exists(Icon32File);
            }
        }
    }
}
