/*
 * Keeps the links from LPR cameras to outputs in LPROutput. Each row ties a camera to one output
 * slot of one panel; rows are read per camera in panel and slot order, added without duplicates,
 * and removed by panel or by camera.
 */
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>The panel outputs (gates) an LPR camera opens.</summary>
    public sealed class LPROutputDB : BaseDB<LPROutputDB>
    {
        public LPROutputInfo[] GetLPROutputByLPRCameraId(int idCamera)
        {
            return Query<LPROutputInfo>("SELECT * FROM LPROutput WHERE LPRCameraId = @p0 ORDER BY PanelId, wOtputSlot", idCamera);
        }

        /// <summary>Adds the outputs; an output already given to the camera is not added twice.</summary>
        public void InsertLPROutput(LPROutputInfo[] outputs)
        {
            foreach (LPROutputInfo info in outputs)
            {
                // The lookup writes the stored row's ID, or 0, back into info. For example, camera
                // 3, panel 7, slot 2 already stored as ID 15 leaves info.ID at 15 and skips the
                // insert.
                info.ID = ScalarInt("SELECT ID FROM LPROutput WHERE LPRCameraId = @p0 AND PanelId = @p1 AND wOtputSlot = @p2",
                                    info.LPRCameraId, info.PanelId, info.wOtputSlot);
                if (info.ID == 0)
                {
                    InsertEntity(TableName, info);
                }
            }
        }

        public void DeleteLPROutputByPanelId(int idPanel)
        {
            Execute("DELETE FROM LPROutput WHERE PanelId = @p0", idPanel);
        }

        public void DeleteLPROutputbyCameraId(int idCamera)
        {
            Execute("DELETE FROM LPROutput WHERE LPRCameraId = @p0", idCamera);
        }
    }
}
