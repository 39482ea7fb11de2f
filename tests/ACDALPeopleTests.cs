using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Server.ACDAL;
using Brarenix.Musketeer.Shared.ACEntities;
using Xunit;

namespace Brarenix.Musketeer.Server.Tests
{
    [Collection("database")]
    public sealed class ACDALPeopleTests : IDisposable
    {
        private readonly TestDatabase db = new TestDatabase();
        private static EmployeesDB Emps => EmployeesDB.Instance;
        private static CardsDB Cards => CardsDB.Instance;

        public void Dispose()
        {
            Emps.bExternalFiles = false;
            db.Dispose();
        }

        /// <summary>Runs SQL on the test database, to make the few tables of other areas that the people classes read.</summary>
        private sealed class SqlDB : BaseDB<SqlDB>
        {
            public void Run(string sql) => Execute(sql);
        }

        private static void Sql(string sql) => SqlDB.Instance.Run(sql);

        private static int Emp(string first, string last, int com, int dep = 0, params CardInfo[] cards) =>
            Emps.InsertEmployee(new EmployeeInfo { tFirstName = first, tLastName = last, EmpNumCompany = com, IdDepartment = dep, tCodePIN = "", UserCards = cards });

        private static CardInfo Card(ulong code, int site = 1, byte type = 1, int emp = 0) =>
            new CardInfo { iCardCode = code, iSiteCode = site, eCardType = type, IdEmpNum = emp, tDesc = code.ToString() };

        [Fact]
        public void EmployeeIsStoredWithDepartmentCardsAndPicture()
        {
            int dep = DepartmentDB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "R&D" });
            int id = Emps.InsertEmployee(new EmployeeInfo
            {
                tFirstName = "Ada", tLastName = "King", EmpNumCompany = 7, tCodePIN = "1234", dtStopDate = new DateTime(2030, 1, 2),
                UserDepartment = new DepartmentInfo { ID = dep }, UserAccGrp = new AccGrpInfo { ID = 3 }, UserCards = new[] { Card(500) },
                IdTZReader = new byte[] { 1, 2 }, arrPicture = new byte[] { 9, 9 },
            });

            EmployeeInfo emp = Emps.GetEmployeeByNumber(id, true);
            Assert.Equal(new object[] { "King Ada", "R&D", 3, new DateTime(2030, 1, 2) }, new object[] { emp.tDesc, emp.UserDepartment.tDesc, emp.UserAccGrp.ID, emp.dtStopDate });
            Assert.Equal(new ulong[] { 500 }, emp.UserCards.Select(c => c.iCardCode));
            Assert.Equal(new byte[] { 9, 9 }, emp.arrPicture);
            Assert.Null(Emps.GetEmployeeByNumber(id, false).arrPicture);
            Assert.Equal(id, Emps.GetEmployeeByPIN("1234").ID);
            Assert.Equal(id, Emps.GetEmployeeByCardNum(500, 1).ID);
            Assert.Equal(id, Emps.GetEmployeeByCompanyNum(7).ID);

            emp.tFirstName = "Augusta";
            emp.tDesc = null;
            emp.UserCards = new CardInfo[0];
            Emps.UpdateEmployee(emp);
            Assert.Equal("King Augusta", Emps.GetEmployeeByNumber(id, false).tDesc);
            Assert.Equal(new byte[] { 9, 9 }, Emps.GetEmployeePictureByID(id));
            Assert.Single(Cards.GetFreeCards());

            Emps.DeleteEmployee(id);
            EmployeeInfo gone = Emps.GetEmployeeByNumber(id, false);
            Assert.Equal(0, gone.ID);
            Assert.Equal(0, gone.UserAccGrp.ID);
        }

        [Fact]
        public void PicturesGoToFilesWhenExternal()
        {
            int id = Emp("A", "B", 1);
            Emps.UpdateEmployeePictureById(id, new byte[] { 1, 2, 3 });
            Assert.True(Emps.ExportPhotos());
            string file = Path.Combine(db.Folder, "Photos", id + ".jpg");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));

            Emps.bExternalFiles = true;
            Emps.UpdateEmployeePictureById(id, new byte[] { 4 });
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(file));
            Assert.Equal(new byte[] { 4 }, Emps.GetEmployeePictureByID(id));
            Emps.DeleteEmployee(id);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void EmployeesAreListedFilteredAndCounted()
        {
            int a = Emp("Zoe", "Adams", 1, 0, Card(77));
            int b = Emp("Yan", "Brown", 2, DepartmentInfo.VisitorsId);
            Emps.UpdateEmployee(new EmployeeInfo { ID = b, tFirstName = "Yan", tLastName = "Brown", EmpNumCompany = 2, IdDepartment = DepartmentInfo.VisitorsId, IdAccGrp = 4, wCardAndCardGroup = 2, cColor = 255 });

            Assert.Equal(new[] { b, a }, Emps.GetEmployees(true, true).Select(e => e.ID));
            Assert.Equal(new[] { b }, Emps.GetEmployeesColor().Select(e => e.ID));
            Assert.Equal(new[] { b }, Emps.GetEmployeesByDep(DepartmentInfo.VisitorsId).Select(e => e.ID));
            Assert.Equal(new[] { 1, 1 }, new[] { Emps.GetEmployeesByAccessGroup(4), Emps.GetEmployeesByCardAndCardGroup(2) });

            Assert.Equal(new[] { a }, Emps.GetEmployeesByFilter("zo", "", 0, 77, null, 0, 0, true, null, 0, 0, eUserFilter.All).Select(e => e.ID));
            Assert.Empty(Emps.GetEmployeesByFilter("zo", "", 0, 78, null, 0, 0, true, null, 0, 0, eUserFilter.All));
            Assert.Equal(new[] { a, b }, Emps.GetEmployeesByFilter("zo", "", 0, 0, null, 4, 0, false, null, 0, 0, eUserFilter.All).Select(e => e.ID));
            Assert.Equal(new[] { a }, Emps.GetEmployeesByFilter(null, null, 0, 0, null, 0, 0, true, null, 0, 0, eUserFilter.Users).Select(e => e.ID));
        }

        [Fact]
        public void PanelSlotsAndDownloadsGiveEmployeesAndCards()
        {
            Sql("CREATE TABLE IF NOT EXISTS Slot (ID INTEGER PRIMARY KEY, IdPanel INTEGER, iSlot INTEGER, IdUser INTEGER, IdCard INTEGER);" +
                "CREATE TABLE IF NOT EXISTS Download (ID INTEGER PRIMARY KEY, tMassIds TEXT);");
            int card = Cards.InsertCard(Card(10));
            int emp = Emp("A", "B", 1, 0, Cards.GetCardById(card));
            Sql($"INSERT INTO Slot (IdPanel, iSlot, IdUser, IdCard) VALUES (5, 3, {emp}, 0), (5, 8, 0, {card}); INSERT INTO Download (ID, tMassIds) VALUES (9, '{emp}'), (10, '{card}');");

            Assert.Equal(3, Emps.GetUserByPanel(emp, 5).iEmpSlot);
            Assert.Equal(0, Emps.GetUserByPanel(emp, 6).iEmpSlot);
            CardInfo c = Cards.GetCardByPanel(card, 5);
            Assert.Equal(new[] { 8, 3 }, new[] { c.IdCardSlot, c.IdUserSlot });
            Assert.Equal(card, Cards.GetCardByPanelAndSlot(8, 5).ID);
            Assert.Equal(new[] { 3 }, Emps.GetEmployeesByDownloadId(9, 5).Select(e => e.iEmpSlot));
            Assert.Equal(new[] { 8 }, Cards.GetCardsByDownloadId(10, 5).Select(x => x.IdCardSlot));
        }

        [Fact]
        public void ImportMatchesByNameAndNumberAndMovesReferences()
        {
            Sql("CREATE TABLE IF NOT EXISTS AccGrp (ID INTEGER PRIMARY KEY, tDesc TEXT)");
            int existing = Emp("Old", "Name", 5);
            Assert.True(Emps.ImportEmloyees(
                new List<EmployeeInfo>
                {
                    new EmployeeInfo { ID = 50, tFirstName = "New", tLastName = "Name", EmpNumCompany = 5, IdDepartment = 70, IdAccGrp = 80 },
                    new EmployeeInfo { ID = 51, tFirstName = "Eve", tLastName = "Visitor", EmpNumCompany = 6, IdDepartment = 10000, wCardAndCardGroup = 90 },
                },
                new List<DepartmentInfo> { new DepartmentInfo { ID = 70, tDesc = "Sales" }, new DepartmentInfo { ID = 10000, tDesc = "Visitors" } },
                new List<AccGrpInfo> { new AccGrpInfo { ID = 80, tDesc = "Staff" } },
                new List<CardInfo> { Card(1000, emp: 51) },
                new List<UserCardAndCardGroupInfo> { new UserCardAndCardGroupInfo { ID = 90, tDesc = "Pair" } }));

            EmployeeInfo updated = Emps.GetEmployeeByNumber(existing, false);
            Assert.Equal(new object[] { "New", "Sales", 1 }, new object[] { updated.tFirstName, updated.UserDepartment.tDesc, updated.IdAccGrp });
            EmployeeInfo visitor = Emps.GetEmployeeByCompanyNum(6);
            Assert.Equal(new object[] { DepartmentInfo.VisitorsId, (byte)1, 1000UL }, new object[] { visitor.IdDepartment, visitor.wCardAndCardGroup, visitor.UserCards.Single().iCardCode });
        }

        [Fact]
        public void ExportDataSetHasDepartmentAndCardsAndVisitorsGoToCsv()
        {
            int a = Emp("Ann", "Lee", 11, 0, Card(21), Card(22));
            Emp("Vic", "Tor", 12, DepartmentInfo.VisitorsId);

            DataTable table = Emps.GetEmployeesDSForExport().Tables["Employees"];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new object[] { (long)a, "Ann", "Lee", "21,22" }, new[] { table.Rows[0]["ID"], table.Rows[0]["tFirstName"], table.Rows[0]["tLastName"], table.Rows[0]["tCards"] });
            Assert.Equal("Visitors", table.Rows[1]["tDepartment"]);

            string csv = Path.Combine(db.Folder, "visitors.csv");
            Emps.ExportVisitors(csv);
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("ID,EmpNumCompany,tFirstName", lines[0]);
            Assert.Contains(",Vic,Tor,", lines[1]);
        }

        [Fact]
        public void CompanyNumbersFreeAndRanges()
        {
            Emp("A", "A", 1);
            Emp("B", "B", 2);
            Emp("C", "C", 5);
            Emps.InsertEmployee(new EmployeeInfo { tDesc = "D", EmpNumCompany = 6, tCodePIN = "0450" });

            Assert.True(Emps.IsFreeEmpCompany(3));
            Assert.False(Emps.IsFreeEmpCompany(2));
            Assert.False(Emps.IsFreeEmpCompany(0));
            Assert.Equal(new[] { 7, 3, 7 }, new[] { Emps.GetFreeEmpCompany(), Emps.GetFreeEmpCompanySecond(), Emps.GetMinEmpCompanyFree(5) });
            Assert.True(Emps.EmpNumRangeExist(4, 3) == false && Emps.EmpNumRangeExist(6, 4));
            Assert.True(Emps.PinCodeRangeExist(400, 500));
            Assert.False(Emps.PinCodeRangeExist(451, 500));
        }

        [Fact]
        public void ValidDateIsARealDayThePanelsCanHold()
        {
            Assert.True(Emps.IsValidDate(20240229));
            Assert.True(Emps.IsValidDate(20991231));
            Assert.False(Emps.IsValidDate(20230229));
            Assert.False(Emps.IsValidDate(19991231));
            Assert.False(Emps.IsValidDate(21000101));
            Assert.False(Emps.IsValidDate(2024011));
        }

        [Fact]
        public void CardsAreStoredAndMassInsertedWithNewEmployees()
        {
            int id = Cards.InsertCard(Card(100, type: 2));
            Assert.Equal(id, Cards.GetCardByCodes(100, 1, 2).ID);
            Assert.Equal(0, Cards.GetCardByCodes(100, 1, 3).ID);
            Assert.Equal(new[] { 1 }, Cards.GetFacilityByCardType(eCardType.UNIQUE_CARD));

            CardInfo[] inserted = Cards.MassInsertCards(new[] { Card(100), Card(101), Card(102) }, 4);
            Assert.Equal(new ulong[] { 101, 102 }, inserted.Select(c => c.iCardCode));
            EmployeeInfo holder = Emps.GetEmployeeByNumber(inserted[0].IdEmpNum, false);
            Assert.Equal(new object[] { "101", 4, 101UL }, new object[] { holder.tDesc, holder.IdAccGrp, holder.UserCards.Single().iCardCode });
            Assert.Equal(102UL, Cards.CardsExist(new[] { Card(999), Card(102) }).iCardCode);
            Assert.Null(Cards.CardsExist(new[] { Card(999) }));

            CardInfo card = Cards.GetCardById(id);
            card.wStatus = (byte)eCardStatus.Lost;
            Cards.MassUpdateCards(new[] { card });
            Assert.Equal((byte)eCardStatus.Lost, Cards.GetCardById(id).wStatus);
            Cards.DeleteCards(new[] { id, inserted[0].ID });
            Assert.Equal(new[] { inserted[1].ID }, Cards.GetCards().Select(c => c.ID));
        }

        [Fact]
        public void CardExistsByCodeAndSiteAndRangeByTypeToo()
        {
            Cards.InsertCard(Card(500, site: 7, type: 1));

            Assert.True(Cards.CardExist(500, 7));
            Assert.False(Cards.CardExist(500, 8));
            Assert.False(Cards.CardExist(501, 7));
            Assert.True(Cards.CardRangeExist(1, 7, 510, 500));
            Assert.False(Cards.CardRangeExist(2, 7, 400, 600));
            Assert.False(Cards.CardRangeExist(1, 7, 501, 600));
        }

        [Fact]
        public void CardsAreFreeUnlessAnExistingEmployeeHoldsThem()
        {
            int emp = Emp("A", "B", 1, 0, Card(20));
            int orphan = Cards.InsertCard(Card(21, emp: 999));
            int free = Cards.InsertCard(Card(22));
            int used = Cards.GetCardsByUser(emp).Single().ID;

            Assert.Equal(new[] { orphan, free }, Cards.GetFreeCards().Select(c => c.ID));
            Assert.Equal(new[] { used }, Cards.GetUsedCards().Select(c => c.ID));
            CardInfo[][] both = Cards.GetCardsFreeAndByUser(emp);
            Assert.Equal(new[] { 2, 1 }, new[] { both[0].Length, both[1].Length });
            Assert.Equal(new[] { used, orphan, free }, Cards.GetCardsByUsers(new CardFlt { arrUsers = new[] { emp }, bFree = true }).Select(c => c.ID));
            Assert.Equal(new[] { used }, Cards.GetCardsByUsers(new CardFlt { arrUsers = new[] { emp } }).Select(c => c.ID));

            Assert.True(Cards.GetIfCardsFree(21, 2, 1, 1));
            Assert.False(Cards.GetIfCardsFree(18, 3, 1, 1));
            Assert.True(Cards.GetIfCardsFree(18, 3, 1, 2));
            Assert.False(Cards.GetIfCardsFree(30, 0, 1, 1));
        }

        [Fact]
        public void OperatorPasswordIsCheckedAndNeverHandedOut()
        {
            Assert.Equal("admin", OperatorsDB.Instance.CheckPassword("admin", 1).tDesc);
            Assert.Null(OperatorsDB.Instance.CheckPassword("Admin", 1));
            Assert.Null(OperatorsDB.Instance.CheckPassword("admin", 2));

            var op = new OperatorInfo { tDesc = "guard", tPassword = "s3cret" };
            int id = OperatorsDB.Instance.InsertOperator(op);
            Assert.Equal(id, op.ID);
            Assert.All(OperatorsDB.Instance.GetOperators(), o => Assert.Null(o.tPassword));
            Assert.Equal(id, OperatorsDB.Instance.CheckPassword("s3cret", id).ID);

            OperatorsDB.Instance.UpdateOperator(new OperatorInfo { ID = id, tDesc = "night guard", tPassword = "ignored" }, false);
            Assert.Equal("night guard", OperatorsDB.Instance.CheckPassword("s3cret", id).tDesc);
            OperatorsDB.Instance.UpdateOperator(new OperatorInfo { ID = id, tDesc = "night guard", tPassword = "" }, true);
            Assert.Null(OperatorsDB.Instance.CheckPassword("s3cret", id));
            Assert.NotNull(OperatorsDB.Instance.CheckPassword(null, id));

            OperatorsDB.Instance.DeleteOperator(id);
            Assert.Equal(0, OperatorsDB.Instance.GetOperatorById(id).ID);
        }

        [Fact]
        public void DepartmentsLeaveOutVisitorsOnRequestAndFreeTheirEmployees()
        {
            int dep = DepartmentDB.Instance.InsertDepartment(new DepartmentInfo { tDesc = "Ops" });
            DepartmentDB.Instance.UpdateDepartment(new DepartmentInfo { ID = dep, tDesc = "Operations" });
            int emp = Emp("A", "B", 1, dep);

            Assert.Equal(new[] { dep, DepartmentInfo.VisitorsId }, DepartmentDB.Instance.GetDepartment(true).Select(d => d.ID));
            Assert.Equal(new[] { "Operations" }, DepartmentDB.Instance.GetDepartment(false).Select(d => d.tDesc));
            DepartmentDB.Instance.DeleteDepartment(dep);
            Assert.Equal(0, DepartmentDB.Instance.GetDepartmentById(dep).ID);
            Assert.Equal(0, Emps.GetEmployeeByNumber(emp, false).IdDepartment);
        }

        [Fact]
        public void UserFieldsTheirListsAndEmployeeValuesAreDeletedTogether()
        {
            int keep = UserFieldDB.Instance.InsertUserField(new UserFieldInfo { tDesc = "Car", iOrder = 2 });
            var list = new UserFieldInfo { tDesc = "Shift", iType = 3, iOrder = 1 };
            UserFieldDB.Instance.MassUpdateUserFields(new[] { list }, new[] { new UserFieldInfo { ID = keep, tDesc = "Car plate", iOrder = 2 } }, null);
            UserFieldListInfo[] values = UserFieldListDB.Instance.InsertUserFieldListList(new[] { new UserFieldListInfo { IdField = list.ID, tDesc = "Day" }, new UserFieldListInfo { IdField = list.ID, tDesc = "Night" } });
            UserFieldListDB.Instance.DeleteUserFieldListByID(values[0].ID);
            EmployeeUserFieldDB.Instance.InsertEmployeeUserFields(new[] { new EmployeeUserFieldInfo { IdUser = 1, IdField = list.ID, tValue = "Night" }, new EmployeeUserFieldInfo { IdUser = 1, IdField = keep, tValue = "12-34" } });

            Assert.Equal(new[] { "Shift", "Car plate" }, UserFieldDB.Instance.GetUserFields().Select(f => f.tDesc));
            Assert.Equal(new[] { "Night" }, UserFieldListDB.Instance.GetUserFieldListByField(list.ID).Select(v => v.tDesc));
            UserFieldDB.Instance.MassUpdateUserFields(null, null, new[] { list });
            Assert.Empty(UserFieldListDB.Instance.GetUserFieldList());
            Assert.Equal(new[] { "12-34" }, EmployeeUserFieldDB.Instance.GetEmployeeUserFieldByUserId(1).Select(v => v.tValue));
            UserFieldDB.Instance.DeleteUserFields();
            Assert.Empty(EmployeeUserFieldDB.Instance.GetEmployeeUserFieldByUserId(1));
            Assert.Equal(0, UserFieldDB.Instance.GetEntityCount());
        }

        [Fact]
        public void UserStatusIsOneRowPerPanelAndEmployeeAndGivesCounters()
        {
            int emp = Emp("A", "B", 1);
            UserStatusDB.Instance.UpdateUserStatuses(new[] { new UserStatusInfo { PanelId = 1, IdEmp = emp, iCounter = 4 }, new UserStatusInfo { PanelId = 2, IdEmp = emp, iCounter = 6 } });
            UserStatusDB.Instance.InsertUserStatus(new UserStatusInfo { PanelId = 1, IdEmp = emp, iCounter = 3, bCounter = true });

            Assert.Equal(2, UserStatusDB.Instance.GetUserStatus().Length);
            Assert.Equal(new Dictionary<int, int> { { 1, 3 }, { 2, 6 } }, Emps.GetEmployeeByNumber(emp, false).Counters);
            UserStatusDB.Instance.DeleteUserStatusByPanel(2);
            Assert.True(UserStatusDB.Instance.GetUserStatusByUser(emp).Single().bCounter);
            UserStatusDB.Instance.DeleteUserStatus(new UserStatusInfo { PanelId = 1, IdEmp = emp });
            Assert.Empty(UserStatusDB.Instance.GetUserStatusByPanel(1));
        }

        [Fact]
        public void CardAndCardGroupDeletionClearsItsEmployees()
        {
            int group = UserCardAndCardGroupDB.Instance.InsertUserCardAndCardGroup(new UserCardAndCardGroupInfo { tDesc = "Pair" });
            UserCardAndCardGroupDB.Instance.UpdateUserCardAndCardGroup(new UserCardAndCardGroupInfo { ID = group, tDesc = "Pairs" });
            int emp = Emps.InsertEmployee(new EmployeeInfo { tDesc = "A", wCardAndCardGroup = (byte)group });

            Assert.Equal("Pairs", UserCardAndCardGroupDB.Instance.GetUserCardAndCardGroups().Single().tDesc);
            UserCardAndCardGroupDB.Instance.DeleteUserCardAndCardGroup(group);
            Assert.Empty(UserCardAndCardGroupDB.Instance.GetUserCardAndCardGroups());
            Assert.Equal(0, Emps.GetEmployeeByNumber(emp, false).wCardAndCardGroup);
        }

        [Fact]
        public void CardAutomationsListTheirCardsUntilShown()
        {
            var auto = new CardAutomationInfo { tDesc = "Idle 30 days", iDays = 30, bEnabled = true };
            int id = CardAutomationsDB.Instance.InsertCardAutomation(auto);
            auto.iDays = 60;
            CardAutomationsDB.Instance.UpdateCardAutomation(auto);
            int a = Cards.InsertCard(new CardInfo { iCardCode = 1, IdCardAutomation = id });
            int b = Cards.InsertCard(new CardInfo { iCardCode = 2, IdCardAutomation = id });

            Cards.MarkCardsAsShown(new[] { a }, id);
            Assert.Equal(60, CardAutomationsDB.Instance.GetCardAutomationById(id).iDays);
            Assert.Equal(new[] { a, b }, CardAutomationsDB.Instance.GetCardAutomationsWithCards(false).Single().Cards.Select(c => c.ID));
            Assert.Equal(new[] { b }, CardAutomationsDB.Instance.GetCardAutomationsWithCards(true).Single().Cards.Select(c => c.ID));
            CardAutomationsDB.Instance.DeleteCardAutomation(id);
            Assert.Empty(CardAutomationsDB.Instance.GetCardAutomations());
            Assert.Equal(0, Cards.GetCardById(b).IdCardAutomation);
        }

        [Fact]
        public void CardDesignsAndTheirFields()
        {
            Assert.False(CardClubDesignDB.Instance.GetCardDesignsExist());
            var design = new CardClubDesignInfo { tDesc = "Staff", arrBackground = new byte[] { 1 } };
            int id = CardClubDesignDB.Instance.InsertCardClubDesign(design);
            design.bLandscape = true;
            CardClubDesignDB.Instance.UpdateCardClubDesign(design);
            var field = new CardDesignFieldInfo { IdCardClubDesign = id, tField = "tLastName", iLeft = 10 };
            int fid = CardDesignFieldDB.Instance.InsertCardDesignField(field);
            field.iTop = 20;
            CardDesignFieldDB.Instance.UpdateCardDesignField(field);

            Assert.True(CardClubDesignDB.Instance.GetCardClubDesignById(id).bLandscape);
            Assert.Equal(20, CardDesignFieldDB.Instance.GetCardDesignFieldById(fid).iTop);
            CardDesignFieldDB.Instance.DeleteCardDesignField(CardDesignFieldDB.Instance.InsertCardDesignField(new CardDesignFieldInfo { IdCardClubDesign = id }));
            CardClubDesignDB.Instance.DeleteCardClubDesign(id);
            Assert.Empty(CardClubDesignDB.Instance.GetCardClubDesign());
            Assert.Empty(CardDesignFieldDB.Instance.GetCardDesignField());
        }

        [Fact]
        public void CompanyDetailsAndColorsAreOneRow()
        {
            Assert.Equal(0, CompanyDetailsDB.Instance.GetCompanyDetails().ID);
            CompanyDetailsDB.Instance.UpdateCompanyDetails(new CompanyDetailsInfo { tDesc = "Acme" });
            CompanyDetailsDB.Instance.UpdateCompanyDetails(new CompanyDetailsInfo { tDesc = "Acme Ltd", tPhone = "123" });
            ColorDB.Instance.UpdateColor(new ColorInfo { cAlarm = 0xFF0000 });
            ColorDB.Instance.UpdateColor(new ColorInfo { cAlarm = 0x00FF00 });

            Assert.Equal(new[] { "Acme Ltd", "123" }, new[] { CompanyDetailsDB.Instance.GetCompanyDetails().tDesc, CompanyDetailsDB.Instance.GetCompanyDetails().tPhone });
            Assert.Equal(1, CompanyDetailsDB.Instance.GetEntityCount());
            Assert.Equal(0x00FF00, ColorDB.Instance.GetColor().cAlarm);
            Assert.Equal(1, ColorDB.Instance.GetEntityCount());
        }

        [Fact]
        public void SitesAndSiteCodesOfReaders()
        {
            int site = SiteDB.Instance.InsertSite(new SiteInfo { tDesc = "North" });
            SiteDB.Instance.UpdateSite(new SiteInfo { ID = site, tDesc = "North gate" });
            Assert.Equal("North gate", SiteDB.Instance.GetSiteById(site).tDesc);
            SiteDB.Instance.DeleteSite(site);
            Assert.Empty(SiteDB.Instance.GetSites());

            Sql("CREATE TABLE IF NOT EXISTS Reader (ID INTEGER PRIMARY KEY, eReader INTEGER); INSERT INTO Reader (ID, eReader) VALUES (1, 2), (2, 12);");
            SiteCodeDB.Instance.InsertSiteCode(new SiteCodeInfo { IdReader = 1, IdSiteCode = 44 });
            SiteCodeDB.Instance.InsertSiteCode(new SiteCodeInfo { IdReader = 2, IdSiteCode = 55 });
            Assert.Equal(new[] { 44 }, SiteCodeDB.Instance.GetSiteByReader(1).Select(s => s.IdSiteCode));
            Assert.Equal(new[] { 55 }, SiteCodeDB.Instance.GetSiteCodesListByReaderType(eCardType.UNIQUE_PIN));
            SiteCodeDB.Instance.DeleteSiteByReader(1);
            Assert.Empty(SiteCodeDB.Instance.GetSiteByReader(1));
        }
    }
}
