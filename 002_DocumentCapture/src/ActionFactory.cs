/*
 * Produces the action for a target action manager. When a location is given, the action is built
 * from that type's default XML file under the location. Otherwise the data store creates one from
 * the manager's type id and the target id.
 */
using System;
using Mivolix.Action;
using System.IO;

namespace DocumentCapture
{
    class ActionFactory
    {
        string location;

        public ActionManager TargetActionManager
        {
            get;
            private set;
        }

        public ActionStore ActionDataStore
        {
            get;
            private set;
        }

        public Guid TargetActionId { get; set; }

        public ActionFactory(ActionStore dataStore, string location, ActionManager actionManager, Guid targetId)
        {
            TargetActionId = targetId;
            ActionDataStore = dataStore;
            this.location = location;
            TargetActionManager = actionManager;
        }

        public IAction CreateAction()
        {
            // A non-empty location takes precedence, and a null from the defaults path is returned
            // as is, with no fallback to the store.
            if (!string.IsNullOrEmpty(location))
            {
                return GetDefaultAction(location, TargetActionManager);
            }

            return ActionDataStore.CreateAction(TargetActionManager.TypeId, TargetActionId);
        }

        static IAction GetDefaultAction(string location, ActionManager targetActionManager)
        {
            try
            {
                // The path is location/Defaults/<TypeId>.xml; any exception while building it or
                // in CreateAction yields null.
                string defaultFolder = Path.Combine(location, "Defaults");
                string actionPath = Path.Combine(defaultFolder, targetActionManager.TypeId.ToString() + ".xml");

                return targetActionManager.CreateAction(actionPath);
            }
            catch
            {
            }
            return null;
        }
    }
}
