using System;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Mono.Data.Sqlite;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// The TimeKeeper database (AxTraxNGTimeKeeper at TimeKeeperConnectionString), absent until ImportToTimeKeeper makes
    /// it from the server's schema. The server copies into its TK tables the users (keyed by company number), the cards
    /// (with their holder's company number), access groups, departments, panels, readers and access events; TimeKeeper logs
    /// its own changes in its TimeKeeper table, which the server applies to its database and takes once. Reads and writes
    /// of a database that does not exist do nothing and never create it.
    /// </summary>
    public sealed class TimeKeeperDB : BaseDB<TimeKeeperDB>
    {
        /// <summary>A change TimeKeeper logged (TimeKeeper.eChange); its IdEntity is the user's company number or the card's ID.</summary>
        internal enum eTKChange
        {
            EmployeeAddEdit = 1,
            EmployeeDelete = 2,
            CardAddEdit = 3,
            CardDelete = 4,
            CardDetach = 5,
        }

        private static readonly string[] TKTables = { "TimeKeeper", "TKUser", "TKCard", "TKAccGrp", "TKDepartment", "TKPanel", "TKReader", "TKEvent" };
        private static readonly MainDB Main = new MainDB();

        public static string TimeKeeperConnectionString { get; set; }

        protected override string ConnectionString
        {
            get { return TimeKeeperConnectionString; }
        }

        public bool IsTimeKeeperDBExists()
        {
            string file = FileOf(TimeKeeperConnectionString);
            return !string.IsNullOrEmpty(file) && File.Exists(file);
        }

        /// <summary>Whether the TimeKeeper database exists and is one to synchronise with: an SQLite database with the TimeKeeper tables.</summary>
        public bool IsTimeKeeperDBValid()
        {
            if (!IsTimeKeeperDBExists())
            {
                return false;
            }
            try
            {
                return ScalarInt("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN ('" + string.Join("', '", TKTables) + "')") ==
                       TKTables.Length;
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the TimeKeeper database when it does not exist (or is an empty file) and copies into it the server's users, cards,
        /// access groups, departments, panels and readers; false when there is no TimeKeeper database to name or the file is no TimeKeeper database.
        /// </summary>
        public bool ImportToTimeKeeper()
        {
            if (string.IsNullOrEmpty(FileOf(TimeKeeperConnectionString)) || string.IsNullOrEmpty(FileOf(MyConnectionString)))
            {
                return false;
            }
            if (!IsTimeKeeperDBExists() || new FileInfo(FileOf(TimeKeeperConnectionString)).Length == 0)
            {
                CreateSchema(TimeKeeperConnectionString);
            }
            else if (!IsTimeKeeperDBValid())
            {
                return false;
            }
            WithMain(con =>
            {
                Run(con, "DELETE FROM TKUser; DELETE FROM TKCard; DELETE FROM TKAccGrp; DELETE FROM TKDepartment; DELETE FROM TKPanel; DELETE FROM TKReader");
                CopyUsers(con, "1 = 1");
                CopyCards(con, "1 = 1");
                CopyNamed(con, "TKAccGrp", "AccGrp");
                CopyNamed(con, "TKDepartment", "Department");
                CopyNamed(con, "TKPanel", "Panels");
                CopyNamed(con, "TKReader", "Reader");
            });
            return true;
        }

        /// <summary>Applies the users TimeKeeper added or edited (matched on company number) and returns them as the server now has them.</summary>
        public EmployeeInfo[] EmployeesAddEditByTK()
        {
            int last;
            int[] nums = Pending(eTKChange.EmployeeAddEdit, out last);
            Take(eTKChange.EmployeeAddEdit, last, nums, (con, num) =>
                Upsert(con, "Employees", "EmpNumCompany", num, "TKUser", "tDesc", "tDesc", "tFirstName", "tFirstName", "tLastName", "tLastName",
                       "IdDepartment", "IdDepartment"));
            return Main.Get<EmployeeInfo>("Employees", "EmpNumCompany", nums);
        }

        /// <summary>Deletes the users TimeKeeper deleted as the server deletes a user (EmployeesDB.DeleteEmployee) and returns them as they were.</summary>
        public EmployeeInfo[] EmployeesDeleteByTK()
        {
            int last;
            int[] nums = Pending(eTKChange.EmployeeDelete, out last);
            EmployeeInfo[] deleted = Main.Get<EmployeeInfo>("Employees", "EmpNumCompany", nums);
            foreach (EmployeeInfo employee in deleted)
            {
                EmployeesDB.Instance.DeleteEmployee(employee.ID);
            }
            Take(eTKChange.EmployeeDelete, last, new int[0], null);
            return deleted;
        }

        /// <summary>Applies the cards TimeKeeper added or edited (the holder found by company number) and returns them as the server now has them.</summary>
        public CardInfo[] CardsAddEditByTK()
        {
            int last;
            int[] ids = Pending(eTKChange.CardAddEdit, out last);
            Take(eTKChange.CardAddEdit, last, ids, (con, id) =>
                Upsert(con, "Cards", "ID", id, "TKCard", "tDesc", "tDesc", "iCardCode", "iCardCode", "iSiteCode", "iSiteCode", "eCardType", "eCardType",
                       "IdEmpNum", "IFNULL((SELECT e.ID FROM ax.Employees e WHERE e.EmpNumCompany = t.IdEmpNum AND t.IdEmpNum > 0), 0)"));
            return Main.Get<CardInfo>("Cards", "ID", ids);
        }

        /// <summary>Deletes the cards TimeKeeper deleted and returns them as they were.</summary>
        public CardInfo[] CardsDeleteByTK()
        {
            int last;
            int[] ids = Pending(eTKChange.CardDelete, out last);
            CardInfo[] deleted = Main.Get<CardInfo>("Cards", "ID", ids);
            Take(eTKChange.CardDelete, last, ids, (con, id) => Run(con, "DELETE FROM ax.Cards WHERE ID = @p0", id));
            return deleted;
        }

        /// <summary>Leaves without holder the cards TimeKeeper detached and returns them.</summary>
        public CardInfo[] CardsDetachFromUserByTK()
        {
            int last;
            int[] ids = Pending(eTKChange.CardDetach, out last);
            Take(eTKChange.CardDetach, last, ids, (con, id) => Run(con, "UPDATE ax.Cards SET IdEmpNum = 0 WHERE ID = @p0", id));
            return Main.Get<CardInfo>("Cards", "ID", ids);
        }

        public int InsertAccGrp(BaseEntityInfo info)
        {
            return Put("TKAccGrp", info);
        }

        public void UpdateAccGrp(BaseEntityInfo info)
        {
            Put("TKAccGrp", info);
        }

        public void DeleteAccGrp(int id)
        {
            Remove("TKAccGrp", id);
        }

        public int InsertDepartment(BaseEntityInfo info)
        {
            return Put("TKDepartment", info);
        }

        public void UpdateDepartment(BaseEntityInfo info)
        {
            Put("TKDepartment", info);
        }

        public void DeleteDepartment(int id)
        {
            Remove("TKDepartment", id);
        }

        public void InsertPanel(BasePanelInfo info)
        {
            Put("TKPanel", info);
        }

        public void UpdatePanel(BasePanelInfo info)
        {
            Put("TKPanel", info);
        }

        public void DeletePanel(int id)
        {
            Remove("TKPanel", id);
        }

        public void InsertReader(ReaderInfo info)
        {
            Put("TKReader", info);
        }

        public void UpdateReader(ReaderInfo info)
        {
            Put("TKReader", info);
        }

        public void DeleteReader(int id)
        {
            Remove("TKReader", id);
        }

        /// <summary>Copies the user as the server stores it.</summary>
        public void InsertATUser(EmployeeInfo info)
        {
            if (IsTimeKeeperDBValid())
            {
                WithMain(con => CopyUsers(con, "ID = @p0", info.ID));
            }
        }

        public void UpdateATUser(EmployeeInfo info)
        {
            InsertATUser(info);
        }

        /// <summary>Deletes the user of that company number.</summary>
        public void DeleteATUser(int empNumCompany)
        {
            Remove("TKUser", empNumCompany);
        }

        /// <summary>Copies the card as the server stores it, with its holder's company number.</summary>
        public void InsertATCard(CardInfo info)
        {
            if (IsTimeKeeperDBValid())
            {
                WithMain(con => CopyCards(con, "c.ID = @p0", info.ID));
            }
        }

        public void UpdateATCard(CardInfo info)
        {
            InsertATCard(info);
        }

        public void DeleteATCard(int id)
        {
            Remove("TKCard", id);
        }

        /// <summary>Copies an access event with the company number of its user and the code of its card.</summary>
        public void InsertEvent(EventPanelInfo info, EmployeeInfo employee, CardInfo card)
        {
            if (IsTimeKeeperDBValid())
            {
                WithMain(con => Run(con, "INSERT OR REPLACE INTO TKEvent (ID, tDesc, dtEvent, IdReader, iEventType, EmpNumCompany, iCardCode) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, IFNULL((SELECT EmpNumCompany FROM ax.Employees WHERE ID = @p5), 0), @p6)",
                    info.ID, info.tDesc, info.dtEventReal, info.IdReader, info.iEventType, employee == null ? 0 : employee.ID,
                    card == null ? 0L : (long)card.iCardCode));
            }
        }

        private int Put(string table, BaseEntityInfo info)
        {
            if (!IsTimeKeeperDBValid())
            {
                return 0;
            }
            Execute("INSERT OR REPLACE INTO " + table + " (ID, tDesc) VALUES (@p0, @p1)", info.ID, info.tDesc);
            return info.ID;
        }

        private void Remove(string table, int id)
        {
            if (IsTimeKeeperDBValid())
            {
                Execute("DELETE FROM " + table + " WHERE ID = @p0", id);
            }
        }

        /// <summary>The entities of the changes of that kind not taken yet, up to the change <paramref name="last"/>.</summary>
        private int[] Pending(eTKChange kind, out int last)
        {
            last = 0;
            if (!IsTimeKeeperDBValid())
            {
                return new int[0];
            }
            last = ScalarInt("SELECT IFNULL(MAX(ID), 0) FROM TimeKeeper WHERE eChange = @p0 AND bTaken = 0", kind);
            return Query<int>("SELECT DISTINCT IdEntity FROM TimeKeeper WHERE eChange = @p0 AND bTaken = 0 AND ID <= @p1", kind, last);
        }

        /// <summary>Applies each entity's change to the server's database and marks the changes taken, in one transaction.</summary>
        private void Take(eTKChange kind, int last, int[] ids, Action<SqliteConnection, int> apply)
        {
            if (last == 0)
            {
                return;
            }
            WithMain(con =>
            {
                foreach (int id in ids)
                {
                    apply(con, id);
                }
                Run(con, "UPDATE TimeKeeper SET bTaken = 1 WHERE eChange = @p0 AND bTaken = 0 AND ID <= @p1", kind, last);
            });
        }

        /// <summary>Copies the TK row of that ID into the server's table row of that key (new when none); nothing when TimeKeeper has no such row.</summary>
        private static void Upsert(SqliteConnection con, string table, string key, int id, string tkTable, params string[] columnAndSource)
        {
            if (Int(con, "SELECT COUNT(*) FROM " + tkTable + " WHERE ID = @p0", id) == 0)
            {
                return;
            }
            if (Int(con, "SELECT COUNT(*) FROM ax." + table + " WHERE " + key + " = @p0", id) == 0)
            {
                Run(con, key == "ID" ? "INSERT INTO ax." + table + " (ID) VALUES (@p0)"
                                     : "INSERT INTO ax." + table + " (ID, " + key + ") VALUES ((SELECT IFNULL(MAX(ID), 0) + 1 FROM ax." + table + "), @p0)", id);
            }
            string[] sets = Enumerable.Range(0, columnAndSource.Length / 2)
                                      .Select(i => columnAndSource[2 * i] + " = (SELECT " + columnAndSource[2 * i + 1] + " FROM " + tkTable + " t WHERE t.ID = @p0)")
                                      .ToArray();
            Run(con, "UPDATE ax." + table + " SET " + string.Join(", ", sets) + " WHERE " + key + " = @p0", id);
        }

        /// <summary>Copies the users that have a company number (their TK ID) into TKUser.</summary>
        private static void CopyUsers(SqliteConnection con, string where, params object[] args)
        {
            Run(con, "INSERT OR REPLACE INTO TKUser (ID, tDesc, tFirstName, tLastName, IdDepartment) SELECT EmpNumCompany, tDesc, tFirstName, tLastName, " +
                "IdDepartment FROM ax.Employees WHERE EmpNumCompany > 0 AND " + where, args);
        }

        /// <summary>Copies the cards into TKCard with their holder's company number.</summary>
        private static void CopyCards(SqliteConnection con, string where, params object[] args)
        {
            Run(con, "INSERT OR REPLACE INTO TKCard (ID, tDesc, iCardCode, iSiteCode, eCardType, IdEmpNum) SELECT c.ID, c.tDesc, c.iCardCode, c.iSiteCode, " +
                "c.eCardType, IFNULL((SELECT e.EmpNumCompany FROM ax.Employees e WHERE e.ID = c.IdEmpNum), 0) FROM ax.Cards c WHERE " + where, args);
        }

        private static void CopyNamed(SqliteConnection con, string tkTable, string table)
        {
            Run(con, "INSERT OR REPLACE INTO " + tkTable + " (ID, tDesc) SELECT ID, tDesc FROM ax." + table);
        }

        /// <summary>Runs the work on the TimeKeeper database with the server's database attached as "ax", in one transaction.</summary>
        private void WithMain(Action<SqliteConnection> work)
        {
            using (var con = Open())
            {
                Run(con, "ATTACH DATABASE @p0 AS ax", FileOf(MyConnectionString));
                using (var tr = con.BeginTransaction())
                {
                    work(con);
                    tr.Commit();
                }
            }
        }

        private static int Run(SqliteConnection con, string sql, params object[] args)
        {
            using (var cmd = Command(con, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private static int Int(SqliteConnection con, string sql, params object[] args)
        {
            using (var cmd = Command(con, sql, args))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>The database file of a connection string, or null.</summary>
        internal static string FileOf(string connectionString)
        {
            try
            {
                return string.IsNullOrEmpty(connectionString) ? null : new SqliteConnectionStringBuilder(connectionString).DataSource;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The server's database, to read back what the changes did.</summary>
        private sealed class MainDB : BaseDB
        {
            internal T[] Get<T>(string table, string key, int[] ids) where T : new()
            {
                return ids.Length == 0 ? new T[0]
                                       : Query<T>("SELECT * FROM " + table + " WHERE " + key + " IN (" + string.Join(", ", ids) + ") ORDER BY ID");
            }
        }
    }
}
