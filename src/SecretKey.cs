/*
 * Symmetric text encryption and an expiry-date check, all exposed as static members. Encrypt turns
 * a UTF-8 string into Base64 AES ciphertext, and Decrypt reverses it. Both derive the key and IV
 * from the password alone with PBKDF2, using the password's own UTF-8 bytes as the salt. So one
 * password always yields the same key and IV, and the two methods must keep identical derivation
 * steps. UploadUse compares the current local time with the UseExpiration string, which must be
 * set before it is called.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace FileDragDrop
{
    public class SecretKey
    {
        /// <summary> 
        /// Encrypt the given string using AES.  The string can be decrypted using  
        /// Decrypt().  The password parameters must match.  
        /// </summary> 
        /// <param name="input">The text to encrypt.</param> 
        /// <param name="password">A password used to generate a key for   
        /// encryption.</param> 
        public static string Encrypt(string input, string password)
        {
            byte[] inputbuffer = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] passwordwbuffer = System.Text.Encoding.UTF8.GetBytes(password);
            string output = string.Empty;

            using (AesManaged aes = new AesManaged())
            {
                // Rfc2898DeriveBytes implements PBKDF2. Because the salt is the password bytes,
                // its output depends only on the password. The class requires a salt of at least 8
                // bytes, so a password shorter than 8 UTF-8 bytes throws here.
                Rfc2898DeriveBytes k = new Rfc2898DeriveBytes(password, passwordwbuffer);
                // For AES the first legal entries give a 128-bit block and a 256-bit key, so the
                // key below is 32 bytes and the IV is 16 bytes.
                aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                aes.KeySize = aes.LegalKeySizes[0].MaxSize;
                // The key is taken before the IV from one derivation stream. Decrypt must request
                // the same sizes in the same order to get matching bytes.
                aes.Key = k.GetBytes(aes.KeySize / 8);
                aes.IV = k.GetBytes(aes.BlockSize / 8);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(inputbuffer, 0, inputbuffer.Length);
                            cs.Flush();
                            // Closing the CryptoStream writes the final padded block into ms, so
                            // ToArray must come after it. MemoryStream.ToArray still works after
                            // close. For example, a 5-byte input pads to 16 bytes, which becomes
                            // 24 Base64 characters.
                            cs.Close();
                            var bytes = ms.ToArray();
                            output = Convert.ToBase64String(bytes);
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>  
        /// Decrypt the given string.  Assumes the string was encrypted using  
        /// Encrypt(), using an identical password.  
        /// </summary>  
        /// <param name="input">The text to decrypt.</param>  
        /// <param name="password">A password used when the stringwas encrypted.</param> 
        public static string Decrypt(string input, string password)
        {
            // Input must be Base64 as produced by Encrypt, or FromBase64String throws
            // FormatException.
            byte[] inputbuffer = Convert.FromBase64String(input);
            byte[] passwordwbuffer = System.Text.Encoding.UTF8.GetBytes(password);
            string output = string.Empty;

            using (AesManaged aes = new AesManaged())
            {
                Rfc2898DeriveBytes k = new Rfc2898DeriveBytes(password, passwordwbuffer);
                aes.BlockSize = aes.LegalBlockSizes[0].MaxSize;
                aes.KeySize = aes.LegalKeySizes[0].MaxSize;
                aes.Key = k.GetBytes(aes.KeySize / 8);
                aes.IV = k.GetBytes(aes.BlockSize / 8);
                using (var decryptor = aes.CreateDecryptor())
                {
                    using (var ms = new MemoryStream())
                    {
                        var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write);
                        cs.Write(inputbuffer, 0, inputbuffer.Length);
                        // FlushFinalBlock decrypts the last block and strips its padding. With a
                        // wrong password the padding check here usually fails with
                        // CryptographicException.
                        cs.FlushFinalBlock();
                        var bytes = ms.ToArray();
                        output = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                }
            }
            return output;
        }

        public static string UseExpiration 
        { 
            get; set; 
        }

        public static bool UploadUse()
        {
            bool bUse;
            DateTime dt = DateTime.Now;
            // UseExpiration must be exactly eight digits in year, month, day order. It parses to
            // midnight at the start of that day, so any moment after that midnight on the
            // expiration day already compares greater and yields false. A null value throws.
            DateTime expiration = DateTime.ParseExact(UseExpiration, "yyyyMMdd", null);
            if (dt.CompareTo(expiration) > 0)
                bUse = false;
            else
                bUse = true;
            return bUse;
        }
        public static int[] KeyPassword = new int[100];
    }
}
