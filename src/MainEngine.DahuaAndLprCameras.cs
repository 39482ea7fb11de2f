/*
 * Keeps two camera registries keyed by camera ID: one of Dahua camera objects and one of
 * plate-detection agents. Adding a Dahua camera wires its connection, motion and recording events
 * to this engine and optionally starts motion detection. Removing it detaches those handlers,
 * stops motion detection and live view if they are running, and disposes the object. For plate
 * detection, only the agent added to an empty registry subscribes to recognized plates and checks
 * its data file, and that teardown runs only when the last entry is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Shared.DahuaCamera;
using Brarenix.Musketeer.LPR_Server;

namespace Brarenix.Musketeer.Server
{
    internal sealed partial class MainEngine
    {
        #region Dahua Cameras

        private void AddDahuaCamera(DahuaCameraInfo info)
        {
            try
            {
                // A repeated ID is ignored, so the existing object keeps its subscriptions.
                if (!dctDahuaCameras.ContainsKey(info.ID))
                {
                    var dahuaObj = new DahuaCameraObject(info);
                    dahuaObj.Connected += AddDahuaConnected;
                    dahuaObj.Disconnected += AddDahuaDisconnected;
                    dahuaObj.MotionStart += AddDahuaMotionStart;
                    dahuaObj.MotionStop += AddDahuaMotionStop;
                    dahuaObj.RecordStatusChanged += AddDahuaRecordStatusChanged;
                    if (info.IsMotionDetection)
                        dahuaObj.StartMotionDetection();
                    // The object is stored only after setup succeeds; if construction or motion
                    // start throws, the catch logs it and the ID stays absent, so a later call can
                    // try again.
                    dctDahuaCameras.Add(info.ID, dahuaObj);
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void RemoveDahuaCamera(int id)
        {
            RILCommonDebug.DBG("RemoveDahuaCamera", false);

            if (!dctDahuaCameras.ContainsKey(id))
                return;

            var dahuaObj = dctDahuaCameras[id];
            dahuaObj.Connected -= AddDahuaConnected;
            dahuaObj.Disconnected -= AddDahuaDisconnected;
            dahuaObj.MotionStart -= AddDahuaMotionStart;
            dahuaObj.MotionStop -= AddDahuaMotionStop;
            dahuaObj.RecordStatusChanged -= AddDahuaRecordStatusChanged;

            // Running features are stopped before Dispose, and the entry leaves the dictionary
            // last.
            if (dahuaObj.MotionDetection)
                dahuaObj.StopMotionDetection();

            if (dahuaObj.LiveViewStarted)
                dahuaObj.StopLiveView();

            dahuaObj.Dispose();
            dctDahuaCameras.Remove(id);
        }

        #endregion

        #region LuxLpr Cameras

        private void AddLuxLpr(CameraViTraxInfo info)
        {
            try
            {
                RILCommonDebug.DBG("AddLuxLpr", false);

                LPRServerInfo serverInfo = new LPRServerInfo() { MonitorPath = string.Empty, DataPlatePath = string.Empty };
                IPlateDetectionAgent luxObj = new DetectionAgentNetw(serverInfo.MonitorPath, DB.Instance.LPRCamera);
                luxObj.Info = info;
                // An empty registry means this is the first agent, so only it raises plate events
                // to this engine; later agents are stored without a handler.
                if (luxLprCameras.Count() == 0)
                {
                    luxObj.RecognizedPlateEvent += AddLuxLPRCamera;
                    luxObj.CheckIfDataFileExist();
                }
                // Dictionary.Add throws on an existing ID; the catch logs it and leaves the
                // registry unchanged.
                luxLprCameras.Add(info.ID, luxObj);
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        private void RemoveLuxLpr(int id)
        {
            RILCommonDebug.DBG("RemoveLuxLpr", false);

            if (!luxLprCameras.ContainsKey(id))
                return;

            // Close and unsubscribe run only when the entry removed is the last one; otherwise the
            // entry is just dropped.
            if (luxLprCameras.Count == 1)
            {
                var luxObj = luxLprCameras[id];
                luxObj.Close();
                luxObj.RecognizedPlateEvent -= AddLuxLPRCamera;
            }

            luxLprCameras.Remove(id);
        }

        private void UpdateLuxLpr(CameraViTraxInfo infoToUpdate)
        {
            try
            {
                // For example, a registered camera with bLPREnabled false is removed, and an
                // absent one with true is added; the other two cases do nothing.
                if (luxLprCameras.ContainsKey(infoToUpdate.ID))
                {
                   if(!infoToUpdate.bLPREnabled)
                    RemoveLuxLpr(infoToUpdate.ID);
                }
                else
                {
                  if(infoToUpdate.bLPREnabled)
                    AddLuxLpr(infoToUpdate);
                }
            }
            catch (Exception ex) { RILCommonDebug.ErrorLog(ex); }
        }

        #endregion

    }
}
