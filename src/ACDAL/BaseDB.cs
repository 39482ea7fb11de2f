namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Base of the data layer: the connection strings of the server's database and of the master database
    /// that creates, copies and drops databases (SQLite files in the server's data folder).
    /// </summary>
    public abstract class BaseDB
    {
        public static string MyConnectionString { get; set; }

        public static string MasterConnectionString { get; set; }
    }
}
