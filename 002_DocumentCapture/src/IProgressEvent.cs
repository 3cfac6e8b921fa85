using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// defines progress event
    /// </summary>
    internal interface  IProgressEvent
    {
        /// <summary>
        /// Lets a caller subscribe to progress without knowing the concrete type.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
    } // end of interface IProgressEvent


    
}
