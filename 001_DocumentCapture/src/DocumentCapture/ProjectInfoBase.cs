/*
 * Models a capture project whose settings are kept in an ini file. Next to that file is a support
 * folder named after the project Uid, which holds the String.def caption file. ProjectInfoBase
 * carries the identity fields (Id, Uid, type mask, Action). Its Save sets ProjectFile, creates the
 * support folder, writes the properties into a fresh document, writes the caption file and then
 * saves the ini. ProjectInfo adds the scan profile, icon, launch command and display settings. Its
 * file constructor reads all of these back. Its SaveProperties override extends the base keys and
 * also writes the scan profile to its own file. Attached action properties are only kept in
 * memory.
 */
using System;
using System.IO;

namespace DocumentCapture
{
  /// <summary>
  /// Projectoの共通部分
  /// </summary>
  public abstract class ProjectInfoBase
  {
    
    /// <summary>
    /// Actionが無いときに設定する値
    /// </summary>
    protected const int NoActionId = -1;
    
    /// <summary>
    /// Event_Launch_Win 情報.iniへの保存に使用する
    /// </summary>
    protected const string EventLaunchKey = "Event_Launch_Win";
    
    /// <summary>
    /// Launch 情報.iniへの保存に使用する
    /// </summary>
    protected const string LaunchKey = "Launch";
    
    /// <summary>
    /// 無効な値として0を使用する
    /// </summary>
    protected const int NullId = 0;

    /// <summary>
    /// プロジェクト名
    /// </summary>
    /// <value>プロジェクト名</value>
    public string Name { get; set; }
    /// <summary>
    /// 説明文
    /// </summary>
    /// <value>説明文</value>
    public string Description { get; set; }
    /// <summary>
    /// プロジェクトID
    /// </summary>
    /// <value>ID</value>
    public int Id { get; set; }
    
    /// <summary>
    /// プロジェクトのUID
    /// </summary>
    /// <value>UID</value>
    public Guid Uid { get; protected set; }
    
    /// <summary>
    /// プロジェクトが対応している出力ファイルのタイプ
    /// </summary>
    /// <value>タイプのFlag</value>
    public int ProjectTypeMask { get; protected set; }

    /// <summary>
    /// プロジェクトから呼び出すアプリ。Windowsアプリケーションだけではなく、Scanフォルダの監視なども含む
    /// </summary>
    /// <value>Action</value>
    public ActionProject Action { get; set; }
    
    /// <summary>
    /// 情報.iniへのパス
    /// </summary>
    /// <value>情報.iniへのパス</value>
    public string ProjectFile { get; protected set; }
    
    /// <summary>
    /// Projectのキャプションが記述された情報.iniへのパス
    /// </summary>
    /// <value>Projectのキャプションが記述された情報.iniへのパス</value>
    protected string CaptionFileName
    {
      get
      {
        // The caption file always sits inside the Uid-named support folder, so it inherits that
        // folder's rule of throwing when ProjectFile is empty.
        return Path.Combine(SupportDataDirectory, "String.def");
      }
    }

    /// <summary>
    /// キャプションや分離紙画像の保管フォルダを取得する
    /// </summary>
    /// <value>分離紙画像の保管フォルダを取得する。（情報.iniがある場所）_Projectの名称</value>
    protected string SupportDataDirectory
    {
      get
      {
        // Before a Save or a file load sets ProjectFile, this throws InvalidOperationException.
        if (string.IsNullOrEmpty(ProjectFile))
          throw new InvalidOperationException();
      
        // For example, "dir\proj.ini" with a given Uid gives "dir\<Uid>". The folder is named
        // after the Uid, not after the ini file name.
        return Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + this.Uid.ToString();
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfoBase"/> class.
    /// </summary>
    public ProjectInfoBase()
    {
      // Every new project gets a fresh random Uid, so two new projects never share a support
      // folder. Id starts at NullId (0).
      this.Uid = System.Guid.NewGuid();
      this.Id = NullId;
      Action = new ActionProject();
      Name = "Job";
    }
    

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfoBase"/> class.
    /// </summary>
    /// <param name="info">Original Object.</param>
    public ProjectInfoBase(ProjectInfoBase info)
    {
      // A copy gets its own new Uid, so when saved it writes its own support folder and scan file.
      // ProjectFile is not copied and stays empty until Save.
      this.Uid = System.Guid.NewGuid();
      this.Id = info.Id;
      this.Action = info.Action;
      this.Name = info.Name;
      this.Description = info.Description;

      this.ProjectTypeMask = info.ProjectTypeMask;
    }

    /// <summary>
    /// 設定を保存する
    /// </summary>
    /// <param name="fileName">保存する先になるファイル名</param>
    public void Save(string fileName)
    {
      // A new empty document is used: SaveProperties writes every key that is loaded.
      var doc = new IniDocument();

      // ProjectFile must be set first, because SupportDataDirectory throws while it is empty.
      ProjectFile = fileName;
      Directory.CreateDirectory(SupportDataDirectory);

      // The properties go into an empty document, so the file ends up holding only the keys that
      // SaveProperties writes.
      SaveProperties(doc);
      SaveCaptionString();

      // The ini is written last, after the caption file and, in ProjectInfo, after the scan
      // profile file.
      doc.Save(fileName);
    }

    /// <summary>
    /// キャプション等の文字列を.raw形式で保存
    /// </summary>
    private void SaveCaptionString()
    {
      if (!string.IsNullOrEmpty(SupportDataDirectory))
      {
        Directory.CreateDirectory(SupportDataDirectory);
      }

      // The caption file is a separate ini document with section "String" and the keys "Caption"
      // and "Description". It is overwritten on each save.
      string fileName = CaptionFileName;
      IniDocument doc = new IniDocument();
      doc.SetValueAsString("String", "Caption", Name);
      doc.SetValueAsString("String", "Description", Description);
      doc.Save(fileName);
    }
    /// <summary>
    /// Saves the properties.
    /// </summary>
    /// <param name="document">The document.</param>
    protected virtual void SaveProperties(IniDocument document)
    {
      document.SetValueAsInt(LaunchKey, "ProjectID", Id);
      document.SetValueAsString(LaunchKey, "ProjectUid", Uid.ToString());
      // When there is no Action, NoActionId (-1) is stored.
      document.SetValueAsInt(LaunchKey, "ActionID", Action != null ? Action.Id : NoActionId);
      // The mask is written through ProjectUtility.CreateHexString; the ProjectInfo file
      // constructor reads "ProjectType" back as a base-16 number.
      document.SetValueAsString(LaunchKey, "ProjectType", ProjectUtility.CreateHexString(ProjectTypeMask));
      document.SetValueAsString(LaunchKey, "ProjectVersion", "3.0");
      document.SetValueAsString(EventLaunchKey, "ProjectAppName", String.Empty);

      // The Action's identifiers are written only when there is an Action, so a file saved without
      // one has no ExtActionUid or ExtActionTypeId keys, and loading then gives Guid.Empty.
      if (Action != null)
      {
        document.SetValueAsString(EventLaunchKey, "ExtActionUid", Action.Uid.ToString());
        document.SetValueAsString(EventLaunchKey, "ExtActionTypeId", Action.TypeId.ToString());
      }

    }

    /// <summary>
    /// 情報.ini以外のキャプションが記されたファイルを読み取る
    /// </summary>
    /// <param name="fileName">情報.iniのパス</param>
    protected void LoadCaptionString(string fileName)
    {
      // The Uid must already be set, because it picks the folder: when "<dir>\<Uid>" exists, the
      // Uid is the name passed to LoadString; otherwise the ini file name without its extension is
      // passed.
      string directoryName = Path.GetDirectoryName(fileName);
      string name = Path.GetFileNameWithoutExtension(fileName);
      string supportDataDirectory = directoryName + Path.DirectorySeparatorChar + this.Uid.ToString();

      if (Directory.Exists(supportDataDirectory))
      {
        name = Uid.ToString();
      }

      // Both strings are read through ProjectUtility.LoadString using the directory and the name
      // chosen above.
      Name = ProjectUtility.LoadString(directoryName, name, "Caption");
      Description = ProjectUtility.LoadString(directoryName, name, "Description");
    }
  }

  /// <summary>
  /// 情報.iniから情報を復元する
  /// </summary>
  public class ProjectInfo : ProjectInfoBase
  {
    /// <summary>
    /// 最終読み取りで指定されたアプリケーションの属性値
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Object> attachedActionProperties;

    /// <summary>
    /// スキャン情報.currentを取得または設定します。
    /// </summary>
    /// <value>スキャン情報.currentを取得または設定します。</value>
    public ScanSetting ScanProfile { get; set; }

    /// <summary>
    /// 情報.iniと同じフォルダにあるスキャン情報へのパス
    /// </summary>
    /// <value>スキャン情報へのパス</value>
    public string ScanSettingFile { get; protected set; }
    
    /// <summary>
    /// プロジェクトに使用するアイコンへのパス
    /// </summary>
    /// <value>アイコンへのパス</value>
    public string IconFile { get; set; }
    
    /// <summary>
    /// プロジェクトに使用されるデフォルトプロジェクトかどうか
    /// </summary>
    /// <value>RO</value>
    public bool Predefined { get; protected set; }
    
    /// <summary>
    /// 送信完了後にファイルを削除するかどうか。trueなら削除する
    /// </summary>
    /// <value>送信完了後にファイルを削除するかどうか</value>
    public bool DeleteFileAfterSent { get; set; }
    
    /// <summary>
    /// appのレジストリエントリへのパス
    /// </summary>
    /// <value>appのレジストリエントリへのパス</value>
    public string AppRegKey { get; protected set; }
    
    /// <summary>
    /// appのファイルパス（実行ファイル名を含む）
    /// </summary>
    /// <value>Originalのファイルパス</value>
    public string AppExeName { get; protected set; }
    
    /// <summary>
    /// appのコマンドラインオプション
    /// </summary>
    /// <value>appのコマンドラインオプション</value>
    public string CmdOption { get; set; }
    
    /// <summary>
    /// 送信タスク表示オプションのフラグ（情報.ini参照）
    /// </summary>
    /// <value>送信タスクオプションのフラグ</value>
    public int ShowFlag { get; set; }
    
    /// <summary>
    /// メインメニューに表示する順番
    /// </summary>
    /// <value>メインメニューに表示する順番 低い方がメニューの上に表示される</value>
    public int OrderHint { get; set; }

    /// <summary>
    /// ActionがfolderWatchの場合に設定ファイルにより有効化されて居るかどうか
    /// </summary>
    /// <value>ActionがfolderWatchの場合に設定ファイルにより有効化されて居るかどうか</value>
    public bool IsActionValid
    {
      get
      {
        // Only an Action with Id 900 is checked for an installed application; every other Id
        // counts as valid.
        return Action.Id == 900 ? ValidateActionIsInstalled() : true;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfo"/> class.
    /// </summary>
    public ProjectInfo()
    {
      // A new project starts with automatic scan choices and a type mask of 3. ScanSettingFile
      // stays empty until SaveProperties assigns it.
      Predefined = false;
      ScanSettingFile = String.Empty;
      ScanProfile = new ScanSetting();
      ScanProfile.ResolutionIndex = ResolutionIndex.Low;
      ScanProfile.DocumentSource = DocumentSource.Auto;
      ScanProfile.PaperSize = PaperSize.AutoDetect;
      ScanProfile.ImageType = ImageType.Auto;
      ProjectTypeMask = 3;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfo"/> class.
    /// </summary>
    /// <param name="pi">The Project Object Used for constructor.</param>
    public ProjectInfo(ProjectInfo pi)
      : base(pi)
    {
      // The copy has no scan file of its own until it is saved; SaveProperties then derives the
      // path from the copy's new Uid.
      ScanSettingFile = String.Empty;
      Predefined = pi.Predefined;
      CmdOption = pi.CmdOption;
      IconFile = pi.IconFile;
      ShowFlag = pi.ShowFlag;
      DeleteFileAfterSent = pi.DeleteFileAfterSent;

      // The scan profile is built through ScanSetting's copy constructor instead of sharing the
      // source's instance.
      ScanProfile = new ScanSetting(pi.ScanProfile);
      OrderHint = pi.OrderHint;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectInfo"/> class.
    /// </summary>
    /// <param name="fileName">The Project File Name (***.ini)</param>
    /// <param name="predefined">whether Project is Predefined or not</param>
    public ProjectInfo(string fileName, bool predefined)
    {
      Predefined = predefined;
      // ProjectFile is set before anything else, so SupportDataDirectory and CaptionFileName work
      // once loading is done.
      ProjectFile = fileName;
      IniDocument document = new IniDocument();
      document.Load(fileName);

      // A missing ProjectID gives NullId (0).
      this.Id = document.GetValueAsInt(LaunchKey, "ProjectID", NullId);
      // A missing ProjectUid gives a new random Guid on each load, so such a project only keeps
      // the same Uid after it has been saved.
      this.Uid = new Guid(document.GetValueAsString(LaunchKey, "ProjectUid", Guid.NewGuid().ToString()));
      this.Action = new ActionProject();
      Action.Id = document.GetValueAsInt(LaunchKey, "ActionID", NullId);
      // A missing action Uid or TypeId becomes Guid.Empty; a malformed one makes the Guid
      // constructor throw FormatException.
      this.Action.Uid = new Guid(document.GetValueAsString(EventLaunchKey, "ExtActionUid", Guid.Empty.ToString()));
      this.Action.TypeId = new Guid(document.GetValueAsString(EventLaunchKey, "ExtActionTypeId", Guid.Empty.ToString()));
      // "Show" and "ProjectType" are parsed as base-16 numbers, and Convert.ToInt32 with base 16
      // accepts an optional "0x" prefix; for example "0x1A" gives 26, and a missing key gives
      // "0x0", which is 0.
      this.ShowFlag = Convert.ToInt32(document.GetValueAsString(LaunchKey, "Show", "0x0").Trim(), 16);
      this.ProjectTypeMask = Convert.ToInt32(document.GetValueAsString(LaunchKey, "ProjectType", "0x0").Trim(), 16);
      this.ScanSettingFile = document.GetValueAsString(LaunchKey, "ScanSetting", "");

      // Without a ScanSetting key, the scan file is looked up first as "<ini name>.scp" beside the
      // ini, then as "<Uid>.scp". The second path is used even when neither file exists.
      if (string.IsNullOrEmpty(ScanSettingFile))
      {
        ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".scp");

        if (!File.Exists(ScanSettingFile))
        {
          ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Uid.ToString() + ".scp");
        }
      }

      this.ScanProfile = new ScanSetting(ScanSettingFile);
      // A missing OrderHint gives 0.
      this.OrderHint = document.GetValueAsInt(LaunchKey, "OrderHint", NullId);
      this.AppRegKey = document.GetValueAsString(EventLaunchKey, "Reg", "");
      this.AppExeName = document.GetValueAsString(EventLaunchKey, "Path", "");
      this.CmdOption = document.GetValueAsString(EventLaunchKey, "Option", "");
      // Any non-zero value means the files are deleted after sending.
      DeleteFileAfterSent = (document.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) != 0); 
      
      // Captions are loaded after the Uid, because LoadCaptionString uses the Uid to pick the
      // support folder.
      LoadCaptionString(fileName);
      LoadIcon(fileName, document, Path.GetDirectoryName(fileName));
    }

    /// <summary>
    /// アイコンのファイル名を読み取る
    /// </summary>
    /// <param name="fileName">情報.iniのファイル名</param>
    /// <param name="doc">読み込み先のIniDocument</param>
    /// <param name="dir">アイコンの入っているとしているフォルダ</param>
    private void LoadIcon(string fileName, IniDocument doc, string dir)
    {
      // An explicit "Icon" key wins. Otherwise a predefined project uses "<dir>\<ini
      // name>\icon.png", and a custom project uses the shared "Custom Project\icon.png" under
      // SpecialPath.AppInfoFolder.
      string icon = doc.GetValueAsString(LaunchKey, "Icon", "");

      if (string.IsNullOrEmpty(icon))
      {
        if (Predefined)
          icon = dir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + @"\icon.png";
        else
          icon = SpecialPath.AppInfoFolder + @"\Custom Project\icon.png";
      }

      IconFile = icon;
    }

    /// <summary>
    /// プロジェクトファイルを削除する
    /// </summary>
    public void DeleteProjectFile()
    {
      // Predefined projects cannot be deleted; calling this on one throws
      // InvalidOperationException.
      if (Predefined)
        throw new InvalidOperationException(); // 標準であるかを確認して
      
      // Nothing is deleted unless both the project file path and the scan file path are known.
      if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(ProjectFile))
        return;
      
      // The deletions run in order. An IOException stops the steps that follow and is then
      // swallowed, so some files can be left behind without the caller being told.
      try
      {
        File.Delete(ProjectFile);
        File.Delete(ScanSettingFile);
        ScanProfile.DeleteSetting(Path.GetDirectoryName(ProjectFile));
      
        if (File.Exists(CaptionFileName))
        {
          File.Delete(CaptionFileName);
        }

        // Directory.Delete without recursion only removes an empty folder. If other files remain,
        // it throws IOException, which the catch below swallows.
        string dir = Path.GetDirectoryName(CaptionFileName);
        if (Directory.Exists(dir))
        {
          Directory.Delete(dir);
        }
      }
      catch (IOException)
      {
        // ここでは無視する
      }
      
    }

    /// <summary>
    /// 情報.iniに詳細を保存する
    /// </summary>
    /// <param name="document">情報.iniのIniDocument</param>
    protected override void SaveProperties(IniDocument document)
    {
      // The base keys are written first; the keys below are added to the same document.
      base.SaveProperties(document);

      document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
      document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);
      document.SetValueAsString(LaunchKey, "Show", ProjectUtility.CreateHexString(ShowFlag));
      document.SetValueAsString(LaunchKey, "Icon", IconFile);
      document.SetValueAsString(EventLaunchKey, "Reg", AppRegKey);
      document.SetValueAsString(EventLaunchKey, "Path", AppExeName);
      document.SetValueAsString(EventLaunchKey, "Option", CmdOption);
      document.SetValueAsString(EventLaunchKey, "ProjectAppName", String.Empty);
      // Each save points the scan file to "<ini folder>\<Uid>.scp" no matter which file it was
      // loaded from, and the profile is written there at once.
      ScanSettingFile = Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + Uid.ToString() + ".scp";
      document.SetValueAsString(LaunchKey, "ScanSetting", ScanSettingFile);
      ScanProfile.Save(ScanSettingFile);
    }

    /// <summary>
    /// Actionが検出可能かどうかを確認
    /// </summary>
    /// <returns>検出できたかどうか</returns>
    private bool ValidateActionIsInstalled()
    {
      try
      {
        // エントリの磯数は呼び出し側で調整されてればこの条件は必要でなくなる
        string regKey = AppRegKey;
        string appPath = String.Empty;
        // AppRegKey may have the form "registry key,value name". With exactly one comma, the two
        // parts are used separately. With no comma, the value name is empty, which reads the key's
        // default value. With more than one comma, the whole string is used as the key.
        if (AppRegKey.IndexOf(',') >= 0)
        {
          string[] args = AppRegKey.Split(new char[] { ',' });
          if (args.Length == 2)
          {
            regKey = args[0];
            appPath = args[1];
          }
        }
        // Registry.GetValue returns null when the key does not exist, and File.Exists(null) is
        // false, so a missing key counts as not installed.
        string appFileName = (string)Microsoft.Win32.Registry.GetValue(regKey, appPath, String.Empty);
        return File.Exists(appFileName);
      }
      catch (System.Security.SecurityException)
      {
      }
      catch (ArgumentException)
      {
        // An empty key or one without a valid registry root counts as not installed.
      }

      // Reached only when a registry access exception was caught.
      return false;
    }
    /// <summary>
    /// Nullオブジェクトを生成する
    /// </summary>
    /// <returns>生成したobject</returns>
    public static ProjectInfo CreateNullProject()
    {
      // The placeholder project has Uid Guid.Empty, Id 0 and type mask 1, and is marked
      // Predefined, so DeleteProjectFile refuses to delete it.
      return new ProjectInfo() { Name = DocumentCaptureCore.Properties.Resources.Label_TakeNoAction, Predefined = true, Id = NullId, Uid = Guid.Empty, ProjectTypeMask = 1 };
    }

    /// <summary>
    /// アプリケーションの属性値をキーと値で登録
    /// </summary>
    /// <param name="key">キー</param>
    /// <param name="value">値</param>
    public void SetAttachedActionProperties(string key, Object value)
    {
      // The dictionary is created on first use; setting an existing key replaces its value.
      if (attachedActionProperties == null)
        attachedActionProperties = new System.Collections.Generic.Dictionary<string, Object>();
      attachedActionProperties[key] = value;
    }

    /// <summary>
    /// 属性値を所持したプロジェクトを反復することができるオブジェクトを取得
    /// </summary>
    /// <returns>反復することができるオブジェクト</returns>
    public System.Collections.Generic.IEnumerable<string> AttachedActionPropertyKeys
    {
      get
      {
        // With no properties set, the sequence is empty instead of null.
        if (attachedActionProperties != null)
          foreach (var key in attachedActionProperties.Keys)
            yield return key;
      }
    }
    
    /// <summary>
    /// 指定されたキーをもつアプリケーションの属性値を取得する
    /// </summary>
    /// <param name="key">キー</param>
    /// <returns>属性値 キーが無い場合はnull</returns>
    public Object GetAttachedActionProperty(string key)
    {
      // Returns null both when no properties were ever set and when the key is unknown.
      if (attachedActionProperties == null)
        return null;
      if (attachedActionProperties.ContainsKey(key))
        return attachedActionProperties[key];
      return null;
    }

  }
}
