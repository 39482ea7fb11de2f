using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Status maps (table StatusMaps, nested by IdMapParent, IdOperator 0 for every operator) and their items (table
    /// StatusMapItems): inputs, outputs, doors, readers, panels and sub-maps placed on the map's picture.
    /// </summary>
    public sealed class StatusMapsDB : BaseDB<StatusMapsDB>
    {
        private const string ITEMS = "StatusMapItems";

        public int GetFreeIdStatusMap()
        {
            return GetFreeID();
        }

        public StatusMapInfo[] GetStatusMaps()
        {
            return GetEntitys<StatusMapInfo>();
        }

        public StatusMapInfo GetStatusMapsByID(int id)
        {
            return GetEntityById<StatusMapInfo>(id);
        }

        /// <summary>The map with its items.</summary>
        public StatusMapInfo GetStatusMap(int id)
        {
            return WithItems(GetEntityById<StatusMapInfo>(id));
        }

        /// <summary>The map with its items when the operator may see it (its own or every operator's), else an empty map.</summary>
        public StatusMapInfo GetStatusMap(int id, int oper)
        {
            return WithItems(QueryFirst<StatusMapInfo>("SELECT * FROM StatusMaps WHERE ID = @p0 AND IdOperator IN (0, @p1)", id, oper));
        }

        /// <summary>As GetStatusMap(id, oper), without the items whose input, output, door, reader, panel or map no longer exists.</summary>
        public StatusMapInfo GetStatusMapRenewed(int id, int oper)
        {
            StatusMapInfo map = GetStatusMap(id, oper);
            map.Items = Query<StatusMapItemInfo>("SELECT * FROM " + ITEMS + " m WHERE IdStatusMap = @p0 AND EXISTS (SELECT 1 FROM " +
                "(SELECT 0 AS k, ID FROM Input UNION ALL SELECT 1, ID FROM Output UNION ALL SELECT 2, ID FROM Reader UNION ALL " +
                "SELECT 3, ID FROM Doors UNION ALL SELECT 4, ID FROM Panels UNION ALL SELECT 5, ID FROM StatusMaps) e " +
                "WHERE e.k = m.eItemType AND e.ID = m.IdItem) ORDER BY ID", map.ID);
            return map;
        }

        public StatusMapInfo[] GetStatusMapsByMapParentID(int parent)
        {
            return Query<StatusMapInfo>("SELECT * FROM StatusMaps WHERE IdMapParent = @p0 ORDER BY ID", parent);
        }

        /// <summary>The sub-maps the operator may see.</summary>
        public StatusMapInfo[] GetStatusMapsByMapParentID(int parent, int oper)
        {
            return Query<StatusMapInfo>("SELECT * FROM StatusMaps WHERE IdMapParent = @p0 AND IdOperator IN (0, @p1) ORDER BY ID", parent, oper);
        }

        /// <summary>The sub-maps, with their items when <paramref name="details"/>.</summary>
        public StatusMapInfo[] GetStatusMapsByMapParentID(int parent, bool details)
        {
            StatusMapInfo[] maps = GetStatusMapsByMapParentID(parent);
            return details ? maps.Select(WithItems).ToArray() : maps;
        }

        /// <summary>All maps below the map, level by level.</summary>
        public StatusMapInfo[] GetStatusMapsReqursiveByMapParentID(int parent)
        {
            var res = new List<StatusMapInfo>();
            var seen = new HashSet<int> { parent };
            for (var level = GetStatusMapsByMapParentID(parent); level.Length > 0;)
            {
                level = level.Where(m => seen.Add(m.ID)).ToArray();
                res.AddRange(level);
                level = level.SelectMany(m => GetStatusMapsByMapParentID(m.ID)).ToArray();
            }
            return res.ToArray();
        }

        public StatusMapItemInfo[] GetStatusMapItemByStatusMapID(int map)
        {
            return Query<StatusMapItemInfo>("SELECT * FROM " + ITEMS + " WHERE IdStatusMap = @p0 ORDER BY ID", map);
        }

        /// <summary>The items of the map and of all maps below it.</summary>
        public StatusMapItemInfo[] GetStatusMapItemRecursive(int map)
        {
            return new[] { map }.Concat(GetStatusMapsReqursiveByMapParentID(map).Select(m => m.ID))
                .SelectMany(GetStatusMapItemByStatusMapID).ToArray();
        }

        /// <summary>The status of the input, output, door and reader items of the map: item ID to the element's status.</summary>
        public Dictionary<int, eInOutStatus> GetStatusMapStatuses(int map)
        {
            var res = new Dictionary<int, eInOutStatus>();
            foreach (StatusMapItemInfo item in GetStatusMapItemByStatusMapID(map))
            {
                string table;
                switch (item.eItemType)
                {
                    case eStatusMapItemType.Input: table = "Input"; break;
                    case eStatusMapItemType.Output: table = "Output"; break;
                    case eStatusMapItemType.Door: table = "Doors"; break;
                    case eStatusMapItemType.Reader: table = "Reader"; break;
                    default: continue;
                }
                object status = Scalar("SELECT wStatus FROM " + table + " WHERE ID = @p0", item.IdItem);
                if (status != null) res[item.ID] = (eInOutStatus)System.Convert.ToByte(status);
            }
            return res;
        }

        public byte[] GetImage(int id)
        {
            return Scalar("SELECT arrImage FROM StatusMaps WHERE ID = @p0", id) as byte[];
        }

        /// <summary>Sets the map's picture; returns the number of maps changed.</summary>
        public int SetImage(int id, byte[] image)
        {
            return Execute("UPDATE StatusMaps SET arrImage = @p1 WHERE ID = @p0", id, image);
        }

        public int InsertStatusMap(StatusMapInfo info)
        {
            return InsertEntity("StatusMaps", info);
        }

        public void UpdateStatusMap(StatusMapInfo info)
        {
            UpdateEntity("StatusMaps", info);
        }

        /// <summary>Deletes the map, the maps below it, their items and the items that place them on other maps.</summary>
        public void DeleteStatusMap(StatusMapInfo info)
        {
            foreach (int id in new[] { info.ID }.Concat(GetStatusMapsReqursiveByMapParentID(info.ID).Select(m => m.ID)))
            {
                DeleteStatusMapItemsByStatusMapID(id);
                Execute("DELETE FROM " + ITEMS + " WHERE eItemType = @p0 AND IdItem = @p1", eStatusMapItemType.Map, id);
                DeleteEntity("StatusMaps", id);
            }
        }

        public int InsertStatusMapItem(StatusMapItemInfo info)
        {
            return InsertEntity(ITEMS, info);
        }

        /// <summary>Inserts the items on the map; returns them with their IDs.</summary>
        public StatusMapItemInfo[] InsertStatusMapItems(StatusMapItemInfo[] infos, int map)
        {
            foreach (StatusMapItemInfo i in infos)
            {
                i.IdStatusMap = map;
                i.ID = 0;
                InsertEntity(ITEMS, i);
            }
            return infos;
        }

        public void UpdateStatusMapItem(StatusMapItemInfo info)
        {
            UpdateEntity(ITEMS, info);
        }

        public void DeleteStatusMapItem(int id)
        {
            DeleteEntity(ITEMS, id);
        }

        public void DeleteStatusMapItemsByStatusMapID(int map)
        {
            Execute("DELETE FROM " + ITEMS + " WHERE IdStatusMap = @p0", map);
        }

        private StatusMapInfo WithItems(StatusMapInfo map)
        {
            map.Items = map.ID == 0 ? new StatusMapItemInfo[0] : GetStatusMapItemByStatusMapID(map.ID);
            return map;
        }
    }
}
