/*
 * Reads a licence record from the HASP dongle's memory, checks its header and turns the bytes into
 * a HASPInfo, then weighs the licensed counts against what the database already holds to report
 * how many panels, servers and cameras can still be added. Each ReadHASP call replaces the shared
 * HaspInfo property, and some capacity methods read that property rather than their local result,
 * so they depend on the read that precedes them.
 */
namespace Brarenix.Musketeer.Server {
    using Brarenix.Musketeer.Server.HaspLibrary;
    using Brarenix.Musketeer.Shared.ACEntities;
    using Brarenix.Musketeer.Shared.RILShared;
    using System;
    using System.Collections.Generic;

    internal static class HaspObject {
        public const int PANELS_LIMIT = 0x40;
        private static readonly cHaspLibrary cHasp = new cHaspLibrary();

        /// <summary>
        /// Builds "AxTraxNG - order - panels(4 digits) - flags(2 hex) - DVRs(2) - channels(3)". For
        /// example, order "0123", 16 panels, AxTime and Hikvision set (1|4=5), 2 DVRs and 32
        /// channels give "AxTraxNG - 0123 - 0016 - 05 - 02 - 032".
        /// </summary>
        private static string HaspIndexDefine(HASPInfo hasp) {
            byte num = 0;
            if (hasp.bAxTime) {
                num = (byte)(num | 1);
            }
            if (hasp.bInterlink) {
                num = (byte)(num | 2);
            }
            if (hasp.bHikvision) {
                num = (byte)(num | 4);
            }
            string str = hasp.bHikvision ? hasp.iHikvisionDVRs.ToString("D2") : "00";
            string str2 = hasp.bHikvision ? hasp.iHikvisionChannels.ToString("D3") : "000";
            List<string> values = new List<string> { "AxTraxNG", hasp.tOrderNumber, hasp.iACPanels.ToString("D4"), num.ToString("X2"), str, str2 };
            return string.Join(" - ", values.ToArray());
        }

        public static int HikVisionCamerasCanBeAdded() {
            HASPInfo info = ReadHASP(false);
            if (HaspInfo.bHikvision && (HaspInfo.iDahuaChannels == 0xff)) {
                return 0x2710;
            }
            // The result can be negative when the database already holds more cameras than the
            // licence allows.
            return (info.bHikvision ? (info.iHikvisionChannels - DB.Instance.GetHikVisionCamerasCount()) : 0);
        }

        public static int HikVisionServersCanBeAdded() {
            HASPInfo info = ReadHASP(false);
            int num = info.bHikvision ? (info.iHikvisionDVRs - DB.Instance.GetHikVisionServersCount()) : 0;
            // Reports free server slots only while free camera channels also remain, so 3 free
            // DVRs but 0 free channels gives 0.
            return ((((num > 0) && ((info.iHikvisionChannels - DB.Instance.GetHikVisionCamerasCount()) > 0)) ? num : 0));
        }

        internal static int DahuaCamerasCanBeAdded() {
            HASPInfo info = ReadHASP(false);
            if (HaspInfo.bDahua && (HaspInfo.iDahuaChannels == 0xff)) {
                // A channel byte of 0xff skips the count subtraction and reports a fixed 10000.
                return 0x2710;
            }
            return (HaspInfo.bDahua ? (HaspInfo.iDahuaChannels - DB.Instance.DahuaCamera.GetEntityCount()) : 0);
        }

        internal static int DahuaServersCanBeAdded() {
            HASPInfo info = ReadHASP(false);
            int num = HaspInfo.bDahua ? (HaspInfo.iDahuaDVRs - DB.Instance.DahuaServer.GetEntityCount()) : 0;
            return ((((num > 0) && ((HaspInfo.iDahuaChannels - DB.Instance.DahuaCamera.GetEntityCount()) > 0)) ? num : 0));
        }

        public static int PanelsCanBeAdded() {
            // Can go negative if the database count exceeds the limit.
            return (PanelsHaspLimit() - DB.Instance.GetPanelsCountForHasp());
        }

        public static int PanelsHaspLimit() {
            HASPInfo info = ReadHASP(false);
            // With no dongle or a bad header, bEnabled stays false and the default limit of 64
            // panels applies.
            return (info.bEnabled ? info.iACPanels : 0x40);
        }

        private static HASPInfo ReadHASP(bool bASK) {
            HASPInfo hasp = new HASPInfo();
            try {
                if (ValidHaspExist()) {
                    int length = 14;
                    byte[] source = new byte[length];
                    if (cHasp.ReadFromHaspMemory(ref source)) {
                        char[] chArray = "AxTraxNG".ToCharArray();
                        // Accepts the record only if bytes 0-1 match the first two characters and
                        // bytes 2-3 match the last two characters of the product name.
                        if (("AxTraxNG".Length > 0) && ((((source[0] == chArray[0]) && (source[1] == chArray[1])) && (source[2] == chArray["AxTraxNG".Length - 2])) && (source[3] == chArray["AxTraxNG".Length - 1]))) {
                            // Big-endian: byte 8 is the high byte, so bytes 0x01,0x00 give 256
                            // panels.
                            hasp.iACPanels = (source[9] + (source[8] << 8));
                            hasp.bHikvision = (source[10] & 4) != 0;
                            hasp.iHikvisionDVRs = source[11];
                            hasp.iHikvisionChannels = source[12];
                            if (bASK) {
                                hasp.bAxTime = (source[10] & 1) != 0;
                                hasp.bInterlink = (source[10] & 2) != 0;
                                // Bytes 4-7 form a big-endian 32-bit order number, padded to at
                                // least four digits.
                                int num2 = source[7] + (source[6] << 8) + (source[5] << 0x10) + (source[4] << 0x18);
                                hasp.tOrderNumber = num2.ToString("D4");
                                hasp.tIndex = HaspIndexDefine(hasp);
                            }
                            hasp.bEnabled = true;
                        }
                    }
                }
            } catch (Exception exception) {
                // Any failure is logged and the partly filled or empty HASPInfo is still returned
                // and cached.
                RILCommonDebug.ErrorLog(exception);
            }
            HaspInfo = hasp;
            return hasp;
        }

        public static HASPInfo GetHASPInfo() {
            return ReadHASP(true);
        }

        public static bool ValidHaspExist() {
            bool flag;
            try {
                // Any exception from the login check counts as no valid dongle.
                flag = cHasp.HaspLoginChecking();
            } catch (Exception exception) {
                RILCommonDebug.ErrorLog(exception);
                flag = false;
            }
            return flag;
        }

        public static HASPInfo HaspInfo { get; private set; }
    }
}
