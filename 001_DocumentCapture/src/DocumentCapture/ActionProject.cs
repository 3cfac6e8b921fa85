/*
 * Holds one configured action instance as it is persisted in the action table: its display name,
 * its own Uid and the TypeId that links it to an ActionManager. The IAction constructor copies
 * only those three; Id and SettingBaseLocation stay unset.
 */
using System;

namespace DocumentCapture {
    public class ActionProject {
        public string Name {
            get;
            set;
        }

        public int Id {
            get;
            set;
        }

        public string SettingBaseLocation {
            get;
            set;
        }

        public Guid Uid {
            get;
            set;
        }

        public Guid TypeId {
            get;
            set;
        }

        public ActionProject() {
        }

        public ActionProject(Mivolix.Action.IAction action) {
            Name = action.Name;
            Uid = action.Id;
            TypeId = action.TypeId;
        }
    }
}
