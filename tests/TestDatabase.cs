using System;
using System.IO;
using Brarenix.Musketeer.Server.ACDAL;

namespace Brarenix.Musketeer.Server.Tests
{
    /// <summary>A new SQLite database with the server's schema in a folder of its own, set as the data layer's database.</summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Folder { get; private set; }
        public string ConnectionString { get; private set; }

        /// <param name="start">start the database as the server does (DB.Instance.InitDB on this folder) instead of only creating the schema</param>
        public TestDatabase(bool start = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "musketeer-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // In the start path the server opens its own file in Folder; this string is only set
            // and used when the schema is created directly.
            ConnectionString = "Data Source=" + Path.Combine(Folder, "AxTrax1.sqlite") + ";Version=3;";
            if (start)
            {
                // The start path returns before BaseDB.MyConnectionString is set; InitDB on
                // DataFolder makes the connection instead.
                DB.DataFolder = Folder;
                DB.Instance.InitDB();
                Xunit.Assert.True(DB.Instance.Started, "the database starts");
                return;
            }
            // This connection string is static and shared, which is why tests using it must stay
            // in the "database" collection.
            BaseDB.MyConnectionString = ConnectionString;
            BaseDB.CreateSchema(ConnectionString);
        }

        public void Dispose()
        {
            // Only IOException is ignored here. Other failures to delete still fail the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>Tests that share the data layer's static connection string run one after another.</summary>
    [Xunit.CollectionDefinition("database")]
    public sealed class DatabaseCollection
    {
    }
}
