// Stand-in for the maker's database library FendavexDatabases (also named MedilinkDatabases; not
// served by any registry): Database.EnCode/DeCode (a reversible, deterministic encoding of
// passwords and saved settings), new Database(connectionString), ConnectionString and Schema.
// An empty connection string means the appSettings key DatabaseConnectionString; Schema is the
// appSettings key DatabaseSchema.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace FendavexDatabases
{
    public class Database
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("FendavexDatabases.Database"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Key);

        public Database(string connectionString)
        {
            ConnectionString = string.IsNullOrEmpty(connectionString) ? ConfigurationManager.AppSettings["DatabaseConnectionString"] ?? "" : connectionString;
        }

        public string ConnectionString { get; set; }

        public static string Schema => ConfigurationManager.AppSettings["DatabaseSchema"] ?? "";

        /// <summary>The stored form of a value: the same text always gives the same form; empty stays empty.</summary>
        public static string EnCode(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>The value back from the form EnCode gives.</summary>
        public static string DeCode(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            {
                var bytes = Convert.FromBase64String(value);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
