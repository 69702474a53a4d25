using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Tools
{
    /// <summary>
    /// Encrypts and decrypts short texts with Triple DES under a 24-character key.
    /// </summary>
    public class Crypter
    {
        #region Private Fields

        private byte[] key;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the key (24 characters).
        /// </summary>
        public void Initialize(string key)
        {
            this.key = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>
        /// Encrypts the text; the result is Base64 with the random IV in front.
        /// </summary>
        public string Encrypt(string text)
        {
            using (var tripleDes = CreateAlgorithm())
            using (var stream = new MemoryStream())
            {
                tripleDes.GenerateIV();
                stream.Write(tripleDes.IV, 0, tripleDes.IV.Length);
                var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                var cipher = tripleDes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                stream.Write(cipher, 0, cipher.Length);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Decrypts a text made by Encrypt; an empty text stays empty.
        /// </summary>
        public string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            using (var tripleDes = CreateAlgorithm())
            {
                var data = Convert.FromBase64String(text);
                var ivLength = tripleDes.BlockSize / 8;
                tripleDes.IV = data[..ivLength];
                var plain = tripleDes.CreateDecryptor().TransformFinalBlock(data, ivLength, data.Length - ivLength);
                return Encoding.UTF8.GetString(plain);
            }
        }

        #endregion

        #region Private Methods

        private TripleDES CreateAlgorithm()
        {
            var tripleDes = TripleDES.Create();
            tripleDes.Key = this.key;
            return tripleDes;
        }

        #endregion
    }
}
