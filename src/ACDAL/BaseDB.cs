using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brarenix.Musketeer.Shared.ACEntities;
using Mono.Data.Sqlite;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Base of the data layer: the connection strings of the server's database and of the master database that
    /// creates, copies and drops databases (SQLite files in the server's data folder), and the plain SQL helpers the
    /// table classes use. Parameters are written @p0, @p1, ... in the order of the arguments. An entity is stored
    /// in the columns named as its public fields of simple types (numbers, enums, bool, string, DateTime, TimeSpan as
    /// ticks, byte[]); its other fields (lists, nested entities) belong to other tables.
    /// </summary>
    public abstract class BaseDB : MarshalByRefObject
    {
        public static string MyConnectionString { get; set; }

        public static string MasterConnectionString { get; set; }

        /// <summary>A table class handed to the clients over remoting lives as long as the server.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Connection string this table class works on.</summary>
        protected virtual string ConnectionString
        {
            get { return MyConnectionString; }
        }

        /// <summary>
        /// A connection to the database of the connection string that stays out of any ambient System.Transactions
        /// transaction (Mono's WCF host leaves one on the thread that opened it, which would swallow every write).
        /// </summary>
        internal static SqliteConnection Connect(string connectionString)
        {
            return new SqliteConnection(connectionString.TrimEnd(';') + ";Enlist=False");
        }

        protected SqliteConnection Open()
        {
            var con = Connect(ConnectionString);
            con.Open();
            return con;
        }

        internal static SqliteCommand Command(SqliteConnection con, string sql, object[] args)
        {
            var cmd = new SqliteCommand(sql, con);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
            }
            return cmd;
        }

        protected int Execute(string sql, params object[] args)
        {
            using (var con = Open())
            using (var cmd = Command(con, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        protected object Scalar(string sql, params object[] args)
        {
            using (var con = Open())
            using (var cmd = Command(con, sql, args))
            {
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        protected int ScalarInt(string sql, params object[] args)
        {
            object o = Scalar(sql, args);
            return o == null ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        protected TInfo[] Query<TInfo>(string sql, params object[] args)
        {
            using (var con = Open())
            using (var cmd = Command(con, sql, args))
            using (var rdr = cmd.ExecuteReader())
            {
                var list = new List<TInfo>();
                while (rdr.Read())
                {
                    list.Add(Read<TInfo>(rdr));
                }
                return list.ToArray();
            }
        }

        /// <summary>The first row of the query, or a new entity (ID 0) when there is none.</summary>
        protected TInfo QueryFirst<TInfo>(string sql, params object[] args) where TInfo : new()
        {
            TInfo[] rows = Query<TInfo>(sql, args);
            return rows.Length > 0 ? rows[0] : new TInfo();
        }

        protected DataSet QueryDataSet(string name, string sql, params object[] args)
        {
            using (var con = Open())
            using (var cmd = Command(con, sql, args))
            using (var da = new SqliteDataAdapter(cmd))
            {
                var ds = new DataSet(name);
                da.Fill(ds, name);
                return ds;
            }
        }

        /// <summary>The text of the schema file (ACDAL/Schema.sql, embedded).</summary>
        internal static string Schema()
        {
            using (var s = typeof(BaseDB).Assembly.GetManifestResourceStream("Brarenix.Musketeer.Server.ACDAL.Schema.sql"))
            using (var r = new System.IO.StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }

        /// <summary>Creates the tables of the schema file in the database of the connection string.</summary>
        public static void CreateSchema(string connectionString)
        {
            string sql = Schema();
            using (var con = Connect(connectionString))
            {
                con.Open();
                using (var tr = con.BeginTransaction())
                {
                    using (var cmd = new SqliteCommand(sql, con, tr))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>Inserts the entity in the table; an ID of 0 or less takes the next free one. Returns the ID.</summary>
        protected int InsertEntity(string table, BaseEntityInfo info)
        {
            if (info.ID <= 0)
            {
                info.ID = ScalarInt("SELECT IFNULL(MAX(ID), 0) + 1 FROM " + table);
            }
            FieldInfo[] fields = Columns(info.GetType());
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", fields.Select(f => f.Name)) + ") VALUES (" +
                         string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
            Execute(sql, fields.Select(f => f.GetValue(info)).ToArray());
            return info.ID;
        }

        protected int UpdateEntity(string table, BaseEntityInfo info)
        {
            FieldInfo[] fields = Columns(info.GetType()).Where(f => f.Name != "ID").ToArray();
            string sql = "UPDATE " + table + " SET " + string.Join(", ", fields.Select((f, i) => f.Name + " = @p" + i)) +
                         " WHERE ID = @p" + fields.Length;
            return Execute(sql, fields.Select(f => f.GetValue(info)).Concat(new object[] { info.ID }).ToArray());
        }

        protected int DeleteEntity(string table, int id)
        {
            return Execute("DELETE FROM " + table + " WHERE ID = @p0", id);
        }

        /// <summary>The fields of an entity type that are columns.</summary>
        internal static FieldInfo[] Columns(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                       .Where(f => IsColumnType(f.FieldType))
                       .OrderBy(f => f.Name == "ID" ? 0 : 1)
                       .ToArray();
        }

        private static bool IsColumnType(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime) || t == typeof(TimeSpan) ||
                   t == typeof(decimal) || t == typeof(byte[]);
        }

        /// <summary>A row as an entity, or its first column as a value of a simple type.</summary>
        private static TInfo Read<TInfo>(IDataRecord rdr)
        {
            Type type = typeof(TInfo);
            if (IsColumnType(type))
            {
                return (TInfo)FromDb(rdr.GetValue(0), type);
            }
            object o = Activator.CreateInstance(type);
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                FieldInfo f = type.GetField(rdr.GetName(i), BindingFlags.Public | BindingFlags.Instance);
                if (f != null && IsColumnType(f.FieldType))
                {
                    f.SetValue(o, FromDb(rdr.GetValue(i), f.FieldType));
                }
            }
            return (TInfo)o;
        }

        internal static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Enum) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is TimeSpan) return ((TimeSpan)v).Ticks;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return v;
        }

        internal static object FromDb(object v, Type t)
        {
            if (v == null || v == DBNull.Value)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(bool)) return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
            if (t == typeof(TimeSpan)) return new TimeSpan(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(DateTime))
            {
                return v is DateTime ? v : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            if (t == typeof(byte[]) || t == typeof(string) && v is string) return v;
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Base of each table class: the singleton, and the generic members every table has. The table is named as the
    /// class without its "DB" ending unless the class says otherwise.
    /// </summary>
    public abstract class BaseDB<T> : BaseDB where T : BaseDB<T>, new()
    {
        private static readonly T instance = new T();

        public static T Instance
        {
            get { return instance; }
        }

        protected virtual string TableName
        {
            get { return typeof(T).Name.Substring(0, typeof(T).Name.Length - 2); }
        }

        public TInfo[] GetEntitys<TInfo>() where TInfo : BaseEntityInfo, new()
        {
            return Query<TInfo>("SELECT * FROM " + TableName + " ORDER BY ID");
        }

        public TInfo GetEntityById<TInfo>(int id) where TInfo : BaseEntityInfo, new()
        {
            return QueryFirst<TInfo>("SELECT * FROM " + TableName + " WHERE ID = @p0", id);
        }

        public int GetEntityCount()
        {
            return ScalarInt("SELECT COUNT(*) FROM " + TableName);
        }

        /// <summary>The lowest ID above 0 that no row of the table holds.</summary>
        public int GetFreeID()
        {
            return ScalarInt("SELECT IFNULL(MIN(ID + 1), 1) FROM (SELECT 0 AS ID UNION SELECT ID FROM " + TableName +
                             ") WHERE ID + 1 NOT IN (SELECT ID FROM " + TableName + ")");
        }

        /// <summary>
        /// Condition on the LinksPanel rows that name an entity of this table as their source, the entity's ID being @p0;
        /// null for a table whose entities are no link source.
        /// </summary>
        protected virtual string AlarmLinkCondition
        {
            get { return null; }
        }

        /// <summary>Whether a panel link that raises an alarm has the entity as its source.</summary>
        public bool HasAlarms(long id)
        {
            return AlarmLinkCondition != null &&
                   ScalarInt("SELECT COUNT(*) FROM LinksPanel WHERE bAlarm = 1 AND (" + AlarmLinkCondition + ")", id) > 0;
        }
    }
}
