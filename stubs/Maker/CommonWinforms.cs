// Stand-in for the maker's desktop library Common.Winforms (not served by any registry): the
// shared PublicVariables the program sets and reads, and Converter.Encrypt/Decrypt, the reversible
// pair in which the TINH rows and the user lists keep passwords.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Winforms
{
    public static class PublicVariables
    {
        public static bool IsDesktop { get; set; } = true;
        public static string TheWebServiceACS { get; set; }
        public static string TheWebServiceCOS { get; set; }
        public static string TheUserName { get; set; }
        public static string ThePassword { get; set; }
        public static Guid UserId { get; set; }
    }

    public static class Converter
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Common.Winforms.Converter"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Key);

        /// <summary>Encrypted Base64 text of a value; empty stays empty.</summary>
        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>The value back from the text Encrypt gives.</summary>
        public static string Decrypt(string value)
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
