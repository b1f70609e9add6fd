/*
 * Keeps the logon settings, a language code plus the shutdown and other-users flags, as strings in
 * a one-row DataTable. Each property setter creates the row on first use. Each getter falls back
 * to its own default when the row is missing or unreadable. SaveEZGinaSettings passes the DataSet
 * XML through EncryptXml and Base64 before writing it. LoadEZGinaSettings reads it back through
 * LoadXml, which reverses those steps and refills the DataSet. The two static methods catch all
 * exceptions and return false or a fresh default object instead of throwing.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Win32;
using EZCrypto;

namespace Utilities
{
    /// <summary>
    /// Settings live in row 0 of Settings_Table as "1"/"0" strings. The whole set is saved
    /// encrypted in the "default" value under HKLM\Software\ZenroLiaLogon.
    /// </summary>
    public class EZLogonSettings
    {
        /// <summary>
        /// The table name and the three column names are used both to build the schema and to look
        /// values up, so they must match the names inside the stored XML.
        /// </summary>
        public const string Settings_Table = "Settings_Table";
        public const string Field_Language = "Language";
        public const string Field_AllowShutdown = "AllowShutdown";
        public const string Field_AllowOtherUsers = "AllowOtherUsers";

        /// <summary>
        /// The constructor gives this DataSet one table with three columns. LoadXml clears it and
        /// refills it from the decrypted XML.
        /// </summary>
        public DataSet SettingsDataSet = new DataSet("EZLogonSettings");
        
        public EZLogonSettings()
        {
            DataTable dt = new DataTable(Settings_Table);
            SettingsDataSet.Tables.Add(dt);
            // Columns added without a type default to string, which matches the casts in the
            // getters.
            dt.Columns.Add(Field_Language);
            dt.Columns.Add(Field_AllowShutdown);
            dt.Columns.Add(Field_AllowOtherUsers);
        }

        #region "Properties"

        public bool AllowOtherUsers
        {
            get
            {
                // With no row, or when reading throws, the result is true. A DBNull cell counts as
                // throwing, because casting it to string fails. A stored "1" gives true, and any
                // other text, including "", gives false.
                bool result=true;
                try
                {
                    DataTable dt = null;
                    DataRow r = null;
                    string strLogon = "1"; // default settings allowotherusers=true;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows != null) &&
                        (SettingsDataSet.Tables[Settings_Table].Rows.Count > 0))
                    {
                        dt = SettingsDataSet.Tables[Settings_Table];
                        r = dt.Rows[0];
                        strLogon = (string)r[Field_AllowOtherUsers];
                    }
                    if ((strLogon != null) && (strLogon != string.Empty) && (strLogon == "1"))
                    { result = true; }
                    else
                    { result = false; }
                }
                catch (System.Exception)
                { result = true; }

                return result;
            }
            set
            {
                try
                {
                    DataTable dt = SettingsDataSet.Tables[Settings_Table];
                    DataRow r = null;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows == null) ||
                            (SettingsDataSet.Tables[Settings_Table].Rows.Count == 0))
                    {
                        // Row 0 is created on the first write, so all three properties share one
                        // row. The other two columns stay DBNull until they are set.
                        r = dt.NewRow();
                        dt.Rows.Add(r);
                    }
                    r = dt.Rows[0];
                    r[Field_AllowOtherUsers] = (value == true ? "1" : "0");
                }
                catch (System.Exception)
                { }
            }
        }
        
        public bool AllowShutdown
        {
            get
            {
                // The default here is false, the opposite of AllowOtherUsers. A missing row or a
                // DBNull cell gives false, and only "1" gives true.
                bool result=false;
                try
                {
                    DataTable dt = null;
                    DataRow r = null;
                    string strShutdown = "0"; // default settings allowshutdown=false;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows != null) &&
                        (SettingsDataSet.Tables[Settings_Table].Rows.Count > 0))
                    {
                        dt = SettingsDataSet.Tables[Settings_Table];
                        r = dt.Rows[0];
                        strShutdown = (string)r[Field_AllowShutdown];
                    }
                    if ((strShutdown != null) && (strShutdown != string.Empty) && (strShutdown == "1"))
                    { result = true; }
                    else
                    { result = false; }
                }
                catch (System.Exception)
                { result = false; }

                return result;
            }
            set
            {
                try
                {
                    DataTable dt = SettingsDataSet.Tables[Settings_Table];
                    DataRow r = null;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows == null) ||
                            (SettingsDataSet.Tables[Settings_Table].Rows.Count == 0))
                    {
                        r = dt.NewRow();
                        dt.Rows.Add(r);
                    }
                    r = dt.Rows[0];
                    r[Field_AllowShutdown] = (value==true?"1":"0");
                }
                catch (System.Exception)
                { }
            }
        }

        public string LanguageCode
        {
            get
            {
                // Returns "0" when there is no row or the cell cannot be cast to string. Otherwise
                // it returns the stored text without checking it.
                string result="0";
                try
                {
                    DataTable dt = null;
                    DataRow r = null;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows != null) &&
                        (SettingsDataSet.Tables[Settings_Table].Rows.Count > 0))
                    {
                        dt = SettingsDataSet.Tables[Settings_Table];
                        r = dt.Rows[0];
                        result = (string)r[Field_Language];
                    }
                }
                catch (System.Exception)
                { result = "0"; }

                return result;
            }
            set
            {
                try
                {
                    DataTable dt = SettingsDataSet.Tables[Settings_Table];
                    DataRow r = null;
                    if ((SettingsDataSet.Tables[Settings_Table].Rows == null) ||
                            (SettingsDataSet.Tables[Settings_Table].Rows.Count == 0))
                    {
                        r = dt.NewRow();
                        dt.Rows.Add(r);
                    }
                    r = dt.Rows[0];
                    r[Field_Language] = value;
                }
                catch (System.Exception)
                { }
            }
        }

        #endregion

        #region "Methods"

        public string EncryptXml()
        {
            // GetXml writes the data without the schema. The text is turned into bytes, encrypted
            // with RijndaelCrypto under the same key string that LoadXml uses, then Base64-encoded
            // so it fits in a registry string value.
            string xml = SettingsDataSet.GetXml();

            RijndaelCrypto ezCrypto = new RijndaelCrypto();

            byte[] encrypt = ezCrypto.Encrypt(EZCryptoAPI.StringToByte(xml), 
                                              EZCryptoAPI.StringToByte("YOUR_ENCRYPTION_KEY"));
            xml = EZCryptoAPI.Base64Encode(encrypt);
            return xml;
        }

        public bool LoadXml(string Xml)
        {
            bool bResult = true;
            try
            {
                // Reverses EncryptXml in the opposite order: Base64 decode, decrypt, then bytes
                // back to text.
                byte[] buffer = EZCryptoAPI.Base64Decode(Xml);
                RijndaelCrypto ezCrypto = new RijndaelCrypto();

                buffer = ezCrypto.Decrypt(buffer, EZCryptoAPI.StringToByte("YOUR_ENCRYPTION_KEY"));
                // A null decrypt result is turned into an exception, so it returns false like
                // every other failure.
                if (buffer == null)
                    throw new Exception();
                string xml = EZCryptoAPI.ByteToString(buffer);

                TextReader tr = new StringReader(xml);
                // Clear empties the table so the stored row becomes row 0 instead of being added
                // after existing rows. A decode or decrypt failure happens before this line, so
                // the current rows are kept in that case.
                SettingsDataSet.Clear();
                SettingsDataSet.ReadXml(tr);
            }
            catch (Exception)
            {
                bResult = false;
            }
            return bResult;
        }

        public static bool SaveEZGinaSettings(EZLogonSettings ezSettings)
        {
            bool bResult = true;
            RegistryKey labregKey = null;
            RegistryKey regParent = null;
            string _RegistryEntry = "";

            try
            {
                // Encryption runs inside the try, so an exception from it also makes the method
                // return false.
                _RegistryEntry = ezSettings.EncryptXml();
                labregKey = Registry.LocalMachine.OpenSubKey("Software", true);
                regParent = labregKey.OpenSubKey("ZenroLiaLogon", true);
                if (regParent == null)
                { regParent = labregKey.CreateSubKey("ZenroLiaLogon"); }
                regParent.SetValue("default", _RegistryEntry);
            }
            catch (Exception)
            {
                bResult = false;
            }

            if (regParent != null) { regParent.Close(); }
            if (labregKey != null) { labregKey.Close(); }

            return bResult;
        }

        public static EZLogonSettings LoadEZGinaSettings()
        {
            // Never returns null. A missing key or value throws inside the try, and the object is
            // replaced by a fresh one with no rows, so the getters return their defaults.
            EZLogonSettings ezSettings = new EZLogonSettings();
            RegistryKey labregKey = null;
            RegistryKey regParent = null;
            string _RegistryEntry = "";
            try
            {
                // Opened read-only, so loading works without write access to HKLM.
                labregKey = Registry.LocalMachine.OpenSubKey("Software", false);
                regParent = labregKey.OpenSubKey("ZenroLiaLogon");
                _RegistryEntry = (string)regParent.GetValue("default");
                // The false result of LoadXml is not checked. A value that fails to decode fails
                // before Clear, so the object still has no rows and still returns the defaults.
                ezSettings.LoadXml(_RegistryEntry);
            }
            catch (Exception)
            {
                ezSettings = new EZLogonSettings();
            }

            if (regParent != null) { regParent.Close(); }
            if (labregKey != null) { labregKey.Close(); }
            return ezSettings;
        }

        #endregion
    }
}
