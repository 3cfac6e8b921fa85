/*
 * Builds the list of scanner events a driver can raise and the event-to-project assignments kept
 * for that driver in an INI file. The constructor first loads the events from the .plg files that
 * match the ID table. It then reads the assignments from section DCEX. plus the driver name, so
 * mapping lookups only cover events already in the list. GetMappedProjectId falls back to an
 * event's default project when nothing is assigned. SetProject changes an assignment in memory,
 * and Save writes the assignments back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DocumentCapture
{
    /// <summary>
    /// 選択したデバイスに割り当て可能なイベント情報のマネージです。
    /// </summary>
    class DeviceEventManager
    {
        /// <summary>
        /// アプリケーションで共通のキー
        /// </summary>
        private const string DocumentCaptureEvent = "DCEX.";

        /// <summary>
        /// TWAインターフェイスをサポートしているデバイスドライバ名。
        /// </summary>
        private readonly string deviceDriverName;

        /// <summary>
        /// イベント数を取得します。
        /// </summary>
        public int EventCount
        {
            get
            {
                return this.eventInfoList.Count;
            }
        }

        /// <summary>
        /// Yields the events lazily in ascending ID order, as sorted by LoadEvents; the list must
        /// not change while a caller enumerates it.
        /// </summary>
        public IEnumerable<EventInfo> Events
        {
            get
            {
                foreach (EventInfo ei in this.eventInfoList)
                {
                    yield return ei;
                }
            }
        }

        /// <summary>
        /// イベントIDのマッピングテーブルを取得します。
        /// </summary>
        /// <remarks>要素はキーをイベントID、値をプロジェクトIDとする辞書形式です</remarks>
        private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();

        /// <summary>
        /// イベント一覧を取得します。
        /// </summary>
        private List<EventInfo> eventInfoList = new List<EventInfo>();

        /// <summary>
        /// DeviceEventManager クラスにイベントテーブルを読み込んだ新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="idTable">イベントIDテーブル</param>
        /// <param name="driverName">ドライバ名称</param>
        /// <param name="eventType">イベントの種類</param>
        /// <param name="modelId">モデルID</param>
        public DeviceEventManager(EventIdTable idTable, string driverName, ScannerEventType eventType, int modelId)
        {
            // Only the table is checked; a null driver name is stored as it is.
            if (idTable == null) { throw new ArgumentNullException("idTable"); }

            this.deviceDriverName = driverName;
            // Events must be loaded before the mapping, because LoadEventMapping only looks up IDs
            // that are present in eventInfoList.
            this.LoadEvents(eventType, idTable, modelId);
            this.LoadEventMapping(driverName);
        }

        #region -- テスト用関数 --
        /// <summary>
        /// Conditional removes every call to this method when DEBUG is not defined; in a debug
        /// build it replaces both collections with the objects passed in.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal void TestInitialize(List<EventInfo> eventInfo, Dictionary<int, int> eventProjectMapping)
        {
            this.eventMappingTable = eventProjectMapping;
            this.eventInfoList = eventInfo;
        }


        /// <summary>
        /// Leaves both collections empty and the driver name null, and reads no file.
        /// </summary>
        internal DeviceEventManager()
        {
        }
        #endregion

        /// <summary>
        /// 設定されたイベントを取得します。
        /// </summary>
        /// <param name="driverName">ドライバ名称</param>
        private void LoadEventMapping(string driverName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.EventMappingFile);
            foreach (EventInfo ei in this.eventInfoList)
            {
                string eventIdStr = ei.Id.ToString(CultureInfo.InvariantCulture);
                // The key is the ID in invariant culture, so it reads 12 on any locale; a missing
                // key returns -1.
                int mappedProject = doc.GetValueAsInt(DocumentCaptureEvent + driverName, eventIdStr, -1);
                // Negative values are treated as unassigned, while 0 is accepted as a project ID.
                if (mappedProject >= 0)
                {
                    this.eventMappingTable[ei.Id] = mappedProject;
                }
            }
        }

        /// <summary>
        /// 指定したイベントに割り当てられたプロジェクトIDを取得する。
        /// </summary>
        /// <param name="ei">対象のイベント情報。</param>
        public int GetMappedProjectId(EventInfo ei)
        {
            // For an event with no stored assignment, the event's own default is returned and
            // nothing is added to the table.
            if (this.eventMappingTable.ContainsKey(ei.Id))
            {
                return this.eventMappingTable[ei.Id];
            }
            else
            {
                return ei.DefaultProjectId;
            }
        }

        /// <summary>
        /// イベント一覧に指定したイベントIDが値として存在するかどうかを取得する。
        /// </summary>
        /// <param name="eventId">検索するイベント ID </param>
        /// <returns>値が正常に見つかった場合は true。値が見つからなかった場合は false。</returns>
        public bool ContainsEventId(int eventId)
        {
            return this.eventInfoList.FindIndex(delegate(EventInfo ei) { return ei.Id == eventId; }) >= 0;
        }

        /// <summary>
        /// 指定したイベントに割り当てるプロジェクトを設定する。
        /// </summary>
        /// <param name="ei">更新対象のイベント</param>
        /// <param name="projectInfo">割り当てるプロジェクト情報</param>
        public void SetProject(EventInfo ei, ProjectInfo projectInfo)
        {
            // Unknown events and projects the event does not support are ignored without an error,
            // and the previous assignment stays.
            if (this.ContainsEventId(ei.Id) && ei.IsSupported(projectInfo))
            {
                this.eventMappingTable[ei.Id] = projectInfo.Id;
            }
        }

        /// <summary>
        /// 一覧にイベントを読み込みます。
        /// </summary>
        private void LoadEvents(ScannerEventType eventType, EventIdTable table, int modelId)
        {
            this.eventInfoList.Clear();

            int[] eventIdTable = table.CreateTable();
            // A null table is treated as invalid data.
            if (eventIdTable == null) { throw new InvalidDataException(); }

            string[] files = Directory.GetFiles(SpecialPath.EventInfoDir, "*.plg");
            EventInfo jobEventInfo = null;
            foreach (string filePath in files)
            {
                EventInfo ei = new EventInfo(filePath, modelId);
                // The predicate also returns true for the default job event whenever the table is
                // not empty, so that event is kept even if its ID is not listed; with an empty
                // table nothing matches.
                if (System.Array.FindIndex(eventIdTable, delegate(int n) { return n == ei.Id || ei.Id == table.DefaultJobEventId; }) >= 0)
                {
                    if (ei.Id != table.DefaultJobEventId)
                    {
                        this.AddEvent(ei);
                    }
                    else
                    {
                        // The default job event is held back as a template instead of joining the
                        // list.
                        jobEventInfo = ei;
                    }
                }
            }
            // With no event loaded at all there is no template, and the list stays empty.
            if (eventType == ScannerEventType.Job && (jobEventInfo != null || this.eventInfoList.Count > 0))
            {
                if (jobEventInfo == null)
                {
                    jobEventInfo = this.eventInfoList[0];   // 仕方がないので先頭の物をテンプレートにする
                }
                // Example: with table {1, 2, 3} and files with ID 1 and the default job ID, ID 1
                // comes from its file, while 2 and 3 are built from the job template.
                this.BuildJobEventInfo(jobEventInfo, eventIdTable);
            }
            // Sorting by ID keeps the order independent of the order in which the files were
            // found; events with equal IDs compare as equal and have no guaranteed order.
            this.eventInfoList.Sort(
                delegate(EventInfo e0, EventInfo e1)
                {
                    return e0.Id == e1.Id ? 0 : 
                           e0.Id < e1.Id ? -1 : 1;
                });
        }

        /// <summary>
        /// ＪＯＢイベント情報を構築します。
        /// </summary>
        private void BuildJobEventInfo(EventInfo templateEvent, int[] eventIdTable)
        {
            foreach (int eventId in eventIdTable)
            {
                // Only IDs that have no event yet get a copy, so events from files take precedence
                // over template copies; if the default job ID is in the table, a copy with that ID
                // is added as well.
                if (this.eventInfoList.FindIndex(delegate(EventInfo ei) { return ei.Id == eventId; }) < 0)
                {
                    EventInfo ei = new EventInfo(templateEvent, eventId);
                    this.AddEvent(ei);
                }
            }
        }

        /// <summary>
        /// イベントを追加します。
        /// </summary>
        private void AddEvent(EventInfo ei)
        {
            this.eventInfoList.Add(ei);
        }

        /// <summary>
        /// 変更内容をファイルに反映します。
        /// </summary>
        internal void Save()
        {
            string mapFile = SpecialPath.EventMappingFile;
            // With no events nothing is written, not even the HasDCU value.
            if (EventCount == 0)
            {
                return;
            }
            IniDocument doc = new IniDocument();
            doc.Load(mapFile);

            string sectionName = DocumentCaptureEvent + this.deviceDriverName;

            doc.SetValueAsInt(sectionName, "HasDCU", 1);
            // Only entries in the table are written: those read from the file and those changed by
            // SetProject; events still on their default project get no key.
            foreach (int eventId in this.eventMappingTable.Keys)
            {
                int mapProId = this.eventMappingTable[eventId];
                doc.SetValueAsInt(sectionName, eventId.ToString(CultureInfo.InvariantCulture), mapProId);
            }
            doc.Save(mapFile);
        }
    }
}
