using System;
using System.Security.Cryptography;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Operators of the clients. The password is kept as "pbkdf2$iterations$salt$hash" (PBKDF2-SHA1, base64) and is never
    /// read back: the operators handed out carry no password. A new database has operator 1, "admin", password "admin".
    /// </summary>
    public sealed class OperatorsDB : BaseDB<OperatorsDB>
    {
        private const string Cols = "ID, tDesc, NULL AS tPassword";
        private const int Iterations = 10000;

        public OperatorInfo[] GetOperators() => Query<OperatorInfo>("SELECT " + Cols + " FROM Operators ORDER BY ID");

        public OperatorInfo GetOperatorById(int id) => QueryFirst<OperatorInfo>("SELECT " + Cols + " FROM Operators WHERE ID = @p0", id);

        public void DeleteOperator(int id) => DeleteEntity(TableName, id);

        public int InsertOperator(OperatorInfo info) => info.ID = InsertEntity(TableName, Stored(info, Hash(info.tPassword)));

        /// <summary>Updates the operator, and its password only when <paramref name="pass"/>.</summary>
        public void UpdateOperator(OperatorInfo info, bool pass) =>
            UpdateEntity(TableName, Stored(info, pass ? Hash(info.tPassword) : StoredHash(info.ID)));

        /// <summary>The operator <paramref name="id"/> when <paramref name="pass"/> is its password, otherwise null.</summary>
        public OperatorInfo CheckPassword(string pass, int id)
        {
            string[] parts = (StoredHash(id) ?? "").Split('$');
            if (parts.Length != 4 || parts[0] != "pbkdf2") return null;
            byte[] expected = Convert.FromBase64String(parts[3]);
            byte[] actual = Derive(pass, Convert.FromBase64String(parts[2]), int.Parse(parts[1]));
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++) diff |= expected[i] ^ actual[i];
            return diff == 0 ? GetOperatorById(id) : null;
        }

        private string StoredHash(int id) => Scalar("SELECT tPassword FROM Operators WHERE ID = @p0", id) as string;

        private static OperatorInfo Stored(OperatorInfo info, string hash) => new OperatorInfo { ID = info.ID, tDesc = info.tDesc, tPassword = hash };

        private static string Hash(string pass)
        {
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return "pbkdf2$" + Iterations + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Derive(pass, salt, Iterations));
        }

        private static byte[] Derive(string pass, byte[] salt, int iterations)
        {
            using (var kdf = new Rfc2898DeriveBytes(pass ?? "", salt, iterations)) return kdf.GetBytes(20);
        }
    }
}
