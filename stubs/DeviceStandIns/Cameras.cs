// Stand-ins for the camera SDK wrappers (ViTrax video servers with their AC-525 cameras, HikVision and Dahua cameras)
// that the engine drives. These devices cannot be had here: a stand-in never connects by itself; a test tells it to
// (Answering for a video server the engine connects to; Connect for a camera; Disconnect, Motion, Record), and it then
// raises the events the engine listens to. Recording, live
// view and motion detection only change the stand-in's own state; a snapshot is a small image file of its own.
using System;
using System.Collections.Generic;
using System.IO;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.VitraxLib
{
    /// <summary>Base of the stand-in cameras: connection, recording, motion, live view, clock and snapshots.</summary>
    public abstract class CameraObject : IDisposable
    {
        private TimeSpan tsClockOffset;

        public bool IsConnected { get; private set; }
        public bool Recording { get; set; }
        public bool LiveViewStarted { get; private set; }
        public bool MotionDetection { get; private set; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler MotionStart;
        public event EventHandler MotionStop;

        /// <summary>The camera answers (a test's call: no camera answers by itself here).</summary>
        public void Connect()
        {
            IsConnected = true;
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            IsConnected = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The camera reports motion starting or stopping (a test's call), when motion detection is on.</summary>
        public void Motion(bool start)
        {
            if (!IsConnected || !MotionDetection) return;
            (start ? MotionStart : MotionStop)?.Invoke(this, EventArgs.Empty);
        }

        public bool StartRecording(TimeSpan duration)
        {
            Recording = IsConnected && duration > TimeSpan.Zero;
            return Recording;
        }

        public void StopRecording()
        {
            Recording = false;
        }

        public void StartMotionDetect()
        {
            MotionDetection = true;
        }

        public void StopMotionDetect()
        {
            MotionDetection = false;
        }

        public void StartMotionDetection()
        {
            StartMotionDetect();
        }

        public void StopMotionDetection()
        {
            StopMotionDetect();
        }

        public bool StartBackgroundLiveView()
        {
            LiveViewStarted = IsConnected;
            return LiveViewStarted;
        }

        public void StopLiveView()
        {
            LiveViewStarted = false;
        }

        public void SetDateTime(DateTime time)
        {
            tsClockOffset = time - DateTime.Now;
        }

        public DateTime GetDateTime()
        {
            return DateTime.Now + tsClockOffset;
        }

        /// <summary>Writes a snapshot to the file and returns its bytes; null when the camera does not answer.</summary>
        public byte[] SnapshotNow(string file)
        {
            if (!IsConnected) return null;
            byte[] img = System.Text.Encoding.ASCII.GetBytes("snapshot " + GetType().Name + " " + GetDateTime().ToString("o"));
            File.WriteAllBytes(file, img);
            return img;
        }

        public virtual void Dispose()
        {
            IsConnected = false;
        }
    }

    /// <summary>A camera of an AC-525 panel, recorded through a ViTrax video server.</summary>
    public class Ac525CameraObject : CameraObject
    {
        public CameraViTraxInfo Info { get; set; }
        public bool LastRecordStatus { get; set; }
        public bool RecordingWithoutTimelapse { get; set; }

        public Ac525CameraObject(CameraViTraxInfo info)
        {
            Info = info;
        }

        /// <summary>Records while the panel's camera input is active; false when nothing changed or the server does not answer.</summary>
        public bool SetRecording(bool active, int panelid)
        {
            if (!IsConnected || Recording == active) return false;
            Recording = active;
            return true;
        }

        public void StartRecord(DateTime period)
        {
            StartRecording(new TimeSpan(0, period.Minute, period.Second));
        }

        /// <summary>Sets the camera's clock to the server's.</summary>
        public void UpdateCameraTime()
        {
            SetDateTime(DateTime.Now);
        }
    }

    /// <summary>A ViTrax video server and its cameras.</summary>
    public class VitraxServerObject : IDisposable
    {
        private readonly Dictionary<string, Ac525CameraObject> dctCameras = new Dictionary<string, Ac525CameraObject>();
        private TimeSpan tsClockOffset;

        /// <summary>Whether the video servers answer when the engine connects (set by a test; none answers here by itself).</summary>
        public static bool Answering { get; set; }

        public ViTraxServerInfo Info { get; set; }
        public bool Connected { get; private set; }
        public bool ServerMode { get; set; }
        public DateTime ServerTime { get { return DateTime.Now + tsClockOffset; } }

        public event EventHandler ServerConnected;
        public event EventHandler ServerDisconnected;
        public event EventHandler ConnectionFailed;
        public event EventHandler<MotionStatusEventArgs> MotionStatus;
        public event EventHandler<RecordStatusEventArgs> RecordStatus;

        private VitraxServerObject(ViTraxServerInfo info, IEnumerable<CameraViTraxInfo> cameras)
        {
            Info = info;
            UpdateCameraInfos(cameras);
        }

        public static VitraxServerObject CreateVitraxServer(ViTraxServerInfo info, IEnumerable<CameraViTraxInfo> cameras)
        {
            return info == null ? null : new VitraxServerObject(info, cameras ?? new CameraViTraxInfo[0]);
        }

        public Ac525CameraObject this[string ident]
        {
            get
            {
                Ac525CameraObject cam;
                return ident != null && dctCameras.TryGetValue(ident, out cam) ? cam : null;
            }
        }

        public Ac525CameraObject this[int id]
        {
            get
            {
                foreach (var cam in dctCameras.Values)
                    if (cam.Info.ID == id) return cam;
                return null;
            }
        }

        public void UpdateCameraInfos(IEnumerable<CameraViTraxInfo> cameras)
        {
            dctCameras.Clear();
            foreach (CameraViTraxInfo c in cameras) InsertCameraInfo(c);
        }

        public void InsertCameraInfo(CameraViTraxInfo info)
        {
            var cam = new Ac525CameraObject(info);
            if (Connected) cam.Connect();
            dctCameras[info.tCameraIdent ?? info.ID.ToString()] = cam;
        }

        public void UpdateCameraInfo(CameraViTraxInfo info)
        {
            foreach (var cam in dctCameras.Values)
                if (cam.Info.ID == info.ID) cam.Info = info;
        }

        public void DeleteCameraInfo(int id)
        {
            foreach (var key in new List<string>(dctCameras.Keys))
                if (dctCameras[key].Info.ID == id) dctCameras.Remove(key);
        }

        /// <summary>Connects to the server: it answers, with its cameras, only when Answering is set.</summary>
        public void Connect()
        {
            Connected = Answering;
            if (!Connected)
            {
                ConnectionFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
            foreach (var cam in dctCameras.Values) cam.Connect();
            ServerConnected?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            Connected = false;
            ServerDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A camera of the server reports motion (a test's call).</summary>
        public void Motion(string ident, bool motion)
        {
            var cam = this[ident];
            if (Connected && cam != null) MotionStatus?.Invoke(this, new MotionStatusEventArgs(cam.Info, motion));
        }

        /// <summary>A camera of the server reports its recording (a test's call).</summary>
        public void Record(string ident, bool recording, string compname)
        {
            var cam = this[ident];
            if (Connected && cam != null) RecordStatus?.Invoke(this, new RecordStatusEventArgs(cam.Info, recording, DateTime.Now, compname));
        }

        public void Dispose()
        {
            Connected = false;
            foreach (var cam in dctCameras.Values) cam.Dispose();
        }
    }

    public class MotionStatusEventArgs : EventArgs
    {
        public CameraViTraxInfo Camera { get; private set; }
        public bool Motion { get; private set; }

        public MotionStatusEventArgs(CameraViTraxInfo camera, bool motion)
        {
            Camera = camera;
            Motion = motion;
        }
    }
}

namespace Brarenix.Musketeer.Shared.HikVisionLib
{
    public class HikVisionCameraObject : VitraxLib.CameraObject
    {
        public HikVisionCameraInfo Info { get; set; }

        public event EventHandler<HikVisionRecordStatusEventArgs> RecordStatusChanged;

        public HikVisionCameraObject(HikVisionCameraInfo info)
        {
            Info = info;
        }

        /// <summary>The camera reports its recording (a test's call).</summary>
        public void Record(bool recording)
        {
            Recording = recording;
            RecordStatusChanged?.Invoke(this, new HikVisionRecordStatusEventArgs(recording));
        }
    }

    public class HikVisionRecordStatusEventArgs : EventArgs
    {
        public bool Recording { get; private set; }

        public HikVisionRecordStatusEventArgs(bool recording)
        {
            Recording = recording;
        }
    }
}

namespace Brarenix.Musketeer.Shared.DahuaCamera
{
    public class DahuaCameraObject : VitraxLib.CameraObject
    {
        public DahuaCameraInfo Info { get; set; }

        public event EventHandler<DhuaRecordStatusEventArgs> RecordStatusChanged;

        public DahuaCameraObject(DahuaCameraInfo info)
        {
            Info = info;
        }

        /// <summary>The camera reports its recording (a test's call).</summary>
        public void Record(bool recording)
        {
            Recording = recording;
            RecordStatusChanged?.Invoke(this, new DhuaRecordStatusEventArgs(recording));
        }
    }

    public class DhuaRecordStatusEventArgs : EventArgs
    {
        public bool Recording { get; private set; }

        public DhuaRecordStatusEventArgs(bool recording)
        {
            Recording = recording;
        }
    }
}
