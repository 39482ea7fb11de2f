using System;
using System.IO;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Snapshots of the events: the image is the file tSnapLocation in the server's snapshot folder, the row says
    /// whose it is. A snapshot inserted with its image writes the file; the queries of one snapshot or of an event's
    /// snapshots hand the image back; deleting a snapshot deletes its file. Only files inside the folder are touched.
    /// </summary>
    public sealed class CameraSnapshotsDB : BaseDB<CameraSnapshotsDB>
    {
        private const string Columns = "ID, tDesc, IdEvent, IdHlxEvent, CameraId, eCameraType, tCompName, tSnapLocation, dtSnapshot";

        /// <summary>The server's snapshot folder.</summary>
        public string SnapshotFolder { get; set; }

        public CameraSnapshotsInfo[] GetCameraSnapshots()
        {
            return Where("1 = 1");
        }

        public CameraSnapshotsInfo[] GetCameraSnapshotsByCamera(int idCamera, eCameraType type)
        {
            return Where("CameraId = @p0 AND eCameraType = @p1", idCamera, type);
        }

        public CameraSnapshotsInfo[] GetCameraSnapshotsByCameraAndDate(int idCamera, DateTime from, DateTime to, eCameraType type)
        {
            return Where("CameraId = @p0 AND eCameraType = @p3 AND dtSnapshot >= @p1 AND dtSnapshot <= @p2", idCamera, from, to, type);
        }

        public CameraSnapshotsInfo GetCameraSnapshotsById(int id)
        {
            return WithImage(Where("ID = @p0", id));
        }

        public CameraSnapshotsInfo[] GetCameraSnapshotsByEventId(int idEvent)
        {
            CameraSnapshotsInfo[] snapshots = Where("IdEvent = @p0", idEvent);
            foreach (CameraSnapshotsInfo snapshot in snapshots)
            {
                snapshot.Snapshot = Image(snapshot.tSnapLocation);
            }
            return snapshots;
        }

        public CameraSnapshotsInfo GetFirstCameraSnapshotByEventId(int idEvent)
        {
            return WithImage(Where("IdEvent = @p0", idEvent));
        }

        /// <summary>The event's snapshot taken by that computer (its name compared without case).</summary>
        public CameraSnapshotsInfo GetCameraSnapshotsByEventIdAndPcName(int idEvent, string pcName)
        {
            return WithImage(Where("IdEvent = @p0 AND UPPER(tCompName) = UPPER(@p1)", idEvent, pcName ?? ""));
        }

        /// <summary>Stores the snapshot (dated now when it has no date); an image it carries is written to its file unless the file exists,
        /// and refused when the file is outside the snapshot folder.</summary>
        public void InsertCameraSnapshots(CameraSnapshotsInfo info)
        {
            if (info.dtSnapshot == default(DateTime))
            {
                info.dtSnapshot = DateTime.Now;
            }
            if (info.Snapshot != null && !string.IsNullOrEmpty(info.tSnapLocation) && !InFolder(info.tSnapLocation))
            {
                throw new UnauthorizedAccessException("Snapshot file outside the snapshot folder: " + info.tSnapLocation);
            }
            if (info.Snapshot != null && !string.IsNullOrEmpty(info.tSnapLocation) && !File.Exists(info.tSnapLocation))
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(info.tSnapLocation));
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(info.tSnapLocation, info.Snapshot);
            }
            byte[] image = info.Snapshot;
            info.Snapshot = null;
            try
            {
                InsertEntity(TableName, info);
            }
            finally
            {
                info.Snapshot = image;
            }
        }

        /// <summary>Deletes the snapshot and its image file.</summary>
        public void DeleteCameraSnapshots(int id)
        {
            string file = GetEntityById<CameraSnapshotsInfo>(id).tSnapLocation;
            DeleteEntity(TableName, id);
            if (InFolder(file) && File.Exists(file))
            {
                File.Delete(file);
            }
        }

        private CameraSnapshotsInfo[] Where(string condition, params object[] args)
        {
            return Query<CameraSnapshotsInfo>("SELECT " + Columns + " FROM CameraSnapshots WHERE " + condition + " ORDER BY dtSnapshot, ID", args);
        }

        private CameraSnapshotsInfo WithImage(CameraSnapshotsInfo[] snapshots)
        {
            if (snapshots.Length == 0)
            {
                return new CameraSnapshotsInfo();
            }
            snapshots[0].Snapshot = Image(snapshots[0].tSnapLocation);
            return snapshots[0];
        }

        private byte[] Image(string file)
        {
            return InFolder(file) && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private bool InFolder(string file)
        {
            return !string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(SnapshotFolder)
                && Path.GetFullPath(file).StartsWith(Path.GetFullPath(SnapshotFolder), StringComparison.OrdinalIgnoreCase);
        }
    }
}
