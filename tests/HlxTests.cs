/*
 * Checks how HLX panels, their settings groups, events, links and remote activations are stored
 * through DB.Instance, and that HLX download messages and the panel entities' upload parsers agree
 * byte for byte. HlxSample builds one HLX-40 panel with nearly every field set to a value that
 * differs from its neighbours. AssertSame compares two object graphs field by field and names the
 * first differing path. HlxTests runs on a new TestDatabase for each test, because xUnit creates a
 * new instance of the class per test. HlxProtocolTests feeds each message's Payload to the
 * matching Parse…Upload method and expects the same configuration back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>A fully set HLX-40 panel, and comparison of whole panels.</summary>
    internal static class HlxSample
    {
        /// <summary>
        /// Two-byte auth code used in every message these tests build. Hlx40 copies it with
        /// ToArray, so changing a panel's AuthCode never changes this array.
        /// </summary>
        internal static readonly byte[] Auth = { 0x12, 0x34 };

        /// <summary>Compares the public fields of two object graphs, but for the names given.</summary>
        internal static void AssertSame(object e, object a, string path, params string[] skip)
        {
            // Two nulls pass; a single null fails. For example, an empty array against a null
            // array fails here with the path in the message, and the length check is never
            // reached.
            if (e == null || a == null)
            {
                Assert.True(e == a, path + " is null on one side only");
                return;
            }
            // The runtime types must match exactly, so an HLX20 entity never equals an HLX40 one
            // even where their shared fields agree. The expected value's type decides which fields
            // are walked.
            Type t = e.GetType();
            Assert.True(t == a.GetType(), path + ": " + t.Name + " != " + a.GetType().Name);
            // Leaves are compared with object.Equals. Any other struct or class, DateTime and
            // TimeSpan aside, is walked through its fields.
            if (t.IsPrimitive || t.IsEnum || e is string || e is DateTime || e is TimeSpan)
            {
                Assert.True(Equals(e, a), path + ": " + e + " != " + a);
                return;
            }
            // Arrays are compared by length and then element by element. The index is added to the
            // path, so a failure reads like "panel.ZoneInfo[5].eZoneDesc".
            var ea = e as Array;
            if (ea != null)
            {
                var aa = (Array)a;
                Assert.True(ea.Length == aa.Length, path + ": length " + ea.Length + " != " + aa.Length);
                for (int i = 0; i < ea.Length; i++) AssertSame(ea.GetValue(i), aa.GetValue(i), path + "[" + i + "]", skip);
                return;
            }
            // Only public instance fields are compared, so properties play no part. The skip names
            // are checked at every depth, not just the top, so skipping "ID" ignores every ID
            // field in the graph.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !skip.Contains(f.Name)))
            {
                AssertSame(f.GetValue(e), f.GetValue(a), path + "." + f.Name, skip);
            }
        }

        /// <summary>
        /// Drops the first two bytes of the message's Data. The tests pass what is left to the
        /// upload parsers with start index 0.
        /// </summary>
        internal static byte[] Payload(BaseHlxMessage msg)
        {
            return msg.Data.Skip(2).ToArray();
        }

        /// <summary>
        /// Each value comes from the element's index, so a round trip that swaps elements or fields
        /// gives a different graph. For example, zone 5 gets chime type 5, activity false (5 is
        /// odd), zone type 5, swinger trips 5, abort window false, description 6, cross zone 35 and
        /// cross time 15.
        /// </summary>
        internal static HLX40PanelInfo Hlx40(string name)
        {
            // AuthCode gets its own copy of Auth, so the panel and the messages built with
            // HlxSample.Auth do not share one array.
            var p = new HLX40PanelInfo
            {
                tDesc = name, wIp = new byte[] { 127, 0, 0, 1 }, iPort = 5000, AuthCode = Auth.ToArray(),
                tInstallerCode = "4321", tInstallerCodeOld = "4321", eTimeFormat = (eTimeFormat)1, eDateFormat = (eDateFormat)2,
                tOwnerName = "Owner",
            };
            for (int i = 0; i < 40; i++)
            {
                HlxZone40Info z = p.ZoneInfo[i];
                z.eChimeType = (eChimeType)(i % 8);
                z.bActivity = i % 2 == 0;
                z.eZoneType = (eZoneType)(i % 16);
                z.wSwingerTrips = (byte)(i % 16);
                z.bAbortWindow = i % 3 == 0;
                // Descriptions run from 1 to 40, one per zone, so a zone read back into the wrong
                // slot always fails the comparison.
                z.eZoneDesc = (eZoneDesc)(i + 1);
                z.wCrossZone = (byte)(40 - i);
                z.wCrossTime = (byte)(i * 3);
            }
            HlxEnrollmentInfo e = p.enrollmentInfo;
            e.bDetectorState = true;
            for (int i = 0; i < 39; i++) // the last detector's bytes carry the detector state in the download
            {
                // Every fifth detector (0, 5, …, 35) gets -1. The rest get distinct ids, for
                // example i = 1 gives 0x1000 + 37 = 0x1025.
                e.Detectors[i].iRFID = i % 5 == 0 ? -1 : 0x1000 + i * 37;
                e.Detectors[i].eDetectorType = (eDetectorType)(i % 7);
            }
            // Sirens, keypads and repeaters get four ids each, starting at 0x200, 0x300 and 0x400.
            // The ranges never overlap, so ids moved between groups fail the comparison.
            for (int i = 0; i < 4; i++)
            {
                e.WireSirens[i].iRFID = 0x200 + i;
                e.RemoteKeypad[i].iRFID = 0x300 + i;
                e.Repeaters[i].iRFID = 0x400 + i;
            }
            // Each remote's buttons are shifted by one from each other. Remote 0 gets panic 0, on
            // 1, off 2, home 3 and status 4, so two button fields swapped in a round trip show up.
            for (int i = 0; i < 8; i++)
            {
                HlxRFIDInfo r = e.RemoteControls[i];
                r.iRFID = 0x500 + i;
                r.ePanicButton = (ePanicButton)i;
                r.eOnButton = (eOnButton)(i + 1);
                r.eOffButton = (eOffButton)(i + 2);
                r.eHomeButton = (eHomeButton)(i + 3);
                r.eStatusButton = (eStatusButton)(i + 4);
            }
            HlxSecurity40Info s = p.securityInfo;
            HlxGeneralSecurityInfo g = s.GeneralSecurity;
            g.ePanicButton = (ePanicButton)2;
            // The chained assignment sets all seven flags to true.
            g.bQuickArm = g.bPanelTamper = g.bKeyBeeps = g.bCancelAnnunciation = g.bRestartExit = g.bSQUAWKsiren = g.bStandardCPO1 = true;
            g.eBacklightTime = (eBacklightTime)1;
            g.eBypassOption = (eBypassOption)3;
            g.eTroubleBeeps = (eTroubleBeeps)5;
            g.wRecentCloseTime = 7;
            g.wSwingerShutdownTime = 9;
            g.eSupervisionTime = (eSupervisionTime)6;
            g.eJammingDetection = (eJammingDetection)3;
            g.eNoActivityTimer = (eNoActivityTimer)4;
            g.iAlarmCancelMinutes = 11;
            g.iAlarmAbortSeconds = 30;
            g.tDuressCode = "2468";
            g.eLanguage = (eLanguage)2;
            s.delaysInfo.wExitDelay = 45;
            s.delaysInfo.wEntryDelay = 20;
            s.ExtendedOption.iEventFilterCount = 3;
            s.ExtendedOption.bTamper = s.ExtendedOption.bPanic = s.ExtendedOption.bAccessArmInstant = s.ExtendedOption.bStandardCEN = true;
            s.sirens.iSirenMinutes = 4;
            s.sirens.eSirenMode = (eSirenMode)1;
            s.sirens.bWiredSiren = true;
            // Seven auto-arming entries built on DateTime.MinValue, so only the time of day
            // carries data. For example, entry 2 gets mode 2, 08:14 and duration 302.
            for (int i = 0; i < 7; i++)
            {
                s.autoArming[i].eArmMode = (eArmMode)(i % 3);
                s.autoArming[i].dtArmTime = DateTime.MinValue.AddHours(i + 6).AddMinutes(i * 7);
                s.autoArming[i].iArmDuration = 300 + i;
            }
            AbstractHlxCommunicationInfo c = p.commInfo;
            c.tPanelPhone = "035551234";
            c.eVoiceTimeout = (eVoiceTimeout)2;
            c.bTwoWayVoice = true;
            c.eDialingMethod = (eDialingMethod)1;
            // The phone list includes an entry with non-digit characters and an empty last entry,
            // so both kinds must survive storage and the messages.
            c.PrivateReporting.arrPhoneNumber = new[] { "0541234567", "*99#", "" };
            c.PrivateReporting.eAlarms = (eAlarms)1;
            c.PrivateReporting.eTroubles = (eTroubles)2;
            c.PrivateReporting.eRestore = (eRestore)3;
            c.PrivateReporting.wDailingAttempts = 5;
            c.PrivateReporting.eLinkType = (eLinkType)1;
            c.PagerReporting.eBypass = (eBypass)2;
            c.PagerReporting.eArmDisarm = (eArmDisarm)1;
            HlxCentralStationInfo cs = c.CentralStation;
            cs.CSPrimary.tPhoneNumber = "1800123";
            cs.CSPrimary.tAccountCode = "1234";
            cs.CSPrimary.bAlarms = cs.CSPrimary.bRestore = cs.CSPrimary.bBitmapCallWaitCancel = true;
            cs.CSPrimary.iAcknowlegeTimeout = 40;
            // Both bytes of this value differ, so storing it in the wrong byte order fails the
            // comparison.
            cs.CSPrimary.iSignalGain = 0x1234;
            cs.CSSecondary.tPhoneNumber = "1800999";
            cs.CSSecondary.tAccountCode = "9876";
            cs.CSSecondary.bTroubles = true;
            cs.CSSecondary.eLinkType = (eLinkType)1;
            cs.wDialingAttempts = 8;
            cs.eCSConnection = (eCSConnection)1;
            cs.eProtocol = (eProtocol)2;
            cs.wACFailMinutes = 15;
            cs.wDaysLineTest = 7;
            cs.dtLineTest = new TimeSpan(23, 30, 0);
            c.GPRSSettings.tAPN = "internet";
            c.GPRSSettings.tUserName = "user";
            c.GPRSSettings.tPassword = "secret";
            c.GPRSSettings.wIp = new byte[] { 10, 1, 2, 3 };
            c.GPRSSettings.iServerPort = 4001;
            c.GPRSSettings.iListenPort = 4002;
            p.commInfo.Miscellaneous.wNumberOfRings = 6;
            p.commInfo.Miscellaneous.bFaxDefeat = true;
            p.commInfo.Miscellaneous.eCountryRegion = (eCountryRegion)3;
            p.commInfo.Miscellaneous.eTwoWayMode = eTwoWayMode.eMode1;
            p.autoSettingsInfo.bPanelKeypadPGM = true;
            // Both PGMs are set, and each one marks a different remote-control slot (n + 2) and
            // zone slot (n + 30), so PGM 0 and PGM 1 can't be confused.
            for (int n = 0; n < 2; n++)
            {
                HlxPGMInfo pgm = p.autoSettingsInfo.PGM[n];
                pgm.iPulseTime = 10 + n;
                pgm.eArmAway = (eArmAway)1;
                pgm.eDisarm = (eDisarm)2;
                pgm.bAlarm = true;
                pgm.eTrouble = (eTrouble)(n + 1);
                pgm.wExitEntryAnnunciation = 3;
                pgm.eRemoteControl[n + 2] = (eRemoteControl)1;
                pgm.eZone[n + 30] = (eZone)2;
            }
            p.messageInfo.bVoiceMute = true;
            p.messageInfo.HouseName = "SMITH HOUSE";
            // The empty entry in the middle checks that blanks keep their place in the list.
            p.messageInfo.CustomDescription = new[] { "Kitchen", "Garage door", "", "Back yard", "Office" };
            return p;
        }

    }

    /// <summary>HLX panels through DB.Instance, on a database started as the server starts it.</summary>
    [Collection("database")]
    public sealed class HlxTests : IDisposable
    {
        /// <summary>
        /// Created again for each test, because xUnit builds a new class instance per test. Dispose
        /// releases it after the test.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Insert and update both return the object they were given, and insert sets its ID.
        /// Single() also proves that the update replaced the stored panel rather than adding a
        /// second one.
        /// </summary>
        [Fact]
        public void HlxPanelIsStoredWithItsZonesAndSettingsAndReadBackWhole()
        {
            HLX40PanelInfo p = HlxSample.Hlx40("North");
            Assert.Same(p, DB.Instance.InsertHlxPanelInfo(p));
            HlxSample.AssertSame(p, DB.Instance.GetHlxPanelInfo(p.ID), "panel");

            // These changes touch zones, auto-arming, pager phones, detector 39 (which Hlx40
            // leaves at its default) and the panel row itself. Every settings group must be
            // rewritten by UpdateHlxPanelInfo.
            p.ZoneInfo[5].eZoneDesc = (eZoneDesc)99;
            p.securityInfo.autoArming[2].iArmDuration = 1;
            p.commInfo.PagerReporting.arrPhoneNumber[1] = "777";
            p.enrollmentInfo.Detectors[39].iRFID = 4242;
            p.tOwnerName = "New owner";
            Assert.Same(p, DB.Instance.UpdateHlxPanelInfo(p));
            HlxSample.AssertSame(p, DB.Instance.GetHlxPanelInfos().Single(), "panel");
            Assert.True(DB.Instance.GetIfHLXPanels());
        }

        [Fact]
        public void HlxEventsAreSavedOnceAndMarkedWhenSavedNow()
        {
            var t = new DateTime(2024, 5, 6, 7, 8, 0);
            // A factory rather than one array, so the second insert gets fresh objects with no IDs
            // set by the first insert.
            Func<HlxEventInfo[]> log = () => new[]
            {
                new HlxEventInfo { PanelId = 1, EventType = (eHlxEventType)3, EventReporter = 2, EventDate = t, EventNum = 0 },
                new HlxEventInfo { PanelId = 1, EventType = (eHlxEventType)4, EventReporter = 2, EventDate = t, EventNum = 1 },
            };
            HlxEventInfo[] first = DB.Instance.InsertHlxEvent(log());
            HlxEventInfo[] again = log();
            // Only the date of the second event changes. The first event is resent unchanged and
            // must be recognised as already stored.
            again[1].EventDate = t.AddMinutes(1);
            again = DB.Instance.InsertHlxEvent(again);

            // The unchanged event keeps its ID and EventSaved and gets SavedNow false. The event
            // moved by one minute counts as new, so three rows exist in all. Only the two events
            // at t fall in the range t to t.
            Assert.All(first, e => Assert.True(e.SavedNow));
            Assert.Equal(new[] { false, true }, again.Select(e => e.SavedNow));
            Assert.Equal(first[0].ID, again[0].ID);
            Assert.Equal(first[0].EventSaved, again[0].EventSaved);
            Assert.Equal(3, DB.Instance.GetHlxEvents().Length);
            Assert.Equal(3, DB.Instance.GetHlxEventsByPanel(1).Length);
            Assert.Equal(2, DB.Instance.GetHlxEventsByDate(t, t).Length);
            Assert.Equal((eHlxEventType)4, DB.Instance.GetHlxEvent(first[1].ID).EventType);
            // A null batch gives an empty array, not null.
            Assert.Empty(DB.Instance.InsertHlxEvent(null));
        }

        [Fact]
        public void RemoteActivationsLinkDoorsAndReadersToHlxPanels()
        {
            // Door 10 is linked to HLX 1, with a remote-activation type, and to HLX 2, left at the
            // default type.
            DB.Instance.InsertHLXDoorRemoteActivationInfos(new[]
            {
                new HLXDoorRemoteActivationInfo { HLXId = 1, DoorId = 10, eRemoteActivation = eRemoteActivationType.ForceArmToZoneMode },
                new HLXDoorRemoteActivationInfo { HLXId = 2, DoorId = 10 },
            });
            HLXReaderRemoteActivationInfo r = DB.Instance.InsertHLXReaderRemoteActivationInfo(new HLXReaderRemoteActivationInfo { HLXId = 1, ReaderId = 5 });

            Assert.Equal(new[] { 1, 2 }, DB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(10).Select(a => a.HLXId));
            Assert.Equal(eRemoteActivationType.ForceArmToZoneMode, DB.Instance.GetHLXDoorRemoteActivationInfoByHLX(1).Single().eRemoteActivation);
            Assert.Equal(5, DB.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(5).Single().ReaderId);
            // Deleting by HLX id removes only HLX 1's door link, so door 10 keeps the link to HLX
            // 2.
            DB.Instance.DeleteHLXDoorRemoteActivationInfoHLXId(1);
            DB.Instance.DeleteHLXReaderRemoteActivationInfoById(r.ID);
            Assert.Single(DB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(10));
            Assert.Null(DB.Instance.GetHLXReaderRemoteActivationInfoLinkByID(r.ID));
        }

        [Fact]
        public void RemoteCallsRaiseTheEventsThatStartHlxWorkOnTheEngine()
        {
            // Each handler records its event's arguments as text, so the final comparison checks
            // which events were raised, their order and what they carried.
            var seen = new List<string>();
            EventHandler<HlxRequestEventArgs> request = (s, e) => seen.Add("request " + e.HlxId + " " + string.Join(",", e.Actions));
            EventHandler<HlxUpdateEventArgs> update = (s, e) => seen.Add("update " + e.Hlx.ID + " " + string.Join(",", e.Actions));
            EventHandler<DeviceIdEventArgs> search = (s, e) => seen.Add("search " + e.Id);
            EventHandler<DeviceIdEventArgs> receive = (s, e) => seen.Add("events " + e.Id);
            EventHandler<HlxFirmwareUpgradeEventArgs> firmware = (s, e) => seen.Add("firmware " + e.Id + " " + e.Firmware.Length + " " + e.BlockLength);
            EventHandler<HlxSystemStatusEventArgs> status = (s, e) => seen.Add("status " + e.ID + " " + e.Timespan.TotalMinutes);
            EventHandler<HlxCommandEventArgs> command = (s, e) => seen.Add("command " + e.ID + " " + e.Command);
            EventHandler<HlxRemotePCActivationEventArgs> activation = (s, e) => seen.Add("activation " + e.ID + " " + e.ActivationType + " " + e.ZoneNumber + " " + e.PartitionNumber);
            EventHandler<HlxRestoreDefaultSettingsEventArgs> defaults = (s, e) => seen.Add("defaults " + e.ID + " " + e.DefaultMode);
            // DB.Instance is one static object, so the handlers are removed in finally. Otherwise
            // later tests would still call them.
            DB d = DB.Instance;
            d.HlxRequest += request;
            d.HlxUpdate += update;
            d.StartSearchHlx += search;
            d.StartReceiveEventsHlx += receive;
            d.StartFirmwareUpgradeHlx += firmware;
            d.HlxSystemStatusUpdate += status;
            d.HlxCommand += command;
            d.HlxRemotePCActivation += activation;
            d.HlxRestoreDefaultSettings += defaults;
            try
            {
                d.SendRequest(1, new[] { eHlxActions.SystemStatus, eHlxActions.ZoneInformation });
                d.SendUpdate(new HLX20PanelInfo { ID = 2 }, new[] { eHlxActions.Communication });
                d.StartSearchBaudrate(3);
                d.StartReceiveEvents(4);
                d.StartFirmwareUpgrade(5, new byte[300], 64);
                d.SendSystemStatus(6, TimeSpan.FromMinutes(90));
                // RequestSystemStatus raises HlxCommand with SystemStatusRequest rather than an
                // event of its own. The expected list shows this as "command 7".
                d.RequestSystemStatus(7);
                d.SendRemotePCActivation(8, eRemoteActivationType.BypassZoneMode, 12, 2);
                d.RestoreDefaultSettings(9, eHlxDefault.All);
            }
            finally
            {
                d.HlxRequest -= request;
                d.HlxUpdate -= update;
                d.StartSearchHlx -= search;
                d.StartReceiveEventsHlx -= receive;
                d.StartFirmwareUpgradeHlx -= firmware;
                d.HlxSystemStatusUpdate -= status;
                d.HlxCommand -= command;
                d.HlxRemotePCActivation -= activation;
                d.HlxRestoreDefaultSettings -= defaults;
            }
            // Exactly nine entries in call order: each call raised one event, and only the event
            // that belongs to it. The firmware length and block length (300, 64) and the 90-minute
            // span arrive unchanged.
            Assert.Equal(new[]
            {
                "request 1 SystemStatus,ZoneInformation", "update 2 Communication", "search 3", "events 4", "firmware 5 300 64", "status 6 90",
                "command 7 " + eHlxCommands.SystemStatusRequest, "activation 8 BypassZoneMode 12 2", "defaults 9 All",
            }, seen);
        }

        [Fact]
        public void NewPanelGetsTheDefaultConfigurationOfItsType()
        {
            // The panel is inserted with only a description. All of its configuration must come
            // from the defaults of the HLX20 type.
            int id = DB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { tDesc = "Small" }).ID;

            var p = (HLX20PanelInfo)DB.Instance.GetHlxPanelInfo(id);
            // Twenty zones numbered 1 to 20, each settings group in its HLX20 class, and seven
            // auto-arming entries.
            Assert.Equal(Enumerable.Range(1, 20), p.ZoneInfo.Select(z => z.iNumber));
            Assert.IsType<HlxGeneralSecurity20Info>(DB.Instance.GetHlxGeneralSecurityInfo(id));
            Assert.IsType<HlxDelays20Info>(DB.Instance.GetHlxDelaysInfo(id));
            Assert.IsType<Enrollment20Info>(DB.Instance.GetHlxEnrollmentInfo(id));
            Assert.IsType<HlxCommunicationInfo<HlxMiscellaneousInfo>>(DB.Instance.GetHlxCommunicationInfo(id));
            Assert.IsType<HlxMiscellaneousInfo>(DB.Instance.GetHlxMiscellaneousInfo(id));
            Assert.Equal(7, DB.Instance.GetHlxAutoArmingInfos(id).Length);
        }

        [Fact]
        public void MissingPanelOrPanelOfAnotherTypeIsNeitherReadNorUpdated()
        {
            // With no panel stored, reads return null, updates return null and GetIfHLXPanels is
            // false.
            Assert.Null(DB.Instance.GetHlxPanelInfo(5));
            Assert.Null(DB.Instance.UpdateHlxPanelInfo(new HLX20PanelInfo { ID = 5 }));
            Assert.False(DB.Instance.GetIfHLXPanels());
            Assert.Null(DB.Instance.GetHlxGprsInfo(5));
            Assert.Null(DB.Instance.GetHlxSecurityInfo<HlxSecurity20Info>(5));

            int id = DB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { tDesc = "Small" }).ID;
            // An update whose class differs from the stored panel's type returns null, and the
            // stored description stays "Small".
            Assert.Null(DB.Instance.UpdateHlxPanelInfo(new HLX40PanelInfo { ID = id, tDesc = "Big" }));
            Assert.Equal("Small", DB.Instance.GetHlxPanelInfo(id).tDesc);
        }

        [Fact]
        public void UpdateKeepsTheStateTheServerKeeps()
        {
            HLX40PanelInfo p = HlxSample.Hlx40("North");
            DB.Instance.InsertHlxPanelInfo(p);
            // Status and versions are written only through their own calls. The wStatus of 0 set
            // before the full update must not replace the stored 3.
            p.wStatus = 3;
            p.fDBVersion = 2.8;
            p.tFWVersion = "HLX40 v2.8";
            DB.Instance.UpdateHlxPanelInfoStatus(p);
            DB.Instance.UpdateHlxPanelInfoVersion(p);
            p.tInstallerCode = "9999";
            p.wStatus = 0;
            DB.Instance.UpdateHlxPanelInfo(p);

            AbstractHlxPanelInfo read = DB.Instance.GetHlxPanelInfo(p.ID);
            Assert.Equal(3, read.wStatus);
            Assert.Equal(2.8, read.fDBVersion);
            Assert.Equal("HLX40 v2.8", read.tFWVersion);
            Assert.Equal("9999", read.tInstallerCode);
            // The full update changes the installer code but not the old one.
            // UpdateHlxPanelInfoInstallerCodeOld then stores "9999": it takes the current code,
            // even though p.tInstallerCodeOld still holds "4321".
            Assert.Equal("4321", read.tInstallerCodeOld);

            DB.Instance.UpdateHlxPanelInfoInstallerCodeOld(p);
            Assert.Equal("9999", DB.Instance.GetHlxPanelInfo(p.ID).tInstallerCodeOld);
        }

        [Fact]
        public void AddressIsUniqueByIpAndPortOrBySerialPort()
        {
            HLX40PanelInfo tcp = HlxSample.Hlx40("Tcp");
            DB.Instance.InsertHlxPanelInfo(tcp);
            DB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { wType = eHlxNetworkType.COM, iPort = 3 });

            // A stored panel doesn't conflict with itself. For TCP, only the pair of ip and port
            // must be unique: the same pair fails, while another port or another ip passes.
            Assert.True(DB.Instance.IsAddressUnique(tcp));
            Assert.False(DB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = tcp.wIp, iPort = tcp.iPort }));
            Assert.True(DB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = tcp.wIp, iPort = 5001 }));
            Assert.True(DB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = new byte[] { 10, 0, 0, 9 }, iPort = tcp.iPort }));
            // For serial links only the port counts. A USB panel on port 3 clashes with the COM
            // panel on port 3, whatever the panel class.
            Assert.False(DB.Instance.IsAddressUnique(new HLX40PanelInfo { wType = eHlxNetworkType.USB, iPort = 3 }));
        }

        [Fact]
        public void DeletedPanelTakesItsConfigurationLinksAndActivationsButNotItsEvents()
        {
            HLX40PanelInfo p = HlxSample.Hlx40("North");
            DB.Instance.InsertHlxPanelInfo(p);
            HLXACLinkInfo link = DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = p.ID });
            DB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = link.ID, tPC = "PC1" });
            DB.Instance.InsertHLXDoorRemoteActivationInfo(new HLXDoorRemoteActivationInfo { HLXId = p.ID, DoorId = 4 });
            DB.Instance.InsertHLXReaderRemoteActivationInfo(new HLXReaderRemoteActivationInfo { HLXId = p.ID, ReaderId = 2 });
            DB.Instance.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = p.ID, EventDate = new DateTime(2024, 1, 1) } });

            // Deleting the panel takes its settings groups, its AC links, those links' video
            // popups and its door and reader activations, but its event stays.
            DB.Instance.DeleteHlxPanelInfo(p.ID);

            Assert.Null(DB.Instance.GetHlxPanelInfo(p.ID));
            Assert.Null(DB.Instance.GetHlxMessageInfo(p.ID));
            Assert.Null(DB.Instance.GetHlxCentralStationInfo(p.ID));
            Assert.Null(DB.Instance.GetHlxPrivateReportingInfo(p.ID, eHlxReportingType.Pager));
            Assert.Empty(DB.Instance.GetHlxAutoArmingInfos(p.ID));
            Assert.Empty(DB.Instance.GetHLXACLinkInfos());
            Assert.Empty(DB.Instance.GetHLXACLinkVideoPopupInfoLinkId(link.ID));
            Assert.Empty(DB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(4));
            Assert.Empty(DB.Instance.GetHLXReaderRemoteActivationInfoByHLX(p.ID));
            Assert.Single(DB.Instance.GetHlxEventsByPanel(p.ID));
        }

        [Fact]
        public void SettingsGroupIsStoredUnderThePanelsIdAndRefusedWithoutIt()
        {
            // Settings groups are keyed by the ID they carry. No panel 7 exists, yet the rows are
            // stored under 7.
            DB.Instance.UpdateHlxGeneralSecurityInfo(new HlxGeneralSecurity20Info { ID = 7, iDuressCode = 1111, bFireAlert = true });
            DB.Instance.UpdateHlxSirensInfo(new HlxSirensInfo { ID = 7, iSirenMinutes = 3 });
            // The second sirens update replaces the first, so one row holds 9 minutes.
            DB.Instance.UpdateHlxSirensInfo(new HlxSirensInfo { ID = 7, iSirenMinutes = 9 });
            // Built for 40 zones, each PGM's eZone array comes back with 40 entries.
            DB.Instance.UpdateHlxAutomationSettingsInfo(new HlxAutomationSettingsInfo(40) { ID = 7, bPanelKeypadPGM = true });

            var g = (HlxGeneralSecurity20Info)DB.Instance.GetHlxGeneralSecurityInfo(7);
            Assert.Equal(1111, g.iDuressCode);
            Assert.True(g.bFireAlert);
            Assert.Equal(9, DB.Instance.GetHlxSirensInfo(7).iSirenMinutes);
            Assert.Equal(1, HlxSirensDB.Instance.GetEntityCount());
            Assert.Equal(40, DB.Instance.GetHlxAutomationSettingsInfo(7).PGM[1].eZone.Length);

            using (var log = new LogWatch())
            {
                // An ID left at 0 is refused: the update logs an error and stores no row.
                DB.Instance.UpdateHlxExtendedOptionInfo(new HlxExtendedOptionInfo());
                Assert.Contains(log.Errors, e => e.Contains("HlxExtendedOption needs the panel's ID"));
            }
            Assert.Equal(0, HlxExtendedOptionDB.Instance.GetEntityCount());
        }

        [Fact]
        public void PrivateAndPagerReportingAreKeptApart()
        {
            var pager = new HlxPrivateReportingInfo { PanelId = 3, arrPhoneNumber = new[] { "1", "2", "3" }, eAlarms = (eAlarms)2 };
            // One panel keeps one private and one pager entry, told apart by the reporting type.
            // The second pager update replaces the first, so there are two rows in all.
            DB.Instance.UpdateHlxPrivateReportingInfo(new HlxPrivateReportingInfo { PanelId = 3, wDailingAttempts = 4 }, eHlxReportingType.Private);
            DB.Instance.UpdateHlxPrivateReportingInfo(pager, eHlxReportingType.Pager);
            pager.eAlarms = (eAlarms)3;
            DB.Instance.UpdateHlxPrivateReportingInfo(pager, eHlxReportingType.Pager);

            HlxPrivateReportingInfo read = DB.Instance.GetHlxPrivateReportingInfo(3, eHlxReportingType.Pager);
            Assert.Equal(new[] { "1", "2", "3" }, read.arrPhoneNumber);
            Assert.Equal((eAlarms)3, read.eAlarms);
            Assert.Equal(4, DB.Instance.GetHlxPrivateReportingInfo(3, eHlxReportingType.Private).wDailingAttempts);
            Assert.Equal(2, HlxPrivateReportingDB.Instance.GetEntityCount());
        }

        [Fact]
        public void ZonesAreKeptByPanelAndNumber()
        {
            DB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { ID = 2 });
            var zone = new HlxZone20Info { PanelId = 2, bPartition = new[] { true, false, true, false }, eZoneDesc = (eZoneDesc)5 };
            // Stores the zone as number 3 of panel 2 and sets its ID. In the list read for 20
            // zones it sits at index 2, that is, number minus one.
            DB.Instance.UpdateHlxZoneInfo(zone, 3);

            var read = (HlxZone20Info)DB.Instance.GetHlxZoneInfo(zone.ID);
            Assert.Equal(3, read.iNumber);
            Assert.Equal(new[] { true, false, true, false }, read.bPartition);
            Assert.Equal((eZoneDesc)5, DB.Instance.GetHlxZoneInfosByPanelId<HlxZone20Info>(2, 20)[2].eZoneDesc);
            // Twenty rows, the same as the HLX20 defaults, so the update wrote into zone 3 instead
            // of adding a 21st row. A zone whose PanelId is left at 0 adds nothing.
            Assert.Equal(20, HlxZoneDB.Instance.GetEntityCount());
            Assert.Null(DB.Instance.GetHlxZoneInfo(999));

            DB.Instance.UpdateHlxZoneInfo(new HlxZone40Info(), 1);
            Assert.Equal(20, HlxZoneDB.Instance.GetEntityCount());
        }

        [Fact]
        public void AutoArmingEntriesAreKeptInTheirPlaces()
        {
            // Given in the order 2 then 1, but read back sorted by number.
            DB.Instance.UpdateHlxAutoArmingInfos(new[]
            {
                new HlxAutoArmingInfo { PanelId = 4, iNumber = 2, iArmDuration = 20 },
                new HlxAutoArmingInfo { PanelId = 4, iNumber = 1, dtArmTime = DateTime.MinValue.AddHours(22) },
            });
            // A later batch changes only the entry with the same panel and number. An entry whose
            // iNumber is left at 0 adds no row.
            DB.Instance.UpdateHlxAutoArmingInfos(new[] { new HlxAutoArmingInfo { PanelId = 4, iNumber = 2, iArmDuration = 21 } });
            DB.Instance.UpdateHlxAutoArmingInfos(new[] { new HlxAutoArmingInfo { PanelId = 4 } });

            HlxAutoArmingInfo[] read = DB.Instance.GetHlxAutoArmingInfos(4);
            Assert.Equal(new[] { 1, 2 }, read.Select(a => a.iNumber));
            Assert.Equal(22, read[0].dtArmTime.Hour);
            Assert.Equal(21, read[1].iArmDuration);
        }

        [Fact]
        public void EventLinksLeadToAcRelaysAndCameraPopups()
        {
            int hlx = DB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo()).ID;
            // Both links use event code 9 but carry different sub codes. The relay link also sets
            // a sub-code mask and points to relay 2 of panel 30 on network 3.
            HLXACLinkInfo relay = DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = hlx, EventCode = 9, EventSubCode = 0x13, fEventSubCodeMask = 0xF0, PanelId = 30, NetworkId = 3, DestinationId = 2,
                eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerRemoteAcRelay, dtTime = DateTime.MinValue.AddSeconds(5),
            });
            HLXACLinkInfo camera = DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = hlx, EventCode = 9, EventSubCode = 4, eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerVitrax,
                eCameraPopupOption = eCameraPopupOption.Recording,
            });
            DB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC1" });
            DB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC2" });
            // A second popup for the same link and PC replaces the first, so PC1 ends with bPopup
            // false and only two rows remain.
            DB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC1", bPopup = false });

            HlxEventInfo evt = DB.Instance.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = hlx, EventType = (eHlxEventType)9, EventReporter = 0x1A } })[0];
            // Only the relay link matches the stored event of type 9 from reporter 0x1A. The
            // camera link, with the same event code but sub code 4, does not.
            Assert.Equal(new[] { relay.ID }, DB.Instance.GetHLXACLinkInfoByHlxPanel(hlx).Where(l => l.Matches(evt)).Select(l => l.ID));
            Assert.Equal(DateTime.MinValue.AddSeconds(5), DB.Instance.GetHLXACLinkInfoByPanel(30).Single().dtTime);
            Assert.False(DB.Instance.GetHLXACLinkVideoPopupInfoLinkIdPC(camera.ID, "PC1").bPopup);
            Assert.Equal(new[] { "PC1", "PC2" }, DB.Instance.GetHLXACLinkVideoPopupInfoLinkId(camera.ID).Select(v => v.tPC));

            // A link to a missing panel, an update of an unknown link and a popup for an unknown
            // link each return null. Deleting a link also removes its popups.
            Assert.Null(DB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = hlx + 1 }));
            Assert.Null(DB.Instance.UpdateHLXACLinkInfo(new HLXACLinkInfo { ID = 99, HLXPanelId = hlx }));
            Assert.Null(DB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = 999, tPC = "PC1" }));
            DB.Instance.DeleteHLXACLinkInfo(camera.ID);
            Assert.Null(DB.Instance.GetHLXACLinkInfoByID(camera.ID));
            Assert.Empty(DB.Instance.GetHLXACLinkVideoPopupInfoLinkId(camera.ID));
        }
    }

    /// <summary>HLX configuration written by the download messages and read back by the panel entities' upload parsers.</summary>
    public sealed class HlxProtocolTests
    {
        private static readonly byte[] Auth = HlxSample.Auth;

        private static byte[] Payload(BaseHlxMessage msg)
        {
            return HlxSample.Payload(msg);
        }

        private static void AssertSame(object e, object a, string path)
        {
            HlxSample.AssertSame(e, a, path);
        }

        [Fact]
        public void PanelInformationReadsBackAndChecksTheType()
        {
            HLX40PanelInfo p = HlxSample.Hlx40("North");
            // A 16-byte firmware name, padded with NUL characters, which the parser must trim.
            byte[] fw = "HLX40 2.8".PadRight(16, '\0').Select(ch => (byte)ch).ToArray();
            // A first byte the parser skips through start index 1, then the download payload, then
            // three bytes that give the version 2.8, then the firmware name.
            byte[] upload = new byte[] { 0xEE }.Concat(Payload(new PanelInformationDownloadMessage(1, Auth, p))).Concat(new byte[] { 40, 2, 8 }).Concat(fw).ToArray();

            var back = new HLX40PanelInfo();
            // A new panel has no valid version until an upload has been parsed.
            Assert.False(back.IsVersionValid);
            Assert.True(back.ParsePanelInfoUpload(upload, 1));
            Assert.Equal(p.eTimeFormat, back.eTimeFormat);
            Assert.Equal(p.eDateFormat, back.eDateFormat);
            Assert.Equal(2.8, back.fDBVersion);
            Assert.Equal("HLX40 2.8", back.tFWVersion);
            Assert.True(back.IsVersionValid);
            // The same bytes are refused by an HLX20 panel, so the parser checks the upload
            // against the panel type. A start of 10 throws ArgumentException instead of returning
            // false.
            Assert.False(new HLX20PanelInfo().ParsePanelInfoUpload(upload, 1));
            Assert.Throws<ArgumentException>(() => back.ParsePanelInfoUpload(upload, 10));
        }

        [Fact]
        public void Hlx20ZonesAndSecurityReadBackAsDownloaded()
        {
            var p = new HLX20PanelInfo();
            for (int i = 0; i < 20; i++)
            {
                HlxZone20Info z = p.ZoneInfo[i];
                z.eChimeType = (eChimeType)(i % 4);
                z.bActivity = i % 2 == 1;
                z.eZoneType = (eZoneType)(i + 7);
                // Partition flags follow several patterns, so each of the four positions differs
                // across zones and a shifted bit shows up.
                z.bPartition = new[] { i % 2 == 0, i % 3 == 0, i % 5 == 0, true };
                z.bCamera = i % 4 == 0;
                z.bCommon = i % 3 == 1;
                z.eZoneDesc = (eZoneDesc)(200 - i);
            }
            HlxSecurity20Info s = p.securityInfo;
            s.GeneralSecurity.bWireSounder = s.GeneralSecurity.bMedicalAlert = s.GeneralSecurity.bSQUAWKbuzzer = true;
            s.GeneralSecurity.iPartitionNumber = 3;
            s.GeneralSecurity.eTroubleBeeps = (eTroubleBeeps)2;
            s.GeneralSecurity.eSupervisionTime = (eSupervisionTime)2;
            s.GeneralSecurity.eJammingDetection = (eJammingDetection)8;
            s.GeneralSecurity.iDuressCode = 0x4321;
            s.GeneralSecurity.eLanguage = (eLanguage)1;
            s.delaysInfo.wExitDelay = 60;
            s.delaysInfo.arrEntryDelay = new byte[] { 10, 20, 30, 40 };
            s.sirens.eSirenRelay = (eSirenRelay)1;
            s.sirens.bInternalSiren = true;
            s.ExtendedOption.bLowBattery = s.ExtendedOption.bAccessMemory = true;
            s.autoArming[6].dtArmTime = DateTime.MinValue.AddHours(23).AddMinutes(59);
            // 23:59 and 65000 are values near the top of their ranges. A duration above 255 must
            // survive in more than one byte.
            s.autoArming[6].iArmDuration = 65000;

            var back = new HLX20PanelInfo();
            back.ParseZoneInformationUpload(Payload(new ZoneInformationDownloadMessage(1, Auth, p.ZoneInfo)), 0);
            back.ParseSecurityUpload(Payload(new SecurityInfoDownloadMessage(1, Auth, p.securityInfo)), 0);
            AssertSame(p.ZoneInfo, back.ZoneInfo, "zones");
            AssertSame(p.securityInfo, back.securityInfo, "security");
        }

        [Fact]
        public void Hlx40ConfigurationReadsBackAsDownloaded()
        {
            HLX40PanelInfo p = HlxSample.Hlx40("North");
            var back = new HLX40PanelInfo();
            back.ParseZoneInformationUpload(Payload(new ZoneInformationDownloadMessage(1, Auth, p.ZoneInfo)), 0);
            back.ParseSecurityUpload(Payload(new SecurityInfoDownloadMessage(1, Auth, p.securityInfo)), 0);
            // Enrollment is sent in four parts, each written into the same entity, and together
            // they must rebuild the whole enrollment.
            foreach (var type in new[] { EnrollmentType.Keyfob, EnrollmentType.RemoteSensors, EnrollmentType.Accessories, EnrollmentType.Customization })
            {
                back.ParseEnrollingUpload(Payload(new EnrollingDownloadMessage(1, Auth, p.enrollmentInfo, type)), 0);
            }
            back.ParseCommunicationsUpload(Payload(new CommunicationNumbersAndCodesDownloadMessage(1, Auth, p.commInfo)), 0);
            back.ParseGlobalCommunicationSettingsUpload(Payload(new GlobalCommunicationSettingsDownloadMessage(1, Auth, p.commInfo)), 0);
            back.ParseGPRSSettingsUpload(Payload(new GPRSSettingsDownloadMessage(1, Auth, p.commInfo.GPRSSettings)), 0);
            // Each PGM goes through its own message, and the index given must put it back into its
            // own slot.
            back.ParseAutomationConfigurationUpload(Payload(new AutomationConfigurationDownloadMessage(1, Auth, p.autoSettingsInfo.PGM[0], 0)), 0);
            back.ParseAutomationConfigurationUpload(Payload(new AutomationConfigurationDownloadMessage(1, Auth, p.autoSettingsInfo.PGM[1], 1)), 0);
            back.ParseAutomationKeyOptionUpload(Payload(new AutomationKeyOptionDownloadMessage(1, Auth, p.autoSettingsInfo)), 0);
            back.ParseMessageUpload(Payload(new MessagesConfigurationDownloadMessage(1, Auth, p.messageInfo)), 0);
            // The installer code is set to "0000" first, so reading "4321" proves the parser wrote
            // it.
            back.tInstallerCode = "0000";
            back.ParseInstallerCodeUpload(Payload(new InstallerCodeDownloadMessage(1, Auth, p)), 0);

            AssertSame(p.ZoneInfo, back.ZoneInfo, "zones");
            AssertSame(p.securityInfo, back.securityInfo, "security");
            AssertSame(p.enrollmentInfo, back.enrollmentInfo, "enrollment");
            AssertSame(p.commInfo, back.commInfo, "communication");
            AssertSame(p.autoSettingsInfo, back.autoSettingsInfo, "automation");
            AssertSame(p.messageInfo, back.messageInfo, "messages");
            Assert.Equal("4321", back.tInstallerCode);
        }

        [Fact]
        public void SystemStatusCarriesThePanelClockAndPartitions()
        {
            var now = new DateTime(2024, 3, 1, 13, 45, 0);
            // The status download payload with the panel clock, followed by eight partition bytes.
            byte[] upload = Payload(new SystemStatusDownloadMessage(1, Auth, now)).Concat(new byte[] { 0x0B, 0x02, 0, 0, 0, 0, 0, 0 }).ToArray();

            HlxSystemStatusInfo s = new HLX40PanelInfo { ID = 8 }.ParseSystemStatusUpload(upload, 0);
            Assert.Equal(now, s.PanelTime);
            Assert.True(s.Partitions[0].Ready && s.Partitions[0].AcFail && s.Partitions[0].Panic);
            Assert.Equal((eArmMode)1, s.Partitions[0].Arm);
            // With byte 1 set to 24 the parser doesn't throw: PanelTime falls back to
            // DateTime.MinValue. GetDifferences then names only PanelTime, so the partitions still
            // read the same.
            upload[1] = 24;
            HlxSystemStatusInfo wrong = new HLX40PanelInfo().ParseSystemStatusUpload(upload, 0);
            Assert.Equal(DateTime.MinValue, wrong.PanelTime);
            Assert.Equal(new[] { "PanelTime" }, s.GetDifferences(wrong));
        }

    }
}
