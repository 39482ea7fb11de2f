/*
 * Lists video events grouped by video server type: connect, disconnect, motion and recording
 * changes, plus one plate detection.
 */
namespace Brarenix.Musketeer.Server.Messages
{
    internal enum VideoOperation
    {
        /// <summary>
        /// Values count up from zero, so inserting or reordering members shifts every later value.
        /// </summary>
        VitraxServerConnected,
        VitraxServerDisconnected,
        VitraxMotionStatus,
        VitraxConnectionFailed,
        VitraxRecordStatus,
        HikVisionServerConnected,
        HikVisionServerDisconnected,
        HikVisionMotionStart,
        HikVisionMotionStop,
        HikVisionRecordStatusChanged,
        DahuaServerConnected,
        DahuaServerDisconnected,
        DahuaMotionStart,
        DahuaMotionStop,
        DahuaRecordStatusChanged,
        LuxriotPlateDetected,
    }
}
