/*
 * Encrypts strings with Rijndael and encodes the result as Base64 text, keying both directions
 * from a password. EncryptString and DecryptString derive the same key and IV through
 * GenerateKeyFromPassword, so a string round-trips only with the same password. On null or empty
 * input, or on any failure, each method returns its input unchanged.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace FentaTra
{
    public class Encrypter
    {
        public static string EncryptString(string sourceString, string password)
        {
            if (string.IsNullOrEmpty(sourceString))
            {
                return sourceString;
            }

            string convertString = sourceString;

            try
            {
                RijndaelManaged rijndael = new RijndaelManaged();
                byte[] key, IV;
                GenerateKeyFromPassword(
                    password, rijndael.KeySize, out key, rijndael.BlockSize, out IV);
                rijndael.Key = key;
                rijndael.IV = IV;

                byte[] strBytes = Encoding.UTF8.GetBytes(sourceString);

                // Encryptor オブジェクトを作る
                ICryptoTransform encryptor = rijndael.CreateEncryptor();
                // TransformFinalBlock also applies the default PKCS7 padding, so for example 5
                // UTF-8 bytes become one 16-byte block before Base64.
                byte[] encBytes = encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);

                encryptor.Dispose();

                convertString = Convert.ToBase64String(encBytes);
            }
            catch
            {
                convertString = sourceString;
            }

            return convertString;
        }

        public static string DecryptString(string sourceString, string password)
        {
            if (string.IsNullOrEmpty(sourceString))
            {
                return sourceString;
            }

            string convertString = sourceString;

            try
            {
                RijndaelManaged rijndael = new RijndaelManaged();
                byte[] key, IV;
                GenerateKeyFromPassword(
                    password, rijndael.KeySize, out key, rijndael.BlockSize, out IV);
                rijndael.Key = key;
                rijndael.IV = IV;

                // Input that is not Base64 throws here and the catch returns it unchanged, so
                // plain text passes through DecryptString as it is.
                byte[] strBytes = Convert.FromBase64String(sourceString);

                ICryptoTransform decryptor = rijndael.CreateDecryptor();
                byte[] decBytes = decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);

                decryptor.Dispose();

                convertString = Encoding.UTF8.GetString(decBytes);
            }
            catch
            {
                convertString = sourceString;
            }

            return convertString;
        }

        private static void GenerateKeyFromPassword(
            string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            // The salt is constant, which is what lets decryption rebuild the same key and IV from
            // the password alone.
            byte[] salt = Encoding.UTF8.GetBytes("saltは必ず8バイト以上");
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
            deriveBytes.IterationCount = 1000;

            // With Rijndael's default 256-bit key and 128-bit block, this takes the first 32
            // derived bytes as the key and the next 16 as the IV.
            key = deriveBytes.GetBytes(keySize / 8);
            iv = deriveBytes.GetBytes(blockSize / 8);
        }
    }
}
