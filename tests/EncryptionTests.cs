/*
 * Tests Encryption's password-protected file round trip and its check for whether a profile XML
 * file is encrypted, using files in the temp folder.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class EncryptionTests
    {
        private static SecureString Password(string text)
        {
            SecureString password = new SecureString();
            foreach (char c in text)
            {
                password.AppendChar(c);
            }
            return password;
        }

        [Fact]
        public void EncryptedFileReadsBackWithItsPassword()
        {
            string path = Path.GetTempFileName();
            byte[] text = Encoding.UTF8.GetBytes("<Profile name=\"office\" />");

            Encryption.WriteText2EncryptFile(path, text, Password("s3cret"));

            // The bytes on disk must differ from the plain text, so the file was not stored as is.
            Assert.NotEqual(text, File.ReadAllBytes(path));
            Assert.Equal(text, Encryption.ReadTextFromEncryptedFile(path, Password("s3cret")));
            // Reading with another password must fail with a CryptographicException or a subclass,
            // not return garbage.
            Assert.ThrowsAny<CryptographicException>(() => Encryption.ReadTextFromEncryptedFile(path, Password("wrong")));
        }

        [Fact]
        public void ProfileFileIsEncryptedUnlessItNamesAProfile()
        {
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string plain = Path.Combine(directory, "plain.XML");
            string encrypted = Path.Combine(directory, "encrypted.xml");
            File.WriteAllText(plain, "<profile name=\"office\" />");
            Encryption.WriteText2EncryptFile(encrypted, Encoding.UTF8.GetBytes("<Profile />"), Password("s3cret"));

            // A readable file whose profile element is lower case counts as plain, and the
            // upper-case .XML extension is accepted.
            Assert.False(Encryption.isProfileXMLFileEncrypted(plain));
            Assert.True(Encryption.isProfileXMLFileEncrypted(encrypted));
            Assert.False(Encryption.isProfileXMLFileEncrypted(null));
            // A .txt path that does not exist throws InvalidDataException rather than returning
            // false.
            Assert.Throws<InvalidDataException>(() => Encryption.isProfileXMLFileEncrypted(Path.Combine(directory, "profile.txt")));
        }
    }
}
