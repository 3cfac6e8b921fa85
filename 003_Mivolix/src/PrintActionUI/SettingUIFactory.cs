namespace Mivolix.Action
{
    using System;
    using PrintActionUI;

    /// <summary>
    /// The class that ActionManager loads by name from PrintActionUI.dll.
    /// </summary>
    public class SettingUIFactory : IActionSettingUIFactory
    {
        /// <summary>
        /// This must match PrintActionImpl.TypeId and the TypeId in print.adi.
        /// </summary>
        private readonly Guid printActionGuid = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");

        /// <summary>
        /// The print settings form for the print type id, otherwise null.
        /// </summary>
        public IActionRunnerUI CreateRunnerUI(Guid typeId)
        {
            if (typeId != this.printActionGuid)
            {
                return null;
            }

            return new PrintRunnerForm();
        }

        /// <summary>
        /// The print action has no separate setting UI.
        /// </summary>
        public IActionSettingUI Create(Guid typeId)
        {
            return null;
        }
    }
}
