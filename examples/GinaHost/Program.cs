// Stands in for the Windows logon module (EZGina.dll), which is native code that Windows loads
// at logon: it writes the logon data from a password safe, then calls COM_CryptoAPI through
// unmanaged buffers as the module does.
using System;
using System.Runtime.InteropServices;
using System.Text;
using EZCrypto;
using Utilities;

namespace GinaHost
{
    /// <summary>
    /// Runs in two parts: it first writes the logon settings and the initial logon data from a
    /// safe, then reads them back through COM_CryptoAPI as the module would. Exit code 2 means bad
    /// usage, 1 means a failure and 0 means the logon answer was accepted.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Exactly four arguments are needed. Any other count prints the usage line.
            if (args.Length != 4)
            {
                Console.WriteLine("GinaHost <safe file> <safe password> <user> <user password>");
                return 2;
            }

            CryptoSafeData safe = new CryptoSafeData();
            safe.LoadCurrentDataSet(args[0], args[1]);
            if (safe.CurrentDataSet == null)
            {
                Console.WriteLine("The safe does not open with that password.");
                return 1;
            }

            string hints, passwords;
            // Hints and passwords come back as lists joined with carriage returns and paired by
            // position, as in "b\rit's" with "p2\rp1".
            safe.GetEZGinaLogonCrypto(out hints, out passwords);
            EZLogonSettings settings = new EZLogonSettings();
            settings.LanguageCode = "0";
            settings.AllowShutdown = true;
            settings.AllowOtherUsers = false;
            // This short-circuits, so the logon data is generated only once the settings have been
            // saved.
            if (!EZLogonSettings.SaveEZGinaSettings(settings) ||
                !EZGinaRegistryHelper.GenerateGinaInitialCrypto(hints, passwords, args[2], args[3]))
            {
                Console.WriteLine("The logon settings could not be written.");
                return 1;
            }

            // From here on, what the module does at logon.
            COM_CryptoAPI api = new COM_CryptoAPI();
            int allowOtherUsers = 0, allowShutdown = 0;
            IntPtr language = Marshal.AllocHGlobal(256);
            // The buffer is zeroed so that PtrToStringAnsi finds a terminator after the language
            // code that is copied in.
            Marshal.Copy(new byte[256], 0, language, 256);
            api.COM_GetGinaSettings(language, 256, ref allowOtherUsers, ref allowShutdown);
            Console.WriteLine("Language: " + Marshal.PtrToStringAnsi(language) + ", allow shutdown: " + allowShutdown + ", allow other users: " + allowOtherUsers);

            int length = 0;
            // The first call passes no buffer and only sets length to the size needed. The second
            // call fills a buffer of exactly that size.
            api.COM_GetGinaHints(IntPtr.Zero, ref length);
            IntPtr challenge = Marshal.AllocHGlobal(length);
            api.COM_GetGinaHints(challenge, ref length);
            Console.WriteLine("Hints: " + ToString(challenge, length));
            Console.Write("Their passwords, in this order: ");

            // ReadLine returns null at the end of input, and that is treated as an empty answer.
            byte[] answer = Encoding.UTF8.GetBytes(Console.ReadLine() ?? "");
            // At least one byte is allocated, so an empty answer still gets a valid pointer. Zero
            // bytes are then copied.
            IntPtr answerPtr = Marshal.AllocHGlobal(Math.Max(1, answer.Length));
            Marshal.Copy(answer, 0, answerPtr, answer.Length);
            // Each length goes in as the buffer size and comes back as the byte count written, and
            // ToString reads that count.
            int userLength = 256, passwordLength = 256, success = 0;
            IntPtr user = Marshal.AllocHGlobal(userLength), password = Marshal.AllocHGlobal(passwordLength);
            api.COM_GetGinaUserInfo(answerPtr, answer.Length, user, ref userLength, password, ref passwordLength, ref success);
            // The API reports an accepted answer as 1. A wrong answer leaves 0.
            if (success != 1)
            {
                Console.WriteLine("The answer was refused.");
                return 1;
            }
            Console.WriteLine("User: " + ToString(user, userLength) + ", password: " + ToString(password, passwordLength));
            return 0;
        }

        /// <summary>
        /// Exactly length bytes are copied and decoded as UTF-8, so no terminator is needed.
        /// </summary>
        static string ToString(IntPtr buffer, int length)
        {
            byte[] bytes = new byte[length];
            Marshal.Copy(buffer, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
