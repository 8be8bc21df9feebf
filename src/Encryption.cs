/*
 * Encrypts and decrypts byte arrays with Rijndael in CBC mode, deriving both the key and the IV
 * from the SHA-256 hash of a password. The file helpers read a whole file and pass it to encrypt
 * with the decrypt action, or encrypt bytes and write them to a newly created file. Nothing but
 * the password goes into the key and IV, so the same password must be used in both directions. A
 * separate check treats an .xml file as encrypted when its text does not contain "profile" in any
 * letter case.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Globalization;

using Intel.Utils;

namespace Intel.SBA.Utils
{
    public static class Encryption
    {
        public static byte[] ReadTextFromEncryptedFile(string FilePath, SecureString password)
        {
            byte[] file;
            using (var fs = File.OpenRead(FilePath))
            {

                file = new byte[fs.Length];
                fs.Read(file, 0, file.Length);
                fs.Close();
            }

            // The file contents are treated as ciphertext, and the decrypted bytes are returned as
            // raw bytes, not as a string.
            return encrypt(password, file, CryptoAction.ActionDecrypt);
        }
        /// <summary>
        /// Returns false for a null or empty path. Throws InvalidDataException when the path does
        /// not end in ".xml", compared case-insensitively. Otherwise it returns false only when the
        /// upper-cased file text contains "PROFILE".
        /// </summary>
        public static bool isProfileXMLFileEncrypted(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (!path.ToLower(CultureInfo.InvariantCulture).EndsWith(".xml")) throw new InvalidDataException();
            using (StreamReader stream = new StreamReader(path))
            {
                string configFile = stream.ReadToEnd();
                if (configFile.ToUpper(CultureInfo.InvariantCulture).Contains("Profile".ToUpper(CultureInfo.InvariantCulture)))
                {
                    return false;
                }
            }
            return true;
        }
        public static void WriteText2EncryptFile(string FilePath, byte[] PlainText, SecureString password)
        {
            byte[] encrypted = encrypt(password, PlainText, CryptoAction.ActionEncrypt);

            // File.Create truncates any existing file at this path before the ciphertext is
            // written.
            using (var fs = File.Create(FilePath))
            {
                fs.Write(encrypted, 0, encrypted.Length);
                fs.Close();
            }

        }
        private static byte[] GetSha256Hash(SecureString Password)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(SecurityUtils.ConvertToString(Password));
            using (var sha256 = new SHA256Managed())
            {
                return sha256.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Takes the first 16 bytes of the 32-byte hash, giving a 128-bit key.
        /// </summary>
        private static byte[] CreateKey(byte[] hash)
        {
            byte[] key = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                key[i] = hash[i];
            }
            return key;

        }
        /// <summary>
        /// Copies hash bytes 16 through 31 into iv positions 0 through 15, so the key and IV
        /// together use the whole hash without overlapping.
        /// </summary>
        private static byte[] CreateIV(byte[] hash)
        {
            byte[] iv = new byte[16];
            int count = 16;
            int iVIndex = 0;
            while (count < 32)
            {
                iv[iVIndex] = hash[count];
                count++;
                iVIndex++;
            }
            return iv;
        }

        /// <summary>
        /// Both actions write the input through a CryptoStream into a memory stream. With the
        /// default PKCS7 padding, encrypting 20 bytes yields 32 bytes, and decrypting those 32
        /// bytes returns the original 20.
        /// </summary>
        public static byte[] encrypt(SecureString password, byte[] inputBytes, CryptoAction cryptoAction)
        {
            byte[] encrypted;

            using (Rijndael rijndael = Rijndael.Create())
            {
                rijndael.BlockSize = 128; //128 bit : 16 byte
                rijndael.Mode = CipherMode.CBC;
                byte[] hash = GetSha256Hash(password);
                byte[] key = CreateKey(hash);
                byte[] iv = CreateIV(hash);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    if (cryptoAction == CryptoAction.ActionEncrypt)
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                        }

                    }
                    else
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                        }
                    }

                    // This runs after the CryptoStream's using block has disposed it, which
                    // flushes the final padded block, so the output is complete.
                    encrypted = memoryStream.ToArray();
                }
            }
            return encrypted;
        }
    }
    /// <summary>
    /// The values start at 1. The encrypt method treats every value other than ActionEncrypt as
    /// decryption.
    /// </summary>
    public enum CryptoAction
    {
        ActionEncrypt = 1,
        ActionDecrypt = 2,
    }
}
