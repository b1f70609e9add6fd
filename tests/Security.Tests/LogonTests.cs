/*
 * These tests drive the logon side through COM_CryptoAPI and the registry. The registry state is
 * shared by every test in the class, so each test first writes what it reads, using
 * GenerateGinaInitialCrypto or SaveEZGinaSettings. The helpers wrap the length-then-copy buffer
 * calls. Password builds the right answer from a challenge, using the hint-to-password rule of the
 * test data.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using EZCrypto;
using Microsoft.Win32;
using Utilities;
using Xunit;
using static Security.Tests.TestHelpers;

namespace Security.Tests
{
    /// <summary>The logon module's side, through Mono's registry (HKLM\Software\ZenroLiaLogon).</summary>
    public class LogonTests
    {
        static readonly string[] Hints = { "h1", "h2", "h3", "h4", "h5" };

        /// <summary>
        /// Each hint "hN" becomes "pN", joined in the order shown. For example, "h3 + h1 + h5 + h2"
        /// gives "p3p1p5p2".
        /// </summary>
        static string Password(string challenge)
        {
            return string.Concat(challenge.Split(new[] { " + " }, StringSplitOptions.None).Select(h => "p" + h.Substring(1)));
        }

        static string GinaHints(COM_CryptoAPI api)
        {
            int len = 0;
            // The first call learns the size and the second call fills a buffer of that size.
            api.COM_GetGinaHints(IntPtr.Zero, ref len);
            IntPtr buffer = Marshal.AllocHGlobal(len);
            api.COM_GetGinaHints(buffer, ref len);
            return Read(buffer, len);
        }

        static int GinaUserInfo(COM_CryptoAPI api, string answer, out string user, out string password)
        {
            int len, userLen = 256, passwordLen = 256, success = 0;
            IntPtr answerPtr = Native(answer, out len);
            IntPtr userPtr = Marshal.AllocHGlobal(userLen), passwordPtr = Marshal.AllocHGlobal(passwordLen);
            api.COM_GetGinaUserInfo(answerPtr, len, userPtr, ref userLen, passwordPtr, ref passwordLen, ref success);
            // The user and password are read only on success, with lengths that now hold the byte
            // counts written.
            user = success == 1 ? Read(userPtr, userLen) : null;
            password = success == 1 ? Read(passwordPtr, passwordLen) : null;
            return success;
        }

        [Fact]
        public void LogonCryptoAnswersTheChallengeOnceAndDrawsANewOne()
        {
            // Hints and passwords are joined with carriage returns and paired by position, so h1
            // goes with p1.
            Assert.True(EZGinaRegistryHelper.GenerateGinaInitialCrypto(string.Join("\r", Hints), "p1\rp2\rp3\rp4\rp5", "alice", "s3cret"));
            COM_CryptoAPI api = new COM_CryptoAPI();
            string challenge = GinaHints(api);
            string[] shown = challenge.Split(new[] { " + " }, StringSplitOptions.None);
            // The challenge shows four distinct hints out of the five.
            Assert.Equal(4, shown.Distinct().Count());

            string user, password;
            // A wrong answer does not draw a new challenge, so the right answer to the same
            // challenge still works on the next line.
            Assert.Equal(0, GinaUserInfo(api, "wrong", out user, out password));
            Assert.Equal(1, GinaUserInfo(api, Password(challenge), out user, out password));
            Assert.Equal("alice", user);
            Assert.Equal("s3cret", password);
            // The stored registry value is not the plain answer.
            Assert.NotEqual(Password(challenge), Registry.LocalMachine.OpenSubKey(@"Software\ZenroLiaLogon").GetValue("testpass"));

            // A success draws a new challenge that leaves out the first hint of the old one. The
            // old answer is then refused and the new one accepted.
            string next = GinaHints(api);
            Assert.DoesNotContain(shown[0], next.Split(new[] { " + " }, StringSplitOptions.None));
            Assert.Equal(0, GinaUserInfo(api, Password(challenge), out user, out password));
            Assert.Equal(1, GinaUserInfo(api, Password(next), out user, out password));
        }

        [Fact]
        public void GinaSettingsAnswerWhatWasSaved()
        {
            EZLogonSettings settings = new EZLogonSettings();
            settings.LanguageCode = "7";
            settings.AllowShutdown = true;
            settings.AllowOtherUsers = false;
            Assert.True(EZLogonSettings.SaveEZGinaSettings(settings));

            // Both start at -1, so the asserts show that the call wrote them.
            int allowOtherUsers = -1, allowShutdown = -1;
            IntPtr buffer = Marshal.AllocHGlobal(16);
            // The buffer is zeroed so that the ANSI read stops after the copied code.
            Marshal.Copy(new byte[16], 0, buffer, 16);
            new COM_CryptoAPI().COM_GetGinaSettings(buffer, 16, ref allowOtherUsers, ref allowShutdown);
            Assert.Equal(0, allowOtherUsers);
            Assert.Equal(1, allowShutdown);
            Assert.Equal("7", Marshal.PtrToStringAnsi(buffer));
            Assert.Equal("7", EZLogonSettings.LoadEZGinaSettings().LanguageCode);
        }

        [Fact]
        public void LogonSettingsDefaultsRoundTripAndBadText()
        {
            // The defaults allow other users, forbid shutdown and use language code "0".
            EZLogonSettings settings = new EZLogonSettings();
            Assert.True(settings.AllowOtherUsers);
            Assert.False(settings.AllowShutdown);
            Assert.Equal("0", settings.LanguageCode);

            settings.AllowOtherUsers = false;
            settings.AllowShutdown = true;
            settings.LanguageCode = "3";
            EZLogonSettings loaded = new EZLogonSettings();
            // The encrypted text that EncryptXml makes loads back with every field intact.
            Assert.True(loaded.LoadXml(settings.EncryptXml()));
            Assert.False(loaded.AllowOtherUsers);
            Assert.True(loaded.AllowShutdown);
            Assert.Equal("3", loaded.LanguageCode);

            // Text that does not decrypt and text that is not base64 both give false.
            Assert.False(loaded.LoadXml(Convert.ToBase64String(new byte[32])));
            Assert.False(loaded.LoadXml("not base64"));
            // The failed loads leave the values from the last good load in place.
            Assert.Equal("3", loaded.LanguageCode);
            Assert.True(loaded.AllowShutdown);
        }

        [Fact]
        public void RegistryHelperRefusesAMissingModuleAndUninstallsTheValues()
        {
            // With no module present, SetCurrentGina refuses.
            Assert.False(EZGinaRegistryHelper.SetCurrentGina());

            // Windows always has the Winlogon key; Mono's registry gets it here.
            Registry.LocalMachine.CreateSubKey(EZGinaRegistryHelper.ginaRegistrySubkey).SetValue("GinaDLL", "EZGina.dll");
            Assert.True(EZLogonSettings.SaveEZGinaSettings(new EZLogonSettings()));
            Assert.True(EZGinaRegistryHelper.GenerateGinaInitialCrypto(string.Join("\r", Hints), "p1\rp2\rp3\rp4\rp5", "u", "p"));
            // Uninstalling sets the current module to an empty string and deletes each listed
            // value.
            Assert.True(EZGinaRegistryHelper.UnInstallEZGina());
            Assert.Equal("", EZGinaRegistryHelper.GetCurrentGina());
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ZenroLiaLogon");
            Assert.All(new[] { "default", "hints", "cipher", "challange", "crypto", "ezdata1", "ezdata2" }, v => Assert.Null(key.GetValue(v)));
        }

        [Fact]
        public void HintsPasswordDrawsFourDistinctHintsAndSkipsTheFirstOfThePrevious()
        {
            string[] passwords = { "p1", "p2", "p3", "p4", "p5" };
            string hints, password;
            // An empty previous challenge means no hint is left out of the draw.
            EZCryptoAPI.GenerateGinaHintsPassword(Hints, passwords, "", out hints, out password);
            string[] drawn = hints.Split(new[] { " + " }, StringSplitOptions.None);
            Assert.Equal(4, drawn.Distinct().Count());
            Assert.Equal(Password(hints), password);

            // The draw is random, so it is repeated 20 times, and each draw must leave out
            // drawn[0].
            for (int i = 0; i < 20; i++)
            {
                string next;
                EZCryptoAPI.GenerateGinaHintsPassword(Hints, passwords, hints, out next, out password);
                Assert.DoesNotContain(drawn[0], next.Split(new[] { " + " }, StringSplitOptions.None));
            }
        }
    }
}
