using System.Security.Cryptography;
using System.Text;

namespace DorbeVex.Client.Library.AppServices
{
    /// <summary>
    /// AES under a key and IV drawn from the key text, so a text always encrypts the same way under the same
    /// key (the server checks an encrypted password by encrypting its own copy). A null key is the product's.
    /// </summary>
    public class CryptoService
    {
        private const string DefaultKey = "DorbeVex.Client.Library.CryptoService";
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public CryptoService(string key)
        {
            using (var sha = SHA256.Create())
            using (var md5 = MD5.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? DefaultKey));
                _iv = md5.ComputeHash(_key);
            }
        }

        public ICryptoTransform CreateEncryptor()
        {
            using (var aes = Aes.Create())
            {
                return aes.CreateEncryptor(_key, _iv);
            }
        }

        public string EncryptString(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (ICryptoTransform encryptor = CreateEncryptor())
            {
                return System.Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
