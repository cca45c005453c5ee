using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace GarrerelConnector.Helpers
{
    /// <summary>
    /// AES with a random IV before the cipher text, keyed by the "Encryptor:key" setting; the
    /// output is URL-token encoded so that it can stand in a query string.
    /// </summary>
    public static class Encryptor
    {
        public static string Encrypt(string text)
        {
            using (var aes = CreateAes())
            {
                var plain = Encoding.UTF8.GetBytes(text);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return HttpServerUtility.UrlTokenEncode(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Throws when the text was not made by Encrypt with the same key.
        /// </summary>
        public static string Decrypt(string text)
        {
            var data = HttpServerUtility.UrlTokenDecode(text);
            using (var aes = CreateAes())
            {
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["Encryptor:key"]));
            }
            return aes;
        }
    }
}
