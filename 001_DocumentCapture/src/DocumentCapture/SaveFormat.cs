namespace DocumentCapture
{
    /// <summary>
    /// The file format pages are saved in; stored as an int, and the names are used in setting files.
    /// </summary>
    public enum SaveFormat
    {
        JPEG,
        PDF,
        BMP,
        TIFF,
        MultiTiff,
        PNG
    }

    /// <summary>
    /// The folder a project saves to.
    /// </summary>
    public enum TargetFolderIndex
    {
        Personal = 0,
        MyDocuments = Personal,
        Pictures = 1,
        Custom = 2
    }

    /// <summary>
    /// The time a date naming item adds after the date.
    /// </summary>
    public enum TimeFormat
    {
        None,
        HH_MM_SS,
        HHdotMMdotSS,
        HHMMSS
    }

    /// <summary>
    /// The kind of document a scan profile is for, stored in [General] DocType.
    /// </summary>
    public enum ScanProfileType
    {
        Default
    }

    /// <summary>
    /// The kinds of a project, ANDed with a mask.
    /// </summary>
    [System.Flags]
    public enum ProjectType
    {
        None = 0
    }

    /// <summary>
    /// How a scanner signals its events.
    /// </summary>
    public enum ScannerEventType
    {
        Job,
        Button,
        Both,
        FI_SLSI,
        Hopper
    }
}

namespace DocumentCaptureCore
{
    /// <summary>
    /// What is done when a file name is already taken.
    /// </summary>
    public enum FileNameCreationMode
    {
        Ask = 0,
        Overwrite,
        Counter,
        DontSave
    }
}

namespace DocumentCapture.SmallComponents
{
}

namespace ActionSetting.Extensions
{
}
