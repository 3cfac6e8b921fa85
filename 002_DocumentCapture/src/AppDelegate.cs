using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// serves as a task executor
    /// </summary>
    /// <param name="handler"></param>
    internal delegate void TaskDelegate(ProgressChangedEventHandler handler);

    /// <summary>
    /// server as a effect executor
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="itemIndices"></param>
    /// <param name="handler"></param>
    internal delegate void DoEffectDelegate(IBitmapEffect effect, int[] itemIndices, ProgressChangedEventHandler handler);

    /// <summary>
    /// server as a transformation executor
    /// </summary>
    /// <param name="transformCmd"></param>
    /// <param name="itemIndices"></param>
    /// <param name="handler"></param>
    internal delegate void DoTransformDelegate(IImageTransform transformCmd, int[] itemIndices, ProgressChangedEventHandler handler);

    /// <summary>
    /// serves as a save execution parameter
    /// </summary>
    /// <param name="param"></param>
    /// <param name="saveSetting"></param>
    internal delegate void FileSaveDelegate(FileEncodeManager param, SaveSetting saveSetting);
    /// <summary>
    /// Carries progress as a single integer percentage. The delegates above take a
    /// ProgressChangedEventHandler, so a handler of this type cannot be passed where they expect
    /// one.
    /// </summary>
    internal delegate void ReportProgressHandler(int percentage);

  
      
}
