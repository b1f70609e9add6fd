/*
 * Static helpers that point the Winlogon GinaDLL registry value at EZGina.dll, read that value
 * back, and later remove it along with the values stored under HKLM\Software\ZenroLiaLogon.
 * SetCurrentGina writes the value only after finding EZGina.dll in the system folder and checking
 * the company name in its version info. Every method catches all exceptions and reports failure
 * through its return value. Registry keys are closed after each try block, so they are released on
 * both the success path and the failure path.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using EZCrypto;
using System.IO;

namespace Utilities
{
    public class EZGinaRegistryHelper
    {
        /// <summary>
        /// Subkey of HKLM that holds the GinaDLL value. SetCurrentGina and UnInstallEZGina open it
        /// writable, and GetCurrentGina opens it read-only.
        /// </summary>
        public const string ginaRegistrySubkey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";

        /// <summary>
        /// Private constructor, so the class is used only through its static members.
        /// </summary>
        private EZGinaRegistryHelper()
        {
        }

        // Method to Set the ZenroLiaLogon to be the default GINA
        public static bool SetCurrentGina()
        {
            bool bResult = true;
            RegistryKey regWinlogon = null;
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.System);
                FileVersionInfo ver = null;
                // ver stays null when the DLL is missing, and the next check then returns false
                // before any registry write.
                if (File.Exists(path+"\\EZGina.dll"))
                { ver = FileVersionInfo.GetVersionInfo(path+"\\EZGina.dll"); }

                // IndexOf makes this a substring match, so any CompanyName that contains the text
                // passes. A null CompanyName throws, which lands in the catch and also gives
                // false.
                if ((ver == null) || (ver.CompanyName.IndexOf("Sample Vendor Company")<0))
                { return false; }

                // If the subkey does not exist, OpenSubKey returns null, SetValue throws, and the
                // catch turns that into false.
                regWinlogon = Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey,true);
                regWinlogon.SetValue("GinaDLL", "EZGina.dll");
            }
            catch (Exception)
            { bResult = false; }

            if (regWinlogon != null) { regWinlogon.Close(); }

            return bResult;
        }

        // Method to Get the currently configured GINA
        public static string GetCurrentGina()
        {
            // Contract: an empty string when GinaDLL is absent, null when reading failed (for
            // example, when the key cannot be opened), and otherwise the stored DLL name.
            string gina="";
            RegistryKey regWinlogon = null;
            try
            {
                regWinlogon = Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey);
                gina = (string)regWinlogon.GetValue("GinaDLL");
                gina = (gina == null ? "" : gina);
            }
            catch (Exception)
            { gina = null; }

            if (regWinlogon != null) { regWinlogon.Close(); }
            return gina;
        }

        // Method to remove the ZenroLiaLogon GINA and its settings
        public static bool UnInstallEZGina()
        {
            bool bResult = true;
            string gina = "";
            RegistryKey regWinlogon = null;
            RegistryKey regSoftware = null;
            RegistryKey regParent = null;
            try
            {
                regWinlogon = Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey,true);
                gina = (string)regWinlogon.GetValue("GinaDLL");
                // Both sides go through ToUpper, so the comparison ignores case. GinaDLL is
                // deleted only when it names EZGina.dll, so any other configured GINA is left in
                // place.
                if ((gina != null) && (gina.ToUpper() == ("EZGina.dll".ToUpper())))
                { regWinlogon.DeleteValue("GinaDLL"); }
                regWinlogon.Close();

                regSoftware = Registry.LocalMachine.OpenSubKey("Software", true);
                // A missing ZenroLiaLogon subkey is not an error: regParent stays null, the value
                // deletes are skipped, and the result stays true.
                regParent = regSoftware.OpenSubKey("ZenroLiaLogon", true);
                if (regParent != null) 
                { 
                    // A missing value is skipped, so an absent name does not stop the later deletes.
                    regParent.DeleteValue("default", false);
                    regParent.DeleteValue("hints", false);
                    regParent.DeleteValue("cipher", false);
                    regParent.DeleteValue("challange", false);
                    regParent.DeleteValue("crypto", false);
                    regParent.DeleteValue("ezdata1", false);
                    regParent.DeleteValue("ezdata2", false);
                }
            }
            catch (Exception)
            { bResult = false; }

            // Keys that were opened before an exception are still closed here.
            if (regParent != null) { regParent.Close(); }
            if (regSoftware != null) { regSoftware.Close(); }
            if (regWinlogon != null) { regWinlogon.Close(); }

            return bResult;
        }

        // Generate ZenroLiaLogon initial crypto data
        public static bool GenerateGinaInitialCrypto(string hintslist, string passwordlist, string username, string userpassword)
        {
            bool bResult = true;
            try
            {
                // The result comes straight from EZCryptoAPI.GenerateGinaCrypto, called with an
                // empty final argument. An exception thrown from it is reported as false.
                bResult = EZCryptoAPI.GenerateGinaCrypto(hintslist, passwordlist, username, userpassword,"");
            }
            catch (Exception)
            { bResult = false; }
            return bResult;
        }
    }
}
