using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.ACCSInterface
{
    /// <summary>Arguments of the DB events that carry one entity or several, and an id.</summary>
    [Serializable]
    public class EntityEventArgs : EventArgs
    {
        public BaseEntityInfo ent;
        public BaseEntityInfo[] entArr;
        public int id;

        public EntityEventArgs(int id)
        {
            this.id = id;
        }

        public EntityEventArgs(BaseEntityInfo info) : this(info, info == null ? 0 : info.ID)
        {
        }

        public EntityEventArgs(BaseEntityInfo info, int id)
        {
            ent = info;
            entArr = new[] { info };
            this.id = id;
        }

        public EntityEventArgs(BaseEntityInfo[] infos) : this(infos, 0)
        {
        }

        public EntityEventArgs(BaseEntityInfo[] infos, int id)
        {
            entArr = infos;
            ent = infos != null && infos.Length > 0 ? infos[0] : null;
            this.id = id;
        }
    }

    /// <summary>Database jobs that a client asks for and the engine runs while it is stopped.</summary>
    public enum eDataBaseAction
    {
        Backup = 0, backup = Backup,
        PeriodicBackup = 1,
        Import = 2,
        ImportOld = 3,
        ImportEarlier = 4,
        Clear = 5,
        ClearEvents = 6, clear_events = ClearEvents,
        RestartServer = 7,
        Shrink = 8,
        CopyDB = 9,
        Export = 10, export = Export,
    }
}
