using System.ComponentModel;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// The outcome of running a scan project.
    /// </summary>
    public enum ProjectResultCode
    {
        Success,
        ErrorNoDocument,
        ErrorScannerBusy,
        ErrorIgnoreConfirmation
    }

    /// <summary>
    /// The handlers and window a project run reports to; any of them may be null.
    /// </summary>
    public interface IProjectProgressCallback
    {
        ProgressChangedEventHandler PrefilterProgressChangedEvent { get; }

        ProgressChangedEventHandler SaveProgressChangedEvent { get; }

        ProgressChangedEventHandler ActionProgressChangedEvent { get; }

        IRecognitionResultWindow ConfirmationUI { get; }
    }
}
