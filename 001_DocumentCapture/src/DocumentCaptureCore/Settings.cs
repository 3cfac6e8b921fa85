/*
 * Holds the application's user settings as one shared AppGlobalSettings object, persisted with
 * XmlSerializer to a config file under the user's application data folder. SerializableDictionary
 * provides its own IXmlSerializable layout, because XmlSerializer cannot handle a Dictionary
 * directly, and so lets the per-action ActionOption map be stored. LoadFromXmlFile replaces
 * Instance with the deserialized object and keeps the current one on any failure. SaveToXmlFile
 * writes whatever Instance holds, creating a default object first if none exists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DocumentCaptureCore {
    /// <summary>
    /// Serializable Dictionary.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [Serializable()]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable {
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Needed so binary deserialization can rebuild the Dictionary base, given the
        /// [Serializable] attribute.
        /// </summary>
        protected SerializableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            base(info, context) {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SerializableDictionary() {
        }

        /// <summary>
        /// Expects &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt;
        /// children, where each key and value uses the element form XmlSerializer writes for its
        /// type. The wrapper element is consumed first, and an empty element such as
        /// &lt;ActionOptions /&gt; returns with nothing added. Add throws on a duplicate key, and
        /// entries are added to whatever the dictionary already holds.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            XmlSerializer keySer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // The loop stops at the wrapper's end tag, which is consumed after the loop.
            // MoveToContent skips whitespace between items.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the item elements; the enclosing element is written by the caller. New
        /// serializers are created on every call.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            XmlSerializer keySer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys) {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }


    /// <summary>
    /// Per-action display and behaviour options kept in ActionOptions. Defaults are: visible,
    /// transfer tool shown, empty last selection, order 0 and no file deletion.
    /// </summary>
    public class ActionOption {
        private bool visible;
        private int orderHint;
        private bool shouldDeleteFile;

        public bool Visible {
            get { return visible; }
            set { visible = value; }
        }

        public int OrderHint {
            get { return orderHint; }
            set { orderHint = value; }
        }

        public bool ShouldDeleteFile {
            get { return shouldDeleteFile; }
            set { shouldDeleteFile = value; }
        }

        public bool ShowTransferTool {
            get { return showTransferTool; }
            set { showTransferTool = value; }
        }

        public string LastSelectedId {
            get { return lastSelectedId; }
            set { lastSelectedId = value; }
        }

        /// <summary>
        /// Field initializers set these defaults before the constructor runs. XmlSerializer builds
        /// objects through the default constructor, so elements missing from the file keep these
        /// values.
        /// </summary>
        bool showTransferTool = true;
        string lastSelectedId = String.Empty;

        public ActionOption() {
            Visible = true;
        }
    }

    /// <summary>
    /// Global Application Settings. Please serialize.
    /// </summary>
    [Serializable()]
    public class AppGlobalSettings {
        private bool shouldOutputLog;
        private int appMode;
        private string logFileName;
        private int logLocationMode;

        /// <summary>
        /// Singleton instace.
        /// </summary>
        [NonSerialized]
        private static AppGlobalSettings _instance;

        /// <summary>
        /// The getter creates a default object on first use, and the setter is how LoadFromXmlFile
        /// installs the loaded object.
        /// </summary>
        [XmlIgnore()]
        public static AppGlobalSettings Instance {
            get {
                if (_instance == null) {
                    _instance = new AppGlobalSettings();
                }
                return _instance;
            }
            set {
                _instance = value;
            }
        }

        public int ViewMode {
            get;
            set;
        }

        /// <summary>
        /// Toolbar visible.
        /// </summary>
        public bool ScanToolbarVisible { get; set; }

        public bool JobToolbarVisible { get; set; }

        public bool ActionToolbarVisible { get; set; }

        public bool ImageToolbarVisible { get; set; }

        public bool StatusBarVisible { get; set; }

        public bool EditToolbarVisible { get; set; }

        /// <summary>
        /// Form is Maximized or not.
        /// </summary>
        public bool IsMaximized {
            get;
            set;
        }

        //  Form size.
        public int WindowWidth {
            get;
            set;
        }

        public int WindowHeight {
            get;
            set;
        }

        public int ScanUIMode {
            get;
            set;
        }

        public string JobSettingsSalt {
            get;
            set;
        }

        public string JobSettingsHash {
            get;
            set;
        }

        public bool IsJobSettingProtected {
            get;
            set;
        }

        public bool PreviewIsMaximized {
            get;
            set;
        }

        public int PreviewWindowWidth {
            get;
            set;
        }

        public int PreviewWindowHeight {
            get;
            set;
        }

        /// <summary>
        /// Exposed through ActionOptions for serialization. When the element is absent from the
        /// file, the empty dictionary from the constructor stays.
        /// </summary>
        private SerializableDictionary<string, ActionOption> actionSettings;

        public bool ShouldOutputLog {
            get { return shouldOutputLog; }
            set { shouldOutputLog = value; }
        }

        public SerializableDictionary<string, ActionOption> ActionOptions {
            get { return actionSettings; }
            set { actionSettings = value; }
        }

        private string customLogFolder = String.Empty;

        public string CustomLogFolder {
            get { return customLogFolder; }
            set { customLogFolder = value; }
        }

        public int LogLocationMode {
            get { return logLocationMode; }
            set { logLocationMode = value; }
        }

        public int AppUIMode {
            get { return appMode; }
            set { appMode = value; }
        }

        private string lastSelectedScanner = String.Empty;

        public string LastSelectedScanner {
            get { return lastSelectedScanner; }
            set { lastSelectedScanner = value; }
        }

        public string LogFileName {
            get { return logFileName; }
            set { logFileName = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AppGlobalSettings() {
            AppUIMode = 0;
            logFileName = "savelog.csv";
            actionSettings = new SerializableDictionary<string, ActionOption>();
            EditToolbarVisible = ScanToolbarVisible = JobToolbarVisible = ActionToolbarVisible = ImageToolbarVisible = StatusBarVisible = true;
            CustomLogFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            LogLocationMode = 0;
            ViewMode = 0;
        }

        /// <summary>
        /// Load setting from xml file.
        /// </summary>
        public static void LoadFromXmlFile() {
            // GetSettingPath also creates the settings directory if it is missing, even when only
            // loading.
            string settingPath = GetSettingPath();
            try {
                using (FileStream fs = new FileStream(settingPath, FileMode.Open, FileAccess.Read))
                using (XmlReader xmlReader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
                    XmlSerializer ser = new XmlSerializer(typeof(AppGlobalSettings));
                    // Assigned only after deserialization completes, so a failure part way through
                    // leaves the previous instance in place.
                    AppGlobalSettings.Instance = (AppGlobalSettings)ser.Deserialize(xmlReader);
                }
            } catch (IOException) {
                // File not found may not be error case.
            } catch (System.Runtime.Serialization.SerializationException) {
            } catch (System.Security.SecurityException) {
            } catch {
            }
        }

        /// <summary>
        /// Save to Xml file.
        /// </summary>
        public static void SaveToXmlFile() {
            // Only IO, serialization and security exceptions are swallowed here. Others, such as
            // InvalidOperationException from XmlSerializer, reach the caller, unlike in
            // LoadFromXmlFile, which catches everything.
            try {
                string settingPath = GetSettingPath();

                // FileMode.Create truncates an existing file before the new content is written.
                using (FileStream fs = new FileStream(settingPath, FileMode.Create, FileAccess.Write)) {
                    XmlSerializer ser = new XmlSerializer(typeof(AppGlobalSettings));
                    ser.Serialize(fs, AppGlobalSettings.Instance);
                }
            } catch (IOException) {
            } catch (System.Runtime.Serialization.SerializationException) {
            } catch (System.Security.SecurityException) {
            }
        }

        /// <summary>
        /// Builds the application data folder plus a fixed two-level subfolder and a fixed file
        /// name, creating the folder on the way.
        /// </summary>
        private static string GetSettingPath() {
            //  Do not use Regstry. Because regstry operation is restricted in low right.
            string path = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Mivolix\\Copy Utility");
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            path += "\\Copy Utility.config";
            return path;
        }
    }
}
