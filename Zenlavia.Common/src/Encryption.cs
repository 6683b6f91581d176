using System;
using System.Text;
using System.Security.Cryptography;

namespace Zenlavia.Common
{
    /// <summary>
    /// Class that helps you to encrypt data via DES3 algorithm
    /// </summary>
    public class Encryption
    {
        /// <summary>
        /// Method used for encrypting data
        /// </summary>
        /// <param name="toEncrypt">Source data for encrypting</param>
        /// <param name="key">Key</param>
        /// <param name="useHashing">If true, the key is hashed with MD5 algorithm,
        /// otherwise, it is used as is</param>
        /// <returns>Base64 representation of encrypted data</returns>
        public static string Encrypt(string toEncrypt, string key, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
            {
                keyArray = UTF8Encoding.UTF8.GetBytes(key);
            }
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            des.Key = keyArray;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = des.CreateEncryptor();
            byte[] encryptedData = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            des.Clear();
            return Convert.ToBase64String(encryptedData, 0, encryptedData.Length);
        }
    }
}
