using System;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    [Collection("database")]
    public sealed class ACDALHlxTests : IDisposable
    {
        private static readonly byte[] Auth = { 0x12, 0x34 };
        private readonly TestDatabase db = new TestDatabase();

        public void Dispose()
        {
            db.Dispose();
        }

        #region helpers

        /// <summary>Compares the public fields of two object graphs, but for the names given.</summary>
        private static void AssertSame(object e, object a, string path, params string[] skip)
        {
            if (e == null || a == null)
            {
                Assert.True(e == a, path + " is null on one side only");
                return;
            }
            Type t = e.GetType();
            Assert.True(t == a.GetType(), path + ": " + t.Name + " != " + a.GetType().Name);
            if (t.IsPrimitive || t.IsEnum || e is string || e is DateTime || e is TimeSpan)
            {
                Assert.True(Equals(e, a), path + ": " + e + " != " + a);
                return;
            }
            var ea = e as Array;
            if (ea != null)
            {
                var aa = (Array)a;
                Assert.True(ea.Length == aa.Length, path + ": length " + ea.Length + " != " + aa.Length);
                for (int i = 0; i < ea.Length; i++) AssertSame(ea.GetValue(i), aa.GetValue(i), path + "[" + i + "]", skip);
                return;
            }
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !skip.Contains(f.Name)))
            {
                AssertSame(f.GetValue(e), f.GetValue(a), path + "." + f.Name, skip);
            }
        }

        private static byte[] Payload(BaseHlxMessage msg)
        {
            return msg.Data.Skip(2).ToArray();
        }

        private static HLX40PanelInfo Hlx40(string name)
        {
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
                z.eZoneDesc = (eZoneDesc)(i + 1);
                z.wCrossZone = (byte)(40 - i);
                z.wCrossTime = (byte)(i * 3);
            }
            HlxEnrollmentInfo e = p.enrollmentInfo;
            e.bDetectorState = true;
            for (int i = 0; i < 39; i++) // the last detector's bytes carry the detector state in the download
            {
                e.Detectors[i].iRFID = i % 5 == 0 ? -1 : 0x1000 + i * 37;
                e.Detectors[i].eDetectorType = (eDetectorType)(i % 7);
            }
            for (int i = 0; i < 4; i++)
            {
                e.WireSirens[i].iRFID = 0x200 + i;
                e.RemoteKeypad[i].iRFID = 0x300 + i;
                e.Repeaters[i].iRFID = 0x400 + i;
            }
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
            p.messageInfo.CustomDescription = new[] { "Kitchen", "Garage door", "", "Back yard", "Office" };
            return p;
        }

        #endregion

        #region whole panel

        [Fact]
        public void PanelIsWrittenAndReadWithItsWholeConfiguration()
        {
            HLX40PanelInfo p = Hlx40("North");
            HlxPanelDB.Instance.InsertHlxPanelInfo(p);
            Assert.True(p.ID > 0);
            AssertSame(p, HlxPanelDB.Instance.GetHlxPanelInfo(p.ID), "panel");

            p.ZoneInfo[5].eZoneDesc = (eZoneDesc)99;
            p.securityInfo.autoArming[2].iArmDuration = 1;
            p.commInfo.PagerReporting.arrPhoneNumber[1] = "777";
            p.enrollmentInfo.Detectors[39].iRFID = 4242;
            p.tOwnerName = "New owner";
            Assert.Same(p, HlxPanelDB.Instance.UpdateHlxPanelInfo(p, false));
            var read = (HLX40PanelInfo)HlxPanelDB.Instance.GetHlxPanelInfos().Single();
            AssertSame(p, read, "panel");
            Assert.True(HlxPanelDB.Instance.GetIfHLXPanels());
        }

        [Fact]
        public void NewPanelGetsDefaultConfigurationOfItsType()
        {
            int id = HlxPanelDB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { tDesc = "Small" }).ID;

            var p = (HLX20PanelInfo)HlxPanelDB.Instance.GetHlxPanelInfo(id);
            Assert.Equal(20, p.ZoneInfo.Length);
            Assert.Equal(Enumerable.Range(1, 20), p.ZoneInfo.Select(z => z.iNumber));
            Assert.IsType<HlxGeneralSecurity20Info>(HlxGeneralSecurityDB.Instance.GetHlxGeneralSecurityInfo(id));
            Assert.IsType<HlxDelays20Info>(HlxDelaysDB.Instance.GetHlxDelaysInfo(id));
            Assert.IsType<Enrollment20Info>(HlxEnrollmentDB.Instance.GetHlxEnrollmentInfo(id));
            Assert.IsType<HlxCommunicationInfo<HlxMiscellaneousInfo>>(HlxCommunicationDB.Instance.GetHlxCommunicationInfo(id));
            Assert.IsType<HlxMiscellaneousInfo>(HlxMiscellaneousDB.Instance.GetHlxMiscellaneousInfo(id));
            Assert.Equal(7, HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(id).Length);
        }

        [Fact]
        public void MissingPanelIsNeitherReadNorUpdated()
        {
            Assert.Null(HlxPanelDB.Instance.GetHlxPanelInfo(5));
            Assert.Null(HlxPanelDB.Instance.UpdateHlxPanelInfo(new HLX20PanelInfo { ID = 5 }, false));
            Assert.False(HlxPanelDB.Instance.GetIfHLXPanels());
            Assert.Null(HlxGprsDB.Instance.GetHlxGprsInfo(5));
            Assert.Null(HlxSecurityDB.Instance.GetHlxSecurityInfo<HlxSecurity20Info>(5));
        }

        [Fact]
        public void UpdateKeepsTheStateTheServerKeeps()
        {
            HLX40PanelInfo p = Hlx40("North");
            HlxPanelDB.Instance.InsertHlxPanelInfo(p);
            p.wStatus = 3;
            p.fDBVersion = 2.8;
            p.tFWVersion = "HLX40 v2.8";
            HlxPanelDB.Instance.UpdateHlxPanelInfoStatus(p);
            HlxPanelDB.Instance.UpdateHlxPanelInfoVersion(p);
            p.tInstallerCode = "9999";
            p.wStatus = 0;
            HlxPanelDB.Instance.UpdateHlxPanelInfo(p, false);

            AbstractHlxPanelInfo read = HlxPanelDB.Instance.GetHlxPanelInfo(p.ID);
            Assert.Equal(3, read.wStatus);
            Assert.Equal(2.8, read.fDBVersion);
            Assert.Equal("HLX40 v2.8", read.tFWVersion);
            Assert.Equal("9999", read.tInstallerCode);
            Assert.Equal("4321", read.tInstallerCodeOld);

            HlxPanelDB.Instance.UpdateHlxPanelInfoInstallerCodeOld(p);
            Assert.Equal("9999", HlxPanelDB.Instance.GetHlxPanelInfo(p.ID).tInstallerCodeOld);
        }

        [Fact]
        public void AddressIsUniqueByIpAndPortOrBySerialPort()
        {
            HLX40PanelInfo tcp = Hlx40("Tcp");
            HlxPanelDB.Instance.InsertHlxPanelInfo(tcp);
            HlxPanelDB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { wType = eHlxNetworkType.COM, iPort = 3 });

            Assert.True(HlxPanelDB.Instance.IsAddressUnique(tcp));
            Assert.False(HlxPanelDB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = tcp.wIp, iPort = tcp.iPort }));
            Assert.True(HlxPanelDB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = tcp.wIp, iPort = 5001 }));
            Assert.True(HlxPanelDB.Instance.IsAddressUnique(new HLX20PanelInfo { wIp = new byte[] { 10, 0, 0, 9 }, iPort = tcp.iPort }));
            Assert.False(HlxPanelDB.Instance.IsAddressUnique(new HLX40PanelInfo { wType = eHlxNetworkType.USB, iPort = 3 }));
        }

        [Fact]
        public void DeletedPanelTakesItsConfigurationLinksAndActivationsButNotItsEvents()
        {
            HLX40PanelInfo p = Hlx40("North");
            HlxPanelDB.Instance.InsertHlxPanelInfo(p);
            HLXACLinkInfo link = HLXACLinkDB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = p.ID });
            HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = link.ID, tPC = "PC1" });
            HLXDoorRemoteActivationDB.Instance.InsertHLXDoorRemoteActivationInfo(new HLXDoorRemoteActivationInfo { HLXId = p.ID, DoorId = 4 });
            HLXReaderRemoteActivationDB.Instance.InsertHLXReaderRemoteActivationInfo(new HLXReaderRemoteActivationInfo { HLXId = p.ID, ReaderId = 2 });
            HlxEventDB.Instance.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = p.ID, EventDate = new DateTime(2024, 1, 1) } });

            HlxPanelDB.Instance.DeleteHlxPanelInfo(p.ID);

            Assert.Null(HlxPanelDB.Instance.GetHlxPanelInfo(p.ID));
            Assert.Null(HlxMessageDB.Instance.GetHlxMessageInfo(p.ID));
            Assert.Null(HlxCentralStationDB.Instance.GetHlxCentralStationInfo(p.ID));
            Assert.Null(HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(p.ID, eHlxReportingType.Pager));
            Assert.Empty(HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(p.ID));
            Assert.Empty(HLXACLinkDB.Instance.GetHLXACLinkInfos());
            Assert.Empty(HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkId(link.ID));
            Assert.Empty(HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(4));
            Assert.Empty(HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoByHLX(p.ID));
            Assert.Single(HlxEventDB.Instance.GetHlxEventsByPanel(p.ID));
        }

        #endregion

        #region settings groups

        [Fact]
        public void SettingsGroupIsStoredUnderThePanelsId()
        {
            HlxGeneralSecurityDB.Instance.UpdateHlxGeneralSecurityInfo(new HlxGeneralSecurity20Info { ID = 7, iDuressCode = 1111, bFireAlert = true }, false);
            HlxSirensDB.Instance.UpdateHlxSirensInfo(new HlxSirensInfo { ID = 7, iSirenMinutes = 3 }, false);
            HlxSirensDB.Instance.UpdateHlxSirensInfo(new HlxSirensInfo { ID = 7, iSirenMinutes = 9 }, false);
            HlxAutomationSettingsDB.Instance.UpdateHlxAutomationSettingsInfo(new HlxAutomationSettingsInfo(40) { ID = 7, bPanelKeypadPGM = true }, false);

            var g = (HlxGeneralSecurity20Info)HlxGeneralSecurityDB.Instance.GetHlxGeneralSecurityInfo(7);
            Assert.Equal(1111, g.iDuressCode);
            Assert.True(g.bFireAlert);
            Assert.Equal(9, HlxSirensDB.Instance.GetHlxSirensInfo(7).iSirenMinutes);
            Assert.Equal(1, HlxSirensDB.Instance.GetEntityCount());
            Assert.Equal(40, HlxAutomationSettingsDB.Instance.GetHlxAutomationSettingsInfo(7).PGM[1].eZone.Length);
            Assert.Throws<ArgumentException>(() => HlxExtendedOptionDB.Instance.UpdateHlxExtendedOptionInfo(new HlxExtendedOptionInfo(), false));
        }

        [Fact]
        public void PrivateAndPagerReportingAreKeptApart()
        {
            var pager = new HlxPrivateReportingInfo { PanelId = 3, arrPhoneNumber = new[] { "1", "2", "3" }, eAlarms = (eAlarms)2 };
            HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(new HlxPrivateReportingInfo { PanelId = 3, wDailingAttempts = 4 }, eHlxReportingType.Private, false);
            HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(pager, eHlxReportingType.Pager, false);
            pager.eAlarms = (eAlarms)3;
            HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(pager, eHlxReportingType.Pager, false);

            HlxPrivateReportingInfo read = HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(3, eHlxReportingType.Pager);
            Assert.Equal(new[] { "1", "2", "3" }, read.arrPhoneNumber);
            Assert.Equal((eAlarms)3, read.eAlarms);
            Assert.Equal(4, HlxPrivateReportingDB.Instance.GetHlxPrivateReportingInfo(3, eHlxReportingType.Private).wDailingAttempts);
            Assert.Equal(2, HlxPrivateReportingDB.Instance.GetEntityCount());
            Assert.Throws<ArgumentException>(() => HlxPrivateReportingDB.Instance.UpdateHlxPrivateReportingInfo(new HlxPrivateReportingInfo(), eHlxReportingType.Private, false));
        }

        [Fact]
        public void ZonesAreKeptByPanelAndNumber()
        {
            HlxPanelDB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo { ID = 2 });
            var zone = new HlxZone20Info { PanelId = 2, bPartition = new[] { true, false, true, false }, eZoneDesc = (eZoneDesc)5 };
            HlxZoneDB.Instance.UpdateHlxZoneInfo(zone, 3, false);

            var read = (HlxZone20Info)HlxZoneDB.Instance.GetHlxZoneInfo(zone.ID);
            Assert.Equal(3, read.iNumber);
            Assert.Equal(new[] { true, false, true, false }, read.bPartition);
            HlxZone20Info[] all = HlxZoneDB.Instance.GetHlxZoneInfosByPanelId<HlxZone20Info>(2, 20);
            Assert.Equal((eZoneDesc)5, all[2].eZoneDesc);
            Assert.Equal(20, HlxZoneDB.Instance.GetEntityCount());
            Assert.Null(HlxZoneDB.Instance.GetHlxZoneInfo(999));
            Assert.Throws<ArgumentException>(() => HlxZoneDB.Instance.UpdateHlxZoneInfo(new HlxZone40Info(), 1, false));
        }

        [Fact]
        public void AutoArmingEntriesAreKeptInTheirPlaces()
        {
            HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(new[]
            {
                new HlxAutoArmingInfo { PanelId = 4, iNumber = 2, iArmDuration = 20 },
                new HlxAutoArmingInfo { PanelId = 4, iNumber = 1, dtArmTime = DateTime.MinValue.AddHours(22) },
            }, false);
            HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(new[] { new HlxAutoArmingInfo { PanelId = 4, iNumber = 2, iArmDuration = 21 } }, false);

            HlxAutoArmingInfo[] read = HlxAutoArmingDB.Instance.GetHlxAutoArmingInfos(4);
            Assert.Equal(new[] { 1, 2 }, read.Select(a => a.iNumber));
            Assert.Equal(22, read[0].dtArmTime.Hour);
            Assert.Equal(21, read[1].iArmDuration);
            Assert.Throws<ArgumentException>(() => HlxAutoArmingDB.Instance.UpdateHlxAutoArmingInfos(new[] { new HlxAutoArmingInfo { PanelId = 4 } }, false));
        }

        #endregion

        #region events, links and activations

        [Fact]
        public void EventIsSavedOnceAndMarkedWhenSavedNow()
        {
            var t = new DateTime(2024, 5, 6, 7, 8, 0);
            Func<HlxEventInfo[]> log = () => new[]
            {
                new HlxEventInfo { PanelId = 1, EventType = (eHlxEventType)3, EventReporter = 2, EventDate = t, EventNum = 0 },
                new HlxEventInfo { PanelId = 1, EventType = (eHlxEventType)4, EventReporter = 2, EventDate = t, EventNum = 1 },
            };
            HlxEventInfo[] first = HlxEventDB.Instance.InsertHlxEvent(log());
            HlxEventInfo[] again = log();
            again[1].EventDate = t.AddMinutes(1);
            again = HlxEventDB.Instance.InsertHlxEvent(again);

            Assert.All(first, e => Assert.True(e.SavedNow));
            Assert.Equal(new[] { false, true }, again.Select(e => e.SavedNow));
            Assert.Equal(first[0].ID, again[0].ID);
            Assert.Equal(first[0].EventSaved, again[0].EventSaved);
            Assert.Equal(3, HlxEventDB.Instance.GetHlxEvents().Length);
            Assert.Equal(2, HlxEventDB.Instance.GetHlxEventsByDate(t, t).Length);
            Assert.Equal((eHlxEventType)4, HlxEventDB.Instance.GetHlxEvent(first[1].ID).EventType);
            Assert.Empty(HlxEventDB.Instance.InsertHlxEvent(null));
        }

        [Fact]
        public void EventLinksLeadToAcRelaysAndCameraPopups()
        {
            int hlx = HlxPanelDB.Instance.InsertHlxPanelInfo(new HLX20PanelInfo()).ID;
            HLXACLinkInfo relay = HLXACLinkDB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = hlx, EventCode = 9, EventSubCode = 0x13, fEventSubCodeMask = 0xF0, PanelId = 30, NetworkId = 3, DestinationId = 2,
                eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerRemoteAcRelay, dtTime = DateTime.MinValue.AddSeconds(5),
            });
            HLXACLinkInfo camera = HLXACLinkDB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo
            {
                HLXPanelId = hlx, EventCode = 9, EventSubCode = 4, eHLXACLinkDestinType = eHLXACLinkDestinationType.ServerVitrax,
                eCameraPopupOption = eCameraPopupOption.Recording,
            });
            HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC1" });
            HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC2" });
            HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = camera.ID, tPC = "PC1", bPopup = false });

            HlxEventInfo evt = HlxEventDB.Instance.InsertHlxEvent(new[] { new HlxEventInfo { PanelId = hlx, EventType = (eHlxEventType)9, EventReporter = 0x1A } })[0];
            HLXACLinkInfo[] raised = HLXACLinkDB.Instance.GetHLXACLinkInfoByHlxPanel(hlx).Where(l => l.Matches(evt)).ToArray();
            Assert.Equal(new[] { relay.ID }, raised.Select(l => l.ID));
            Assert.Equal(DateTime.MinValue.AddSeconds(5), HLXACLinkDB.Instance.GetHLXACLinkInfoByPanel(30).Single().dtTime);
            Assert.False(HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkIdPC(camera.ID, "PC1").bPopup);
            Assert.Equal(new[] { "PC1", "PC2" }, HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkId(camera.ID).Select(v => v.tPC));

            Assert.Null(HLXACLinkDB.Instance.InsertHLXACLinkInfo(new HLXACLinkInfo { HLXPanelId = hlx + 1 }));
            Assert.Null(HLXACLinkVideoPopupDB.Instance.InsertHLXACLinkVideoPopupInfo(new HLXACLinkVideoPopupInfo { LinkId = 999, tPC = "PC1" }));
            HLXACLinkDB.Instance.DeleteHLXACLinkInfo(camera.ID);
            Assert.Null(HLXACLinkDB.Instance.GetHLXACLinkInfoByID(camera.ID));
            Assert.Empty(HLXACLinkVideoPopupDB.Instance.GetHLXACLinkVideoPopupInfoLinkId(camera.ID));
        }

        [Fact]
        public void RemoteActivationsAreFoundByDoorReaderAndPanel()
        {
            HLXDoorRemoteActivationDB.Instance.InsertHLXDoorRemoteActivationInfos(new[]
            {
                new HLXDoorRemoteActivationInfo { HLXId = 1, DoorId = 10, eRemoteActivation = eRemoteActivationType.ForceArmToZoneMode },
                new HLXDoorRemoteActivationInfo { HLXId = 2, DoorId = 10 },
            });
            HLXReaderRemoteActivationInfo r = HLXReaderRemoteActivationDB.Instance.InsertHLXReaderRemoteActivationInfo(new HLXReaderRemoteActivationInfo { HLXId = 1, ReaderId = 5 });

            Assert.Equal(new[] { 1, 2 }, HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(10).Select(a => a.HLXId));
            Assert.Equal(eRemoteActivationType.ForceArmToZoneMode, HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoByHLX(1).Single().eRemoteActivation);
            Assert.Equal(5, HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoLinkByReader(5).Single().ReaderId);
            HLXDoorRemoteActivationDB.Instance.DeleteHLXDoorRemoteActivationInfoHLXId(1);
            HLXReaderRemoteActivationDB.Instance.DeleteHLXReaderRemoteActivationInfoById(r.ID);
            Assert.Single(HLXDoorRemoteActivationDB.Instance.GetHLXDoorRemoteActivationInfoLinkByDoor(10));
            Assert.Null(HLXReaderRemoteActivationDB.Instance.GetHLXReaderRemoteActivationInfoLinkByID(r.ID));
        }

        #endregion

        #region download and upload

        [Fact]
        public void PanelInformationReadsBackAndChecksTheType()
        {
            HLX40PanelInfo p = Hlx40("North");
            byte[] fw = "HLX40 2.8".PadRight(16, '\0').Select(ch => (byte)ch).ToArray();
            byte[] upload = new byte[] { 0xEE }.Concat(Payload(new PanelInformationDownloadMessage(1, Auth, p))).Concat(new byte[] { 40, 2, 8 }).Concat(fw).ToArray();

            var back = new HLX40PanelInfo();
            Assert.False(back.IsVersionValid);
            Assert.True(back.ParsePanelInfoUpload(upload, 1));
            Assert.Equal(p.eTimeFormat, back.eTimeFormat);
            Assert.Equal(p.eDateFormat, back.eDateFormat);
            Assert.Equal(2.8, back.fDBVersion);
            Assert.Equal("HLX40 2.8", back.tFWVersion);
            Assert.True(back.IsVersionValid);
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
            HLX40PanelInfo p = Hlx40("North");
            var back = new HLX40PanelInfo();
            back.ParseZoneInformationUpload(Payload(new ZoneInformationDownloadMessage(1, Auth, p.ZoneInfo)), 0);
            back.ParseSecurityUpload(Payload(new SecurityInfoDownloadMessage(1, Auth, p.securityInfo)), 0);
            foreach (var type in new[] { EnrollmentType.Keyfob, EnrollmentType.RemoteSensors, EnrollmentType.Accessories, EnrollmentType.Customization })
            {
                back.ParseEnrollingUpload(Payload(new EnrollingDownloadMessage(1, Auth, p.enrollmentInfo, type)), 0);
            }
            back.ParseCommunicationsUpload(Payload(new CommunicationNumbersAndCodesDownloadMessage(1, Auth, p.commInfo)), 0);
            back.ParseGlobalCommunicationSettingsUpload(Payload(new GlobalCommunicationSettingsDownloadMessage(1, Auth, p.commInfo)), 0);
            back.ParseGPRSSettingsUpload(Payload(new GPRSSettingsDownloadMessage(1, Auth, p.commInfo.GPRSSettings)), 0);
            back.ParseAutomationConfigurationUpload(Payload(new AutomationConfigurationDownloadMessage(1, Auth, p.autoSettingsInfo.PGM[0], 0)), 0);
            back.ParseAutomationConfigurationUpload(Payload(new AutomationConfigurationDownloadMessage(1, Auth, p.autoSettingsInfo.PGM[1], 1)), 0);
            back.ParseAutomationKeyOptionUpload(Payload(new AutomationKeyOptionDownloadMessage(1, Auth, p.autoSettingsInfo)), 0);
            back.ParseMessageUpload(Payload(new MessagesConfigurationDownloadMessage(1, Auth, p.messageInfo)), 0);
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
            byte[] upload = Payload(new SystemStatusDownloadMessage(1, Auth, now)).Concat(new byte[] { 0x0B, 0x02, 0, 0, 0, 0, 0, 0 }).ToArray();

            HlxSystemStatusInfo s = new HLX40PanelInfo { ID = 8 }.ParseSystemStatusUpload(upload, 0);
            Assert.Equal(now, s.PanelTime);
            Assert.True(s.Partitions[0].Ready && s.Partitions[0].AcFail && s.Partitions[0].Panic);
            Assert.Equal((eArmMode)1, s.Partitions[0].Arm);
            upload[1] = 24;
            HlxSystemStatusInfo wrong = new HLX40PanelInfo().ParseSystemStatusUpload(upload, 0);
            Assert.Equal(DateTime.MinValue, wrong.PanelTime);
            Assert.Equal(new[] { "PanelTime" }, s.GetDifferences(wrong));
        }

        #endregion
    }
}
