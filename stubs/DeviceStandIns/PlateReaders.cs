// Stand-in for the plate-reader (Luxriot / T-Series LPR) SDK: detection agents that report the plates a camera
// recognised. No plate reader can be had here: an agent reports a plate only when a test tells it to (ReportPlate).
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.LPR_Server
{
    /// <summary>A plate reader the engine listens to.</summary>
    public interface IPlateDetectionAgent
    {
        CameraViTraxInfo Info { get; set; }
        event EventHandler RecognizedPlateEvent;
        void CheckIfDataFileExist();
        void Close();
    }

    /// <summary>One recognised plate.</summary>
    public class PlateData
    {
        public string RecognizedPlate { get; set; }
        public DateTime RecogniztionDate { get; set; }
        public bool UsedForEvent { get; set; }
    }

    /// <summary>The plates of one recognition, handed to the engine as the event's arguments.</summary>
    public class PlateList : EventArgs
    {
        private readonly List<PlateData> lstPlates;

        public PlateList(IEnumerable<PlateData> plates)
        {
            lstPlates = plates.ToList();
        }

        public IEnumerable<PlateData> GetPlates()
        {
            return lstPlates;
        }
    }

    /// <summary>A detection agent on the network.</summary>
    public class DetectionAgentNetw : IPlateDetectionAgent
    {
        public CameraViTraxInfo Info { get; set; }
        public string MonitorPath { get; private set; }
        public bool Open { get; private set; }

        public event EventHandler RecognizedPlateEvent;

        public DetectionAgentNetw(string monitorpath, ILprCamera cameras)
        {
            MonitorPath = monitorpath;
        }

        /// <summary>Starts listening; the stand-in has no data file to check.</summary>
        public void CheckIfDataFileExist()
        {
            Open = true;
        }

        public void Close()
        {
            Open = false;
        }

        /// <summary>The camera recognised a plate (a test's call).</summary>
        public void ReportPlate(string plate)
        {
            if (Open)
                RecognizedPlateEvent?.Invoke(this, new PlateList(new[] { new PlateData { RecognizedPlate = plate, RecogniztionDate = DateTime.Now } }));
        }
    }
}
