namespace Mivolix.Action
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The UI that sets an action up before it runs. The object is a Form.
    /// </summary>
    public interface IActionRunnerUI : IDisposable
    {
        /// <summary>
        /// The action the UI starts from; after OK, the configured action.
        /// </summary>
        IAction SelectedAction { get; set; }

        DialogResult ShowSetting(IWin32Window owner);
    }

    public interface IActionSettingUI
    {
    }

    public interface IActionSettingUI2
    {
    }

    /// <summary>
    /// The class named "Mivolix.Action.SettingUIFactory" in an action's UI module.
    /// </summary>
    public interface IActionSettingUIFactory
    {
        IActionRunnerUI CreateRunnerUI(Guid typeId);

        IActionSettingUI Create(Guid typeId);
    }

    /// <summary>
    /// The class named "Mivolix.Action.SettingUIFactory2" in an action's UI module.
    /// </summary>
    public interface IActionSettingUIFactory2
    {
        IActionSettingUI2 Create(Guid typeId);
    }
}
