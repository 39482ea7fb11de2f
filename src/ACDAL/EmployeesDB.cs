using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Brarenix.Musketeer.Shared.ACEntities;
using Mono.Data.Sqlite;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Employees: users, and visitors (department <see cref="DepartmentInfo.VisitorsId"/>). An employee read here comes with
    /// its department and access group (each its own copy, with its name), cards and counter per panel; its picture only
    /// from the picture methods and GetEmployeeByNumber(.., true). Saving an employee leaves the stored picture as it is
    /// unless arrPicture is given.
    /// </summary>
    public sealed class EmployeesDB : BaseDB<EmployeesDB>
    {
        private static readonly FieldInfo[] Saved = Columns(typeof(EmployeeInfo)).Where(f => f.Name != "arrPicture").ToArray();
        private static readonly string Cols = string.Join(", ", Saved.Select(f => "e." + f.Name));

        /// <summary>Slot of the employee in panel @p0 (Slot table: IdPanel, iSlot, IdUser), as column iEmpSlot.</summary>
        private const string SlotCol = ", IFNULL((SELECT s.iSlot FROM Slot s WHERE s.IdPanel = @p0 AND s.IdUser = e.ID), 0) AS iEmpSlot";

        /// <summary>Whether pictures are files (ID.jpg) in the Photos folder beside the database rather than in the table.</summary>
        public bool bExternalFiles { get; set; }

        public EmployeeInfo[] GetEmployees() => Select("", "ORDER BY e.ID");

        public EmployeeInfo[] GetEmployees(bool orderByLastName, bool desc)
        {
            string dir = desc ? " DESC" : "";
            return Select("", "ORDER BY " + (orderByLastName ? "e.tLastName" + dir + ", e.tFirstName" + dir + ", " : "") + "e.ID" + dir);
        }

        /// <summary>Employee <paramref name="empnum"/> (its ID), with its picture when <paramref name="pic"/>.</summary>
        public EmployeeInfo GetEmployeeByNumber(int empnum, bool pic)
        {
            EmployeeInfo emp = One("WHERE e.ID = @p0", empnum);
            if (pic && emp.ID > 0) emp.arrPicture = GetEmployeePictureByID(emp.ID);
            return emp;
        }

        public EmployeeInfo GetEmployeeByCardNum(ulong card, short site) =>
            One("WHERE e.ID IN (SELECT IdEmpNum FROM Cards WHERE iCardCode = @p0 AND iSiteCode = @p1)", card, site);

        public EmployeeInfo GetEmployeeByCompanyNum(int com) => One("WHERE e.EmpNumCompany = @p0", com);

        public EmployeeInfo GetEmployeeByPIN(string pin) => One("WHERE e.tCodePIN = @p0 AND e.tCodePIN <> ''", pin);

        /// <summary>Employee <paramref name="usr"/> with its slot in the panel (iEmpSlot 0: it has none).</summary>
        public EmployeeInfo GetUserByPanel(int usr, int pnl) => First(WithTZReaders(Select(SlotCol, "WHERE e.ID = @p1", pnl, usr), pnl));

        /// <summary>The employees download <paramref name="dwn"/> lists, with their slots in the panel.</summary>
        public IEnumerable<EmployeeInfo> GetEmployeesByDownloadId(int dwn, int pnl) =>
            WithTZReaders(Select(SlotCol, "WHERE e.ID IN (" + CardsDB.IdList(CardsDB.Instance.DownloadIds(dwn)) + ") ORDER BY e.ID", pnl), pnl);

        public EmployeeInfo[] GetEmployeesByDep(int dep) => Select("", "WHERE e.IdDepartment = @p0 ORDER BY e.ID", dep);

        public EmployeeInfo[] GetEmployeesColor() => Select("", "WHERE e.cColor <> 0 ORDER BY e.ID");

        /// <summary>
        /// The employees that match the criteria given (text not empty, number above 0), all of them or any of them
        /// (<paramref name="byand"/>), among users, visitors or both. Names and identification number match in part.
        /// </summary>
        public EmployeeInfo[] GetEmployeesByFilter(string firstname, string lastname, int usernumber, ulong cardnumber, string pincode,
            int accessgroup, int reader, bool byand, string iden, int cardandcard, int carpark, eUserFilter UserFilter)
        {
            var terms = new List<string>();
            var args = new List<object>();
            void Add(bool given, string sql, object value)
            {
                if (!given) return;
                terms.Add(sql.Replace("@p", "@p" + args.Count));
                args.Add(value);
            }
            Add(!string.IsNullOrEmpty(firstname), "e.tFirstName LIKE @p", "%" + firstname + "%");
            Add(!string.IsNullOrEmpty(lastname), "e.tLastName LIKE @p", "%" + lastname + "%");
            Add(usernumber > 0, "e.EmpNumCompany = @p", usernumber);
            Add(cardnumber > 0, "e.ID IN (SELECT IdEmpNum FROM Cards WHERE iCardCode = @p)", cardnumber);
            Add(!string.IsNullOrEmpty(pincode), "e.tCodePIN = @p", pincode);
            Add(accessgroup > 0, "e.IdAccGrp = @p", accessgroup);
            Add(reader > 0, "e.IdAccGrp IN (SELECT IdAccGrp FROM AccReaderTZ WHERE IdReader = @p)", reader);
            Add(!string.IsNullOrEmpty(iden), "e.tIdNumber LIKE @p", "%" + iden + "%");
            Add(cardandcard > 0, "e.wCardAndCardGroup = @p", cardandcard);
            Add(carpark > 0, "e.IdCarParkingGroup = @p", carpark);
            string where = terms.Count == 0 ? "1" : "(" + string.Join(byand ? " AND " : " OR ", terms) + ")";
            if (UserFilter != eUserFilter.All)
            {
                where += " AND e.IdDepartment " + (UserFilter == eUserFilter.Visitors ? "=" : "<>") + " @p" + args.Count;
                args.Add(DepartmentInfo.VisitorsId);
            }
            return Select("", "WHERE " + where + " ORDER BY e.ID", args.ToArray());
        }

        public int GetEmployeesByAccessGroup(int agID) => Count("IdAccGrp", agID);

        public int GetEmployeesByCarParkingGroup(int agID) => Count("IdCarParkingGroup", agID);

        public int GetEmployeesByCardAndCardGroup(int agID) => Count("wCardAndCardGroup", agID);

        /// <summary>Whether <paramref name="com"/> is a company number (above 0) that no employee has.</summary>
        public bool IsFreeEmpCompany(int com) => com > 0 && Count("EmpNumCompany", com) == 0;

        /// <summary>The number after the highest company number.</summary>
        public int GetFreeEmpCompany() => ScalarInt("SELECT IFNULL(MAX(EmpNumCompany), 0) + 1 FROM Employees");

        /// <summary>The lowest free company number (it may fill a gap).</summary>
        public int GetFreeEmpCompanySecond() => GetMinEmpCompanyFree(1);

        /// <summary>The lowest free company number from <paramref name="start"/> (at least 1) on.</summary>
        public int GetMinEmpCompanyFree(int start) =>
            ScalarInt("SELECT MIN(n) FROM (SELECT @p0 AS n UNION SELECT EmpNumCompany + 1 FROM Employees WHERE EmpNumCompany >= @p0) " +
                      "WHERE n NOT IN (SELECT EmpNumCompany FROM Employees WHERE EmpNumCompany IS NOT NULL)", Math.Max(start, 1));

        public bool EmpNumRangeExist(long from, long to) =>
            ScalarInt("SELECT COUNT(*) FROM Employees WHERE EmpNumCompany BETWEEN @p0 AND @p1", Math.Min(from, to), Math.Max(from, to)) > 0;

        /// <summary>Whether an employee's PIN code, read as a number, lies in the range.</summary>
        public bool PinCodeRangeExist(long from, long to) =>
            ScalarInt("SELECT COUNT(*) FROM Employees WHERE tCodePIN <> '' AND CAST(tCodePIN AS INTEGER) BETWEEN @p0 AND @p1", Math.Min(from, to), Math.Max(from, to)) > 0;

        /// <summary>Whether <paramref name="date"/> (yyyyMMdd) is a real day that a panel's user record can hold: years 2000 to 2099.</summary>
        public bool IsValidDate(int date) =>
            DateTime.TryParseExact(date.ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day) &&
            day.Year >= 2000 && day.Year <= 2099;

        public int InsertEmployee(EmployeeInfo info)
        {
            Prepare(info);
            InsertEntity(TableName, info);
            if (bExternalFiles && info.arrPicture != null) UpdateEmployeePictureById(info.ID, info.arrPicture);
            SaveCards(info);
            return info.ID;
        }

        public void UpdateEmployee(EmployeeInfo info)
        {
            Prepare(info);
            FieldInfo[] fields = Saved.Where(f => f.Name != "ID").ToArray();
            Execute("UPDATE Employees SET " + string.Join(", ", fields.Select((f, i) => f.Name + " = @p" + i)) + " WHERE ID = @p" + fields.Length,
                    fields.Select(f => f.GetValue(info)).Concat(new object[] { info.ID }).ToArray());
            if (info.arrPicture != null) UpdateEmployeePictureById(info.ID, info.arrPicture);
            SaveCards(info);
        }

        /// <summary>Inserts the employees, in access group <paramref name="accgrp"/> when above 0; returns their IDs.</summary>
        public int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp)
        {
            foreach (EmployeeInfo e in employees)
            {
                if (accgrp > 0) e.UserAccGrp = new AccGrpInfo { ID = accgrp };
                InsertEmployee(e);
            }
            return employees.Select(e => e.ID).ToArray();
        }

        /// <summary>Deletes the employee, its user-field values and counters; its cards become free.</summary>
        public void DeleteEmployee(int id)
        {
            DeleteEntity(TableName, id);
            Execute("UPDATE Cards SET IdEmpNum = 0 WHERE IdEmpNum = @p0", id);
            Execute("DELETE FROM EmployeeUserField WHERE IdUser = @p0", id);
            UserStatusDB.Instance.DeleteUserStatusByUser(id);
            if (bExternalFiles) UpdateEmployeePictureById(id, null);
        }

        /// <summary>
        /// Imports employees with their departments, access groups, card-and-card groups and cards, all with the IDs of their
        /// source. A department or group is matched by name, an employee by company number (and updated), a card by its codes
        /// (and left as it is); the others are inserted. References move to the IDs here (0 for what the import lacks).
        /// </summary>
        public bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups,
                                   List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard)
        {
            Dictionary<int, int> deps = ImportByName(lstDepartments, "Department"), groups = ImportByName(lstAccessGroups, "AccGrp"),
                                 cardCards = ImportByName(lstCardCard, "UserCardAndCardGroup"), emps = new Dictionary<int, int>();
            foreach (EmployeeInfo e in lstEmployees ?? new List<EmployeeInfo>())
            {
                int source = e.ID;
                e.IdDepartment = Map(deps, e.UserDepartment?.ID ?? e.IdDepartment);
                e.IdAccGrp = Map(groups, e.UserAccGrp?.ID ?? e.IdAccGrp);
                e.wCardAndCardGroup = (byte)Map(cardCards, e.wCardAndCardGroup);
                e.UserDepartment = null;
                e.UserAccGrp = null;
                e.UserCards = null;
                e.ID = e.EmpNumCompany > 0 ? ScalarInt("SELECT ID FROM Employees WHERE EmpNumCompany = @p0", e.EmpNumCompany) : 0;
                if (e.ID > 0) UpdateEmployee(e); else InsertEmployee(e);
                emps[source] = e.ID;
            }
            foreach (CardInfo c in lstCardInfo ?? new List<CardInfo>())
            {
                if (CardsDB.Instance.CardExist(c.iCardCode, c.iSiteCode)) continue;
                c.ID = 0;
                c.IdEmpNum = Map(emps, c.IdEmpNum);
                CardsDB.Instance.InsertCard(c);
            }
            return true;
        }

        /// <summary>The employees to export: numbers, names, department, PIN, valid dates and card codes.</summary>
        public DataSet GetEmployeesDSForExport() => Export("");

        /// <summary>Writes the visitors as <see cref="GetEmployeesDSForExport"/> has them to a CSV file.</summary>
        public void ExportVisitors(string path)
        {
            DataTable table = Export("WHERE e.IdDepartment = @p0", DepartmentInfo.VisitorsId).Tables[0];
            var csv = new StringBuilder().AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows) csv.AppendLine(string.Join(",", row.ItemArray.Select(CsvField)));
            File.WriteAllText(path, csv.ToString());
        }

        public byte[] GetEmployeePictureByID(int UserId)
        {
            if (!bExternalFiles) return Scalar("SELECT arrPicture FROM Employees WHERE ID = @p0", UserId) as byte[];
            string file = PhotoFile(UserId);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>Stores the picture (null removes it), in the Photos folder when <see cref="bExternalFiles"/>.</summary>
        public void UpdateEmployeePictureById(int UserId, byte[] bytePic)
        {
            if (bExternalFiles)
            {
                string file = PhotoFile(UserId);
                if (bytePic != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, bytePic);
                }
                else if (File.Exists(file))
                {
                    File.Delete(file);
                }
                bytePic = null;
            }
            Execute("UPDATE Employees SET arrPicture = @p0 WHERE ID = @p1", bytePic, UserId);
        }

        /// <summary>Writes every picture the table holds to the Photos folder.</summary>
        public bool ExportPhotos()
        {
            foreach (EmployeeInfo e in Query<EmployeeInfo>("SELECT ID, arrPicture FROM Employees WHERE arrPicture IS NOT NULL"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PhotoFile(e.ID)));
                File.WriteAllBytes(PhotoFile(e.ID), e.arrPicture);
            }
            return true;
        }

        private string PhotoFile(int id) =>
            Path.Combine(Path.GetDirectoryName(Path.GetFullPath(new SqliteConnectionStringBuilder(ConnectionString).DataSource)), "Photos", id + ".jpg");

        private EmployeeInfo[] Select(string slotCol, string rest, params object[] args) =>
            Fill(Query<EmployeeInfo>("SELECT " + Cols + slotCol + " FROM Employees e " + rest, args));

        private EmployeeInfo One(string where, params object[] args) => First(Select("", where, args));

        /// <summary>The first employee, or an empty one (ID 0) with empty department, group and cards.</summary>
        private EmployeeInfo First(EmployeeInfo[] emps) => emps.Length > 0 ? emps[0] : Fill(new[] { new EmployeeInfo() })[0];

        private EmployeeInfo[] Fill(EmployeeInfo[] emps)
        {
            string ids = CardsDB.IdList(emps.Where(e => e.ID > 0).Select(e => e.ID));
            ILookup<int, CardInfo> cards = Query<CardInfo>("SELECT * FROM Cards WHERE IdEmpNum IN (" + ids + ") ORDER BY ID").ToLookup(c => c.IdEmpNum);
            ILookup<int, UserStatusInfo> statuses = Query<UserStatusInfo>("SELECT * FROM UserStatus WHERE IdEmp IN (" + ids + ") ORDER BY ID").ToLookup(s => s.IdEmp);
            Dictionary<int, string> deps = DepartmentDB.Instance.GetEntitys<DepartmentInfo>().ToDictionary(d => d.ID, d => d.tDesc);
            Dictionary<int, string> groups = AccGrpDB.Instance.GetEntitys<AccGrpInfo>().ToDictionary(g => g.ID, g => g.tDesc);
            foreach (EmployeeInfo e in emps)
            {
                e.UserDepartment = new DepartmentInfo { ID = e.IdDepartment, tDesc = deps.TryGetValue(e.IdDepartment, out string dep) ? dep : null };
                e.UserAccGrp = new AccGrpInfo { ID = e.IdAccGrp, tDesc = groups.TryGetValue(e.IdAccGrp, out string grp) ? grp : null };
                e.UserCards = cards[e.ID].ToArray();
                e.Counters = new Dictionary<int, int>();
                foreach (UserStatusInfo s in statuses[e.ID]) e.Counters[s.PanelId] = s.iCounter;
            }
            return emps;
        }

        /// <summary>
        /// IdTZReader for panel <paramref name="pnl"/>: per reader of the panel (by wReader), the time zone in which the
        /// employee's access group may pass it, numbered as the panels number them (ID less one; 0 Never).
        /// </summary>
        private static EmployeeInfo[] WithTZReaders(EmployeeInfo[] emps, int pnl)
        {
            ReaderInfo[] readers = ReaderDB.Instance.GetReadersByPanel(pnl);
            Dictionary<int, byte[]> byGroup = emps.Select(e => e.IdAccGrp).Distinct().ToDictionary(g => g,
                g => readers.Select(r => (byte)Math.Max(AccReaderTZDB.Instance.GetReadresTZNumByAccessGroupReader(g, r.ID) - 1, 0)).ToArray());
            foreach (EmployeeInfo e in emps)
                e.IdTZReader = (byte[])byGroup[e.IdAccGrp].Clone();
            return emps;
        }

        /// <summary>Takes the department and access group from the nested entities, and names the employee when it has no description.</summary>
        private static void Prepare(EmployeeInfo info)
        {
            if (info.UserDepartment != null) info.IdDepartment = info.UserDepartment.ID;
            if (info.UserAccGrp != null) info.IdAccGrp = info.UserAccGrp.ID;
            if (string.IsNullOrEmpty(info.tDesc)) info.tDesc = (info.tLastName + " " + info.tFirstName).Trim();
        }

        /// <summary>When the employee lists its cards, makes them the cards it holds (inserting the new ones).</summary>
        private void SaveCards(EmployeeInfo info)
        {
            if (info.UserCards == null) return;
            Execute("UPDATE Cards SET IdEmpNum = 0 WHERE IdEmpNum = @p0", info.ID);
            foreach (CardInfo c in info.UserCards)
            {
                c.IdEmpNum = info.ID;
                if (c.ID > 0) Execute("UPDATE Cards SET IdEmpNum = @p0 WHERE ID = @p1", info.ID, c.ID);
                else CardsDB.Instance.InsertCard(c);
            }
        }

        private int Count(string column, int id) => ScalarInt("SELECT COUNT(*) FROM Employees WHERE " + column + " = @p0", id);

        private Dictionary<int, int> ImportByName<TInfo>(IEnumerable<TInfo> infos, string table) where TInfo : BaseEntityInfo
        {
            var map = new Dictionary<int, int>();
            foreach (TInfo info in infos ?? Enumerable.Empty<TInfo>())
            {
                int source = info.ID;
                info.ID = ScalarInt("SELECT ID FROM " + table + " WHERE tDesc = @p0", info.tDesc);
                map[source] = info.ID > 0 ? info.ID : InsertEntity(table, info);
            }
            return map;
        }

        private static int Map(Dictionary<int, int> map, int id) => map.TryGetValue(id, out int to) ? to : 0;

        private DataSet Export(string where, params object[] args) => QueryDataSet("Employees",
            "SELECT e.ID, e.EmpNumCompany, e.tFirstName, e.tLastName, e.tIdNumber, d.tDesc AS tDepartment, e.tCodePIN, e.bValidDate, e.dtStartDate, e.dtStopDate, " +
            "(SELECT GROUP_CONCAT(c.iCardCode) FROM Cards c WHERE c.IdEmpNum = e.ID) AS tCards FROM Employees e LEFT JOIN Department d ON d.ID = e.IdDepartment " +
            where + " ORDER BY e.ID", args);

        private static string CsvField(object value)
        {
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }
    }
}
