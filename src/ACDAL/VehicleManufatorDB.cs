/*
 * Keeps vehicle manufacturers keyed by a trimmed name that must be unique regardless of case.
 * Lookups and deletes trim the given name and compare both sides in upper case, and Check enforces
 * the rule before every insert and update.
 */
using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Vehicle manufacturers, known by their name (tDesc, compared without case).</summary>
    public sealed class VehicleManufatorDB : BaseDB<VehicleManufatorDB>
    {
        public string[] GetManufactorsName()
        {
            // Only the names are returned, sorted by tDesc.
            return Query<VehicleManufactorInfo>("SELECT * FROM VehicleManufator ORDER BY tDesc").Select(m => m.tDesc).ToArray();
        }

        /// <summary>The manufacturer of that name, or null.</summary>
        public VehicleManufactorInfo GetManufactorByName(string name)
        {
            VehicleManufactorInfo[] found = Query<VehicleManufactorInfo>("SELECT * FROM VehicleManufator WHERE UPPER(tDesc) = UPPER(@p0)", (name ?? "").Trim());
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>Adds the manufacturer; a name is there once.</summary>
        public void InsertMaufactor(VehicleManufactorInfo info)
        {
            Check(info);
            InsertEntity(TableName, info);
        }

        public void UpdateManufactor(VehicleManufactorInfo info)
        {
            Check(info);
            UpdateEntity(TableName, info);
        }

        public void DeleteManufactor(string name)
        {
            // Removes every row whose name matches the trimmed argument, ignoring case.
            Execute("DELETE FROM VehicleManufator WHERE UPPER(tDesc) = UPPER(@p0)", (name ?? "").Trim());
        }

        private void Check(VehicleManufactorInfo info)
        {
            // The caller's object is trimmed in place, so the stored name loses its outer spaces.
            info.tDesc = (info.tDesc ?? "").Trim();
            VehicleManufactorInfo same = GetManufactorByName(info.tDesc);
            // An update may keep its own name. With "VOLVO" stored as ID 4, saving "Volvo " for ID
            // 4 passes, but saving it under any other ID throws.
            if (info.tDesc.Length == 0 || same != null && same.ID != info.ID)
            {
                throw new ArgumentException("Empty or existing manufacturer name " + info.tDesc);
            }
        }
    }
}
