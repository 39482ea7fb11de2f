/*
 * Exercises the people side of the server's DB singleton: employees, cards, operators,
 * departments, sites, user fields, user statuses, card designs, automations, imports, exports and
 * pictures. xUnit builds a new class instance per test, so each test starts on its own
 * TestDatabase and disposes it afterwards. Every call goes through DB.Instance and the
 * sub-singletons behind it, which outlive the per-test database. Tests in the same xUnit
 * collection run one at a time, so they never share that state concurrently. The small helpers
 * build cards, employees and a two-reader panel so each test states only the rows it checks.
 */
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
    /// <summary>People and credentials through DB's remote interfaces, each test on a new database started as the server does.</summary>
    [Collection("database")]
    public sealed class PeopleTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs once per test instance, so no test sees rows left by another;
        /// Dispose tears it down.
        /// </summary>
        private readonly TestDatabase db = new TestDatabase(true);

        private static DB Db => DB.Instance;

        public void Dispose()
        {
            // The flag lives on the EmployeesDB singleton, not on the database, so it is turned
            // off before the next test can inherit external picture files.
            EmployeesDB.Instance.bExternalFiles = false;
            db.Dispose();
        }

        /// <summary>
        /// The description is the code in decimal, e.g. Card(500) gets tDesc "500"; site 1 and type
        /// 1 are the defaults the range checks below use.
        /// </summary>
        private static CardInfo Card(ulong code, int site = 1, byte type = 1) =>
            new CardInfo { iCardCode = code, iSiteCode = site, eCardType = type, tDesc = code.ToString() };

        /// <summary>
        /// The cards passed in are stored with the new employee, e.g. Emp("A","B",1,0,Card(20))
        /// leaves one card held by that ID; the PIN is empty so it never matches a PIN lookup.
        /// </summary>
        private static int Emp(string first, string last, int com, int dep = 0, params CardInfo[] cards) =>
            Db.InsertEmployee(new EmployeeInfo { tFirstName = first, tLastName = last, EmpNumCompany = com, IdDepartment = dep, tCodePIN = "", UserCards = cards });

        /// <summary>A panel of the hardware area with two readers; returns the readers.</summary>
        private static ReaderInfo[] PanelReaders(int hardware = 1) =>
            Db.GetReadersByPanel(Db.InsertPanel(new BasePanelInfo { IdNetwork = 1, IdHardware = hardware, tDesc = "P" + hardware }, null, new bool[2], null).ID);

        // ---- one test per job

        [Fact]
        public void AnEmployeeWithACardIsAddedChangedListedAndDeleted()
        {
            // The department and group exist first so the employee can refer to them by ID alone;
            // their names come back filled in on read.
            int dep = Db.InsertDepartment(new DepartmentInfo { tDesc = "R&D" });
            int grp = Db.InsertAccGrp(new AccGrpInfo { tDesc = "Staff" });
            int id = Db.InsertEmployee(new EmployeeInfo
            {
                tFirstName = "Ada", tLastName = "King", EmpNumCompany = 7, tCodePIN = "1234", dtStopDate = new DateTime(2030, 1, 2),
                UserDepartment = new DepartmentInfo { ID = dep }, UserAccGrp = new AccGrpInfo { ID = grp }, UserCards = new[] { Card(500) },
            });

            // The false flag reads the employee without its picture, as the picture test shows
            // through arrPicture being null.
            EmployeeInfo emp = Db.GetEmployeeByNumber(id, false);
            // The display name is built last-then-first: "King" and "Ada" give "King Ada".
            Assert.Equal(new object[] { "King Ada", "R&D", "Staff", new DateTime(2030, 1, 2) },
                         new object[] { emp.tDesc, emp.UserDepartment.tDesc, emp.UserAccGrp.tDesc, emp.dtStopDate });
            Assert.Equal(new ulong[] { 500 }, emp.UserCards.Select(c => c.iCardCode));
            // Three different keys resolve to the same row: card 500 on site 1, PIN "1234" and
            // company number 7.
            Assert.Equal(new[] { id, id, id }, new[] { Db.GetEmployeeByCardNum(500, 1).ID, Db.GetEmployeeByPIN("1234").ID, Db.GetEmployeeByCompanyNum(7).ID });

            emp.tFirstName = "Augusta";
            // With tDesc cleared, the stored name is expected to be rebuilt from the new first
            // name, giving "King Augusta".
            emp.tDesc = null;
            // An empty card list detaches card 500; it stays in the database as a free card rather
            // than being deleted.
            emp.UserCards = new CardInfo[0];
            Db.UpdateEmployee(emp);
            Assert.Equal(new[] { "King Augusta" }, Db.GetEmployees().Select(e => e.tDesc));
            Assert.Equal(new ulong[] { 500 }, Db.GetFreeCards().Select(c => c.iCardCode));

            Db.DeleteEmployee(id);
            Assert.Empty(Db.GetEmployees());
            // A missing employee comes back as an object whose ID is 0, not as null.
            Assert.Equal(0, Db.GetEmployeeByNumber(id, false).ID);
        }

        [Fact]
        public void CardsAreFreeUnlessAnExistingEmployeeHoldsThem()
        {
            int emp = Emp("A", "B", 1, 0, Card(20));
            // IdEmpNum 999 points at no employee, so this card counts as free even though it names
            // a holder.
            int orphan = Db.InsertCard(new CardInfo { iCardCode = 21, iSiteCode = 1, eCardType = 1, IdEmpNum = 999 });
            int free = Db.InsertCard(Card(22));
            int used = Db.GetCardsByUser(emp).Single().ID;

            // Free means no existing employee holds the card: the orphan and the unassigned card,
            // in ID order.
            Assert.Equal(new[] { orphan, free }, Db.GetFreeCards().Select(c => c.ID));
            Assert.Equal(new[] { used }, Db.GetUsedCards().Select(c => c.ID));
            // Index 0 holds the free cards (orphan and free, 2), index 1 the employee's own (1).
            CardInfo[][] both = Db.GetCardsFreeAndByUser(emp);
            Assert.Equal(new[] { 2, 1 }, new[] { both[0].Length, both[1].Length });
            // With bFree set, the user's cards come first and then the free ones.
            Assert.Equal(new[] { used, orphan, free }, Db.GetCardsByUsers(new CardFlt { arrUsers = new[] { emp }, bFree = true }).Select(c => c.ID));
        }

        [Fact]
        public void AnOperatorsPasswordIsCheckedAndNeverHandedOut()
        {
            // A fresh database already holds operator 1, "admin", whose password is "admin".
            Assert.Equal("admin", Db.CheckPassword("admin", 1).tDesc);

            var op = new OperatorInfo { tDesc = "guard", tPassword = "s3cret" };
            int id = Db.InsertOperator(op);
            // Listing operators blanks every password, so only CheckPassword can compare one.
            Assert.All(Db.GetOperators(), o => Assert.Null(o.tPassword));
            Assert.Equal(id, Db.CheckPassword("s3cret", id).ID);

            // With false the password in the object is ignored, so "s3cret" still works; with true
            // it is replaced by "n3w".
            Db.UpdateOperator(new OperatorInfo { ID = id, tDesc = "night guard", tPassword = "ignored" }, false);
            Assert.Equal("night guard", Db.CheckPassword("s3cret", id).tDesc);
            Db.UpdateOperator(new OperatorInfo { ID = id, tDesc = "night guard", tPassword = "n3w" }, true);
            Assert.NotNull(Db.CheckPassword("n3w", id));

            Db.DeleteOperator(id);
            Assert.Equal(0, Db.GetOperatorById(id).ID);
        }

        [Fact]
        public void ACardAndCardGroupDeletedLeavesItsEmployeesWithout()
        {
            // The group ID is narrowed to a byte because wCardAndCardGroup is a byte field.
            int group = Db.InsertUserCardAndCardGroup(new UserCardAndCardGroupInfo { tDesc = "Pair" });
            Db.UpdateUserCardAndCardGroup(new UserCardAndCardGroupInfo { ID = group, tDesc = "Pairs" });
            int emp = Db.InsertEmployee(new EmployeeInfo { tDesc = "A", wCardAndCardGroup = (byte)group });

            Assert.Equal("Pairs", Db.GetUserCardAndCardGroups().Single().tDesc);
            // GetEmployeesByCardAndCardGroup returns a count of holders, not a list.
            Assert.Equal(1, Db.GetEmployeesByCardAndCardGroup(group));
            Db.DeleteUserCardAndCardGroup(group);
            Assert.Empty(Db.GetUserCardAndCardGroups());
            // Deleting the group resets each holder's reference to 0 instead of leaving a dangling
            // ID.
            Assert.Equal(0, Db.GetEmployeeByNumber(emp, false).wCardAndCardGroup);
        }

        [Fact]
        public void UserFieldsTheirListsAndEmployeeValuesGoTogether()
        {
            int emp = Emp("A", "B", 1);
            int plate = Db.InsertUserField(new UserFieldInfo { tDesc = "Car", iOrder = 2 });
            var shift = new UserFieldInfo { tDesc = "Shift", iType = 3, iOrder = 1 };
            // The three arrays are inserts, updates and deletes; the insert fills in shift.ID,
            // which the following lines use.
            Db.MassUpdateUserFields(new[] { shift }, new[] { new UserFieldInfo { ID = plate, tDesc = "Car plate", iOrder = 2 } }, null);
            UserFieldListInfo[] values = Db.InsertUserFieldListList(new[] { new UserFieldListInfo { IdField = shift.ID, tDesc = "Day" }, new UserFieldListInfo { IdField = shift.ID, tDesc = "Night" } });
            // Deleting "Day" leaves "Night" as the only list value of Shift.
            Db.DeleteUserFieldListByID(values[0].ID);
            Db.InsertEmployeeUserFields(new[] { new EmployeeUserFieldInfo { IdUser = emp, IdField = shift.ID, tValue = "Night" }, new EmployeeUserFieldInfo { IdUser = emp, IdField = plate, tValue = "12-34" } });

            // Fields come back ordered by iOrder: Shift (1) before Car plate (2).
            Assert.Equal(new[] { "Shift", "Car plate" }, Db.GetUserFields().Select(f => f.tDesc));
            Assert.Equal(new[] { "Night" }, Db.GetUserFieldListByField(shift.ID).Select(v => v.tDesc));
            // Deleting a field also removes its list values and every employee's value for it,
            // leaving only the plate "12-34".
            Db.MassUpdateUserFields(null, null, new[] { shift });
            Assert.Empty(Db.GetUserFieldList());
            Assert.Equal(new[] { "12-34" }, Db.GetEmployeeUserFieldByUserId(emp).Select(v => v.tValue));
            Db.DeleteEmployee(emp);
            // Deleting the employee removes its remaining field values.
            Assert.Empty(Db.GetEmployeeUserFieldByUserId(emp));
        }

        [Fact]
        public void UserStatusIsOneCounterPerPanelAndEmployee()
        {
            int emp = Emp("A", "B", 1);
            // UpdateUserStatuses creates the two rows, one per panel, counters 4 and 6.
            Db.UpdateUserStatuses(new[] { new UserStatusInfo { PanelId = 1, IdEmp = emp, iCounter = 4 }, new UserStatusInfo { PanelId = 2, IdEmp = emp, iCounter = 6 } });
            // Inserting for an existing panel and employee pair replaces that row, so there are
            // still 2 rows and panel 1's counter becomes 3.
            Db.InsertUserStatus(new UserStatusInfo { PanelId = 1, IdEmp = emp, iCounter = 3, bCounter = true });

            Assert.Equal(2, Db.GetUserStatus().Length);
            // Counters maps panel ID to counter: {1: 3, 2: 6}.
            Assert.Equal(new Dictionary<int, int> { { 1, 3 }, { 2, 6 } }, Db.GetEmployeeByNumber(emp, false).Counters);
            Db.DeleteUserStatusByPanel(2);
            // After panel 2's rows go, the one left is panel 1's, carrying the bCounter set by the
            // insert.
            Assert.True(Db.GetUserStatusByUser(emp).Single().bCounter);
            Db.DeleteUserStatus(new UserStatusInfo { PanelId = 1, IdEmp = emp });
            Assert.Empty(Db.GetUserStatusByPanel(1));
        }

        [Fact]
        public void DepartmentsLeaveOutVisitorsOnRequestAndFreeTheirEmployees()
        {
            int dep = Db.InsertDepartment(new DepartmentInfo { tDesc = "Ops" });
            Db.UpdateDepartment(new DepartmentInfo { ID = dep, tDesc = "Operations" });
            int emp = Emp("A", "B", 1, dep);

            // With true the built-in visitors department, DepartmentInfo.VisitorsId, is listed
            // after the added one; with false it is left out.
            Assert.Equal(new[] { dep, DepartmentInfo.VisitorsId }, Db.GetDepartment(true).Select(d => d.ID));
            Assert.Equal(new[] { "Operations" }, Db.GetDepartment(false).Select(d => d.tDesc));
            Db.DeleteDepartment(dep);
            Assert.Equal(0, Db.GetDepartmentById(dep).ID);
            // Deleting a department sets its employees' IdDepartment to 0.
            Assert.Equal(0, Db.GetEmployeeByNumber(emp, false).IdDepartment);
        }

        [Fact]
        public void SitesAndTheSiteCodesOfReaders()
        {
            int site = Db.InsertSite(new SiteInfo { tDesc = "North" });
            Db.UpdateSite(new SiteInfo { ID = site, tDesc = "North gate" });
            Assert.Equal("North gate", Db.GetSiteById(site).tDesc);
            Db.DeleteSite(site);
            Assert.Empty(Db.GetSites());

            ReaderInfo[] readers = PanelReaders();
            // Only the second reader is switched to UNIQUE_PIN, so a lookup by that type finds
            // site code 55 and not 44.
            readers[1].eReader = (byte)eCardType.UNIQUE_PIN;
            Db.UpdateReader(readers[1]);
            Db.InsertSiteCode(new SiteCodeInfo { IdReader = readers[0].ID, IdSiteCode = 44 });
            Db.InsertSiteCode(new SiteCodeInfo { IdReader = readers[1].ID, IdSiteCode = 55 });
            Assert.Equal(new[] { 44 }, Db.GetSiteByReader(readers[0].ID).Select(s => s.IdSiteCode));
            Assert.Equal(new[] { 55 }, Db.GetSiteCodesListByReaderType(eCardType.UNIQUE_PIN));
            // A reader read by ID carries its site codes with it.
            Assert.Equal(new[] { 55 }, Db.GetReaderById(readers[1].ID).SiteCodes.Select(s => s.IdSiteCode));
            // Only the first reader's codes go; reader 2 keeps 55.
            Db.DeleteSiteByReader(readers[0].ID);
            Assert.Empty(Db.GetSiteByReader(readers[0].ID));
        }

        [Fact]
        public void CompanyDetailsAreOneRow()
        {
            Db.UpdateCompanyDetails(new CompanyDetailsInfo { tDesc = "Acme" });
            // Neither call gives an ID; the second overwrites the first, so the table keeps one
            // row holding "Acme Ltd" and "123".
            Db.UpdateCompanyDetails(new CompanyDetailsInfo { tDesc = "Acme Ltd", tPhone = "123" });

            CompanyDetailsInfo got = Db.GetCompanyDetails();
            Assert.Equal(new[] { "Acme Ltd", "123" }, new[] { got.tDesc, got.tPhone });
            Assert.Equal(1, CompanyDetailsDB.Instance.GetEntityCount());
        }

        [Fact]
        public void ColoursAreOneRow()
        {
            Db.UpdateColor(new ColorInfo { cAlarm = 0xFF0000 });
            // As with company details, the second colour replaces the first: cAlarm ends as
            // 0x00FF00 and the row count stays 1.
            Db.UpdateColor(new ColorInfo { cAlarm = 0x00FF00 });

            Assert.Equal(0x00FF00, Db.GetColor().cAlarm);
            Assert.Equal(1, ColorDB.Instance.GetEntityCount());
        }

        [Fact]
        public void ACardDesignIsDeletedWithItsFields()
        {
            // A new database has no card designs.
            Assert.False(Db.GetCardDesignsExist());
            var design = new CardClubDesignInfo { tDesc = "Staff", arrBackground = new byte[] { 1 } };
            int id = Db.InsertCardClubDesign(design);
            design.bLandscape = true;
            Db.UpdateCardClubDesign(design);
            var field = new CardDesignFieldInfo { IdCardClubDesign = id, tField = "tLastName", iLeft = 10 };
            int fid = Db.InsertCardDesignField(field);
            field.iTop = 20;
            Db.UpdateCardDesignField(field);

            Assert.True(Db.GetCardClubDesignById(id).bLandscape);
            Assert.Equal(20, Db.GetCardDesignFieldById(fid).iTop);
            // Deleting the design removes its fields too, so both lists end empty.
            Db.DeleteCardClubDesign(id);
            Assert.Empty(Db.GetCardClubDesign());
            Assert.Empty(Db.GetCardDesignField());
        }

        [Fact]
        public void CardAutomationsListTheCardsTheyActedOnUntilShown()
        {
            var auto = new CardAutomationInfo { tDesc = "Idle 30 days", iDays = 30, bEnabled = true };
            int id = Db.InsertCardAutomation(auto);
            auto.iDays = 60;
            Db.UpdateCardAutomation(auto);
            int a = Db.InsertCard(new CardInfo { iCardCode = 1, IdCardAutomation = id });
            int b = Db.InsertCard(new CardInfo { iCardCode = 2, IdCardAutomation = id });

            // Only card a is marked as shown for this automation.
            Db.MarkCardsAsShown(new[] { a }, id);
            Assert.Equal(60, Db.GetCardAutomationById(id).iDays);
            // false lists every card the automation acted on (a, b); true lists only those not yet
            // shown (b).
            Assert.Equal(new[] { a, b }, Db.GetCardAutomationsWithCards(false).Single().Cards.Select(c => c.ID));
            Assert.Equal(new[] { b }, Db.GetCardAutomationsWithCards(true).Single().Cards.Select(c => c.ID));
            Db.DeleteCardAutomation(id);
            Assert.Empty(Db.GetCardAutomations());
            // Deleting the automation clears its cards' reference to 0 rather than deleting the
            // cards.
            Assert.Equal(0, Db.GetCardById(b).IdCardAutomation);
        }

        // ---- the rules and their error paths

        [Fact]
        public void ACompanyNumberIsFreeWhenAboveZeroAndUnused()
        {
            Emp("A", "A", 1);
            Emp("B", "B", 2);
            Emp("C", "C", 5);
            // PIN "0450" is the only PIN set; it is compared as 450 by the PIN range check.
            Db.InsertEmployee(new EmployeeInfo { tDesc = "D", EmpNumCompany = 6, tCodePIN = "0450" });

            // Company numbers 1, 2, 5 and 6 are taken: 3 is free, 2 is used, 0 is not above zero.
            Assert.True(Db.IsFreeEmpCompany(3));
            Assert.False(Db.IsFreeEmpCompany(2));
            Assert.False(Db.IsFreeEmpCompany(0));
            // 7 is one above the highest, 6; 3 is the lowest gap; from 5 up, 5 and 6 are taken,
            // giving 7.
            Assert.Equal(new[] { 7, 3, 7 }, new[] { Db.GetFreeEmpCompany(), Db.GetFreeEmpCompanySecond(), Db.GetMinEmpCompanyFree(5) });
            // As the asserts read, the upper bound comes first: 3..4 holds no number, 4..6 holds 5
            // and 6.
            Assert.Equal(new[] { false, true }, new[] { Db.EmpNumRangeExist(4, 3), Db.EmpNumRangeExist(6, 4) });
            // Here the lower bound comes first: 400..500 holds 450, 451..500 does not.
            Assert.Equal(new[] { true, false }, new[] { Db.PinCodeRangeExist(400, 500), Db.PinCodeRangeExist(451, 500) });
        }

        [Fact]
        public void AValidDateIsARealDayThePanelsCanHold()
        {
            // Dates are yyyymmdd integers: 2024 is a leap year, 2023 is not, 1999 and 2100 fall
            // outside what the panels hold, 2099 inside, and seven digits are refused.
            Assert.True(Db.IsValidDate(20240229));
            Assert.True(Db.IsValidDate(20991231));
            Assert.False(Db.IsValidDate(20230229));
            Assert.False(Db.IsValidDate(19991231));
            Assert.False(Db.IsValidDate(21000101));
            Assert.False(Db.IsValidDate(2024011));
        }

        [Fact]
        public void CardsAreFreeWhenNoneOfTheRangeIsUsed()
        {
            Emp("A", "B", 1, 0, Card(20));
            Db.InsertCard(Card(21));

            // Arguments are start, count, site and type: 21..22 holds no card held by an employee,
            // since 21 is unassigned.
            Assert.True(Db.GetIfCardsFree(21, 2, 1, 1));
            // 18..20 includes card 20, held by an employee, so the range is not free.
            Assert.False(Db.GetIfCardsFree(18, 3, 1, 1));
            // The same range on another type or site is free because card 20 is type 1, site 1.
            Assert.True(Db.GetIfCardsFree(18, 3, 1, 2));
            Assert.True(Db.GetIfCardsFree(18, 3, 2, 1));
            // A count of 0 is not reported free.
            Assert.False(Db.GetIfCardsFree(30, 0, 1, 1));
        }

        [Fact]
        public void ACardExistsByCodeAndSiteAndARangeByTypeToo()
        {
            Db.InsertCard(Card(500, site: 7, type: 1));

            // Both code and site must match: 500 on site 8 and 501 on site 7 do not exist.
            Assert.True(Db.CardExist(500, 7));
            Assert.False(Db.CardExist(500, 8));
            Assert.False(Db.CardExist(501, 7));
            // Type 1, site 7, and bounds 510 and 500 enclose the card's code 500.
            Assert.True(Db.CardRangeExist(1, 7, 510, 500));
            // Type 2 differs from the card's type 1.
            Assert.False(Db.CardRangeExist(2, 7, 400, 600));
            // 501..600 leaves out 500.
            Assert.False(Db.CardRangeExist(1, 7, 501, 600));
        }

        [Fact]
        public void AWrongPasswordOrOperatorGetsNoOperator()
        {
            // The check is case sensitive, and admin's password does not open operator 2.
            Assert.Null(Db.CheckPassword("Admin", 1));
            Assert.Null(Db.CheckPassword("admin", 2));
            int id = Db.InsertOperator(new OperatorInfo { tDesc = "guard", tPassword = "" });
            // An operator with an empty password accepts null but not "x".
            Assert.NotNull(Db.CheckPassword(null, id));
            Assert.Null(Db.CheckPassword("x", id));
        }

        [Fact]
        public void TheExportDataSetHasDepartmentsAndCardsAndVisitorsGoToCsv()
        {
            int a = Emp("Ann", "Lee", 11, 0, Card(21), Card(22));
            Emp("Vic", "Tor", 12, DepartmentInfo.VisitorsId);

            DataTable table = Db.GetEmployeesDSForExport().Tables["Employees"];
            // Both employees appear, the visitor included.
            Assert.Equal(2, table.Rows.Count);
            // ID comes back as a long, and tCards joins the card codes with commas: 21 and 22 give
            // "21,22".
            Assert.Equal(new object[] { (long)a, "Ann", "Lee", "21,22" }, new[] { table.Rows[0]["ID"], table.Rows[0]["tFirstName"], table.Rows[0]["tLastName"], table.Rows[0]["tCards"] });
            Assert.Equal("Visitors", table.Rows[1]["tDepartment"]);

            string csv = Path.Combine(db.Folder, "visitors.csv");
            Db.ExportVisitors(csv);
            string[] lines = File.ReadAllLines(csv);
            // The CSV has a header and one line per visitor; only Vic is in the visitors
            // department.
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("ID,EmpNumCompany,tFirstName", lines[0]);
            Assert.Contains(",Vic,Tor,", lines[1]);
        }

        [Fact]
        public void EmployeesAreFilteredByAllOrAnyCriterionAmongUsersOrVisitors()
        {
            int grp = Db.InsertAccGrp(new AccGrpInfo { tDesc = "G" });
            int a = Emp("Zoe", "Adams", 1, 0, Card(77));
            int b = Emp("Yan", "Brown", 2, DepartmentInfo.VisitorsId);
            // Only b gets a colour and the access group.
            Db.UpdateEmployee(new EmployeeInfo { ID = b, tFirstName = "Yan", tLastName = "Brown", EmpNumCompany = 2, IdDepartment = DepartmentInfo.VisitorsId, IdAccGrp = grp, cColor = 255 });

            Assert.Equal(new[] { b, a }, Db.GetEmployees(true, true).Select(e => e.ID));
            // Only b has cColor set, 255.
            Assert.Equal(new[] { b }, Db.GetEmployeesColor().Select(e => e.ID));
            Assert.Equal(new[] { b }, Db.GetEmployeesByDep(DepartmentInfo.VisitorsId).Select(e => e.ID));
            Assert.Equal(1, Db.GetEmployeesByAccessGroup(grp));
            // The true flag requires every criterion: name "zo" and card 77 both fit Zoe, card 78
            // does not.
            Assert.Equal(new[] { a }, Db.GetEmployeesByFilter("zo", "", 0, 77, null, 0, 0, true, null, 0, 0, eUserFilter.All).Select(e => e.ID));
            Assert.Empty(Db.GetEmployeesByFilter("zo", "", 0, 78, null, 0, 0, true, null, 0, 0, eUserFilter.All));
            // With false any criterion suffices: Zoe by name, Brown by group.
            Assert.Equal(new[] { a, b }, Db.GetEmployeesByFilter("zo", "", 0, 0, null, grp, 0, false, null, 0, 0, eUserFilter.All).Select(e => e.ID));
            // The Users filter leaves out b, who is in the visitors department.
            Assert.Equal(new[] { a }, Db.GetEmployeesByFilter(null, null, 0, 0, null, 0, 0, true, null, 0, 0, eUserFilter.Users).Select(e => e.ID));
        }

        [Fact]
        public void MassInsertedCardsSkipThoseThatExistAndMayGetNewEmployees()
        {
            Db.InsertCard(Card(100));
            int grp = Db.InsertAccGrp(new AccGrpInfo { tDesc = "G" });

            // Card 100 already exists and is skipped; 101 and 102 are stored and returned.
            CardInfo[] inserted = Db.MassInsertCards(new[] { Card(100), Card(101), Card(102) }, grp);
            Assert.Equal(new ulong[] { 101, 102 }, inserted.Select(c => c.iCardCode));
            EmployeeInfo holder = Db.GetEmployeeByNumber(inserted[0].IdEmpNum, false);
            // Each new card gets its own new employee, named after the code ("101") and put in the
            // given group.
            Assert.Equal(new object[] { "101", grp, 101UL }, new object[] { holder.tDesc, holder.IdAccGrp, holder.UserCards.Single().iCardCode });
            // CardsExist returns the first given card that exists, 102, or null when none does.
            Assert.Equal(102UL, Db.CardsExist(new[] { Card(999), Card(102) }).iCardCode);
            Assert.Null(Db.CardsExist(new[] { Card(999) }));
        }

        [Fact]
        public void AnImportMatchesByNameAndNumberAndMovesTheReferences()
        {
            int existing = Emp("Old", "Name", 5);
            // The existing employee shares last name "Name" and number 5 with import row 50, so it
            // is updated rather than duplicated.
            Assert.True(Db.ImportEmloyees(
                new List<EmployeeInfo>
                {
                    new EmployeeInfo { ID = 50, tFirstName = "New", tLastName = "Name", EmpNumCompany = 5, IdDepartment = 70, IdAccGrp = 80 },
                    new EmployeeInfo { ID = 51, tFirstName = "Eve", tLastName = "Visitor", EmpNumCompany = 6, IdDepartment = 10000, wCardAndCardGroup = 90 },
                },
                new List<DepartmentInfo> { new DepartmentInfo { ID = 70, tDesc = "Sales" }, new DepartmentInfo { ID = 10000, tDesc = "Visitors" } },
                new List<AccGrpInfo> { new AccGrpInfo { ID = 80, tDesc = "Staff" } },
                new List<CardInfo> { new CardInfo { iCardCode = 1000, iSiteCode = 1, IdEmpNum = 51 } },
                new List<UserCardAndCardGroupInfo> { new UserCardAndCardGroupInfo { ID = 90, tDesc = "Pair" } }));

            EmployeeInfo updated = Db.GetEmployeeByNumber(existing, false);
            // The import's department 70 and group 80 are stored anew and referenced by their new
            // rows, named "Sales" and "Staff".
            Assert.Equal(new object[] { "New", "Sales", "Staff" }, new object[] { updated.tFirstName, updated.UserDepartment.tDesc, updated.UserAccGrp.tDesc });
            EmployeeInfo visitor = Db.GetEmployeeByCompanyNum(6);
            // Department 10000, named Visitors, lands on DepartmentInfo.VisitorsId; card group 90
            // and card 1000, held by import ID 51, follow the new employee.
            Assert.Equal(new object[] { DepartmentInfo.VisitorsId, "Pair", 1000UL },
                         new object[] { visitor.IdDepartment, Db.GetUserCardAndCardGroups().Single(g => g.ID == visitor.wCardAndCardGroup).tDesc, visitor.UserCards.Single().iCardCode });
        }

        [Fact]
        public void PanelDownloadsGiveTheEmployeesAndCardsWithTheirSlots()
        {
            int pnl = PanelReaders()[0].IdPanel;
            int card = Db.InsertCard(Card(10));
            // The card already stored is attached, not a new one.
            int emp = Emp("A", "B", 1, 0, Db.GetCardById(card));
            Assert.True(Db.InsertSlotUser(new SlotInfo { IdPanel = pnl, IdUser = emp, iSlot = 3 }));
            Assert.True(Db.InsertSlotCard(new SlotInfo { IdPanel = pnl, IdUser = emp, IdCard = card, iSlot = 8 }));
            // Each download lists the IDs it carries: 9 the employee, 10 the card.
            Db.InsertDownload(new DownloadInfo { ID = 9, IdPanel = pnl, MassIds = new[] { emp } });
            Db.InsertDownload(new DownloadInfo { ID = 10, IdPanel = pnl, MassIds = new[] { card } });

            // The employee has slot 3 on this panel and none, 0, on another.
            Assert.Equal(new[] { 3, 0 }, new[] { Db.GetUserByPanel(emp, pnl).iEmpSlot, Db.GetUserByPanel(emp, pnl + 1).iEmpSlot });
            CardInfo c = Db.GetCardByPanel(card, pnl);
            // A card read for a panel carries its own slot, 8, and its holder's slot, 3.
            Assert.Equal(new[] { 8, 3 }, new[] { c.IdCardSlot, c.IdUserSlot });
            Assert.Equal(card, Db.GetCardByPanelAndSlot(8, pnl).ID);
            Assert.Equal(new[] { 3 }, Db.GetEmployeesByDownloadId(9, pnl).Select(e => e.iEmpSlot));
            Assert.Equal(new[] { 8 }, Db.GetCardsByDownloadId(10, pnl).Select(x => x.IdCardSlot));
        }

        [Fact]
        public void PicturesGoToFilesWhenTheRunSaysSoAlsoAfterARestart()
        {
            int id = Emp("A", "B", 1);
            // The picture is stored apart from the employee row: reading by ID returns it, but
            // reading the employee without pictures leaves arrPicture null.
            Db.UpdateEmployeePictureById(id, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, Db.GetEmployeePictureByID(id));
            Assert.Null(Db.GetEmployeeByNumber(id, false).arrPicture);
            // ExportPhotos writes each picture as Photos/<id>.jpg under the database folder.
            Assert.True(Db.ExportPhotos());
            string file = Path.Combine(db.Folder, "Photos", id + ".jpg");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));

            RunInfo run = Db.GetRun();
            run.bExternalPhotos = true;
            // Turning on external photos in the run makes later picture updates overwrite that
            // file, here with { 4 }.
            Db.UpdateRun(run, "pc");
            Db.UpdateEmployeePictureById(id, new byte[] { 4 });
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(file));
            // The in-memory flag is cleared before InitDB, so the read below shows the setting is
            // reloaded from the stored run.
            EmployeesDB.Instance.bExternalFiles = false;
            Db.InitDB();
            Assert.Equal(new byte[] { 4 }, Db.GetEmployeeByNumber(id, true).arrPicture);
            Db.DeleteEmployee(id);
            // Deleting the employee also deletes its picture file.
            Assert.False(File.Exists(file));
        }
    }
}
