using System.Security.Cryptography;
using System.Text;

namespace DorbeVex.Client.Library.AppServices
{
    /// <summary>
    /// AES with a 256-bit key and an IV both made from the given key text.
    /// </summary>
    public class CryptoService
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public CryptoService(string key)
        {
            byte[] text = Encoding.UTF8.GetBytes(key ?? string.Empty);
            using (var sha = SHA256.Create())
                this.key = sha.ComputeHash(text);
            using (var md5 = MD5.Create())
                iv = md5.ComputeHash(text);
        }

        public ICryptoTransform CreateEncryptor()
        {
            return new RijndaelManaged().CreateEncryptor(key, iv);
        }
    }
}
