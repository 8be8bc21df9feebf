using System;
using System.IO;
using System.Security;
using System.Text;
using Intel.SBA.Utils;

namespace Example
{
    /// <summary>
    /// Encrypts the file named on the command line with the password given after it, reads it
    /// back and prints its text and the Windows version.
    /// Usage: Example.exe FILE PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Example.exe FILE PASSWORD");
                return 2;
            }

            SecureString password = new SecureString();
            foreach (char c in args[1])
            {
                password.AppendChar(c);
            }

            string encryptedFile = args[0] + ".enc";
            Encryption.WriteText2EncryptFile(encryptedFile, File.ReadAllBytes(args[0]), password);
            byte[] text = Encryption.ReadTextFromEncryptedFile(encryptedFile, password);

            Console.WriteLine("Encrypted to " + encryptedFile + ", read back:");
            Console.WriteLine(Encoding.UTF8.GetString(text));
            Console.WriteLine("Windows version: " + TangoCreekUtil.GetFullWindowsVersion());
            return 0;
        }
    }
}
