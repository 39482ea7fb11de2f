using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>The data layer of networks, panels, readers, doors, inputs, outputs, links and downloads.</summary>
    [Collection("database")]
    public class ACDALHardwareTests
    {
        private static NetworkInfo Net(byte ip4 = 10, int port = 1001)
        {
            var n = new NetworkInfo { tDesc = "net", wType = eNetworkType.TCPIP, wIp1 = 127, wIp4 = ip4, iPort = port };
            NetworksDB.Instance.InsertNetwork(n);
            return n;
        }

        private static BasePanelInfo Panel(int net, int hardware, BasePanelInfo p = null)
        {
            p = p ?? new PanelInfo();
            p.IdNetwork = net;
            p.IdHardware = hardware;
            p.tDesc = "panel " + hardware;
            return PanelsDB.Instance.InsertPanel(p, new[] { false, true }, new[] { true, false }, null);
        }

        private static int Link(int pnl, eLinkSorce kind, byte src, bool alarm, int priority = 1)
        {
            return LinksPanelDB.Instance.InsertLinksPanel(new LinksPanelInfo
            {
                IdPanel = pnl, eSourceType = kind, wSource = src, bAlarm = alarm, bEnabled = true, iPriority = priority
            });
        }

        private static InOutPanelInfo Member(int pnl, int number, int grp)
        {
            return new InOutPanelInfo { IdPanel = pnl, IdInOut = number, IdInOutGroup = grp };
        }

        [Fact]
        public void NetworksReadBackTypedWithTheirDaylight()
        {
            using (new TestDatabase())
            {
                var dst = NetworksDaylightDB.Instance.InsertNetworksDaylight(new NetworksDaylightInfo
                {
                    dtStart = new DateTime(2000, 1, 1), dtEnd = new DateTime(2000, 12, 31, 23, 59, 0), iShiftMinutes = 60
                });
                var ac215 = new NetworkInfo { wType = eNetworkType.Modem, tNetModDialStr = "ATDT1", IdNetworksDaylight = dst.ID };
                NetworksDB.Instance.InsertNetwork(ac215);
                NetworksDB.Instance.InsertNetwork(new Ac825NetworkInfo { wIp1 = 10, wIp4 = 5, bEnabled = false });

                BaseNetworkInfo[] nets = NetworksDB.Instance.GetNetworks();
                Assert.IsType<NetworkInfo>(nets[0]);
                Assert.IsType<Ac825NetworkInfo>(nets[1]);
                Assert.Equal("ATDT1", ((NetworkInfo)nets[0]).tNetModDialStr);
                Assert.Equal(TimeSpan.FromHours(1), nets[0].NetworkDaylight.GetTimespan());
                Assert.Equal("10.0.0.5", nets[1].IPAddress());
                Assert.Single(NetworksDB.Instance.GetNetworksEnabled());
                Assert.True(((NetworkInfo)NetworksDB.Instance.GetNetworkById(ac215.ID)).IsModemNetwork);

                NetworksDaylightDB.Instance.DeleteNetworksDaylight(dst.ID);
                Assert.Null(NetworksDB.Instance.GetNetworkById(ac215.ID).NetworkDaylight);
            }
        }

        [Fact]
        public void NetworkStatusAndHiddenUpdateKeepTheUsersSettings()
        {
            using (new TestDatabase())
            {
                NetworkInfo net = Net();
                var copy = (NetworkInfo)net.Clone();
                copy.tDesc = "changed by the server";
                copy.dtConnected = new DateTime(2020, 5, 6);
                BaseNetworkInfo back = NetworksDB.Instance.UpdateNetwork(copy, true);

                Assert.Equal("net", back.tDesc);
                Assert.Equal(new DateTime(2020, 5, 6), back.dtConnected);
                NetworksDB.Instance.UpdateNetworkStatus(net.ID, eNetworkStatus.Running);
                Assert.Equal((byte)eNetworkStatus.Running, NetworksDB.Instance.GetNetworkById(net.ID).wStatus);
            }
        }

        [Fact]
        public void AddressUniquenessInItsThreeForms()
        {
            using (new TestDatabase())
            {
                NetworkInfo tcp = Net(10, 1001);
                var serial = new NetworkInfo { wType = eNetworkType.Serial, iComPort = 1 };
                var modem = new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT100" };
                NetworksDB.Instance.InsertNetwork(serial);
                NetworksDB.Instance.InsertNetwork(modem);
                NetworksDB nets = NetworksDB.Instance;

                Assert.True(nets.IsAddressUnique(tcp));
                Assert.False(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.TCPIP, wIp1 = 127, wIp4 = 10, iPort = 1001 }));
                Assert.True(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.TCPIP, wIp1 = 127, wIp4 = 10, iPort = 1002 }));
                Assert.False(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Serial, iComPort = 2 }));
                Assert.True(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Serial, iComPort = 3 }));
                Assert.True(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT200" }));
                Assert.False(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT100" }));
                Assert.False(nets.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 1, tNetModDialStr = "ATDT300" }));
            }
        }

        [Fact]
        public void FreeHardwareAddressesAndNetworkIds()
        {
            using (new TestDatabase())
            {
                NetworkInfo net = Net();
                Panel(net.ID, 1);
                Panel(net.ID, 3);
                Assert.Equal(2, PanelsDB.Instance.GetFreeHardware(net.ID));
                Assert.Equal(4, PanelsDB.Instance.GetFreeHardwareSecond(net.ID));
                Assert.Equal(1, PanelsDB.Instance.GetFreeHardware(net.ID + 1));
                Assert.Equal(3, NetworksDB.Instance.GetFreeNetworkSecond());
                Assert.Equal(3, PanelsDB.Instance.GetPanelByHardware(net.ID, 3).IdHardware);
                Assert.Equal(0, PanelsDB.Instance.GetPanelByHardware(net.ID, 2).ID);

                for (int hw = 2; hw <= PanelsDB.MAX_HARDWARE; hw++)
                {
                    if (hw != 3) PanelsDB.Instance.InsertPanel(new PanelInfo { IdNetwork = net.ID, IdHardware = hw }, null, null, null);
                }
                Assert.Equal(0, PanelsDB.Instance.GetFreeHardware(net.ID));
            }
        }

        [Fact]
        public void PanelIsInsertedAndUpdatedWithInterlockAntipassbackAndFilters()
        {
            using (new TestDatabase())
            {
                NetworkInfo net = Net();
                var filters = new[] { new PanelFilterInfo { BitFilter = 1 }, new PanelFilterInfo { BitFilter = 2 } };
                BasePanelInfo pnl = PanelsDB.Instance.InsertPanel(new Ac825PanelInfo { IdNetwork = net.ID, IdHardware = 1, bAntipassSoft = true },
                                                                   new[] { true, false }, new[] { false, true, true }, filters);

                Assert.IsType<Ac825PanelInfo>(pnl);
                Assert.True(pnl.bAntipassSoft);
                Assert.Equal(new[] { true, false }, DoorsDB.Instance.GetDoorsByPanel(pnl.ID).Select(d => d.bInterlock));
                Assert.Equal(new[] { false, true, true }, ReaderDB.Instance.GetReadersByPanel(pnl.ID).Select(r => r.bAntipassEnabled));
                Assert.Equal(new[] { 1, 2 }, PanelFilterDB.Instance.GetFilterByIdPanel(pnl.ID).Select(f => f.BitFilter));

                pnl.tDesc = "renamed";
                PanelsDB.Instance.UpdatePanel(pnl, new[] { false, true }, new[] { true }, new[] { new PanelFilterInfo { BitFilter = 9 } }, false, false);
                Assert.Equal("renamed", PanelsDB.Instance.GetPanelsById(pnl.ID).tDesc);
                Assert.Equal(new[] { false, true }, DoorsDB.Instance.GetDoorsByPanel(pnl.ID).Select(d => d.bInterlock));
                Assert.Equal(new[] { true, true, true }, ReaderDB.Instance.GetReadersByPanel(pnl.ID).Select(r => r.bAntipassEnabled));
                Assert.Equal(new[] { 9 }, PanelFilterDB.Instance.GetFilterByIdPanel(pnl.ID).Select(f => f.BitFilter));

                PanelsDB.Instance.UpdatePanel(pnl, null, null, null, true, false);
                Assert.Equal(new[] { 9 }, PanelFilterDB.Instance.GetFilterByIdPanel(pnl.ID).Select(f => f.BitFilter));
            }
        }

        [Fact]
        public void CriticalPanelUpdateWritesOnlyTheHardwareState()
        {
            using (new TestDatabase())
            {
                BasePanelInfo stored = Panel(Net().ID, 1);
                BasePanelInfo reported = stored.Clone();
                reported.tDesc = "stale copy";
                reported.tFirmware = "04_05";
                reported.wACType = eACType.Four_readers_by_Two_IO;
                reported.wStatus = (byte)ePanelStatus.Panel_connected;
                PanelsDB.Instance.UpdatePanel(reported, null, null, null, false, true);

                BasePanelInfo back = PanelsDB.Instance.GetPanelsById(stored.ID);
                Assert.Equal("panel 1", back.tDesc);
                Assert.Equal("04_05", back.tFirmware);
                Assert.Equal(eACType.Four_readers_by_Two_IO, back.wACType);
                Assert.Equal((byte)ePanelStatus.Panel_connected, back.wStatus);
            }
        }

        [Fact]
        public void DownloadPanelQueuesTheWholeConfigurationInOrder()
        {
            using (var db = new TestDatabase())
            {
                // the time zones of the access rules' part of the schema
                using (var con = (System.Data.IDbConnection)Activator.CreateInstance(Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite"), db.ConnectionString))
                using (var cmd = con.CreateCommand())
                {
                    con.Open();
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Timezones (ID INTEGER PRIMARY KEY, tDesc TEXT); INSERT INTO Timezones (ID) VALUES (2)";
                    cmd.ExecuteNonQuery();
                }
                NetworkInfo net = Net();
                BasePanelInfo pnl = Panel(net.ID, 1);
                InputPanelDB.Instance.InsertInputPanel(new InOutPanelInfo { IdPanel = pnl.ID, IdInOut = 1, IdInOutGroup = 7 });
                OutputPanelDB.Instance.InsertOutputPanel(Member(pnl.ID, 2, 3));
                int link = Link(pnl.ID, eLinkSorce.Input, 1, false);
                Link(pnl.ID, eLinkSorce.Input, 1, false, 2);

                DownloadInfo[] queued = PanelsDB.Instance.DownloadPanel(pnl);
                AC215Commands[] expected =
                {
                    AC215Commands.UPDATE_PANEL_CONFIG, AC215Commands.UPDATE_EVENT_FILTER, AC215Commands.UPDATE_TIMEZONES, AC215Commands.UPDATE_HOLIDAYS,
                    AC215Commands.UPDATE_DOOR_CONFIGURATIONS, AC215Commands.UPDATE_DOOR_CONFIGURATIONS,
                    AC215Commands.UPDATE_READERS, AC215Commands.UPDATE_READERS, AC215Commands.UPDATE_INPUT_CONFIG,
                    AC215Commands.UPDATE_INPUT_GROUPS, AC215Commands.UPDATE_OUTPUT_GROUPS, AC215Commands.UPDATE_LINK_CONFIG,
                    AC215Commands.UPDATE_GLOBAL_ANTIPASSBACK, AC215Commands.UPDATE_USER_PROP, AC215Commands.UPDATE_ID_CODES_DOWNLOAD
                };
                DownloadInfo[] back = DownloadDB.Instance.GetDownloads("").ToArray();
                Assert.Equal(expected, back.Select(d => d.eCommand).ToArray());
                Assert.Equal(queued.Select(d => d.ID), back.Select(d => d.ID));
                Assert.All(back, d => Assert.True(d.IdNetwork == net.ID && d.IdPanel == pnl.ID));
                Assert.Equal(DoorsDB.Instance.GetDoorsByPanel(pnl.ID).Select(d => d.ID), back.Where(d => d.eCommand == AC215Commands.UPDATE_DOOR_CONFIGURATIONS).Select(d => d.IdRecord));
                Assert.Equal(new[] { 2, 7, 3, link }, back.Where(d => d.eCommand == AC215Commands.UPDATE_TIMEZONES || d.eCommand == AC215Commands.UPDATE_INPUT_GROUPS ||
                    d.eCommand == AC215Commands.UPDATE_OUTPUT_GROUPS || d.eCommand == AC215Commands.UPDATE_LINK_CONFIG).Select(d => d.IdRecord));

                Assert.Empty(PanelsDB.Instance.DownloadPanel(new PanelInfo { ID = 99 }));
                Assert.Equal(expected.Length, DownloadDB.Instance.GetDownloadsNumber(""));
            }
        }

        [Fact]
        public void DownloadsMoveToAndFromTheFailedListAndGoWhenAcknowledged()
        {
            using (new TestDatabase())
            {
                DownloadDB dl = DownloadDB.Instance;
                var ids = new[]
                {
                    dl.InsertDownload(new DownloadInfo(1, 10, AC215Commands.UPDATE_HOLIDAYS, 0, 0, 0) { MassIds = new[] { 5, 6 } }),
                    dl.InsertDownload(new DownloadInfo(1, 11, AC215Commands.UPDATE_READERS, 3, 1, 0)),
                    dl.InsertDownload(new DownloadInfo(2, 20, AC215Commands.UPDATE_HOLIDAYS, 0, 0, 0)),
                    dl.InsertDownload(new DownloadInfo(1, 10, AC215Commands.UPDATE_TIMEZONES, 4, 4, 0))
                };
                Assert.Equal(new[] { 5, 6 }, dl.GetDownloads("").First().MassIds);

                dl.MoveDownloadsOfPanelToFailed(10);
                Assert.Equal(new[] { ids[1], ids[2] }, dl.GetDownloads("").Select(d => d.ID));
                Assert.Equal(2, dl.GetNumFailedDownloadsByPanel(10));
                dl.MoveDownloadsToFailed(1);
                Assert.Equal(3, dl.GetNumFailedDownloadsByNetwork(1));
                Assert.Equal(new[] { ids[2] }, dl.GetDownloads("").Select(d => d.ID));

                dl.MoveDownloadsFromFailed(1);
                Assert.Equal(ids, dl.GetDownloads("").Select(d => d.ID));
                Assert.Equal(new[] { ids[0] }, dl.GetDownloadsByCommand(10, AC215Commands.STRCT_HOLIDAYS).Select(d => d.ID));

                dl.MoveDownloadToFailed(ids[3]);
                dl.DeleteDownload(ids[0]);
                dl.DeleteDownloadByPanel(10);
                Assert.Equal(1, dl.GetNumFailedDownloads());
                Assert.Equal(new[] { ids[1] }, dl.GetDownloadsByNetwork(1).Select(d => d.ID));
                dl.DeleteDownloadFailedByNetwork(1);
                dl.MoveDownloadsFromFailed();
                Assert.Equal(new[] { ids[1], ids[2] }, dl.GetDownloads("").Select(d => d.ID));
            }
        }

        [Fact]
        public void EventNumbersAreKeptPerPanel()
        {
            using (new TestDatabase())
            {
                int net = Net().ID;
                BasePanelInfo a = Panel(net, 1), b = Panel(net, 2);
                PanelsDB.Instance.UpdateEventNum(a.ID, 120, 300);
                PanelsDB.Instance.UpdateEventNum(b.ID, 7);
                Assert.Equal(new[] { 120, 300 }, new[] { PanelsDB.Instance.GetPanelsById(a.ID).iEventNum, PanelsDB.Instance.GetPanelsById(a.ID).iFullUploadNum });
                Assert.Equal(new[] { 0, 7 }, new[] { PanelsDB.Instance.GetPanelsById(b.ID).iEventNum, PanelsDB.Instance.GetPanelsById(b.ID).iFullUploadNum });

                PanelsDB.Instance.MassUpdateEventNum(new Dictionary<int, int> { { a.ID, 130 }, { b.ID, 9 }, { 99, 1 } });
                Assert.Equal(new[] { 130, 9 }, PanelsDB.Instance.GetPanels().Select(p => p.iEventNum));
                Assert.Equal(300, PanelsDB.Instance.GetPanelsById(a.ID).iFullUploadNum);
            }
        }

        [Fact]
        public void HaspCountsADoublePanelTwice()
        {
            using (new TestDatabase())
            {
                Assert.Equal(0, PanelsDB.Instance.GetPanelsCountForHasp());
                int net = Net().ID;
                Panel(net, 1);
                Panel(net, 2, new Ac825PanelInfo { bDoublePanel = true });
                Assert.Equal(3, PanelsDB.Instance.GetPanelsCountForHasp());
                Assert.Equal(2, PanelsDB.Instance.GetEntityCount());
            }
        }

        [Fact]
        public void AlarmLinksNameTheirSources()
        {
            using (new TestDatabase())
            {
                BasePanelInfo pnl = Panel(Net().ID, 1);
                var input = new InOutInfo { IdPanel = pnl.ID, IdInOut = 3 };
                var output = new InOutInfo { IdPanel = pnl.ID, IdInOut = 3 };
                InputDB.Instance.InsertInput(input);
                OutputDB.Instance.InsertOutput(output);
                DoorInfo door = DoorsDB.Instance.GetDoorBySlot(2, pnl.ID);
                ReaderInfo reader = ReaderDB.Instance.GetReaderBySlot(1, pnl.ID);

                Link(pnl.ID, eLinkSorce.Input, 3, true);
                Link(pnl.ID, eLinkSorce.Output, 3, false);
                Link(pnl.ID, eLinkSorce.Door, 2, true);
                Link(pnl.ID, eLinkSorce.Reader, 2, true);

                Assert.True(InputDB.Instance.HasAlarms(input.ID));
                Assert.False(OutputDB.Instance.HasAlarms(output.ID));
                Assert.True(DoorsDB.Instance.HasAlarms(door.ID));
                Assert.False(ReaderDB.Instance.HasAlarms(reader.ID));
                Assert.Equal(2, ReaderDB.Instance.HasAlarmsOrAntipass(reader.ID));
                Assert.False(PanelsDB.Instance.HasAlarms(pnl.ID));
                Link(pnl.ID, eLinkSorce.Panel, 0, true);
                Assert.True(PanelsDB.Instance.HasAlarms(pnl.ID));
            }
        }

        [Fact]
        public void DeletingANetworkDeletesItsPanelsAndAllTheyHold()
        {
            using (new TestDatabase())
            {
                NetworkInfo net = Net();
                BasePanelInfo pnl = Panel(net.ID, 1);
                InputDB.Instance.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1 });
                InputPanelDB.Instance.InsertInputPanel(new InOutPanelInfo { IdPanel = pnl.ID, IdInOut = 1, IdInOutGroup = 1 });
                LinkAlarmPCDB.Instance.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = Link(pnl.ID, eLinkSorce.Input, 1, true), tPCName = "pc" });
                PanelsDB.Instance.DownloadPanel(pnl);
                DownloadDB.Instance.MoveDownloadToFailed(1);

                NetworksDB.Instance.DeleteNetwork(net.ID);
                Func<int>[] counts =
                {
                    PanelsDB.Instance.GetEntityCount, DoorsDB.Instance.GetEntityCount, ReaderDB.Instance.GetEntityCount, InputDB.Instance.GetEntityCount,
                    InputPanelDB.Instance.GetEntityCount, LinksPanelDB.Instance.GetEntityCount, LinkAlarmPCDB.Instance.GetEntityCount,
                    DownloadDB.Instance.GetEntityCount, NetworksDB.Instance.GetEntityCount
                };
                Assert.All(counts, c => Assert.Equal(0, c()));
            }
        }

        [Fact]
        public void DoorsAvailableAreThoseOfEnabledPanels()
        {
            using (new TestDatabase())
            {
                int net = Net().ID;
                BasePanelInfo on = Panel(net, 1);
                BasePanelInfo off = Panel(net, 2);
                off.bEnabled = false;
                PanelsDB.Instance.UpdatePanel(off, null, null, null, false, false);
                DoorInfo first = DoorsDB.Instance.GetDoorBySlot(1, on.ID);
                first.bFirstDelay = true;
                DoorsDB.Instance.UpdateDoor(first);

                Assert.Equal(DoorsDB.Instance.GetDoorsByPanel(on.ID).Select(d => d.ID), DoorsDB.Instance.GetDoorAvailable().Select(d => d.ID));
                Assert.Equal(new[] { first.ID }, DoorsDB.Instance.GetDoorsFirstPersonByPanel(on.ID).Select(d => d.ID));
                Assert.Equal(2, DoorsDB.Instance.GetDoorByOutputId(2, on.ID).wDoorNumber);
            }
        }

        [Fact]
        public void InputsByGroupTypeAndDoor()
        {
            using (new TestDatabase())
            {
                BasePanelInfo pnl = Panel(Net().ID, 1);
                DoorInfo door = DoorsDB.Instance.GetDoorBySlot(1, pnl.ID);
                door.Input425Monitor = true;
                DoorsDB.Instance.UpdateDoor(door);
                var monitor = new InOutInfo { IdPanel = pnl.ID, IdInOut = 1, eIOType = eInOutType.DoorMonitor, DoorId = door.ID, tDesc = "monitor" };
                InputDB.Instance.InsertInput(monitor);
                InputDB.Instance.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 2, eIOType = eInOutType.Regular });
                InputPanelDB.Instance.ChangeInputPanels(new[] { new InOutPanelInfo { IdPanel = pnl.ID, IdInOut = 2, IdInOutGroup = 5 } }, null);

                Assert.Equal(new[] { 2 }, InputDB.Instance.GetInputsByGroup(5).Select(i => i.IdInOut));
                Assert.Equal(new[] { 1 }, InputDB.Instance.GetInputsByType(new[] { eInOutType.DoorMonitor, eInOutType.DoorRex }, 0).Select(i => i.IdInOut));
                Assert.Equal(door.ID, InputDB.Instance.GetDoorID(monitor.ID));
                Assert.Equal(monitor.ID, InputDB.Instance.GetInputByDoorId(door.ID).ID);
                Assert.Equal(new[] { monitor.ID }, InputDB.Instance.GetInput425MonitorByPanel(pnl.ID));
                Assert.Equal("monitor", InputDB.Instance.GetInputDescById(1, pnl.ID));

                InputDB.Instance.DeleteInput(2, pnl.ID);
                Assert.Empty(InputPanelDB.Instance.GetInputPanelByPanel(pnl.ID));
            }
        }

        [Fact]
        public void OutputGroupsWithTheirMembers()
        {
            using (new TestDatabase())
            {
                int grp = OutputGroupDB.Instance.InsertOutputGroup(new GroupInfo { tDesc = "lights" });
                OutputDB.Instance.InsertOutput(new InOutInfo { IdPanel = 4, IdInOut = 2 });
                OutputPanelDB.Instance.ChangeOutputPanels(new[] { Member(4, 2, grp), Member(4, 3, grp) }, null);
                OutputPanelDB.Instance.ChangeOutputPanels(null, new[] { Member(4, 3, grp) });

                Assert.Equal(new[] { 2 }, OutputPanelDB.Instance.GetOutputForCommand(grp, 4).Select(o => o.IdInOut));
                Assert.Equal(new[] { grp }, OutputGroupDB.Instance.GetOutputGroupsByPanel(4).Select(g => g.ID));
                Assert.Single(OutputDB.Instance.GetOutputsByGroup(grp));

                OutputGroupDB.Instance.DeleteOutputGroup(new GroupInfo { ID = grp });
                Assert.Empty(OutputPanelDB.Instance.GetOutputPanels());
                Assert.Empty(OutputGroupDB.Instance.GetOutputGroups());
            }
        }

        [Fact]
        public void InputGroupsOfAPanel()
        {
            using (new TestDatabase())
            {
                int grp = InputGroupDB.Instance.InsertInputGroup(new GroupInfo { tDesc = "fire" });
                InputGroupDB.Instance.InsertInputGroup(new GroupInfo { tDesc = "unused" });
                InputPanelDB.Instance.InsertInputPanel(new InOutPanelInfo { IdPanel = 8, IdInOut = 1, IdInOutGroup = grp });

                Assert.Equal(new[] { "fire" }, InputGroupDB.Instance.GetInputGroupsByPanel(8).Select(g => g.tDesc));
                InputGroupDB.Instance.DeleteInputGroup(grp);
                Assert.Empty(InputPanelDB.Instance.GetInputPanelByGroup(grp));
            }
        }

        [Fact]
        public void LinkPrioritiesSourcesAndNames()
        {
            using (new TestDatabase())
            {
                BasePanelInfo pnl = Panel(Net().ID, 1);
                InputDB.Instance.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 4, tDesc = "hall" });
                int first = Link(pnl.ID, eLinkSorce.Input, 4, true, 1);
                Link(pnl.ID, eLinkSorce.Input, 4, false, 2);
                Link(pnl.ID, eLinkSorce.GUARD, 4, false, 3);
                LinksPanelDB links = LinksPanelDB.Instance;

                Assert.Equal(1, links.GetPriority(first, pnl.ID, 4, eACType.One_reader));
                Assert.Equal(4, links.GetPriority(0, pnl.ID, 4, eACType.One_reader));
                for (int p = 4; p <= PanelsDB.MAX_PRIORITY; p++) Link(pnl.ID, eLinkSorce.Input, 4, false, p);
                Assert.Equal(0, links.GetPriority(0, pnl.ID, 4, eACType.One_reader));

                Assert.Equal(new[] { 1, 2 }, links.GetLinksPanelCountBySource(pnl.ID, 4, 0).Take(2).Select(l => l.iPriority));
                Assert.Equal(new[] { 3 }, links.GetLinksPanelCountBySource(pnl.ID, 4, (byte)eLinkSorce.GUARD).Select(l => l.iPriority));
                Assert.Equal("hall", links.GetLinkSourceName(pnl.ID, 4, eLinkSorce.Input));
                Assert.Equal("", links.GetLinkSourceName(pnl.ID, 5, eLinkSorce.Input));
                Assert.Equal(4, links.GetSourceNumberById(first, InputDB.Instance.GetInputsByPanel(pnl.ID)[0].ID));
                Assert.Equal(-1, links.GetSourceNumberById(first, 99));
                Assert.False(links.GetIFAlarmInSource(first, 4, 0, pnl.ID));
                Assert.True(links.GetIFAlarmInSource(0, 4, 0, pnl.ID));
                Assert.Equal(first, links.GetLinkPanelByAlarmEvent(new EventPanelInfo { IdPanel = pnl.ID, iEventSource = 4 }).ID);
            }
        }

        [Fact]
        public void LinkAlarmComputersGoWithTheirLinks()
        {
            using (new TestDatabase())
            {
                int a = Link(1, eLinkSorce.Input, 1, true), b = Link(2, eLinkSorce.Input, 1, true);
                LinkAlarmPCDB pcs = LinkAlarmPCDB.Instance;
                pcs.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = a, tPCName = "desk" });
                pcs.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = b, tPCName = "desk" });
                pcs.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = b, tPCName = "guard" });

                Assert.Equal(2, pcs.GetLinkAlarmPCbyPC("desk").Length);
                Assert.Equal("guard", pcs.GetLinksAlarmPCByLinkIdAndPC(b, "guard").tPCName);
                LinksPanelDB.Instance.DeleteLinksPanel(new LinksPanelInfo { ID = a });
                pcs.DeleteLinkAlarmPCByPanel(2);
                Assert.Empty(pcs.GetLinkAlarmPCbyPC("desk"));
            }
        }

        [Fact]
        public void ReadersOfAFormatAreQueuedWhenTheFormatChanges()
        {
            using (new TestDatabase())
            {
                NetworkInfo net = Net();
                BasePanelInfo pnl = Panel(net.ID, 1);
                ReaderInfo r = ReaderDB.Instance.GetReaderBySlot(2, pnl.ID);
                r.IdReaderFormat = 6;
                ReaderDB.Instance.UpdateReader(r);
                Assert.Equal(new[] { r.ID }, ReaderDB.Instance.GetReadersByReaderFormat(6).Select(x => x.ID));

                DownloadInfo d = Assert.Single(ReaderDB.Instance.UpdateReadersByReaderFormat(6));
                Assert.Equal(new object[] { net.ID, pnl.ID, AC215Commands.UPDATE_READERS, r.ID }, new object[] { d.IdNetwork, d.IdPanel, d.eCommand, d.IdRecord });
                Assert.Equal(1, DownloadDB.Instance.GetDownloadsNumber(""));
                Assert.Empty(ReaderDB.Instance.UpdateReadersByReaderFormat(7));
            }
        }

        [Fact]
        public void StatusMapsNestWithTheirItemsAndStatuses()
        {
            using (new TestDatabase())
            {
                StatusMapsDB maps = StatusMapsDB.Instance;
                int top = maps.InsertStatusMap(new StatusMapInfo { tDesc = "site" });
                int floor = maps.InsertStatusMap(new StatusMapInfo { tDesc = "floor", IdMapParent = top, IdOperator = 3 });
                int room = maps.InsertStatusMap(new StatusMapInfo { tDesc = "room", IdMapParent = floor });
                var input = new InOutInfo { IdPanel = 1, IdInOut = 1, wStatus = (byte)eInOutStatus.ALARM };
                InputDB.Instance.InsertInput(input);
                StatusMapItemInfo[] items = maps.InsertStatusMapItems(new[]
                {
                    new StatusMapItemInfo { eItemType = eStatusMapItemType.Input, IdItem = input.ID },
                    new StatusMapItemInfo { eItemType = eStatusMapItemType.Door, IdItem = 42 },
                    new StatusMapItemInfo { eItemType = eStatusMapItemType.Map, IdItem = floor }
                }, top);
                maps.InsertStatusMapItem(new StatusMapItemInfo { IdStatusMap = room, eItemType = eStatusMapItemType.Panel, IdItem = 1 });
                maps.SetImage(top, new byte[] { 1, 2, 3 });

                Assert.Equal(new[] { floor, room }, maps.GetStatusMapsReqursiveByMapParentID(top).Select(m => m.ID));
                Assert.Equal(4, maps.GetStatusMapItemRecursive(top).Length);
                Assert.Equal(new[] { 1, 2, 3 }, maps.GetImage(top).Select(b => (int)b));
                Assert.Equal(new Dictionary<int, eInOutStatus> { { items[0].ID, eInOutStatus.ALARM } }, maps.GetStatusMapStatuses(top));
                Assert.Equal(2, maps.GetStatusMapRenewed(top, 0).Items.Length);
                Assert.Empty(maps.GetStatusMapsByMapParentID(top, 4));
                Assert.Equal(0, maps.GetStatusMap(floor, 4).ID);
                Assert.Single(maps.GetStatusMapsByMapParentID(floor, true)[0].Items);

                maps.DeleteStatusMap(new StatusMapInfo { ID = floor });
                Assert.Equal(new[] { top }, maps.GetStatusMaps().Select(m => m.ID));
                Assert.Equal(2, maps.GetStatusMap(top).Items.Length);
            }
        }

        [Fact]
        public void PanelElementsForHlxLinksAndRelayOrder()
        {
            using (new TestDatabase())
            {
                BasePanelInfo pnl = Panel(Net().ID, 1);
                OutputDB.Instance.InsertOutput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1, tDesc = "aux" });
                ACHLXLinkInfo[] els = PanelsDB.Instance.GetACHLXLinksArrays(pnl.ID);
                Assert.Equal(new[] { eLinkSorce.Output, eLinkSorce.Reader, eLinkSorce.Reader, eLinkSorce.Door, eLinkSorce.Door }, els.Select(e => e.eSourceType).ToArray());

                DoorInfo[] doors = DoorsDB.Instance.GetDoorsByPanel(pnl.ID);
                doors[1].IdOutput = 3;
                InOutInfo[] relays = pnl.PanelOutputsAndDoorArrray(OutputDB.Instance.GetOutputsByPanel(pnl.ID), doors);
                Assert.Equal(new[] { "Door 1", "aux", "Door 2" }, relays.Select(r => r.tDesc));
            }
        }
    }
}
