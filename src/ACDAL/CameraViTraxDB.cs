/*
 * Reads and writes ViTrax camera rows through the BaseDB helpers. Filtered lists go through Where,
 * which appends a caller's condition and orders by ID, with the extra arguments bound as @p0, @p1
 * and so on. Deletes go through Delete, which removes a camera's viewing options, LPR outputs and
 * vehicle time zones in one batch before removing the camera rows themselves.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Cameras of the ViTrax servers on the panels' channels; some read plates (LPR).</summary>
    public sealed class CameraViTraxDB : BaseDB<CameraViTraxDB>
    {
        public CameraViTraxInfo[] GetCameraViTraxs()
        {
            return GetEntitys<CameraViTraxInfo>();
        }

        public CameraViTraxInfo GetCameraViTraxById(int id)
        {
            return GetEntityById<CameraViTraxInfo>(id);
        }

        public CameraViTraxInfo[] GetCameraViTraxByNetworkId(int idNetwork)
        {
            return Where("NetworkId = @p0", idNetwork);
        }

        public CameraViTraxInfo GetCameraViTraxByNetworkIdAndChanel(int idNetwork, bool chanelB)
        {
            // When several cameras share the network and channel flag, the one with the lowest ID
            // is taken.
            return QueryFirst<CameraViTraxInfo>("SELECT * FROM CameraViTrax WHERE NetworkId = @p0 AND bChanelB = @p1 ORDER BY ID", idNetwork, chanelB);
        }

        public CameraViTraxInfo[] GetCameraViTraxByPanelId(int idPanel)
        {
            return Where("PanelId = @p0", idPanel);
        }

        public CameraViTraxInfo[] GetCameraViTraxByReaderId(int idReader)
        {
            return Where("IdReader = @p0", idReader);
        }

        public CameraViTraxInfo[] GetCameraViTraxByVitraxServerId(int idServer)
        {
            return Where("ServerVitraxId = @p0", idServer);
        }

        /// <summary>The cameras the operator may see: his own and those of every operator (IdOperator 0).</summary>
        public CameraViTraxInfo[] GetCameraViTraxsByOperator(int idOperator)
        {
            // With idOperator 5, rows with IdOperator 0 or 5 match; with 0, only the shared
            // cameras match.
            return Where("IdOperator IN (0, @p0)", idOperator);
        }

        /// <summary>The operator's cameras whose ViTrax server still exists.</summary>
        public CameraViTraxInfo[] GetCameraViTraxsByOperatorRenewed(int idOperator)
        {
            // The subquery leaves out cameras whose ServerVitraxId has no row in ViTraxServer.
            return Where("IdOperator IN (0, @p0) AND ServerVitraxId IN (SELECT ID FROM ViTraxServer)", idOperator);
        }

        public CameraViTraxInfo[] GetCamerasLPR()
        {
            return Where("bLPREnabled = 1");
        }

        public int GetCamerasLPRCount()
        {
            // Counts in SQL instead of loading the LPR rows.
            return ScalarInt("SELECT COUNT(*) FROM CameraViTrax WHERE bLPREnabled = 1");
        }

        /// <summary>The LPR cameras the vehicle access group has no time zone for yet.</summary>
        public CameraViTraxInfo[] GetFreeLPRCamerasForAccessGroup(int idGroup)
        {
            // For group 3, an LPR camera already listed with IdVehicleAccessGroup 3 is excluded,
            // even though it may be listed for other groups.
            return Where("bLPREnabled = 1 AND ID NOT IN (SELECT IdLPRCamera FROM VehicleAccessGrpCameraTZ WHERE IdVehicleAccessGroup = @p0)", idGroup);
        }

        public bool HasCamerasVitrax()
        {
            return GetEntityCount() > 0;
        }

        /// <summary>Whether a camera is tied to no panel.</summary>
        public bool IfFreeCamerasExist()
        {
            // IFNULL makes a null PanelId count the same as 0.
            return ScalarInt("SELECT COUNT(*) FROM CameraViTrax WHERE IFNULL(PanelId, 0) = 0") > 0;
        }

        public CameraViTraxInfo InsertCameraViTrax(CameraViTraxInfo info)
        {
            InsertEntity(TableName, info);
            // Returns the same instance that was passed in, not the value InsertEntity returns.
            return info;
        }

        public void UpdateCameraViTrax(CameraViTraxInfo info)
        {
            UpdateEntity(TableName, info);
        }

        /// <summary>Deletes the camera with its viewing options, LPR outputs and vehicle time zones.</summary>
        public void DeleteCameraViTrax(int id)
        {
            Delete("ID = @p0", id);
        }

        public void DeleteCameraViTraxByPanel(int idPanel)
        {
            Delete("PanelId = @p0", idPanel);
        }

        public void DeleteCameraViTraxByVitraxServer(int idServer)
        {
            Delete("ServerVitraxId = @p0", idServer);
        }

        private CameraViTraxInfo[] Where(string condition, params object[] args)
        {
            // The condition is pasted into the SQL as text, so values must come in through args as
            // @p parameters.
            return Query<CameraViTraxInfo>("SELECT * FROM CameraViTrax WHERE " + condition + " ORDER BY ID", args);
        }

        private void Delete(string condition, object arg)
        {
            // The subquery is reused in each statement, so a condition may use only @p0, which is
            // bound to arg.
            string cameras = "(SELECT ID FROM CameraViTrax WHERE " + condition + ")";
            // @p1 binds eCameraType.ViTrax so only ViTrax options are removed. The CameraViTrax
            // delete runs last because the earlier subqueries read that table; run first, they
            // would find no IDs and leave the dependent rows behind.
            Execute("DELETE FROM CameraOptions WHERE eCameraType = @p1 AND IdCamera IN " + cameras + "; DELETE FROM LPROutput WHERE LPRCameraId IN " + cameras +
                    "; DELETE FROM VehicleAccessGrpCameraTZ WHERE IdLPRCamera IN " + cameras + "; DELETE FROM CameraViTrax WHERE " + condition,
                    arg, eCameraType.ViTrax);
        }
    }
}
