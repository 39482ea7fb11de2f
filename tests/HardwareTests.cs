/*
 * Runs xUnit facts against the shared DB singleton's hardware side: networks, panels with their
 * doors and readers, inputs, outputs, groups, links with their alarm computers, status maps and
 * the download queue. Each test instance builds a TestDatabase and, in the constructor, attaches
 * recorder delegates to the singleton's events. Dispose detaches those same delegates before
 * disposing the database. Every raised event lands in one ordered list that tests read whole or
 * through Raised, which filters by name and then empties the list. Net, Panel, Link and Member
 * build fixture rows with fixed values, so assertions can name descriptions, addresses and slot
 * counts directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>
    /// Networks, panels, readers, doors, inputs, outputs, links, status maps and the download queue through DB.Instance,
    /// as clients and the engine use them, with the DB events they raise.
    /// </summary>
    [Collection("database")]
    public sealed class HardwareTests : IDisposable
    {
        /// <summary>
        /// Static and shared by every test instance, so handlers stay attached across tests unless
        /// Dispose removes them, and a finished test's handlers would keep appending to its old
        /// list.
        /// </summary>
        private static readonly DB Db = DB.Instance;
        /// <summary>
        /// xUnit constructs a new class instance for each fact, so each test gets its own
        /// TestDatabase, disposed last in Dispose.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);
        /// <summary>
        /// Kept in raising order; Item1 is either the name given to Record or, for EntitiesChanged,
        /// a label such as "PANEL upd" or "NETWORK upd hidden".
        /// </summary>
        private readonly List<Tuple<string, EntityEventArgs>> raised = new List<Tuple<string, EntityEventArgs>>();
        /// <summary>
        /// The exact delegate instances are kept so `-=` in Dispose can match them; unsubscribing a
        /// freshly written lambda would match nothing and leave the handler attached.
        /// </summary>
        private readonly EventHandler<EntityEventArgs> doors, readers, inputs, outputs, downloads, started, manual, test;
        private readonly EventHandler<EntitiesChangedEventArgs> changed;

        public HardwareTests()
        {
            // The assignment inside `+=` stores the delegate in its field and subscribes it in one
            // step.
            Db.DoorsUpdated += doors = Record("doors");
            Db.ReadersUpdated += readers = Record("readers");
            Db.InputsUpdated += inputs = Record("inputs");
            Db.OutputsUpdated += outputs = Record("outputs");
            Db.DownloadInserted += downloads = Record("downloads");
            Db.StartedFindPanel += started = Record("find");
            Db.PanelManualOperat += manual = Record("manual");
            Db.PanelTest += test = Record("test");
            // The label indexes a three-word array with (int)e.Action, so actions 0, 1 and 2 read
            // "new", "upd" and "delete", and any other value throws IndexOutOfRangeException; for
            // example Type NETWORK, Action 1 and Hidden true gives "NETWORK upd hidden". Casting
            // to EntityEventArgs lets both event kinds share one list.
            Db.EntitiesChanged += changed = (s, e) => raised.Add(Tuple.Create(e.Type + " " + new[] { "new", "upd", "delete" }[(int)e.Action] + (e.Hidden ? " hidden" : ""), (EntityEventArgs)e));
        }

        public void Dispose()
        {
            // Handlers come off the singleton before the database is disposed, so nothing raised
            // during disposal reaches this instance's list.
            Db.DoorsUpdated -= doors;
            Db.ReadersUpdated -= readers;
            Db.InputsUpdated -= inputs;
            Db.OutputsUpdated -= outputs;
            Db.DownloadInserted -= downloads;
            Db.StartedFindPanel -= started;
            Db.PanelManualOperat -= manual;
            Db.PanelTest -= test;
            Db.EntitiesChanged -= changed;
            db.Dispose();
        }

        private EventHandler<EntityEventArgs> Record(string name)
        {
            // The closure captures name, so every event this delegate records is tagged with the
            // same string.
            return (s, e) => raised.Add(Tuple.Create(name, e));
        }

        /// <summary>The events raised under the name, and forgets all raised so far.</summary>
        private EntityEventArgs[] Raised(string name)
        {
            // Clearing drops entries of every name, not only the one asked for, so a second Raised
            // call sees only events raised after the first; tests call it once per batch of
            // events.
            EntityEventArgs[] res = raised.Where(r => r.Item1 == name).Select(r => r.Item2).ToArray();
            raised.Clear();
            return res;
        }

        /// <summary>
        /// Fills only wIp1, wIp4 and the port, so addresses differ by the last octet alone
        /// (defaults 127 … 10, port 1001, description "net 10"). Passing an Ac825NetworkInfo keeps
        /// that subtype, and the inserted object is returned so tests can read its ID.
        /// </summary>
        private static BaseNetworkInfo Net(BaseNetworkInfo n = null, byte ip4 = 10, int port = 1001)
        {
            n = n ?? new NetworkInfo();
            n.tDesc = "net " + ip4;
            n.wType = eNetworkType.TCPIP;
            n.wIp1 = 127;
            n.wIp4 = ip4;
            n.iPort = port;
            return Db.InsertNetwork(n);
        }

        /// <summary>A panel with two doors (the second interlocked) and two readers (the first with anti-passback).</summary>
        private static BasePanelInfo Panel(int net, int hardware, BasePanelInfo p = null)
        {
            // The two arrays set interlock per door and anti-passback per reader in slot order;
            // the null means no event filters.
            p = p ?? new PanelInfo();
            p.IdNetwork = net;
            p.IdHardware = hardware;
            p.tDesc = "panel " + hardware;
            return Db.InsertPanel(p, new[] { false, true }, new[] { true, false }, null);
        }

        private static int Link(int pnl, eLinkSorce kind, byte src, bool alarm, int priority = 1)
        {
            // Every link made here is enabled; tests vary only source kind, number, alarm flag and
            // priority.
            return Db.InsertLinksPanel(new LinksPanelInfo { IdPanel = pnl, eSourceType = kind, wSource = src, bAlarm = alarm, bEnabled = true, iPriority = priority });
        }

        private static InOutPanelInfo Member(int pnl, int number, int grp)
        {
            // A membership row placing input or output number `number` of panel `pnl` in group
            // `grp`.
            return new InOutPanelInfo { IdPanel = pnl, IdInOut = number, IdInOutGroup = grp };
        }

        #region one test per job

        [Fact]
        public void ANetworkWithAnAc215PanelAndAnAc825PanelIsListedBackWithItsDoorsAndReaders()
        {
            BaseNetworkInfo net = Net();
            // Port stays 1001, and the last octet 11 keeps this address distinct from the first
            // network's.
            BaseNetworkInfo net825 = Net(new Ac825NetworkInfo(), 11);
            BasePanelInfo ac215 = Panel(net.ID, 1);
            // The four-element interlock array gives this AC-825 panel four doors, and the test
            // also expects four readers.
            BasePanelInfo ac825 = Db.InsertPanel(new Ac825PanelInfo { IdNetwork = net825.ID, IdHardware = 1, tDesc = "825" },
                                                 new[] { true, false, false, true }, new bool[4], null);

            // The exact sequence shows inserting networks and panels raises only EntitiesChanged,
            // with no door or reader events even though doors and readers are created with the
            // panel.
            Assert.Equal(new[] { "NETWORK new", "NETWORK new", "PANEL new", "PANEL new" }, raised.Select(r => r.Item1));
            // Networks come back in insertion order as their concrete types, not as the base type.
            Assert.Equal(new[] { typeof(NetworkInfo), typeof(Ac825NetworkInfo) }, Db.GetNetworks().Select(n => n.GetType()));
            Assert.IsType<PanelInfo>(Db.GetPanelsByNet(net.ID).Single());
            Assert.Equal(ac825.ID, Assert.IsType<Ac825PanelInfo>(Db.GetPanelsByNet(net825.ID).Single()).ID);
            // The AC-215 panel from Panel gets door numbers 1 and 2, and its reader anti-passback
            // follows the array given to InsertPanel.
            Assert.Equal(new[] { 1, 2 }, Db.GetDoorsByPanel(ac215.ID).Select(d => (int)d.wDoorNumber));
            Assert.Equal(new[] { true, false }, Db.GetReadersByPanel(ac215.ID).Select(r => r.bAntipassEnabled));
            Assert.Equal(new[] { true, false, false, true }, Db.GetDoorsByPanel(ac825.ID).Select(d => d.bInterlock));
            Assert.Equal(4, Db.GetReadersByPanel(ac825.ID).Length);
        }

        [Fact]
        public void ADoorChangeRaisesDoorsUpdatedAndItsDownloadIsReadBackAndDeletedWhenAcknowledged()
        {
            BaseNetworkInfo net = Net();
            BasePanelInfo pnl = Panel(net.ID, 1);
            // Slot 1 addresses door number 1 of this panel.
            DoorInfo door = Db.GetDoorBySlot(1, pnl.ID);
            door.bRex = true;
            // Setup raised NETWORK and PANEL events; clearing leaves only what the update raises.
            raised.Clear();

            Db.UpdateDoor(door);
            // DoorsUpdated carries the door's panel as ent, not the door, so its ID is the panel's
            // ID.
            Assert.Equal(pnl.ID, Assert.Single(Raised("doors")).ent.ID);
            // The record ID is the door's row ID, and the door number goes into the next argument.
            Db.InsertDownload(new DownloadInfo(net.ID, pnl.ID, AC215Commands.UPDATE_DOOR_CONFIGURATIONS, door.ID, door.wDoorNumber, 0));

            // The raised download already has its row ID, which is why the next assertion can
            // compare it with the ID read back.
            DownloadInfo queued = Assert.IsType<DownloadInfo>(Assert.Single(Raised("downloads")).ent);
            DownloadInfo read = Db.GetDownloadsByNetwork(net.ID).Single();
            // The download is queued with UPDATE_DOOR_CONFIGURATIONS and read back as
            // STRCT_DOORS_CONFIG; the test expects this pairing.
            Assert.Equal(new object[] { queued.ID, pnl.ID, AC215Commands.STRCT_DOORS_CONFIG }, new object[] { read.ID, read.IdPanel, read.eCommand });
            Assert.True(Db.GetDoorById(read.IdRecord).bRex, "the network builds the door's message from the stored door");
            // Deleting by ID is the acknowledgement; afterwards the queue holds nothing.
            Db.DeleteDownload(read.ID);
            Assert.Empty(Db.GetDownloads(""));
        }

        [Fact]
        public void ReaderInputAndOutputChangesRaiseTheirEventsWithTheirPanel()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            // Slot 2 is the second reader, the one without anti-passback.
            ReaderInfo reader = Db.GetReaderBySlot(2, pnl.ID);
            reader.bCounter = true;
            raised.Clear();

            Db.UpdateReader(reader);
            Db.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1 });
            Db.InsertOutput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1 });
            // A reader update raises ReadersUpdated and then an EntitiesChanged "READER upd",
            // while inserting an input or output raises only its own event.
            Assert.Equal(new[] { "readers", "READER upd", "inputs", "outputs" }, raised.Select(r => r.Item1));
            // As with doors, each of the three events carries the owning panel as ent.
            Assert.All(new[] { "readers", "inputs", "outputs" }, n => Assert.Equal(pnl.ID, raised.Single(r => r.Item1 == n).Item2.ent.ID));
            Assert.True(Db.GetReaderById(reader.ID).bCounter);
            Assert.Single(Db.GetInputsByPanel(pnl.ID));
            Assert.Single(Db.GetOutputsByPanel(pnl.ID));
        }

        [Fact]
        public void StatusMapsNestWithTheirItemsAndShowTheirStatuses()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            // The ALARM status is stored as a byte in wStatus and is what the status-map query
            // later reports.
            var input = new InOutInfo { IdPanel = pnl.ID, IdInOut = 1, wStatus = (byte)eInOutStatus.ALARM };
            Db.InsertInput(input);
            int top = Db.InsertStatusMap(new StatusMapInfo { tDesc = "site" });
            // Floor belongs to operator 3, which later hides it from operator 4.
            int floor = Db.InsertStatusMap(new StatusMapInfo { tDesc = "floor", IdMapParent = top, IdOperator = 3 });
            int room = Db.InsertStatusMap(new StatusMapInfo { tDesc = "room", IdMapParent = floor });
            // The map ID passed as the second argument places all three items on the top map; the
            // door item points at ID 42, which has no door row.
            StatusMapItemInfo[] items = Db.InsertStatusMapItems(new[]
            {
                new StatusMapItemInfo { eItemType = eStatusMapItemType.Input, IdItem = input.ID },
                new StatusMapItemInfo { eItemType = eStatusMapItemType.Door, IdItem = 42 },
                new StatusMapItemInfo { eItemType = eStatusMapItemType.Map, IdItem = floor }
            }, top);
            // This item names its own map, the room.
            Db.InsertStatusMapItem(new StatusMapItemInfo { IdStatusMap = room, eItemType = eStatusMapItemType.Panel, IdItem = pnl.ID });
            Db.SetImage(top, new byte[] { 1, 2, 3 });

            // Statuses are keyed by the map item's ID, not the input's, and only the input item is
            // listed.
            Assert.Equal(new Dictionary<int, eInOutStatus> { { items[0].ID, eInOutStatus.ALARM } }, Db.GetStatusMapStatuses(top));
            // Descendants come back at every depth, floor then room, without the top map itself.
            Assert.Equal(new[] { floor, room }, Db.GetStatusMapsReqursiveByMapParentID(top).Select(m => m.ID));
            // Four items: the three on top plus the panel item on the room, found by recursing
            // through floor.
            Assert.Equal(4, Db.GetStatusMapItemRecursive(top).Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, Db.GetImage(top));
            Assert.Equal(2, Db.GetStatusMapRenewed(top, 0).Items.Length);
            // Operator 4 is not floor's operator, so top shows no children for operator 4.
            Assert.Empty(Db.GetStatusMapsByMapParentID(top, 4));
            // A map the operator may not see comes back as an object with ID 0 rather than null.
            Assert.Equal(0, Db.GetStatusMap(floor, 4).ID);

            // Only the ID is set. Afterwards the room under floor is also gone, and top's map item
            // pointing at floor is removed, leaving two items.
            Db.DeleteStatusMap(new StatusMapInfo { ID = floor });
            Assert.Equal(new[] { top }, Db.GetStatusMaps().Select(m => m.ID));
            Assert.Equal(2, Db.GetStatusMap(top).Items.Length);
        }

        #endregion

        #region panels

        [Fact]
        public void APanelIsInsertedAndUpdatedWithItsInterlockAntipassbackAndFilters()
        {
            BaseNetworkInfo net = Net();
            var filters = new[] { new PanelFilterInfo { BitFilter = 1 }, new PanelFilterInfo { BitFilter = 2 } };
            // Two doors and three readers, the soft anti-passback flag and two filters are stored
            // together in one insert.
            BasePanelInfo pnl = Db.InsertPanel(new PanelInfo { IdNetwork = net.ID, IdHardware = 1, bAntipassSoft = true }, new[] { true, false },
                                               new[] { false, true, true }, filters);

            Assert.True(Db.GetPanelsById(pnl.ID).bAntipassSoft);
            Assert.Equal(new[] { true, false }, Db.GetDoorsByPanel(pnl.ID).Select(d => d.bInterlock));
            Assert.Equal(new[] { false, true, true }, Db.GetReadersByPanel(pnl.ID).Select(r => r.bAntipassEnabled));
            Assert.Equal(new[] { 1, 2 }, Db.GetFilterByIdPanel(pnl.ID).Select(f => f.BitFilter));

            pnl.tDesc = "renamed";
            raised.Clear();
            // A one-element anti-passback array changes only the first reader (false to true); the
            // second and third keep true. Doors swap their interlock flags and the filter list is
            // replaced, {1, 2} becoming {9}.
            Db.UpdatePanel(pnl, new[] { false, true }, new[] { true }, new[] { new PanelFilterInfo { BitFilter = 9 } });
            // A panel update raises exactly one EntitiesChanged entry and no door or reader
            // events.
            Assert.Equal("PANEL upd", raised.Single().Item1);
            Assert.Equal("renamed", Db.GetPanelsById(pnl.ID).tDesc);
            Assert.Equal(new[] { false, true }, Db.GetDoorsByPanel(pnl.ID).Select(d => d.bInterlock));
            Assert.Equal(new[] { true, true, true }, Db.GetReadersByPanel(pnl.ID).Select(r => r.bAntipassEnabled));
            Assert.Equal(new[] { 9 }, Db.GetFilterByIdPanel(pnl.ID).Select(f => f.BitFilter));

            // A null panel inserts nothing and returns null.
            Assert.Null(Db.InsertPanel(null, null, null, null));
        }

        [Fact]
        public void ThePanelsOwnReportUpdatesOnlyItsHardwareStateAndHidesItsEvent()
        {
            BasePanelInfo stored = Panel(Net().ID, 1);
            // A clone carries the stored ID, so both updates below target the stored row.
            BasePanelInfo reported = stored.Clone();
            // The description changes in the copy only; the assertion shows it is not written by
            // these updates.
            reported.tDesc = "stale copy";
            reported.tFirmware = "04_05";
            reported.wACType = eACType.Four_readers_by_Two_IO;
            reported.wStatus = (byte)ePanelStatus.Panel_connected;
            raised.Clear();

            // The two-flag overload writes firmware, AC type and status. Across both calls only
            // one event is recorded, and it is hidden.
            Db.UpdatePanel(reported, false, true);
            Db.UpdatePanel(reported, true, true);

            BasePanelInfo back = Db.GetPanelsById(stored.ID);
            Assert.Equal(new object[] { "panel 1", "04_05", eACType.Four_readers_by_Two_IO, (byte)ePanelStatus.Panel_connected },
                         new object[] { back.tDesc, back.tFirmware, back.wACType, back.wStatus });
            Assert.Equal(new[] { "PANEL upd hidden" }, raised.Select(r => r.Item1));
        }

        [Fact]
        public void DownloadPanelQueuesThePanelsWholeConfigurationForItsNetwork()
        {
            BaseNetworkInfo net = Net();
            BasePanelInfo pnl = Panel(net.ID, 1);
            // The time zone is not tied to the panel, yet the download lists two UPDATE_TIMEZONES
            // rows for it, told apart by iTemp1 0 and 1.
            int tz = Db.InsertTimezone(new TimezoneInfo { tDesc = "office" });
            // Input 1 in group 7 and output 2 in group 3 feed the input-group and output-group
            // downloads.
            Db.InsertInputPanel(Member(pnl.ID, 1, 7));
            Db.InsertOutputPanel(Member(pnl.ID, 2, 3));
            int link = Link(pnl.ID, eLinkSorce.Input, 1, false);
            // Two links on the same input source, priorities 1 and 2; only one link download is
            // queued, and it carries the first link's ID.
            Link(pnl.ID, eLinkSorce.Input, 1, false, 2);
            int user = Db.InsertEmployee(new EmployeeInfo { tFirstName = "Ann" });
            int card = Db.InsertCard(new CardInfo { iCardCode = 1234, IdEmpNum = user });
            // Both slot inserts report success with true; they put one user and one card in the
            // panel.
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl.ID, IdUser = user }));
            Assert.True(Db.InsertSlotCard(new SlotInfo { IdPanel = pnl.ID, IdUser = user, IdCard = card }));
            raised.Clear();

            Db.DownloadPanel(pnl);

            DownloadInfo[] back = Db.GetDownloads("").ToArray();
            // Sixteen downloads in a fixed order: two time-zone halves, two doors and two readers
            // from the Panel helper, then one row for each remaining kind.
            Assert.Equal(new[]
            {
                AC215Commands.UPDATE_PANEL_CONFIG, AC215Commands.UPDATE_EVENT_FILTER, AC215Commands.UPDATE_TIMEZONES, AC215Commands.UPDATE_TIMEZONES,
                AC215Commands.UPDATE_HOLIDAYS, AC215Commands.UPDATE_DOOR_CONFIGURATIONS, AC215Commands.UPDATE_DOOR_CONFIGURATIONS,
                AC215Commands.UPDATE_READERS, AC215Commands.UPDATE_READERS, AC215Commands.UPDATE_INPUT_CONFIG, AC215Commands.UPDATE_INPUT_GROUPS,
                AC215Commands.UPDATE_OUTPUT_GROUPS, AC215Commands.UPDATE_LINK_CONFIG, AC215Commands.UPDATE_GLOBAL_ANTIPASSBACK,
                AC215Commands.UPDATE_USER_PROP, AC215Commands.UPDATE_ID_CODES_DOWNLOAD
            }, back.Select(d => d.eCommand).ToArray());
            // The whole batch is announced by one DownloadInserted event whose entArr has the same
            // IDs in the same order.
            Assert.Equal(back.Select(d => d.ID), Assert.Single(Raised("downloads")).entArr.Select(d => d.ID));
            // Every row names the panel's network and the panel, which is what the per-network and
            // per-panel queries filter on.
            Assert.All(back, d => Assert.Equal(new[] { net.ID, pnl.ID }, new[] { d.IdNetwork, d.IdPanel }));
            // what the AC-215 network's messages read: time zone and week half, door, reader, group, link and its source
            Assert.Equal(new[] { tz + ":0", tz + ":1" }, back.Where(d => d.eCommand == AC215Commands.UPDATE_TIMEZONE).Select(d => d.IdRecord + ":" + d.iTemp1));
            Assert.Equal(Db.GetDoorsByPanel(pnl.ID).Select(d => d.ID), back.Where(d => d.eCommand == AC215Commands.UPDATE_READER_CONFIG).Select(d => d.IdRecord));
            Assert.Equal(Db.GetReadersByPanel(pnl.ID).Select(d => d.ID), back.Where(d => d.eCommand == AC215Commands.UPDATE_READERS).Select(d => d.IdRecord));
            // Reading the three group and link rows in queue order gives iTemp1 values 0, 0 and 1.
            Assert.Equal(new[] { 0, 0, 1 }, back.Where(d => d.eCommand == AC215Commands.UPDATE_INPUT_GROUPS || d.eCommand == AC215Commands.UPDATE_OUTPUT_GROUPS ||
                                                            d.eCommand == AC215Commands.UPDATE_LINK_CONFIG).Select(d => d.iTemp1));
            Assert.Equal(link, back.Single(d => d.eCommand == AC215Commands.UPDATE_LINK_CONFIG).IdRecord);
            // Index 14 is UPDATE_USER_PROP and 15 is UPDATE_ID_CODES_DOWNLOAD in the order above;
            // each download's ID leads back to the users or cards it sends.
            Assert.Equal(new[] { user }, Db.GetEmployeesByDownloadId(back[14].ID, pnl.ID).Select(e => e.ID));
            Assert.Equal(new[] { card }, Db.GetCardsByDownloadId(back[15].ID, pnl.ID).Select(c => c.ID));

            // A panel ID with no row queues nothing, so the count stays sixteen.
            Db.DownloadPanel(new PanelInfo { ID = 99 });
            Assert.Equal(back.Length, Db.GetDownloadsNumber(""));

            // a user message holds 4 users: 9 go in three downloads
            for (int k = 0; k < 8; k++) Db.InsertSlotUser(new SlotInfo { IdPanel = pnl.ID, IdUser = Db.InsertEmployee(new EmployeeInfo { tFirstName = "Bob" + k }) });
            Db.DownloadPanel(pnl);
            // The first batch is still queued, so Skip(back.Length) keeps only the second
            // DownloadPanel's rows; one earlier user plus eight new ones gives 9, split 4, 4 and
            // 1.
            Assert.Equal(new[] { 4, 4, 1 }, Db.GetDownloads("").Skip(back.Length).Where(d => d.eCommand == AC215Commands.UPDATE_USER_PROP).Select(d => d.MassIds.Length));
        }

        [Fact]
        public void AnAc825PanelGetsItsGroupsInOneDownloadEach()
        {
            // Null arrays and filters still produce a stored AC-825 panel.
            BasePanelInfo pnl = Db.InsertPanel(new Ac825PanelInfo { IdNetwork = Net(new Ac825NetworkInfo()).ID, IdHardware = 1 }, null, null, null);
            Db.InsertInputPanel(Member(pnl.ID, 1, 7));
            Db.InsertInputPanel(Member(pnl.ID, 2, 8));

            Db.DownloadPanel(pnl);

            // Two inputs in two different groups still give a single group download for the AC-825
            // panel.
            Assert.Single(Db.GetDownloadsByCommand(pnl.ID, AC215Commands.STRCT_IO_GROUPS));
            // One relay download is queued even though no output rows were inserted.
            Assert.Single(Db.GetDownloadsByCommand(pnl.ID, AC215Commands.STRCT_RELAYS));
            Assert.Equal(2, Db.GetInputPanelByPanel(pnl.ID).Length);
        }

        [Fact]
        public void EventNumbersAreKeptPerPanel()
        {
            int net = Net().ID;
            BasePanelInfo a = Panel(net, 1), b = Panel(net, 2);
            // With two values iEventNum and iFullUploadNum are both set; with one, panel b's
            // iFullUploadNum stays 0.
            Db.UpdateEventNum(a.ID, 120, 300);
            Db.UpdateEventNum(b.ID, 7);
            Assert.Equal(new[] { 120, 300, 0, 7 }, new[] { Db.GetPanelsById(a.ID), Db.GetPanelsById(b.ID) }.SelectMany(p => new[] { p.iEventNum, p.iFullUploadNum }));

            // Only iEventNum changes, and the entry for panel ID 99, which has no row, is passed
            // over without an exception.
            Db.MassUpdateEventNum(new Dictionary<int, int> { { a.ID, 130 }, { b.ID, 9 }, { 99, 1 } });
            Assert.Equal(new[] { 130, 9 }, Db.GetPanels().Select(p => p.iEventNum));
            Assert.Equal(300, Db.GetPanelsById(a.ID).iFullUploadNum);
        }

        [Fact]
        public void FreeHardwareAddressesAndNetworkIds()
        {
            int net = Net().ID;
            Panel(net, 1);
            Panel(net, 3);
            // With addresses 1 and 3 taken, the lowest free address is 2, the second query gives
            // 4, and a network with no panels starts at 1.
            Assert.Equal(new[] { 2, 4, 1 }, new[] { Db.GetFreeHardware(net), Db.GetFreeHardwareSecond(net), Db.GetFreeHardware(net + 1) });
            Assert.Equal(3, Db.GetFreeNetworkSecond());
            Assert.Equal(3, Db.GetPanelByHardware(net, 3).IdHardware);
            // An unused address returns an object with ID 0 rather than null.
            Assert.Equal(0, Db.GetPanelByHardware(net, 2).ID);

            // Filling 2 to 255 (3 already taken) occupies every address from 1 to 255, so the
            // free-address query returns 0 for none.
            for (int hw = 2; hw <= 255; hw++)
            {
                if (hw != 3) Db.InsertPanel(new PanelInfo { IdNetwork = net, IdHardware = hw }, null, null, null);
            }
            Assert.Equal(0, Db.GetFreeHardware(net));
        }

        [Fact]
        public void TheHaspLimitCountsADoublePanelTwice()
        {
            Assert.Equal(0, Db.GetPanelsCountForHasp());
            int net = Net().ID;
            Panel(net, 1);
            // Passing an Ac825PanelInfo with bDoublePanel set makes this one panel count as two,
            // so one plain and one double panel give 3.
            Panel(net, 2, new Ac825PanelInfo { bDoublePanel = true });
            Assert.Equal(3, Db.GetPanelsCountForHasp());
        }

        [Fact]
        public void PanelRequestsReachTheNetworksThroughTheirEvents()
        {
            var net = (NetworkInfo)Net();
            BasePanelInfo pnl = Panel(net.ID, 1);
            raised.Clear();

            // Only the network ID is passed; the raised event carries the stored description, so
            // the network is looked up by ID before the event is raised.
            Db.StartFindPanel(new NetworkInfo { ID = net.ID });
            // The manual-operation object has no panel ID; the event's second array element has it
            // set to pnl.ID, and the first element is the stored panel.
            Db.ManualOperaionPanel(pnl.ID, new ManualOperaionInfo { ManualType = eManual.Sounder });
            // TestPanel is given only the ID, yet the event's panel carries its stored IdNetwork.
            Db.TestPanel(new PanelInfo { ID = pnl.ID });

            Assert.Equal(new[] { "find", "manual", "test" }, raised.Select(r => r.Item1));
            Assert.Equal(net.tDesc, raised[0].Item2.ent.tDesc);
            Assert.Equal(new object[] { pnl.IdHardware, pnl.ID }, new object[] { ((BasePanelInfo)raised[1].Item2.entArr[0]).IdHardware, ((ManualOperaionInfo)raised[1].Item2.entArr[1]).IdPanel });
            Assert.Equal(pnl.IdNetwork, ((BasePanelInfo)raised[2].Item2.ent).IdNetwork);
        }

        [Fact]
        public void DeletingANetworkDeletesItsPanelsAndAllTheyHold()
        {
            BaseNetworkInfo net = Net();
            BasePanelInfo pnl = Panel(net.ID, 1);
            Db.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1 });
            Db.InsertInputPanel(Member(pnl.ID, 1, 1));
            // The alarm computer row hangs off the link, so deleting the network must reach it
            // through panel, link and alarm PC.
            Db.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = Link(pnl.ID, eLinkSorce.Input, 1, true), tPCName = "pc" });
            Db.DownloadPanel(pnl);
            // Moving one download to the failed list means the delete is checked against both the
            // queue and the failed list.
            Db.MoveDownloadToFailed(Db.GetDownloads("").First().ID);
            raised.Clear();

            Db.DeleteNetwork(net.ID);

            // Deleting a network raises one NETWORK delete event and no events for the panels,
            // doors or other rows removed with it.
            Assert.Equal(new[] { "NETWORK delete" }, raised.Select(r => r.Item1));
            Assert.Equal(net.ID, raised[0].Item2.ent.ID);
            Assert.Empty(Db.GetNetworks());
            Assert.Empty(Db.GetPanels());
            Assert.Empty(Db.GetDoors());
            Assert.Empty(Db.GetReaders());
            Assert.Empty(Db.GetInputs());
            Assert.Empty(Db.GetInputPanel());
            Assert.Empty(Db.GetLinksPanel());
            Assert.Empty(Db.GetLinkAlarmPCbyPC("pc"));
            Assert.Equal(new[] { 0, 0 }, new[] { Db.GetDownloadsNumber(""), Db.GetNumFailedDownloads() });
        }

        #endregion

        #region networks

        [Fact]
        public void NetworksKeepTheirDaylightSettingAndTheServersUpdateIsHidden()
        {
            // A 60-minute shift is what later reads back as a one-hour TimeSpan.
            NetworksDaylightInfo dst = Db.InsertNetworksDaylight(new NetworksDaylightInfo { dtStart = new DateTime(2000, 1, 1), dtEnd = new DateTime(2000, 12, 31, 23, 59, 0), iShiftMinutes = 60 });
            var modem = (NetworkInfo)Db.InsertNetwork(new NetworkInfo { wType = eNetworkType.Modem, tNetModDialStr = "ATDT1", IdNetworksDaylight = dst.ID, tDesc = "modem" });
            Assert.Equal(TimeSpan.FromHours(1), Db.GetNetworkById(modem.ID).NetworkDaylight.GetTimespan());

            var copy = (NetworkInfo)modem.Clone();
            copy.tDesc = "changed by the server";
            copy.dtConnected = new DateTime(2020, 5, 6);
            raised.Clear();
            // With the flag set, the returned network keeps the stored description "modem" but
            // takes the new connection time, and the single event is hidden.
            BaseNetworkInfo back = Db.UpdateNetwork(copy, true);
            // The status update raises no recorded event, since the next assertion expects exactly
            // one entry in all.
            Db.UpdateNetworkStatus(modem.ID, eNetworkStatus.Running);

            Assert.Equal(new object[] { "modem", new DateTime(2020, 5, 6), "NETWORK upd hidden" }, new object[] { back.tDesc, back.dtConnected, raised.Single().Item1 });
            Assert.Equal((byte)eNetworkStatus.Running, Db.GetNetworkById(modem.ID).wStatus);
            // Without the flag the same copy's description is written.
            Assert.Equal("changed by the server", Db.UpdateNetwork(copy).tDesc);
            Db.DeleteNetworksDaylight(dst.ID);
            // Deleting the daylight setting leaves the network in place with a null
            // NetworkDaylight.
            Assert.Null(Db.GetNetworkById(modem.ID).NetworkDaylight);
        }

        [Fact]
        public void AddressUniquenessInItsThreeForms()
        {
            BaseNetworkInfo tcp = Net();
            Db.InsertNetwork(new NetworkInfo { wType = eNetworkType.Serial, iComPort = 1 });
            Db.InsertNetwork(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT100" });

            // A stored network checked against itself counts as unique.
            Assert.True(Db.IsAddressUnique(tcp));
            Assert.False(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.TCPIP, wIp1 = 127, wIp4 = 10, iPort = 1001 }));
            // An AC-825 network that differs from the stored one by port counts as unique.
            Assert.True(Db.IsAddressUnique(new Ac825NetworkInfo { wType = eNetworkType.TCPIP, wIp1 = 127, wIp4 = 10, iPort = 1002 }));
            // COM 2 is already held by the modem network, so a serial network there clashes even
            // though its type differs.
            Assert.False(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Serial, iComPort = 2 }));
            Assert.True(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Serial, iComPort = 3 }));
            // A modem on an occupied COM port is unique only if its dial string differs; a COM
            // port held by a serial network clashes regardless of dial string.
            Assert.True(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT200" }));
            Assert.False(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 2, tNetModDialStr = "ATDT100" }));
            Assert.False(Db.IsAddressUnique(new NetworkInfo { wType = eNetworkType.Modem, iComPort = 1, tNetModDialStr = "ATDT300" }));
            Assert.False(Db.IsAddressUnique((BaseNetworkInfo)null));
        }

        #endregion

        #region downloads

        [Fact]
        public void DownloadsAreReadBackInOrderMoveToAndFromTheFailedListAndGoWhenAcknowledged()
        {
            // The constructor takes network, panel, command, record ID, iTemp1 and a last value;
            // networks 1 and 2 and panels 10, 11 and 20 need no rows here.
            var queued = new[]
            {
                new DownloadInfo(1, 10, AC215Commands.UPDATE_USERSETS_IN_PANEL, 0, 0, 0) { MassIds = new[] { 5, 6 } },
                new DownloadInfo(1, 11, AC215Commands.UPDATE_READERS, 3, 1, 0),
                new DownloadInfo(2, 20, AC215Commands.UPDATE_HOLIDAYS, 0, 0, 0),
                new DownloadInfo(1, 10, AC215Commands.UPDATE_TIMEZONES, 4, 0, 0)
            };
            foreach (DownloadInfo d in queued) Db.InsertDownload(d);
            int[] ids = queued.Select(d => d.ID).ToArray();
            // The first row's MassIds survive the round trip.
            Assert.Equal(new[] { 5, 6 }, Db.GetDownloads("").First().MassIds);

            // Panel 10 holds the first and last rows; the other two stay queued in their original
            // order.
            Db.MoveDownloadsOfPanelToFailed(10);
            Assert.Equal(new[] { ids[1], ids[2] }, Db.GetDownloads("").Select(d => d.ID));
            Assert.Equal(2, Db.GetNumFailedDownloadsByPanel(10));
            Db.MoveDownloadsToFailed(1);
            // Moving network 1's rows adds panel 11's row, giving three failed; only the network-2
            // row stays queued.
            Assert.Equal(new[] { 3, 1 }, new[] { Db.GetNumFailedDownloadsByNetwork(1), Db.GetDownloadsNumber("") });
            Db.MoveDownloadsOfPanelFromFailed(11);
            Db.MoveDownloadsFromFailed(1);
            // Rows moved back from the failed list return to their original queue order.
            Assert.Equal(ids, Db.GetDownloads("").Select(d => d.ID));
            // Queried as STRCT_HOLIDAYS, the row that was queued as UPDATE_HOLIDAYS is found.
            Assert.Equal(new[] { ids[2] }, Db.GetDownloadsByCommand(20, AC215Commands.STRCT_HOLIDAYS).Select(d => d.ID));

            Db.MoveDownloadToFailed(ids[3]);
            Db.DeleteDownload(ids[0]);
            Assert.Equal(new[] { ids[1] }, Db.GetDownloadsByNetwork(1).Select(d => d.ID));
            // The last row was in the failed list when this ran, and moving all failed rows back
            // does not bring it back, so deleting by panel reaches failed rows too.
            Db.DeleteDownloadByPanel(10);
            Db.MoveDownloadsFromFailed();
            Assert.Equal(new[] { ids[1], ids[2] }, Db.GetDownloads("").Select(d => d.ID));
            Db.DeleteDownloadByNetwork(2);
            Assert.Equal(new[] { ids[1] }, Db.GetDownloads("").Select(d => d.ID));
        }

        [Fact]
        public void ReadersOfAReaderFormatAreQueuedWhenTheFormatChanges()
        {
            BaseNetworkInfo net = Net();
            BasePanelInfo pnl = Panel(net.ID, 1);
            ReaderInfo r = Db.GetReaderBySlot(2, pnl.ID);
            // Setting eReader2 to 6 puts this reader under reader format 6, so the format update
            // below must find it.
            r.eReader2 = 6;
            Db.UpdateReader(r);
            raised.Clear();

            Db.UpdateReadersByReaderFormat(6);

            // One DownloadInserted event with a single download for the one reader using format 6.
            DownloadInfo d = Assert.IsType<DownloadInfo>(Assert.Single(Raised("downloads")).entArr.Single());
            // iTemp1 carries the reader's slot number, 2.
            Assert.Equal(new object[] { net.ID, pnl.ID, AC215Commands.UPDATE_READERS, r.ID, 2 }, new object[] { d.IdNetwork, d.IdPanel, d.eCommand, d.IdRecord, d.iTemp1 });
            Assert.Equal(d.ID, Db.GetDownloads("").Single().ID);
        }

        #endregion

        #region doors, inputs, outputs, groups and links

        [Fact]
        public void DoorsAvailableAreThoseOfEnabledPanels()
        {
            int net = Net().ID;
            BasePanelInfo on = Panel(net, 1);
            BasePanelInfo off = Panel(net, 2);
            off.bEnabled = false;
            // Null arrays with a disabled flag change only the panel's own fields.
            Db.UpdatePanel(off, null, null, null);
            DoorInfo first = Db.GetDoorBySlot(1, on.ID);
            first.bFirstDelay = true;
            Db.UpdateDoor(first);

            // The disabled panel's doors are left out; only the enabled panel's doors are
            // available.
            Assert.Equal(Db.GetDoorsByPanel(on.ID).Select(d => d.ID), Db.GetDoorAvailable().Select(d => d.ID));
            Assert.Equal(new[] { first.ID }, Db.GetDoorsFirstPersonByPanel(on.ID).Select(d => d.ID));
            // Output number 2 maps to door number 2 on a panel built by the Panel helper.
            Assert.Equal(2, Db.GetDoorByOutputId(2, on.ID).wDoorNumber);
        }

        [Fact]
        public void InputsByGroupKindAndDoor()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            DoorInfo door = Db.GetDoorBySlot(1, pnl.ID);
            door.Input425Monitor = true;
            Db.UpdateDoor(door);
            var monitor = new InOutInfo { IdPanel = pnl.ID, IdInOut = 1, eIOType = eInOutType.DoorMonitor, DoorId = door.ID, tDesc = "monitor" };
            Db.InsertInput(monitor);
            Db.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 2, eIOType = eInOutType.Regular });
            int grp = Db.InsertInputGroup(new GroupInfo { tDesc = "fire" });
            // The first argument adds memberships and the second, null here, would remove them.
            Db.ChangeInputPanels(new[] { Member(pnl.ID, 2, grp) }, null);

            Assert.Equal(new[] { 2 }, Db.GetInputsByGroup(grp).Select(i => i.IdInOut));
            Assert.Equal(new[] { "fire" }, Db.GetInputGroupsByPanel(pnl.ID).Select(g => g.tDesc));
            // Type filtering keeps the door-monitor input and drops the regular one.
            Assert.Equal(new[] { 1 }, Db.GetInputsByType(new[] { eInOutType.DoorMonitor, eInOutType.DoorRex }, 0).Select(i => i.IdInOut));
            // The link between door and monitor input is found from both sides.
            Assert.Equal(new[] { door.ID, monitor.ID }, new[] { Db.GetDoorID(monitor.ID), Db.GetInputByDoorId(door.ID).ID });
            // Returns input IDs, not input numbers.
            Assert.Equal(new[] { monitor.ID }, Db.GetInput425MonitorByPanel(pnl.ID));
            Assert.Equal("monitor", Db.GetInputDescById(1, pnl.ID));

            // Inputs are deleted by number and panel, and the group membership of input 2 goes
            // with it.
            Db.DeleteInput(2, pnl.ID);
            Assert.Empty(Db.GetInputPanelByPanel(pnl.ID));
            Db.DeleteInputGroup(grp);
            Assert.Empty(Db.GetInputGroups());
        }

        [Fact]
        public void OutputGroupsWithTheirMembers()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            int grp = Db.InsertOutputGroup(new GroupInfo { tDesc = "lights" });
            Db.InsertOutput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 2 });
            // Output 3 has no output row, yet its membership is accepted and then removed by the
            // second call.
            Db.ChangeOutputPanels(new[] { Member(pnl.ID, 2, grp), Member(pnl.ID, 3, grp) }, null);
            Db.ChangeOutputPanels(null, new[] { Member(pnl.ID, 3, grp) });

            // Only output 2 has a row and a membership, so it alone is listed.
            Assert.Equal(new[] { 2 }, Db.GetOutputForCommand(0, pnl.ID).Select(o => o.IdInOut));
            Assert.Equal(new[] { grp }, Db.GetOutputGroupsByPanel(pnl.ID).Select(g => g.ID));
            Assert.Single(Db.GetOutputsByGroup(grp));

            // Only the ID is set; deleting the group also removes its membership rows.
            Db.DeleteOutputGroup(new GroupInfo { ID = grp });
            Assert.Empty(Db.GetOutputPanel());
            Assert.Empty(Db.GetOutputGroup());
        }

        [Fact]
        public void LinkPrioritiesSourcesAndNames()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            Db.InsertInput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 4, tDesc = "hall" });
            // The input link at priority 1 is the only one with the alarm flag, which later checks
            // rely on.
            int first = Link(pnl.ID, eLinkSorce.Input, 4, true, 1);
            Link(pnl.ID, eLinkSorce.Input, 4, false, 2);
            Link(pnl.ID, eLinkSorce.GUARD, 4, false, 3);

            // Passing the link's own ID returns its priority, 1; passing 0 returns the next free
            // priority, 4, since 1, 2 and the GUARD link's 3 on source 4 are taken.
            Assert.Equal(new byte[] { 1, 4 }, new[] { Db.GetPriority(first, pnl.ID, 4, eACType.One_reader), Db.GetPriority(0, pnl.ID, 4, eACType.One_reader) });
            for (int p = 4; p <= 8; p++) Link(pnl.ID, eLinkSorce.Input, 4, false, p);
            // With priorities 1 to 8 all in use on source 4, 0 is returned.
            Assert.Equal(0, Db.GetPriority(0, pnl.ID, 4, eACType.One_reader));

            // A source-type argument of 0 lists the input links, priorities 1 and 2 first.
            Assert.Equal(new[] { 1, 2 }, Db.GetLinksPanelCountBySource(pnl.ID, 4, 0).Take(2).Select(l => l.iPriority));
            Assert.Equal(new[] { 3 }, Db.GetLinksPanelCountBySource(pnl.ID, 4, (byte)eLinkSorce.GUARD).Select(l => l.iPriority));
            // The name is the input's description; source 5 has no input, which gives an empty
            // string.
            Assert.Equal(new[] { "hall", "" }, new[] { Db.GetLinkSourceName(pnl.ID, 4, eLinkSorce.Input), Db.GetLinkSourceName(pnl.ID, 5, eLinkSorce.Input) });
            // The input's row ID maps back to its number 4, and an ID with no input gives -1.
            Assert.Equal(new short[] { 4, -1 }, new[] { Db.GetSourceNumberById(first, Db.GetInputsByPanel(pnl.ID)[0].ID), Db.GetSourceNumberById(first, 99) });
            // With the alarm link's own ID the answer is false; with 0 the existing alarm link on
            // source 4 makes it true.
            Assert.Equal(new[] { false, true }, new[] { Db.GetIFAlarmInSource(first, 4, 0, pnl.ID), Db.GetIFAlarmInSource(0, 4, 0, pnl.ID) });
            // An event from source 4 on this panel resolves to the alarm link.
            Assert.Equal(first, Db.GetLinkPanelByAlarmEvent(new EventPanelInfo { IdPanel = pnl.ID, iEventSource = 4 }).ID);
        }

        [Fact]
        public void AlarmLinksNameTheirSourcesAndTheirComputers()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            var input = new InOutInfo { IdPanel = pnl.ID, IdInOut = 3 };
            Db.InsertInput(input);
            DoorInfo door = Db.GetDoorBySlot(2, pnl.ID);
            ReaderInfo reader = Db.GetReaderBySlot(1, pnl.ID);
            int a = Link(pnl.ID, eLinkSorce.Input, 3, true);
            Link(pnl.ID, eLinkSorce.Door, 2, true);
            Link(pnl.ID, eLinkSorce.Reader, 2, true);
            Db.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = a, tPCName = "desk" });
            Db.InsertLinkAlarmPC(new LinkAlarmPCInfo { IdLink = a, tPCName = "guard" });

            // LastInterface must be set before HasAlarms, because the interface decides what kind
            // of entity the ID is matched against.
            Func<Interface, long, bool> has = (i, id) => { Db.LastInterface = i; return Db.HasAlarms(id); };
            // The door link uses source 2, matching door slot 2, while the reader link's source 2
            // does not match reader slot 1, so that reader has no alarm.
            Assert.Equal(new[] { true, true, false, false }, new[] { has(Interface.IInput, input.ID), has(Interface.IDoors, door.ID),
                                                                     has(Interface.IReaders, reader.ID), has(Interface.IPanels, pnl.ID) });
            // The test expects 2 for reader slot 1, which has anti-passback from the Panel helper
            // and no alarm link.
            Assert.Equal(2, Db.HasAlarmsOrAntipass(reader.ID));
            Assert.Equal("guard", Db.GetLinksAlarmPCByLinkIdAndPC(a, "guard").tPCName);

            // Deleting the link removes its alarm-computer rows and the input's alarm.
            Db.DeleteLinksPanel(new LinksPanelInfo { ID = a });
            Assert.Empty(Db.GetLinksAlarmPCByLinkId(a));
            Assert.False(has(Interface.IInput, input.ID));
        }

        [Fact]
        public void PanelElementsForHlxLinksAndTheRelayOrder()
        {
            BasePanelInfo pnl = Panel(Net().ID, 1);
            Db.InsertOutput(new InOutInfo { IdPanel = pnl.ID, IdInOut = 1, tDesc = "aux" });
            // One output, then the two readers and two doors from the Panel helper, in that order.
            Assert.Equal(new[] { eLinkSorce.Output, eLinkSorce.Reader, eLinkSorce.Reader, eLinkSorce.Door, eLinkSorce.Door },
                         Db.GetACHLXLinksArrays(pnl.ID).Select(e => e.eSourceType).ToArray());

            DoorInfo[] doors = Db.GetDoorsByPanel(pnl.ID);
            // Door 2's output is changed in memory only, never saved; the listing below is built
            // from these objects.
            doors[1].IdOutput = 3;
            Assert.Equal(new[] { "Door 1", "aux", "Door 2" }, pnl.PanelOutputsAndDoorArrray(Db.GetOutputsByPanel(pnl.ID), doors).Select(r => r.tDesc));
        }

        #endregion
    }
}
