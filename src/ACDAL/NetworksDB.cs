using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>Panel networks (table Networks): AC-215 networks (NetworkInfo) and AC-825 networks (Ac825NetworkInfo, b825 = 1).</summary>
    public sealed class NetworksDB : BaseDB<NetworksDB>
    {
        /// <summary>The networks of the condition, typed by b825, in ID order, with their daylight setting.</summary>
        private BaseNetworkInfo[] Read(string where, params object[] args)
        {
            BaseNetworkInfo[] nets = Query<NetworkInfo>("SELECT * FROM Networks WHERE b825 = 0 AND (" + where + ")", args)
                .Cast<BaseNetworkInfo>()
                .Concat(Query<Ac825NetworkInfo>("SELECT * FROM Networks WHERE b825 = 1 AND (" + where + ")", args))
                .OrderBy(n => n.ID).ToArray();
            foreach (BaseNetworkInfo n in nets.Where(n => n.IdNetworksDaylight > 0))
            {
                NetworksDaylightInfo d = NetworksDaylightDB.Instance.GetNetworksDaylightById(n.IdNetworksDaylight);
                n.NetworkDaylight = d.ID == 0 ? null : d;
            }
            return nets;
        }

        public BaseNetworkInfo GetNetworkById(int id)
        {
            return Read("ID = @p0", id).FirstOrDefault() ?? new NetworkInfo();
        }

        /// <summary>The AC-215 network of a ViTrax camera (CameraViTrax.NetworkId).</summary>
        public NetworkInfo GetNetworkByCamera(int cam)
        {
            return Read("ID = (SELECT NetworkId FROM CameraViTrax WHERE ID = @p0)", cam).OfType<NetworkInfo>().FirstOrDefault() ?? new NetworkInfo();
        }

        public BaseNetworkInfo[] GetNetworks()
        {
            return Read("1 = 1");
        }

        public BaseNetworkInfo[] GetFullNetworks()
        {
            return Read("1 = 1");
        }

        public BaseNetworkInfo[] GetNetworksEnabled()
        {
            return Read("bytEnabled = 1");
        }

        public BaseNetworkInfo[] GetNetworksByType(eNetworkType t)
        {
            return Read("wType = @p0", t);
        }

        public BaseNetworkInfo[] GetNetworksByTypeEnabled(eNetworkType t)
        {
            return Read("wType = @p0 AND bytEnabled = 1", t);
        }

        public string GetDesc(int id)
        {
            return (string)Scalar("SELECT tDesc FROM Networks WHERE ID = @p0", id) ?? "";
        }

        /// <summary>The second lowest network ID no network holds (GetFreeID gives the lowest).</summary>
        public int GetFreeNetworkSecond()
        {
            return PanelsDB.FreeNumber(Query<int>("SELECT ID FROM Networks"), 1, int.MaxValue);
        }

        /// <summary>
        /// Whether no other network uses the address: a TCP/IP network its IP address and port, a serial network its COM
        /// port (not shared with a serial or modem network), a modem network its COM port (not shared with a serial
        /// network) and its dial string (not shared with another modem network).
        /// </summary>
        public bool IsAddressUnique(BaseNetworkInfo info)
        {
            switch (info.wType)
            {
                case eNetworkType.TCPIP:
                    return ScalarInt("SELECT COUNT(*) FROM Networks WHERE ID <> @p0 AND wType = @p1 AND wIp1 = @p2 AND wIp2 = @p3 AND wIp3 = @p4 " +
                                     "AND wIp4 = @p5 AND iPort = @p6", info.ID, eNetworkType.TCPIP, info.wIp1, info.wIp2, info.wIp3, info.wIp4, info.iPort) == 0;
                case eNetworkType.Serial:
                    return ScalarInt("SELECT COUNT(*) FROM Networks WHERE ID <> @p0 AND wType IN (@p1, @p2) AND iComPort = @p3",
                                     info.ID, eNetworkType.Serial, eNetworkType.Modem, info.iComPort) == 0;
                default:
                    var modem = info as NetworkInfo;
                    return ScalarInt("SELECT COUNT(*) FROM Networks WHERE ID <> @p0 AND (wType = @p1 AND iComPort = @p2 OR wType = @p3 AND tNetModDialStr = @p4)",
                                     info.ID, eNetworkType.Serial, info.iComPort, eNetworkType.Modem, modem == null ? "" : modem.tNetModDialStr) == 0;
            }
        }

        public BaseNetworkInfo InsertNetwork(BaseNetworkInfo info)
        {
            InsertEntity("Networks", info);
            return info;
        }

        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info)
        {
            return UpdateNetwork(info, false);
        }

        /// <summary>Writes the network; a hidden update (the server's own) writes only its state: status, enabled and connection time.</summary>
        public BaseNetworkInfo UpdateNetwork(BaseNetworkInfo info, bool hidden)
        {
            if (hidden)
            {
                Execute("UPDATE Networks SET bytStatus = @p1, bytEnabled = @p2, dtConnected = @p3 WHERE ID = @p0", info.ID, info.bytStatus, info.bytEnabled, info.dtConnected);
            }
            else
            {
                UpdateEntity("Networks", info);
            }
            return GetNetworkById(info.ID);
        }

        public void UpdateNetworkStatus(int id, eNetworkStatus status)
        {
            Execute("UPDATE Networks SET bytStatus = @p1 WHERE ID = @p0", id, (byte)status);
        }

        /// <summary>The network as stored, for the search for panels on it.</summary>
        public NetworkInfo StartFindPanel(NetworkInfo info)
        {
            return GetNetworkById(info.ID) as NetworkInfo ?? new NetworkInfo();
        }

        public NetworkInfo StopFindPanel(NetworkInfo info)
        {
            return GetNetworkById(info.ID) as NetworkInfo ?? new NetworkInfo();
        }

        public void DeleteNetwork(BaseNetworkInfo info)
        {
            DeleteNetwork(info.ID);
        }

        /// <summary>Deletes the network with its panels (and all they hold) and its downloads.</summary>
        public void DeleteNetwork(int id)
        {
            foreach (BasePanelInfo p in PanelsDB.Instance.GetPanelsByNet(id))
            {
                PanelsDB.Instance.DeletePanel(p);
            }
            DownloadDB.Instance.DeleteDownloadByNetwork(id);
            DownloadDB.Instance.DeleteDownloadFailedByNetwork(id);
            DeleteEntity("Networks", id);
        }
    }
}
